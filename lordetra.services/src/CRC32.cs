/*
 * Computes the reflected CRC-32 of a byte array or a file. A 256-entry table is built once from
 * the polynomial. Both entry points start from all ones, run the bytes through Update and invert
 * the result, so a file read in 64 KB chunks hashes the same as its bytes passed in one array.
 */
using System.IO;

namespace lordetra.services
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, полином 0xEDB88320)
    /// </summary>
    public static class CRC32
    {
        private static readonly uint[] _table = CreateTable();

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        public static uint Hash(byte[] data) => Update(0xFFFFFFFF, data, data.Length) ^ 0xFFFFFFFF;

        public static uint HashFile(string path)
        {
            uint crc = 0xFFFFFFFF;
            var buffer = new byte[65536];
            using (var stream = File.OpenRead(path))
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    crc = Update(crc, buffer, read);
            }
            return crc ^ 0xFFFFFFFF;
        }

        private static uint Update(uint crc, byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
                crc = _table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
