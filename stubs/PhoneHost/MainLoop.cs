// Stand-in for the phone's UI thread: one thread running a queue of work (Device.BeginInvokeOnMainThread,
// await continuations, timers). It keeps what the host needs to tell when the app has gone idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace PhoneHost
{
    public sealed class MainLoop : SynchronizationContext, IDisposable
    {
        readonly Queue<(Action Work, bool Quiet)> queue = new Queue<(Action, bool)>();
        readonly Thread thread;
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly List<Timer> timers = new List<Timer>();
        bool stopping, running;
        long lastWork;
        int operations;

        /// <summary>Called on the main thread after each piece of work (the platform reacts to what changed).</summary>
        public Action AfterWork { get; set; }

        /// <summary>Called with what a piece of work threw (on a phone the app would crash).</summary>
        public Action<Exception> Crashed { get; set; }

        public MainLoop()
        {
            thread = new Thread(Run) { Name = "main", IsBackground = true };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>Async void methods started on the main thread and not finished yet.</summary>
        public int Operations => Volatile.Read(ref operations);

        /// <summary>Milliseconds since work was last queued or done (timer ticks excepted).</summary>
        public long QuietFor
        {
            get { lock (queue) return clock.ElapsedMilliseconds - lastWork; }
        }

        public bool HasWork
        {
            get { lock (queue) return running || queue.Count > 0; }
        }

        public void Enqueue(Action work, bool quiet = false)
        {
            lock (queue)
            {
                if (stopping)
                    return;
                queue.Enqueue((work, quiet));
                if (!quiet)
                    lastWork = clock.ElapsedMilliseconds;
                Monitor.Pulse(queue);
            }
        }

        /// <summary>Runs work on the main thread and waits for it; what it throws is thrown here.</summary>
        public T Invoke<T>(Func<T> work)
        {
            if (IsMainThread)
                return work();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try { done.SetResult(work()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action work) => Invoke(() => { work(); return true; });

        /// <summary>Device.StartTimer: runs the callback on the main thread every interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Enqueue(() =>
            {
                if (!callback())
                    Stop(timer);
                else
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
            }, quiet: true));
            lock (timers)
                timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        void Stop(Timer timer)
        {
            lock (timers)
                timers.Remove(timer);
            timer.Dispose();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (Action Work, bool Quiet) item;
                lock (queue)
                {
                    while (queue.Count == 0 && !stopping)
                        Monitor.Wait(queue);
                    if (stopping)
                        return;
                    item = queue.Dequeue();
                    running = true;
                }
                try
                {
                    item.Work();
                    AfterWork?.Invoke();
                }
                catch (Exception ex)
                {
                    Crashed?.Invoke(ex);
                }
                finally
                {
                    lock (queue)
                    {
                        running = false;
                        if (!item.Quiet)
                            lastWork = clock.ElapsedMilliseconds;
                    }
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public override SynchronizationContext CreateCopy() => this;

        public void Dispose()
        {
            lock (queue)
            {
                stopping = true;
                queue.Clear();
                Monitor.PulseAll(queue);
            }
            lock (timers)
            {
                foreach (var timer in timers)
                    timer.Dispose();
                timers.Clear();
            }
        }
    }
}
