using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using HtmlAgilityPack;
using Xamarin.Forms;

namespace App1
{
    public static class Util
    {
        /// <summary>
        /// Entfernt alle HTML-Tags, Entities werden zu Text.
        /// </summary>
        public static string StripHtml(string html)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html);
            return WebUtility.HtmlDecode(document.DocumentNode.InnerText);
        }

        /// <summary>
        /// Die eigene IPv4-Adresse des Geräts.
        /// </summary>
        public static string GetIPAddress()
        {
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            return address != null ? address.Address.ToString() : IPAddress.Loopback.ToString();
        }

        /// <summary>
        /// "#RRGGBB" einer Farbe.
        /// </summary>
        public static string ColorToHex(Color color)
        {
            return "#" + ((int)(color.R * 255)).ToString("X2") + ((int)(color.G * 255)).ToString("X2") + ((int)(color.B * 255)).ToString("X2");
        }
    }
}
