/*
 * Wraps a blocking TCP socket with two SimpleQueue turns, one for sending and one for receiving.
 * Callers bracket their work with BeginSend and EndSend, or BeginReceive and EndReceive, to keep
 * other bracketed callers out. Reads come in three forms: Read returns what one Receive delivers,
 * FillBuffer loops until the buffer is full or the socket stops, and ReadData reads exactly the
 * header's DataLength bytes or returns null. EndSend flushes the bytes counted in _sendposition
 * before handing on the send turn.
 */
using System;
using System.Net;
using System.Net.Sockets;

using lordetra.transport.exceptions;

namespace lordetra.transport.tcp
{
    class TcpTransport : IDisposable
    {
        public void Connect(IPEndPoint point)
        {
            CheckDisposed();
            _client.Connect(point);
        }

        private Socket _client;
        private bool _disposed = false;
        /// <summary>
        /// A Delay of 0 hands each turn on without sleeping.
        /// </summary>
        SimpleQueue _in = new SimpleQueue() { Delay = 0 };
        SimpleQueue _out = new SimpleQueue() { Delay = 0 };

        public bool Connected => _client == null ? false : _client.Connected;
        public IPEndPoint RemotePoint => (IPEndPoint)_client?.RemoteEndPoint;

        /// <summary>
        /// _sendposition counts the bytes pending in _sendbuffer. flushsend sends them and sets the
        /// count back to zero.
        /// </summary>
        private byte[] _sendbuffer = new byte[Config.TcpBufferSize];
        private int _sendposition;

        internal TcpTransport(Socket socket)
        {
            _client = socket;
        }

        internal TcpTransport()
        {
            // An IPv4 stream socket in blocking mode, with Nagle's algorithm left on and a
            // 10-second linger, so Close waits up to 10 seconds for unsent data.
            _client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _client.LingerState = new LingerOption(true, 10);
            _client.NoDelay = false;
            _client.Blocking = true;
        }

        internal void SetBuffers(int size)
        {
            _client.SendBufferSize = size;
            _client.ReceiveBufferSize = size;
        }

        public void BeginSend()
        {
            _out.Begin();
        }

        public void EndSend()
        {
            // Pending bytes go out before the turn is released, so the next holder's data cannot
            // reach the socket ahead of them.
            if (_sendposition > 0) flushsend();
            _out.End();
        }

        public void BeginReceive()
        {
            _in.Begin();
        }

        public void EndReceive()
        {
            _in.End();
        }

        /// <summary>
        /// Returns true whenever Socket.Send returns. A socket failure shows up as an exception,
        /// never as false.
        /// </summary>
        public bool Send(byte[] data)
        {
            _client.Send(data);
            return true; 
        }

        private bool flushsend()
        {
            //если данных меньше чем выделено - обрезаем
            if (_sendbuffer.Length > _sendposition)
            {
                // Only the pending part is copied out and sent: 300 pending bytes go out as a
                // 300-byte array, not as the whole buffer.
                byte[] cut = new byte[_sendposition];
                Buffer.BlockCopy(_sendbuffer, 0, cut, 0, _sendposition);
                var r = _client.Send(cut, SocketFlags.None) == cut.Length;
                cut = null; //на всякий случай
                _sendposition = 0;
                return r;
            }
            //иначе просто шлём весь буфер
            else
            {
                if (_client.Send(_sendbuffer, SocketFlags.None) == _sendbuffer.Length)
                {
                    _sendposition = 0;
                    return true;
                }
                return false;
            }
        }

        public int Read(byte[] buffer, int timeout = -1)
        {
            int datalength = 0;
            // A timeout of -1 waits without limit. A timeout or any socket error returns 0, the
            // same value as a closed connection, so the caller cannot tell them apart.
            _client.ReceiveTimeout = timeout;
            try
            {
                datalength = _client.Receive(buffer);
            }
            catch
            {
                return 0;
            }
            return datalength;
        }

        public int FillBuffer(byte[] buffer, int timeout = -1)
        {
            int position = 0;
            _client.ReceiveTimeout = timeout;
            // Reads in chunks of at most 1024 bytes, shrinking the last chunk to what remains so
            // no read runs past the end of buffer. A 2500-byte buffer takes chunks of up to 1024,
            // 1024 and 452 bytes. It stops early on a closed connection, a timeout or an error,
            // and returns how many bytes arrived.
            byte[] subbuffer = new byte[buffer.Length > 1024 ? 1024 : buffer.Length];
            do
            {
                if (subbuffer.Length > (buffer.Length - position))
                {
                    subbuffer = new byte[buffer.Length - position];
                }
                int len = 0;
                try
                {
                    len = _client.Receive(subbuffer);
                }
                catch
                {
                    break;
                }
                if (len == 0) break;
                Buffer.BlockCopy(subbuffer, 0, buffer, position, len);
                position += len;
            }
            while (position != buffer.Length);
            return position;
        }

        public byte[] ReadData(PacketHeader header)
        {
            // The full result is allocated up front and filled by receives of at most
            // Config.TcpBufferSize bytes, the last one trimmed to what remains, under a 3-second
            // timeout. A timeout, a socket error, a closed connection or a short total all give
            // null. A DataLength of zero does one zero-length receive, logs the warning and
            // returns an empty array.
            byte[] result = new byte[header.DataLength];
            byte[] buffer = new byte[Config.TcpBufferSize];

            var position = 0;
            // The 3-second timeout stays on the socket after this call. Read and FillBuffer set
            // their own before receiving.
            _client.ReceiveTimeout = 3000;
            try
            {
                do
                {
                    //если у нас не полный буфер данных - уменьшаем его
                    if (header.DataLength - position < buffer.Length)
                    {
                        buffer = new byte[header.DataLength - position];
                    }
                    int result_len = 0;
                    try
                    {
                        result_len = _client.Receive(buffer);
                    }
                    catch
                    {
                        return null;
                    }
                    if (result_len > 0)
                    {
                        Buffer.BlockCopy(buffer, 0, result, position, result_len);
                        position += result_len;

                        if (position != header.DataLength) continue;
                        break;
                    }
                    else
                    {
                        Config.LogWarn("No DATA");
                        break;
                    }
                }
                while (true);
            }
            catch { return null; }
            if (position != header.DataLength) result = null;
            buffer = null; //на всякий случай
            return result;
        }

        public void Dispose()
        {
            // Connected then returns false and RemotePoint returns null, because both check
            // _client for null. Connect throws IPCDisconnectException.
            _disposed = true;
            _client.Close();
            _client.Dispose();
            _client = null;
        }

        private void CheckDisposed()
        {
            if (_disposed)
            {
                // Only Connect calls this check.
                throw new IPCDisconnectException();
            }
        }
    }
}
