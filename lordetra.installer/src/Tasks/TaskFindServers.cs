/*
 * Picks the bootstrap server. The global catalog is probed with a five-second timeout, and
 * services found by local discovery are added to the list. The only source, or the one chosen in
 * frmSourceSelect, is written to Config.Bootstrap, and no source or no choice raises
 * InstallBootstrapException.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Xml;
using lordetra.installer.Exceptions;
using lordetra.services.Network;

namespace lordetra.installer.Tasks {
	class TaskFindServers: InstallTask {
		public override string Title { get; } = "Поиск доступных серверов...";

		public TaskFindServers(XmlElement element = null) : base(element) {
		}

		public override bool HaveProgress {
			get => false;
		}

		public override bool Installed() {
			return false;
		}

		public override void Run(Action<string, int> progress) {
			List<Source> sources = new List<Source>();

			progress("Проверка доступности глобального каталога...", -1);
			// Any failure of the probe, including a timeout or an error status, just leaves the
			// global catalog out of the list.
			try {
				string url = Config.GlobalCatalog ?? "https://repo.deploy.example";

				using var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(5) };
				string check = client.GetStringAsync(url + "/deploy/" + Config.AppID + "/").Result;

				sources.Add(new Source() {
					Title = "Глобальные службы развертывания Пример Софт",
					Description = "Интернет сервисы служб развертывания продуктов Пример Софт",
					EntryPoint = url,
					Group = "Интернет",
					IsDefault = true
				});
			}catch { }

			progress("Поиск локальных серверов...", -1);
			List<ServiceInformation> services = Discovery.Find("lordetra.connect.update", 1000);

			if(services != null) {
				foreach(ServiceInformation service in services) {
					if(service.Exists("bootstrap")) {
						Source src = new Source() {
							Title = service.Title,
							Description = service.Description,
							Group = "Корпоративные ресурсы",
						};

						// The bootstrap value is a template whose * is replaced by the announced
						// domain, or by the address the reply came from when domain is empty;
						// template A*B with reply address H gives AHB.
						if(service.Exists("domain") && service.Get("domain") != "") {
							src.EntryPoint = service.Get("bootstrap").Replace("*", service.Get("domain"));
						} else {
							src.EntryPoint = service.Get("bootstrap").Replace("*", service.ResponsedFrom);
						}

						sources.Add(src);
					}
				}
			}

			if(sources.Count == 0) {
				throw new InstallBootstrapException();
			}

			if(sources.Count == 1) {
				Config.Bootstrap = sources[0].EntryPoint;
				return;
			}

			Source result = null;

			UI.Invoke(() => {
				frmSourceSelect frm = new frmSourceSelect();
				result = frm.SelectSource(sources);
			});

			if(result == null) {
				throw new InstallBootstrapException();
			}

			Config.Bootstrap = result.EntryPoint;
		}
	}
}
