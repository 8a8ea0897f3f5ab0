/*
 * Contract each assembly source fulfils for Loader: a name filter that accepts every name by
 * default, a Priority where lower values are asked first, and a lookup by key and simple name.
 */
using System;
using System.Reflection;

namespace lordetra.plugins.Sources
{
    public abstract class Source
    {
        public virtual Func<string, bool> CanRequest { get; set; } = i => { return true; };
        public abstract bool CanCheckChanges { get; }
        public abstract int CheckInterval { get; }
        public abstract int Priority { get; }
        public abstract System.Reflection.Assembly GetAssembly(string key, string name);

        public abstract bool IsChanged(string name);

    }
}
