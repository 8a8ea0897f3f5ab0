/*
 * Wraps an accepted TCP socket as a pool connection. A SendBuffer writes through FlushData to the
 * socket, and a ReceiveBuffer reads through ReadData and hands packets to OnPacket; both use the
 * pool's key and IV. The constructor starts receiving at once and then blocks in WaitAuth. If the
 * connection was stopped by then, the constructor throws IPCHeaderException carrying the remote
 * address, so the caller never gets a stopped connection object.
 */
using System;
using System.Net;
using System.Net.Sockets;

using lordetra.transport.exceptions;
using lordetra.transport.io;

namespace lordetra.transport.tcp
{
    public class ClientConnection : lordetra.transport.ClientConnection
    {
        private Socket _client;

        /// <summary>
        /// Удалённый адрес соединения
        /// </summary>
        public IPEndPoint RemotePoint => (IPEndPoint)_client.RemoteEndPoint;

        public override bool IsConnected
        {
            get
            {
                if (_disposed)
                    return false;

                return _client == null ? false : _client.Connected;
            }
        }

        public ClientConnection(ServerPool pool, Socket socket, int insize = 1024 * 1024, int outsize = 1024 * 64) : base(pool)
        {
            _client = socket;
            // The remote address is captured before waiting, so the exception below can still name
            // it after the socket is disposed.
            var clihost = socket.RemoteEndPoint.ToString();

            _send = new SendBuffer(outsize, FlushData, pool.Key, pool.IV);
            _receive = new ReceiveBuffer(insize, ReadData, pool.Key, pool.IV) { Handler = OnPacket };
            _receive.Start();

            WaitAuth(); //Ожидание завершения авторизации

            if (_disposed)
                throw new IPCHeaderException(clihost);
        }

        private void FlushData(byte[] buffer, int offset, int count)
        {
            // Once the connection is stopped, outgoing data is dropped without touching the
            // socket.
            if (_disposed)
                return;
            _client.Send(buffer, offset, count, SocketFlags.None);
        }

        private int ReadData(byte[] buffer, int offset, int count)
        {
            // A null buffer leads to OnDisconnect and a result of zero bytes.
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
                // A SocketException is treated as a disconnect, and any other exception goes to
                // OnError. Both paths, like a stopped connection, return 0 bytes.
                return _client.Receive(buffer, offset, count, SocketFlags.None);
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
            // _disposed is set before anything is disposed, so later FlushData and ReadData calls
            // return without using the socket.
            _disposed = true;
            _send.Dispose();
            _receive.Dispose();
            _client.Dispose();
        }

        /// <summary>
        /// Nothing happens here, because receiving already started in the constructor.
        /// </summary>
        public override void Start()
        {
        }
    }
}
