/*
 * Installs one assembly straight into a GAC folder. The path is built from the element's name,
 * key, version, language and target, and Installed compares the file's CRC32 with the crc element.
 * A successful download queues a native image task for the file.
 */
using System.Xml;
using lordetra.installer.Exceptions;
using lordetra.installer.Ngen;

namespace lordetra.installer.Tasks {
	class TaskInstallAssembly: InstallTask {
		private readonly string _crc;
		private readonly string _destination;
		private readonly string _key;
		private readonly string _name;
		private readonly string _source;
		private readonly string _version;
		private readonly string _target;
		private readonly string _lang;

		public override string Title {
			get => "Установка сборок";
		}

		public TaskInstallAssembly(XmlElement element, string root) : base(element) {
			_name = element["name"].InnerText;
			_key = element["key"].InnerText;
			_version = element.GetAttribute("version");
			_source = element["source"].InnerText;
			_crc = element["crc"].InnerText;
			_target = element["target"].InnerText;
			_lang = element["lang"].InnerText;

			var arch = _target switch {
				"x86" => "32",
				"x64" => "64",
				_ => "MSIL"
			};

			_destination = Environment.ExpandEnvironmentVariables($"%SystemRoot%\\Microsoft.NET\\assembly\\GAC_{arch}\\{_name}\\v4.0_{_version}_{_lang}_{_key}\\{_name}.dll");
		}

		public override bool Installed() {
			// CRC32File returns eight lower-case hex digits, and the check is an exact string
			// comparison, so the crc element must use that form.
			if(File.Exists(_destination) && _crc == Utils.CRC32File(_destination))
				return true;

			return false;
		}

		public override void Run(Action<string, int> progress) {
			string? path = Path.GetDirectoryName(_destination);
			if(!Directory.Exists(path))
				Directory.CreateDirectory(path);

			if(File.Exists(_destination)) {
				Utils.RemoveFile(_destination);
			}

			if(Net.Download(_name.ToLower(), Net.GetUrl(_source), _destination, progress, this)) {
				InstallationQueue.Enqueue(new TaskInstallNGEN(null) {
					AssemblyPath = _destination
				});
			}
		}

		public override void Uninstall(Action<string, int> progress) {
			Ngen.Ngen.UninstallAssembly(_destination);
			if(File.Exists(_destination)) {
				Utils.RemoveFile(_destination);
			}
		}
	}
}
