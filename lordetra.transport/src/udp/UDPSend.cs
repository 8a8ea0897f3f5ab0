/*
 * A UDP send buffer with a fixed size of 1350 bytes. It adds a 16-byte ID, created once per
 * instance, through PacketPrefix and counts those 16 bytes in GetBeginSize.
 */
using System;
using lordetra.transport.io;

namespace lordetra.transport.udp
{
    internal class UDPSend : SendBuffer
    {
        public byte[] _id = Guid.NewGuid().ToByteArray();

        public UDPSend(FlushFunction flusher, byte[] key, byte[] iv) : base(1350, flusher, key, iv)
        {
        }

        protected override int GetBeginSize(int size)
        {
            return size + _id.Length;
        }

        protected override void PacketPrefix()
        {
            Add(_id);
        }
    }
}
