/*
 * Resolves assemblies that the runtime fails to find on its own by asking a list of pluggable
 * sources. Creating a Loader hooks DoResolve into the process-wide AssemblyResolve event. When the
 * event fires, the requested simple name is hashed into a key and looked up in the instance's
 * cache. If it is not cached, it is offered to each source in Priority order until one returns an
 * assembly. Misses raise ResolverError, except for resource-assembly lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using lordetra.plugins.Sources;

namespace lordetra.plugins
{
    public class Loader
    {
        /// <summary>
        /// Sources may be added at any time, because DoResolve reads the list on each resolution;
        /// with equal priorities they are tried in the order added, since OrderBy is stable.
        /// </summary>
        public List<Source> Sources { get; } = new List<Source>();

        private readonly Dictionary<string, Assembly> _loaded = new Dictionary<string, Assembly>();
        /// <summary>
        /// One hashing instance is shared by all Loaders; GetKey is reached only inside the lock on
        /// _sync, which also serializes resolution across instances.
        /// </summary>
        private readonly static SHA256CryptoServiceProvider _sha256 = new SHA256CryptoServiceProvider();
        private readonly static object _sync = new object();

        public Loader()
        {
            // Every new Loader attaches its own handler to the process-wide event.
            AppDomain.CurrentDomain.AssemblyResolve += DoResolve;
        }

        private void AddPath(string path)
        {
            if (Directory.Exists(path))
                Sources.Add(new SourcePath(path));
        }

        /// <summary>
        /// Registers only folders that already exist. On Windows these are fixed shared folders
        /// plus Program Files folders chosen by process bitness; elsewhere they are fixed folders
        /// under /var. The lib and libs folders beside the application are added last.
        /// </summary>
        public void AddDefaults()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                AddPath(@"C:\sellevia\shared\");
                AddPath(@"C:\sellevia-it\shared\");
                if (Environment.Is64BitProcess)
                {
                    AddPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\onh\shared\");
                    AddPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\onh-it\shared\");
                }
                else
                {
                    AddPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\onh\shared\");
                    AddPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\onh-it\shared\");
                }
            }
            else
            {
                AddPath("/var/netcore/shared/");
                AddPath("/var/sellevia/shared/");
                AddPath("/var/sellevia-it/shared/");
            }
            AddPath(AppDomain.CurrentDomain.BaseDirectory + "lib");
            AddPath(AppDomain.CurrentDomain.BaseDirectory + "libs");
        }

        /// <summary>
        /// Lowercasing first makes "Foo.Bar" and "foo.bar" give the same 64-character lowercase hex
        /// SHA-256 string, which is the key the sources receive; a null name throws.
        /// </summary>
        private static string GetKey(string assembly)
        {
            if (assembly != null)
            {
                var key = assembly.ToLower();
                var hash = _sha256.ComputeHash(Encoding.Default.GetBytes(key));
                var result = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    result.AppendFormat("{0:x2}", b);
                return result.ToString();
            }
            throw new Exception("Не задано имя сборки");
        }

        public delegate void ResolveErrorhandler(object sender, ResolveEventArgs e);
        public event ResolveErrorhandler ResolverError;

        private Assembly DoResolve(object sender, ResolveEventArgs args)
        {
            string name = args.Name.Split(',').First();

            if (name != "")
            {
                lock (_sync)
                {
                    string key = GetKey(name);

                    // The ContainsKey check under the lock guarantees that the Add below never
                    // meets a duplicate key.
                    if (_loaded.ContainsKey(key)) return _loaded[key];

                    // Sources are queried lazily, so the first non-null assembly ends the loop and
                    // later sources are not asked.
                    foreach (var item in Sources.OrderBy(s => s.Priority)
                                                .Select(src => src.GetAssembly(key, name))
                                                .Where(asm => asm != null))
                    {
                        _loaded.Add(key, item);
                        return item;
                    }
                }
            }
            // Names ending in .resources are satellite resource lookups, so their misses are not
            // reported; any other miss raises ResolverError before null is returned.
            if (!name.EndsWith(".resources"))
                ResolverError?.Invoke(this, args);
            return null;
        }
    }
}
