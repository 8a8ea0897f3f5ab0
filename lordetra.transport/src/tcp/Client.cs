/*
 * Connects to a server over IPv4 TCP and moves encrypted traffic between the socket and the base
 * client's buffers. The constructor parses the "host:port" string once. It then sets up a send
 * buffer that flushes through FlushData, and a receive buffer that pulls bytes through ReadData
 * and passes packets to OnPacket. Connect opens the socket, authenticates and starts the receive
 * buffer, while Stop releases the socket and both buffers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using lordetra.transport.exceptions;
using lordetra.transport.io;

namespace lordetra.transport.tcp
{

    public class Client : lordetra.transport.Client
    {
        private IPEndPoint _endpoint;

        public Client(lordetra.transport.coordinator.Coordinator coordinator, string point, string key, string iv, int outsize = 1024 * 64, int insize = 1024 * 1024) : base(coordinator)
        {
            // Key and IV are taken as ASCII bytes and shared by both buffers.
            byte[] k = Encoding.ASCII.GetBytes(key);
            byte[] i = Encoding.ASCII.GetBytes(iv);
            _endpoint = ParseEndpoint(point);
            _send = new SendBuffer(outsize, FlushData, k, i);
            _receive = new ReceiveBuffer(insize, ReadData, k, i) { Handler = OnPacket };
        }

        Socket _client;

        public override bool IsConnected
        {
            get
            {
                if (_disposed)
                    return false;

                return _client == null ? false : _client.Connected;
            }
        }

        private static IPEndPoint ParseEndpoint(string source)
        {
            var parts = source.Split(':');
            if (parts.Length != 2)
                throw new ArgumentException("host");

            if (!IPAddress.TryParse(parts[0], out IPAddress address))
            {
                try
                {
                    // The socket is IPv4, so the first IPv4 address of the host is used.
                    address = Array.Find(Dns.GetHostAddresses(parts[0]), a => a.AddressFamily == AddressFamily.InterNetwork);
                    // This ArgumentException is caught just below and wrapped, so a host with no
                    // IPv4 address and a failed lookup both surface as "Host ... not found".
                    if (address == null) throw new ArgumentException("host");
                }
                catch (Exception e)
                {
                    throw new Exception("Host " + parts[0] + " not found", e);
                }
            }

            // The port range is not checked here: a value outside 0 to 65535 makes the IPEndPoint
            // constructor throw.
            if (!int.TryParse(parts[1], out int port))
                throw new ArgumentException("port");

            return new IPEndPoint(address, port);
        }

        private void FlushData(byte[] buffer, int offset, int count)
        {
            // With no socket, flushed bytes are dropped without error; socket failures go to
            // OnError rather than to the caller.
            if (_client == null)
                return;
            try
            {
                _client.Send(buffer, offset, count, SocketFlags.None);
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        private int ReadData(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                OnError(new IPCDisconnectException());
                return 0;
            }

            if (_disposed)
            {
                return 0;//пока не решим никак
            }

            if (_client == null)
                return 0;
            try
            {
                int datalength = _client.Receive(buffer, offset, count, SocketFlags.None);
                // Zero bytes from Receive means the peer closed the connection; the exception is
                // caught below, reported through OnError, and 0 is returned.
                if (datalength == 0)
                {
                    throw new IPCDisconnectException();
                }
                return datalength;
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Mono aborts background threads at process exit: that is no connection error
                // to reconnect from.
            }
            catch (Exception e)
            {
                OnError(e);
            }
            return 0;
        }

        public override void Connect()
        {
            // On reconnect the old socket and the receive buffer are released first; the send
            // buffer is kept.
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
                _receive.Dispose();
            }
            _client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { SendBufferSize = 65536, ReceiveBufferSize = 65536 };
            _client.Connect(_endpoint);
            // The receive buffer is started only after DoAuth returns, so a failed connect or
            // authentication leaves it stopped.
            DoAuth(_client.LocalEndPoint.ToString());

            _receive.Start();
        }

        protected override void Stop()
        {
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
            _receive.Dispose();
            _send.Dispose();
        }
    }
}
