/*
 * Base type for every packet. A DataPacket pairs a PacketHeader with a payload it encodes through
 * GetData. Get turns a decoded header and its payload bytes into a packet: type codes 0–5 use the
 * built-in classes, other codes use a resolver registered through AddResolver, and unknown codes
 * raise the static PacketParseError event and yield null. Dispose disposes the header and then
 * calls the OnDispose hook.
 */
using System;
using System.Collections.Generic;

using lordetra.transport.messages;
using lordetra.transport.exceptions;

namespace lordetra.transport
{
    public abstract class DataPacket : IDisposable
    {
        public class PacketParseErrorArgs : EventArgs
        {
            internal PacketParseErrorArgs(Exception ex)
            {
                Exception = ex;
            }

            public Exception Exception { get; }
        }

        /// <summary>
        /// Static, so it is shared by every connection in the process. Keys are custom type codes,
        /// and AddResolver only admits codes of 1000 and up.
        /// </summary>
        private static readonly Dictionary<int, PacketResolver> _resolvers = new Dictionary<int, PacketResolver>();
        public delegate void PacketParseErrorHandler(PacketParseErrorArgs e);
        public delegate DataPacket PacketResolver(PacketHeader header, byte[] data, int offset, int size);
        public static event PacketParseErrorHandler PacketParseError;

        #region Public utils methods
        /// <summary>
        /// Throws for IDs below 1000. Returns false, leaving the existing entry in place, when the
        /// ID is already registered.
        /// </summary>
        public static bool AddResolver(int id, PacketResolver resolver)
        {
            if (id < 1000) // 0 - 999 зарезервировано
                throw new IPCResolverException();

            if (!_resolvers.ContainsKey(id))
            {
                lock(_resolvers) _resolvers.Add(id, resolver);
                return true;
            }
            return false;
        }

        public static bool HaveResolver(int id)
        {
            if (id < 1000)
                throw new IPCResolverException();
            return _resolvers.ContainsKey(id);
        }
        #endregion

        public PacketHeader Header { get; set; }        

        #region Public methods
        public abstract byte[] GetData();
        public void Dispose()
        {
            if (Header != null)
            {
                Header.Dispose();
                Header = null;
            }
            OnDispose();
        }

        /// <summary>
        /// Turns this packet into a reply. It copies the request's Index into AnswerID, which
        /// RequestItem.Check compares, and copies the request's PointID.
        /// </summary>
        public void Answer(DataPacket packet)
        {
            Header.AnswerID = packet.Header.Index;
            Header.PointID = packet.Header.PointID;
        }
        #endregion

        protected DataPacket() { }

        /// <summary>
        /// buffer, offset and size describe only the payload after the header, as OnPacket passes
        /// them. The decoded header is attached after construction, replacing any header the
        /// decoder set.
        /// </summary>
        public static DataPacket Get(PacketHeader header, byte[] buffer, int offset, int size)
        {
            DataPacket packet = null;
            switch (header.Type)
            {
                case PacketHeader.PacketTypes.ptclass:
                    packet = new DataClass(buffer, offset, size);
                    break;
                case PacketHeader.PacketTypes.ptbytes:
                    packet = DataBytes.Create(buffer, offset, size);
                    break;
                case PacketHeader.PacketTypes.ptstring:
                    packet = new DataString(buffer, offset, size);
                    break;
                case PacketHeader.PacketTypes.ptxml:
                    packet = new DataXML(buffer, offset, size);
                    break;
                case PacketHeader.PacketTypes.ptauth:
                    packet = DataAuth.Decode(buffer, offset, size);
                    break;
                case PacketHeader.PacketTypes.ptauthaccept:
                    packet = new DataAuthAccept(buffer, offset, size);
                    break;
                default:
                    // Resolvers exist only for codes of 1000 and up, so codes 6–999 and negative
                    // codes always fall through to PacketParseError.
                    if (_resolvers.ContainsKey((int)header.Type))
                    {
                        packet = _resolvers[(int)header.Type].Invoke(header, buffer, offset, size);
                    }
                    else
                    {
                        PacketParseError?.Invoke(new PacketParseErrorArgs(new IPCNoResolverException((int)header.Type)));
                    }
                    break;
            }
            if (packet != null) packet.Header = header;
            return packet;
        }

        #region Overridable methods
        protected virtual void OnDispose() { }
        #endregion
    }
}
