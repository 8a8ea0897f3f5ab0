/*
 * Registers the application in the uninstall registry. It builds an AppInfo from XML children and
 * Config values and passes it to Registry.RegisterUninstall. Installed always returns false, so
 * the registration is written on every run. Uninstall removes the entry by Config.AppGuid.
 */
using System;
using System.IO;
using System.Xml;
using static lordetra.deploy.Windows.Registry;
using lordetra.deploy;
using lordetra.installer.Exceptions;
using lordetra.installer.Properties;
using Registry = lordetra.deploy.Windows.Registry;

namespace lordetra.installer.Tasks
{
    class TaskInstallUninstall : InstallTask
    {
        public TaskInstallUninstall(XmlElement element) : base(element)
        {
        }

        public override string Title => @"Регистрация приложения";

        public override bool Installed()
        {
            return false;
        }

        public override void Run(Action<string, int> progress)
        {           
            AppInfo note = new AppInfo();
            // The about, publisher, icon and name elements are required, and a missing one throws
            // NullReferenceException. Phone, comments and uninstall are optional.
            note.About            = _element["about"].InnerText;
            note.Publisher        = _element["publisher"].InnerText;
            note.Icon             = _element["icon"].InnerText.GetPath();
            // GetPath can return a path with a trailing separator, and only that one separator is
            // stripped from the icon path.
            if (note.Icon.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                note.Icon = note.Icon.Substring(0, note.Icon.Length - 1);
            }           
            note.InstallDate      = DateTime.Now;
            note.Name             = _element["name"].InnerText;
            note.Size             = SizeCounter.Size / 1024;
            note.Version          = Config.Version;
            note.ID               = Config.AppGuid;
            note.Source           = Config.Bootstrap;
            if (_element["phone"]    != null) note.SupportPhone      = _element["phone"].InnerText;
            if (_element["comments"] != null) note.Comments          = _element["comments"].InnerText;
            if (_element["uninstall"] != null)
            {
                note.UninstallCommand = _element["uninstall"].InnerText;
            }
            else
            {
                // The bootstrap folder from GetPath is joined to the executable name with no
                // separator added, so it relies on that trailing separator.
                note.UninstallCommand = $"{"%Root%\\bootstrap".GetPath()}lordetra.installer.exe /uninstall /id {Config.AppID}";
            }

            // A false result from the registry call becomes InstallUninstallException.
            if (!Registry.RegisterUninstall(note))
            {
                throw new InstallUninstallException();
            }
        }

        public override void Uninstall(Action<string, int> progress)
        {
            Registry.UnregisterUninstall(Config.AppGuid);
        }
    }
}
