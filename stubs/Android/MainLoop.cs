// Stand-in for Android's main looper: the phone's one main (UI) thread, which runs a
// SynchronizationContext loop. It also tells when the app has settled: nothing queued, no HTTP request
// under way, no async void method of the app still running (unless it waits for an alert), and a short
// quiet period after the last of these.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Headless
{
    public sealed class MainLoop : SynchronizationContext, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Thread thread;
        int queued, operations, requests;
        long lastActivity;

        // Runs after each work item on the main thread (the screen keeps Appearing/Disappearing in step).
        public event Action AfterItem;

        public MainLoop()
        {
            DiagnosticListener.AllListeners.Subscribe(this);
            thread = new Thread(Run) { Name = "main", IsBackground = true };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        void Touch() => Interlocked.Exchange(ref lastActivity, clock.ElapsedMilliseconds);

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref queued);
            Touch();
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) d(state); else Invoke(() => { d(state); return 0; });
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() { Interlocked.Increment(ref operations); Touch(); }
        public override void OperationCompleted() { Interlocked.Decrement(ref operations); Touch(); }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (d, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    d(state);
                    AfterItem?.Invoke();
                }
                catch (Exception e)
                {
                    Device.Crash(e);
                }
                finally
                {
                    Interlocked.Decrement(ref queued);
                    Touch();
                }
            }
        }

        // Runs f on the main thread and waits for it; its exception goes to the caller.
        public T Invoke<T>(Func<T> f)
        {
            if (IsMainThread) return f();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { result = f(); AfterItem?.Invoke(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Invoke(Action a) => Invoke(() => { a(); return 0; });

        public bool IsBusy(bool waitingForUser) =>
            Volatile.Read(ref queued) > 0 || Volatile.Read(ref requests) > 0 || (Volatile.Read(ref operations) > 0 && !waitingForUser);

        // Waits until the app has settled (quiet for quietMs), at most maxMs.
        public void WaitIdle(Func<bool> waitingForUser, int quietMs = 400, int maxMs = 15000)
        {
            var start = clock.ElapsedMilliseconds;
            while (clock.ElapsedMilliseconds - start < maxMs)
            {
                Thread.Sleep(20);
                if (IsBusy(waitingForUser())) { Touch(); continue; }
                if (clock.ElapsedMilliseconds - Interlocked.Read(ref lastActivity) >= quietMs) return;
            }
        }

        // HttpClient's diagnostics: one Start and one Stop for each request.
        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, (name, a, b) => true);
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref requests);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref requests);
            Touch();
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
    }
}
