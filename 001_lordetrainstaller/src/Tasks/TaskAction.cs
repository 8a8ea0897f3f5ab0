using System.Xml;
using lordetra.services.Logs;

namespace lordetra.installer.Tasks {
	class TaskAction: InstallTask {
		static readonly LoggerScope log = new LoggerScope("ACTION");

		public TaskAction(XmlElement? element) : base(element) {
		}

		public override string Title {
			get;
		}

		public override bool Installed() {
			return false;
		}
	}
}
