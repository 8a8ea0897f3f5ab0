/*
 * Message holding apps in a string-keyed dictionary, initialised empty.
 */
using System.Collections.Generic;

namespace lordetra.updates.shared.updates
{
    public class UpdateApps : UpdateIO
    {
        public Dictionary<string, UpdateApp> Apps {get;set;} = new Dictionary<string, UpdateApp>();
    }
}
