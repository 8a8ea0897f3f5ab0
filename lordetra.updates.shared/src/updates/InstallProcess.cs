/*
 * Installation-event base holding an app ID, plus a standalone alert message type.
 */
namespace lordetra.updates.shared.updates
{
    public class InstallProcess
    {
        public string    AppID {get;set;}
    }
    
    public class UIAlert
    {
        public string   Message {get;set;}
    }
}
