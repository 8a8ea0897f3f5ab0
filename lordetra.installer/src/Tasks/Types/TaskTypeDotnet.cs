/*
 * Factory registered as "dotnet" that returns one TaskInstallNetCore per element and ignores root.
 */
using System.Collections.Generic;
using System.Xml;

namespace lordetra.installer.Tasks.Types
{
    class TaskTypeDotnet : TaskType
    {
        public override string ID => "dotnet";

        public override List<InstallTask> Create(XmlElement element, string root)
        {
            return new List<InstallTask>(){new TaskInstallNetCore(element)};
        }
    }
}
