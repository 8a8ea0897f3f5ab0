/*
 * Shared helpers for the tasks: a per-run temp store, size and speed formatting, running child
 * processes with the progress indicator switched on, hashing, and tolerant file removal.
 */
using System.Diagnostics;

namespace lordetra.installer {
	static class Utils {
		private static string _path;
		private static readonly System.Security.Cryptography.SHA256 _sha256 = new System.Security.Cryptography.SHA256Managed();

		/// <summary>
		/// The first call clears leftover lordetra.install.* folders in the temp directory and
		/// creates a new folder named with a fresh GUID. Later calls reuse it, so within one run
		/// GetStorePath("a.exe") always gives &lt;temp&gt;\lordetra.install.&lt;guid&gt;\a.exe.
		/// </summary>
		public static string GetStorePath(string name) {

			if(String.IsNullOrEmpty(_path)) {
				_path = Path.GetTempPath();

				if(!_path.EndsWith(Path.DirectorySeparatorChar.ToString())) {
					_path += Path.DirectorySeparatorChar.ToString();
				}

				string[] dirs = Directory.GetDirectories(_path, "lordetra.install.*");
				foreach(string dir in dirs) {
					ClearFolder(dir);
				}

				_path += $"lordetra.install.{Guid.NewGuid()}{Path.DirectorySeparatorChar}";
				if(!Directory.Exists(_path)) {
					Directory.CreateDirectory(_path);
				}
			}

			return Path.Combine(_path, name);
		}

		public static void Reboot() {
			ProcessStartInfo info = new ProcessStartInfo("shutdown", "/r /t 0");
			info.CreateNoWindow = true;
			info.UseShellExecute = false;

			Process.Start(info);
		}

		public static string GetSize(long size) {
			if(size >= 1048576) {
				// 1572864 gives 1.5Мб. Smaller values use kilobytes with two decimals, so 512
				// gives 0.50Кб, with the current culture's separators.
				return $"{ size / 1048576.0:N1}Мб";
			}
			return $"{ size / 1024.0:N2}Кб";
		}

		public static string GetSpeed(long speed) {
			if(speed >= 1048576) {
				return $"{ speed / 1048576.0:N0}МБит/с";
			}
			return $"{ speed / 1024.0:N1}КБит/с";
		}

		/// <summary>
		/// Best effort: files, then subfolders recursively, then the folder itself. Any failure is
		/// swallowed and leaves that entry in place.
		/// </summary>
		public static void ClearFolder(string path) {
			DirectoryInfo directory = new DirectoryInfo(path);
			foreach(FileInfo file in directory.GetFiles()) {
				try {
					file.Delete();
				} catch {
				}
			}
			foreach(DirectoryInfo folder in directory.GetDirectories()) {
				try {
					folder.Delete(true);
				} catch {
				}
			}
			try {
				Directory.Delete(path);
			} catch {
			}
		}

		/// <summary>
		/// Blocks until the child exits and returns its exit code, or -1 when no process was
		/// started. The finally resets the progress switch even when starting the process throws.
		/// </summary>
		public static int Execute(string file, string args) {
			InstallationQueue.SwitchProgress(true);

			var info = new ProcessStartInfo(file, args);
			info.UseShellExecute = false;
			info.CreateNoWindow = true;

			try {
				using Process? process = Process.Start(info);
				if(process != null) {
					process.WaitForExit();

					return process.ExitCode;
				}
				return -1;
			} finally {
				InstallationQueue.SwitchProgress(false);
			}
		}

		public static string OSType() {
			// Reports the bitness of the operating system, not of this process.
			if(Environment.Is64BitOperatingSystem) {
				return "x64";
			}
			return "x86";
		}

		public static string CRC32(string name) {
			return lordetra.services.CRC32.Hash(System.Text.Encoding.UTF8.GetBytes(name)).ToString("x8");
		}

		public static string CRC32File(string filename) {
			if(File.Exists(filename)) {
				return lordetra.services.CRC32.HashFile(filename).ToString("x8");
			}
			return 0.ToString("x8");
		}

		public static string SHA256(string name) {
			return BitConverter.ToString(_sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(name))).Replace("-", "").ToLower();
		}

		public static void SetExitCode(int code) {
			Environment.ExitCode = code;
		}

		public static string CreateFolder(string path) {
			string? folder = Path.GetDirectoryName(path);
			if(!Directory.Exists(folder)) {
				Directory.CreateDirectory(folder);
			}
			return path;
		}

		/// <summary>
		/// If Delete fails, the file is moved to a random name in the same folder so the path
		/// becomes free; the result is false only when both steps fail.
		/// </summary>
		public static bool RemoveFile(string path) {
			try {
				File.Delete(path);
				return true;
			} catch {
				try {
					string temp = Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, Path.GetRandomFileName());
					File.Move(path, temp);
					return true;
				} catch {

				}
			}
			return false;
		}
		public static bool BackupFile(string path) {
			// An existing .bak is removed first, since File.Move does not overwrite it. The result
			// is false when that removal or the move fails.
			string backup = path + ".bak";

			if(File.Exists(backup)) {
				if(!RemoveFile(backup)) {
					return false;
				}
			}
			try {
				File.Move(path, backup);
				return true;
			} catch {
			}

			return false;
		}
	}
}
