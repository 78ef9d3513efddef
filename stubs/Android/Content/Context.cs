// Stand-in for Mono.Android (Android.Content): Context, ContextWrapper, broadcast receivers and the
// restrictions manager. Every context shares one device: one set of system services, one list of
// registered receivers and one list of started activities. Not the real platform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    #region Context

    public abstract partial class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string RestrictionsService = "restrictions";

        private static readonly object Gate = new object();
        private static readonly List<(Context Owner, BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        private static readonly List<Intent> Started = new List<Intent>();

        /// <summary>Host: every intent passed to StartActivity, oldest first.</summary>
        public static IReadOnlyList<Intent> StartedActivities
        {
            get
            {
                lock (Gate)
                {
                    return Started.ToList();
                }
            }
        }

        /// <summary>Host: raised after StartActivity recorded an intent, so the device can show the activity.</summary>
        public static event Action<Intent> ActivityStarted;

        public virtual string PackageName => PackageManager.Manifest.PackageName;

        public virtual PackageManager PackageManager => PackageManager.Shared;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case AlarmService:
                    return AlarmManager.Shared;
                case NotificationService:
                    return NotificationManager.Shared;
                case RestrictionsService:
                    return RestrictionsManager.Shared;
                default:
                    return null;
            }
        }

        /// <summary>Records the intent. An explicit component must be an activity of the app.</summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }

            if (intent.ComponentType != null && !typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                throw new ActivityNotFoundException($"Unable to find explicit activity class {intent.ComponentType.FullName}");
            }

            var copy = new Intent(intent);

            lock (Gate)
            {
                Started.Add(copy);
            }

            ActivityStarted?.Invoke(copy);
        }

        /// <summary>Registers a dynamic receiver; returns null (no sticky broadcast).</summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Gate)
            {
                Receivers.Add((this, receiver, filter));
            }

            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Gate)
            {
                if (Receivers.RemoveAll(r => ReferenceEquals(r.Receiver, receiver)) == 0)
                {
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>
        /// Delivers the intent, on the calling thread, to the matching registered receivers and to the
        /// matching receivers the app declares ([BroadcastReceiver] + [IntentFilter]); an intent with an
        /// explicit component goes to that declared receiver only.
        /// </summary>
        public virtual void SendBroadcast(Intent intent)
        {
            var targets = new List<(Context, BroadcastReceiver)>();

            if (intent.ComponentType != null)
            {
                if (ManifestComponents.Receivers().Any(r => r.Type == intent.ComponentType))
                {
                    targets.Add((Application.Context, (BroadcastReceiver)Activator.CreateInstance(intent.ComponentType)));
                }
            }
            else
            {
                lock (Gate)
                {
                    targets.AddRange(Receivers.Where(r => r.Filter.MatchAction(intent.Action)).Select(r => (r.Owner, r.Receiver)));
                }

                if ((intent.Flags & ActivityFlags.ReceiverRegisteredOnly) == 0)
                {
                    targets.AddRange(ManifestComponents.Receivers()
                        .Where(r => r.Actions.Contains(intent.Action))
                        .Select(r => (Application.Context, (BroadcastReceiver)Activator.CreateInstance(r.Type))));
                }
            }

            foreach (var (context, receiver) in targets)
            {
                receiver.OnReceive(context, new Intent(intent));
            }
        }
    }

    public partial class ContextWrapper : Context
    {
    }

    #endregion

    #region Manifest components

    /// <summary>The components the app declares by attribute, read from the loaded assemblies (as the manifest would list them).</summary>
    internal static class ManifestComponents
    {
        private static readonly Dictionary<Assembly, Type[]> TypesByAssembly = new Dictionary<Assembly, Type[]>();

        public static IEnumerable<(Type Type, string[] Actions)> Receivers()
        {
            return Declared(typeof(BroadcastReceiver), t => t.GetCustomAttribute<BroadcastReceiverAttribute>() is { Enabled: true });
        }

        public static IEnumerable<(Type Type, string[] Actions)> Services(Type baseType)
        {
            return Declared(baseType, t => t.GetCustomAttribute<ServiceAttribute>() != null);
        }

        private static IEnumerable<(Type Type, string[] Actions)> Declared(Type baseType, Func<Type, bool> declared)
        {
            var package = PackageManager.Manifest.PackageName;

            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(TypesOf)
                .Where(t => t.IsClass && !t.IsAbstract && baseType.IsAssignableFrom(t) && declared(t))
                .Select(t => (t, t.GetCustomAttributes<IntentFilterAttribute>()
                    .SelectMany(f => f.Actions ?? Array.Empty<string>())
                    .Select(a => a.Replace("@PACKAGE_NAME@", package))
                    .ToArray()));
        }

        private static Type[] TypesOf(Assembly assembly)
        {
            lock (TypesByAssembly)
            {
                if (!TypesByAssembly.TryGetValue(assembly, out var types))
                {
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(t => t != null).ToArray();
                    }

                    TypesByAssembly[assembly] = types;
                }

                return types;
            }
        }
    }

    #endregion

    #region Broadcast receivers

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        /// <summary>Keeps the broadcast open after OnReceive returns, until Finish.</summary>
        public PendingResult GoAsync() => new PendingResult();

        public class PendingResult : Java.Lang.Object
        {
            public void Finish()
            {
            }
        }
    }

    /// <summary>Declares a receiver in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        private bool? _enabled;

        public bool Enabled
        {
            get => _enabled ?? true;
            set => _enabled = value;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        public bool MatchAction(string action) => action != null && _actions.Contains(action);
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    #endregion

    #region RestrictionsManager

    /// <summary>Managed configuration (app restrictions) as the device management sets it.</summary>
    public partial class RestrictionsManager : Java.Lang.Object
    {
        internal static readonly RestrictionsManager Shared = new RestrictionsManager();
        private static Bundle _restrictions = new Bundle();

        private RestrictionsManager()
        {
        }

        /// <summary>A copy of the current restrictions; empty when none are set.</summary>
        public Bundle ApplicationRestrictions
        {
            get
            {
                lock (Shared)
                {
                    return new Bundle(_restrictions);
                }
            }
        }

        /// <summary>
        /// Host: replaces the restrictions (null clears them). As on Android, the device then
        /// broadcasts Intent.ActionApplicationRestrictionsChanged to the registered receivers.
        /// </summary>
        public static void SetApplicationRestrictions(Bundle restrictions)
        {
            lock (Shared)
            {
                _restrictions = restrictions == null ? new Bundle() : new Bundle(restrictions);
            }
        }
    }

    #endregion
}
