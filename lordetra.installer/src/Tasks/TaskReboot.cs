/*
 * A task with no title that never reports itself installed; running it only sets the queue's
 * NeedRestart flag.
 */
using System;
using System.Xml;

namespace lordetra.installer.Tasks
{
    class TaskReboot : InstallTask
    {
        public TaskReboot(XmlElement element) : base(element)
        {
        }

        public override string Title => null;

        public override bool Installed()
        {
            return false;
        }

        public override void Run(Action<string, int> progress)
        {
            InstallationQueue.NeedRestart = true;
        }
    }
}
