/*
 * Message carrying a project's display fields plus whether it is installed and where; it can be
 * filled from a Project.
 */
using System;

namespace lordetra.updates.shared
{
    public class ProjectStatus : UpdateIO
    {
        public string                   ID {get;set;}

        public string                   Title {get;set;}

        public byte[]                   Icon {get;set;}
        
        public string                   Type {get;set;}

        public bool             Installed {get;set;}

        public string           Path {get;set;}

        public string           MainModule {get;set;}

        public ProjectStatus() {}

        /// <summary>
        /// Copies only ID, title, icon, type and main module; Installed stays false and Path stays
        /// null for the caller to set, and GUID and entries are not carried.
        /// </summary>
        public ProjectStatus(Project project) 
        {
            ID = project.ID;
            Title = project.Title;
            Icon = project.Icon;
            Type = project.Type;
            MainModule = project.MainModule;
        }
    }
}
