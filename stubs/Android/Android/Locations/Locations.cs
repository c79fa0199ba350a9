// Stand-in of Android.Locations: the Location fix and the LocationManager's provider list.
using System.Collections.Generic;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; }
        public float Speed { get; set; }
        public long Time { get; set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps", NetworkProvider = "network", PassiveProvider = "passive";

        public IList<string> GetProviders(bool enabledOnly) =>
            !enabledOnly || Android.StandIn.Devices.GpsEnabled
                ? new List<string> { PassiveProvider, NetworkProvider, GpsProvider }
                : new List<string> { PassiveProvider };
    }
}
