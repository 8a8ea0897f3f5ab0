/*
 * Base class for task factories keyed by ID. Types builds a registry lazily on its first access
 * from plugins found with the "lordetra." prefix and keeps it for later calls.
 */
using System.Collections.Generic;
using System.Xml;
using lordetra.plugins;

namespace lordetra.installer.Tasks.Types
{
    abstract class TaskType
    {
        public abstract string ID { get; }
        public abstract List<InstallTask> Create(XmlElement element, string root);


        static Dictionary<string, TaskType> _types;

        public static Dictionary<string, TaskType> Types
        {
            get
            {
                if (_types == null)
                {
                    _types = new Dictionary<string, TaskType>();
                    var types = Plugins.FindPlugins<TaskType>("lordetra.");
                    foreach (var type in types)
                    {
                        // Dictionary.Add throws ArgumentException if two plugins report the same
                        // ID.
                        _types.Add(type.ID, type);
                    }
                }

                return _types;
            }
        }
    }
}
