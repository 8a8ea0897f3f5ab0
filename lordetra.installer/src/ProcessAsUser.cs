/*
 * Win32 interop for starting a process under another process's user account. GetPrimaryToken opens
 * the source process's token, duplicates it as a primary token and closes the original;
 * GetEnvironmentBlock builds that user's environment from the token; LaunchProcessAsUser passes
 * both to CreateProcessAsUser on the interactive desktop. Every failure throws an Exception
 * carrying the Win32 error code. The caller owns what is returned: tokens and process handles are
 * closed with CloseHandle, and environment blocks are freed with DestroyEnvironmentBlock.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace lordetra.installer
{
    public static class ProcessAsUser
    {
        #region Win32 Constants
        private const short SW_SHOW = 5;

        private const uint TOKEN_QUERY = 0x0008;
        private const uint TOKEN_DUPLICATE = 0x0002;
        private const uint TOKEN_ASSIGN_PRIMARY = 0x0001;

        private const int GENERIC_ALL_ACCESS = 0x10000000;

        private const int STARTF_USESHOWWINDOW = 0x00000001;
        private const int STARTF_FORCEONFEEDBACK = 0x00000040;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        #endregion

        #region Win32 Functions

        /// <summary>
        /// SetLastError = true is what lets Marshal.GetLastWin32Error return this call's error code
        /// in the failure paths.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CreateProcessAsUser(
            IntPtr hToken,
            string lpApplicationName,
            string lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            bool bInheritHandles,
            uint dwCreationFlags,
            IntPtr lpEnvironment,
            string lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(
            IntPtr hExistingToken,
            uint dwDesiredAccess,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            Int32 ImpersonationLevel,
            Int32 dwTokenType,
            ref IntPtr phNewToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr ProcessHandle, uint DesiredAccess, ref IntPtr TokenHandle);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(ref IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
        #endregion

        #region Private Methods



        private static IntPtr LaunchProcessAsUser(string cmdLine, IntPtr token, IntPtr envBlock)
        {
            PROCESS_INFORMATION procInfo = new PROCESS_INFORMATION();

            SECURITY_ATTRIBUTES pSec = new SECURITY_ATTRIBUTES();
            SECURITY_ATTRIBUTES tSec = new SECURITY_ATTRIBUTES();
            // Win32 requires nLength to be the struct size; the rest stays zero, giving the
            // default security descriptor and non-inheritable handles.
            pSec.nLength = (UInt32)Marshal.SizeOf(pSec);
            tSec.nLength = (UInt32)Marshal.SizeOf(tSec);

            STARTUPINFO sInfo = new STARTUPINFO();
            sInfo.cb = (UInt32)Marshal.SizeOf(sInfo);
            // Targets the interactive window station's default desktop so the new window appears
            // to the logged-on user.
            sInfo.lpDesktop = "WinSta0\\Default";
            // STARTF_USESHOWWINDOW makes wShowWindow take effect, and STARTF_FORCEONFEEDBACK shows
            // the busy cursor while the process starts.
            sInfo.dwFlags = STARTF_USESHOWWINDOW | STARTF_FORCEONFEEDBACK;
            sInfo.wShowWindow = SW_SHOW;


            // With a null application name, the executable is taken from the first token of
            // cmdLine. CREATE_UNICODE_ENVIRONMENT matches the Unicode block that
            // CreateEnvironmentBlock builds, and bInheritHandles is false.
            bool retValue = CreateProcessAsUser(
                token,
                null,
                cmdLine,
                ref pSec,
                ref tSec,
                false,
                CREATE_UNICODE_ENVIRONMENT,
                envBlock,
                null,
                ref sInfo,
                out procInfo);

            if (!retValue)
            {
                int errorCode = Marshal.GetLastWin32Error();
                throw new Exception(string.Format("CreateProcessAsUser Error: {0}", errorCode));
            }

            // Only the process handle is returned, for the caller to wait on or close.
            return procInfo.hProcess;
        }

        private static IntPtr GetPrimaryToken(int processId)
        {
            IntPtr token = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;

            Process process = null;
            try
            {
                // GetProcessById throws ArgumentException when no process has that id; it is
                // rethrown with the id in the message.
                process = Process.GetProcessById(processId);
            }
            catch (ArgumentException)
            {
                throw new Exception(string.Format("ProcessID {0} Not Available", processId));
            }

            // TOKEN_DUPLICATE is the only right needed on the source token for DuplicateTokenEx.
            if (OpenProcessToken(process.Handle, TOKEN_DUPLICATE, ref token))
            {
                SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                sa.nLength = (uint)Marshal.SizeOf(sa);

                // Duplicate the token.
                bool result = DuplicateTokenEx(
                    token,
                    TOKEN_ASSIGN_PRIMARY | TOKEN_DUPLICATE | TOKEN_QUERY | TOKEN_DUPLICATE,
                    ref sa,
                    (int)_SECURITY_IMPERSONATION_LEVEL.SecurityIdentification,
                    (int)_TOKEN_TYPE.TokenPrimary,
                    ref primaryToken);

                // Close the original access token.
                CloseHandle(token);
                // The source token is already closed at this point, so it is released whether or
                // not duplication succeeded.
                if (!result)
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Exception(string.Format("DuplicateTokenEx Error: {0}", errorCode));
                }
            }
            else
            {
                int errorCode = Marshal.GetLastWin32Error();
                throw new Exception(string.Format("OpenProcessToken Error: {0}", errorCode));
            }

            return primaryToken;
        }

        private static IntPtr GetEnvironmentBlock(IntPtr token)
        {
            IntPtr envBlock = IntPtr.Zero;
            // bInherit is false, so the block comes only from the token user's profile and not
            // from this process's environment.
            bool retVal = CreateEnvironmentBlock(ref envBlock, token, false);
            if (!retVal)
            {
                int errorCode = Marshal.GetLastWin32Error();
                throw new Exception(string.Format("CreateEnvironmentBlock Error: {0}", errorCode));
            }
            return envBlock;
        }
        #endregion
    }
}
