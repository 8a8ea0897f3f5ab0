/*
 * Installation event naming the current task through a title string.
 */
namespace lordetra.updates.shared.updates
{
    public class UpdateInstallationTask : InstallProcess
    {
        public string   Title {get;set;}
    }
}
