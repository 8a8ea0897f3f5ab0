/*
 * Message bundling a server ID, CDN string and timestamp with a list of project states,
 * initialised empty.
 */
using System;
using System.Collections.Generic;

namespace lordetra.updates.shared.updates
{
    public class UpdateProjectsStates : UpdateIO
    {
        public int      ServerID {get;set;}
        
        public string   CDN {get;set;}

        public DateTime TimeStamp {get;set;}

        public List<UpdateProjectSate>  Sates {get;set;} = new List<UpdateProjectSate>();
    }
}
