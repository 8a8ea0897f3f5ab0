/*
 * Installs, removes, queries, starts and stops the running program as an operating-system service.
 * It picks at run time between Windows, where it runs sc.exe, and Linux, where it writes a systemd
 * unit file and runs systemctl. ParseArgs handles the /install and /uninstall arguments using a
 * ServiceInfo built from the current process. Each public operation passes to a private helper for
 * the platform and reports failure as false; on any other platform it returns false. Caught
 * exceptions and sc.exe output are kept in shared static fields that later calls overwrite.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

/// <summary>
/// Управление службами
///  - установка (/install) и удаление (/uninstall)
///  - запуск и остановка
/// </summary>
namespace lordetra.workers
{
    public static class Management
    {
        /// <summary>
        /// Set by ExecuteWin, InstallLinux and DeleteLinux when they fail; it is never reset, so
        /// after a false result it may still hold the exception from an earlier call.
        /// </summary>
        static Exception _error = null;
        /// <summary>
        /// Standard output of the most recent sc.exe run; the Linux commands do not set it.
        /// </summary>
        static string _lastoutput;

        public static Exception LastException => _error;
        public static string LastResultOutput => _lastoutput;

        /// <summary>
        /// Quotes a value only when it contains a space, so C:\Program Files\app.exe becomes
        /// "C:\Program Files\app.exe" and MySvc stays as it is.
        /// </summary>
        static string escape(string source)
        {
            if (source.IndexOf(" ") != -1)
                return "\"" + source + "\"";
            return source;
        }

        /// <summary>
        /// Returns true whenever the first argument, trimmed and lower-cased, is /install or
        /// /uninstall, even if the operation failed, so the caller knows the argument was handled.
        /// A null or empty array, or any other first argument, returns false. log receives a
        /// category and a message.
        /// </summary>
        public static bool ParseArgs(string[] command, Action<string,string> log)
        {
            if (command != null && command.Length > 0)
            {
                var arg = command[0].ToLower().Trim();
                // Its Name comes from the executable's file name and is shared by both branches.
                var service = ServiceInfo.ForCurrentProcess();

                switch (arg)
                {
                    case "/install":
                        log("SERVICE", "Installing service: " + service.Name);

                        // An existing registration is deleted before installing; if that deletion
                        // fails, no install is attempted.
                        if (Installed(service.Name))
                        {
                            log("SERVICE", "Removing existing configuration...");

                            if (Delete(service.Name))
                            {
                                log("SERVICE", "Removed successfully...");
                            }
                            else
                            {
                                log("SERVICE", "Failed to remove service: " + LastException?.Message);
                                // Still true: the argument was consumed even though the step
                                // failed.
                                return true;
                            }
                        }

                        if(Install(service))
                        {
                            log("SERVICE", "Service " + service.Name + " (" + service.DisplayName + ") installed...");
                        }
                        else
                        {
                            log("SERVICE", "Failed to install service: " + LastException?.Message);
                        }

                        return true;

                    case "/uninstall":

                        log("SERVICE", "Removing service: " + service.Name);

                        if (Installed(service.Name))
                        {
                            if (Delete(service.Name))
                            {
                                log("SERVICE", "Service removed successfully");
                            }
                            else
                            {
                                log("SERVICE", "Failed to remove service: " + LastException?.Message);

                            }
                        }
                        else
                        {
                            log("SERVICE", service.Name + " not installed yet...");
                        }

                        return true;
                }
            }

            return false;
        }

        public static bool InstallThis()
            => Install(ServiceInfo.ForCurrentProcess());
        
        /// <summary>
        /// Returns false on platforms other than Windows and Linux, and LastException is not set in
        /// that case.
        /// </summary>
        public static bool Install(ServiceInfo service)
        {
            var res = false;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                res = InstallWindows(service);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                res = InstallLinux(service);
            }

            return res;
        }

        public static bool DeleteThis()
            => Delete(ServiceInfo.ForCurrentProcess().Name);

        public static bool Delete(string name)
        {
            var res = false;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                res = DeleteWindows(name);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                res = DeleteLinux(name);
            }

            return res;
        }

        public static bool InstalledThis()
            => Installed(ServiceInfo.ForCurrentProcess().Name);

        /// <summary>
        /// On Windows, the result is true only when sc query exits with code 0, which happens when
        /// the named service exists.
        /// </summary>
        public static bool Installed(string name)
        {
            var res = false;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // sc query ServiceName
                var args = new Dictionary<string, string>();
                args.Add("query", "");
                args.Add(name, "");

                res = ExecuteWin("sc.exe", args);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Checks the unit file under the lower-cased name, as InstallLinux writes it.
                res = File.Exists("/etc/systemd/system/" + name.ToLower() + ".service");
            }

            return res;
        }

        public static bool Start(string name)
        {
            var res = false;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                res = StartWindows(name);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                res = StartLinux(name);
            }

            return res;
        }

        public static bool Stop(string name)
        {
            var res = false;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                res = StopWindows(name);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                res = StopLinux(name);
            }

            return res;
        }

        static bool StartWindows(string name)
        {
            var args = new Dictionary<string, string>();
            args.Add("start", "");
            args.Add(name, "");

            return ExecuteWin("sc.exe", args);
        }

        static bool StopWindows(string name)
        {
            var args = new Dictionary<string, string>();
            args.Add("stop", "");
            args.Add(name, "");

            return ExecuteWin("sc.exe", args);
        }

        static bool DeleteWindows(string name)
        {
            var args = new Dictionary<string, string>();
            args.Add("delete", "");
            args.Add(name, "");

            return ExecuteWin("sc.exe", args);
        }

        /// <summary>
        /// Builds the sc.exe command line by taking the keys in enumeration order. A key with an
        /// empty value becomes a bare word; any other key becomes key= value, with the space after
        /// "=" that sc.exe expects. For example, create, MySvc and start/auto give "create MySvc
        /// start= auto".
        /// </summary>
        static bool ExecuteWin(string file, Dictionary<string, string> args)
        {
            string arguments = "";
            foreach (var key in args.Keys)
            {
                arguments += (arguments == "" ? "" : " ");
                if (args[key] != "")
                {
                    arguments += escape(key) + "= " + escape(args[key]);
                }
                else
                {
                    arguments += escape(key);
                }
            }

            var info = new System.Diagnostics.ProcessStartInfo(file, arguments);
            info.StandardOutputEncoding = Encoding.UTF8;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;

            try
            {
                using (System.Diagnostics.Process e = System.Diagnostics.Process.Start(info))
                {
                    // Output is read to its end before waiting, so the child cannot block on a
                    // full pipe while this side waits for it to exit.
                    _lastoutput = e.StandardOutput.ReadToEnd();
                    // The wait is capped at 30 seconds. If the process is still running, reading
                    // ExitCode throws, the catch below handles it, and the method returns false.
                    e.WaitForExit(30000);

                    return e.ExitCode == 0;
                }
            }
            catch(Exception e)
            {
                // This covers failures such as sc.exe not starting. A non-zero exit code returns
                // false without setting _error.
                _error = e;
            }

            return false;
        }

        /// <summary>
        /// Runs sc.exe up to three times: create, which sets an auto-starting service in its own
        /// process, then description when Description is non-empty, then the failure actions.
        /// </summary>
        static bool InstallWindows(ServiceInfo service)
        {
            bool res = false;

            // sc create
            var args = new Dictionary<string, string>();
            // Positional words are dictionary keys, so a name equal to another key, such as
            // "type", makes Add throw. That exception is not caught here.
            args.Add("create", "");
            args.Add(service.Name, "");
            args.Add("type", "own");
            args.Add("start", "auto");
            args.Add("error", "normal");
            // Only the executable path goes into binPath; service.Arguments is not added on
            // Windows.
            args.Add("binPath", service.Executable);

            if (!string.IsNullOrEmpty(service.DisplayName))
            {
                args.Add("displayname", service.DisplayName);
            }

            if (ExecuteWin("sc.exe", args))
            {
                if(service.Description != "")
                {
                    args.Clear();
                    args.Add("description", "");
                    args.Add(service.Name, "");
                    // The description text is added as a third bare word, and escape quotes it
                    // when it contains spaces.
                    args.Add(service.Description, "");

                    if (ExecuteWin("sc.exe", args))
                    {
                        res = true;
                    }
                }
                else
                {
                    res = true;
                }

                // Sets the service to restart after RestartSeconds * 1000 ms, so 5 seconds gives
                // actions= restart/5000. The result of this step does not change res, which is
                // already true.
                if(res)
                {
                    args.Clear();
                    args.Add("failure", "");
                    args.Add(service.Name, "");
                    args.Add("reset", "0");
                    args.Add("actions", string.Format("restart/{0}", service.RestartSeconds * 1000));

                    if (ExecuteWin("sc.exe", args))
                    {
                        res = true;
                    }
                }
            }

            return res;
        }

        static bool StartLinux(string name)
        {
            return ExecuteLin("start " + name.ToLower());
        }

        static bool StopLinux(string name)
        {
            return ExecuteLin("stop " + name.ToLower());
        }

        /// <summary>
        /// Runs /usr/bin/systemctl with the given arguments, waits with no time limit and counts
        /// exit code 0 as success. It neither redirects output nor catches exceptions, so a failure
        /// to start systemctl reaches the caller. InstallLinux catches such an exception, but
        /// StartLinux, StopLinux and DeleteLinux do not.
        /// </summary>
        static bool ExecuteLin(string command)
        {
            using (var proc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/usr/bin/systemctl", command)))
            {
                proc.WaitForExit();

                return proc.ExitCode == 0;
            }
        }

        static bool InstallLinux(ServiceInfo service)
        {
            // The unit file and the systemctl commands use the lower-cased name, as do Installed,
            // Delete, Start and Stop.
            string servicefilename = service.Name.ToLower();
            // The unit's ExecStart is the quoted executable followed by Arguments. Its Description
            // falls back to Name when Description is empty.
            string srvfilepath = "/etc/systemd/system/" + servicefilename + ".service";
            // Runs as root and starts after the network target; restarted after a failure once
            // RestartSec has passed.
            string unit = string.Format(
                "[Unit]\n" +
                "Description={0}\n" +
                "After=network.target\n" +
                "\n" +
                "[Service]\n" +
                "Type=simple\n" +
                "ExecStart={1} {2}\n" +
                "User=root\n" +
                "Restart=on-failure\n" +
                "RestartSec={3}\n" +
                "\n" +
                "[Install]\n" +
                "WantedBy=multi-user.target"
        , service.Description != "" ? service.Description : service.Name, escape(service.Executable), service.Arguments, service.RestartSeconds);

            // write file
            try
            {
                // An existing unit file is removed before the new text is written. After writing,
                // only systemctl enable is run, and the service is not started.
                if(File.Exists(srvfilepath))
                {
                    File.Delete(srvfilepath);
                }

                // Writing under /etc/systemd/system needs root. Any exception here makes the
                // install return false and is kept in LastException.
                File.WriteAllText(srvfilepath, unit, Encoding.UTF8);

                // enable service
                if (ExecuteLin("enable " + servicefilename))
                    return true;
            }
            catch (Exception e)
            {
                _error = e;
            }

            return false;
        }

        /// <summary>
        /// The unit file is removed only after disable succeeds. The method returns true only when
        /// the file existed and was deleted; if disable succeeds but there is no file, it returns
        /// false without setting _error.
        /// </summary>
        static bool DeleteLinux(string name)
        {
            if (ExecuteLin("disable " + name.ToLower()))
            {
                //*  после отключения удалить профиль службы если он есть
                string profilepath = "/etc/systemd/system/" + name.ToLower() + ".service";
                if (File.Exists(profilepath))
                {
                    try
                    {
                        File.Delete(profilepath);
                        return true;
                    }
                    catch (Exception e)
                    {
                        // Keeps the file-system exception as the inner exception, so its cause is
                        // preserved.
                        _error = new Exception("Не удалось удалить профиль службы " + profilepath, e);
                    }
                }
            }
            else
            {
                // A failed disable leaves the unit file in place.
                _error = new Exception("Не удалось отключить (disable) службу " + name);
            }

            return false;
        }
    }
}
