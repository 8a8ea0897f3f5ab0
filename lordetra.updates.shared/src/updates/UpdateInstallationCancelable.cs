/*
 * Installation event carrying a flag for whether cancelling is allowed.
 */
namespace lordetra.updates.shared.updates
{
    public class UpdateInstallationCancelable : InstallProcess
    {
        public bool     Cancellable {get;set;}
    }
}
