// Stand-in for Mono.Android (Android.App notifications): the notification manager keeps the posted
// notifications and the channels so the device can show them. Not the real platform.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    #region Enums

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1,
        Sound = 1,
        Vibrate = 2,
        Lights = 4
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2
    }

    #endregion

    #region Notification

    /// <summary>What the builder set.</summary>
    public partial class Notification : Java.Lang.Object
    {
        public int SmallIcon { get; private set; }

        public string ContentTitle { get; private set; }

        public string ContentText { get; private set; }

        public PendingIntent ContentIntent { get; private set; }

        public bool AutoCancel { get; private set; }

        public string ChannelId { get; private set; }

        public int LedArgb { get; private set; }

        public int LedOnMs { get; private set; }

        public int LedOffMs { get; private set; }

        public NotificationDefaults Defaults { get; private set; }

        public long[] Vibrate { get; private set; }

        public int Priority { get; private set; }

        public int Color { get; private set; }

        /// <summary>Posting time, milliseconds since 1970 (UTC).</summary>
        public long When { get; private set; }

        public override string ToString()
        {
            return $"\"{ContentTitle}\": \"{ContentText}\" (channel={ChannelId ?? "-"}, defaults={Defaults}, vibrate=[{string.Join(",", Vibrate ?? Array.Empty<long>())}], " +
                   $"lights=#{LedArgb:X8} {LedOnMs}/{LedOffMs} ms, priority={Priority}, color=#{Color:X8}, autoCancel={AutoCancel}, tap={ContentIntent?.Intent})";
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _n = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                _n.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon) => Set(n => n.SmallIcon = icon);

            public Builder SetContentTitle(string title) => Set(n => n.ContentTitle = title);

            public Builder SetContentText(string text) => Set(n => n.ContentText = text);

            public Builder SetContentIntent(PendingIntent intent) => Set(n => n.ContentIntent = intent);

            public Builder SetAutoCancel(bool autoCancel) => Set(n => n.AutoCancel = autoCancel);

            public Builder SetChannelId(string channelId) => Set(n => n.ChannelId = channelId);

            public Builder SetLights(int argb, int onMs, int offMs) => Set(n => { n.LedArgb = argb; n.LedOnMs = onMs; n.LedOffMs = offMs; });

            public Builder SetDefaults(NotificationDefaults defaults) => Set(n => n.Defaults = defaults);

            public Builder SetVibrate(long[] pattern) => Set(n => n.Vibrate = pattern);

            public Builder SetPriority(int priority) => Set(n => n.Priority = priority);

            public Builder SetColor(int argb) => Set(n => n.Color = argb);

            public Notification Build()
            {
                var copy = (Notification)_n.MemberwiseClone();
                copy.When = Java.Lang.JavaSystem.CurrentTimeMillis();
                return copy;
            }

            private Builder Set(Action<Notification> set)
            {
                set(_n);
                return this;
            }
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; internal set; }

        public NotificationImportance Importance { get; }
    }

    #endregion

    #region NotificationManager

    public partial class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Shared = new NotificationManager();
        private static readonly List<PostedNotification> Active = new List<PostedNotification>();
        private static readonly List<NotificationChannel> ChannelList = new List<NotificationChannel>();

        private NotificationManager()
        {
        }

        public sealed class PostedNotification
        {
            internal PostedNotification(int id, Notification notification)
            {
                Id = id;
                Notification = notification;
            }

            public int Id { get; }

            public Notification Notification { get; }
        }

        /// <summary>Host: the notifications shown in the status bar, oldest first.</summary>
        public static IReadOnlyList<PostedNotification> Posted
        {
            get
            {
                lock (Active)
                {
                    return Active.ToList();
                }
            }
        }

        /// <summary>Host: the channels the app created.</summary>
        public static IReadOnlyList<NotificationChannel> Channels
        {
            get
            {
                lock (Active)
                {
                    return ChannelList.ToList();
                }
            }
        }

        public static NotificationManager FromContext(Context context)
        {
            return context.GetSystemService(Context.NotificationService) as NotificationManager;
        }

        /// <summary>Shows the notification, replacing one with the same id. From Android 8 a notification without a created channel is not shown.</summary>
        public void Notify(int id, Notification notification)
        {
            lock (Active)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O && ChannelList.All(c => c.Id != notification.ChannelId))
                {
                    Console.Error.WriteLine($"NotificationManager: no channel found for \"{notification.ChannelId}\"; notification {id} not posted");
                    return;
                }

                Active.RemoveAll(p => p.Id == id);
                // Posting here only records the notification. Its sound, vibration and lights are
                // never played, as they would be on a device.
                Active.Add(new PostedNotification(id, notification));
            }
        }

        public void CancelAll()
        {
            lock (Active)
            {
                Active.Clear();
            }
        }

        /// <summary>Creating an existing channel again only updates its name, as on Android.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Active)
            {
                var existing = ChannelList.FirstOrDefault(c => c.Id == channel.Id);
                if (existing != null)
                {
                    // An existing channel keeps its importance here. Android also lets a
                    // re-created channel lower its importance as long as the user has not changed
                    // it.
                    existing.Name = channel.Name;
                }
                else
                {
                    ChannelList.Add(channel);
                }
            }
        }

        /// <summary>Host: the user taps notification <paramref name="id"/>: its content intent is sent and, with auto-cancel, it goes away.</summary>
        public static bool Tap(int id)
        {
            PostedNotification posted;
            lock (Active)
            {
                posted = Active.FirstOrDefault(p => p.Id == id);
                if (posted != null && posted.Notification.AutoCancel)
                {
                    Active.Remove(posted);
                }
            }

            posted?.Notification.ContentIntent?.Send();
            return posted != null;
        }
    }

    #endregion
}
