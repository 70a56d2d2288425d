using Xamarin.Essentials;

namespace App1
{
    /// <summary>
    /// Meldet, ob eine Internetverbindung besteht.
    /// </summary>
    public static class ConnectivityManager
    {
        public delegate void ConnectionStatusChangedHandler(bool connected);
        public static event ConnectionStatusChangedHandler ConnectionStatusChanged;

        static ConnectivityManager()
        {
            Connectivity.ConnectivityChanged += (sender, e) => ConnectionStatusChanged?.Invoke(e.NetworkAccess == NetworkAccess.Internet);
        }

        public static bool IsConnected
        {
            get { return Connectivity.NetworkAccess == NetworkAccess.Internet; }
        }
    }
}
