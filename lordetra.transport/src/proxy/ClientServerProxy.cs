/*
 * Bridges a server pool and a client by subscribing to InPacket on both. Each packet goes to the
 * base Proxy's OnPacket together with the direction it came from. When OnPacket returns true, the
 * packet is marked handled unless Passthrough is set; for the pool, a handled packet never reaches
 * its Coordinator. The overrides toclient and toserver send to the client or the pool. They raise
 * ClientError or ServerError when that send fails or there is nothing to send to.
 */
using System;
using lordetra.transport.messages;

namespace lordetra.transport.proxy
{
    public class ClientServerProxy : Proxy
    {
        private IPCClient _client;
        private ServerPool _server;

        public ClientServerProxy(ServerPool pool, IPCClient client)
        {
            Attach(pool);
            Attach(client);
        }

        public event EventHandler ServerError;
        public event EventHandler ClientError;

        /// <summary>
        /// The handler is removed from a previously attached pool first, so a replaced pool no
        /// longer feeds this proxy.
        /// </summary>
        void Attach(ServerPool pool)
        {
            if (_server != null)
                _server.InPacket -= _server_InPacket;

            _server = pool;
            _server.InPacket += _server_InPacket;
        }

        void Attach(IPCClient client)
        {
            if (_client != null)
                _client.InPacket -= _client_InPacket;

            _client = client;
            _client.InPacket += _client_InPacket;
        }

        private void _server_InPacket(ITransport sender, PacketArgs e)
        {
            if (OnPacket(e.Packet, Proxy.Directions.server))
            {
                // Passthrough leaves the packet unhandled, so it also continues along its normal
                // path.
                e.Handled = !Passthrough;
            }
        }

        private void _client_InPacket(ITransport sender, PacketArgs e)
        {
            if (OnPacket(e.Packet, Proxy.Directions.client))
            {
                e.Handled = !Passthrough;
            }
        }

        protected override void toclient(DataPacket packet)
        {
            if (_client?.IsConnected ?? false)
            {
                // A false result from the client's Send and a disconnected or missing client both
                // raise ClientError. In the missing case the sender argument is null.
                if (!_client.Send(packet))
                {
                    ClientError?.Invoke(_client, new EventArgs());
                }
            }
            else ClientError?.Invoke(_client, new EventArgs());
        }

        protected override void toserver(DataPacket packet)
        {
            if (_server != null)
            {
                // The pool's Send returns false only when a packet sent to one routed connection
                // fails. Broadcasts always count as sent.
                if (!_server.Send(packet))
                {
                    ServerError?.Invoke(_server, new EventArgs());
                }
            }
            else ServerError?.Invoke(_server, new EventArgs());
        }

        /// <summary>
        /// Unsubscribes both handlers and drops both references. After this, toclient and toserver
        /// raise their error events instead of sending.
        /// </summary>
        protected override void Stop()
        {
            _client.InPacket -= _client_InPacket;
            _client = null;
            _server.InPacket -= _server_InPacket;
            _server = null;
        }
    }
}
