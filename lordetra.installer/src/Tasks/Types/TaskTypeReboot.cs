/*
 * Factory registered as "reboot"; each call returns one TaskReboot, which only requests a restart
 * when run.
 */
using System.Collections.Generic;
using System.Xml;
using lordetra.installer.Tasks;

namespace lordetra.installer.Tasks.Types
{
    class TaskTypeReboot : TaskType
    {
        public override string ID => "reboot";

        public override List<InstallTask> Create(XmlElement element, string root)
        {
            return new List<InstallTask>(){new lordetra.installer.Tasks.TaskReboot(element)};
        }
    }
}
