// Stand-in for Mono.Android (Android.Runtime): the unhandled-exception hook and binding attributes.
// Not the real platform.
using System;

namespace Android.Runtime
{
    #region AndroidEnvironment

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>
        /// Host: reports an exception that escaped a callback the device ran (Android's unhandled
        /// exception path). Returns true when a handler marked it handled.
        /// </summary>
        public static bool NotifyUnhandledException(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    #endregion
}
