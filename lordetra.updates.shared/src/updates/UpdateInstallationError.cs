/*
 * Installation event carrying an error message text alongside the inherited AppID.
 */
namespace lordetra.updates.shared.updates
{
    public class UpdateInstallationError : InstallProcess
    {
        public string   Message {get;set;}
    }
}
