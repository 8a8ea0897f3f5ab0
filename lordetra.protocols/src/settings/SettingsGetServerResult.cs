/*
 * Pairs an empty settings class with a result class that holds connection state, an endpoint, and
 * Key and IV strings.
 */
namespace lordetra.protocols.settings
{
    public class SettingsGetServer
    {
        public SettingsGetServer()
        {
        }
    }

    public class SettingsGetServerResult
    {
        public bool IsConnected { get; set; }
        public string EndPoint { get; set; }

        /// <summary>
        /// Key and IV are held as strings, not byte arrays.
        /// </summary>
        public string Key { get; set; }

        public string IV { get; set; }

        public SettingsGetServerResult()
        {
        }
    }
}
