/*
 * Passes received packets to the Parser delegate, either one task per packet or through a worker
 * pool. With maxworkers 0, each packet goes straight to a thread-pool task. Otherwise a background
 * dispatcher thread sleeps on _run until work is queued, then starts up to _workers threads that
 * drain the shared queue and polls until all of them finish before starting another batch. _busy,
 * changed only while holding the lock on _tasks, tells Enqueue whether the dispatcher must be
 * woken. Enqueue also slows callers as the queue grows.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

using lordetra.transport.coordinator;

namespace lordetra.transport
{ 
    internal class PacketQueue : IDisposable
    {
        class PacketTask
        {
            public PacketTask(ITransport s, DataPacket p)
            {
                source = s;
                packet = p;
            }

            public DataPacket packet;
            public ITransport source;
        }

        private ManualResetEventSlim _run = new ManualResetEventSlim();
        private ConcurrentQueue<PacketTask> _tasks = new ConcurrentQueue<PacketTask>();

        private bool _busy = false;
        private bool _disposed = false;

        private int _workers = 3;

        /// <summary>
        /// Must be assigned before the first Enqueue, since both paths call it without a null
        /// check.
        /// </summary>
        public Coordinator.CoordinatorGeneralAction Parser;

        /// <summary>
        /// The dispatcher thread is created only when maxworkers is above 0.
        /// </summary>
        public PacketQueue(int maxworkers)
        {
            _workers = maxworkers;
            if (_workers > 0)
            {
                Thread t = new Thread(QueueParser)
                {
                    Name = "packet_queue",
                    IsBackground = true,
                    Priority = ThreadPriority.BelowNormal
                };
                t.Start();
            }
        }

        public int Length => _tasks.Count;

        public void Enqueue(ITransport source, DataPacket packet)
        {
            if(_workers == 0)
            {
                Task.Run(() => Parser(source, packet));
                return;
            }

            // Only the caller that finds _busy false sets it and signals _run, so an idle
            // dispatcher is woken once.
            var wakeup = false;
            lock (_tasks)
            {
                var task = new PacketTask(source, packet);
                _tasks.Enqueue(task);
                if (!_busy)
                {
                    _busy = true;
                    wakeup = true;
                }
            }
            if (wakeup)
            {                
                _run.Set();
            }
            else
            {
                // Throttles callers that find the dispatcher busy. Nothing happens between 50 and
                // 100 queued; from 1000 to 2999 each call pauses about 1 ms; above 5000 the caller
                // blocks in 500 ms steps until the count falls to 5000 or below. Counts are read
                // without the lock, so the limits are approximate.
                var i = _tasks.Count;
                if (i > 50 && i < 100)
                {
                    // небольшая очередь ~ 50 - 100 норм
                }
                else
                {
                    i = _tasks.Count;
                    if (i >= 1000 && i < 3000)
                    {
                        // от 1000 до 3000 24K евентов, 8 Мбит/с - возможны не большие задержки порядка 1-50 мс
                        Task.Delay(1).Wait();
                    }
                    else
                    {                        
                        if (_tasks.Count > 5000)
                        {
                            while (_tasks.Count > 5000) Task.Delay(500).Wait();
                        }
                    }
                }
            }           
        }

        /// <summary>
        /// Worker loop that runs until the queue is empty. It also stops when a dequeued packet's
        /// source is no longer connected; that packet is dropped without being parsed.
        /// </summary>
        private void ThreadParser()
        {
            while (_tasks.Count > 0)
            {
                PacketTask task = null;
                lock (_tasks)
                {
                    if (!_tasks.TryDequeue(out task))
                    {
                        break;
                    }
                }

                if (task != null)
                {
                    if (!task.source.IsConnected)
                    {
                        break;
                    }
                    Parser(task.source, task.packet);
                }
                else
                {
                    break;
                }                
            }
        }

        private void QueueParser()
        {
            while (!_disposed)
            {
                if (_tasks.Count > 0)
                {
                    while (_tasks.Count > 0)
                    {
                        // One thread per queued packet, up to _workers. For example, 3 workers and
                        // 2 queued packets start 2 threads.
                        var threads = new Thread[Math.Min(_workers, _tasks.Count)];

                        if (threads.Length > 0)
                        {
                            for (var i = 0; i < threads.Length; i++)
                                threads[i] = new Thread(ThreadParser) {IsBackground = true, Name = "coordinator_parser"};

                            foreach (var thread in threads)
                                thread.Start();

                            // Waits for the whole batch by checking IsAlive every 100 ms.
                            bool alive;
                            do
                            {
                                Thread.Sleep(100);
                                alive = false;

                                foreach (var thread in threads)
                                {
                                    if (thread.IsAlive) alive = true;
                                }
                            } while (alive);
                        }
                    }
                }
                else
                {
                    // Spins while checking for new work before going to sleep. The timer counts
                    // whole seconds and the loop exits when the difference exceeds 1, so the spin
                    // lasts between about 1 and 2 seconds.
                    var wait = false;
                    var st = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
                    do
                    {
                        if (_tasks.Count > 0)
                        {
                            wait = true;
                            break;
                        }
                    } while ((DateTime.Now.Ticks / TimeSpan.TicksPerSecond) - st <= 1);

                    if (!wait)
                    {
                        // Cleared under the enqueue lock before waiting, so the next Enqueue sets
                        // _run again; a packet queued since the spin is handled without waiting.
                        lock (_tasks)
                        {
                            wait = _tasks.Count > 0;
                            _busy = wait;
                        }
                        if (!wait)
                        {
                            _run.Wait();  // ждем вброса задачи в очередь
                            // The reset is skipped when disposing, so the Set from Dispose stays
                            // in effect.
                            if(!_disposed) _run.Reset();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A second call returns immediately.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // Wakes the dispatcher so it sees _disposed and leaves its loop; the event is left undisposed,
            // since the dispatcher may still be about to wait on it.
            _run.Set(); // активируем поток очереди
        }
    }
}
