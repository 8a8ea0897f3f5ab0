/*
 * Installs a Windows service on top of TaskInstallFile, which provides the file download.
 * Installed needs both the base file check and an existing service registration under the name
 * element. Run downloads the file only if needed, takes the value of CreateFolder as the
 * executable path and builds a ServiceInfo from optional child elements. It then deletes any
 * existing profile, installs a fresh one and starts it only on request. Each Management failure is
 * logged with LastResultOutput and thrown as InstallServiceException. Uninstall stops and deletes
 * the service before the base class removes the file.
 */
using System;
using lordetra.deploy;
using lordetra.installer.Exceptions;
using lordetra.installer.Tasks.Types;
using lordetra.services.Logs;
using lordetra.workers;
using System.Xml;

namespace lordetra.installer.Tasks
{
    class TaskInstallService : TaskInstallFile
    {
        static LoggerScope log = new LoggerScope("SERVICE");

        internal TaskInstallService(XmlElement element, string root) : base(element, root)
        {
        }

        public override bool Installed()
        {           
            return base.Installed() && Management.Installed(_element["name"]?.InnerText);
        }

        public override void Uninstall(Action<string, int> progress)
        {
            progress.Invoke(@"Удаление службы...", -1);
            // A missing name element becomes an empty string here, so Management is never handed
            // null.
            var name = _element["name"]?.InnerText ?? "";
            if (Management.Installed(name))
            {
                Management.Stop(name);
                Management.Delete(name);
            }
            // The service is stopped and deleted first, and only then is the file removed.
            base.Uninstall(progress);
        }

        public override void Run(Action<string, int> progress)
        {
            log.Info(@"Start installation of service");

            // The download is skipped when the base task already finds the file.
            if (!base.Installed())
            {
                log.Info(@"Service file not installed. Downloading...");
                base.Run(progress);
                log.Success(@"Service file downloaded");
            }
            else
            {
                log.Info(@"Service file already exists. Download skipped");
            }
            
            // Whatever CreateFolder returns becomes the service executable path in the profile.
            var bin = CreateFolder();

            ServiceInfo info = new ServiceInfo()
            {
                Arguments   = _element["arguments"]?.InnerText   ?? "",
                Description = _element["description"]?.InnerText ?? "",
                Name        = _element["name"]?.InnerText        ?? "",
                DisplayName = _element["title"]?.InnerText       ?? "",
                Executable  = bin
            };

            log.Info(info.ToString());
            log.Info($"Bin: {info.Executable}");
            log.Info($"Args: {info.Arguments}");
            log.Info($"Name: {info.Name}");
            log.Info($"Display Name: {info.DisplayName}");
            log.Info($"Description: {info.Description}");

            // An existing profile is stopped and deleted so Install always creates it fresh. The
            // result of Stop is ignored, but a failed Delete aborts the task.
            if (Management.Installed(info.Name))
            {
                Management.Stop(info.Name);
                log.Info($"Service profile already exists. Try to delete.");               
                if (!Management.Delete(info.Name))
                {
                    log.Error(@"Failed to remove profile");
                    log.Error(Management.LastResultOutput);
                    throw new InstallServiceException(info.Name, @"Ошибка удаления существующего профиля службы");
                }
                log.Success($"Profile {info.Name} deleted");                  
            }

            if (!Management.Install(info))
            {
                log.Error(@"Failed to install service profile");
                log.Error(Management.LastResultOutput);
                throw new InstallServiceException(info.Name, @"Ошибка установки профиля службы");
            }

            log.Success(@"Service profile installed");
            log.Success(Management.LastResultOutput);

            // The comparison is exact and case-sensitive: "True", any other value or a missing
            // start element skips starting.
            if (_element["start"]?.InnerText == "true")
            {                
                log.Info("Starting service...");
                var ret = Management.Start(info.Name);
                if (!ret)
                {
                    log.Info($"Failed to start service {info.Name}");
                    log.Error(Management.LastResultOutput);
                    throw new InstallServiceException(info.Name, @"Не удалось запустить установленную службу: "+Management.LastResultOutput);
                }
                log.Success($"Service {info.Name} started");
            }
            else
            {
                log.Info(@"Service start skipped (scheme)");
            }
        }
    }
}
