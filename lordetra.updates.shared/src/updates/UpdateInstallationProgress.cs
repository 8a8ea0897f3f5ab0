/*
 * Installation event carrying a step title and an integer progress position.
 */
namespace lordetra.updates.shared.updates
{
    public class UpdateInstallationProgress : InstallProcess
    {
        public string   Title {get;set;}
    
        public int      Position {get;set;}
    }
}
