/*
 * Describes one project's state: ID, GUID, name, logo, version, type and toolbar flag, with a
 * short text summary.
 */
using System;

namespace lordetra.updates.shared.updates
{
    public class UpdateProjectSate
    {
        public string   ID {get;set;}

        public Guid     GUID {get;set;}

        public string   Name {get;set;}

        public byte[]   Logo {get;set;}

        public Version  Version {get;set;}
        
        public string   Type {get;set;}

        public bool     Toolbar {get;set;}

        public override string ToString()
        {
            // For ID "app1", Type "tool" and Version 1.2.0 this gives "app1 / tool / 1.2.0"; a
            // null field prints as empty text.
            return string.Format("{0} / {1} / {2}", ID, Type, Version);
        }
    }
}
