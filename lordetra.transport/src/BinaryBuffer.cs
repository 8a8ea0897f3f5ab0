/*
 * Reads and writes primitive values at a moving Position in a byte array, using BitConverter's
 * native byte order for numbers. Writers copy into the array and advance Position, and readers
 * advance it by the size they read. Length-prefixed strings and arrays carry a 4-byte count first.
 * The array is either allocated at a fixed size or wraps a caller's array starting at an offset,
 * and Add never enlarges it. After Dispose the array reference is null, and every operation that
 * calls CheckBuffer throws.
 */
using System;
using System.Buffers.Binary;
using System.Text;
using System.Threading;

namespace lordetra.transport
{
    public class BinaryBuffer : IDisposable
    {
        private byte[] _data;
        public BinaryBuffer(int size)
        {
            _data = new byte[size];
        }

        public BinaryBuffer(byte[] data, int offset = 0)
        {
            _data = data;
            Position = offset;
        }

        public int Position { get; private set; }

        public Action<byte[]> Flusher { get; set; }

        public byte[] Data => _data;

        public void Dispose()
        {
            _data = null;
        }

        private void CheckBuffer()
        {
            if (_data == null)
            {
                throw new Exception("Операции с бинарным буфером не доступны, т.к. буфер был уничтожен");
            }
        }

        private void CheckLength(int length)
        {
            // Rejects a negative length and any length longer than the bytes left after Position.
            // With a 10-byte array and Position 6, a length of 5 fails.
            if (length < 0 || length > _data.Length - Position)
            {
                throw new Exception("Неверная длина данных в бинарном буфере");
            }
        }

        public void Reset()
        {
            CheckBuffer();
            Position = 0;
        }

        public byte[] GetBytes()
        {
            CheckBuffer();

            if (Position == 0)
            {
                throw new Exception("Пустой буфер");
            }

            var r = new byte[Position];
            Buffer.BlockCopy(_data, 0, r, 0, r.Length);
            return r;
        }

        /// <summary>
        /// Trims the array to the bytes written so far. With Position 12 in a 64-byte buffer, Data
        /// becomes 12 bytes long, and Position stays at its end.
        /// </summary>
        public void Shirk()
        {
            CheckBuffer();

            if (Position == 0)
            {
                throw new Exception("Пустой буфер");
            }

            Array.Resize(ref _data, Position);
        }

        /// <summary>
        /// With size 0 this returns everything from Position to the end of the array; otherwise it
        /// returns exactly size bytes starting at Position. It returns null once Position has
        /// reached the array's length.
        /// </summary>
        public byte[] GetTail(int size = 0)
        {
            CheckBuffer();

            if (Position <= _data.Length - 1)
            {
                var r = new byte[size == 0 ? _data.Length - Position : size];
                Buffer.BlockCopy(_data, Position, r, 0, r.Length);
                return r;
            }

            return null;
        }

        /// <summary>
        /// Compares the bytes at Position with data one by one. On a match Position ends just past
        /// them. On a mismatch it is left just past the first differing byte.
        /// </summary>
        public bool Equal(byte[] data)
        {
            var c = Position;
            foreach (var t in data)
            {
                if (t != GetByte())
                {
                    return false;
                }

            }

            Position = c + data.Length;

            return true;
        }

        /// <summary>
        /// Lock and Unlock take the monitor on the array itself. They must be called in pairs on
        /// the same thread and before Dispose, which sets the array to null.
        /// </summary>
        public void Lock()
        {
            Monitor.Enter(_data);
        }

        public void Unlock()
        {
            Monitor.Exit(_data);
        }

        public void Add(int data)
        {
            CheckBuffer();
            Add(BitConverter.GetBytes(data));
        }

        public void Add(long data)
        {
            Add(BitConverter.GetBytes(data));
        }

        public void Add(byte[] data)
        {
            CheckBuffer();

            Buffer.BlockCopy(data, 0, _data, Position, data.Length);

            Position += data.Length;
        }

        /// <summary>
        /// Writes the 4-byte length and then the bytes, the layout GetArray reads back.
        /// </summary>
        public void AddWithSize(byte[] data)
        {
            Add(BitConverter.GetBytes(data.Length));
            Add(data);
        }

        /// <summary>
        /// Written as a 4-byte byte count followed by UTF-8 bytes, as GetString decodes them;
        /// "ab" is written as length 2 with 2 bytes.
        /// </summary>
        public void Add(string datastr)
        {
            var s = Encoding.UTF8.GetBytes(datastr);
            Add(BitConverter.GetBytes(s.Length));
            Add(s);
            s = null;
        }

        public void Add(Guid guid)
        {
            Add(guid.ToByteArray());
        }

        public void Add(bool value)
        {
            Add(BitConverter.GetBytes(value));
        }

        public byte GetByte()
        {
            CheckBuffer();

            var r = _data[Position];
            Position += 1;
            return r;
        }

        public int GetInt()
        {
            CheckBuffer();
            var r = BitConverter.ToInt32(_data, Position);
            Position += 4;
            return r;
        }

        public long GetLong()
        {
            CheckBuffer();

            var r = BitConverter.ToInt64(_data, Position);
            Position += 8;
            return r;
        }

        /// <summary>
        /// Reads the 4-byte count, checks it against the remaining bytes, then decodes that many
        /// bytes as UTF-8. The count is consumed even when CheckLength throws.
        /// </summary>
        public string GetString()
        {
            CheckBuffer();

            var l = BitConverter.ToInt32(_data, Position);
            Position += 4;
            CheckLength(l);
            var r = Encoding.UTF8.GetString(_data, Position, l);
            Position += l;
            return r;
        }

        /// <summary>
        /// Reads exactly 16 bytes, the size Guid.ToByteArray produces in Add(Guid).
        /// </summary>
        public Guid GetGuid()
        {
            CheckBuffer();

            var data = new byte[16];
            Buffer.BlockCopy(_data, Position, data, 0, data.Length);
            Position += data.Length;
            return new Guid(data);

        }

        public byte[] GetArray()
        {
            CheckBuffer();

            var l = BitConverter.ToInt32(_data, Position);
            Position += 4;
            CheckLength(l);

            var r = new byte[l];

            Buffer.BlockCopy(_data, Position, r, 0, r.Length);
            Position += r.Length;
            return r;
        }

        /// <summary>
        /// Consumes one byte, matching the single byte that BitConverter.GetBytes(bool) writes in
        /// Add(bool).
        /// </summary>
        public bool GetBool()
        {
            CheckBuffer();

            var r = BitConverter.ToBoolean(_data, Position);
            Position += 1;
            return r;
        }
    }
}
