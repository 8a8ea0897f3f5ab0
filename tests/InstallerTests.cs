using System;
using System.IO;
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
        static string Bin => Path.Combine(InstallerRun.DeployRoot, "apps", "demo", "bin");

        static void ResetRoot()
        {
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
                server.ProfileDelay = 0;
                Assert.Equal(services.CRC32.HashFile(Path.Combine(server.Folder, "content", "demo", "demo.txt")), services.CRC32.HashFile(Path.Combine(Bin, "demo.txt")));
                Assert.True(File.Exists(Path.Combine(Bin, "readme.txt")));
                Assert.True(File.Exists(Path.Combine(InstallerRun.DeployRoot, "apps", "demo", "demo.lnk")));
                Assert.Contains("<title>Демо приложение</title>", File.ReadAllText(Path.Combine(InstallerRun.DeployRoot, "bootstrap", "installed", "demo.xml")));
                Assert.Contains("Installation complete", File.ReadAllText(Path.Combine(InstallerRun.DeployRoot, "bootstrap", "install.demo.log")));
                Assert.True(TestUtil.WaitFor(() => run.Has("UpdateInstallationComplete")));
                Assert.True(run.Has("UpdateInstallationTask"));
                Assert.True(run.Has("UpdateInstallationProgress"));
                Assert.True(run.Has("UpdateInstallationTotalProgress"));

                run.Run("/silent /source " + server.Url + " /id demo");
                Assert.DoesNotContain("demo.txt", run.Output);
                Assert.Contains("Installation complete", run.Output);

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
                File.WriteAllText(app, new string('x', 2000) + "%/demo/%^/" + server.Url + "/^");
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
                File.WriteAllText(Path.Combine(server.Folder, "deploy", "outdated", "index.html"), profile.Replace("<tasks>", "<tasks><hologram />"));
                run.Run("/silent /source " + server.Url + " /id outdated");
                Assert.Contains("Программа установки устарела и не может быть использована", run.Output);
                Assert.False(File.Exists(Path.Combine(Bin, "demo.txt")));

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
                    var answer = Encoding.UTF8.GetBytes("service=lordetra.connect.update\ntitle=Test\ndescription=Test\nbootstrap=http://*:" + port + "\n");
                    responder.Send(answer, answer.Length, from);
                }) { IsBackground = true }.Start();

                run.Run("/silent /id demo");
                Assert.True(File.Exists(Path.Combine(Bin, "demo.txt")), run.Output);
            }
        }

        [Fact]
        public void GetUrlRules()
        {
            Config.Bootstrap = "http://127.0.0.1:1";
            Assert.Equal("http://127.0.0.1:1/content/demo/a.txt", Net.GetUrl("/demo/a.txt"));
            Assert.Equal("http://127.0.0.1:1/content/demo/a.txt", Net.GetUrl("demo/a.txt"));
            Assert.Equal("http://127.0.0.1:1/content/x", Net.GetUrl("%cdn%/content/x"));
            Assert.Equal("http://other/x", Net.GetUrl("http://other/x"));
        }

        [Fact]
        public void LicenceDialogShowsTheShippedFileAndAcceptEndsWithOK()
        {
            File.WriteAllText(Config.LicenseFile, @"{\rtf1\ansi Licence text for the test\par}");
            try
            {
                Assert.True(Config.HaveLicense);
                var form = new frmLicense();
                string text = null;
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
        public void UninstallModeRunsEachTasksUninstall()
        {
            lordetra.deploy.Utils.Root = Path.Combine(Path.GetTempPath(), "lordetra-root-" + Guid.NewGuid().ToString("N"));
            var installed = lordetra.deploy.Utils.CreateDestination(lordetra.deploy.Utils.CreateRoot("bootstrap"), "installed");
            Directory.CreateDirectory(installed);
            File.WriteAllText(Path.Combine(installed, "gone.xml"),
                "<lordetra><root>%Root%/apps/gone</root><tasks><file path=\"a.txt\"><source>a.txt</source></file>" +
                "<service path=\"svc.exe\"><source>svc.exe</source><name>gone</name></service></tasks></lordetra>");

            Config.AppID = "gone";
            InstallationQueue.Mode = InstallationQueue.Modes.uninstall;
            using (var form = new frmUninstall())
            {
                UI.SetInvoker(form);
                form.Show();
                var status = form.Controls["lblStatus"];
                var end = DateTime.Now.AddSeconds(20);
                while (status.Text != "Удаление службы..." && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.Equal("Удаление службы...", status.Text);
            }
        }
    }
}
