// Stand-in for Xamarin.Firebase.Messaging (Firebase.Messaging): the app's messaging service and the
// messages it gets. The device delivers tokens and messages through the host members below, to the
// service the app declares ([Service] + [IntentFilter] "com.google.firebase.MESSAGING_EVENT").
// Not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Firebase.Messaging
{
    #region FirebaseMessagingService

    public class FirebaseMessagingService : Android.App.Service
    {
        private const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
        private static readonly Dictionary<Type, FirebaseMessagingService> Running = new Dictionary<Type, FirebaseMessagingService>();

        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        /// <summary>Host: the registration token last delivered (null before the first).</summary>
        public static string CurrentToken { get; private set; }

        /// <summary>Host: a new registration token arrives. Returns false when the app declares no messaging service.</summary>
        public static bool DeliverNewToken(string token)
        {
            CurrentToken = token;
            var service = DeclaredService();
            service?.OnNewToken(token);
            return service != null;
        }

        /// <summary>Host: a data message arrives. Returns false when the app declares no messaging service.</summary>
        public static bool DeliverMessage(RemoteMessage message)
        {
            var service = DeclaredService();
            service?.OnMessageReceived(message);
            return service != null;
        }

        /// <summary>The declared service; it is made once and kept, as a started service stays alive.</summary>
        private static FirebaseMessagingService DeclaredService()
        {
            var type = ManifestComponents.Services(typeof(FirebaseMessagingService))
                .Where(s => s.Actions.Contains(MessagingEvent))
                .Select(s => s.Type)
                .FirstOrDefault();

            if (type == null)
            {
                return null;
            }

            lock (Running)
            {
                if (!Running.TryGetValue(type, out var service))
                {
                    Running[type] = service = (FirebaseMessagingService)Activator.CreateInstance(type);
                }

                return service;
            }
        }
    }

    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>The current registration token; the first call on a new install makes one and hands it to the service, as Firebase does.</summary>
        public System.Threading.Tasks.Task<string> GetToken()
        {
            if (FirebaseMessagingService.CurrentToken == null)
            {
                FirebaseMessagingService.DeliverNewToken(Guid.NewGuid().ToString("N"));
            }

            return System.Threading.Tasks.Task.FromResult(FirebaseMessagingService.CurrentToken);
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        /// <summary>Host: a message carrying the given data payload.</summary>
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data == null ? new Dictionary<string, string>() : new Dictionary<string, string>(data);
        }

        public IDictionary<string, string> Data { get; }
    }

    #endregion
}
