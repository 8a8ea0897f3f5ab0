/*
 * Fetches the application profile from the bootstrap server and stores its id, version, title,
 * root folder and document in Config. It then updates the logo and turns each matching element
 * under tasks into a queued task through the Types.TaskType.Types registry. Failures while loading
 * the profile or creating tasks are raised as InstallBootstrapException.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Cache;
using System.Xml;
using lordetra.installer.Exceptions;
using lordetra.services.Logs;

namespace lordetra.installer.Tasks {
	class TaskDownloadQueue : InstallTask {
		private static readonly LoggerScope log = new LoggerScope("downqueue");
		public TaskDownloadQueue(XmlElement? element = null) : base(element) {
		}

		public override string Title {
			get => "Инициализация установки...";
		}

		public override bool Installed() {
			return false;
		}

		public override void Run(Action<string?, int> progress) {
			progress("Загрузка профиля приложения...", -1);
			if(string.IsNullOrEmpty(Config.AppID)) {
				throw new InstallBootstrapException("Не указан идентификатор приложения. Необходимо запускать программу установки загруженную с официального сайта или по ссылке предоставленную администратором.");
			}

			using WebClient client = new WebClient();
			// Caching is disabled and the proxy is set to null, so each run fetches the current
			// profile directly.
			client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
			client.Proxy = null;

			XmlDocument script = new XmlDocument();

			XmlElement? root = null;
			try {
				string xml = client.DownloadString(Config.Bootstrap + "/deploy/" + Config.AppID + "/");
				script.LoadXml(xml);
				root = script["lordetra"];
				if(root == null)
					throw new Exception("Не верный формат профиля (root)");

				// A missing child element throws NullReferenceException here, and the catch below
				// wraps it together with download and parse failures.
				Config.AppGuid = Guid.Parse(root["id"].InnerText);
				Config.Version = Version.Parse(root["version"].InnerText);
				Config.AppTitle = root["title"].InnerText;
				Config.Root = lordetra.deploy.Utils.GetPath(root["root"].InnerText);
				Config.Script = script;
			} catch(Exception ex) {
				throw new InstallBootstrapException("Ошибка загрузки профиля приложения. Проверьте свое подключение к Интернет или доступность сервера развертывания в вашей сети.", ex);
			}

			#region подготовка
			string os = Utils.OSType();
			string root_path = lordetra.deploy.Utils.GetPath(Config.Root);

			if(string.IsNullOrEmpty(root_path)) {
				root_path = lordetra.deploy.Utils.CreateRoot(root_path);
			} else {
				if(!Directory.Exists(root_path))
					Directory.CreateDirectory(root_path);
			}
			#endregion

			#region логотип
			// The logo is base64 text, and ChangeLogo runs through UI.Invoke; a profile without a
			// logo passes null.
			if(root["logo"] != null) {
				var buffer = Convert.FromBase64String(root["logo"].InnerText);
				UI.Invoke(() => {
					InstallationQueue.ChangeLogo(buffer);
				});
			} else {
				UI.Invoke(() => {
					InstallationQueue.ChangeLogo(null);
				});
			}
			#endregion

			progress("Поиск установленных компонентов...", -1);

			var nodes = root["tasks"].ChildNodes;

			var crc_done = new List<string>();
			// Nodes that are not elements, such as comments, are skipped, and so are elements
			// whose os attribute names an architecture other than Utils.OSType. Duplicates are
			// found by the CRC32 of the whole element markup: two identical elements give the same
			// hash, and only the first is queued. Elements that differ only in attribute order or
			// whitespace hash differently.
			foreach(XmlNode? node in nodes) {
				var element = node as XmlElement;
				if(element != null) {
					var os_type = element.GetAttribute("os");
					if(string.IsNullOrEmpty(os_type) || os_type == os) {
						if(Types.TaskType.Types.ContainsKey(element.Name)) {
							try {
								var crc = Utils.CRC32(element.OuterXml);
								if(!crc_done.Contains(crc)) {
									crc_done.Add(crc);
									InstallationQueue.Enqueue(
										Types.TaskType.Types[element.Name].Create(element, root_path)
									);
								}
							} catch(Exception ex) {
								throw new InstallBootstrapException("Ошибка при обработке элемента [" + element.Name + "]: " + ex.Message, ex);
							}
						} else {
							// An element name missing from the registry stops the whole
							// installation with a message asking for an updated installer.
							throw new InstallBootstrapException("Программа установки устарела и не может быть использована для установки и обновления приложений. Загрузите обновление с официального сайта. [" + element.Name + "]", null);
						}
					}
				}
			}
		}
	}
}
