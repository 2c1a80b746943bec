// Stand-in for Android's main thread and its Looper: one thread runs all that is posted to the UI
// SynchronizationContext, and it can tell when the app has nothing left to do but wait for the user.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Headless
{
    public sealed class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();
        readonly Thread thread;
        int queued;

        public UiLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            AsyncWork.Watch.Reset(thread);
            thread.Start();
        }

        /// <summary>What a callback on the loop threw (an app crash on a phone).</summary>
        public event Action<Exception> Crashed;

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref queued);
            AsyncWork.Watch.Touch();
            if (!queue.IsAddingCompleted)
            {
                try
                {
                    queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
                    return;
                }
                catch (InvalidOperationException)
                {
                }
            }
            Interlocked.Decrement(ref queued);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            ExceptionDispatchInfo error = null;
            var done = new ManualResetEventSlim();
            Post(_ =>
            {
                try { d(state); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            }, null);
            while (!done.Wait(100))
            {
                if (queue.IsAddingCompleted)
                    throw new InvalidOperationException("The app is stopped.");
            }
            error?.Throw();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Waits until nothing is queued and no async work started on the loop is running,
        /// apart from work that waits for the user (an open dialog). False on timeout.</summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            if (IsCurrent)
                throw new InvalidOperationException("WaitIdle on the UI thread would never end.");
            var end = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < end)
            {
                var changes = AsyncWork.Watch.Changes;
                if (IsIdle())
                {
                    // Work hands over between threads (an await ends, then its continuation is
                    // posted): idle only if it stays so for a moment.
                    Thread.Sleep(25);
                    if (IsIdle() && changes == AsyncWork.Watch.Changes)
                        return true;
                }
                else
                {
                    Thread.Sleep(5);
                }
            }
            return false;
        }

        bool IsIdle() => Volatile.Read(ref queued) == 0 && !AsyncWork.Watch.Busy();

        public void Stop()
        {
            queue.CompleteAdding();
            if (!IsCurrent)
                thread.Join(TimeSpan.FromSeconds(5));
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var item in queue.GetConsumingEnumerable())
            {
                try
                {
                    item.Key(item.Value);
                }
                catch (Exception e)
                {
                    Crashed?.Invoke(e);
                }
                finally
                {
                    AsyncWork.Watch.Touch();
                    Interlocked.Decrement(ref queued);
                }
            }
        }
    }

    /// <summary>
    /// Follows async methods, delays and awaits started on the UI thread through the runtime's own
    /// task events, so that an await on an HTTP call or a delay counts as work in progress, while
    /// an await on a dialog the user has not answered yet does not.
    /// </summary>
    public sealed class AsyncWork : EventListener
    {
        public static readonly AsyncWork Watch = new AsyncWork();

        readonly object gate = new object();
        readonly Dictionary<int, string> running = new Dictionary<int, string>();
        readonly Dictionary<int, int> awaiting = new Dictionary<int, int>();
        readonly HashSet<int> userTasks = new HashSet<int>();
        Thread uiThread;
        long changes;

        public long Changes => Interlocked.Read(ref changes);

        internal void Touch() => Interlocked.Increment(ref changes);

        internal void Reset(Thread thread)
        {
            lock (gate)
            {
                uiThread = thread;
                running.Clear();
                awaiting.Clear();
                userTasks.Clear();
            }
        }

        /// <summary>A task that only the user completes (a dialog's answer).</summary>
        public void WaitsForUser(Task task, bool waits)
        {
            lock (gate)
            {
                if (waits) userTasks.Add(task.Id);
                else userTasks.Remove(task.Id);
            }
            Touch();
        }

        internal bool Busy() => Working().Any();

        /// <summary>The async methods and delays still at work (by the runtime's names for them).</summary>
        public List<string> Working()
        {
            lock (gate)
                return running.Where(op => !WaitsForUser(op.Key, 0)).Select(op => op.Value).ToList();
        }

        bool WaitsForUser(int op, int depth) =>
            awaiting.TryGetValue(op, out var task)
            && (userTasks.Contains(task) || running.ContainsKey(task) && depth < 100 && WaitsForUser(task, depth + 1));

        protected override void OnEventSourceCreated(EventSource source)
        {
            // Tasks, TaskTransfer and AsyncCausalityOperation: operation begin/end and await begin.
            if (source.Name == "System.Threading.Tasks.TplEventSource")
                EnableEvents(source, EventLevel.Informational, (EventKeywords)(1 | 2 | 8));
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            switch (e.EventName)
            {
                case "TraceOperationBegin":
                    // A ContinueWith waits on a task that is followed already, and runs off the UI thread.
                    if (Thread.CurrentThread != uiThread || Convert.ToString(e.Payload[1]).StartsWith("Task.ContinueWith"))
                        return;
                    lock (gate) running[Convert.ToInt32(e.Payload[0])] = Convert.ToString(e.Payload[1]);
                    break;
                case "TraceOperationEnd":
                    var id = Convert.ToInt32(e.Payload[0]);
                    lock (gate)
                    {
                        if (!running.Remove(id))
                            return;
                        awaiting.Remove(id);
                    }
                    break;
                case "TaskWaitBegin":
                    // Behavior 2: an await, not a blocking wait; ContinueWithTaskID is the awaiting method.
                    if (Convert.ToInt32(e.Payload[3]) != 2)
                        return;
                    var op = Convert.ToInt32(e.Payload[4]);
                    lock (gate)
                    {
                        if (!running.ContainsKey(op))
                            return;
                        awaiting[op] = Convert.ToInt32(e.Payload[2]);
                    }
                    break;
                default:
                    return;
            }
            Touch();
        }
    }
}
