/*
 * Declares Win32 structures with sequential layout, so field order and widths match the native
 * definitions for platform invoke. It also declares the impersonation-level and token-type
 * enumerations.
 */
using System.Runtime.InteropServices;

namespace lordetra.installer
{
    /// <summary>
    /// Win32 structures and enumerations used by ProcessAsUser
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct SECURITY_ATTRIBUTES
    {
        /// <summary>
        /// Holds the structure's size in bytes; the bool field marshals as a 4-byte BOOL by
        /// default.
        /// </summary>
        public uint nLength;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }

    /// <summary>
    /// The Unicode charset marshals the string fields as UTF-16 pointers, which suits the
    /// wide-character API forms.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct STARTUPINFO
    {
        /// <summary>
        /// cb must hold the marshaled size of this structure before it is passed.
        /// </summary>
        public uint cb;
        public string lpReserved;
        public string lpDesktop;
        public string lpTitle;
        public uint dwX;
        public uint dwY;
        public uint dwXSize;
        public uint dwYSize;
        public uint dwXCountChars;
        public uint dwYCountChars;
        public uint dwFillAttribute;
        public uint dwFlags;
        public short wShowWindow;
        public short cbReserved2;
        public IntPtr lpReserved2;
        public IntPtr hStdInput;
        public IntPtr hStdOutput;
        public IntPtr hStdError;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }

    enum _SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    enum _TOKEN_TYPE
    {
        TokenPrimary = 1,
        TokenImpersonation
    }
}
