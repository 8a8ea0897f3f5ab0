/*
 * Begin event; its AppID hides the AppID inherited from InstallProcess.
 */
namespace lordetra.updates.shared.updates
{
    public class UpdateInstallationBegin : InstallProcess
    {
        public string   AppID {get;set;}
    }
}
