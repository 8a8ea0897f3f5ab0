/*
 * Keeps a set of server-side connections keyed by client ID, fed by the ServerPool's connect,
 * disconnect and error events. A connection joins automatically only when AutoIncluder accepts it.
 * Joining subscribes the collection to the connection's incoming packets, which are offered to
 * this collection's own Coordinator. The dictionary is guarded by a reader-writer lock: membership
 * changes take the write lock, while sends and enumeration take the read lock. Broadcasts reset
 * the packet's Index before each per-client send, and replies carrying an AnswerID are routed to
 * one connection through the pool's Router.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using lordetra.transport.coordinator;
using lordetra.transport.messages;

namespace lordetra.transport
{
    public class ClientCollection : IDisposable
    {
        private ServerPool _pool;
        private ReaderWriterLockSlim _sync = new ReaderWriterLockSlim();

        public Dictionary<Guid, ClientConnection> Connections { get; } = new Dictionary<Guid, ClientConnection>();
        public Coordinator Coordinator { get; } = new Coordinator(5);
        /// <summary>
        /// When true, packets are parsed by the Coordinator and still continue through the
        /// connection's own handling. When false, a packet the Coordinator accepts is marked
        /// Handled on the event args.
        /// </summary>
        public bool Passthrown { get; set; } = true;
        public ClientCollection(ServerPool pool)
        {
            _pool = pool;
            _pool.Disposing += _pool_Disposing;
            Wire();
        }

        public Func<ClientConnection, bool> AutoIncluder { get; set; }
        /// <summary>
        /// Unhooks the pool events and the per-connection handlers before clearing. The Coordinator
        /// and the lock are disposed last, because UnWire and the clear still use the lock.
        /// </summary>
        public void Dispose()
        {
            UnWire();

            AutoIncluder = null;

            _sync.EnterWriteLock();

            Connections.Clear();

            _sync.ExitWriteLock();

            Coordinator.Dispose();

            _sync.Dispose();
        }

        public event Action<ClientConnection> ClientAdd;
        public event Action<ClientConnection> ClientRemoved;
        /// <summary>
        /// Disposing the pool disposes this collection through this handler.
        /// </summary>
        private void _pool_Disposing()
        {
            Dispose();
        }


        private void Wire()
        {
            _pool.ClientConnected += _pool_ClientConnected;
            _pool.ClientDisconnected += _pool_ClientDisconnected;
            _pool.ClientError += _pool_ClientError;
        }

        /// <summary>
        /// Errors with no client attached are ignored.
        /// </summary>
        private void _pool_ClientError(object sender, ServerPool.ClientErrorArgs e)
        {
            if (e.Client != null)
            {
                Remove(e.Client.Params.ClientID);
            }
        }

        private void _pool_ClientConnected(object sender, ServerPool.ClientConnectedArgs e)
        {
            // With no AutoIncluder set, connections are never added automatically.
            if (AutoIncluder is not null && AutoIncluder.Invoke(e.Client))
            {
                Add(e.Client);

            }
        }

        private void ClientInPacket(object sender,
            PacketArgs e)
        {
            if (Passthrown)
            {
                Coordinator.Parse((ITransport)sender, e.Packet);
            }
            else
            {
                if (Coordinator.Parse((ITransport)sender, e.Packet))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The key check happens under the write lock, so two concurrent adds of one ID add it once.
        /// </summary>
        public void Add(ClientConnection client)
        {
            _sync.EnterWriteLock();
            var added = !Connections.ContainsKey(client.Params.ClientID);
            if (added)
            {
                client.InPacket += ClientInPacket;
                Connections.Add(client.Params.ClientID, client);
            }
            _sync.ExitWriteLock();

            if (added)
            {
                ClientAdd?.Invoke(client);
            }
        }

        /// <summary>
        /// A missing ID does nothing and raises no event. ClientRemoved runs only after the write
        /// lock is released.
        /// </summary>
        public void Remove(Guid id)
        {
            ClientConnection cc = null;

            _sync.EnterWriteLock();
            if (Connections.ContainsKey(id))
            {
                cc = Connections[id];
                cc.InPacket -= ClientInPacket;
                Connections.Remove(id);
            }

            _sync.ExitWriteLock();

            if (cc != null)
            {
                ClientRemoved?.Invoke(cc);
            }
        }

        /// <summary>
        /// BeginRead and EndRead let callers hold the read lock while reading Connections directly.
        /// They must be paired on the same thread.
        /// </summary>
        public void BeginRead()
        {
            _sync.EnterReadLock();
        }

        public void EndRead()
        {
            _sync.ExitReadLock();
        }

        private void _pool_ClientDisconnected(object sender, ServerPool.ClientConnectedArgs e)
        {
            Remove(e.Client.Params.ClientID);
        }

        private void UnWire()
        {
            _pool.ClientDisconnected -= _pool_ClientDisconnected;
            _pool.ClientConnected -= _pool_ClientConnected;
            _pool.ClientError -= _pool_ClientError;

            _sync.EnterReadLock();
            foreach (var client in Connections.Values)
            {
                client.InPacket -= ClientInPacket;
            }
            _sync.ExitReadLock();
        }

        /// <summary>
        /// Exceptions from the handler are caught per connection, so one failing call does not stop
        /// the walk over the rest.
        /// </summary>
        public void SafeEnum(Action<ClientConnection> handler)
        {
            _sync.EnterReadLock();
            foreach (var client in Connections.Values)
            {
                try
                {
                    handler(client);
                }
                catch (Exception)
                {
                }
            }

            _sync.ExitReadLock();
        }


        /// <summary>
        /// Sends to connections whose Assembly starts with app. Index is zeroed before each send,
        /// so each connection can assign its own. An empty PointID is replaced by the pool ID and
        /// keeps that value after the call.
        /// </summary>
        public void SendApp(DataPacket packet, string app)
        {
            if (packet.Header.PointID == Guid.Empty)
            {
                packet.Header.PointID = _pool.ID;
            }
            _sync.EnterReadLock();
            foreach (var client in Connections.Values)
            {
                try
                {
                    if (client.Params.Assembly.StartsWith(app))
                    {
                        packet.Header.Index = 0;
                        client.Send(packet);
                    }
                }
                catch (Exception)
                {
                }
            }

            _sync.ExitReadLock();
        }

        public void SendApp(object obj, string app)
        {
            SendApp(new DataClass(obj), app);
        }

        public void Send(object obj)
        {
            Send(new DataClass(obj));
        }

        /// <summary>
        /// Does nothing, and creates no packet, when there are no connections.
        /// </summary>
        public void SendOther(object obj, Guid exclude)
        {
            if (Connections.Count > 0)
            {
                SendOther(new DataClass(obj), exclude);

            }
        }

        /// <summary>
        /// Sends to every connection except exclude, then restores PointID and Index. When PointID
        /// was empty on entry, the restored value is the pool ID, because it is filled in before
        /// being saved.
        /// </summary>
        public void SendOther(DataPacket packet, Guid exclude)
        {
            if (packet.Header.PointID == Guid.Empty)
            {
                packet.Header.PointID = _pool.ID;
            }

            // Count is read before the lock is taken, so this empty check is only a shortcut.
            if (Connections.Count > 0)
            {

                var point = packet.Header.PointID;
                var index = packet.Header.Index;

                _sync.EnterReadLock();
                foreach (var client in Connections)
                {
                    if (client.Key != exclude)
                    {
                        try
                        {
                            packet.Header.Index = 0;
                            client.Value.Send(packet);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                _sync.ExitReadLock();

                packet.Header.PointID = point;
                packet.Header.Index = index;
            }
        }



        /// <summary>
        /// With AnswerID 0 the packet is broadcast to every connected client, with PointID and
        /// Index cleared before each send, and the result is true. An exception from any send ends
        /// the loop and is rethrown after the read lock is released. A non-zero AnswerID marks a
        /// reply. It goes only to the connection the Router finds for PointID, and the result is
        /// that Send's return value. A missing or not-OK connection, or an exception from that
        /// send, leaves the result true.
        /// </summary>
        public bool Send(DataPacket packet)
        {
            var r = true;
            if (packet.Header.AnswerID == 0)
            {
                if (Connections.Count > 0)
                {
                    Exception exception = null;

                    _sync.EnterReadLock();
                    try
                    {
                        foreach (var client in Connections.Values)
                        {
                            if (client.IsConnected)
                            {
                                packet.Header.PointID = Guid.Empty;
                                packet.Header.Index = 0;
                                client.Send(packet);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }
                    _sync.ExitReadLock();

                    if (exception is not null)
                    {
                        throw exception;
                    }
                }
                else
                {
                    r = true;
                }
            }
            else
            {
                var client = _pool.Router.Get(packet.Header.PointID);

                if (client?.IsOK == true)
                {
                    try
                    {
                        r = client.Send(packet);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return r;
        }


        /// <summary>
        /// Forwards a packet to every connection except the one named by the packet's own PointID.
        /// </summary>
        public void Translate(DataPacket packet)
        {
            SendOther(packet, packet.Header.PointID);

        }

        public void Translate(object obj, Guid sourceid)
        {
            SendOther(obj, sourceid);
        }
    }

}
