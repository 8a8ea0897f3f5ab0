/*
 * Tests of the lordetra.deploy helpers: path expansion and root folders, file versions by checksum
 * or by file version, the bytes of a written shortcut, and registry entries for uninstall
 * registration and the .NET Framework check. Each test calls a helper directly and checks its
 * result on disk or in HKLM. They need write access to the temp folder and to the local machine
 * registry.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using lordetra.deploy;
using lordetra.deploy.Windows;
using Xunit;

namespace lordetra.tests
{
    public class DeployTests
    {
        /// <summary>
        /// Expected paths are built with the platform separator, while the inputs mix / and \.
        /// </summary>
        static readonly char S = Path.DirectorySeparatorChar;

        [Fact]
        public void PathRules()
        {
            var root = Utils.Root;
            Environment.SetEnvironmentVariable("LORDETRA_TEST_VAR", "var");
            // Both %Root% and environment variables are expanded, and both kinds of slash become
            // S. For example, %Root%\apps/%LORDETRA_TEST_VAR%\x becomes root/apps/var/x.
            Assert.Equal(root + S + "apps" + S + "var" + S + "x", Utils.ExpandPath(@"%Root%\apps/%LORDETRA_TEST_VAR%\x"));
            // The variable name matches without regard to case, and a folder path gets a trailing
            // separator.
            Assert.Equal(root + S + "bootstrap" + S, "%root%\\bootstrap".GetPath());
            Assert.Equal(root + S + "bootstrap" + S, Utils.GetPath(root + S + "bootstrap" + S));
            Assert.Null(Utils.GetPath(null));

            // CreateRoot creates the folder and returns it with a trailing separator. GetRoot
            // finds the same folder again from its bare name.
            var created = Utils.CreateRoot("created" + Guid.NewGuid().ToString("N"));
            Assert.EndsWith(S.ToString(), created);
            Assert.True(Directory.Exists(created));
            Assert.Equal(created, Utils.GetRoot(Path.GetFileName(created.TrimEnd(S))));
            Assert.Equal(Path.Combine(created, "installed"), Utils.CreateDestination(created, "installed"));
        }

        [Fact]
        public void GetVersionByContentAndByFileVersion()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "123456789");
            // Content mode yields the CRC32 as eight lowercase hex digits. An empty mode falls
            // back to content mode.
            Assert.Equal("cbf43926", Utils.GetVersion(file, "content"));
            Assert.Equal("cbf43926", Utils.GetVersion(file, ""));

            var dll = typeof(Utils).Assembly.Location;
            Assert.Equal(System.Diagnostics.FileVersionInfo.GetVersionInfo(dll).FileVersion, Utils.GetVersion(dll, "version"));
            // Version mode reads FileVersion, which differs from the DLL's checksum.
            Assert.NotEqual(Utils.GetVersion(dll, "content"), Utils.GetVersion(dll, "version"));
        }

        [Fact]
        public void ShortcutIsWrittenAsShellLink()
        {
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lnk");
            Assert.True(Shortcuts.Create(new Shortcuts.ShortcutInfo
            {
                Target = target, File = @"C:\apps\app.exe", Arguments = "/run", Description = "Описание", Icon = @"C:\apps\app.ico", IconIndex = 2
            }));
            var data = File.ReadAllBytes(target);
            // In the shell link format, the first four bytes hold the header size and the next
            // sixteen hold the link CLSID.
            Assert.Equal(0x4C, BitConverter.ToInt32(data, 0));
            Assert.Equal(new Guid("00021401-0000-0000-C000-000000000046"), new Guid(new ArraySegment<byte>(data, 4, 16).ToArray()));
            // The link flags sit at offset 20. The ID-list bit is not among them, so LinkInfo
            // starts right after the header.
            Assert.Equal(0x02u | 0x04u | 0x20u | 0x40u | 0x80u, BitConverter.ToUInt32(data, 20));
            // The icon index sits at offset 56 of the header.
            Assert.Equal(2, BitConverter.ToInt32(data, 56));
            // The header is 76 bytes long, and LinkInfo holds the offset of its local base path at
            // +16. For example, a stored value of 28 puts the path at byte 104.
            var pathOffset = 76 + BitConverter.ToInt32(data, 76 + 16);
            // The target path is stored in the default ANSI code page as 15 characters followed by
            // a NUL.
            Assert.Equal(@"C:\apps\app.exe", Encoding.Default.GetString(data, pathOffset, 15));
            Assert.Equal(0, data[pathOffset + 15]);
            // Description and arguments are stored as UTF-16, so decoding the whole file as
            // Unicode finds them.
            var text = Encoding.Unicode.GetString(data);
            Assert.Contains("Описание", text);
            Assert.Contains("/run", text);

            // The target folder does not exist, so Create returns false and fills LastError.
            Assert.False(Shortcuts.Create(new Shortcuts.ShortcutInfo { Target = Path.Combine(target, "no", "x.lnk"), File = "a" }));
            Assert.False(string.IsNullOrEmpty(Shortcuts.LastError));
        }

        [Fact]
        public void UninstallRegistrationAndFrameworkCheckUseRegistry()
        {
            var id = Guid.NewGuid();
            Assert.True(Registry.RegisterUninstall(new Registry.AppInfo
            {
                ID = id, Name = "App", Publisher = "Pub", InstallDate = new DateTime(2026, 1, 2), Size = 12, Version = new Version(1, 2, 3, 4), UninstallCommand = "u"
            }));
            // The registration key name is the app ID as an upper-case GUID in braces.
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{" + id.ToString().ToUpper() + "}"))
            {
                Assert.Equal("App", key.GetValue("DisplayName"));
                // InstallDate is stored as a yyyyMMdd string, while EstimatedSize is stored as an
                // integer.
                Assert.Equal("20260102", key.GetValue("InstallDate"));
                Assert.Equal(12, key.GetValue("EstimatedSize"));
                Assert.Equal("1.2.3.4", key.GetValue("DisplayVersion"));
                Assert.Equal("u", key.GetValue("UninstallString"));
            }

            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                key.SetValue("Release", 461808);
            Assert.True(NetFramework.Installed(NetFramework.FWVersions.V472));
            Assert.False(NetFramework.Installed(NetFramework.FWVersions.V48));
        }
    }
}
