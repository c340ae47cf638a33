// Stand-in for Android.OS: Bundle, Build, Message, and the main Looper. The Looper is the
// phone's UI thread: one thread that runs posted actions in order, with a SynchronizationContext
// so that awaits started on it resume on it, as on Android.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        R = 30,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; } = BuildVersionCodes.R;
        }
    }

    public class Message
    {
        /// <summary>Run by SendToTarget (the target handler of the message).</summary>
        internal Action<Message> Target;

        public object Obj { get; set; }

        public void SendToTarget()
        {
            Target?.Invoke(this);
        }
    }

    /// <summary>
    /// The main thread. Post queues an action; Run/RunAsync run one and wait for it. An exception
    /// thrown on the main thread (also from an async void method) is the app's crash: it is
    /// printed and posted to the phone's screen as a "crash" event, and the loop goes on.
    /// </summary>
    public sealed class Looper
    {
        private static readonly Lazy<Looper> _main = new Lazy<Looper>(() => new Looper());
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private int _pending;
        private int _operations;

        public static Looper MainLooper => _main.Value;

        private Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        /// <summary>True when nothing is queued or running.</summary>
        public bool IsIdle => Volatile.Read(ref _pending) == 0;

        /// <summary>Async void methods started on the main thread that have not finished yet.</summary>
        public int PendingOperations => Volatile.Read(ref _operations);

        public void Post(Action action)
        {
            Interlocked.Increment(ref _pending);
            _queue.Add(action);
        }

        public Task RunAsync(Action action)
        {
            return RunAsync(() => { action(); return true; });
        }

        public Task<T> RunAsync<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>Runs the action on the main thread and waits for it (inline when already there).</summary>
        public void Run(Action action)
        {
            if (IsCurrentThread)
            {
                action();
            }
            else
            {
                RunAsync(action).GetAwaiter().GetResult();
            }
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.WriteLine("FATAL EXCEPTION: main\n" + e);
                    Android.StandIn.Phone.Post("crash", e.GetType().Name + ": " + e.Message);
                }
                finally
                {
                    Interlocked.Decrement(ref _pending);
                }
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _looper.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                _looper.Run(() => d(state));
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref _looper._operations);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _looper._operations);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
