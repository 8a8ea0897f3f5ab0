/*
 * Abstract base for a project entry carrying path, version, size, OS and destination; subclasses
 * must implement LocalPath and may override ID.
 */
namespace lordetra.updates.shared
{
    public abstract class ProjectEntry
    {
        public virtual string   ID {get;set;}

        public string           Path {get;set;}

        public string           Version {get;set;}

        public long             Size {get;set;}

        public string           OS {get;set;}

        public string           Destination {get;set;}

        /// <summary>
        /// Every new entry starts out valid.
        /// </summary>
        public bool             IsValid {get;set;} = true;

        public abstract string  LocalPath();
    }
}
