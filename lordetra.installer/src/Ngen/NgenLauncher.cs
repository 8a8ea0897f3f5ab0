/*
 * Runs ngen.exe from the directory of the runtime the process uses, with no window. The public
 * commands only start it; WaitForExit must follow to learn the result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace lordetra.installer.Ngen
{
    /// <summary>
    /// Starts the Framework's ngen.exe with one command. Where there is no ngen.exe nothing is
    /// started and IsSuccessful stays false.
    /// </summary>
    public class NgenLauncher : IDisposable
    {
        private Process _process;

        private static string NgenPath => Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "ngen.exe");

        public bool IsSuccessful { get; private set; }

        public void InstallAssembly(string assembly) => Start("install \"" + assembly + "\"");

        public void UninstallAssembly(string assembly) => Start("uninstall \"" + assembly + "\"");

        public void DisplayAssembly(string assembly) => Start("display \"" + assembly + "\"");

        private void Start(string arguments)
        {
            if (!File.Exists(NgenPath))
                return;

            // Start returns at once, and only the latest process is kept for WaitForExit and
            // Dispose.
            _process = Process.Start(new ProcessStartInfo(NgenPath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });
        }

        public void WaitForExit()
        {
            if (_process == null)
                return;

            _process.WaitForExit();
            // Exit code 0 is the only success, and it is known only after this call returns.
            IsSuccessful = _process.ExitCode == 0;
        }

        /// <summary>
        /// Disposing clears the handle, so a later WaitForExit returns at once.
        /// </summary>
        public void Dispose()
        {
            _process?.Dispose();
            _process = null;
        }
    }
}
