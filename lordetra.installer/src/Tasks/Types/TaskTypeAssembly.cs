/*
 * Factory registered as "assembly"; it passes both the element and root into a single
 * TaskInstallAssembly.
 */
using System.Collections.Generic;
using System.Xml;
using lordetra.installer.Tasks;

namespace lordetra.installer.Tasks.Types
{
    class TaskTypeAssembly : TaskType
    {
        public override string ID => "assembly";

        public override List<InstallTask> Create(XmlElement element, string root)
        {
            return new List<InstallTask>() { new TaskInstallAssembly(element, root)  };
        }
    }
}
