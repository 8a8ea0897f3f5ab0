/*
 * Factory registered as "service" that passes the element and root to one TaskInstallService for
 * the file download.
 */
using System.Collections.Generic;
using System.Xml;
using lordetra.installer.Tasks;

namespace lordetra.installer.Tasks.Types
{
    class TaskTypeService : TaskType
    {
        public override string ID => "service";

        public override List<InstallTask> Create(XmlElement element, string root)
        {
            return new List<InstallTask>() { new TaskInstallService(element, root) };
        }
    }
}
