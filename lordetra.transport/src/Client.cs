/*
 * Base for a connected endpoint that frames packets onto a send buffer and dispatches packets
 * taken from a receive buffer. Each outgoing packet gets a fresh index and this endpoint's ID when
 * those are unset, and is written as header plus payload under a lock on the send buffer. An
 * incoming packet goes first to connection acceptance, then to a pending request it matches, then
 * to InPacket subscribers, and finally to the Coordinator queue. Requests register a RequestItem
 * under their index, send, and then block until a matching reply arrives or the timeout passes. A
 * send failure marks the client disposed, calls Stop and raises ConnectionError once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using lordetra.transport.coordinator;
using lordetra.transport.exceptions;
using lordetra.transport.io;
using lordetra.transport.messages;

namespace lordetra.transport
{

    public abstract class Client : IDisposable, ITransport
    {
        /// <summary>
        /// Identifies this endpoint. It is stamped into the PointID of outgoing packets that have
        /// none and is sent in the authentication packet.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        private object _sync = new object();

        private readonly object _requestssync = new object();
        private List<RequestItem> _requests = new List<RequestItem>();

        /// <summary>
        /// True only when the constructor created its own Coordinator, which Dispose then disposes.
        /// </summary>
        protected bool _disposecoordinator;

        protected readonly Coordinator _coordinator;
        protected SendBuffer _send;

        protected ReceiveBuffer _receive;
        /// <summary>
        /// Last issued packet index, advanced by getIndex under _sync.
        /// </summary>
        protected long _index;

        protected bool _disposed;

        /// <summary>
        /// A null coordinator makes the client create and own one, built with argument 5.
        /// </summary>
        public Client(Coordinator coordinator)
        {
            if (coordinator == null)
            {
                _disposecoordinator = true;

                _coordinator = new Coordinator(5);
            }
            else
            {
                _coordinator = coordinator;
            }
        }

        public Coordinator Coordinator => _coordinator;


        public abstract bool IsConnected { get; }

        /// <summary>
        /// Setting _disposed first makes Send, OnPacket, OnConnect and OnError return early while
        /// Stop runs.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            if (_coordinator is not null && !_coordinator.IsDisposed && _disposecoordinator)
            {
                _coordinator.Dispose();
            }

            Stop();
        }

        public abstract void Connect();
        internal event PacketHandler InPacket;

        /// <summary>
        /// Parses the header at offset and the payload right after it. An auth-accept packet raises
        /// Connected and is not dispatched further. A class packet that satisfies a pending request
        /// goes only to that request. Otherwise InPacket subscribers may mark the packet handled,
        /// and unhandled packets are queued on the Coordinator.
        /// </summary>
        protected void OnPacket(byte[] buffer, int offset, int size)
        {
            if (_disposed)
            {
                return;
            }

            var header = PacketHeader.Get(buffer, offset);
            var packet = DataPacket.Get(header, buffer, offset + PacketHeader.Size, header.DataLength);

            if (header.Type == PacketHeader.PacketTypes.ptauthaccept)
            {
                OnConnect(new ConnectedArgs());
            }
            else
            {
                if (header.Type == PacketHeader.PacketTypes.ptclass && CheckRequests(packet))
                {
                    return;
                }

                var e = new PacketArgs(this, packet);
                InPacket?.Invoke(this, e);

                if (e.Handled)
                {
                    return;
                }

                _coordinator.Enqueue(this, packet);
            }
        }

        #region Connection

        public delegate void ConnectedHandler(object sender, ConnectedArgs e);

        public delegate void ConnectedErrorHandler(object sender, ConnectedErrorArgs e);

        public event ConnectedHandler Connected;
        protected void OnConnect(ConnectedArgs e)
        {
            if (_disposed)
            {
                return;
            }

            // Connected is raised on a pool thread after about 100 ms, so its handlers do not run
            // on the thread that delivered the packet.
            Task.Run(() =>
            {
                Task.Delay(100).Wait();
                Connected?.Invoke(this, e);
            });
        }
        public class ConnectedArgs : EventArgs
        {
        }

        public event ConnectedErrorHandler ConnectionError;

        /// <summary>
        /// The _disposed check makes this run at most once. A second error, or an error after
        /// Dispose, raises nothing.
        /// </summary>
        protected void OnError(Exception e)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Stop();
            ConnectionError?.Invoke(this, new ConnectedErrorArgs(e));
        }

        public class ConnectedErrorArgs : EventArgs
        {
            public ConnectedErrorArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }

            public override string ToString()
            {
                return Exception?.ToString();
            }
        }
        protected void OnDisconnect(Exception ex)
        {
            OnError(new IPCDisconnectException(ex));
        }

        #endregion

        #region Send
        /// <summary>
        /// Both keys are generated here and put into the auth packet. The receive side switches to
        /// them before sending, so a reply can be read with them. The send side switches only after
        /// Send returns, so the auth packet itself is written before the switch.
        /// </summary>
        protected void DoAuth(string pointid)
        {
            var key = Utils.GenKey();
            var key2 = Utils.GenKey();

            DataPacket packet = DataAuth.Create(key, key2, pointid, _id);

            _receive.SwitchKey(key, key2);

            Send(packet);

            _send.SwitchKey(key, key2);
        }

        /// <summary>
        /// Wraps from long.MaxValue back to 1, so an issued index is never 0, the value Send treats
        /// as unset.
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
        /// Returns false without sending after dispose. Both header lengths are set from the
        /// serialized payload before the header itself is serialized, so the header describes the
        /// actual payload size. Any exception while writing calls OnError, which stops the client,
        /// and the method returns false.
        /// </summary>
        public bool Send(DataPacket packet)
        {
            if (_disposed)
            {
                return false;
            }

            if (packet.Header.Index == 0)
            {
                packet.Header.Index = getIndex();
            }

            if (packet.Header.PointID == Guid.Empty)
            {
                packet.Header.PointID = _id;
            }

            var data = packet.GetData();
            packet.Header.SourceLength = data.Length;
            packet.Header.DataLength = data.Length;
            var header = packet.Header.GetBytes();

            try
            {
                // Locking the send buffer keeps one packet's Begin, header, payload, Flush and End
                // together when several threads send at once.
                lock (_send)
                {
                    _send.Begin(header.Length + data.Length);
                    _send.Add(header);
                    _send.Add(data);

                    _send.Flush();
                    _send.End();
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
                return false;
            }

            return true;
        }

        public bool Send(object obj)
        {
            return Send(new DataClass(obj));
        }
        #endregion

        #region Request

        /// <summary>
        /// Takes the first pending request whose Check accepts the packet and removes it under the
        /// lock. Its handler then runs outside the lock.
        /// </summary>
        private bool CheckRequests(DataPacket packet)
        {
            RequestItem req = null;

            lock (_requestssync)
            {
                foreach (var r in _requests)
                {
                    if (r.Check(packet))
                    {
                        req = r;
                        _requests.Remove(r);
                        break;
                    }
                }
            }

            if (req != null)
            {
                req.Run(this, packet);
                return true;
            }

            return false;
        }

        private async Task Request(object obj, RequestItem.ResponseClassHandler parser, int timeout = 10000)
        {
            await Request(new DataClass(obj), (source, packet) => parser.Invoke(source, (DataClass)packet), timeout)
                .ConfigureAwait(false);

        }

        /// <summary>
        /// Runs the blocking request on a pool thread. The parser is invoked in every case, with a
        /// null source and result when the send failed or the timeout passed.
        /// </summary>
        private async Task Request(DataPacket request, RequestItem.ResponseHandler parser, int timeout = 10000)
        {
            await Task.Run(() =>
                {
                    using (var sync = new ManualResetEvent(false))
                    {

                        var index = getIndex();

                        DataPacket result = null;
                        ITransport source = null;

                        RequestItem.ResponseHandler handler = (s, packet) =>
                        {
                            result = packet;
                            source = s;
                            sync.Set();
                        };

                        RequestItem r = new RequestItem(index, handler);

                        lock (_requestssync)
                        {
                            _requests.Add(r);
                        }

                        // The entry was registered before sending, so a reply that arrives
                        // immediately still finds it under this index.
                        request.Header.Index = index;
                        if (!Send(request))
                        {
                            lock (_requestssync)
                            {
                                _requests.Remove(r);

                            }
                        }
                        else
                        {
                            if (!sync.WaitOne(timeout))
                            {
                                lock (_requestssync)
                                {
                                    _requests.Remove(r);
                                }
                            }
                        }

                        sync.Dispose();
                        handler = null;
                        r.Dispose();
                        r = null;

                        parser.Invoke(source, result);
                    }
                })
                .ConfigureAwait(false);
        }
        public async Task Request(object obj, RequestResult.RequestResultHandler result)
        {
            await Request(obj, result, Config.RequestTimeout).ConfigureAwait(false);
        }

        /// <summary>
        /// Wraps the reply, or null when none arrived, in a RequestResult and passes it to the
        /// callback once the request completes.
        /// </summary>
        public async Task Request(object obj, RequestResult.RequestResultHandler result, int timeout)
        {
            DataClass packet = null;
            await Request(obj, (source, p) => packet = p, timeout)
                .ConfigureAwait(false);

            var res = new RequestResult(packet);
            result(res);
        }

        /// <summary>
        /// Returns null when no reply arrived, and throws when the reply is not a DataClass.
        /// </summary>
        public virtual DataClass RequestClass(object obj, int timeout = 10000)
        {
            DataClass packet = new DataClass(obj);
            var resp = Request(packet, timeout);
            if (resp == null)
            {
                return null;
            }

            if (resp is DataClass dc)
            {
                return dc;
            }

            throw new Exception("Ответ на запрос RequestClass должен быть пакет типа DataClass");
        }

        /// <summary>
        /// Blocking form: returns the matched reply, or null when Send failed or no reply arrived
        /// within timeout milliseconds. In both failure cases the pending entry is removed, so a
        /// later reply no longer matches it.
        /// </summary>
        public virtual DataPacket Request(DataPacket data, int timeout = 10000)
        {
            var sync = new ManualResetEvent(false);
            DataPacket result = null;
            ITransport source = null;

            RequestItem.ResponseHandler handler = (s, packet) =>
            {
                result = packet;
                source = s;
                sync.Set();
            };

            var index = getIndex();
            var r = new RequestItem(index, handler);

            lock (_requestssync)
            {
                _requests.Add(r);
            }

            data.Header.Index = index;
            if (!Send(data))
            {
                lock (_requestssync)
                {
                    _requests.Remove(r);
                }

                r = null;
                handler = null;
                return null;
            }

            if (!sync.WaitOne(timeout))
            {
                lock (_requestssync)
                {
                    _requests.Remove(r);
                }

                r = null;
                handler = null;
                return null;
            }

            handler = null;

            return result;
        }

        #endregion

        protected abstract void Stop();
    }
}
