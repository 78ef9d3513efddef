// Stand-in for Xamarin.Essentials: Connectivity. Not the real library.
// The device is online (Internet) until the device program calls SetNetworkAccess; a change
// raises ConnectivityChanged as a phone's network change does.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        private static volatile NetworkAccess _networkAccess = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess => _networkAccess;

        /// <summary>
        /// Called by the device program to switch the network off or on; setting the current
        /// value again raises nothing.
        /// </summary>
        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (_networkAccess == access)
            {
                return;
            }

            _networkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
