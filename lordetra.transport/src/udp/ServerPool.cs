/*
 * Serves UDP on one IPv4 socket bound to the given end point. Start binds the socket and then runs
 * the receive loop on the calling thread, so the call blocks there. Each datagram's sender address
 * and port are folded into a Guid that keys the connection table. A sender's first datagram
 * creates its connection, and every datagram, the first included, is pushed to that connection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using lordetra.transport.io;

namespace lordetra.transport.udp
{
    public class ServerPool : lordetra.transport.ServerPool
    {
        private IPEndPoint _point;
        private Socket _udp;
        /// <summary>
        /// Reused for every datagram, so Push must take what it needs before the next receive
        /// overwrites the buffer.
        /// </summary>
        private byte[] _buffer = new byte[1500];

        public ServerPool(IPEndPoint point, byte[] key, byte[] iv) : base(point == null ? null : point.ToString(), key, iv)
        {
            _point = point ?? throw new Exception("Базовая точка подключения не может быть пустой");
        }

        public ServerPool(IPEndPoint point, string key, string iv) : base(point == null ? null : point.ToString(), key, iv)
        {
            _point = point ?? throw new Exception("Базовая точка подключения не может быть пустой");
        }

        public override void Start()
        {
            _udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Outgoing datagrams from this socket carry an IP time-to-live of 128.
            _udp.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, 128);

            _udp.Bind(_point);

            ReaderLoop();
        }

        public override void Stop()
        {
            if (_udp != null)
            {
                _udp.Close();
                _udp = null;
            }
        }

        private Guid ToGuid(IPEndPoint point)
        {
            // For an IPv4 sender the key is the four address bytes, four zero bytes, the port as
            // four bytes in machine byte order, then four more zero bytes. The same address and
            // port always give the same key.
            var guid = new byte[16];
            var address = point.Address.GetAddressBytes();
            Buffer.BlockCopy(address, 0, guid, 0, Math.Min(address.Length, 8));
            Buffer.BlockCopy(BitConverter.GetBytes(point.Port), 0, guid, 8, 4);
            return new Guid(guid);
        }

        private void ReaderLoop()
        {
            EndPoint remoteClient = new IPEndPoint(IPAddress.Any, 0);
            while (_udp.IsBound)
            {
                // ReceiveFrom blocks until a datagram arrives and writes the sender's end point
                // into remoteClient.
                var recbytes = _udp.ReceiveFrom(_buffer, _buffer.Length, SocketFlags.None, ref remoteClient);
                if (recbytes > 0)
                {
                    var remote = (IPEndPoint)remoteClient;

                    Guid guid = ToGuid(remote);

                    // Each remote end point has one connection, which gets its datagrams from here.
                    if (!_connections.TryGetValue(guid, out var cc))
                    {
                        // Created without going through Add, so the connection is keyed by the
                        // address-derived Guid rather than by Params.ClientID.
                        cc = new ClientConnection(this, _udp);
                        _connections.TryAdd(guid, cc);
                    }
                    ((ClientConnection)cc).Push(_buffer, recbytes);
                }
            }
        }
    }
}
