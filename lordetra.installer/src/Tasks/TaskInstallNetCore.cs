/*
 * Installs a .NET package of the version attribute. Installed looks for the matching sdk folder.
 * Run downloads the installer to the temp store, runs it silently and throws
 * InstallNetCoreException on a non-zero exit code.
 */
using System.Xml;
using lordetra.installer.Exceptions;
using lordetra.services.Logs;

namespace lordetra.installer.Tasks {
	class TaskInstallNetCore: InstallTask {
		private readonly string _source;
		private readonly string _title;
		private readonly string _version;

		public TaskInstallNetCore(XmlElement element) : base(element) {
			_source = element["source"].InnerText;
			_version = element.GetAttribute("version");
			_title = "Пакет .NET " + _version;

			// The suffix is added only when the element has an os attribute, so version 8.0 with
			// os x86 gets the title suffix (x86).
			if(!string.IsNullOrEmpty(OS)) {
				_title += " (" + OS + ")";
			}
		}

		public override bool HaveProgress {
			get {
				return true;
			}
		}

		public override bool Cancellable {
			get {
				return true;
			}
		}

		public override string Title {
			get {
				return _title;
			}
		}

		public override bool Installed() {
			string dotnet_path = Environment.ExpandEnvironmentVariables("%ProgramW6432%");
			// On a 64-bit system an x86 package is looked for under Program Files (x86): version
			// 6.0.100 checks dotnet\sdk\6.0.100 there. Otherwise the path under %ProgramW6432% is
			// used.
			if(Utils.OSType() == "x64" && OS == "x86") {
				dotnet_path = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
			}

			return Directory.Exists(Path.Combine(dotnet_path, "dotnet\\sdk\\" + _version));
		}

		public override void Run(Action<string, int> progress) {
			string filename = Utils.GetStorePath("dotnet_" + _version + ".exe");

			try {
				Net.Download(_title, Net.GetUrl(_source), filename, progress, this);
			} catch(Exception ex) {
				throw new InstallDownloadException(ex);
			}

			progress("Установка " + _title + "...", -1);

			string logfile = Utils.GetStorePath("logs\\dotnet_" + _version + ".txt");
			int result = Utils.Execute(filename, "/install /quiet /norestart /log \"" + logfile + "\"");

			if(result != 0)
				throw new InstallNetCoreException(_version);
		}
	}
}
