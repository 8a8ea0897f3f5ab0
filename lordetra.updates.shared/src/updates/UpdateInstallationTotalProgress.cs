/*
 * Installation event reporting an integer position against an integer total.
 */
namespace lordetra.updates.shared.updates
{
    public class UpdateInstallationTotalProgress : InstallProcess
    {
        public int      Total {get;set;}

        public int      Position {get;set;}
    }
}
