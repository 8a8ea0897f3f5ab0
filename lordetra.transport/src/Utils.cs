/*
 * Static helpers. GenKey fills 16 bytes from the platform's cryptographic random generator.
 * AutoTuneBuffer works out a socket buffer size from link speed and ping, kept between a floor and
 * a maximum.
 */
using System;
using System.Security.Cryptography;

namespace lordetra.transport
{

    public static class Utils
    {
        private static readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();
        /// <summary>
        /// Генерация нового ключа
        /// </summary>
        /// <returns></returns>
        public static byte[] GenKey()
        {
            var bytes = new byte[16];
            _random.GetBytes(bytes);
            return bytes;
        }

        public static void Debug()
        {
        }

        private static double GetMaxBuffer()
        {
            // Used only when AutoTuneBuffer gets a max of 0. The switch has a default case, so
            // this starting value is always replaced.
            double maxbuffer = 1024 * 1024 * 1024;
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Unix:
                    maxbuffer = 4194304;
                    break;
                case PlatformID.MacOSX:
                    maxbuffer = 8388608;
                    break;
                default:
                    //Windows
                    maxbuffer = 1024 * 1024 * 16;
                    break;
            }
            return maxbuffer;
        }

        public static int AutoTuneBuffer(int linkspeed, int ping, int max = 1024 * 1024 * 50)
        {
            // A ping of zero returns 65536 at once, before any maximum is considered.
            if (ping == 0)
                return 65536;

            double roundTripTime = ping / 1000.0;
            var maxbuffer = max == 0 ? GetMaxBuffer() : max;
            if (roundTripTime == 0)
                return (int)maxbuffer;

            // linkspeed is read as megabits: multiplying by 1024 twice and dividing by 8 gives
            // bytes per second, whatever the variable's name says. For linkspeed 100 and ping 50,
            // 0.05 s × 13,107,200 × 2 × 0.2 gives 262,144. That lies between the 67,584-byte floor
            // and the default cap, so 262144 is returned.
            double bitsPerSecond = linkspeed * 1024d * 1024d / 8;
            double autotunebuffersize = roundTripTime * bitsPerSecond * 2 * 0.2;
            if (autotunebuffersize > maxbuffer)
                autotunebuffersize = maxbuffer;
            else
                if (autotunebuffersize < 1024 * 65 + 1024)
                autotunebuffersize = 1024 * 65 + 1024;
            return (int)autotunebuffersize;
        }
    }
}
