/*
 * Factory registered as "uninstall" that returns one TaskInstallUninstall, which writes the
 * registry uninstall entry, and ignores root.
 */
using System.Collections.Generic;
using System.Xml;
using lordetra.installer.Tasks;

namespace lordetra.installer.Tasks.Types
{
    class TaskTypeUninstall : TaskType
    {
        public override string ID => "uninstall";

        public override List<InstallTask> Create(XmlElement element, string root)
        {
            return new List<InstallTask>() { new TaskInstallUninstall(element) };
        }
    }
}
