/*
 * Process-wide settings for the transport: auth and request timeouts, the TCP buffer size, the
 * encryption flag and a console logger. AutoTuneMaxBuffer and AutoTuneBuffer both compute a new
 * TcpBufferSize, from the platform or from link speed and ping. The logger writes only when a
 * debugger was attached at the time the type was initialized.
 */
using System;
using System.Reflection;

namespace lordetra.transport
{
    public static class Config
    {
        /// <summary>
        /// Read once at type initialization; attaching a debugger later does not turn logging on.
        /// </summary>
        public static readonly bool Debug = System.Diagnostics.Debugger.IsAttached;

        public static int AuthTimeout { get; set; } = 3000;
        public static int RequestTimeout { get; set; } = 5000;

        public static int TcpBufferSize { get; set; } = 65535;
        public static bool AllowNotEncrypted { get; set; } = false;

        /// <summary>
        /// The executing assembly's version, read once in the static constructor.
        /// </summary>
        static readonly Version _version;

        static Config()
        {
            _version = Assembly.GetExecutingAssembly().GetName().Version;            
        }

        /// <summary>
        /// Builds a new Version instance on each read.
        /// </summary>
        internal static Version MinVersion => new Version("2.2.0");

        /// <summary>
        /// Returns 16 MiB by default, 4 MiB when the platform reports Unix, and 8 MiB for MacOSX.
        /// </summary>
        private static double GetMaxBuffer()
        {
            double r = 16777216.0;
            var os = Environment.OSVersion.Platform;
            if (os == PlatformID.Unix) r = 4194304;
            else if (os == PlatformID.MacOSX) r = 8388608;
            return r;
        }

        /// <summary>
        /// Автоматическая настрйка TCP буфера в соответствии с методом GetMaxBuffer()
        /// </summary>
        public static void AutoTuneMaxBuffer() => TcpBufferSize = (int)GetMaxBuffer();

        /// <summary>
        /// Автоматическая настройка размера TCP буфера в соответствии с указанной скоростью канала в Мбит/с и пингом в миллисекундах (формула BDP)
        /// </summary>
        public static void AutoTuneBuffer(int linkspeed, int ping, int max = 50 * 1024 * 1024)
        {
            // A ping of 0 selects a fixed 32768-byte buffer instead of the formula.
            if (ping == 0)
            {
                TcpBufferSize = 32768;
                return;
            }

            double p = (double)ping / 1000;
            // A max of 0 falls back to the platform limit from GetMaxBuffer.
            double limit = max == 0 ? GetMaxBuffer() : max;
            if (p == 0)
            {
                TcpBufferSize = (int)limit;
                return;
            }
            
            // Converts Mbit/s to bytes per second using 1024*1024 bits per megabit.
            double speed = linkspeed * 1024.0 * 1024 / 8;
            // Gives 0.4 times the bandwidth-delay product. At 100 Mbit/s and 20 ms: 13,107,200 B/s
            // × 0.02 s = 262,144, and × 0.4 = 104,857.6, so TcpBufferSize becomes 104857. The
            // result is then clamped between 67,072 and limit.
            double r = p * speed * 2.0 * 0.2;
            if (r > limit) r = limit;
            else if (r < 65 * 1024 + (512)) r = 65 * 1024 + (512); // минимум для 65K пакетов
            TcpBufferSize = (int)r;
        }

        /// <summary>
        /// Writes only in Debug mode, timestamping the line to the millisecond and restoring the
        /// previous console color afterwards.
        /// </summary>
        private static void log(string message, ConsoleColor color)
        {
            if (!Debug) return;
            var previous = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.WriteLine($"[{DateTime.Now:yyyy.MM.dd HH:mm:ss.fff}] {message}");
            Console.ForegroundColor = previous;
        }

        internal static void Log(Exception ex) => log(ex.ToString(), ConsoleColor.Red);
        internal static void LogError(string message) => log(message, ConsoleColor.Red);
        internal static void LogInfo(string message) => log(message, ConsoleColor.White);
        internal static void LogSuccess(string message) => log(message, ConsoleColor.Green);
        internal static void LogWarn(string message) => log(message, ConsoleColor.Yellow);
    }
}
