/*
 * Response messages: projects keyed by string, a list of project statuses, and one numbered chunk
 * of file data tagged with a task GUID.
 */
using System;
using System.Collections.Generic;

namespace lordetra.updates.shared.resp
{
    public class UProjects : UpdateIO
    {
        public Dictionary<string, Project>  Projects {get;set;} = new Dictionary<string, Project>();
    }
}

namespace lordetra.updates.shared.resp
{
    public class UProjectsStatuses : UpdateIO
    {
        public List<ProjectStatus>  Statues {get;set;} = new List<ProjectStatus>();
    }
}

namespace lordetra.updates.shared.resp
{
    public class UFileChunk : UpdateIO
    {
        public Guid     Task {get;set;}

        public int      Part {get;set;}

        /// <summary>
        /// Marks the final chunk, so a receiver knows no more parts follow for that Task.
        /// </summary>
        public bool     Last {get;set;}
        
        public byte[]   Data {get;set;}
    }
}
