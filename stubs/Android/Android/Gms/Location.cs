// Stand-in of Google Play services location (Android.Gms.Location): the fused provider client
// that hands the fixes the user gives (Android.StandIn.Devices.GiveLocation) to the registered callbacks.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Android.Gms.Location
{
    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100, PriorityBalancedPowerAccuracy = 102;
        public int Priority { get; private set; } = PriorityBalancedPowerAccuracy;
        /// <summary>
        /// Starts at 0 here, whereas Play services' LocationRequest.create() starts at one hour;
        /// Devices raises anything under 1000 ms to 1000 ms.
        /// </summary>
        public long Interval { get; private set; }
        public long FastestInterval { get; private set; }
        public LocationRequest SetPriority(int p) { Priority = p; return this; }
        public LocationRequest SetInterval(long ms) { Interval = ms; return this; }
        /// <summary>
        /// Only stored here, whereas Play services delivers no faster than this interval.
        /// </summary>
        public LocationRequest SetFastestInterval(long ms) { FastestInterval = ms; return this; }
    }

    public class LocationResult : Java.Lang.Object
    {
        public IList<Android.Locations.Location> Locations { get; private set; }
        public static LocationResult Create(IList<Android.Locations.Location> locations) => new LocationResult { Locations = locations };
    }

    public class LocationAvailability : Java.Lang.Object
    {
        public bool IsLocationAvailable { get; internal set; }
    }

    public abstract class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result) { }
        public virtual void OnLocationAvailability(LocationAvailability locationAvailability) { }
    }

    public class FusedLocationProviderClient : Java.Lang.Object
    {
        /// <summary>
        /// The looper is ignored; callbacks run through Phone.Post rather than on the given looper.
        /// </summary>
        public Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback, Android.OS.Looper looper)
        {
            Android.StandIn.Devices.AddLocationCallback(callback, request);
            return Task.CompletedTask;
        }

        public Task RemoveLocationUpdatesAsync(LocationCallback callback)
        {
            Android.StandIn.Devices.RemoveLocationCallback(callback);
            return Task.CompletedTask;
        }

        /// <summary>The last fix; null while location is switched off, as Play services answers.</summary>
        public Task<Android.Locations.Location> GetLastLocationAsync() => Task.FromResult(Android.StandIn.Devices.GpsEnabled ? Android.StandIn.Devices.LastLocation : null);
    }

    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Android.Content.Context context) => new FusedLocationProviderClient();
    }
}
