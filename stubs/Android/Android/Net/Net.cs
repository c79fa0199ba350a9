// Stand-in of Android.Net: Uri (file, content, web and other schemes as text) and the
// ConnectivityManager reporting the network the user set (Android.StandIn.Devices.Network).
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text ?? ""; }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : ""));

        public string Scheme { get { int i = text.IndexOf(':'); return i > 0 && text.IndexOfAny(new[] { '/', '?', '#' }, 0, i) < 0 ? text.Substring(0, i) : null; } }

        /// <summary>The path: for file:// the file's path, for content://authority/… the part after the authority.</summary>
        public string Path
        {
            get
            {
                var s = text.Split('?', '#')[0];
                if (Scheme != null) s = s.Substring(Scheme.Length + 1);
                if (s.StartsWith("//")) { int i = s.IndexOf('/', 2); s = i < 0 ? "" : s.Substring(i); }
                return System.Uri.UnescapeDataString(s);
            }
        }

        public string Authority { get { var s = text.Substring((Scheme?.Length ?? -1) + 1); if (!s.StartsWith("//")) return null; s = s.Substring(2); int i = s.IndexOfAny(new[] { '/', '?', '#' }); return i < 0 ? s : s.Substring(0, i); } }
        public override string ToString() => text;
        public override bool Equals(object o) => o is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1, Bluetooth = 7, Ethernet = 9 }

    public enum TransportType { Cellular = 0, Wifi = 1, Bluetooth = 2, Ethernet = 3 }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type) { Type = type; }
        public ConnectivityType Type { get; }
        public bool IsConnected => true;
        public string ExtraInfo => Type == ConnectivityType.Wifi ? "\"" + Android.StandIn.Devices.WifiName + "\"" : "internet";
        public override string ToString() => "NetworkInfo: type: " + Type + ", state: CONNECTED";
    }

    public class Network : Java.Lang.Object
    {
        internal Network(ConnectivityType type) { Type = type; }
        internal ConnectivityType Type;
    }

    public class NetworkCapabilities : Java.Lang.Object
    {
        readonly ConnectivityType type;
        internal NetworkCapabilities(ConnectivityType type) { this.type = type; }
        public bool HasTransport(TransportType t) =>
            t == (type == ConnectivityType.Wifi ? TransportType.Wifi : type == ConnectivityType.Mobile ? TransportType.Cellular : TransportType.Ethernet);
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        static ConnectivityType? Current => Android.StandIn.Devices.Network;
        public NetworkInfo ActiveNetworkInfo => Current is ConnectivityType t ? new NetworkInfo(t) : null;
        public Network ActiveNetwork => Current is ConnectivityType t ? new Network(t) : null;
        public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities(network.Type);
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
    }
}

namespace Android.Net.Wifi.Aware
{
    public class WifiAwareManager : Java.Lang.Object
    {
    }
}

namespace Android.Net.Nsd
{
    public class NsdManager : Java.Lang.Object
    {
    }
}
