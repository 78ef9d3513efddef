// Stand-in for Mono.Android (Android.App.PendingIntent, AlarmManager): pending intents live in one
// table as in the system, the alarm manager keeps the alarms, and the device rings them.
// Not the real platform.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
    #region PendingIntent

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x02000000,
        Immutable = 0x04000000,
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
        OneShot = 0x40000000
    }

    public sealed partial class PendingIntent : Java.Lang.Object
    {
        private static readonly List<PendingIntent> Table = new List<PendingIntent>();

        private PendingIntent(bool isBroadcast, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            IsBroadcast = isBroadcast;
            RequestCode = requestCode;
            Intent = intent;
            Flags = flags;
        }

        public bool IsActivity => !IsBroadcast;

        public bool IsBroadcast { get; }

        /// <summary>Host: the request code it was made with.</summary>
        public int RequestCode { get; }

        /// <summary>Host: the intent it sends.</summary>
        public Intent Intent { get; private set; }

        /// <summary>Host: the flags it was made with.</summary>
        public PendingIntentFlags Flags { get; }

        public bool IsCanceled { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);

        /// <summary>
        /// Returns the live pending intent of the same kind, request code and equal intent
        /// (Intent.FilterEquals) or makes one; UpdateCurrent replaces its extras, CancelCurrent
        /// replaces it, NoCreate returns null instead of making one.
        /// </summary>
        private static PendingIntent Get(bool isBroadcast, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Table)
            {
                var existing = Table.FirstOrDefault(p => p.IsBroadcast == isBroadcast && p.RequestCode == requestCode && p.Intent.FilterEquals(intent));
                if (existing != null && (flags & PendingIntentFlags.CancelCurrent) != 0)
                {
                    existing.Cancel();
                    existing = null;
                }

                if (existing != null)
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                    {
                        existing.Intent = new Intent(intent);
                    }

                    return existing;
                }

                if ((flags & PendingIntentFlags.NoCreate) != 0)
                {
                    return null;
                }

                var created = new PendingIntent(isBroadcast, requestCode, new Intent(intent), flags);
                Table.Add(created);
                return created;
            }
        }

        public void Cancel()
        {
            lock (Table)
            {
                IsCanceled = true;
                Table.Remove(this);
            }
        }

        /// <summary>Performs the operation: a broadcast is sent, an activity is started (in a new task).</summary>
        public void Send()
        {
            if (IsCanceled)
            {
                throw new CanceledException();
            }

            if ((Flags & PendingIntentFlags.OneShot) != 0)
            {
                Cancel();
            }

            var intent = new Intent(Intent);
            if (IsBroadcast)
            {
                Application.Context.SendBroadcast(intent);
            }
            else
            {
                Application.Context.StartActivity(intent.AddFlags(ActivityFlags.NewTask));
            }
        }

        /// <summary>Equal when of the same kind, request code and an equal intent.</summary>
        public override bool Equals(object obj)
        {
            return obj is PendingIntent other && other.IsBroadcast == IsBroadcast && other.RequestCode == RequestCode && other.Intent.FilterEquals(Intent);
        }

        public override int GetHashCode() => HashCode.Combine(IsBroadcast, RequestCode, Intent.Action, Intent.ComponentType);

        public override string ToString() => $"PendingIntent {{ {(IsBroadcast ? "broadcast" : "activity")} #{RequestCode} {Intent} }}";

        public class CanceledException : Exception
        {
            public CanceledException() : base("The PendingIntent was cancelled")
            {
            }
        }
    }

    #endregion

    #region AlarmManager

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }

    public partial class AlarmManager : Java.Lang.Object
    {
        internal static readonly AlarmManager Shared = new AlarmManager();
        private static readonly List<Alarm> Pending = new List<Alarm>();

        private AlarmManager()
        {
        }

        public sealed class Alarm
        {
            internal Alarm(AlarmType type, long triggerAtMillis, PendingIntent operation)
            {
                Type = type;
                TriggerAtMillis = triggerAtMillis;
                Operation = operation;
            }

            public AlarmType Type { get; }

            /// <summary>Wall clock (Rtc types: ms since 1970 UTC) or ms since boot (ElapsedRealtime types).</summary>
            public long TriggerAtMillis { get; }

            public PendingIntent Operation { get; }

            public bool IsDue => TriggerAtMillis <= (Type == AlarmType.Rtc || Type == AlarmType.RtcWakeup ? Java.Lang.JavaSystem.CurrentTimeMillis() : Environment.TickCount64);

            public override string ToString()
            {
                var when = Type == AlarmType.Rtc || Type == AlarmType.RtcWakeup
                    ? DateTimeOffset.FromUnixTimeMilliseconds(TriggerAtMillis).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")
                    : TriggerAtMillis + " ms after boot";
                return $"{when} {Type} {Operation}";
            }
        }

        /// <summary>Host: the alarms set, by trigger time.</summary>
        public static IReadOnlyList<Alarm> Alarms
        {
            get
            {
                lock (Pending)
                {
                    return Pending.OrderBy(a => a.TriggerAtMillis).ToList();
                }
            }
        }

        /// <summary>Sets an alarm; one already set with an equal pending intent is replaced.</summary>
        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (Pending)
            {
                Pending.RemoveAll(a => a.Operation.Equals(operation));
                Pending.Add(new Alarm(type, triggerAtMillis, operation));
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (Pending)
            {
                Pending.RemoveAll(a => a.Operation.Equals(operation));
            }
        }

        /// <summary>Host: a reboot drops every alarm set, as Android does.</summary>
        public static void Reboot()
        {
            lock (Pending)
            {
                Pending.Clear();
            }
        }

        /// <summary>
        /// Host: rings the alarms whose time has come (or all of them): each is removed and its
        /// pending intent sent, on the calling thread. Returns the alarms rung.
        /// </summary>
        public static IReadOnlyList<Alarm> Ring(bool onlyDue)
        {
            List<Alarm> ringing;
            lock (Pending)
            {
                ringing = Pending.Where(a => !onlyDue || a.IsDue).OrderBy(a => a.TriggerAtMillis).ToList();
                Pending.RemoveAll(ringing.Contains);
            }

            foreach (var alarm in ringing)
            {
                try
                {
                    alarm.Operation.Send();
                }
                catch (PendingIntent.CanceledException)
                {
                    // A cancelled operation is dropped, as Android drops it.
                }
            }

            return ringing;
        }
    }

    #endregion
}
