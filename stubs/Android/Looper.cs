// Stands in for Android's main Looper: the one UI thread, its message queue and its SynchronizationContext.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
    public static class Looper
    {
        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        static readonly Thread MainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
        static int _pending;     // messages queued or running
        static int _operations;  // async void methods under way on the UI thread
        static long _lastActivity;

        static Looper() => MainThread.Start();

        public static bool IsMainThread => Thread.CurrentThread == MainThread;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref _pending);
            Queue.Add(action);
        }

        /// <summary>Runs the action on the UI thread and waits for it; its exception is rethrown to the caller.
        /// A UI thread that stays blocked for a minute throws TimeoutException, Android's "not responding".</summary>
        public static void Run(Action action)
        {
            if (IsMainThread) { action(); return; }
            Exception error = null;
            var done = new ManualResetEventSlim();
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            if (!done.Wait(TimeSpan.FromMinutes(1))) throw new TimeoutException("the app is not responding: its UI thread is blocked");
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Waits until no message is queued, no async void method is under way and the thread has been
        /// quiet for <paramref name="quiet"/>; gives up after <paramref name="max"/> and returns false.</summary>
        public static bool WaitIdle(TimeSpan quiet, TimeSpan max)
        {
            var end = DateTime.UtcNow + max;
            while (DateTime.UtcNow < end)
            {
                if (Volatile.Read(ref _pending) == 0 && Volatile.Read(ref _operations) == 0
                    && Environment.TickCount64 - Interlocked.Read(ref _lastActivity) >= quiet.TotalMilliseconds)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e)
                {
                    var cause = e is System.Reflection.TargetInvocationException { InnerException: { } inner } ? inner : e;
                    Console.WriteLine($"unhandled exception: {cause.GetType().Name}: {cause.Message}");
                    Console.Error.WriteLine(e);
                }
                Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);
                Interlocked.Decrement(ref _pending);
            }
        }

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref _operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref _operations);
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
