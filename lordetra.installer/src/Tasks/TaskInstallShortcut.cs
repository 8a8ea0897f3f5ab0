/*
 * Creates a Windows shortcut from XML settings. The path from LocalPath is fixed once in the
 * constructor, and that path alone decides Installed, gets deleted before recreation and is
 * removed on Uninstall. Run builds ShortcutInfo with that path as Target and resolved target and
 * icon paths, removes any old file and calls Shortcuts.Create, throwing InstallShortcutException
 * on failure.
 */
using System;
using System.Xml;
using lordetra.deploy;
using lordetra.deploy.Windows;
using static lordetra.deploy.Windows.Shortcuts;
using lordetra.installer.Exceptions;
using lordetra.installer.Tasks.Types;
using lordetra.services.Logs;

namespace lordetra.installer.Tasks
{
    class TaskInstallShortcut : InstallTask
    {
        static LoggerScope log = new LoggerScope("SHORTCUT");

        readonly string _path;

        public TaskInstallShortcut(XmlElement element) : base(element)
        {
            _path = LocalPath();
        }

        public override string Title => "Создание ярлыков";

        public override bool Installed()
        {
            return System.IO.File.Exists(_path);
        }

        public override void Run(Action<string, int> progress)
        {
            progress.Invoke(@"Создание ярлыков...", -1);

            ShortcutInfo props = new ShortcutInfo()
            {
                Target      = _path,
                Arguments   = _element["arguments"]?.InnerText,
                Description = _element["description"]?.InnerText,
                File        = lordetra.deploy.Utils.GetPath(_element["target"]?.InnerText)?.TrimEnd(System.IO.Path.DirectorySeparatorChar) ?? "",
                Icon        = lordetra.deploy.Utils.GetPath(_element["icon"]?.InnerText)?.TrimEnd(System.IO.Path.DirectorySeparatorChar)   ?? "",
                IconIndex   = int.Parse(_element["iconindex"]?.InnerText                                                 ?? "0"),
            };

            log.Info(@"Creating shortcut:");
            log.Info($"Target: {_path}");
            log.Info($"File: {props.File}");
            log.Info($"Arguments: {props.Arguments}");
            log.Info($"Description: {props.Description}");
            log.Info($"Icon: {props.Icon}");
            log.Info($"IconIndex: {props.IconIndex}");

            // An old file at the path is removed first, so rerunning the task replaces the
            // shortcut.
            if (System.IO.File.Exists(_path))
            {
                Utils.RemoveFile(_path);
            }

            if (!Shortcuts.Create(props))
            {
                log.Error($"Failed to create shortcut for file: {props.File}");
                log.Error(Shortcuts.LastError);
                // Shortcuts.LastError is logged before throwing, because the exception carries
                // only the file path.
                throw new InstallShortcutException(props.File);
            }

            log.Success(@"Created");
        }

        public override void Uninstall(Action<string, int> progress)
        {
            if (System.IO.File.Exists(_path))
            {
                Utils.RemoveFile(_path);
            }
        }
    }
}
