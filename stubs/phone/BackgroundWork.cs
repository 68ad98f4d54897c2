using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace Melnoza.BrinoTra.Phone
{
    /// <summary>
    /// What the app has going on off the main thread, so the host knows when a step has settled:
    /// its HTTP requests in flight (System.Net.Http's diagnostic events), its Task.Run work not
    /// finished and its Task.Delay waits not over (the task library's causality events). Work
    /// counts as the app's when it flows from the phone's main thread (an AsyncLocal mark set
    /// there), so a test runner's own tasks in the same process don't count. Read only: it
    /// changes nothing the app does.
    /// </summary>
    public sealed class BackgroundWork : IDisposable
    {
        private static readonly AsyncLocal<bool> AppFlow = new AsyncLocal<bool>();

        private readonly IDisposable _allListeners;
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        private readonly TaskListener _tasks;
        private readonly ConcurrentDictionary<Guid, bool> _requests = new ConcurrentDictionary<Guid, bool>();

        public BackgroundWork(Action<string> netLog)
        {
            NetLog = netLog;
            _tasks = new TaskListener();
            _allListeners = DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(OnListener));
        }

        /// <summary>
        /// When set, each request of the app and its outcome is reported (the shell's --net-log).
        /// </summary>
        public Action<string> NetLog { get; set; }

        public int HttpInFlight => _requests.Count;

        /// <summary>
        /// Marks the calling thread's flow (the phone's main thread) as the app's: what it starts
        /// carries the mark.
        /// </summary>
        public static void MarkAppFlow()
        {
            AppFlow.Value = true;
        }

        /// <summary>
        /// The app's Task.Run (and other delegate task) work not finished yet, and its async
        /// methods running on a thread right now (between their awaits).
        /// </summary>
        public int TasksRunning => _tasks.Running;

        /// <summary>
        /// The app's Task.Delay waits begun less than the given time ago and not over yet.
        /// </summary>
        public bool HasDelayBegunWithin(TimeSpan horizon)
        {
            return _tasks.HasDelayBegunWithin(horizon);
        }

        public void Dispose()
        {
            _allListeners.Dispose();
            lock (_subscriptions)
            {
                foreach (IDisposable subscription in _subscriptions)
                {
                    subscription.Dispose();
                }
                _subscriptions.Clear();
            }
            _tasks.Dispose();
        }

        private void OnListener(DiagnosticListener listener)
        {
            if (listener.Name != "HttpHandlerDiagnosticListener")
            {
                return;
            }
            IDisposable subscription = listener.Subscribe(
                new Observer<KeyValuePair<string, object>>(OnHttpEvent),
                name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response" || name == "System.Net.Http.Exception");
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
        }

        private void OnHttpEvent(KeyValuePair<string, object> e)
        {
            switch (e.Key)
            {
                case "System.Net.Http.Request":
                    if (!AppFlow.Value || !(Get(e.Value, "LoggingRequestId") is Guid requestId))
                    {
                        return;
                    }
                    _requests[requestId] = true;
                    if (Get(e.Value, "Request") is HttpRequestMessage request)
                    {
                        NetLog?.Invoke($"net: {request.Method} {request.RequestUri}");
                    }
                    break;
                case "System.Net.Http.Response":
                    if (!(Get(e.Value, "LoggingRequestId") is Guid responseId) || !_requests.TryRemove(responseId, out _))
                    {
                        return;
                    }
                    if (NetLog != null)
                    {
                        var response = Get(e.Value, "Response") as HttpResponseMessage;
                        string outcome = response != null ? ((int)response.StatusCode).ToString() : "no answer";
                        NetLog($"net: <- {outcome} {response?.RequestMessage?.RequestUri}");
                    }
                    break;
                case "System.Net.Http.Exception":
                    if (AppFlow.Value && Get(e.Value, "Exception") is Exception ex)
                    {
                        NetLog?.Invoke($"net: failed: {ex.Message}");
                    }
                    break;
            }
        }

        private static object Get(object payload, string property)
        {
            return payload?.GetType().GetProperty(property)?.GetValue(payload);
        }

        private sealed class Observer<T> : IObserver<T>
        {
            private readonly Action<T> _next;

            public Observer(Action<T> next)
            {
                _next = next;
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }

            public void OnNext(T value)
            {
                _next(value);
            }
        }

        /// <summary>
        /// Listens to TplEventSource's causality events for work begun in the app's flow:
        /// TraceOperationBegin/End of "Task: ..." (delegate tasks, Task.Run), "Task.Delay" and
        /// "Async: ..." (async methods), and TraceSynchronousWorkBegin/End, which bracket each
        /// stretch an async method runs on a thread between its awaits.
        /// </summary>
        private sealed class TaskListener : EventListener
        {
            private const EventKeywords AsyncCausalityOperation = (EventKeywords)0x8;
            private const EventKeywords AsyncCausalitySynchronousWork = (EventKeywords)0x20;

            [ThreadStatic]
            private static Stack<bool> _work;

            private readonly ConcurrentDictionary<int, Stopwatch> _delays = new ConcurrentDictionary<int, Stopwatch>();
            private readonly ConcurrentDictionary<int, bool> _running = new ConcurrentDictionary<int, bool>();
            private readonly ConcurrentDictionary<int, bool> _asyncMethods = new ConcurrentDictionary<int, bool>();
            private int _executing;

            /// <summary>
            /// Delegate tasks not finished, plus async methods running on a thread right now.
            /// </summary>
            public int Running => _running.Count + Math.Max(0, Volatile.Read(ref _executing));

            public bool HasDelayBegunWithin(TimeSpan horizon)
            {
                foreach (KeyValuePair<int, Stopwatch> delay in _delays)
                {
                    if (delay.Value.Elapsed < horizon)
                    {
                        return true;
                    }
                    if (delay.Value.Elapsed > TimeSpan.FromMinutes(10))
                    {
                        _delays.TryRemove(delay.Key, out _);
                    }
                }
                return false;
            }

            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                if (eventSource.Name == "System.Threading.Tasks.TplEventSource")
                {
                    EnableEvents(eventSource, EventLevel.Informational, AsyncCausalityOperation | AsyncCausalitySynchronousWork);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                switch (e.EventName)
                {
                    case "TraceOperationBegin":
                        if (AppFlow.Value && e.Payload?.Count >= 2 && e.Payload[0] is int id && e.Payload[1] is string name)
                        {
                            if (name == "Task.Delay")
                            {
                                _delays[id] = Stopwatch.StartNew();
                            }
                            else if (name.StartsWith("Task: ", StringComparison.Ordinal))
                            {
                                _running[id] = true;
                            }
                            else if (name.StartsWith("Async: ", StringComparison.Ordinal))
                            {
                                _asyncMethods[id] = true;
                            }
                        }
                        break;
                    case "TraceOperationEnd":
                        if (e.Payload?.Count >= 1 && e.Payload[0] is int ended)
                        {
                            _delays.TryRemove(ended, out _);
                            _running.TryRemove(ended, out _);
                            _asyncMethods.TryRemove(ended, out _);
                        }
                        break;
                    case "TraceSynchronousWorkBegin":
                        bool app = e.Payload?.Count >= 1 && e.Payload[0] is int begun && _asyncMethods.ContainsKey(begun);
                        (_work ??= new Stack<bool>()).Push(app);
                        if (app)
                        {
                            Interlocked.Increment(ref _executing);
                        }
                        break;
                    case "TraceSynchronousWorkEnd":
                        if (_work != null && _work.Count > 0 && _work.Pop())
                        {
                            Interlocked.Decrement(ref _executing);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The phone's network reaches this machine only: a request to any other host goes to a
    /// proxy address nobody listens on, so it fails at once, as with no connection, and is
    /// reported. (The code names public and private addresses; no run calls them.)
    /// </summary>
    public sealed class LoopbackOnlyProxy : IWebProxy
    {
        private static readonly Uri Nowhere = new Uri("http://127.0.0.1:9");

        private readonly Action<string> _report;
        private readonly string _allowedHost;

        public LoopbackOnlyProxy(Action<string> report, string allowedHost)
        {
            _report = report;
            _allowedHost = allowedHost;
        }

        public ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination)
        {
            _report($"net: blocked {destination.GetLeftPart(UriPartial.Path)} (the phone reaches only this machine)");
            return Nowhere;
        }

        public bool IsBypassed(Uri host)
        {
            return host.IsLoopback || string.Equals(host.Host, _allowedHost, StringComparison.OrdinalIgnoreCase);
        }
    }
}
