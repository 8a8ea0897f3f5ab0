/*
 * Drives the point UI's controls end to end against an in-process update service. Connect starts a
 * TCP ServerPool that records install and service-control requests in Received and answers server
 * queries, then connects the UI's IPC to it once for the whole class. Tests push app lists and
 * installation events from the pool and reach private fields and handlers through the reflection
 * helpers. They wait with Pump, which keeps the Windows Forms message loop running, or WaitFor,
 * which only polls. _pool, Received and the IPC connection are static, so every test shares them
 * and dequeues the request it just caused.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;
using lordetra.point.ui;
using lordetra.point.ui.controls;
using lordetra.point.ui.settings.devices;
using lordetra.point.ui.updates;
using lordetra.protocols.settings;
using lordetra.transport;
using lordetra.transport.messages;
using lordetra.ui;
using lordetra.updates.shared.updates;
using Xunit;
using ServerPool = lordetra.transport.tcp.ServerPool;

namespace lordetra.tests
{
    public class PointUITests
    {
        static ServerPool _pool;
        /// <summary>
        /// Filled from pool threads and drained by the tests, so it has to be a concurrent queue.
        /// </summary>
        static readonly ConcurrentQueue<DataClass> Received = new ConcurrentQueue<DataClass>();
        static readonly byte[] Logo = Encoding.UTF8.GetBytes("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"8\" height=\"8\"><rect width=\"8\" height=\"8\"/></svg>");

        /// <summary>
        /// A test update service on a free port, and the point UI's IPC connected to it as Program does
        /// </summary>
        static void Connect()
        {
            // Only the first call builds the pool; later tests reuse the same pool, UpdateServices
            // and IPC connection.
            if (_pool != null) return;
            var port = TestUtil.FreePort();
            _pool = new ServerPool(new IPEndPoint(IPAddress.Loopback, port), InstallerRun.Key, InstallerRun.IV);
            // Install and service-control requests are only recorded; the tests dequeue and check
            // them.
            _pool.Coordinator.AddClass(nameof(UpdateDoInstallation), (s, p) => Received.Enqueue(p));
            _pool.Coordinator.AddClass(nameof(UpdateServiceControl), (s, p) => Received.Enqueue(p));
            // Answering SettingsGetServer with a fixed endpoint is what lets the wait below see
            // App.IPCServer set, and what frmTools later shows as the server label.
            _pool.Coordinator.AddClass(nameof(SettingsGetServer), (s, p) =>
            {
                var answer = new Answer(p, s);
                answer.Add(new SettingsGetServerResult { EndPoint = "http://127.0.0.1:8765", IsConnected = true });
                answer.Do();
            });
            _pool.Start();
            // The IPCPoint setting is pointed at the pool's port before IPC.Connect runs below.
            lordetra.point.ui.Properties.Settings.Default["IPCPoint"] = "127.0.0.1:" + port;
            UpdateServices.Start();
            IPC.Connect();
            Assert.True(TestUtil.WaitFor(() => IPC.IsConnected && App.IPCServer == "http://127.0.0.1:8765"));
        }

        static Form Window()
        {
            var form = new Form();
            form.Show();
            UI.PrimaryWindow = form;
            return form;
        }

        /// <summary>
        /// Unlike TestUtil.WaitFor, this calls Application.DoEvents so queued UI work can run while
        /// it waits. It gives up after 10 seconds and returns one last check, so a condition met
        /// exactly at the deadline still passes.
        /// </summary>
        static bool Pump(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return condition();
        }

        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null, and the
        /// call then throws.
        /// </summary>
        static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// Invokes a private instance method by name, passing args as the argument array.
        /// </summary>
        static void Call(object owner, string name, params object[] args) =>
            owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);

        static UpdateApp NewApp(string id, bool installed, string type = "userapp", string main = "") => new UpdateApp
        {
            ID = id, CDN = "http://127.0.0.1:8765", Title = "App " + id, Logo = Logo, Version = new Version(2, 0, 0, 0),
            Installed = installed ? new Version(1, 0, 0, 0) : null, Type = type, Toolbar = true, MainFile = main
        };

        /// <summary>
        /// Apps are keyed by ID in one message, so a repeated ID keeps only the last app passed.
        /// </summary>
        static void SendApps(params UpdateApp[] apps)
        {
            var message = new UpdateApps();
            foreach (var app in apps) message.Apps[app.ID] = app;
            _pool.Send(message);
        }

        static void ClickMenuItem(PopupMenu menu, string caption) =>
            menu.Strip.Items.Cast<ToolStripItem>().First(i => i.Text == caption).PerformClick();

        [Fact]
        public void AppsAreGroupedInstallRequestedAndProgressShownInTheRow()
        {
            Connect();
            using (var window = Window())
            using (var list = new ToolsMainList())
            {
                window.Controls.Add(list);
                SendApps(NewApp("ui.a", true), NewApp("ui.b", false), new UpdateApp { ID = "ui.hidden", Logo = Logo, Version = new Version(1, 0, 0, 0) });
                var installed = Field<DevExpress.XtraEditors.GroupControl>(list, "grpInstalled");
                var available = Field<DevExpress.XtraEditors.GroupControl>(list, "grpAvailable");
                Assert.True(Pump(() => UpdateServices.Items.ContainsKey("ui.b") && available.Controls.OfType<DetailRow>().Any()));
                var row = available.Controls.OfType<DetailRow>().Single(r => Field<Label>(r, "lnkTitle").Text == "App ui.b");
                Assert.Contains(installed.Controls.OfType<DetailRow>(), r => Field<Label>(r, "lnkTitle").Text == "App ui.a");
                Assert.Equal(2, installed.Controls.Count + available.Controls.Count);
                // Substring(8) skips the first eight characters of the installed row's version
                // label and compares only the update part.
                Assert.Equal("(обновление 2.0.0.0)", Field<Label>(installed.Controls.OfType<DetailRow>().First(), "lblVersion").Text.Substring(8));

                // The private menu-button handler is called directly with the row as sender, which
                // opens the popup whose strip item is then clicked.
                Call(row, "btnMenu_MouseClick", row, new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
                ClickMenuItem(Field<PopupMenu>(row, "mnuAppAvailable"), "Установить");
                Assert.True(TestUtil.WaitFor(() => Received.Any(p => p.Is(typeof(UpdateDoInstallation)))));
                // TryDequeue takes the oldest queued packet, which is the install request this
                // click caused.
                Received.TryDequeue(out var request);
                var install = request.Deserialize<UpdateDoInstallation>();
                Assert.Equal("ui.b", install.AppID);
                Assert.Equal("http://127.0.0.1:8765", install.CDN);
                Assert.False(install.Recovery);

                var bar = Field<ProgressBar>(row, "prgValue");
                // Each installation message below is keyed by AppID and must change this same row:
                // begin shows the bar and makes the row taller than 60, progress sets Maximum and
                // Value, a task replaces the version label, complete hides the bar and restores
                // height 60.
                _pool.Send(new UpdateInstallationBegin { AppID = "ui.b" });
                Assert.True(Pump(() => bar.Visible && row.Height > 60));
                _pool.Send(new UpdateInstallationTotalProgress { AppID = "ui.b", Total = 4, Position = 3 });
                Assert.True(Pump(() => bar.Maximum == 4 && bar.Value == 3));
                _pool.Send(new UpdateInstallationTask { AppID = "ui.b", Title = "Создание ярлыков" });
                Assert.True(Pump(() => Field<Label>(row, "lblVersion").Text == "Создание ярлыков"));
                _pool.Send(new UpdateInstallationComplete { AppID = "ui.b" });
                Assert.True(Pump(() => !bar.Visible && row.Height == 60 && Field<Label>(row, "lblVersion").Text == "Установка завершена..."));

                // Resending ui.b as installed must move the existing row object into the installed
                // group, not create a new one.
                SendApps(NewApp("ui.b", true));
                Assert.True(Pump(() => row.Parent == installed));
                Call(row, "btnMenu_MouseClick", row, new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
                // The item on the installed-app menu sends the same install request, this time
                // with Recovery set.
                ClickMenuItem(Field<PopupMenu>(row, "mnuAppInstalled"), "Восстановить");
                Assert.True(TestUtil.WaitFor(() => Received.Any(p => p.Is(typeof(UpdateDoInstallation)))));
                Received.TryDequeue(out request);
                Assert.True(request.Deserialize<UpdateDoInstallation>().Recovery);
            }
        }

        [Fact]
        public void ServiceRowStartsTheServiceOverIPCAndInstalledAppLaunches()
        {
            Connect();
            using (var window = Window())
            {
                var row = new DetailRow();
                window.Controls.Add(row);
                row.SetApp(NewApp("ui.svc", true, "service", typeof(IPCClient).Assembly.Location));
                Call(row, "lnkTitle_MouseClick", row, new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
                ClickMenuItem(Field<PopupMenu>(row, "mnuService"), "Запустить");
                Assert.True(TestUtil.WaitFor(() => Received.Any(p => p.Is(typeof(UpdateServiceControl)))));
                Received.TryDequeue(out var request);
                var control = request.Deserialize<UpdateServiceControl>();
                Assert.Equal(UpdateServiceControl.Actions.start, control.Action);
                Assert.Equal("lordetra.transport", control.Service);

                // A throwaway shell script that creates a marker file; the marker's existence
                // proves the app was launched. This needs /bin/sh and chmod, so it runs on a
                // Unix-like system.
                var marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                var script = marker + ".sh";
                File.WriteAllText(script, "#!/bin/sh\ntouch " + marker + "\n");
                System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
                var app = new DetailRow();
                window.Controls.Add(app);
                app.SetApp(NewApp("ui.app", true, "userapp", script));
                Call(app, "lnkTitle_MouseClick", app, new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
                Assert.True(TestUtil.WaitFor(() => File.Exists(marker)));
            }
        }

        [Fact]
        public void ToolsWindowShowsStateAndSettingsListTheirTopics()
        {
            Connect();
            using (var tools = new frmTools())
            {
                // The window is set as primary before reading labels that reflect the IPC state
                // set up by Connect.
                UI.PrimaryWindow = tools;
                Assert.Equal("Активны", Field<Label>(tools, "lblLocal").Text);
                Assert.Equal("http://127.0.0.1:8765 (активен)", Field<Label>(tools, "lblServer").Text);

                var settings = UIU.Settings;
                settings.Show();
                var tree = settings.Controls.OfType<TreeView>().Single();
                // Sorting descending makes the check independent of the order the tree adds its
                // top-level nodes.
                Assert.Equal(new[] { "Сервер", "Оборудование" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderByDescending(t => t));
                Assert.Equal("ККМ", tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Оборудование").Nodes[0].Text);

                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Сервер");
                // Selecting the server node must place an EditorServer in the editor panel, which
                // shows the endpoint from the SettingsGetServer answer.
                var editor = settings.Controls.OfType<Panel>().Single(p => !(p is TreeView)).Controls.OfType<EditorServer>().Single();
                Assert.Contains(editor.Controls.OfType<Label>(), l => l.Text == "Сервер: http://127.0.0.1:8765");
                settings.Close();
                // Once closed, UIU.Settings must return a fresh form, not the closed one.
                Assert.NotSame(settings, UIU.Settings);
            }
        }
    }
}
