/*
 * Installation event carrying a single marquee on/off flag.
 */
namespace lordetra.updates.shared.updates
{
    public class UpdateInstallationMarquee : InstallProcess
    {
        public bool     IsMarquee {get;set;}
    }
}
