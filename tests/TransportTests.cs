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
                pool.Start();

                client.ConnectTCP("127.0.0.1:" + port, TestUtil.Key, TestUtil.IV);
                Assert.True(TestUtil.WaitFor(() => client.IsConnected && pool.Connections.Count == 1));

                client.Send(new Ping { Text = "hello" });
                Assert.True(TestUtil.WaitFor(() => received.Contains("hello")));

                var big = new string('x', 5000) + "end";
                client.Send(new Ping { Text = big });
                Assert.True(TestUtil.WaitFor(() => received.Contains(big)));

                RequestResult result = null;
                client.Request(new Ping { Text = "q" }, r => result = r).Wait();
                Assert.NotNull(result);
                Assert.True(result.Is(typeof(Pong)));
                Assert.Equal("re:q", result.Deserialize<Pong>().Text);
            }
        }

        [Fact]
        public void ClientWithAnotherKeyNeverConnects()
        {
            var port = TestUtil.FreePort();
            using (var pool = new ServerPool(new IPEndPoint(IPAddress.Loopback, port), TestUtil.Key, TestUtil.IV))
            using (var client = new IPCClient())
            {
                pool.Start();
                client.ConnectTCP("127.0.0.1:" + port, "aaaaaaaaaaaaaaaa", TestUtil.IV);
                Thread.Sleep(2000);
                Assert.False(client.IsConnected);
                Assert.Empty(pool.Connections);
            }
        }
    }
}
