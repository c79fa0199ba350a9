// Stand-in of Android.Net: Uri (kept as its text: file, content, web, tel, package…) and the
// ConnectivityManager reporting the network the user set (Android.StandIn.Devices.Network).
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text ?? ""; }

        /// <summary>
        /// A null string gives an empty Uri here, where Android throws a NullPointerException.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        /// <summary>
        /// The parts are joined unencoded, while Android's Uri encodes them when printed, so "a b"
        /// keeps its space here.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : ""));

        public override string ToString() => text;
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public enum TransportType { Cellular = 0, Wifi = 1 }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type) { Type = type; }
        public ConnectivityType Type { get; }
        public bool IsConnected => true;
        public string ExtraInfo => Type == ConnectivityType.Wifi ? "\"" + Android.StandIn.Devices.WifiName + "\"" : "internet";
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
            t == (type == ConnectivityType.Wifi ? TransportType.Wifi : TransportType.Cellular);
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
