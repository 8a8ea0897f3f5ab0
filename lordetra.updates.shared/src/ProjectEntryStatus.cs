/*
 * Pairs an entry ID with a dictionary of string status values keyed by name.
 */
using System.Collections.Generic;

namespace lordetra.updates.shared
{
    public class ProjectEntryStatus
    {
        public string                   ID {get;set;}

        public Dictionary<string,string>    Status {get;set;}
    }
}
