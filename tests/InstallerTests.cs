/*
 * End-to-end and in-process tests of the installer. Most tests clear DeployRoot, start a
 * DeployServer and run the installer with /silent through InstallerRun. They then check the
 * installed files, shortcut, saved app script, log, IPC messages and console output. The other
 * tests drive installer types directly: URL building, task types, a cancelled download, and the
 * licence, source, reboot and uninstall forms, clicked from Shown handlers. These tests set static
 * Config, UI and InstallationQueue state, so they rely on running one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using lordetra.installer;
using Xunit;

namespace lordetra.tests
{
    public class InstallerTests
    {
        /// <summary>
        /// The demo profile installs its files into this folder.
        /// </summary>
        static string Bin => Path.Combine(InstallerRun.DeployRoot, "apps", "demo", "bin");

        static void ResetRoot()
        {
            // Deleting the whole root makes each test start with nothing installed. A leftover
            // install would make files be skipped.
            if (Directory.Exists(InstallerRun.DeployRoot)) Directory.Delete(InstallerRun.DeployRoot, true);
        }

        [Fact]
        public void SilentInstallDeploysSkipsInstalledAndRecovers()
        {
            ResetRoot();
            using (var server = new DeployServer { ProfileDelay = 2000 })
            using (var run = new InstallerRun())
            {
                run.Run("/silent /source " + server.Url + " /id demo");
                // Only the first run needs the delayed profile answer.
                server.ProfileDelay = 0;
                // Equal CRC32 values of the served and the installed file show that the content
                // was copied byte for byte.
                Assert.Equal(services.CRC32.HashFile(Path.Combine(server.Folder, "content", "demo", "demo.txt")), services.CRC32.HashFile(Path.Combine(Bin, "demo.txt")));
                Assert.True(File.Exists(Path.Combine(Bin, "readme.txt")));
                Assert.True(File.Exists(Path.Combine(InstallerRun.DeployRoot, "apps", "demo", "demo.lnk")));
                // The saved app script in bootstrap/installed carries the profile's title.
                Assert.Contains("<title>Демо приложение</title>", File.ReadAllText(Path.Combine(InstallerRun.DeployRoot, "bootstrap", "installed", "demo.xml")));
                Assert.Contains("Installation complete", File.ReadAllText(Path.Combine(InstallerRun.DeployRoot, "bootstrap", "install.demo.log")));
                // The completion message may arrive just after exit, so it is polled. Messages
                // sent earlier are checked at once.
                Assert.True(TestUtil.WaitFor(() => run.Has("UpdateInstallationComplete")));
                Assert.True(run.Has("UpdateInstallationTask"));
                Assert.True(run.Has("UpdateInstallationProgress"));
                Assert.True(run.Has("UpdateInstallationTotalProgress"));

                // A second run over the same root finds demo.txt unchanged, so it neither
                // downloads it nor names it in the output, yet it still completes.
                run.Run("/silent /source " + server.Url + " /id demo");
                Assert.DoesNotContain("demo.txt", run.Output);
                Assert.Contains("Installation complete", run.Output);

                // With /recovery the file is fetched again, and the output names its content URL
                // path.
                run.Run("/silent /recovery /source " + server.Url + " /id demo");
                Assert.Contains("content/demo/demo.txt", run.Output);
            }
        }

        [Fact]
        public void AppFileMarkersGiveAppIDAndSource()
        {
            ResetRoot();
            using (var server = new DeployServer())
            using (var run = new InstallerRun())
            {
                var app = Path.Combine(server.Folder, "setup.exe");
                // The app ID sits between %/ and /%, and the source URL between ^/ and /^. Both
                // come after 2000 filler bytes, so the markers are found beyond the start of the
                // file.
                File.WriteAllText(app, new string('x', 2000) + "%/demo/%^/" + server.Url + "/^");
                // Only /app is given, with no /source and no /id.
                run.Run("/silent /app \"" + app + "\"");
                Assert.True(File.Exists(Path.Combine(Bin, "demo.txt")));
            }
        }

        [Fact]
        public void ProfileErrorsAreReported()
        {
            ResetRoot();
            using (var server = new DeployServer())
            using (var run = new InstallerRun())
            {
                var profile = File.ReadAllText(Path.Combine(server.Folder, "deploy", "demo", "index.html"));
                Directory.CreateDirectory(Path.Combine(server.Folder, "deploy", "outdated"));
                // The profile gains an unknown task element, and the installer rejects the whole
                // profile as outdated.
                File.WriteAllText(Path.Combine(server.Folder, "deploy", "outdated", "index.html"), profile.Replace("<tasks>", "<tasks><hologram />"));
                run.Run("/silent /source " + server.Url + " /id outdated");
                Assert.Contains("Программа установки устарела и не может быть использована", run.Output);
                Assert.False(File.Exists(Path.Combine(Bin, "demo.txt")));

                // a task that fails leaves the app unsaved and the install unfinished
                Directory.CreateDirectory(Path.Combine(server.Folder, "deploy", "broken"));
                // The file source is pointed at a path the server answers with 404.
                File.WriteAllText(Path.Combine(server.Folder, "deploy", "broken", "index.html"), profile.Replace("/demo/demo.txt", "/demo/missing.txt"));
                run.Run("/silent /source " + server.Url + " /id broken");
                Assert.DoesNotContain("Installation complete", run.Output);
                Assert.False(File.Exists(Path.Combine(InstallerRun.DeployRoot, "bootstrap", "installed", "broken.xml")));

                // Without /id the installer reports that no app ID was given.
                run.Run("/silent /source " + server.Url);
                Assert.Contains("Не указан идентификатор приложения", run.Output);
            }
        }

        [Fact]
        public void WithoutSourceTheDiscoveredServerIsUsed()
        {
            ResetRoot();
            using (var server = new DeployServer())
            using (var run = new InstallerRun())
            using (var responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 55023)))
            {
                var port = new Uri(server.Url).Port;
                new Thread(() =>
                {
                    IPEndPoint from = null;
                    responder.Receive(ref from);
                    // The bootstrap entry has a wildcard host with the DeployServer's port. The
                    // install below succeeds only if that wildcard resolves to the loopback
                    // address that answered.
                    var answer = Encoding.UTF8.GetBytes("service=lordetra.connect.update\ntitle=Test\ndescription=Test\nbootstrap=http://*:" + port + "\n");
                    responder.Send(answer, answer.Length, from);
                }) { IsBackground = true }.Start();

                // No /source is given, so the installer falls back to discovery.
                run.Run("/silent /id demo");
                Assert.True(File.Exists(Path.Combine(Bin, "demo.txt")), run.Output);
            }
        }

        [Fact]
        public void GetUrlRules()
        {
            Config.Bootstrap = "http://127.0.0.1:1";
            // Relative paths, with or without a leading slash, go under /content on Bootstrap.
            // %cdn% is replaced by Bootstrap, and absolute URLs pass through unchanged.
            Assert.Equal("http://127.0.0.1:1/content/demo/a.txt", Net.GetUrl("/demo/a.txt"));
            Assert.Equal("http://127.0.0.1:1/content/demo/a.txt", Net.GetUrl("demo/a.txt"));
            Assert.Equal("http://127.0.0.1:1/content/x", Net.GetUrl("%cdn%/content/x"));
            Assert.Equal("http://other/x", Net.GetUrl("http://other/x"));
        }

        [Fact]
        public void LicenceDialogShowsTheShippedFileAndAcceptEndsWithOK()
        {
            // Writing Config.LicenseFile is what makes HaveLicense true. The finally block deletes
            // the file so that later tests see no licence.
            File.WriteAllText(Config.LicenseFile, @"{\rtf1\ansi Licence text for the test\par}");
            try
            {
                Assert.True(Config.HaveLicense);
                var form = new frmLicense();
                string text = null;
                // Shown fires inside ShowDialog's message loop. The handler reads the memo and
                // clicks Accept, which must close the dialog with OK.
                form.Shown += (s, e) =>
                {
                    text = form.Controls["txtMemo"].Text;
                    ((Button)form.Controls["btnAccept"]).PerformClick();
                };
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Contains("Licence text for the test", text);
            }
            finally
            {
                File.Delete(Config.LicenseFile);
            }
        }

        [Fact]
        public void UninstallRemovesWhatTheInstallPutInPlace()
        {
            ResetRoot();
            using (var server = new DeployServer())
            using (var run = new InstallerRun())
            {
                // The install runs out of process first, and its server and run are disposed
                // before the uninstall.
                run.Run("/silent /source " + server.Url + " /id demo");
            }
            var script = Path.Combine(InstallerRun.DeployRoot, "bootstrap", "installed", "demo.xml");
            // This is the uninstall registration that the demo install writes.
            var key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{6F1C1C1E-2D5B-4D8A-9F41-3A7E2B1C0D11}";
            Assert.True(File.Exists(script));
            using (var registration = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
                Assert.NotNull(registration);

            // The in-process uninstall reads Root, AppID and Mode, so all three are set before the
            // form is created.
            lordetra.deploy.Utils.Root = InstallerRun.DeployRoot;
            Config.AppID = "demo";
            InstallationQueue.Mode = InstallationQueue.Modes.uninstall;
            using (var form = new frmUninstall())
            {
                // UI calls are marshalled through this form while it is shown.
                UI.SetInvoker(form);
                form.Show();
                var end = DateTime.Now.AddSeconds(20);
                // The uninstall runs while the form is open. The loop pumps window messages until
                // the saved script disappears or 20 seconds pass.
                while (File.Exists(script) && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
            }
            Assert.False(File.Exists(script));
            Assert.False(File.Exists(Path.Combine(Bin, "demo.txt")));
            Assert.False(File.Exists(Path.Combine(Bin, "readme.txt")));
            Assert.False(File.Exists(Path.Combine(InstallerRun.DeployRoot, "apps", "demo", "demo.lnk")));
            using (var registration = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
                Assert.Null(registration);
        }
        /// <summary>
        /// Parses an XML fragment and returns its root element, the form in which task types take
        /// their definitions.
        /// </summary>
        static System.Xml.XmlElement Element(string xml)
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void TaskTypesCreateTheirTasks()
        {
            var types = lordetra.installer.Tasks.Types.TaskType.Types;
            // Exactly these eleven task keys are registered, compared in sorted order.
            Assert.Equal(new[] { "action", "assembly", "cpp", "dotnet", "file", "firewall", "netframework", "reboot", "service", "shortcut", "uninstall" },
                types.Keys.OrderBy(k => k));
            Assert.IsType<lordetra.installer.Tasks.TaskInstallNetCore>(types["dotnet"].Create(Element("<dotnet version=\"8.0.1\"><source>a</source></dotnet>"), "").Single());
            Assert.False(new lordetra.installer.Tasks.TaskInstallNGEN(null) { AssemblyPath = typeof(Config).Assembly.Location }.Installed());

            // NeedRestart is static, so it is cleared before and after the reboot task to keep
            // other tests unaffected.
            InstallationQueue.NeedRestart = false;
            types["reboot"].Create(Element("<reboot />"), "").Single().Run((s, p) => { });
            Assert.True(InstallationQueue.NeedRestart);
            InstallationQueue.NeedRestart = false;

            var marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The script writes its first argument to the marker file. The action passes the text
            // of <arguments> as that argument.
            File.WriteAllText(marker + ".sh", "#!/bin/sh\necho \"$1\" > " + marker + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + marker + ".sh").WaitForExit();
            types["action"].Create(Element("<action path=\"" + marker + ".sh\"><arguments>done</arguments></action>"), "").Single().Run((s, p) => { });
            Assert.Equal("done", File.ReadAllText(marker).Trim());
        }

        [Fact]
        public void CancelledDownloadFails()
        {
            using (var server = new DeployServer())
            {
                File.WriteAllBytes(Path.Combine(server.Folder, "content", "big.bin"), new byte[8 * 1024 * 1024]);
                Config.Bootstrap = server.Url;
                // A fresh Root keeps this download away from DeployRoot. Silent is restored in
                // finally.
                Config.Root = Path.Combine(Path.GetTempPath(), "lordetra-cancel-" + Guid.NewGuid().ToString("N"));
                UI.Silent = true;
                try
                {
                    var task = lordetra.installer.Tasks.Types.TaskType.Types["file"].Create(Element("<file path=\"big.bin\"><source>big.bin</source></file>"), "").Single();
                    // Cancelling before Run makes Run throw InstallDownloadException instead of
                    // downloading the 8 MiB file.
                    task.Cancel();
                    Assert.Throws<lordetra.installer.Exceptions.InstallDownloadException>(() => task.Run((s, p) => { }));
                }
                finally
                {
                    UI.Silent = false;
                }
            }
        }

        [Fact]
        public void SourceChoiceAndRebootPrompt()
        {
            // This clears the invoker that the uninstall test left pointing at a disposed form.
            UI.SetInvoker(null);
            var select = new frmSourceSelect();
            // Clicking Accept at once returns the preselected source, which is B because it has
            // IsDefault set.
            select.Shown += (s, e) => select.AcceptButton.PerformClick();
            var chosen = select.SelectSource(new System.Collections.Generic.List<Source>
            {
                new Source { Title = "A", Group = "Интернет", EntryPoint = "http://a" },
                new Source { Title = "B", Group = "Корпоративные ресурсы", EntryPoint = "http://b", IsDefault = true }
            });
            Assert.Equal("http://b", chosen.EntryPoint);

            var reboot = new frmReboot();
            Assert.StartsWith("Для завершения установки", reboot.Controls["label1"].Text);
            ((RadioButton)reboot.Controls["rbtSkip"]).Checked = true;
            Assert.False(((RadioButton)reboot.Controls["rbtReboot"]).Checked);
            reboot.Shown += (s, e) => ((Button)reboot.Controls["btnOK"]).PerformClick();
            reboot.ShowDialog();
            // Clicking OK closes the dialog, leaving it hidden or disposed.
            Assert.True(reboot.IsDisposed || !reboot.Visible);
        }
    }
}
