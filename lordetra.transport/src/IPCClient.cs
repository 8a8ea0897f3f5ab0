/*
 * Client-side endpoint that owns a Coordinator and a reconnecting transport Client. ConnectTCP
 * stores the endpoint and key material, then keeps calling Connect on a background task until a
 * call does not throw. Connect discards any earlier Client, waits ReconnectDelay, builds a new TCP
 * client, wires its events and starts its connect on another task. Every ConnectionError from the
 * client leads back into Connect, so reconnect attempts continue until Dispose sets _disposed.
 * IsConnected follows the client's events, and Connected or Disconnected is raised only when that
 * state actually changes.
 */
using System;
using System.Threading.Tasks;

using lordetra.transport.messages;
using lordetra.transport.exceptions;
using lordetra.transport.coordinator;
using lordetra.transport.udp;
using lordetra.transport.tcp;

namespace lordetra.transport
{
    public class IPCClient : IDisposable
    {
        private string _key;
        private string _iv;
        private string _point;

        /// <summary>
        /// A single Coordinator handed to every Client that Connect builds, so it outlives
        /// reconnects; Dispose releases it.
        /// </summary>
        Coordinator _coordinator = new Coordinator(5);

        public int ReconnectDelay { get; set; } = 500;

        /// <summary>
        /// _disposed is set first, so any ConnectionError raised while the client is torn down
        /// returns early instead of reconnecting.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            Disconnect();
            _coordinator.Dispose();
        }

        private enum Modes
        {
            tcp,
            udp
        }

        private Modes _mode = Modes.tcp;
        private bool _disposed = false;

        public bool IsConnected { get; private set; } = false;

        public delegate void ConnectionStateHandler();
        public delegate void ConnectionError(Exception ex);

        public event ConnectionStateHandler Connected;
        public event ConnectionStateHandler Disconnected;

        public event ConnectionError Error;

        public Coordinator Coordinator => _coordinator;
        internal Client Client { get; private set; }
        internal event PacketHandler InPacket;

        public async void ConnectUDP(string entrypoint, string key, string iv)
        {
            Client = new lordetra.transport.udp.Client(Coordinator);
            
            _mode = Modes.udp;
            _point = entrypoint;
            _key = key;
            _iv = iv;
            await Task.Run(() =>
            {
            });
        }

        public void ConnectTCP(string point, string key, string iv)
        {
            if (IsConnected) throw new IPCAlreadyConnectedException();
            
            _mode = Modes.tcp;
            _point = point;
            _key = key;
            _iv = iv;
            Task.Run(() =>
            {
                while (!_disposed)
                {
                    try
                    {
                        Connect();
                    }
                    catch (Exception ec)
                    {
                        Error?.Invoke(ec);
                        continue;
                    }
                    break;
                }
            });
        }

        /// <summary>
        /// Unhooks the handlers before disposing, so events raised during the client's teardown do
        /// not reach this object. The disposed Client stays assigned.
        /// </summary>
        public void Disconnect()
        {
            IsConnected = false;
            if (Client != null)
            {
                Client.InPacket -= _client_InPacket;
                Client.Connected -= _client_Connected;
                Client.ConnectionError -= _client_ConnectionError;
                Client.Dispose();
            }
        }

        private void Connect()
        {
            if (Client != null)
            {
                Disconnect();                
                // The delay applies only when replacing an earlier client; the first connection
                // starts at once.
                if (ReconnectDelay > 0) Task.Delay(ReconnectDelay).Wait();
            }

            if (_mode == Modes.tcp)
            {
                Client = new lordetra.transport.tcp.Client(_coordinator, _point, _key, _iv, 65536, 1048576);
            }
            else
            {                
                throw new Exception("Не верный тип подключения");
            }
           
            Client.InPacket += _client_InPacket;
            Client.Connected += _client_Connected;
            Client.ConnectionError += _client_ConnectionError;

            // Client.Connect runs on its own task. A failure is routed through the same error
            // handler, which calls Connect again, and that chain forms the retry loop.
            Task.Run(() => 
            {
                try
                {
                    Client.Connect();
                }
                catch (Exception ex)
                {
                    _client_ConnectionError(this, new Client.ConnectedErrorArgs(ex));
                }
            });                  
        }

        /// <summary>
        /// Raises Disconnected only if the client was marked connected, reports the exception if
        /// there is one, then reconnects. An exception thrown by Connect is reported through Error
        /// rather than rethrown.
        /// </summary>
        private void _client_ConnectionError(object sender, Client.ConnectedErrorArgs e)
        {
            if (_disposed) return;
            
            if (IsConnected)
            {
                IsConnected = false;
                Disconnected?.Invoke();
            }

            if(e.Exception != null)
            {
                Error?.Invoke(e.Exception);
            }           

            try
            {
                Connect();
            }
            catch (Exception ex)
            {
                Error?.Invoke(ex);
            }
        }

        /// <summary>
        /// Sets IsConnected and raises Connected only on the transition from disconnected.
        /// </summary>
        private void _client_Connected(object sender, Client.ConnectedArgs e)
        {
            if (!IsConnected)
            {
                IsConnected = true;
                Connected?.Invoke();
            }
        }

        private void _client_InPacket(ITransport source, PacketArgs e)
        {
            InPacket?.Invoke(source, e);
        }

        /// <summary>
        /// Sends through the current Client, which exists only after Connect has created one.
        /// </summary>
        public bool Send(DataPacket packet)
        {
            return Client.Send(packet);
        }

        public bool Send(object obj)
        {            
            return Send(new DataClass(obj));
        }

        public async Task Request(object obj, RequestResult.RequestResultHandler result)
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            await Client.Request(obj, result).ConfigureAwait(false);
        }

        public async Task Request(object obj, RequestResult.RequestResultHandler result, int timeout)
        {
            await Client.Request(obj, result, timeout).ConfigureAwait(false);
        }
    }
}
