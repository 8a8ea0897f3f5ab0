using System;
using System.Net.Sockets;

using lordetra.transport.io;

namespace lordetra.transport.udp
{
    public class ClientConnection : lordetra.transport.ClientConnection
    {
        Socket _udp;

        public ClientConnection(lordetra.transport.ServerPool pool, Socket socket) : base(pool)
        {
            _udp = socket;
            _send = new SendBuffer(1440, FlushData, pool.Key, pool.IV);
            _receive = new ReceiveBuffer(1500, ReadData, pool.Key, pool.IV) { Handler = OnPacket };
            _receive.Start();
        }

        private void FlushData(byte[] buffer, int offset, int count)
        {
        }

        private int ReadData(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                OnDisconnect();
                return 0;
            }

            if (_disposed)
            {
                return 0;//пока не решим никак
            }
            try
            {
                return _udp.Receive(buffer, offset, count, SocketFlags.None);
            }
            catch (SocketException)
            {
                //Disconnected
                OnDisconnect();
            }
            catch (Exception e)
            {
                OnError(e);
            }
            return 0;
        }

        protected override void Stop()
        {
            _disposed = true;
            _send.Dispose();
            _receive.Dispose();
            _udp.Dispose();
        }

        public override void Start()
        {
        }

        public override bool IsConnected => _isok;
    }
}
