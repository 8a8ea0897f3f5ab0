/*
 * Factory registered as "cpp" that returns one TaskInstallCPP per element and ignores root.
 */
using System.Collections.Generic;
using System.Xml;

namespace lordetra.installer.Tasks.Types
{
    class TaskTypeCPP : TaskType
    {
        public override string ID => "cpp";

        public override List<InstallTask> Create(XmlElement element, string root)
        {
            return new List<InstallTask>() { new TaskInstallCPP(element)  };
        }
    }
}
