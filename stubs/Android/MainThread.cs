// Stand-in for Android's main looper (the UI thread's message queue, as Xamarin.Forms.Platform.Android uses it
// for Device.BeginInvokeOnMainThread and Device.StartTimer). The main thread is the thread that drives the
// phone; it runs the queue when the phone settles after a command. Awaits on that thread come back through
// the queue (as on Android, whose UI thread has a synchronization context posting to the looper). The queue
// also counts HTTP requests in flight (from System.Net.Http's diagnostics), so settling waits for their
// answers. Timers run on a clock that settling moves forward when nothing else is left to do.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The main thread's queue of work and timers.
    /// </summary>
    internal static class MainThread
    {
        #region Fields
        private static readonly object o_Lock = new object();
        private static readonly Queue<Action> l_Posted = new Queue<Action>();
        private static readonly List<PendingTimer> l_Timers = new List<PendingTimer>();
        private static readonly AutoResetEvent are_Posted = new AutoResetEvent(false);
        private static readonly Stopwatch sw_Clock = Stopwatch.StartNew();
        private static readonly SynchronizationContext sc_Context = new MainThreadContext();
        private static long i_SkippedMs;
        private static int i_HttpInFlight;
        private static Thread t_Main;
        #endregion

        static MainThread()
        {
            DiagnosticListener.AllListeners.Subscribe(new HttpWatcher());
        }

        #region Properties
        /// <summary>
        /// Whether the calling thread is the main thread.
        /// </summary>
        internal static bool IsMainThread
        {
            get { return Thread.CurrentThread == t_Main; }
        }

        /// <summary>
        /// The timers' clock, in milliseconds.
        /// </summary>
        private static long Now
        {
            get { return sw_Clock.ElapsedMilliseconds + Interlocked.Read(ref i_SkippedMs); }
        }
        #endregion

        #region Posting
        /// <summary>
        /// Makes the calling thread the main thread.
        /// </summary>
        internal static void Enter()
        {
            t_Main = Thread.CurrentThread;
        }

        /// <summary>
        /// Empties the queue and drops the timers, as a new process starts without those of the last.
        /// </summary>
        internal static void Reset()
        {
            lock (o_Lock)
            {
                l_Posted.Clear();
                l_Timers.Clear();
            }
        }

        /// <summary>
        /// Runs work as the main thread, with the queue as the thread's synchronization context while it runs
        /// (the caller's context, e.g. a test runner's, is put back after).
        /// </summary>
        internal static void Within(Action work)
        {
            SynchronizationContext sc_Caller = SynchronizationContext.Current;
            Enter();
            SynchronizationContext.SetSynchronizationContext(sc_Context);
            try
            {
                work();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(sc_Caller);
            }
        }

        /// <summary>
        /// Queues work for the main thread.
        /// </summary>
        internal static void Post(Action action)
        {
            lock (o_Lock)
            {
                l_Posted.Enqueue(action);
            }
            are_Posted.Set();
        }

        /// <summary>
        /// Runs callback on the main thread after interval, again each interval while it returns true.
        /// </summary>
        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (o_Lock)
            {
                l_Timers.Add(new PendingTimer { i_Due = Now + (long)interval.TotalMilliseconds, ts_Interval = interval, f_Callback = callback });
            }
            are_Posted.Set();
        }
        #endregion

        #region Settling
        /// <summary>
        /// Runs queued work and due timers until the app is idle: nothing queued, no HTTP request in flight,
        /// nothing posted for the quiet period, and no timer due within the horizon (the clock is moved to the
        /// next timer when only timers are left). refresh runs when the queue has emptied after work, and again
        /// while it reports a change; errors get the exceptions the work throws. Gives up after maxWait of real
        /// time. Called within Within.
        /// </summary>
        internal static void Settle(Func<bool> refresh, Action<Exception> errors, TimeSpan quiet, TimeSpan horizon, TimeSpan maxWait)
        {
            long i_End = Now + (long)horizon.TotalMilliseconds;
            Stopwatch sw_Waited = Stopwatch.StartNew();
            bool b_Ran = true;
            while (sw_Waited.Elapsed < maxWait)
            {
                if (RunOne(errors))
                {
                    b_Ran = true;
                    continue;
                }
                if (b_Ran)
                {
                    b_Ran = refresh();
                    continue;
                }
                if (Volatile.Read(ref i_HttpInFlight) > 0)
                {
                    are_Posted.WaitOne(20);
                    continue;
                }
                if (are_Posted.WaitOne(quiet))
                {
                    continue;
                }
                long i_Next = NextTimerDue();
                if (i_Next > i_End)
                {
                    return;
                }
                long i_Skip = i_Next - Now;
                if (i_Skip > 0)
                {
                    Interlocked.Add(ref i_SkippedMs, i_Skip);
                }
            }
        }

        /// <summary>
        /// Runs one queued action, else one due timer; false when there was none.
        /// </summary>
        private static bool RunOne(Action<Exception> errors)
        {
            Action a_Work = null;
            lock (o_Lock)
            {
                if (l_Posted.Count > 0)
                {
                    a_Work = l_Posted.Dequeue();
                }
                else
                {
                    PendingTimer pt_Due = l_Timers.Find(t => t.i_Due <= Now);
                    if (pt_Due != null)
                    {
                        l_Timers.Remove(pt_Due);
                        a_Work = () =>
                        {
                            if (pt_Due.f_Callback())
                            {
                                StartTimer(pt_Due.ts_Interval, pt_Due.f_Callback);
                            }
                        };
                    }
                }
            }
            if (a_Work == null)
            {
                return false;
            }
            try
            {
                a_Work();
            }
            catch (Exception e)
            {
                errors(e);
            }
            return true;
        }

        private static long NextTimerDue()
        {
            lock (o_Lock)
            {
                long i_Next = long.MaxValue;
                foreach (PendingTimer pt in l_Timers)
                {
                    i_Next = Math.Min(i_Next, pt.i_Due);
                }
                return i_Next;
            }
        }
        #endregion

        #region Nested types
        private sealed class PendingTimer
        {
            public long i_Due;
            public TimeSpan ts_Interval;
            public Func<bool> f_Callback;
        }

        /// <summary>
        /// The main thread's synchronization context: continuations are posted to the queue.
        /// </summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainThread.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (ManualResetEventSlim mre_Done = new ManualResetEventSlim())
                {
                    MainThread.Post(() =>
                    {
                        d(state);
                        mre_Done.Set();
                    });
                    mre_Done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        /// <summary>
        /// Counts the HTTP requests in flight from System.Net.Http's diagnostic events.
        /// </summary>
        private sealed class HttpWatcher : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
                }
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                {
                    Interlocked.Increment(ref i_HttpInFlight);
                }
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                {
                    Interlocked.Decrement(ref i_HttpInFlight);
                }
                are_Posted.Set();
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
        #endregion
    }
}
