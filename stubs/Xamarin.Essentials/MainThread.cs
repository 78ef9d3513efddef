// Stand-in for Xamarin.Essentials: MainThread. Not the real library.
// The device program's main loop is the main thread: work is posted to MainContext, which the
// device sets (or Platform.Init takes from the thread it runs on). Without one, and on the main
// thread itself, the work runs at once.
using System;
using System.Threading;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static SynchronizationContext MainContext { get; set; }

        public static void BeginInvokeOnMainThread(Action action)
        {
            var context = MainContext;
            if (context == null || SynchronizationContext.Current == context)
            {
                action();
            }
            else
            {
                context.Post(_ => action(), null);
            }
        }
    }
}
