/*
 * Tests of the lordetra libraries: worker argument parsing, plugin discovery and loading, the
 * assembly loader's path and HTTP sources, CRC32, rotating log files, UDP service discovery and
 * message round trips through DataClass. The tests build their inputs on the spot: assemblies
 * emitted with Reflection.Emit, a copy of the test assembly with its strong-name signature zeroed,
 * a one-shot HttpListener and a loopback UdpClient responder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using lordetra.plugins;
using lordetra.plugins.Sources;
using lordetra.protocols.settings;
using lordetra.services;
using lordetra.services.Network;
using lordetra.transport.messages;
using lordetra.updates.shared.updates;
using lordetra.workers;
using Xunit;

namespace lordetra.tests
{
    /// <summary>
    /// The base type has one abstract and one concrete subclass, so FindPlugins should create only
    /// TestPlugin.
    /// </summary>
    public abstract class TestPluginBase { }
    public abstract class TestAbstractPlugin : TestPluginBase { }
    public class TestPlugin : TestPluginBase { }

    public class LibraryTests
    {
        [Fact]
        public void WorkersParseArgsHandlesOnlyInstallAndUninstall()
        {
            var log = new List<string>();
            // Null and unknown arguments return false and log nothing.
            Assert.False(Management.ParseArgs(null, (s, m) => log.Add(m)));
            Assert.False(Management.ParseArgs(new[] { "/run" }, (s, m) => log.Add(m)));
            Assert.Empty(log);

            // The argument is matched after trimming and without regard to case. Uninstalling when
            // nothing is installed logs a notice and still returns true.
            Assert.True(Management.ParseArgs(new[] { " /UNINSTALL " }, (s, m) => log.Add(m)));
            Assert.Contains(log, m => m.EndsWith("not installed yet..."));
        }

        [Fact]
        public void FindPluginsFindsSubclassesInLordetraAssemblies()
        {
            // The prefix filters assemblies by name, so "nothing." finds none.
            var found = Plugins.FindPlugins<TestPluginBase>("lordetra.");
            Assert.Single(found);
            Assert.IsType<TestPlugin>(found[0]);
            Assert.Empty(Plugins.FindPlugins<TestPluginBase>("nothing."));
        }

        /// <summary>
        /// Emits an assembly with one public type, saves it into the folder and returns the file
        /// path. AssemblyBuilderAccess.Save needs the .NET Framework or mono.
        /// </summary>
        static string BuildAssembly(string folder, string name)
        {
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, folder);
            var module = builder.DefineDynamicModule(name, name + ".dll");
            module.DefineType(name + ".Plug", TypeAttributes.Public).CreateType();
            builder.Save(name + ".dll");
            return Path.Combine(folder, name + ".dll");
        }

        [Fact]
        public void LoaderResolvesAssembliesFromPathAndHttp()
        {
            var folder = Path.Combine(Path.GetTempPath(), "lordetra-plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var local = "lordetra.frompath" + Guid.NewGuid().ToString("N");
            BuildAssembly(folder, local);
            var remote = "lordetra.fromhttp" + Guid.NewGuid().ToString("N");
            var remoteFile = BuildAssembly(Path.Combine(folder), remote);
            // The bytes are kept in memory and the file is deleted, so this assembly can only be
            // found over HTTP.
            var bytes = File.ReadAllBytes(remoteFile);
            File.Delete(remoteFile);

            var port = TestUtil.FreePort();
            using (var http = new HttpListener())
            {
                http.Prefixes.Add("http://127.0.0.1:" + port + "/");
                http.Start();
                // The listener answers a single request: 200 with the bytes for the exact DLL
                // path, and 404 for any other path.
                http.BeginGetContext(ar =>
                {
                    var ctx = http.EndGetContext(ar);
                    var ok = ctx.Request.Url.AbsolutePath == "/" + remote + ".dll";
                    ctx.Response.StatusCode = ok ? 200 : 404;
                    if (ok) ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }, null);

                var loader = new Loader();
                loader.Sources.Add(new SourcePath(folder));
                loader.Sources.Add(new SourceHTTP("http://127.0.0.1:" + port + "/%name%.dll", null));
                // Neither name can be found by the default probing, so these loads succeed only
                // through the loader's folder source and its %name% URL source.
                Assert.Equal(local, Assembly.Load(local).GetName().Name);
                Assert.Equal(remote, Assembly.Load(remote).GetName().Name);
            }
        }

        [Fact]
        public void LoadPluginsLoadsOnlyValidlySignedPluginsAndSkipsBrokenFiles()
        {
            // A missing folder gives one error and loads nothing.
            var missing = Plugins.LoadPlugins("*.dll", "lordetra.tests.TestPluginBase", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            Assert.Single(missing.Errors);
            Assert.Empty(missing.Loaded);

            var folder = Path.Combine(Path.GetTempPath(), "lordetra-mods-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var signed = Path.Combine(folder, "plugin.dll");
            File.Copy(typeof(LibraryTests).Assembly.Location, signed);
            Assert.NotNull(Plugins.GetAssemblyKey(signed));
            // the same file with its signature blanked, as a delay-signed build leaves it
            var unsigned = File.ReadAllBytes(signed);
            using (var pe = new System.Reflection.PortableExecutable.PEReader(new MemoryStream(unsigned)))
            {
                // The strong-name signature directory is located through the CLI header and its
                // bytes are zeroed in the copy.
                var sn = pe.PEHeaders.CorHeader.StrongNameSignatureDirectory;
                Assert.True(pe.PEHeaders.TryGetDirectoryOffset(sn, out int offset));
                Array.Clear(unsigned, offset, sn.Size);
            }
            File.WriteAllBytes(Path.Combine(folder, "unsigned.dll"), unsigned);
            // a managed module without an assembly manifest
            var asm = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("lordetra.multi"), AssemblyBuilderAccess.Save, folder);
            asm.DefineDynamicModule("lordetra.multi", "lordetra.multi.dll");
            asm.DefineDynamicModule("nomanifest", "nomanifest.dll").DefineType("Plug", TypeAttributes.Public).CreateType();
            asm.Save("lordetra.multi.dll");

            // the test classes derive from System.Object, a type of another assembly
            var result = Plugins.LoadPlugins("*.dll", "System.Object", folder);
            // Of the four DLLs, only the signed copy is loaded. Only nomanifest.dll is reported as
            // an error, while the zeroed copy and lordetra.multi.dll are left out without one.
            Assert.Equal(new[] { signed }, result.Loaded);
            Assert.Single(result.Errors);
            Assert.Contains("nomanifest.dll", result.Errors[0].Message);
        }

        [Fact]
        public void CRC32IsIEEE()
        {
            // The checksum of "123456789" is the standard check value for IEEE CRC-32.
            Assert.Equal("cbf43926", CRC32.Hash(Encoding.ASCII.GetBytes("123456789")).ToString("x8"));
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "123456789");
            Assert.Equal(0xcbf43926u, CRC32.HashFile(file));
        }

        [Fact]
        public void LogFileRotates()
        {
            var folder = Path.Combine(Path.GetTempPath(), "lordetra-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "test.log");
            // The asserts below expect each file to stay within 200 bytes and only one rotated
            // copy, .1, to be kept.
            Log.AddFile(path, 2, 200);
            // Ten lines of more than 40 characters each exceed 200 bytes, which forces rotation.
            for (int i = 0; i < 10; i++) Log.Info("line " + i + new string('.', 40));
            // A scoped logger tags entries with its scope, and this last entry must land in the
            // current file.
            new lordetra.services.Logs.LoggerScope("SCOPE").Error("last");
            Assert.True(new FileInfo(path).Length <= 200);
            Assert.Contains("[ERROR] [SCOPE] last", File.ReadAllText(path));
            Assert.True(File.Exists(path + ".1"));
            Assert.False(File.Exists(path + ".2"));
        }

        [Fact]
        public void DiscoveryCollectsLoopbackAnswers()
        {
            using (var responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Find sends its request to this local responder.
                Discovery.Target = (IPEndPoint)responder.Client.LocalEndPoint;
                var thread = new Thread(() =>
                {
                    IPEndPoint from = null;
                    var request = Encoding.UTF8.GetString(responder.Receive(ref from));
                    // The answer echoes the request first and then adds the title, description and
                    // bootstrap fields.
                    var answer = Encoding.UTF8.GetBytes(request + "title=Test\ndescription=Desc\nbootstrap=http://*:1/\n");
                    responder.Send(answer, answer.Length, from);
                }) { IsBackground = true };
                thread.Start();

                var found = Discovery.Find("lordetra.test", 1000);
                var service = Assert.Single(found);
                Assert.Equal("Test", service.Title);
                Assert.Equal("Desc", service.Description);
                // ResponsedFrom is the address the answer came from.
                Assert.Equal("127.0.0.1", service.ResponsedFrom);
                Assert.True(service.Exists("bootstrap"));
                Assert.Equal("http://*:1/", service.Get("bootstrap"));
                Assert.False(service.Exists("domain"));

                // The responder thread answers once only, so a second search times out with
                // nothing found.
                Assert.Empty(Discovery.Find("lordetra.test", 300));
            }
        }

        /// <summary>
        /// Serializes an object to bytes, parses the bytes back into a packet, checks the packet's
        /// type and deserializes it.
        /// </summary>
        static T RoundTrip<T>(T obj)
        {
            var data = new DataClass(obj).GetData();
            var packet = new DataClass(data, 0, data.Length);
            Assert.True(packet.Is(typeof(T)));
            return packet.Deserialize<T>();
        }

        [Fact]
        public void MessagesRoundTripThroughDataClass()
        {
            var apps = new UpdateApps();
            // The Version and the byte array test whether non-primitive fields survive the round
            // trip.
            apps.Apps["a"] = new UpdateApp { ID = "a", Title = "App", Version = new Version(1, 2, 3, 4), Logo = new byte[] { 1, 2 } };
            var back = RoundTrip(apps);
            Assert.Equal(new Version(1, 2, 3, 4), back.Apps["a"].Version);
            Assert.Equal(new byte[] { 1, 2 }, back.Apps["a"].Logo);

            Assert.Equal(55, RoundTrip(new UpdateInstallationProgress { AppID = "x", Title = "t", Position = 55 }).Position);
            Assert.True(RoundTrip(new UpdateDoInstallation { AppID = "x", CDN = "c", Recovery = true }).Recovery);
            Assert.Equal(UpdateServiceControl.Actions.restart, RoundTrip(new UpdateServiceControl { Service = "s", Action = UpdateServiceControl.Actions.restart }).Action);
            Assert.Equal("e", RoundTrip(new SettingsGetServerResult { EndPoint = "e", IsConnected = true }).EndPoint);
        }
    }
}
