/*
 * Runs the executable at the resolved path with the optional arguments element. Installed is
 * always false, and the exit code is only logged, so a failing program does not fail the task.
 */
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

		public override void Run(Action<string?, int> progress) {
			string file = LocalPath();
			log.Info("Execute: " + file);
			int code = Utils.Execute(file, _element["arguments"]?.InnerText ?? "");
			log.Info("Exit code: " + code);
		}
	}
}
