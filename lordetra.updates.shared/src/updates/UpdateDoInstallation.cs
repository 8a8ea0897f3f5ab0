/*
 * Message requesting installation of an app by ID, with a CDN string and recovery flag.
 */
namespace lordetra.updates.shared.updates
{
    public class UpdateDoInstallation : UpdateIO
    {
        public string   AppID {get;set;}

        public string   CDN {get;set;} 

        public bool     Recovery {get;set;}
    }
}
