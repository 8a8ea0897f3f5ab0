/*
 * Downloads missing assemblies over HTTP from a URL template and loads them from the downloaded
 * bytes. A key that fails once, through a network error, a timeout or bytes that cannot be loaded,
 * is remembered and never requested again by that instance. When a cache folder is given, every
 * DLL in it is loaded when the instance is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace lordetra.plugins.Sources
{
    public class SourceHTTP : Source
    {
        /// <summary>
        /// Holds one cached DLL, which is loaded from its bytes when the item is built. Its key is
        /// the lowercased file name with the extension text removed, so "Foo.Core.dll" gives
        /// "foo.core".
        /// </summary>
        private class LoadedItem
        {
            public readonly string key;
            public Assembly assembly;
            public string cache;
            public DateTime stamp;
            public LoadedItem(string path)
            {
                FileInfo fi = new FileInfo(path);
                this.key = fi.Name.Replace(fi.Extension, "").ToLower();
                byte[] bin = File.ReadAllBytes(path);
                stamp = fi.LastWriteTime;
                assembly = Assembly.Load(bin);
                cache = path;
            }
        }
        private readonly string _entrypoint;
        private Dictionary<string, LoadedItem> _localcache;
        private readonly List<string> _failed = new List<string>();

        /// <summary>
        /// A null cache skips the folder scan; a non-null folder that does not exist makes
        /// Directory.GetFiles throw out of the constructor.
        /// </summary>
        public SourceHTTP(string entrypoint, string cache)
        {
            _entrypoint = entrypoint;
            CacheFolder = cache;
            if (CacheFolder != null)
                loadcache();
        }

        public override bool CanCheckChanges => false;
        public override int CheckInterval => 0;
        public override int Priority => 100;

        public string CacheFolder { get; }
        public NetworkCredential Credential { get; set; }

        private void loadcache()
        {
            _localcache = new Dictionary<string, LoadedItem>();
            foreach (var item in Directory.GetFiles(CacheFolder, "*.dll", SearchOption.AllDirectories))
            {
                var loaded = new LoadedItem(item);
                // Files with the same name in different subfolders share a key, and the one
                // enumerated last replaces the others.
                _localcache[loaded.key] = loaded;
            }
        }

        private Assembly CacheGet(string name)
        {
            return null;
        }

        /// <summary>
        /// A new client is built for each download, so a Credential set later applies to later
        /// requests.
        /// </summary>
        private WebClient getClient()
        {
            WebClient result = new WebClient
            {
                Encoding = Encoding.UTF8
            };
            if (Credential != null)
                result.Credentials = Credential;
            return result;
        }

        public override Assembly GetAssembly(string key, string name)
        {
            // The failed-key check comes before CanRequest, so a remembered failure is answered
            // without consulting the filter or the network.
            if (_failed.Contains(key)) return null;
            if (!CanRequest.Invoke(name)) return null;
            Assembly assembly = CacheGet(name);

            if (assembly == null)
            {
                WebClient client = getClient();
                byte[] bin = null;
                try
                {
                    // The template may contain %name%, the simple name, and %key%, the hashed key
                    // from Loader; each is replaced wherever it appears.
                    string url = _entrypoint.Replace("%name%", name).Replace("%key%", key);
                    var request = client.DownloadDataTaskAsync(url);
                    // Waits at most 10 seconds; on timeout bin stays null and the key is marked
                    // failed below. Faults from the download surface through Wait as
                    // AggregateException.
                    if (request.Wait(10_000))
                    {
                        bin = request.Result;
                    }
                }
                catch (WebException)
                {
                    _failed.Add(key);
                }
                catch (AggregateException)
                {
                    _failed.Add(key);
                }
                finally
                {
                    client.Dispose();
                }
                if (bin != null)
                {
                    try
                    {
                        assembly = Assembly.Load(bin);
                    }
                    catch
                    {
                        _failed.Add(key);
                    }
                    bin = null;
                }
                else
                    _failed.Add(key);

                client = null;
            }
            return assembly;
        }

        public override bool IsChanged(string name)
        {
            return false;
        }
    }
}
