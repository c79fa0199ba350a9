// Stand-in of Google Maps (Android.Gms.Maps, .Model): a map fragment whose GoogleMap keeps its
// markers and camera, shows them on the screen print, and lets the user long-press a marker's
// info window (Android.StandIn.Devices.LongClickMarker).
using System;
using System.Collections.Generic;
using System.Text;

namespace Android.Gms.Maps.Model
{
    /// <summary>
    /// Unlike Play services, the constructor keeps latitude and longitude as given, where the real
    /// LatLng clamps latitude to -90..90 and wraps longitude into -180..180, and ToString prints
    /// "lat,lng" rather than the real "lat/lng: (lat,lng)".
    /// </summary>
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() => FormattableString.Invariant($"{Latitude:0.######},{Longitude:0.######}");
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal string Name;
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor { Name = Android.StandIn.Phone.ResourceName(resourceId) };
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;
        internal string Title, Snippet;
        internal BitmapDescriptor Icon;
        public MarkerOptions SetPosition(LatLng p) { Position = p; return this; }
        public MarkerOptions SetTitle(string t) { Title = t; return this; }
        public MarkerOptions SetSnippet(string s) { Snippet = s; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor i) { Icon = i; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        internal BitmapDescriptor Icon;
        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public object Tag { get; set; }
        public override string ToString() =>
            $"marker \"{Title}\"" + (Snippet != null ? $" ({Snippet})" : "") + $" @{Position}" + (Icon != null ? $" icon={Icon.Name}" : "");
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public interface IOnMapReadyCallback : Android.Runtime.IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal LatLng Target;
        internal float Zoom;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate { Target = latLng, Zoom = zoom };
    }

    /// <summary>Map type and controls only change how a real map looks; nothing reads them here.</summary>
    public class GoogleMapOptions : Java.Lang.Object
    {
        public GoogleMapOptions InvokeMapType(int type) => this;
        public GoogleMapOptions InvokeZoomControlsEnabled(bool on) => this;
        public GoogleMapOptions InvokeCompassEnabled(bool on) => this;
    }

    public class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;
        /// <summary>The map last made, for the phone's console.</summary>
        internal static GoogleMap Current { get; private set; }
        internal readonly List<Marker> Markers = new List<Marker>();
        internal CameraUpdate Camera { get; private set; }

        internal GoogleMap() { Current = this; }

        public Marker AddMarker(MarkerOptions o)
        {
            var m = new Marker { Position = o.Position, Title = o.Title, Snippet = o.Snippet, Icon = o.Icon };
            lock (Markers) Markers.Add(m);
            return m;
        }

        public void MoveCamera(CameraUpdate update) { Camera = update; }

        public class InfoWindowLongClickEventArgs : EventArgs
        {
            public InfoWindowLongClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }

        public event EventHandler<InfoWindowLongClickEventArgs> InfoWindowLongClick;

        /// <summary>The user long-presses the info window of a marker.</summary>
        internal void LongClickInfoWindow(Marker m) => InfoWindowLongClick?.Invoke(this, new InfoWindowLongClickEventArgs(m));
    }

    /// <summary>The view the map fragment shows: prints the map's camera and markers.</summary>
    public class MapView : Android.Views.View
    {
        internal GoogleMap Map;
        public MapView(Android.Content.Context context) : base(context) { }

        public override void Describe(StringBuilder sb, int depth)
        {
            if (Visibility != Android.Views.ViewStates.Visible) return;
            var pad = new string(' ', depth * 2);
            sb.Append(pad).Append("map");
            if (Map.Camera != null) sb.Append(" camera ").Append(Map.Camera.Target).Append(" zoom ").Append(Map.Camera.Zoom);
            sb.AppendLine();
            lock (Map.Markers) foreach (var m in Map.Markers) sb.Append(pad).Append("  ").AppendLine(m.ToString());
        }
    }

    public class SupportMapFragment : Android.Support.V4.App.Fragment
    {
        readonly GoogleMap map = new GoogleMap();
        /// <summary>
        /// The options are ignored, so this fragment is the same as one made with no options.
        /// </summary>
        public static SupportMapFragment NewInstance(GoogleMapOptions options) => new SupportMapFragment();

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState) =>
            new MapView(Context) { Map = map };

        /// <summary>
        /// The map is not handed over at once: the callback is posted to the phone's queue, so code
        /// after GetMapAsync runs before OnMapReady.
        /// </summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => Android.StandIn.Phone.Post(() => callback.OnMapReady(map));
    }
}
