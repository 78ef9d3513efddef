// The device's main thread: one thread running posted work in order, with itself as the thread's
// SynchronizationContext, so that Xamarin.Forms (Device.BeginInvokeOnMainThread, timers),
// Xamarin.Essentials' MainThread and awaits on the main thread all come back here, as on Android's
// main looper. An exception escaping a piece of work goes to Android's unhandled-exception hook and
// standard error; the loop goes on.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace PhoneDevice
{
    internal sealed class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private long _lastActivity = Environment.TickCount64;
        private volatile bool _busy;

        public MainLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        /// <summary>Runs after each piece of work (the platform brings the screen up to date).</summary>
        public Action AfterEach { get; set; }

        #region SynchronizationContext

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        private void Enqueue(Action work)
        {
            _lastActivity = Environment.TickCount64;
            _queue.Add(work);
        }

        #endregion

        #region Host

        /// <summary>Runs the function on the main thread and waits for its result; its exception is rethrown here.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (Thread.CurrentThread == _thread)
            {
                return function();
            }

            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() =>
        {
            action();
            return 0;
        });

        /// <summary>Waits until no work has been queued or run for the quiet time, at most maxMs.</summary>
        public void Settle(int quietMs = 100, int maxMs = 5000)
        {
            var end = Environment.TickCount64 + maxMs;
            while (Environment.TickCount64 < end && (_queue.Count > 0 || _busy || Environment.TickCount64 - _lastActivity < quietMs))
            {
                Thread.Sleep(10);
            }
        }

        #endregion

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                _busy = true;
                try
                {
                    work();
                    AfterEach?.Invoke();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("crash: " + e);
                    Report(e);
                }
                finally
                {
                    _lastActivity = Environment.TickCount64;
                    _busy = false;
                }
            }
        }

        /// <summary>Android's unhandled-exception path: the app's handlers hear of it; what they throw only goes to standard error.</summary>
        private static void Report(Exception e)
        {
            try
            {
                Android.Runtime.AndroidEnvironment.NotifyUnhandledException(e);
            }
            catch (Exception inner)
            {
                Console.Error.WriteLine("crash in the unhandled-exception handler: " + inner);
            }
        }
    }
}
