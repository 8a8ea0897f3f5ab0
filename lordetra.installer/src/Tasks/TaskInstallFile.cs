/*
 * Installs one file, downloaded from the source element to the path that LocalPath resolves.
 * Installed compares the version attribute with a version read from the existing file using the
 * check attribute, which defaults to content. Files that match are added to SizeCounter.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using lordetra.deploy;
using lordetra.installer.Ngen;
using lordetra.services.Logs;

namespace lordetra.installer.Tasks {
	class TaskInstallFile: InstallTask {
		private readonly string _check;
		private readonly string _destination;
		private readonly string _name;
		private readonly string _path;

		private readonly string _source;
		private readonly string _version;
		private static readonly LoggerScope log = new LoggerScope("FILE");

		/// <summary>
		/// LocalPath runs in the constructor, so the element must not be null; the name used for
		/// download progress is the file name of that path.
		/// </summary>
		internal TaskInstallFile(XmlElement? element, string root) : base(element) {
			_path = LocalPath();
			_check = string.IsNullOrEmpty(element.GetAttribute("check")) ? "content" : element.GetAttribute("check");
			_version = element.GetAttribute("version");
			_source = element["source"].InnerText;
			_name = Path.GetFileName(_path);
		}

		public override string Title {
			get => "Копирование файлов";
		}

		public override bool Installed() {
			if(File.Exists(_path) && _version == lordetra.deploy.Utils.GetVersion(_path, _check)) {
				SizeCounter.Append(_path);
				return true;
			}
			return false;
		}

		private void GrantAccess(string fullPath) {
			log.Success("Switch ACL to: " + fullPath);

			FileInfo dInfo = new FileInfo(fullPath);
			// Adds a Modify allow rule for the built-in Users group to the file's existing rules,
			// with no inheritance.
			var fSecurity = dInfo.GetAccessControl();
			fSecurity.AddAccessRule(new FileSystemAccessRule(
						new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
						FileSystemRights.Modify,
						InheritanceFlags.None,
						PropagationFlags.NoPropagateInherit,
						AccessControlType.Allow));
			dInfo.SetAccessControl(fSecurity);
		}

		public override void Run(Action<string, int> progress) {
			string? path = Path.GetDirectoryName(_path);

			// The old file is removed first; RemoveFile may instead rename a locked file aside,
			// which still frees the path for the download.
			if(File.Exists(_path)) {
				Utils.RemoveFile(_path);
			}

			if(!Directory.Exists(path))
				Directory.CreateDirectory(path);

			if(Net.Download(_name.ToLower() ?? "", Net.GetUrl(_source), _path, progress, this)) {
				if(_element["access"] != null) {
					var dir = LocalPath();
					log.Info("Grant access to: " + dir);
					GrantAccess(dir);
				}
				// Native images are generated at once here, whereas TaskInstallAssembly queues a
				// separate task.
				if(_element["ngen"] != null) {
					Ngen.Ngen.InstallAssembly(_path);
				}
			}
		}

		public override void Uninstall(Action<string?, int> progress) {
			if(File.Exists(_path)) {
				Utils.RemoveFile(_path);
			}
		}
	}
}
