/*
 * Factory registered as "firewall" that wraps the element in one TaskFirewall and ignores root.
 */
using System.Collections.Generic;
using System.Xml;
using lordetra.installer.Tasks;

namespace lordetra.installer.Tasks.Types
{
    class TaskTypeFirewall : TaskType
    {
        public override string ID => "firewall";

        public override List<InstallTask> Create(XmlElement element, string root)
        {
            return new List<InstallTask>() { new TaskFirewall(element) };
        }
    }
}
