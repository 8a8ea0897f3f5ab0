/*
 * Static hashing helpers that turn UTF-8 text (CRC32, SHA-256) or a file (CRC32) into lowercase
 * hex strings.
 */
using System;
using System.Security.Cryptography;

namespace lordetra.updates.shared
{
    static class Utils
    {
        /// <summary>
        /// Format "x8" pads to eight hex digits, so a hash of 0x1A gives "0000001a".
        /// </summary>
        public static string                CRC32(string name)      {return lordetra.services.CRC32.Hash(System.Text.Encoding.UTF8.GetBytes(name)).ToString("x8");}
        public static string                CRC32File(string filename){return lordetra.services.CRC32.HashFile(filename).ToString("x8");}

        static SHA256       _sha256 = new SHA256Managed();
        /// <summary>
        /// BitConverter gives dash-separated uppercase pairs; dropping dashes and lowering leaves
        /// 64 hex characters.
        /// </summary>
        public static string                SHA256(string name)  {return BitConverter.ToString(_sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(name))).Replace("-","").ToLower();}
    }
}
