/*
 * Holds the state shared by a server pool: the table of client connections keyed by client ID, a
 * reader-writer lock around that table, a Router, a Coordinator, and the key and IV that each
 * connection's buffers receive. Derived pools add connections through Add and remove them through
 * Remove. They report failures through OnError, which calls Router.Remove and then raises
 * ClientDisconnected or ClientError. Incoming packets reach Enqueue, which calls Router.Check,
 * offers them to InPacket handlers and passes unhandled ones to the Coordinator. Outgoing packets
 * go either to the one connection that Router.Get returns for the header's PointID or to every
 * connection under the read lock.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

using lordetra.transport.messages;

namespace lordetra.transport
{
    /// <summary>
    /// Основа для пула серверов
    /// </summary>
    public abstract class ServerPool : IDisposable
    {

        /// <summary>
        /// Запуск пула
        /// </summary>
        public abstract void Start();
        /// <summary>
        /// Остановка пула
        /// </summary>
        public abstract void Stop();

        #region [Проперти]

        /// <summary>
        /// Ссылка на роутер
        /// </summary>
        internal Router Router { get; } = new Router();

        /// <summary>
        /// Код для блокировок
        /// </summary>
        protected readonly ReaderWriterLockSlim _sync = new ReaderWriterLockSlim();
        
        /// <summary>
        /// Идентификатор пула
        /// </summary>
        public Guid ID { get; } = Guid.NewGuid();

        /// <summary>
        /// Координатор
        /// </summary>
        public coordinator.Coordinator Coordinator { get; } = new coordinator.Coordinator(5);

        /// <param name="point">Имя сервера</param>
        public ServerPool(string point, byte[] key, byte[] iv)
        {
            // The arrays are stored by reference, so every connection built later gets these same
            // arrays for its buffers.
            Key = key;
            IV = iv;
        }

        public ServerPool(string point, string key, string iv)
        {
            // The strings become their UTF-8 bytes, so the buffers see a byte length rather than a
            // character count: 16 ASCII characters give 16 bytes, but non-ASCII characters take
            // two or more bytes each.
            Key = System.Text.Encoding.UTF8.GetBytes(key);
            IV = System.Text.Encoding.UTF8.GetBytes(iv);
        }


        /// <summary>
        /// Ключ для шифровки ими содержимого
        /// </summary>
        internal byte[] Key { get; }

        /// <summary>
        /// Вектор для ключа шифровки ними содержимого
        /// </summary>
        internal byte[] IV { get; }

        /// <summary>
        /// Список подключенных клиентов
        /// </summary>
        public ConcurrentDictionary<Guid, ClientConnection> Connections => _connections;

        /// <summary>
        /// Список подключенных клиентов
        /// </summary>
        protected ConcurrentDictionary<Guid, ClientConnection> _connections = new ConcurrentDictionary<Guid, ClientConnection>();

        #endregion
        #region  Освобождение ресурсов

        /// <summary>
        /// Disposing is raised first, while the connections, the Coordinator and the Router still
        /// exist. Each connection is then disposed under the write lock, so no send or enumeration
        /// that holds the read lock is in progress.
        /// </summary>
        public void Dispose()
        {
            Disposing?.Invoke();

            _sync.EnterWriteLock();
            foreach (var c in _connections.Values)
            {
                c.Dispose();
            }
            _connections.Clear();
            _sync.ExitWriteLock();

            // The write lock is released above before the lock is disposed, because disposing a
            // ReaderWriterLockSlim while it is held throws.
            _sync?.Dispose();
            Coordinator?.Dispose();
            Router?.Dispose();
        }

        /// <summary>
        /// Событие перед освобождением ресурсов
        /// </summary>
        public event Action Disposing;

        #endregion
        #region  Рассылка данных

        /// <summary>
        /// Raised by Enqueue for each incoming packet before the Coordinator sees it. A handler
        /// that sets Handled stops the packet there.
        /// </summary>
        internal event PacketHandler InPacket;

        /// <summary>
        /// Wraps the object in a DataClass and routes it through Send(DataPacket), dropping the
        /// bool that method returns.
        /// </summary>
        public void Send(object obj)
        {
            Send(new DataClass(obj));
        }

        public void SendToApp(object obj, string app)
        {
            SendToApp(new DataClass(obj), app);
        }

        /// <summary>
        /// Sends to each connected client whose Params.Assembly starts with the lower-cased app
        /// name. The StartsWith check itself is case-sensitive, so an Assembly value holding
        /// upper-case letters never matches. A null app throws before the lock is taken. A send
        /// that throws on one client is swallowed, so the remaining clients still get the packet.
        /// </summary>
        public void SendToApp(DataPacket obj, string app)
        {
            var source = app.ToLower();
            // The read lock keeps Add and Remove, which take the write lock, from changing the
            // table while the loop runs.
            _sync.EnterReadLock();
            foreach (var c in _connections.Values)
            {
                if (c.IsConnected && c.Params.Assembly.StartsWith(source))
                {
                    try
                    {
                        c.Send(obj);
                    }
                    catch { }
                }
            }
            _sync.ExitReadLock();

        }

        /// <summary>
        /// Рассылка данных пулом (исключая отправителя)
        /// </summary>
        public void SendOther(object obj, Guid exclude)
        {
            // An empty pool skips building the DataClass at all.
            if (_connections.Count > 0)
            {
                SendOther(new DataClass(obj), exclude);
            }
        }

        /// <summary>
        /// Рассылка данных пулом (исключая отправителя)
        /// </summary>
        public void SendOther(DataPacket packet, Guid exclude)
        {
            if (_connections.Count > 0)
            {
                // PointID and Index are saved here because every send in the loop clears them.
                // They are written back after the loop, so the caller gets its packet back
                // unchanged.
                var pointid = packet.Header.PointID;
                var index = packet.Header.Index;
                //сюда иногда успевают добавляться новые подключения и крашат всё приложение
                _sync.EnterReadLock();
                foreach (var p in _connections)
                {
                    if (p.Key != exclude)
                    {
                        // Locking the connection object keeps two concurrent SendOther calls from
                        // sending to the same connection at once.
                        lock (p.Value)
                        {
                            try
                            {
                                packet.Header.PointID = Guid.Empty;
                                packet.Header.Index = 0;
                                p.Value.Send(packet);
                            }
                            catch { }
                        }
                    }
                }
                _sync.ExitReadLock();
                packet.Header.PointID = pointid;
                packet.Header.Index = index;
            }
        }


        /// <summary>
        /// Рассылка данных всем клиентам
        /// </summary>
        ///  <returns>Отправлено (проверять только для не ответов)</returns>
        public bool Send(DataPacket packet)
        {
            // The result starts as true, so a broadcast, an empty pool, or a non-reply sent into
            // an empty pool all report success. Only a send to one routed target can return false.
            bool result = true;
            // With AnswerID zero, the packet goes to the connection the Router returns for its
            // PointID, or to every connection when there is none.
            if (packet.Header.AnswerID == 0)
            {
                if (_connections.Count > 0)
                {
                    ClientConnection target = null;
                    // An empty PointID skips the Router lookup and goes straight to the broadcast.
                    if (packet.Header.PointID != Guid.Empty)
                    {
                        target = Router.Get(packet.Header.PointID);
                    }
                    if (target == null)
                    { 
                        //если дествительно нет куда слать, то шлём всем
                        _sync.EnterReadLock();
                        foreach (var p in _connections.Values)
                        {
                            // Unlike SendOther, nothing is restored afterwards, so after a
                            // broadcast the caller's packet keeps the cleared PointID and Index.
                            packet.Header.PointID = Guid.Empty;
                            packet.Header.Index = 0;
                            try
                            {
                                p.Send(packet);
                            }
                            catch { }
                        }
                        _sync.ExitReadLock();
                    }
                    else
                    {
                        result = target.Send(packet);
                    }
                }
            }
            else
            {
                //роутер может сбрасывать в ноль
                var target = Router.Get(packet.Header.PointID);
                // When the Router returns no connection for a reply, AnswerID is set to zero and
                // the method calls itself. The second pass takes the non-reply branch, so it
                // recurses only once. For example, a reply with AnswerID 7 and an unknown PointID
                // is broadcast to all connections with AnswerID 0.
                if (target == null)
                {
                    packet.Header.AnswerID = 0;
                    result = Send(packet);
                }
                else
                {
                    result = target.Send(packet);
                }
            }
            return result;
        }

        /// <summary>
        /// Relays the packet to every connection except the one whose table key equals the packet's
        /// own PointID.
        /// </summary>
        public void Translate(DataPacket packet)
        {
            SendOther(packet, packet.Header.PointID);
        }

        public void Translate(object obj, Guid sourceid)
        {
            SendOther(obj, sourceid);
        }

        /// <summary>
        /// Приём данных для входящих
        /// </summary>
        internal void Enqueue(ClientConnection c, DataPacket packet)
        {
            //сверка роутера перед всем
            Router.Check(packet.Header.PointID, c);

            // PacketArgs carries the connection and the packet to InPacket handlers. Its Handled
            // flag, read after all handlers have run, decides whether the Coordinator gets the
            // packet.
            var args = new PacketArgs(c, packet);
            InPacket?.Invoke(c, args);

            if (!args.Handled)
            {
                Coordinator.Enqueue(c, packet);
            }
        }
        #endregion
        #region [Idents]

        public delegate void ClientAuthHandler(ClientConnection c, ClientConnection.AuthArgs e);
        public event ClientAuthHandler ClientAuth;

        /// <summary>
        /// The auth arguments are stored on the connection before any handler runs, so Params is
        /// set even when authorization fails. With no ClientAuth subscriber every client is
        /// accepted. With subscribers, the IsAuth value left on the arguments after all of them
        /// have run decides.
        /// </summary>
        public bool Auth(ClientConnection cc, ClientConnection.AuthArgs e)
        {
            cc.Params = e;
            if (ClientAuth != null)
            {
                ClientAuth(cc, e);
                //если нет перехватчика считаем что всё хорошо
                return e.IsAuth;
            }
            return true;
        }

        #endregion

        #region Подключения

        public delegate void ClientErrorHandler(object sender, ClientErrorArgs e);
        public event ClientErrorHandler ClientError;
        /// <summary>
        /// Router.Remove is called first. Then exactly one event is raised: ClientDisconnected when
        /// the exception is an IPCDisconnectException, ClientError for any other exception.
        /// </summary>
        protected void OnError(ClientErrorArgs e)
        {
            Router.Remove(e.Client);

            /*
             * Порядок вызова событий...
             * - отдаём ошибку на разбор если она не равна ошибке разрыва соединения
             * - отдаём ошибку на разбор пользователю
             */

            if (e.Exception is exceptions.IPCDisconnectException)
                ClientDisconnected?.Invoke(this, new ClientConnectedArgs { Client = e.Client });

            else ClientError?.Invoke(this, e);
        }

        public delegate void ClientConnectedHandler(object sender, ClientConnectedArgs e);
        public event ClientConnectedHandler ClientConnected;
        public event ClientConnectedHandler ClientDisconnected;

        protected void OnConnected(ClientConnectedArgs e)
        {
            // Handlers run on a thread-pool task, so the caller does not wait for them, and
            // exceptions they throw do not reach the caller.
            Task.Run(() => { ClientConnected?.Invoke(this, e); });
        }

        /// <summary>
        /// Блокировка коллекции для чтения из вне
        /// </summary>
        public void ConnectionsLock()
        {
            // Takes the same read lock that the send methods use, which blocks Add and Remove
            // until ConnectionsUnlock runs on the same thread. The lock is created without
            // recursion support, so calling Send, SendOther or TryGet on that thread in between
            // throws.
            _sync.EnterReadLock();
        }

        /// <summary>
        /// Освобождение коллекции
        /// </summary>
        public void ConnectionsUnlock()
        {
            // Must run on the thread that called ConnectionsLock, because ReaderWriterLockSlim
            // does not let another thread release a read lock.
            _sync.ExitReadLock();
        }

        protected void Add(ClientConnection connection)
        {
            _sync.EnterWriteLock();
            // TryAdd keeps the first connection registered for a ClientID. A second connection
            // with the same ID is not stored, and no error is raised.
            _connections.TryAdd(connection.Params.ClientID, connection);
            _sync.ExitWriteLock();
        }

        /// <summary>
        /// Проверка наличия определённого ID в пуле
        /// </summary>
        protected bool Have(Guid id)
        {
            bool r;
            _sync.EnterReadLock();
            r = _connections.ContainsKey(id);
            _sync.ExitReadLock();
            return r;
        }


        protected bool TryGet(Guid id, out ClientConnection client)
        {
            bool r;
            _sync.EnterReadLock();
            r = _connections.TryGetValue(id, out client);
            _sync.ExitReadLock();
            return r;
        }

        protected void Remove(Guid id)
        {
            // An ID that is not in the table returns without taking the lock, so removing a
            // missing ID does nothing.
            if (_connections.ContainsKey(id))
            {
                _sync.EnterWriteLock();
                _connections.TryRemove(id, out _);
                _sync.ExitWriteLock();
            } 
        }

        public class ClientErrorArgs : EventArgs
        {
            /// <summary>
            /// Client stays null when a connection failed before its object existed, as in the TCP
            /// pool's accept path.
            /// </summary>
            public ClientConnection Client { get; internal set; }
            public Exception Exception { get; internal set; }
        }

        public class ClientConnectedArgs : EventArgs
        {
            public ClientConnection Client { get; set; }
        }
        #endregion
    }
}
