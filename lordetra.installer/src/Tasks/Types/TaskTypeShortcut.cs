/*
 * Factory registered as "shortcut" that returns one TaskInstallShortcut built from the element and
 * ignores root.
 */
using System.Collections.Generic;
using System.Xml;
using lordetra.installer.Tasks;

namespace lordetra.installer.Tasks.Types
{
    class TaskTypeShortcut : TaskType
    {
        public override string ID => "shortcut";

        public override List<InstallTask> Create(XmlElement element, string root)
        {
            return new List<InstallTask>(){new TaskInstallShortcut(element)};
        }
    }
}
