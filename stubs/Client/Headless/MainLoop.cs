// The phone's main (UI) thread: one thread running a single-threaded SynchronizationContext loop, on which all app
// code and every await continuation runs. Idle = nothing queued or running, no HTTP request or background work in
// flight, for a short quiet period.
using System;
using System.Globalization;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Threading;

namespace Headless
{
    sealed class MainLoop : SynchronizationContext
    {
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(250);

        readonly BlockingCollection<(Action Action, bool Always)> queue = new BlockingCollection<(Action, bool)>();
        readonly Thread thread;
        int pending;
        volatile bool stopped;
        long lastActivity = Stopwatch.GetTimestamp();

        /// <summary>HTTP requests and background work (services, workers) still running anywhere in the process.</summary>
        internal static int Busy;

        public MainLoop()
        {
            // The phone's locale: a US phone, whose times read "6:00 AM" with a plain space.
            var locale = new CultureInfo("en-US");
            locale.DateTimeFormat.ShortTimePattern = locale.DateTimeFormat.ShortTimePattern.Replace('\u202F', ' ');
            locale.DateTimeFormat.LongTimePattern = locale.DateTimeFormat.LongTimePattern.Replace('\u202F', ' ');
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = locale;
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
            HttpWatch.Start();
        }

        /// <summary>Ends the loop's thread after what is queued (a new device state gets a new loop).</summary>
        public void Stop()
        {
            stopped = true;
            queue.CompleteAdding();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Action wrapper = () =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                };
                if (!Add(wrapper, true))
                {
                    wrapper();
                }
                done.Wait();
                if (error != null) throw error;
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Enqueue(Action action)
        {
            if (!Phone.ProcessEnded)
            {
                Add(action, false);
            }
        }

        /// <summary>Queues the action; Always runs it even if the process ends or the loop stops before its turn.</summary>
        bool Add(Action action, bool always)
        {
            Interlocked.Increment(ref pending);
            Touch();
            try
            {
                queue.Add((action, always));
                return true;
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref pending);
                return false;
            }
        }

        static void Touch(MainLoop loop) => Interlocked.Exchange(ref loop.lastActivity, Stopwatch.GetTimestamp());

        void Touch() => Touch(this);

        internal static void Activity()
        {
            var loop = Phone.Loop;
            if (loop != null) Touch(loop);
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var item in queue.GetConsumingEnumerable())
            {
                try
                {
                    if (item.Always || !Phone.ProcessEnded && !stopped)
                    {
                        item.Action();
                        if (!stopped) Display.Sync();
                    }
                }
                catch (Exception e)
                {
                    Phone.Crash(e);
                }
                finally
                {
                    Touch();
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        /// <summary>Waits until the loop is idle; false if it was still busy after the timeout.</summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            if (IsMainThread)
            {
                throw new InvalidOperationException("The main thread cannot wait for itself to become idle.");
            }
            var start = Stopwatch.GetTimestamp();
            while (true)
            {
                var now = Stopwatch.GetTimestamp();
                bool quiet = Volatile.Read(ref pending) == 0 && Volatile.Read(ref Busy) == 0
                             && Stopwatch.GetElapsedTime(Interlocked.Read(ref lastActivity), now) >= Quiet;
                // Also after the process ended: requests it had sent still reach the server.
                if (quiet)
                {
                    return true;
                }
                if (Stopwatch.GetElapsedTime(start, now) > timeout)
                {
                    Phone.Log("main loop still busy after " + timeout.TotalSeconds + " s");
                    return false;
                }
                Thread.Sleep(10);
            }
        }
    }

    /// <summary>
    /// Counts HTTP requests in flight through HttpClient's own events: a request stops once its answer has been read,
    /// just before the awaiting code is resumed, so that "idle" waits for answers.
    /// </summary>
    sealed class HttpWatch : EventListener
    {
        static HttpWatch watch;

        public static void Start()
        {
            if (Interlocked.CompareExchange(ref watch, new HttpWatch(), null) == null)
            {
                foreach (var source in EventSource.GetSources())
                {
                    watch.OnEventSourceCreated(source);
                }
            }
        }

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http" && watch != null)
            {
                EnableEvents(source, EventLevel.Informational);
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart")
            {
                Interlocked.Increment(ref MainLoop.Busy);
            }
            else if (e.EventName == "RequestStop")
            {
                if (Interlocked.Decrement(ref MainLoop.Busy) < 0) Interlocked.Increment(ref MainLoop.Busy);
                MainLoop.Activity();
            }
        }
    }
}
