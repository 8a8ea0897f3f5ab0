/*
 * Runs queued install tasks one at a time on a background thread and reports their progress
 * through static events. Enqueue adds tasks and counts them into _total; Start launches
 * QueueParser once. For each task, QueueParser raises TotalProgress and Task through UI.Invoke,
 * then runs Run or Uninstall on a new thread and blocks on _event until that thread finishes. The
 * worker records any failure in _exception, and the loop stops at the first one. If the queue
 * drains without error, the per-app script record is saved, or deleted in uninstall mode, and the
 * store folder is cleared. Mode is read again for every task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using lordetra.installer.Exceptions;
using lordetra.installer.Tasks;
using lordetra.services;

namespace lordetra.installer
{
    internal static class InstallationQueue
    {
        /// <summary>
        /// Guards Start so that only one queue thread is ever created.
        /// </summary>
        private static bool _started;
        private readonly static Queue<InstallTask> _tasks = new();
        /// <summary>
        /// Starts signalled. It is reset before each task and set by the worker, so WaitOne returns
        /// only after that task's Run or Uninstall has ended.
        /// </summary>
        private readonly static ManualResetEvent _event = new(true);
        /// <summary>
        /// Written on the worker thread and read on the queue thread after WaitOne; after the loop
        /// it also decides whether the finishing steps run.
        /// </summary>
        private static Exception? _exception;
        private static InstallTask? _current;
        /// <summary>
        /// _total counts every enqueued task and _currentpos counts dequeued ones, including tasks
        /// skipped as already installed, so with three tasks TotalProgress reports 1/3, 2/3 and
        /// 3/3.
        /// </summary>
        private static int _total;
        private static int _currentpos;

        #region Events
        public static event Action<InstallTask> Task;
        public static event Action<string, int> Progress;
        public static event Action<int, int> TotalProgress;
        public static event Action<Exception> Error;
        public static event Action Complete;
        public static event Action<bool> CancellableChanged;
        public static event Action<bool>? ProgressMarquee;
        public static event Action<byte[]> LogoReceived;
        #endregion

        public enum Modes
        {
            install,
            recovery,
            uninstall
        }


        /// <summary>
        /// Chooses between Run and Uninstall for each task, and between saving and deleting the
        /// script record after the loop.
        /// </summary>
        public static Modes Mode { get; set; } = Modes.install;

        public static bool NeedRestart { get; set; } = false;


        public static void Enqueue(InstallTask task)
        {
            _tasks.Enqueue(task);
            _total++;
        }

        public static void ChangeLogo(byte[] logo)
        {
            LogoReceived?.Invoke(logo);
        }

        public static void SwitchProgress(bool marquee)
        {
            ProgressMarquee?.Invoke(marquee);
        }

        /// <summary>
        /// Adds one to _total per task, the same as the single-task overload; a list of four raises
        /// it by four.
        /// </summary>
        public static void Enqueue(List<InstallTask> tasks)
        {
            foreach (var task in tasks)
            {
                _tasks.Enqueue(task);
                _total++;
            }
        }

        public static void Start()
        {
            // Later calls return at once, so a second thread never drains the same queue.
            if (_started)
                return;

            _started = true;

            var queue = new Thread(QueueParser);
            queue.Name = "install_queue";
            queue.IsBackground = true;
            queue.Start();
        }

        public static void SwitchCancellable(bool state)
        {
            // Raised through UI.Invoke, unlike ProgressMarquee, which SwitchProgress raises on the
            // caller's thread.
            UI.Invoke(() =>
            {
                CancellableChanged?.Invoke(state);
            });
        }


        /// <summary>
        /// Handles one task per pass; the first failure stops the loop and ends the queue. After a
        /// full pass the script is saved (deleted in uninstall mode) and the store folder cleared.
        /// </summary>
        private static void QueueParser()
        {
            while (_tasks.Count > 0)
            {
                _current = _tasks.Dequeue();
                _currentpos++;

                UI.Invoke(() =>
                {
                    TotalProgress?.Invoke(_total, _currentpos);
                });

                if (Mode == Modes.install || Mode == Modes.recovery)
                {
                    UI.Invoke(() =>
                    {
                        Task?.Invoke(_current);
                    });

                    // Unless recovery is configured, a task that reports Installed is skipped
                    // without running, though Task and TotalProgress were already raised for it.
                    if (!Config.Recovery)
                    {
                        if (_current.Installed())
                            continue;
                    }

                    // Resetting before the worker starts keeps WaitOne from passing on the
                    // previous task's Set.
                    _event.Reset();
                    new Thread(run)
                    {
                        Name = "current_task",
                        IsBackground = true
                    }.Start(_current);

                    _event.WaitOne();

                    // In silent mode Error is raised directly on the queue thread, without
                    // UI.Invoke; in both branches the loop ends.
                    if (_exception != null)
                    {
                        if (!UI.Silent)
                        {
                            UI.Invoke(() =>
                            {
                                Error?.Invoke(_exception);
                            });
                            break;
                        }
                        else
                        {
                            Error?.Invoke(_exception);
                            break;
                        }
                    }
                }
                else if (Mode == Modes.uninstall)
                {
                    UI.Invoke(() =>
                    {
                        Task?.Invoke(_current);
                    });

                    _event.Reset();
                    new Thread(uninstall)
                    {
                        Name = "current_task",
                        IsBackground = true
                    }.Start(_current);

                    _event.WaitOne();

                    if (_exception != null)
                    {
                        if (!UI.Silent)
                        {
                            UI.Invoke(() =>
                            {
                                Error?.Invoke(_exception);
                            });
                            break;
                        }
                        else
                        {
                            Error?.Invoke(_exception);
                            break;
                        }
                    }
                }

            }

            // A failed task leaves _exception set, so the script record, the store cleanup and
            // Complete are all skipped.
            if (_exception != null)
                return;

            try
            {
                // The indexer result is discarded; the lookup only checks that the "lordetra"
                // entry is reachable, and any exception here is reported as an outdated installer.
                _ = Config.Script["lordetra"];

                // The record file is AppID.xml in the "installed" folder under the bootstrap root,
                // and the folder is created if missing.
                var dest = lordetra.deploy.Utils.CreateDestination(lordetra.deploy.Utils.GetRoot("bootstrap"), "installed");

                if (!Directory.Exists(dest))
                    Directory.CreateDirectory(dest);

                dest = Path.Combine(dest, Config.AppID + ".xml");

                // File.Delete does not throw when the file is already absent, so an uninstall
                // without a record still succeeds.
                if (Mode == Modes.uninstall)
                    File.Delete(dest);
                else
                    Config.Script.Save(dest);
            }
            catch (Exception e)
            {
                Log.Error(e);
                throw new InstallBootstrapException("Программа установки устарела. Загрузите новую версию с официального сайта или локального репозитория.", e);
            }

            // The store folder is cleared only after the record has been written or removed.
            Utils.ClearFolder(Utils.GetStorePath(""));

            // Uninstall ends without Complete, and an exception from a Complete handler is logged
            // instead of ending the thread.
            if (Mode == Modes.install || Mode == Modes.recovery)
            {
                try
                {
                    UI.Invoke(() =>
                    {
                        Complete?.Invoke();
                    });
                }
                catch (Exception e)
                {
                    Log.Error("UI", e);
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread; _exception is cleared first so a previous task's failure is
        /// not reported again, and _event is set on both success and failure.
        /// </summary>
        private static void uninstall(object item)
        {
            _exception = null;
            try
            {
                ((InstallTask)item).Uninstall(progress);
            }
            catch (Exception e)
            {
                Log.Error("TASK", e);
                _exception = e;
            }

            _event.Set();
        }

        private static void run(object item)
        {
            _exception = null;
            try
            {
                ((InstallTask)item).Run(progress);
            }
            catch (Exception e)
            {
                Log.Error("TASK", e);
                _exception = e;
            }

            _event.Set();
        }

        /// <summary>
        /// Callback handed to each task; it marshals status and value to the UI before raising
        /// Progress.
        /// </summary>
        private static void progress(string status, int value)
        {
            UI.Invoke(() =>
            {
                Progress?.Invoke(status, value);
            });
        }

        /// <summary>
        /// Forwards to the task most recently dequeued.
        /// </summary>
        public static void Cancel()
        {
            _current.Cancel();
        }
    }
}
