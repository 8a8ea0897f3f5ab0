/*
 * Request bookkeeping shared with ClientConnection. A RequestItem pairs the Index sent with a
 * request and the callback that receives its reply; CheckRequests uses Check to find the item
 * whose ID equals an incoming AnswerID and Run to invoke it. RequestResult wraps a reply packet
 * for callers, with IsOK false when no packet arrived and type helpers that defer to DataClass.
 */
using System;

using lordetra.transport.messages;
using lordetra.transport.exceptions;

namespace lordetra.transport
{
    public class RequestItem : IDisposable
    {
        public delegate void ResponseHandler(ITransport source, DataPacket packet);
        public delegate void ResponseClassHandler(ITransport source, DataClass packet);

        private ResponseHandler _handler;
        private long _id;

        internal RequestItem(long id, ResponseHandler handler)
        {
            _id = id;
            _handler = handler;
        }

        /// <summary>
        /// Resets the ID to 0 and drops the handler reference.
        /// </summary>
        public void Dispose()
        {
            _id = 0;
            _handler = null;
        }

        public bool Check(DataPacket packet)
        {
            return _id == packet.Header.AnswerID;
        }

        /// <summary>
        /// Repeats the ID comparison and returns false, without calling the handler, when the
        /// packet does not match.
        /// </summary>
        public bool Run(ITransport source, DataPacket packet)
        {
            if (_id != packet.Header.AnswerID) return false;

            _handler(source, packet);

            return true;
        }
    }

    public class RequestResult
    {
        public delegate void RequestResultHandler(RequestResult result);

        internal RequestResult(DataPacket packet)
        {
            Packet = packet;
            // Set once at construction; it is false only when the packet is null.
            IsOK = Packet != null;
        }

        public bool Is(Type type)
        {
            if (Packet is DataClass dc) return dc.Is(type);
            return false;
        }

        public bool Is(string basetype, string type)
        {
            if (Packet is DataClass dc) return dc.Is(basetype, type);
            return false;
        }

        /// <summary>
        /// Throws IPCRequestException when there is no packet or the packet is not a DataClass.
        /// </summary>
        public T Deserialize<T>()
        {
            if (Packet != null)
            {
                if (Packet is DataClass d)
                {
                    return d.Deserialize<T>();
                }
            }
            throw new IPCRequestException("Пакет не может быть десериализирован");
        }

        public bool IsOK { get; }
        public DataPacket Packet { get; }
        public PacketHeader Header => Packet?.Header;
        public bool IsClass => Packet is DataClass;
    }
}
