/*
 * Data holder for one conditional file action: condition, action type and named string arguments.
 */
using System.Collections.Generic;

namespace lordetra.updates.shared
{
    public class FileEntryAction
    {
        public string                       Condition {get;set;}
        
        public string                       Type {get;set;}

        public Dictionary<string, string>   Arguments {get;set;}
    }
}
