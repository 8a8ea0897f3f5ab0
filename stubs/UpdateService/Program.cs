// Stand-in for the local update service lordetra.connect.update, which is not part of this code.
// It relays the installer's progress to the tray UI, sends the apps list, starts the installer,
// controls services, answers SettingsGetServer and server discovery. See README.md.
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using lordetra.protocols.settings;
using lordetra.services;
using lordetra.services.Network;
using lordetra.transport;
using lordetra.updates.shared.updates;
using lordetra.workers;
using ServerPool = lordetra.transport.tcp.ServerPool;

namespace lordetra.connect.update
{
    static class Program
    {
        const string ServiceName = "lordetra.connect.update";

        static ServerPool _pool;

        static string Setting(string name) => ConfigurationManager.AppSettings[name] ?? "";

        static string Local(string path) => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));

        static void Main()
        {
            lordetra.deploy.Utils.Root = Local(Setting("DeployRoot"));
            var point = Setting("IPCPoint").Split(':');
            _pool = new ServerPool(new IPEndPoint(IPAddress.Parse(point[0]), int.Parse(point[1])), Setting("IPCKey"), Setting("IPCIV"));

            _pool.ClientConnected += (s, e) => e.Client.Send(GetApps());
            _pool.Coordinator.AddBase(nameof(InstallProcess), (source, packet) =>
            {
                _pool.Translate(packet);
                if (packet.Is(typeof(UpdateInstallationComplete))) _pool.Send(GetApps());
            });
            _pool.Coordinator.Add(typeof(UpdateDoInstallation), (source, packet) => Install(packet.Deserialize<UpdateDoInstallation>()));
            _pool.Coordinator.Add(typeof(UpdateServiceControl), (source, packet) => Control(packet.Deserialize<UpdateServiceControl>()));
            _pool.Coordinator.Add(typeof(SettingsGetServer), (source, packet) =>
            {
                var answer = new Answer(packet, source);
                answer.Add(new SettingsGetServerResult { EndPoint = Setting("DeployServer"), IsConnected = ServerAnswers() });
                answer.Do();
            });
            _pool.Start();
            Log.Info("Listening on " + Setting("IPCPoint"));

            new Thread(AnswerDiscovery) { IsBackground = true, Name = "discovery" }.Start();
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Apps from apps.xml; Installed is the version of the script the installer saved for the app
        /// </summary>
        static UpdateApps GetApps()
        {
            var result = new UpdateApps();
            var data = new XmlDocument();
            data.Load(Local("apps.xml"));
            foreach (XmlElement item in data.DocumentElement.GetElementsByTagName("app"))
            {
                var app = new UpdateApp
                {
                    ID = item.GetAttribute("id"),
                    CDN = item.GetAttribute("cdn"),
                    Title = item.GetAttribute("title"),
                    Version = Version.Parse(item.GetAttribute("version")),
                    Type = item.GetAttribute("type"),
                    Toolbar = item.GetAttribute("toolbar") == "true",
                    MainFile = lordetra.deploy.Utils.ExpandPath(item.GetAttribute("main"))
                };
                if (item.GetAttribute("logo") != "") app.Logo = File.ReadAllBytes(Local(item.GetAttribute("logo")));

                var script = Path.Combine(lordetra.deploy.Utils.GetRoot("bootstrap"), "installed", app.ID + ".xml");
                if (File.Exists(script))
                {
                    var installed = new XmlDocument();
                    installed.Load(script);
                    app.Installed = Version.Parse(installed["lordetra"]["version"].InnerText);
                }
                result.Apps[app.ID] = app;
            }
            return result;
        }

        static void Install(UpdateDoInstallation request)
        {
            _pool.Send(new UpdateInstallationBegin { AppID = request.AppID });
            var args = $"\"{Local(Setting("InstallerPath"))}\" /silent /id {request.AppID} /source {request.CDN}" + (request.Recovery ? " /recovery" : "");
            Log.Info("Starting installer: " + args);
            Process.Start(new ProcessStartInfo(Setting("InstallerCommand"), args) { UseShellExecute = false });
        }

        static void Control(UpdateServiceControl request)
        {
            Log.Info($"Service {request.Service}: {request.Action}");
            switch (request.Action)
            {
                case UpdateServiceControl.Actions.start:
                    Management.Start(request.Service);
                    break;
                case UpdateServiceControl.Actions.stop:
                    Management.Stop(request.Service);
                    break;
                case UpdateServiceControl.Actions.restart:
                    Management.Stop(request.Service);
                    Management.Start(request.Service);
                    break;
            }
        }

        static bool ServerAnswers()
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) })
                    return client.GetAsync(Setting("DeployServer")).Result.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Answers discovery requests for this service with lines of key=value
        /// </summary>
        static void AnswerDiscovery()
        {
            var server = new Uri(Setting("DeployServer"));
            var bootstrap = $"{server.Scheme}://*:{server.Port}";
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(Setting("DiscoveryAddress")), int.Parse(Setting("DiscoveryPort")))))
            {
                while (true)
                {
                    IPEndPoint from = null;
                    var request = Discovery.Parse(Encoding.UTF8.GetString(udp.Receive(ref from)));
                    if (!request.TryGetValue("service", out var name) || name != ServiceName) continue;
                    var answer = Encoding.UTF8.GetBytes($"service={ServiceName}\ntitle=Служба обновлений\n" +
                        $"description=Локальный сервер развертывания\nbootstrap={bootstrap}\ndomain={Setting("Domain")}\n");
                    udp.Send(answer, answer.Length, from);
                }
            }
        }
    }
}
