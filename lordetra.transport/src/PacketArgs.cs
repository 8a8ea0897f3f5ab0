/*
 * Event payload for a received packet and the transport it came from; a subscriber sets Handled to
 * keep ClientConnection.OnPacket from passing the packet to the pool's queue.
 */
using System;

namespace lordetra.transport
{
    public class PacketArgs : EventArgs
    {
        public PacketArgs(ITransport source, DataPacket packet)
        {
            Source = source;
            Packet = packet;
        }

        public ITransport Source { get; set; }
        public DataPacket Packet { get; set; }
        public bool Handled { get; set; }
    }
}
