/*
 * Starts the installer. Command-line switches fill Config, UI and InstallationQueue state, then a
 * log file and IPC are started, and one of three paths runs. An interactive install shows an
 * optional license dialog and then the installer window. An interactive uninstall asks for
 * confirmation and shows the uninstall window. Silent mode runs the queue on its own foreground
 * thread and waits for the queue's Complete or Error event. ParseArgs has to run first because the
 * log file name and each later branch read the values it sets.
 */
using lordetra.installer.Exceptions;
using lordetra.installer.Tasks;
using lordetra.services;
using lordetra.services.Logs;

namespace lordetra.installer {
	static class Program {
		static ManualResetEventSlim _event;

		/// <summary>
		///  The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			// To customize application configuration such as set high DPI settings or default font,
			// see https://aka.ms/applicationconfiguration.
			ApplicationConfiguration.Initialize();

			// Arguments are parsed before logging starts, so an AppID given by /id or /app is
			// already part of the log file name.
			if(args.Length != 0) {
				ParseArgs(args);
			}

			Log.AddFile(lordetra.deploy.Utils.CreateRoot("bootstrap") + "install." + Config.AppID + ".log", 3, 1048576);
			Log.Info("Starting...");

			Log.Info("Starting IPC");
			IPC.Start();
			Log.Info("IPC started");

			if(!UI.Silent) {
				if(InstallationQueue.Mode == InstallationQueue.Modes.install) {
					if(Config.HaveLicense) {
						Log.Info("Loading license...");

						frmLicense frm = new frmLicense();
						Log.Info("Switch invoker...");
						// Makes the license dialog the target of UI.Invoke while it is open, so
						// calls from other threads are marshalled to its thread.
						UI.SetInvoker(frm);

						if(frm.ShowDialog() == DialogResult.OK) {
							Log.Info("License apply");
							Log.Info("Started installation process");
							Application.Run(new frmInstaller());
						} else {
							Log.Warning("License discard...");
						}
					} else {
						Application.Run(new frmInstaller());
					}
				} else if(InstallationQueue.Mode == InstallationQueue.Modes.uninstall && !string.IsNullOrEmpty(Config.AppID)) {
					if(UI.QuestionImportant($"Вы действительно хотите удалить {Config.AppID}?")) {
						frmUninstall frm = new frmUninstall();
						UI.SetInvoker(frm);
						frm.ShowDialog();
					}
				}
			} else {
				_event = new ManualResetEventSlim();

				// The handlers are attached before the worker thread starts the queue, so an early
				// completion or error cannot be missed. An error also sets the process exit code
				// to 1.
				InstallationQueue.Complete += () => {
					_event.Set();
				};
				InstallationQueue.Error += ex => {
					Utils.SetExitCode(1);
					_event.Set();
				};

				// A foreground thread keeps the process alive after Main returns, until the
				// installation finishes.
				new Thread(StartInstallation) { IsBackground = false, Name = "installation_process" }.Start();
			}
		}

		private static void StartInstallation() {
			Log.Info("Starting installation in silent mode...");

			// Without a bootstrap address from /source or /app, a server search task is queued
			// first, so Config.Bootstrap is set before the profile download task runs.
			if(string.IsNullOrEmpty(Config.Bootstrap)) {
				InstallationQueue.Enqueue(new TaskFindServers());
			}

			InstallationQueue.Enqueue(new TaskDownloadQueue());
			InstallationQueue.Start();
			Log.Info("Installation process started...");

			_event.Wait();
			if(Environment.ExitCode == 0)
				Log.Success("Installation complete...");
			Task.Delay(1000).Wait();
		}

		private static void ParseArgs(string[]? args) {
			LoggerScope logger = new LoggerScope("args");

			logger.Info("Parsing command line");
			for(int i = 0; i < args.Length; i++) {
				if(args[i].StartsWith("/")) {
					logger.Info($"Parsing argument: [{args[i]}]");

					switch(args[i]) {
						case "/source": {
								if(args.Length > i + 1) {
									Config.Bootstrap = args[i + 1];
								} else {
									logger.Warning("CDN source not specified");
								}
							}
							break;
						// /app reads the last 512 bytes of the named file. It takes the AppID from
						// between %/ and /% and the bootstrap address from between ^/ and /^, so a
						// tail ending in %/demo/% gives the AppID demo. Any I/O failure, including
						// the seek on a file shorter than 512 bytes, is logged, and parsing goes
						// on with the next token.
						case "/app": {
								if(args.Length > i + 1) {
									try {
										FileStream file = File.Open(args[i + 1], FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
										string buf = "";
										using(StreamReader reader = new StreamReader(file)) {
											// The seek happens before the reader has pulled any
											// data, so reading starts 512 bytes from the end.
											file.Seek(-512, SeekOrigin.End);
											buf = reader.ReadToEnd();
										}
										if(buf.IndexOf("%/") > 0 && buf.IndexOf("/%") > 0) {
											string uid = buf.Substring(buf.IndexOf("%/") + 2);
											uid = uid.Substring(0, uid.IndexOf("/%"));

											Config.AppID = uid;
										}

										if(buf.IndexOf("^/") > 0 && buf.IndexOf("/^") > 0) {
											string uri = buf.Substring(buf.IndexOf("^/") + 2);
											uri = uri.Substring(0, uri.IndexOf("/^"));

											Config.Bootstrap = uri;
										}
									} catch(Exception ex) {
										logger.Error($"Failed to get AppID from {args[i + 1]}");
										logger.Error(ex);
									}
								} else {
									logger.Warning("AppID not specified");
								}
							}
							break;
						case "/id": {
								if(args.Length > i + 1) {
									Config.AppID = args[i + 1];
								} else {
									logger.Warning("AppID not specified");
								}
							}
							break;
						case "/recovery": {
								Config.Recovery = true;
								InstallationQueue.Mode = InstallationQueue.Modes.recovery;
							}
							break;
						case "/uninstall": {
								InstallationQueue.Mode = InstallationQueue.Modes.uninstall;
							}
							break;
						case "/silent": {
								UI.Silent = true;
							}
							break;
						default: {
								logger.Warning($"Unknown argument [{args[i]}]");
							}
							break;
					}
				}
			}
		}
	}
}
