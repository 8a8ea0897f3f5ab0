/*
 * Request messages: one asks for projects by a list of IDs, the other for a path within a project.
 */
using System.Collections.Generic;

namespace lordetra.updates.shared.req
{
    public class UGetProjects : UpdateIO
    {
        public List<string>     IDs {get;set;} = new List<string>();
    }
}

namespace lordetra.updates.shared.req
{
    public class UGetFile : UpdateIO
    {
        public string           Project {get;set;}

        public string           Path {get;set;}
    }
}
