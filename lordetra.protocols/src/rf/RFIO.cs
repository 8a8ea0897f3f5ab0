/*
 * Data classes for RF card reader messages. All derive from RFIO, so each one names its Reader.
 * RFCardGetBlocks pairs with RFCardGetBlocksResult, while the insert and removal classes carry the
 * ATR.
 */
namespace lordetra.protocols.rf
{
    public class RFCardGetBlocks : RFIO
    {
        public string ATR { get; set; }

        /// <summary>
        /// Byte array properties are null until assigned.
        /// </summary>
        public byte[] Key { get; set; }

        public byte[] Blocks { get; set; }

        public bool GetSerial { get; set; }

        public RFCardGetBlocks()
        {
        }
    }

    public class RFCardGetBlocksResult : RFIO
    {
        /// <summary>
        /// Here the ATR is a string, while RFCardInsert and RFCardRemoved hold it both as a byte
        /// array and as ATRString.
        /// </summary>
        public string ATR { get; set; }
        public string Error { get; set; }
        public string Data { get; set; }
        public string Serial { get; set; }



        public RFCardGetBlocksResult()
        {
        }
    }

    public class RFCardInsert : RFIO
    {
        public byte[] ATR { get; set; }
        public string ATRString { get; set; }
        public string Type { get; set; }
        public byte[] Data { get; set; }

        public RFCardInsert()
        {
        }
    }

    public class RFCardRemoved : RFIO
    {
        public byte[] ATR { get; set; }

        public string ATRString { get; set; }

        public RFCardRemoved()
        {
        }
    }

    public class RFIO
    {
        //Name of the reader
        public string Reader { get; set; }

        public RFIO()
        {
        }
    }
}
