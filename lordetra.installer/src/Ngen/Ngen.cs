using System;

namespace lordetra.installer.Ngen
{
    /// <summary>
    /// EventArgs class intended to wrap stdout/stderr of the .NET Native Image Generator.
    /// </summary>
    public class ConsoleOutputEventArgs : EventArgs
    {
        /// <param name="line">The output line from stdout/stderr.</param>
        /// <param name="isError">Does the line represent a warning/error?</param>
        public ConsoleOutputEventArgs(string line, bool isError)
        {
            Line = line;
            IsError = isError;
        }

        /// <summary> Output line from stdout/stderr. </summary>
        public string Line { get; private set; }

        /// <summary> Does this output represent a warning/error? </summary>
        public bool IsError { get; private set; }
    }


    /// <summary>
    /// Wraps the command-line version of .NET Native Image Generator (Ngen.exe).
    /// </summary>
    public static class Ngen
    {
        /// <summary>
        /// Creates a platform-specific native image installation for the specified
        /// assembly and its dependencies.
        /// </summary>
        /// <param name="assembly">
        /// The assembly for which to generate a platform-specific image.
        /// </param>
        /// <returns>
        /// True if operation completed successfully.
        /// </returns>
        public static bool InstallAssembly(string assembly)
        {
            // Each call starts its own launcher, and the using block disposes it even if a step
            // throws.
            using (var ngenProcess = new NgenLauncher())
            {
                ngenProcess.InstallAssembly(assembly);
                // IsSuccessful is read only after the wait, so it reflects the finished run and
                // not a process still working.
                ngenProcess.WaitForExit();
                return ngenProcess.IsSuccessful;
            }
        }

        /// <summary>
        /// Uninstalls all native images associated with the specified assembly
        /// from the local native images cache or queue.
        /// </summary>
        /// <param name="assembly">Assembly for which to uninstall a native image.</param>
        /// <returns>
        /// True if operation completed successfully.
        /// </returns>
        public static bool UninstallAssembly(string assembly)
        {
            using (var ngenProcess = new NgenLauncher())
            {
                ngenProcess.UninstallAssembly(assembly);
                ngenProcess.WaitForExit();
                return ngenProcess.IsSuccessful;
            }
        }

        /// <summary>
        /// Checks whether the specified assembly has been compiled using Ngen.exe.
        /// </summary>
        /// <returns>
        /// True if operation completed successfully.
        /// </returns>
        public static bool IsAssemblyInstalled(string assembly)
        {
            using (var ngenProcess = new NgenLauncher())
            {
                // The result is the success of the display command for this assembly. Its output
                // is not parsed, so "installed" means only that the query succeeded.
                ngenProcess.DisplayAssembly(assembly);
                ngenProcess.WaitForExit();
                return ngenProcess.IsSuccessful;
            }
        }
    }
}
