// Stand-in for Xamarin.Azure.NotificationHubs.Android (WindowsAzure.Messaging, the legacy
// NotificationHub API): the hub keeps the registrations in memory so the device can show them.
// Not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace WindowsAzure.Messaging
{
    #region NotificationHub

    public class NotificationHub : Java.Lang.Object
    {
        private static readonly List<TemplateRegistration> Store = new List<TemplateRegistration>();
        private readonly string _path;

        /// <summary>The connection string must name an Endpoint, as the real one checks.</summary>
        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            if (string.IsNullOrWhiteSpace(notificationHubPath))
            {
                throw new ArgumentException("notificationHubPath");
            }

            if (connectionString == null || !connectionString.Split(';').Any(p => p.Trim().StartsWith("Endpoint=", StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("Endpoint was not found in connection string", nameof(connectionString));
            }

            _path = notificationHubPath;
        }

        /// <summary>Host: the registrations the hub holds, oldest first.</summary>
        public static IReadOnlyList<TemplateRegistration> Registrations
        {
            get
            {
                lock (Store)
                {
                    return Store.ToList();
                }
            }
        }

        /// <summary>Host: false makes every hub call fail as without network.</summary>
        public static bool Reachable { get; set; } = true;

        /// <summary>Removes every registration of this PNS handle on this hub.</summary>
        public void UnregisterAll(string pnsHandle)
        {
            Check(pnsHandle);
            lock (Store)
            {
                Store.RemoveAll(r => r.NotificationHubPath == _path && r.PNSHandle == pnsHandle);
            }
        }

        /// <summary>Registers (or replaces) the named template of this PNS handle with the given tags.</summary>
        public TemplateRegistration RegisterTemplate(string pnsHandle, string templateName, string template, params string[] tags)
        {
            Check(pnsHandle);
            if (string.IsNullOrWhiteSpace(templateName) || string.IsNullOrWhiteSpace(template))
            {
                throw new ArgumentException("templateName and template must not be empty");
            }

            var registration = new TemplateRegistration(_path, pnsHandle, templateName, template, tags ?? Array.Empty<string>());
            lock (Store)
            {
                Store.RemoveAll(r => r.NotificationHubPath == _path && r.PNSHandle == pnsHandle && r.TemplateName == templateName);
                Store.Add(registration);
            }

            return registration;
        }

        private static void Check(string pnsHandle)
        {
            if (string.IsNullOrWhiteSpace(pnsHandle))
            {
                throw new ArgumentException("pnsHandle");
            }

            if (!Reachable)
            {
                throw new System.IO.IOException("The notification hub cannot be reached");
            }
        }
    }

    public class TemplateRegistration : Java.Lang.Object
    {
        internal TemplateRegistration(string path, string pnsHandle, string templateName, string template, string[] tags)
        {
            NotificationHubPath = path;
            PNSHandle = pnsHandle;
            TemplateName = templateName;
            BodyTemplate = template;
            Tags = tags.ToList();
            RegistrationId = Guid.NewGuid().ToString("N");
        }

        public string RegistrationId { get; }

        public string NotificationHubPath { get; }

        public string PNSHandle { get; }

        public string TemplateName { get; }

        public string BodyTemplate { get; }

        public IList<string> Tags { get; }

        public override string ToString() => $"{TemplateName} token={PNSHandle} tags=[{string.Join(",", Tags)}] body={BodyTemplate}";
    }

    #endregion
}
