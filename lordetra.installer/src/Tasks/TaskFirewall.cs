/*
 * Recreates one Windows Firewall allow rule through netsh. The rule named by the title element is
 * deleted first, so repeated runs replace it instead of adding duplicates. It is then added again
 * with direction, program, ports and protocol taken from the element. Nothing happens when
 * netsh.exe is missing, and netsh exit codes are not checked.
 */
using System.Diagnostics;
using System.Xml;

namespace lordetra.installer.Tasks {
	class TaskFirewall: InstallTask {
		public TaskFirewall(XmlElement? element) : base(element) {

		}

		public override string Title {
			get => "Настройка Firewall";
		}

		public override bool Installed() {
			return false;
		}

		private static string GetArgs(List<string> args) {
			string res = "";
			foreach(string arg in args) {
				// Joins with single spaces, so add and rule become add rule.
				res += (res == "" ? "" : " ") + arg;
			}
			return res;
		}

		private static string StripQuotes(string value) {
			return value.Replace("\"", "");
		}

		/// <summary>
		/// Removes quotes and spaces, so 80, 443 becomes 80,443 for localport.
		/// </summary>
		private static string Plain(string value) {
			return StripQuotes(value).Replace(" ", "");
		}

		public override void Run(Action<string, int> progress) {
			string netsh = Environment.ExpandEnvironmentVariables("%SystemRoot%\\System32\\netsh.exe");

			if(File.Exists(netsh)) {
				progress("Настройка Firewall", -1);
				ProcessStartInfo start = new ProcessStartInfo(netsh);

				start.UseShellExecute = false;
				start.RedirectStandardOutput = true;
				start.CreateNoWindow = true;

				List<string> args = new List<string>();
				args.Add("advfirewall");
				args.Add("firewall");
				args.Add("delete");
				args.Add("rule");
				args.Add("name=\"" + StripQuotes(_element["title"].InnerText) + "\"");

				start.Arguments = GetArgs(args);
				using(Process process = Process.Start(start)) {
					// Standard output is read to the end before WaitForExit, so a full output pipe
					// cannot block the child process.
					process.StandardOutput.ReadToEnd();
					process.WaitForExit();
				}

				args.Clear();
				args.Add("advfirewall");
				args.Add("firewall");
				args.Add("add");
				args.Add("rule");
				args.Add("name=\"" + StripQuotes(_element["title"].InnerText) + "\"");
				// The rule is inbound only when the element text is exactly 1; any other value
				// gives an outbound rule.
				args.Add("dir=" + (_element["direction"].InnerText == "1" ? "in" : "out"));
				args.Add("action=allow");

				if(_element["app"] != null) {
					string app = lordetra.deploy.Utils.GetPath(_element["app"].InnerText).TrimEnd('\\');
					args.Add("program= \"" + StripQuotes(app) + "\"");
				}
				if(_element["ports"] != null) {
					args.Add("localport=" + Plain(_element["ports"].InnerText));
				}
				if(_element["protocol"] != null) {
					args.Add("protocol=" + Plain(_element["protocol"].InnerText));
				}

				start.Arguments = GetArgs(args);
				using(Process process = Process.Start(start)) {
					process.StandardOutput.ReadToEnd();
					process.WaitForExit();
				}
			}
		}
	}
}
