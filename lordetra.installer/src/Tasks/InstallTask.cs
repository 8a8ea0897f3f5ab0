/*
 * Base for each installation step built from an element of the deployment profile. Subclasses
 * implement Installed and Run, which gets a callback for a status message and a number. The
 * element also supplies the progress flag, the os attribute and the path attributes that LocalPath
 * resolves.
 */
using System.Xml;

namespace lordetra.installer.Tasks {
	abstract class InstallTask {
		protected bool _canceled;
		protected XmlElement _element;

		public abstract string Title {
			get;
		}
		public virtual bool HaveProgress {
			get;
		}
		public virtual bool Cancellable {
			get {
				return false;
			}
		}
		public virtual string? OS {
			get;
		}

		public bool IsCanceled {
			get => _canceled;
		}

		public InstallTask(XmlElement? element) {
			if(element != null) {
				_element = element;
				// bool.Parse accepts only true or false in any letter case; any other text throws
				// from the constructor.
				if(element["progress"] != null) {
					HaveProgress = bool.Parse(element["progress"]?.InnerText);
				}

				OS = element.GetAttribute("os");
			}
		}

		public void Cancel() {
			if(!_canceled) {
				_canceled = true;
			}
		}

		public abstract bool Installed();

		public abstract void Run(Action<string?, int> progress);

		protected string CreateFolder() {
			return Utils.CreateFolder(LocalPath());
		}

		/// <summary>
		/// An absolute destination goes through CreateDestination with the path attribute. A
		/// relative one is joined as Config.Root, destination, path, and that folder is created.
		/// With no destination, path alone is used, relative to Config.Root: path bin/app.exe with
		/// Config.Root C:\Apps\X gives C:\Apps\X\bin\app.exe, if ExpandPath leaves that text as it
		/// is.
		/// </summary>
		protected string LocalPath() {
			string fullpath;
			string root = lordetra.deploy.Utils.ExpandPath(_element.GetAttribute("destination"));

			if(!string.IsNullOrEmpty(root)) {
				if(Path.IsPathFullyQualified(root)) {
					fullpath = lordetra.deploy.Utils.CreateDestination(root, _element.GetAttribute("path"));
				} else {
					if(!string.IsNullOrEmpty(_element.GetAttribute("path"))) {
						string path = lordetra.deploy.Utils.GetPath(_element.GetAttribute("path")).TrimEnd('\\');
						if(Path.IsPathFullyQualified(path)) {
							fullpath = path;
						} else {
							fullpath = Path.Combine(Config.Root, root, path);
						}
					} else {
						fullpath = Config.Root;
					}

					if(!Directory.Exists(fullpath)) {
						Directory.CreateDirectory(fullpath);
					}
				}
			} else {
				fullpath = lordetra.deploy.Utils.ExpandPath(_element.GetAttribute("path"));
				if(!Path.IsPathFullyQualified(fullpath)) {
					fullpath = Path.Combine(Config.Root, fullpath);
				}
			}

			fullpath = fullpath.Replace('/', Path.DirectorySeparatorChar);
			fullpath = fullpath.Replace('\\', Path.DirectorySeparatorChar);

			return fullpath;
		}

		public virtual void Uninstall(Action<string?, int> progress) {
		}
	}
}
