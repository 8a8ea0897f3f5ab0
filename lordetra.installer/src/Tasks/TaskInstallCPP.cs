/*
 * Installs a Visual C++ runtime package. Installed reads registry flags for the major version and
 * the os attribute. Run downloads the package to the temp store, runs it silently and fails on any
 * non-zero exit code.
 */
using Microsoft.Win32;
using System.Xml;
using lordetra.installer.Exceptions;

namespace lordetra.installer.Tasks {
	class TaskInstallCPP: InstallTask {
		private readonly string _major;

		public override bool Cancellable {
			get {
				return true;
			}
		}
		public override string Title {
			get;
		}

		public TaskInstallCPP(XmlElement? element) : base(element) {
			Title = element["title"].InnerText;
			_major = element["major"].InnerText;
		}

		public override bool Installed() {
			// The VCRedist key is checked first and decides on its own when present; otherwise the
			// Runtimes key is used. Major 14 with os x64 reads
			// ...\VisualStudio\14.0\VC\Runtimes\x64, and a missing Installed value counts as
			// installed.
			string key = "SOFTWARE\\WOW6432Node\\Microsoft\\VisualStudio\\" + _major + ".0\\VC\\VCRedist\\" + _element.GetAttribute("os");
			RegistryKey? rkey = Registry.LocalMachine.OpenSubKey(key, false);
			if(rkey != null) {
				return (int)(rkey.GetValue("Installed", 1) ?? 1) == 1;
			}

			key = "SOFTWARE\\WOW6432Node\\Microsoft\\VisualStudio\\" + _major + ".0\\VC\\Runtimes\\" + _element.GetAttribute("os");
			rkey = Registry.LocalMachine.OpenSubKey(key, false);
			return rkey != null && ((int)(rkey.GetValue("Installed", 1) ?? 1) == 1);
		}

		public override void Run(Action<string, int> progress) {
			string target = "vcredist_" + _major + "_" + _element.GetAttribute("os");
			string filename = Utils.GetStorePath(target + ".exe");

			try {
				Net.Download(Title, Net.GetUrl(_element["source"].InnerText), filename, progress, this);
			} catch(Exception ex) {
				throw new InstallDownloadException(ex);
			}

			// Cancellation is switched off before the package runs, so only the download can be
			// cancelled.
			InstallationQueue.SwitchCancellable(false);

			progress("Установка " + Title + "...", -1);

			string logfile = Utils.GetStorePath("logs\\" + target + ".txt");
			int result = Utils.Execute(filename, "/install /quiet /norestart /log \"" + logfile + "\"");
			if(result != 0)
				throw new InstallCPPException(Title);
		}
	}
}
