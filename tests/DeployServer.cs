/*
 * Test harness for the installer. DeployServer copies the repository's stubs/DeployServer tree
 * into a fresh temp folder and serves it over a loopback HttpListener. InstallerRun starts
 * lordetra.installer.exe under mono and collects the IPC messages the installer sends to one
 * static ServerPool on a fixed loopback endpoint. Each InstallerRun constructor replaces the
 * static _current, so the pool's handler always fills the queue of the newest run. Runs must
 * therefore not overlap, which the assembly-wide switch-off of test parallelization provides.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using lordetra.transport.messages;
using lordetra.updates.shared.updates;
using ServerPool = lordetra.transport.tcp.ServerPool;

namespace lordetra.tests
{
    /// <summary>
    /// A copy of stubs/DeployServer in a temp folder, served over loopback HTTP
    /// (directories answer with their index.html, as python's http.server does)
    /// </summary>
    class DeployServer : IDisposable
    {
        readonly HttpListener _http = new HttpListener();
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "lordetra-deploy-" + Guid.NewGuid().ToString("N"));
        public string Url { get; }
        /// <summary>
        /// Delay of the profile answer, so that the installer's IPC is connected before its tasks run
        /// </summary>
        public int ProfileDelay { get; set; }

        public static string RepoRoot
        {
            get
            {
                // Walks up from the test binaries' folder until one holds lordetra.slnx. If no
                // ancestor has it, GetDirectoryName ends at null and Path.Combine throws.
                var dir = InstallerRun.Folder;
                while (!File.Exists(Path.Combine(dir, "lordetra.slnx"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return dir;
            }
        }

        public DeployServer()
        {
            var source = Path.Combine(RepoRoot, "stubs", "DeployServer");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Cutting source.Length + 1 characters drops the source folder and its separator.
                // For example, source/deploy/demo/index.html is copied to
                // Folder/deploy/demo/index.html.
                var target = Path.Combine(Folder, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Url has no trailing slash so callers can append paths to it. The listener prefix
            // needs the slash, so it is added only here.
            Url = "http://127.0.0.1:" + TestUtil.FreePort();
            _http.Prefixes.Add(Url + "/");
            _http.Start();
            // Only one accept is pending at a time, and Serve arms the next one.
            _http.BeginGetContext(Serve, null);
        }

        void Serve(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            // The next accept is armed before this request is handled, so a request sleeping for
            // ProfileDelay does not hold up others. Once Dispose closes the listener,
            // EndGetContext throws and the chain ends.
            try { ctx = _http.EndGetContext(ar); _http.BeginGetContext(Serve, null); }
            catch (Exception) { return; }
            // The path is unescaped and stripped of its leading slash so that Path.Combine treats
            // it as relative. For example, /deploy/demo/ maps to Folder/deploy/demo.
            var path = Path.Combine(Folder, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/'));
            if (Directory.Exists(path))
            {
                path = Path.Combine(path, "index.html");
                // Only directory requests, which answer with a profile page, are delayed. File
                // downloads are answered at once.
                System.Threading.Thread.Sleep(ProfileDelay);
            }
            if (File.Exists(path))
            {
                var data = File.ReadAllBytes(path);
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
            }
            else ctx.Response.StatusCode = 404;
            ctx.Response.Close();
        }

        public void Dispose() => _http.Close();
    }

    /// <summary>
    /// The installer run as its own process, with a test ServerPool on its IPC endpoint
    /// </summary>
    class InstallerRun : IDisposable
    {
        public const string Key = "lordetra-ipc-key";
        public const string IV = "lordetra-ipc-iv!";
        /// <summary>
        /// This is the folder of the test assembly, which also holds lordetra.installer.exe.
        /// </summary>
        public static string Folder => Path.GetDirectoryName(typeof(InstallerRun).Assembly.Location);
        public static string DeployRoot => Path.GetFullPath(Path.Combine(Folder, "../../../../deploy-root"));

        // One pool for all runs: a stopped listener leaves the fixed port in TIME_WAIT
        static ServerPool _pool;
        static InstallerRun _current;
        public ConcurrentQueue<DataClass> Messages { get; } = new ConcurrentQueue<DataClass>();
        public string Output { get; private set; }

        public InstallerRun()
        {
            _current = this;
            if (_pool != null) return;
            // Only the first construction binds the endpoint. Later runs reuse the same pool.
            _pool = new ServerPool(new IPEndPoint(IPAddress.Loopback, 55022), Key, IV);
            // Every message whose base class is InstallProcess goes to the current run's queue. A
            // message arriving after a newer run has started lands in the newer run's queue.
            _pool.Coordinator.AddBase(nameof(InstallProcess), (source, packet) => _current.Messages.Enqueue(packet));
            _pool.Start();
        }

        /// <summary>
        /// Enumerating a ConcurrentQueue works on a snapshot, so this is safe while the pool thread
        /// enqueues.
        /// </summary>
        public bool Has(string className) => System.Linq.Enumerable.Any(Messages, m => m.ClassName == className);

        public int Run(string args)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, "lordetra.installer.exe") + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            {
                // Stderr is drained asynchronously while stdout is read to the end. If either pipe
                // filled, the child would block.
                var stderr = process.StandardError.ReadToEndAsync();
                Output = process.StandardOutput.ReadToEnd();
                // After two minutes the child is killed, and the code then reports the killed
                // process's exit code.
                if (!process.WaitForExit(120000)) process.Kill();
                Output += stderr.Result;
                // This short pause after exit gives messages still in transit over IPC time to
                // reach Messages before the test checks them.
                System.Threading.Thread.Sleep(300);
                return process.ExitCode;
            }
        }

        public void Dispose()
        {
        }
    }
}
