using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace lordetra.transport
{
    public class SimpleQueue
    {
        private bool _busy = false;
        private ConcurrentQueue<EventWaitHandle> _queue = new ConcurrentQueue<EventWaitHandle>();

        private void ToWait()
        {
            EventWaitHandle evw = new EventWaitHandle(false,EventResetMode.AutoReset);
            _queue.Enqueue(evw);
            evw.WaitOne();
        }

        public async Task BeginAsync()
        {
            await Task.Run(Begin);
        }

        public void Begin()
        {
            if (_busy)
            {
                ToWait();
            }
            else _busy = true;
        }

        public async Task EndAsync()
        {
            await Task.Run(End);
        }

        public void End()
        {
            if (Delay > 0)
                Thread.Sleep(Delay);

            if (_queue.TryDequeue(out EventWaitHandle evw))
            {
                evw.Set();
                evw.Dispose();
            }
            else
            {
                _busy = false;
            }
        }

        public int Length => _queue.Count;

        public int Delay { get; set; }
    }
}
