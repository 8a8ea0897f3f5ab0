/*
 * Serves one UDP peer on the server side, over a socket that the pool shares among all clients.
 * The pool receives each datagram and calls Push, which copies it into a blocking queue. The
 * receive buffer, started in the constructor, takes datagrams back out through ReadData and hands
 * packets to OnPacket. Stop marks the queue complete, which ends a blocked read.
 */
using System;
using System.Net.Sockets;

using lordetra.transport.io;

namespace lordetra.transport.udp
{
    public class ClientConnection : lordetra.transport.ClientConnection
    {
        Socket _udp;
        readonly System.Collections.Concurrent.BlockingCollection<byte[]> _datagrams = new System.Collections.Concurrent.BlockingCollection<byte[]>();

        /// <summary>
        /// A datagram from this connection's end point, received by the pool on the shared socket
        /// </summary>
        internal void Push(byte[] data, int count)
        {
            // Only the first count bytes are copied, so the pool can reuse its own buffer for the
            // next datagram.
            var datagram = new byte[count];
            Buffer.BlockCopy(data, 0, datagram, 0, count);
            if (!_datagrams.IsAddingCompleted) _datagrams.Add(datagram);
        }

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
                // This blocks until a datagram arrives; after Stop has completed adding and the
                // queue is empty, TryTake returns false and the read yields 0. A datagram longer
                // than count is cut short: 1600 bytes read with count 1500 give 1500, and the rest
                // is lost.
                if (!_datagrams.TryTake(out byte[] datagram, System.Threading.Timeout.Infinite)) return 0;
                var length = Math.Min(count, datagram.Length);
                Buffer.BlockCopy(datagram, 0, buffer, offset, length);
                return length;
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
            // The socket belongs to the pool and serves every client.
            _datagrams.CompleteAdding();
        }

        public override void Start()
        {
        }

        public override bool IsConnected => _isok;
    }
}
