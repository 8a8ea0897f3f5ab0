/*
 * Server-side base for one client's connection. Subclasses supply the transport: Start, Stop,
 * IsConnected and the two buffers. They pass each received frame to OnPacket. The first decoded
 * packet must be an auth packet: its key and IV are applied to both buffers, the pool approves or
 * rejects the client, and an accept packet is sent back. After that, class packets are first
 * matched to pending requests by AnswerID, and any packet left unmatched goes to InPacket
 * subscribers and then, unless handled, to the pool's queue. Request registers a RequestItem under
 * _syncreq before sending, then blocks until the matching response sets its event or the timeout
 * ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using lordetra.transport.io;
using lordetra.transport.messages;
using lordetra.transport.exceptions;

namespace lordetra.transport
{
    public abstract class ClientConnection : IDisposable, ITransport
    {
        #region Properties
        /// <summary>
        /// Generated once per connection; Send uses it as the PointID of packets that have none,
        /// and the synchronous Request always stamps it.
        /// </summary>
        public Guid ID { get; } = Guid.NewGuid();
        /// <summary>
        /// Assigned in OnPacket from the auth packet's settings, before the pool decides whether to
        /// accept the client.
        /// </summary>
        public AuthArgs Params { get; internal set; }
        public abstract bool IsConnected { get; }        
        public bool IsOK => _isok;

        protected bool _disposed = false;
        /// <summary>
        /// Becomes true only after Pool.Auth accepts the client.
        /// </summary>
        protected bool _isok = false;
        /// <summary>
        /// Last index handed out by getIndex; read and written only under _sync.
        /// </summary>
        protected long _index = 0;

        /// <summary>
        /// Assigned by subclasses. On auth, SwitchKey is called on both buffers. Send also locks on
        /// _send, so it must be non-null before anything is sent.
        /// </summary>
        protected ReceiveBuffer _receive = null;
        protected SendBuffer _send = null;

        private ServerPool Pool { get; }
        private bool _auth = false;

        private object _sync = new object();
        /// <summary>
        /// Guards _requests. Both Request overloads add and remove items under it, and
        /// CheckRequests scans and removes under it.
        /// </summary>
        private ReaderWriterLockSlim _syncreq = new ReaderWriterLockSlim();
        private List<RequestItem> _requests = new List<RequestItem>();
        #endregion

        public class ConnectedErrorArgs : EventArgs
        {
            public ConnectedErrorArgs(Exception exception)
            {
                Exception = exception;
            }
            public Exception Exception { get; }
        }

        /// <summary>
        /// Read-only view of the settings a client sends in its auth packet. IsAuth starts false
        /// and Auth() sets it to true; nothing sets it back.
        /// </summary>
        public class AuthArgs : EventArgs
        {
            public Guid ClientID => _settings.clientid;
            public string PointID => _settings.point;
            public string Assembly => _settings.assembly;
            public string Domain => _settings.domain;
            public string User => _settings.username;
            public string Machine => _settings.machine;
            public bool GUI => _settings.gui;
            public int ProcessID => _settings.pid;
            public string Path => _settings.path;
            public bool IsDynamic => _settings.dynamic;
            public bool IsTrusted => _settings.trusted;
            public int SessionID => _settings.sessionid;
            public bool IsAuth { get; private set; }

            internal AuthArgs(DataAuth.SwitchSettings settings) => _settings = settings;
            public void Auth() => IsAuth = true;

            public override string ToString()
            {
                return $"CID: {ClientID}, EntryPoint: {PointID}, {Assembly}, {Domain}\\{Machine}\\{User}, GUI: {GUI}, SessionID: {SessionID}, PID: {ProcessID}, Path: {Path}, Dyn: {IsDynamic}, Trusted: {IsTrusted}";
            }

            private DataAuth.SwitchSettings _settings;
        }

        public delegate void ConnectionErrorHandler(object sender, ConnectedErrorArgs e);
        public delegate void DisconnectHandler(ClientConnection client);

        protected ClientConnection(ServerPool pool)
        {
            Pool = pool;
        }

        #region Public Methods
        /// <summary>
        /// Delegates to the subclass's Stop. Send also reaches this when a write fails.
        /// </summary>
        public void Dispose() => Stop();

        public event ConnectionErrorHandler ConnectionError;
        public event DisconnectHandler Disconnect;

        internal event PacketHandler InPacket;
        #endregion

        #region Abstract Methods
        public abstract void Start();
        protected abstract void Stop();
        #endregion

        #region Protected utils methods
        /// <summary>
        /// Polls every 100 ms and returns once authentication has completed or the connection is
        /// disposed. On the tenth poll without either, about one second in, it throws
        /// IPCAuthentificationException.
        /// </summary>
        protected void WaitAuth()
        {
            int a = 0;
            while (!_auth && !_disposed)
            {
                Task.Delay(100).Wait();
                a++;
                if (a == 10) throw new IPCAuthentificationException();
            }
        }

        /// <summary>
        /// Expects buffer[offset, offset+size) to hold one frame: a PacketHeader.Size header
        /// followed by the payload.
        /// </summary>
        protected void OnPacket(byte[] buffer, int offset, int size)
        {            
            if (_disposed) return;

            // The last test rejects frames that run past the buffer. For example, a 100-byte
            // buffer with offset 60 and size 48 gives 60 > 52, so the frame is dropped.
            if (buffer == null || offset < 0 || size < PacketHeader.Size || offset > buffer.Length - size) return;

            var header = PacketHeader.Get(buffer, offset);
            // The payload length the header declares must fit in the bytes after the header. With
            // size 148, DataLength may be at most 100.
            if (header.DataLength < 0 || header.DataLength > size - PacketHeader.Size) return;

            var packet = DataPacket.Get(header, buffer, offset + PacketHeader.Size, header.DataLength);

            if (packet == null)
            {
                // нет дешифровщика
                return;
            }

            if (!_auth)
            {
                if (packet is DataAuth d)
                {
                    // Both directions switch to the key and IV the client sent. _send is switched
                    // before the accept reply below is written.
                    _send.SwitchKey(d.Settings.key, d.Settings.iv);
                    _receive.SwitchKey(d.Settings.key, d.Settings.iv);
                    Params = new AuthArgs(d.Settings);
                    // On rejection, Stop closes the connection and the packet is dropped; _auth
                    // stays false.
                    if (Pool.Auth(this, Params))
                    {
                        _auth = true;
                        _isok = true;
                        Send(new DataAuthAccept(d)); // отчет об успешной авторизации
                    }
                    else
                    {
                        Stop(); // авторизация не выполнена
                    }
                    return;
                }
                // Any other first packet makes OnPacket throw to the subclass that called it.
                throw new InvalidOperationException(); // первый пакет не авторизация
            }

            // Only class packets are tried against pending requests; other types go straight to
            // subscribers and the pool.
            if(header.Type == PacketHeader.PacketTypes.ptclass)
            {
                if (!CheckRequests(this, packet))
                {
                    var pa = new PacketArgs(this, packet);
                    InPacket?.Invoke(this, pa);
                    // A subscriber that sets Handled keeps the packet out of the pool's queue.
                    if (!pa.Handled) Pool.Enqueue(this, packet);
                }                              
            }
            else
            {
                var pa = new PacketArgs(this, packet);
                InPacket?.Invoke(this, pa);
                if (!pa.Handled) Pool.Enqueue(this, packet);
            }            
        }

        /// <summary>
        /// Increments under _sync and wraps from long.MaxValue back to 1, so 0 is never returned.
        /// Send relies on this, since it treats Index 0 as unset.
        /// </summary>
        protected long getIndex()
        {
            long result = 0;
            lock (_sync)
            {
                _index = _index < long.MaxValue ? _index + 1 : 1;
                result = _index;
            }
            return result;
        }

        /// <summary>
        /// Stop runs before ConnectionError is raised, so handlers see a connection that has
        /// already been stopped.
        /// </summary>
        protected void OnError(Exception e)
        {
            Stop();
            ConnectionError?.Invoke(this, new ConnectedErrorArgs(e));
            // ошибка соединения
        }

        protected void OnDisconnect()
        {
            Stop();
            Disconnect?.Invoke(this);
        }

        /// <summary>
        /// Finds the first pending item whose ID equals the packet's AnswerID and removes it under
        /// the write lock. Its handler runs after the lock is released, so the handler may itself
        /// add or remove requests. Returns false when no item matches.
        /// </summary>
        protected bool CheckRequests(ITransport source, DataPacket packet)
        {            
            RequestItem item = null;
            // The same guard as Request's adds and removes.
            _syncreq.EnterWriteLock();
            try
            {
                foreach (var i in _requests)
                {
                    if (i.Check(packet))
                    {
                        item = i;
                        // The break right after Remove ends the foreach before the modified list
                        // is enumerated again.
                        _requests.Remove(i);
                        break;
                    }
                }
            }
            finally
            {
                _syncreq.ExitWriteLock();
            }

            if (item != null)
            {
                item.Run(this, packet);
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Wraps obj in a DataClass and casts the response for parser. A response that is not a
        /// DataClass reaches parser as null.
        /// </summary>
        public async Task Request(object obj, RequestItem.ResponseClassHandler parser, int timeout = 10000)
        {            
            await Request(new DataClass(obj), (source, packet) =>
            {
                parser(source, packet as DataClass);
            }, timeout);            
        }

        /// <summary>
        /// Runs the blocking wait on a thread-pool thread. parser is called exactly once: with the
        /// response, or with null source and result after a timeout or a failed send.
        /// </summary>
        public async Task Request(DataPacket request, RequestItem.ResponseHandler parser, int timeout = 10000)
        {
            await Task.Run(() => 
            {
                DataPacket result = null;
                ITransport source = null;

                var mre = new ManualResetEvent(false);
                long id = getIndex();

                RequestItem.ResponseHandler rh = (ITransport s, DataPacket packet) => { result = packet; source = s; mre.Set(); };

                RequestItem ri = new RequestItem(id, rh);
                _syncreq.EnterWriteLock();
                _requests.Add(ri);
                _syncreq.ExitWriteLock();
               
                // The index is set only after the RequestItem is in the list, so a fast reply
                // cannot arrive before there is an item to match it.
                request.Header.Index = id;
                if (Send(request))
                {
                    // On timeout the item is removed, so a late reply no longer matches and passes
                    // to subscribers and the pool instead.
                    if (!mre.WaitOne(timeout))
                    {
                        _syncreq.EnterWriteLock();
                        _requests.Remove(ri);
                        _syncreq.ExitWriteLock();
                    }
                }
                else
                {
                    _syncreq.EnterWriteLock();
                    _requests.Remove(ri);
                    _syncreq.ExitWriteLock();
                }

                mre.Dispose();
                mre = null;
                rh = null;
              
                parser(source, result);
            });            
        }
       
        /// <summary>
        /// Returns null when the request times out or the send fails, and throws if the reply is
        /// some other packet type.
        /// </summary>
        public virtual DataClass Request(object obj, int timeout = 10000)
        {
            DataClass data = new DataClass(obj);
            var packet = Request(data, timeout);
            if (packet == null) return null;

            if (packet is DataClass r) return r;
            throw new Exception("Ответ на запрос RequestClass должен быть пакет типа DataClass");
        }

        /// <summary>
        /// Missing PointID and Index are filled in first. The header's length fields are then set
        /// to the encoded payload length, and the header and payload are written as one
        /// Begin/Add/Flush unit while holding the lock on _send, so frames from concurrent senders
        /// do not interleave. Any exception disposes the connection and returns false.
        /// </summary>
        public bool Send(DataPacket packet)
        {
            if (packet.Header.PointID == Guid.Empty) packet.Header.PointID = ID;
            if (packet.Header.Index == 0) packet.Header.Index = getIndex();

            var data = packet.GetData();

            packet.Header.SourceLength = data.Length;
            packet.Header.DataLength = data.Length;
            var head = packet.Header.GetBytes();
            
            try
            {
                lock (_send)
                {
                    _send.Begin(head.Length + data.Length);
                    _send.Add(head);
                    _send.Add(data);
                    _send.Flush();
                }
            }
            catch(Exception)
            {
                Dispose();
                return false;
            }
            return true;            
        }

        public bool Send(object obj)
        {
            return Send(new DataClass(obj));
        }

        /// <summary>
        /// Registers the item before sending and waits up to timeout for CheckRequests to run its
        /// handler. Returns null on timeout; if the send fails, result stays null as well.
        /// Disposing the item clears its ID and drops its handler.
        /// </summary>
        public virtual DataPacket Request(DataPacket data, int timeout = 10000)
        {
            ManualResetEvent mre = new ManualResetEvent(false);
            DataPacket result = null;
            ITransport source = null;

            RequestItem.ResponseHandler rh = (ITransport sender, DataPacket packet) => { source = sender; result = packet; mre.Set(); };

            long id = getIndex();
            RequestItem ri = new RequestItem(id, rh);
            _syncreq.EnterWriteLock();
            _requests.Add(ri);
            _syncreq.ExitWriteLock();

            // Unlike Send, this overwrites any PointID already on the packet.
            data.Header.PointID = ID;
            data.Header.Index = id;

            if(Send(data))
            {
                if (!mre.WaitOne(timeout))
                {
                    _syncreq.EnterWriteLock();
                    ri.Dispose();
                    _requests.Remove(ri);
                    _syncreq.ExitWriteLock();
                    ri = null;
                    rh = null;
                    return null;
                }
            }
            else
            {
                _syncreq.EnterWriteLock();
                ri.Dispose();
                _requests.Remove(ri);
                _syncreq.ExitWriteLock();
            }

            mre.Dispose();
            mre = null;

            ri.Dispose();
            return result;
        }
    }
}
