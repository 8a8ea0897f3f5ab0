/*
 * Completion event; its own AppID hides the one inherited from InstallProcess.
 */
namespace lordetra.updates.shared.updates
{
    public class UpdateInstallationComplete : InstallProcess
    {
        public string  AppID {get;set;}
    }
}
