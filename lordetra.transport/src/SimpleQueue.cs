/*
 * Gives callers turns one at a time. Begin either takes the free turn or queues a wait handle and
 * blocks on it. End hands the turn to the oldest waiter, or marks it free when nobody waits. Every
 * Begin must be matched by exactly one End from the turn holder, which first sleeps for Delay
 * milliseconds when Delay is above zero.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace lordetra.transport
{
    public class SimpleQueue
    {
        /// <summary>
        /// True while some caller holds the turn. It is read and written only under the lock on
        /// _queue.
        /// </summary>
        private bool _busy = false;
        private ConcurrentQueue<EventWaitHandle> _queue = new ConcurrentQueue<EventWaitHandle>();

        /// <summary>
        /// The waiter owns its handle and disposes it once released.
        /// </summary>
        private void ToWait(EventWaitHandle evw)
        {
            evw.WaitOne();
            evw.Dispose();
        }

        public async Task BeginAsync()
        {
            await Task.Run(Begin);
        }

        public void Begin()
        {
            EventWaitHandle evw = null;
            // The check and the enqueue share End's lock, so no release falls between them.
            lock (_queue)
            {
                if (_busy)
                {
                    evw = new EventWaitHandle(false, EventResetMode.AutoReset);
                    _queue.Enqueue(evw);
                }
                else _busy = true;
            }
            if (evw != null)
            {
                ToWait(evw);
            }
        }

        public async Task EndAsync()
        {
            await Task.Run(End);
        }

        public void End()
        {
            if (Delay > 0)
                Thread.Sleep(Delay);

            lock (_queue)
            {
                // Handing the turn straight to the first waiter leaves _busy true, so a new Begin
                // cannot get in ahead of callers that are already queued.
                if (_queue.TryDequeue(out EventWaitHandle evw))
                {
                    evw.Set();
                }
                else
                {
                    _busy = false;
                }
            }
        }

        /// <summary>
        /// Counts only the callers that are waiting, not the one holding the turn.
        /// </summary>
        public int Length => _queue.Count;

        public int Delay { get; set; }
    }
}
