/*
 * Declares kernel32 imports that get the current process id, open a process with limited query
 * rights, read its full image path, close the handle and look up a process's session id.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace lordetra.transport.helpers
{
	/// <summary>
	/// Вызовы kernel32, которыми пакет аутентификации заполняется на Windows
	/// </summary>
	internal static class WinAPI
	{
		public const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetCurrentProcessId();

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr OpenProcess(uint access, bool inherit, IntPtr pid);

		/// <summary>
		/// On entry, size holds the capacity of the buffer; on return it holds the length of the
		/// path written.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool QueryFullProcessImageName(IntPtr process, uint flags, StringBuilder name, ref uint size);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr handle);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ProcessIdToSessionId(IntPtr pid, out IntPtr session);
	}
}
