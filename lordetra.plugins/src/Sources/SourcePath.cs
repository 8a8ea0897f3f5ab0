/*
 * Serves assemblies from one folder on disk, looked up by simple name. The constructor makes the
 * path end with the separator and creates any missing folders. GetShared builds a machine-wide
 * shared folder for the current platform.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace lordetra.plugins.Sources
{
    public class SourcePath : Source
    {
        /// <summary>
        /// The extensions are tried in this order, so Foo.dll wins over Foo.exe when both exist.
        /// </summary>
        private static readonly string[] _exts = new string[] { "dll", "exe" };
        public SourcePath(string path)
        {
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                path += Path.DirectorySeparatorChar;
            buildpath(path);
            Folder = new DirectoryInfo(path);
        }

        public DirectoryInfo Folder { get; }
        public override bool CanCheckChanges => true;
        public override int CheckInterval => 60;
        public override int Priority => 100;

        /// <summary>
        /// Only the folder itself is searched, not its subfolders, and key is ignored. The file is
        /// read into memory and loaded from bytes, so a file that exists but is not a valid
        /// assembly throws out of this method.
        /// </summary>
        public override Assembly GetAssembly(string key, string name)
        {
            if (!CanRequest.Invoke(name)) return null;
            Assembly result = null;
            foreach (var ext in _exts)
            {
                string fileName = Path.Combine(Folder.FullName, name + "." + ext);
                if (File.Exists(fileName))
                {
                    result = Assembly.Load(File.ReadAllBytes(fileName));
                    break;
                }
            }
            return result;
        }

        public override bool IsChanged(string name)
        {
            return false;
        }

        /// <summary>
        /// Walks the path one component at a time and creates each missing level, keeping a leading
        /// separator for absolute Unix paths. Example: "/var/netcore/x/" yields "/var/", then
        /// "/var/netcore/", then "/var/netcore/x/". Creation failures are rethrown with the failing
        /// folder in the message.
        /// </summary>
        private static void buildpath(string path)
        {
            if (!Directory.Exists(path))
            {
                string newpath = path.StartsWith(Path.DirectorySeparatorChar.ToString()) ? Path.DirectorySeparatorChar.ToString() : "";
                var dirs = path.Split(new string[] { Path.DirectorySeparatorChar.ToString() }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var dir in dirs)
                {
                    newpath += dir + Path.DirectorySeparatorChar;
                    if (!Directory.Exists(newpath))
                        try
                        {
                            Directory.CreateDirectory(newpath);
                        }
                        catch
                        {
                            throw new Exception("Не удалось создать папку общего хранилища " + newpath);
                        }
                }
            }
        }

        /// <summary>
        /// Example on Linux with the default container: "/var/netcore/lordetra.shared/". Platforms
        /// other than Windows and Linux throw.
        /// </summary>
        public static SourcePath GetShared(string container = "lordetra.shared")
        {
            string path = "";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    path += Path.DirectorySeparatorChar;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                path = "/var/netcore/";
            }
            else
                throw new Exception("Не поддерживаемая платформа");
            path += container;

            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                path += Path.DirectorySeparatorChar;
            buildpath(path);
            // The folder already exists here, so the constructor's own buildpath call finds
            // nothing to create.
            return new SourcePath(path);
        }


    }
}
