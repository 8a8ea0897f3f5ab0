/*
 * Plain data describing a project: its string ID, GUID, title, icon bytes, main module, type and
 * list of entries.
 */
using System;
using System.Collections.Generic;

namespace lordetra.updates.shared
{
    public class Project
    {
        public string           ID {get;set;}

        public Guid             GUID {get;set;}

        public string           Title {get;set;}

        public byte[]           Icon {get;set;}
        
        public string           MainModule {get;set;}
        
        public string           Type {get;set;}

        /// <summary>
        /// Starts as an empty list, so entries can be added without a null check.
        /// </summary>
        public List<ProjectEntry>   Entries {get;set;} = new List<ProjectEntry>();
    }
}
