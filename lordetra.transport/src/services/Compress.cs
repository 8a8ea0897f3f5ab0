using K4os.Compression.LZ4;
using System;
using lordetra.transport.exceptions;

namespace lordetra.transport.services
{
    static class Compress
    {
        /// <summary>
        /// Быстрая компресия данных методом LZ4
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] LZ4Encode(byte[] data)
        {
            // Room for LZ4's worst case lets Encode always fit; the array is then trimmed to the
            // real length.
            byte[] target = new byte[LZ4Codec.MaximumOutputSize(data.Length)];
            var len = LZ4Codec.Encode(data, 0, data.Length, target, 0, target.Length);
            Array.Resize(ref target, len);
            return target;
        }

        /// <summary>
        /// Быстрая декомпресия данных методом LZ4
        /// </summary>
        /// <param name="data">Сжатые данные</param>
        /// <param name="sourcelength">Размер распакованных данных (если 0 - неизвестен)</param>
        /// <returns></returns>
        public static byte[] LZ4Decode(byte[] data, int sourcelength = 0)
        {
            // An unknown size gets room for LZ4's largest ratio, 255 to 1.
            byte[] target = new byte[sourcelength > 0 ? sourcelength : data.Length * 255];
            // A sourcelength smaller than the real output, or damaged input, makes Decode return
            // -1 and this throws.
            var len = LZ4Codec.Decode(data, 0, data.Length, target, 0, target.Length);
            if (len == -1)
            {
                throw new IPCCompressionException("Не верный размер буфера распаковки данных. Возможно данные были повреждены.");
            }
            // Trimmed because the guessed size usually exceeds the output.
            Array.Resize(ref target, len);
            return target;
        }
    }
}
