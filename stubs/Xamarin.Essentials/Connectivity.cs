// Stand-in for Xamarin.Essentials Connectivity (the served package throws off a phone). The
// network is up unless a test or the phone host sets NetworkAccess, which raises ConnectivityChanged.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess access = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>The current network state; setting a different value raises ConnectivityChanged.</summary>
        public static NetworkAccess NetworkAccess
        {
            get => access;
            set
            {
                if (access == value)
                    return;
                access = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
        }
    }
}
