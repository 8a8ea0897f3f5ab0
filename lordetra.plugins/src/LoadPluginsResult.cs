/*
 * Outcome of a folder plugin scan: the paths of loaded files and the errors for each file, filled
 * only inside this library.
 */
using System;
using System.Collections.Generic;

namespace lordetra.plugins
{
    public class LoadPluginsResult
    {
        public List<string> Loaded { get; internal set; } = new List<string>();
        public List<Exception> Errors { get; internal set; } = new List<Exception>();
        internal LoadPluginsResult() { }
    }
}
