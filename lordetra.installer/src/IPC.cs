/*
 * Forwards the install queue's progress, errors and completion to another process over a loopback
 * TCP connection opened with the configured key and IV. Start attaches the Connected handler, then
 * connects; only after Connected fires are the InstallationQueue events hooked up. Each handler
 * turns its event into a message object stamped with Config.AppID and hands it to Send. Send drops
 * messages while disconnected and logs send failures, so a failed send does not propagate back
 * into the code that raised the queue event.
 */
using System;
using lordetra.services;
using lordetra.transport;
using lordetra.updates.shared.updates;

namespace lordetra.installer
{
    internal static class IPC {
        /// <summary>
        /// Created once at type initialisation and shared by Start and Send.
        /// </summary>
        private static IPCClient _client = new();



        public static void Start()
        {
            Wire();

			// Attaching the handler before ConnectTCP means it is already in place whenever
			// Connected fires.
			_client.Connected += _client_Connected;
			_client.ConnectTCP("127.0.0.1:55022", Config.IPCKey, Config.IPCIV);
        }

        private static void Wire()
        {
        }


        internal static void Send(object obj)
        {
            // Messages raised before the connection exists, or after it drops, are discarded, not
            // buffered.
            if (_client.IsConnected)
            {
                try
                {
                    _client.Send(obj);
                }
                catch(Exception e)
                {
                    Log.Error(e);
                }
            }
        }


        /// <summary>
        /// Queue events raised before this point are not forwarded, because the handlers are only
        /// attached here.
        /// </summary>
        private static void _client_Connected()
        {
            InstallationQueue.Task += InstallationQueue_Task;
            InstallationQueue.Error += InstallationQueue_Error;
            InstallationQueue.Progress += InstallationQueue_Progress;
            InstallationQueue.TotalProgress += InstallationQueue_TotalProgress;
            InstallationQueue.Complete += InstallationQueue_Complete;
            InstallationQueue.CancellableChanged += InstallationQueue_CancellableChanged;
            InstallationQueue.ProgressMarquee += InstallationQueue_ProgressMarquee;
        }

        private static void InstallationQueue_ProgressMarquee(bool obj)
        {
            var progress = new UpdateInstallationMarquee();
            progress.AppID = Config.AppID;
            progress.IsMarquee = obj;
            Send(progress);
        }

        private static void InstallationQueue_CancellableChanged(bool cancellable)
        {
            var cancel = new UpdateInstallationCancelable();
            cancel.AppID = Config.AppID;
            cancel.Cancellable = cancellable;

            Send(cancel);
        }

        private static void InstallationQueue_Complete()
        {
            var complete = new UpdateInstallationComplete();
            complete.AppID = Config.AppID;

            Send(complete);
        }

        /// <summary>
        /// Passes the queue's counters through unchanged; for example, the third of five tasks
        /// gives Total 5 and Position 3.
        /// </summary>
        private static void InstallationQueue_TotalProgress(int total, int pos)
        {
            var progress = new UpdateInstallationTotalProgress();
            progress.AppID = Config.AppID;
            progress.Total = total;
            progress.Position = pos;

            Send(progress);
        }

        private static void InstallationQueue_Progress(string status, int position)
        {
            var progress = new UpdateInstallationProgress();
            progress.AppID = Config.AppID;
            progress.Title = status;
            progress.Position = position;

            Send(progress);
        }

        /// <summary>
        /// Only the exception's Message crosses the connection; its type and stack trace stay in
        /// this process's log.
        /// </summary>
        private static void InstallationQueue_Error(Exception obj)
        {
            var error = new UpdateInstallationError();
            error.AppID = Config.AppID;
            error.Message = obj.Message;

            Send(error);
        }

        /// <summary>
        /// Only the task's Title is sent, not the task object.
        /// </summary>
        private static void InstallationQueue_Task(Tasks.InstallTask obj)
        {
            var task = new UpdateInstallationTask();
            task.AppID = Config.AppID;
            task.Title = obj.Title;

            Send(task);
        }
    }
}
