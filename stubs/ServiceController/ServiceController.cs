// Stand-in for System.ServiceProcess.ServiceController, compiled into the point UI in place of
// Mono's, which throws NotImplementedException on Linux: the status comes from systemctl.
using System;
using System.Diagnostics;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        ServiceControllerStatus? _status;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        /// <summary>
        /// Read on first use, and again only by Refresh
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (_status == null) Refresh();
                return _status.Value;
            }
        }

        /// <summary>
        /// Reads the status again: "active" from systemctl is Running, anything else Stopped
        /// </summary>
        public void Refresh()
        {
            var state = "";
            try
            {
                using (var process = Process.Start(new ProcessStartInfo("systemctl", "is-active " + ServiceName)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }))
                {
                    state = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit();
                }
            }
            catch (Exception)
            {
            }
            _status = state == "active" ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
        }

        public void Dispose()
        {
        }
    }
}
