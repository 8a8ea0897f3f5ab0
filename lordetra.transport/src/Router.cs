/*
 * Maps point Guids to the ClientConnection they were first registered with. Check adds a route
 * only for an unknown ID, so the first connection to claim an ID keeps it. Get is a lock-free
 * lookup that returns null for unknown IDs. Remove deletes every route pointing at a given
 * connection: it collects them under the read lock and then removes them under the write lock.
 * Dispose clears the map and disposes the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections.Concurrent;

namespace lordetra.transport
{
    class Router : IDisposable
    {
        class RouteInfo
        {
            public RouteInfo(Guid id, ClientConnection cc)
            {
                ID = id;
                Client = cc;
            }

            public Guid ID { get; }
            public ClientConnection Client { get; }            
        }

        ConcurrentDictionary<Guid, RouteInfo> _routes = new ConcurrentDictionary<Guid, RouteInfo>();
        ReaderWriterLockSlim _sync = new ReaderWriterLockSlim();

        public void Dispose()
        {
            _sync.EnterWriteLock();
            _routes.Clear();
            _sync.ExitWriteLock();
            if (_sync != null) _sync.Dispose();
        }

        internal void Check(Guid id, ClientConnection client)
        {
            _sync.EnterReadLock();
            if (!_routes.ContainsKey(id))
            {
                RouteInfo info = new RouteInfo(id, client);
                _routes.TryAdd(info.ID, info);
            }
            _sync.ExitReadLock();
        }

        internal ClientConnection Get(Guid id)
        {
            if (!_routes.TryGetValue(id, out RouteInfo info)) return null;
            return info.Client;
        }

        /// <summary>
        /// Two passes, so _routes is never changed while the foreach over it is running.
        /// </summary>
        internal void Remove(ClientConnection client)
        {
            List<KeyValuePair<Guid, RouteInfo>> items = new List<KeyValuePair<Guid, RouteInfo>>();                     
            _sync.EnterReadLock();
            foreach(var i in _routes)
            {
                if (i.Value.Client == client) items.Add(i);
            }
            _sync.ExitReadLock();
            _sync.EnterWriteLock();
            foreach(var i in items)
            {
                _routes.TryRemove(i.Key, out RouteInfo o);
            }
            _sync.ExitWriteLock();
        }
    }
}
