/*
 * Tests the transport layer over loopback: TCP client and pool handshakes with matching and
 * mismatched keys, handler dispatch and answers, sending to one app through a ClientCollection,
 * proxy rule matching, and raw packet encoding. Each TCP test starts its own pool on a fresh port,
 * registers handlers on a Coordinator by message type, connects an IPCClient and waits with
 * TestUtil.WaitFor. Decode rebuilds a received frame by hand so packets can be round-tripped
 * without sockets. The UDP test sends raw datagrams and counts the pool's connections per sender
 * endpoint.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using lordetra.transport;
using lordetra.transport.messages;
using Xunit;
using ServerPool = lordetra.transport.tcp.ServerPool;

namespace lordetra.tests
{
    /// <summary>
    /// Plain message types; coordinators dispatch handlers by the payload's type, so Ping and Pong
    /// reach different handlers.
    /// </summary>
    public class Ping { public string Text { get; set; } }
    public class Pong { public string Text { get; set; } }

    public class TransportTests
    {
        [Fact]
        public void ClientConnectsSendsAndGetsAnswers()
        {
            var port = TestUtil.FreePort();
            using (var pool = new ServerPool(new IPEndPoint(IPAddress.Loopback, port), TestUtil.Key, TestUtil.IV))
            using (var client = new IPCClient())
            {
                var received = new ConcurrentQueue<string>();
                pool.Coordinator.Add(typeof(Ping), (source, packet) =>
                {
                    var ping = packet.Deserialize<Ping>();
                    received.Enqueue(ping.Text);
                    var answer = new Answer(packet, source);
                    answer.Add(new Pong { Text = "re:" + ping.Text });
                    answer.Do();
                });
                // a handler may remove itself while it runs
                var pongs = 0;
                lordetra.transport.coordinator.Coordinator.CoordinatorAction once = null;
                // The handler refers to itself through the captured variable, which is why once is
                // declared null first and assigned next.
                once = (source, packet) => { Interlocked.Increment(ref pongs); pool.Coordinator.Remove(typeof(Pong), once); };
                pool.Coordinator.Add(typeof(Pong), once);
                // Buffer size is set before Start.
                pool.SetBuffers(131072);
                pool.Start();

                client.ConnectTCP("127.0.0.1:" + port, TestUtil.Key, TestUtil.IV);
                Assert.True(TestUtil.WaitFor(() => client.IsConnected && pool.Connections.Count == 1));
                // A second connect on a connected client must throw instead of opening another
                // connection.
                Assert.Throws<lordetra.transport.exceptions.IPCAlreadyConnectedException>(() => client.ConnectTCP("127.0.0.1:" + port, TestUtil.Key, TestUtil.IV));

                client.Send(new Ping { Text = "hello" });
                Assert.True(TestUtil.WaitFor(() => received.Contains("hello")));

                // 5000 x's plus end make 5003 characters; the tail shows the whole payload arrived
                // intact.
                var big = new string('x', 5000) + "end";
                client.Send(new Ping { Text = big });
                Assert.True(TestUtil.WaitFor(() => received.Contains(big)));

                client.Send(new Pong { Text = "1" });
                Assert.True(TestUtil.WaitFor(() => pongs == 1));
                client.Send(new Pong { Text = "2" });
                // The Ping after the second Pong shows later messages are still handled; the 200
                // ms sleep gives any stray Pong time to run before pongs is checked.
                client.Send(new Ping { Text = "after" });
                Assert.True(TestUtil.WaitFor(() => received.Contains("after")));
                Thread.Sleep(200);
                Assert.Equal(1, pongs);

                RequestResult result = null;
                // Wait blocks until the request's task ends, after which the callback is expected
                // to have stored the Pong.
                client.Request(new Ping { Text = "q" }, r => result = r).Wait();
                Assert.NotNull(result);
                Assert.True(result.Is(typeof(Pong)));
                Assert.Equal("re:q", result.Deserialize<Pong>().Text);
            }
        }

        [Fact]
        public void ClientWithAnotherKeyOrABadEndPointNeverConnects()
        {
            using (var bad = new IPCClient())
            {
                var errors = 0;
                bad.Error += e => Interlocked.Increment(ref errors);
                // A non-numeric port cannot be parsed into an endpoint, so the client is expected
                // to raise Error and stay disconnected.
                bad.ConnectTCP("127.0.0.1:port", TestUtil.Key, TestUtil.IV);
                Assert.True(TestUtil.WaitFor(() => errors > 0));
                Assert.False(bad.IsConnected);
            }

            var port = TestUtil.FreePort();
            using (var pool = new ServerPool(new IPEndPoint(IPAddress.Loopback, port), TestUtil.Key, TestUtil.IV))
            using (var client = new IPCClient())
            {
                pool.Start();
                // Only the key differs from the pool's; two seconds later neither side may count a
                // connection.
                client.ConnectTCP("127.0.0.1:" + port, "aaaaaaaaaaaaaaaa", TestUtil.IV);
                Thread.Sleep(2000);
                Assert.False(client.IsConnected);
                Assert.Empty(pool.Connections);
            }
        }

        [Fact]
        public void ClientCollectionSendsOnlyToClientsOfOneApp()
        {
            var port = TestUtil.FreePort();
            using (var pool = new ServerPool(new IPEndPoint(IPAddress.Loopback, port), TestUtil.Key, TestUtil.IV))
            using (var client = new IPCClient())
            {
                // AutoIncluder returning true adds every connection, so the client joins the
                // collection as soon as it connects.
                var collection = new ClientCollection(pool) { AutoIncluder = c => true };
                var received = new ConcurrentQueue<string>();
                client.Coordinator.Add(typeof(Pong), (source, packet) => received.Enqueue(packet.Deserialize<Pong>().Text));
                pool.Start();
                client.ConnectTCP("127.0.0.1:" + port, TestUtil.Key, TestUtil.IV);
                Assert.True(TestUtil.WaitFor(() => client.IsConnected && collection.Connections.Count == 1));

                var app = collection.Connections.Values.First().Params.Assembly;
                collection.SendApp(new Pong { Text = "other" }, "lordetra.nothing");
                // The first five characters of the client's own assembly name are expected to
                // match it, while lordetra.nothing matches no connected app.
                collection.SendApp(new Pong { Text = "mine" }, app.Substring(0, 5));
                Assert.True(TestUtil.WaitFor(() => received.Contains("mine")));
                // The sleep gives a wrongly routed other message time to arrive before asserting
                // it never did.
                Thread.Sleep(200);
                Assert.DoesNotContain("other", received);
            }
        }

        [Fact]
        public void ProxyRulesMatchByClassAndBase()
        {
            var packet = new DataClass(new Ping { Text = "p" });
            var byType = new lordetra.transport.proxy.ProxyEntryClass(typeof(Ping));
            // A type rule matches packets of exactly that class, in either direction.
            Assert.True(byType.Match(packet, null, lordetra.transport.proxy.Proxy.Directions.client));
            Assert.False(byType.Match(new DataClass(new Pong()), null, lordetra.transport.proxy.Proxy.Directions.client));

            // Ping derives from object, so a rule on the base name Object matches it.
            var byBase = new lordetra.transport.proxy.ProxyEntryClass { BaseName = "Object" };
            Assert.True(byBase.Match(packet, null, lordetra.transport.proxy.Proxy.Directions.server));

            // The regex rule with the server direction matches Ping by name only for that
            // direction, not for client.
            var byRegex = new lordetra.transport.proxy.ProxyEntryClass("", "^P.ng$", lordetra.transport.proxy.Proxy.Directions.server);
            Assert.True(byRegex.Match(packet, null, lordetra.transport.proxy.Proxy.Directions.server));
            Assert.False(byRegex.Match(packet, null, lordetra.transport.proxy.Proxy.Directions.client));
        }

        static DataPacket Decode(DataPacket packet)
        {
            // The frame as ClientConnection.OnPacket gets it: header, then payload, at some offset
            var data = packet.GetData();
            // Both lengths are set to the payload size before the header is serialised, so the
            // header describes this payload. For a 3-byte payload the frame is 7 padding bytes,
            // the header, then 3 bytes read back from offset 7 + PacketHeader.Size.
            packet.Header.DataLength = packet.Header.SourceLength = data.Length;
            var header = packet.Header.GetBytes();
            var frame = new byte[7 + header.Length + data.Length];
            Buffer.BlockCopy(header, 0, frame, 7, header.Length);
            Buffer.BlockCopy(data, 0, frame, 7 + header.Length, data.Length);
            return DataPacket.Get(PacketHeader.Get(frame, 7), frame, 7 + PacketHeader.Size, data.Length);
        }

        [Fact]
        public void BytesAndStringPacketsRoundTrip()
        {
            var small = new byte[] { 1, 2, 3 };
            Assert.Equal(small, ((DataBytes)Decode(new DataBytes(small))).GetBuffer());
            // 5000 bytes cycling through values 0 to 6.
            var large = Enumerable.Range(0, 5000).Select(i => (byte)(i % 7)).ToArray();
            Assert.Equal(large, ((DataBytes)Decode(new DataBytes(large))).GetBuffer());
            // Cyrillic text checks that non-ASCII strings survive encoding and decoding.
            Assert.Equal("строка", ((DataString)Decode(new DataString("строка"))).Value);
            // BinaryBuffer is checked on its own: a string is written, its bytes are wrapped in a
            // new buffer and read back.
            using (var buffer = new BinaryBuffer(64))
            {
                buffer.Add("строка");
                Assert.Equal("строка", new BinaryBuffer(buffer.GetBytes()).GetString());
            }
        }

        [Fact]
        public void UdpPoolKeepsOneConnectionPerEndPoint()
        {
            int port;
            // A throwaway UdpClient on port 0 picks a free UDP port and is disposed before the
            // pool binds it.
            using (var probe = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            var pool = new lordetra.transport.udp.ServerPool(new IPEndPoint(IPAddress.Loopback, port), TestUtil.Key, TestUtil.IV);
            // Start runs the receive loop until Stop
            new Thread(() => { try { pool.Start(); } catch (Exception) { } }) { IsBackground = true }.Start();
            using (var a = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var b = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Each datagram is the 4-byte encoding of the integer 16.
                var size = BitConverter.GetBytes(16);
                // The pause lets the receive thread start before datagrams are sent.
                Thread.Sleep(200);
                a.Send(size, size.Length, new IPEndPoint(IPAddress.Loopback, port));
                // Client a sends twice and b once, so one connection per sender endpoint gives
                // two, and a repeat from a must not add a third.
                a.Send(size, size.Length, new IPEndPoint(IPAddress.Loopback, port));
                b.Send(size, size.Length, new IPEndPoint(IPAddress.Loopback, port));
                Assert.True(TestUtil.WaitFor(() => pool.Connections.Count == 2));
                Thread.Sleep(200);
                Assert.Equal(2, pool.Connections.Count);
            }
            pool.Stop();
        }
    }
}
