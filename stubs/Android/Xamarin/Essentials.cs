// Stand-in of Xamarin.Essentials' Android parts the app calls: Platform, Location, Placemark and
// Map.OpenAsync, which hands a geo:/google.navigation: view intent to the phone as Essentials does.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Activity = Android.App.Activity;
using Bundle = Android.OS.Bundle;
using Intent = Android.Content.Intent;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }
        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;
        /// <summary>
        /// The body is empty here. Real Xamarin.Essentials passes the result on to any pending
        /// Permissions request, so nothing here waits on or completes a permission request.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }

    public static class Permissions { }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Placemark
    {
        public string FeatureName { get; set; }
        public string Thoroughfare { get; set; }
        public string PostalCode { get; set; }
        public string Locality { get; set; }
        public string AdminArea { get; set; }
        public string CountryName { get; set; }
    }

    public enum NavigationMode { None = 0, Driving = 3 }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            string lat = location.Latitude.ToString(CultureInfo.InvariantCulture), lng = location.Longitude.ToString(CultureInfo.InvariantCulture);
            return Open(options.NavigationMode == NavigationMode.None ? $"geo:{lat},{lng}?q={lat},{lng}" : $"google.navigation:q={lat},{lng}", options);
        }

        public static Task OpenAsync(Placemark placemark, MapLaunchOptions options)
        {
            string address = Uri.EscapeDataString($"{placemark.Thoroughfare} {placemark.Locality} {placemark.AdminArea} {placemark.PostalCode} {placemark.CountryName}");
            return Open(options.NavigationMode == NavigationMode.None ? "geo:0,0?q=" + address : "google.navigation:q=" + address, options);
        }

        static Task Open(string uri, MapLaunchOptions options)
        {
            if (options.NavigationMode == NavigationMode.None && !string.IsNullOrWhiteSpace(options.Name)) uri += "(" + Uri.EscapeDataString(options.Name) + ")";
            else if (options.NavigationMode == NavigationMode.Driving) uri += "&mode=d";
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri));
            intent.SetFlags(global::Android.Content.ActivityFlags.ClearTop | global::Android.Content.ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);
            return Task.CompletedTask;
        }
    }
}
