/*
 * Runs one background thread that drains a queue of posted actions and a list of repeating timers,
 * with its own synchronization context installed before the started callback. Post and StartTimer
 * add entries under one lock and wake the thread. Invoke posts a function and blocks the caller
 * until it has run or the timeout passes; on the loop thread itself it runs the function at once.
 * Dispose sets the stop flag, and the loop returns at its next check without running what is still
 * queued.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Phone
{
    /// <summary>
    /// The phone's main (UI) thread: one thread running one queue of work, as Android's main
    /// looper does. Device.BeginInvokeOnMainThread, Device.StartTimer and the awaits begun on this
    /// thread (through its SynchronizationContext) all end up here; the host drains it.
    /// </summary>
    public sealed class MainLoop : IDisposable
    {
        private readonly object _gate = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<LoopTimer> _timers = new List<LoopTimer>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Thread _thread;
        private readonly Action _started;
        private long _executed;
        private bool _running;
        private bool _stopping;

        /// <param name="started">Runs first on the new thread.</param>
        public MainLoop(Action<Exception> unhandled, Action started = null)
        {
            Unhandled = unhandled;
            _started = started;
            _thread = new Thread(Run) { IsBackground = true, Name = "phone main thread" };
            _thread.Start();
        }

        /// <summary>
        /// Called on the main thread with an exception that work on it let through (a phone's app
        /// would crash there); the loop goes on.
        /// </summary>
        public Action<Exception> Unhandled { get; set; }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        /// <summary>
        /// How many pieces of queued work have run (timer ticks not counted).
        /// </summary>
        public long Executed => Interlocked.Read(ref _executed);

        /// <summary>
        /// Whether work is queued, running, or a timer is due.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                lock (_gate)
                {
                    if (_running || _queue.Count > 0)
                    {
                        return true;
                    }
                    long now = _clock.ElapsedMilliseconds;
                    foreach (LoopTimer timer in _timers)
                    {
                        if (timer.Due <= now)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        public void Post(Action action)
        {
            lock (_gate)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>
        /// Device.StartTimer: the callback runs on this thread every interval while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_gate)
            {
                long period = Math.Max(1, (long)interval.TotalMilliseconds);
                _timers.Add(new LoopTimer { Period = period, Due = _clock.ElapsedMilliseconds + period, Callback = callback });
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>
        /// Runs the function on the main thread and returns its result (at once when called there).
        /// </summary>
        public T Invoke<T>(Func<T> function, TimeSpan? timeout = null)
        {
            if (IsMainThread)
            {
                return function();
            }

            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            if (!((IAsyncResult)done.Task).AsyncWaitHandle.WaitOne(timeout ?? TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("The phone's main thread did not answer in time (is the app blocking it?).");
            }
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action, TimeSpan? timeout = null)
        {
            Invoke<object>(() =>
            {
                action();
                return null;
            }, timeout);
        }

        public void Dispose()
        {
            lock (_gate)
            {
                _stopping = true;
                Monitor.PulseAll(_gate);
            }
            if (!IsMainThread)
            {
                _thread.Join(TimeSpan.FromSeconds(5));
            }
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext(this));
            _started?.Invoke();
            while (true)
            {
                Action work = null;
                LoopTimer timer = null;
                lock (_gate)
                {
                    while (true)
                    {
                        if (_stopping)
                        {
                            return;
                        }
                        // Queued work always runs before any due timer, so a steady stream of
                        // posts holds timer ticks back; Android's looper orders its messages by
                        // due time instead.
                        if (_queue.Count > 0)
                        {
                            work = _queue.Dequeue();
                            break;
                        }
                        long now = _clock.ElapsedMilliseconds;
                        long next = long.MaxValue;
                        foreach (LoopTimer t in _timers)
                        {
                            if (t.Due <= now && (timer == null || t.Due < timer.Due))
                            {
                                timer = t;
                            }
                            next = Math.Min(next, t.Due);
                        }
                        if (timer != null)
                        {
                            _timers.Remove(timer);
                            break;
                        }
                        int wait = next == long.MaxValue ? Timeout.Infinite : (int)Math.Min(int.MaxValue, Math.Max(1, next - now));
                        Monitor.Wait(_gate, wait);
                    }
                    _running = true;
                }

                try
                {
                    if (work != null)
                    {
                        work();
                    }
                    else if (timer.Callback())
                    {
                        lock (_gate)
                        {
                            timer.Due = _clock.ElapsedMilliseconds + timer.Period;
                            _timers.Add(timer);
                        }
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        Unhandled?.Invoke(ex);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    lock (_gate)
                    {
                        _running = false;
                        if (work != null)
                        {
                            Interlocked.Increment(ref _executed);
                        }
                    }
                }
            }
        }

        private sealed class LoopTimer
        {
            public long Period;
            public long Due;
            public Func<bool> Callback;
        }
    }

    /// <summary>
    /// Sends the continuations of awaits begun on the main thread back to it, as the phone's UI
    /// thread does.
    /// </summary>
    internal sealed class MainLoopSynchronizationContext : SynchronizationContext
    {
        private readonly MainLoop _loop;

        public MainLoopSynchronizationContext(MainLoop loop)
        {
            _loop = loop;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _loop.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            _loop.Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
