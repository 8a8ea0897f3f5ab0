/*
 * Factory registered as "file" that returns one TaskInstallFile built from the element and root.
 */
using System.Collections.Generic;
using System.Xml;

namespace lordetra.installer.Tasks.Types
{
    class TaskTypeFile : TaskType
    {
        public override string ID => "file";

        public override List<InstallTask> Create(XmlElement element, string root)
        {
            return new List<InstallTask>() { new TaskInstallFile(element, root)  };
        }
    }
}
