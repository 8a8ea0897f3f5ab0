/*
 * Helpers shared by the tests: an OS-chosen loopback port, a fixed key and IV for the transport,
 * and a polling wait.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace lordetra.tests
{
    static class TestUtil
    {
        public const string Key = "0123456789abcdef";
        public const string IV = "fedcba9876543210";

        public static int FreePort()
        {
            // Binding to port 0 lets the OS pick a free port; the listener is stopped right away
            // so the test can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Checks every 20 ms until timeout milliseconds pass, then once more, so success at the
        /// deadline still returns true.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeout = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(timeout);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(20);
            }
            return condition();
        }
    }
}
