// Stands in for Android's main looper under Xamarin.Forms: one UI thread that runs posted work, timers and async continuations in order.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class MainThreadLoop : SynchronizationContext
    {
        sealed class LoopTimer
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        readonly object gate = new object();
        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly List<LoopTimer> timers = new List<LoopTimer>();
        Thread thread;
        int operations;
        bool running;

        public static MainThreadLoop Main { get; } = new MainThreadLoop();

        // Raised on the UI thread when posted work throws, as an uncaught exception would end an Android app.
        public event Action<Exception> UnhandledException;

        // Raised on the UI thread after each piece of work, when the platform compares what is on screen.
        public event Action Dispatched;

        public bool IsMainThread => thread == Thread.CurrentThread;

        public int PendingOperations => Volatile.Read(ref operations);

        public DateTime LastWork { get; private set; } = DateTime.UtcNow;

        public bool IsBusy { get; private set; }

        public void Start()
        {
            lock (gate)
            {
                if (thread != null)
                {
                    return;
                }
                running = true;
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            }
            thread.Start();
        }

        public void Stop()
        {
            lock (gate)
            {
                running = false;
                Monitor.PulseAll(gate);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue((d, state));
                Monitor.PulseAll(gate);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, state);
                done.Wait();
            }
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new LoopTimer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
                Monitor.PulseAll(gate);
            }
        }

        public bool IsQueueEmpty
        {
            get
            {
                lock (gate)
                {
                    return queue.Count == 0 && !IsBusy;
                }
            }
        }

        /// <summary>
        /// Posted work always runs before any due timer, so a steady stream of posts holds timers
        /// back, unlike Android's looper, which orders its messages by time.
        /// </summary>
        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action work = null;
                bool queued = false;
                lock (gate)
                {
                    while (work == null)
                    {
                        if (!running)
                        {
                            return;
                        }
                        if (queue.Count > 0)
                        {
                            var item = queue.Dequeue();
                            work = () => item.callback(item.state);
                            queued = true;
                            break;
                        }
                        // The soonest timer is chosen by scanning; the wait below lasts until it
                        // is due, or until Post, StartTimer or Stop pulses the gate.
                        var now = DateTime.UtcNow;
                        LoopTimer next = null;
                        foreach (var t in timers)
                        {
                            if (next == null || t.Due < next.Due)
                            {
                                next = t;
                            }
                        }
                        if (next != null && next.Due <= now)
                        {
                            timers.Remove(next);
                            // A callback that returns true is re-armed one interval after it
                            // finished, not after its earlier due time; false drops it.
                            work = () =>
                            {
                                if (next.Callback())
                                {
                                    lock (gate)
                                    {
                                        next.Due = DateTime.UtcNow + next.Interval;
                                        timers.Add(next);
                                    }
                                }
                            };
                            break;
                        }
                        var wait = next == null ? Timeout.InfiniteTimeSpan : next.Due - now;
                        Monitor.Wait(gate, wait);
                    }
                    IsBusy = true;
                }
                try
                {
                    work();
                    // Dispatched runs only when the work did not throw.
                    Dispatched?.Invoke();
                }
                catch (Exception e)
                {
                    UnhandledException?.Invoke(e);
                }
                finally
                {
                    // LastWork counts posted work only, not timer callbacks.
                    if (queued)
                    {
                        LastWork = DateTime.UtcNow;
                    }
                    IsBusy = false;
                }
            }
        }
    }
}
