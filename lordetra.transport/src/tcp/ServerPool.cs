/*
 * Accepts TCP clients for the pool. Start opens a listener with the chosen buffer size and runs
 * the accept loop on a background thread. Each accepted socket then gets its own background
 * thread, where its connection is built and authorized, subscribed to for errors and disconnects,
 * added to the table and announced through ClientConnected. Errors and disconnects remove the
 * connection by client ID, report through OnError and dispose it. SetBuffers and TuneBuffers
 * return the pool, so they can be chained before Start.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using lordetra.transport.io;

namespace lordetra.transport.tcp
{
    public class ServerPool : lordetra.transport.ServerPool
    {
        private bool _run = false;
        private IPEndPoint _point;
        private TcpListener _listener;



        public enum Tunes
        {
            locals,
            remote
        }

        /// <summary>
        /// Applied to the listening socket by Start and changed by SetBuffers or TuneBuffers.
        /// </summary>
        private int BufferSize { get; set; } = 65536;

        public ServerPool(IPEndPoint point, byte[] key, byte[] iv) : base(point == null ? null : point.ToString(), key, iv)
        {
            // A null end point still reaches the base constructor, as a null name, and only then
            // fails here with a plain Exception.
            _point = point ?? throw new Exception("Базовая точка подключения не может быть пустой");
        }

        public ServerPool(IPEndPoint point, string key, string iv) : base(point == null ? null : point.ToString(), key, iv)
        {
            _point = point ?? throw new Exception("Базовая точка подключения не может быть пустой");
        }

        public ServerPool SetBuffers(int size)
        {
            // Before Start the size is kept for Start to apply.
            BufferSize = size;
            if (_listener == null) return this;
            // After Start, the new size is also written straight to the listening socket.
            _listener.Server.SendBufferSize = size;
            _listener.Server.ReceiveBufferSize = size;
            return this;
        }

        /// <summary>
        /// Установка значений буферов для разных сетей
        /// </summary>
        /// <param name="mode">Тип сети (локальная или подключение через интернет)</param>
        /// <param name="linkspeed">Скорость линка в мегабитах</param>
        /// <param name="ping">Скорость соединения в миллисекундах</param>
        /// <returns></returns>
        public ServerPool TuneBuffers(Tunes mode, int linkspeed, int ping)
        {
            // locals fixes the size at 131072 bytes and ignores linkspeed and ping. remote asks
            // AutoTuneBuffer with a 2 MiB cap; for example, 100 megabits and 50 ms give 262144.
            // Any other value leaves BufferSize unchanged. Only the field changes, so this must
            // run before Start to take effect.
            switch (mode)
            {
                case Tunes.locals:
                    BufferSize = 131072;
                    break;
                case Tunes.remote:
                    BufferSize = Utils.AutoTuneBuffer(linkspeed, ping, 1048576 * 2);
                    break;
            }
            return this;
        }

        public void Start(int backlog = 50)
        {
            _listener = new TcpListener(_point);
            // Set before the listener starts, because changing ExclusiveAddressUse on a started
            // TcpListener throws.
            _listener.ExclusiveAddressUse = true;
            _listener.Server.ReceiveBufferSize = BufferSize;
            _listener.Server.SendBufferSize = BufferSize;
            _listener.Start(backlog);

            var thr = new Thread(connectionloop) { IsBackground = true, Name = "server_tcp" };
            thr.Start();
        }

        private void connectionloop()
        {
            _run = true;
            while (_run)
            {
                Socket client = null;
                try
                {
                    client = _listener.AcceptSocket();
                }
                catch
                {
                    // AcceptSocket throws once Stop closes the listener; _run is then false, so
                    // the loop ends. An exception while _run is still true only skips to the next
                    // accept.
                    if (_run) continue;
                    break;
                }
                // Each client gets its own thread because the ClientConnection constructor blocks
                // until authorization ends, so one slow client does not hold up accepting the
                // others.
                var thr = new Thread(acceptclient) { Name = "client_accept", IsBackground = true };
                thr.Start(client);
            }
        }

        private void acceptclient(object client)
        {
            ClientConnection cc = null;
            try
            {
                // 1 MiB for receiving and 64 KiB for sending. If construction or authorization
                // throws, OnError gets arguments with no Client; that raises ClientError unless
                // the exception is an IPCDisconnectException.
                cc = new ClientConnection(this, (Socket)client, 1024 * 1024, 1024 * 64);
            }
            catch (Exception er)
            {
                //ошибку сообщаем и завершаем
                OnError(new ClientErrorArgs() { Exception = er });
                return;
            }
            //подписываем обработчики ошибок
            cc.ConnectionError += ClientConnectionError;
            cc.Disconnect += Cc_Disconnect;

            
            // The handlers are attached before Add. The connection goes into the table under the
            // ClientID set during Auth, so a second client with the same ID is not stored.
            Add(cc);
            cc.Start();
            // Raised only after the connection is in the table and started. The handlers run on a
            // thread-pool task.
            OnConnected(new ClientConnectedArgs { Client = cc });
        }

        private void Cc_Disconnect(lordetra.transport.ClientConnection client)
        {
            // The connection leaves the table first. OnError then raises ClientDisconnected, and
            // the connection is disposed only after those handlers have seen it.
            Remove(client.Params.ClientID);
            OnError(new ClientErrorArgs { Client = client, Exception = new exceptions.IPCDisconnectException() });
            client.Dispose();
        }

        private void ClientConnectionError(object sender, lordetra.transport.ClientConnection.ConnectedErrorArgs e)
        {
            // ClientError handlers run before cc is disposed, so they can still read its state.
            using (ClientConnection cc = (ClientConnection)sender)
            {
                Remove(cc.Params.ClientID);
                OnError(new ClientErrorArgs { Client = cc, Exception = e.Exception });
                cc.Dispose();
            }
            
        }

        public override void Start()
        {
            // This override uses a backlog of 250 instead of the default 50 of Start(int).
            Start(250);
        }

        public override void Stop()
        {
            // Clearing _run before stopping the listener lets the accept loop treat the exception
            // that follows as the end. Connections that were already accepted stay in the table
            // and stay open.
            _run = false;
            if (_listener != null)
            {
                _listener.Stop();
                _listener = null;
            }
        }
    }
}
