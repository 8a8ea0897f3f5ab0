/*
 * Installer task for one .NET Framework version, configured from a version attribute and a source
 * child element. Installed maps the version string to a known framework enum and asks NetFramework
 * whether it is present. Run downloads the installer to the store folder, switches the queue to
 * non-cancellable, runs it silently with a log file and turns the exit code into success, a
 * restart request or an exception. After a successful install it downloads and runs a Russian
 * language pack the same way.
 */
using System;
using lordetra.deploy;
using lordetra.installer.Exceptions;
using lordetra.installer.Tasks.Types;
using lordetra.services.Logs;
using System.IO;
using System.Xml;
using lordetra.services;

namespace lordetra.installer.Tasks
{
    class TaskInstallNetframework : InstallTask
    {
        static LoggerScope log = new LoggerScope("NETFW");
        readonly string _source;
        readonly string _version;

        public TaskInstallNetframework(XmlElement element) : base(element)
        {
            _version = element.GetAttribute("version");
            // A missing source child makes element["source"] null, so the constructor throws a
            // NullReferenceException.
            _source  = element["source"].InnerText;
            Title    = ".NET Framework " + _version;
        }

        public override bool Cancellable => true;

        public override bool HaveProgress => true;

        public override string Title { get; }

        public override bool Installed()
        {
            // Any string not listed here, including an empty or missing version attribute, is
            // checked as 4.8.
            var version = _version switch
            {
                "4.6"   => NetFramework.FWVersions.V46,
                "4.6.1" => NetFramework.FWVersions.V461,
                "4.6.2" => NetFramework.FWVersions.V462,
                "4.7"   => NetFramework.FWVersions.V47,
                "4.7.1" => NetFramework.FWVersions.V471,
                "4.7.2" => NetFramework.FWVersions.V472,
                _       => NetFramework.FWVersions.V48
            };
            return NetFramework.Installed(version);
        }

        public override void Run(Action<string, int> progress)
        {
            log.Info($"Start installing [{_version}]");

            var path = Utils.GetStorePath($"netframework_{_version}.exe");
            log.Info($"Path [{path}]");
            try
            {
                log.Info($"Downloading: {_source}");
                Net.Download(Title, Net.GetUrl(_source), path, progress, this);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // Every download failure reaches the caller as InstallDownloadException wrapping
                // the original error.
                throw new InstallDownloadException(ex);
            }

            progress.Invoke($@"Установка {Title}...", -1);
            // From here on the queue is no longer cancellable, since the installer is about to
            // run.
            InstallationQueue.SwitchCancellable(false);

            var log_path = Utils.GetStorePath($"logs\\netframework_{_version}.txt");
            var log_args = $@"/install /q /norestart /log ""{log_path}""";
            log.Info($"Args: {log_args}");

            var error  = Utils.Execute(path, log_args);
            log.Info($"Return code: {error}");

            // Exit code 0 is plain success and 3010 is success that sets the queue's NeedRestart
            // flag. Any other code throws, so the language pack step below never runs.
            switch (error)
            {
            case 0:
                log.Success($"FW installed successfully");
                break;
            case 3010:
                log.Success($"FW installed successfully with reboot request");
                InstallationQueue.NeedRestart = true;
                break;
            default:
                log.Success($"FW failed with code {error}");
                throw new InstallNetframeworkException($"{_version} ({error})");
            }

            path  = Utils.GetStorePath($"netframework_{_version}_rus.exe");
            try
            {
                log.Info($"Downloading: {_source}");
                // The pack URL is the main source with "enu" replaced by "rus". For example, a
                // source ending in "ndp48-x86-x64-allos-enu.exe" becomes "...-rus.exe".
                Net.Download(@"Языковой пакет .NET Framework", Net.GetUrl(_source.Replace("enu", "rus")), path, progress, this);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw new InstallDownloadException(ex);
            }
            log_path = Utils.GetStorePath($"logs\\netframework_{_version}_rus.txt");
            // The pack's exit code is only logged and is not checked, so a failing pack does not
            // fail the task.
            error = Utils.Execute(path, $@"/install /q /norestart /log ""{log_path}""");
            log.Info($"Language pack return code: {error}");
        }
    }
}
