// Stand-in for Microsoft App Center (AppCenter and Crashes). Not the real library.
// Crash reporting is not rebuilt: nothing is sent anywhere. Crashes keeps every error it is asked
// to track while it is enabled, in TrackedErrors, so that the device program can show them and
// whether it is enabled.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        private static volatile bool _enabled = true;

        public static ConcurrentQueue<(Exception Exception, IDictionary<string, string> Properties)> TrackedErrors { get; } =
            new ConcurrentQueue<(Exception Exception, IDictionary<string, string> Properties)>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (_enabled)
            {
                TrackedErrors.Enqueue((exception, properties));
            }
        }

        public static Task SetEnabledAsync(bool enabled)
        {
            _enabled = enabled;
            return Task.CompletedTask;
        }

        public static Task<bool> IsEnabledAsync()
        {
            return Task.FromResult(_enabled);
        }
    }
}
