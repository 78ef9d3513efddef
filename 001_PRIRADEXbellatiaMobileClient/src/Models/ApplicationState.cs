/*
 * Keeps one app-wide offline flag. The private constructor sets it from the current connectivity
 * check, then follows ConnectivityChanged events and inverts each online value they carry.
 */
using PRIRADEX.bellatia.MobileClient.Essentials;

namespace PRIRADEX.bellatia.MobileClient.Models
{
    public class ApplicationState : NotifyProperty
    {
        private static readonly ApplicationState _instance = new ApplicationState();

        private bool _isOffline;

        private ApplicationState()
        {
            IsOffline = !EssentialsFactory.CurrentEssentials().IsOnline();

            EssentialsFactory.CurrentEssentials().ConnectivityChanged += (sender, isOnline) =>
            {
                IsOffline = !isOnline;
            };
        }

        public bool IsOffline
        {
            get { return _isOffline; }
            set { NotifyIf(_isOffline != value, () => { _isOffline = value; }, nameof(IsOffline)); }
        }

        public static void Reset()
        {
            // Forces the flag to online whatever the real connectivity is, until the next
            // connectivity event overwrites it.
            Instance.IsOffline = false;
        }

        public static ApplicationState Instance => _instance;
    }
}
