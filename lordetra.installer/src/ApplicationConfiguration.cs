namespace lordetra.installer {
	/// <summary>
	/// Начальная настройка WinForms (на net48 не генерируется)
	/// </summary>
	static class ApplicationConfiguration {
		public static void Initialize() {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
		}
	}

	/// <summary>
	/// Path.IsPathFullyQualified, которого нет в net48
	/// </summary>
	static class PathExtensions {
		extension(Path) {
			public static bool IsPathFullyQualified(string path) {
				if(Path.DirectorySeparatorChar == '/') {
					return path.StartsWith("/");
				}
				return path.Length >= 3 && path[1] == ':' && (path[2] == '\\' || path[2] == '/') || path.StartsWith("\\\\") || path.StartsWith("//");
			}
		}
	}
}
