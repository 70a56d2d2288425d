// Stand-in for Xamarin.Essentials.Connectivity: the phone's network state. It starts with Internet;
// the phone's offline/online commands switch it with SetNetworkAccess, which raises ConnectivityChanged.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        internal ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess current = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess => current;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // The stand-in's switch (not in the real package): the network changes to access and, if that
        // is a change, ConnectivityChanged is raised on the caller's thread (Android raises it on the
        // main thread, so the phone calls this there).
        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (access == current) return;
            current = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
