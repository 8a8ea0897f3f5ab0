/*
 * Factory registered as "netframework"; its TaskInstallNetframework reads the version attribute
 * and source child, and root is ignored.
 */
using System.Collections.Generic;
using System.Xml;
using lordetra.installer.Tasks;

namespace lordetra.installer.Tasks.Types
{
    class TaskTypeNetframework : TaskType
    {
        public override string ID => "netframework";

        public override List<InstallTask> Create(XmlElement element, string root)
        {
            return new List<InstallTask>() { new TaskInstallNetframework(element) };
        }
    }
}
