/*
 * The fixed-size header written before every payload. GetBytes and Get must use the same field
 * order: PointID, Index, AnswerID, Type, Scope, DataLength, SourceLength. A Guid at 16 bytes, two
 * longs and four ints add up to the 48 bytes in _HEADERSIZE. Index identifies a packet, and
 * AnswerID carries the Index of the request a reply answers.
 */
using System;
using System.Text;

namespace lordetra.transport
{
    public class PacketHeader : IDisposable
    {
        private const int _HEADERSIZE = 48;

        /// <summary>
        /// Codes 0–5 are decoded by DataPacket.Get itself. Custom types are codes of 1000 and up,
        /// cast from int and handled by registered resolvers.
        /// </summary>
        public enum PacketTypes
        {
            ptauth = 0,
            ptstring = 1,
            ptclass = 2,
            ptxml = 3,
            ptbytes = 4,
            ptauthaccept = 5
        }

        public Guid PointID { get; set; }
        public long Index { get; set; }
        public long AnswerID { get; set; }
        public int Scope { get; set; }
        public PacketTypes Type { get; set; }
        public int DataLength { get; set; }
        public int SourceLength { get; set; }

        public static int Size => _HEADERSIZE;

        public static Exception LastException { get; }

        public void Dispose()
        {
            
        }

        /// <summary>
        /// Copies PointID and sets AnswerID to the source's Index, in the same way
        /// DataPacket.Answer does.
        /// </summary>
        public void Answer(DataPacket source)
        {
            PointID = source.Header.PointID;
            AnswerID = source.Header.Index;
        }

        public byte[] GetBytes()
        {            
            // Type is written before Scope here, and Get reads them in that same order.
            using (var b = new BinaryBuffer(_HEADERSIZE))
            {                
                b.Add(PointID);
                b.Add(Index);
                b.Add(AnswerID);                
                b.Add((int)Type);
                b.Add(Scope);
                b.Add(DataLength);
                b.Add(SourceLength);
                return b.GetBytes();
            }
        }

        /// <summary>
        /// Reads from offset without a length check; OnPacket confirms at least Size bytes are
        /// present before calling it.
        /// </summary>
        public static PacketHeader Get(byte[] buffer, int offset)
        {
            using (var b = new BinaryBuffer(buffer, offset))
            {
                return new PacketHeader
                {
                    PointID = b.GetGuid(),
                    Index = b.GetLong(),
                    AnswerID = b.GetLong(),
                    Type = (PacketTypes)b.GetInt(),
                    Scope = b.GetInt(),
                    DataLength = b.GetInt(),
                    SourceLength = b.GetInt()
                };
            }
        }

        public override string ToString()
        {
            return $"Index: {Index}, answer: {AnswerID}, point: {PointID}, scope: {Scope}, len: {DataLength}";
        }
    }
}
