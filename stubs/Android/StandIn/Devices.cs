// Stand-in of the phone's devices: GPS, the barcode scanners (Zebra hard trigger, ZXing camera),
// network, Bluetooth, SIM/SMS and the map. The console and the tests give the user's input here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Gms.Location;
using Android.Net;

namespace Android.StandIn
{
    public static class Devices
    {
        // ---- system services (Context.GetSystemService) ----
        static readonly Dictionary<string, object> services = new Dictionary<string, object>
        {
            ["location"] = new Android.Locations.LocationManager(),
            ["connectivity"] = new ConnectivityManager(),
            ["phone"] = new Android.Telephony.TelephonyManager(),
            ["bluetooth"] = new Android.Bluetooth.BluetoothManager(),
        };

        /// <summary>The service of this area for a Context.*Service name, or null.</summary>
        public static object SystemService(string name) => name != null && services.TryGetValue(name, out var s) ? s : null;

        // ---- GPS ----
        static readonly Dictionary<LocationCallback, System.Threading.Timer> callbacks = new Dictionary<LocationCallback, System.Threading.Timer>();
        static Android.Locations.Location last;

        static bool gpsOn = true;

        /// <summary>Location switched on in the settings (the GPS provider is enabled); the
        /// registered callbacks hear of a change through OnLocationAvailability.</summary>
        public static bool GpsEnabled
        {
            get => gpsOn;
            set
            {
                if (gpsOn == value) return;
                gpsOn = value;
                LocationCallback[] all;
                lock (callbacks) all = callbacks.Keys.ToArray();
                foreach (var cb in all) Phone.Post(() => cb.OnLocationAvailability(new LocationAvailability { IsLocationAvailable = value }));
            }
        }

        /// <summary>While true, the provider repeats the last fix at each request's interval, as a
        /// phone standing at that place does; false: only the fixes given are delivered.</summary>
        public static bool RepeatFixes { get; set; } = true;

        /// <summary>How far the phone's clock runs ahead of the true time the satellites give (negative: behind);
        /// the fixes carry the true time.</summary>
        public static TimeSpan ClockError { get; set; }

        public static Android.Locations.Location LastLocation { get { lock (callbacks) return last == null ? null : Fix(last); } }

        static Android.Locations.Location Fix(Android.Locations.Location l) => new Android.Locations.Location(l.Provider)
        {
            Latitude = l.Latitude, Longitude = l.Longitude, Altitude = l.Altitude, Accuracy = l.Accuracy, Speed = l.Speed,
            Time = DateTimeOffset.UtcNow.Subtract(ClockError).ToUnixTimeMilliseconds()
        };

        static void Deliver(LocationCallback cb)
        {
            var fix = GpsEnabled ? LastLocation : null;
            if (fix != null) Phone.Post(() => cb.OnLocationResult(LocationResult.Create(new List<Android.Locations.Location> { fix })));
        }

        internal static void AddLocationCallback(LocationCallback cb, LocationRequest request)
        {
            long ms = Math.Max(1000, request.Interval);
            lock (callbacks)
            {
                if (callbacks.Remove(cb, out var old)) old.Dispose();
                callbacks[cb] = new System.Threading.Timer(_ => { if (RepeatFixes) Deliver(cb); }, null, ms, ms);
            }
            bool on = GpsEnabled;
            Phone.Post(() => cb.OnLocationAvailability(new LocationAvailability { IsLocationAvailable = on }));
        }

        internal static void RemoveLocationCallback(LocationCallback cb)
        {
            lock (callbacks) if (cb != null && callbacks.Remove(cb, out var t)) t.Dispose();
        }

        /// <summary>The app's process died: what it had asked of the devices goes with it.</summary>
        public static void AppKilled()
        {
            lock (callbacks) { foreach (var t in callbacks.Values) t.Dispose(); callbacks.Clear(); }
            cameraScan = null;
            camera = gallery = null;
            ZebraScanner = null;
        }

        /// <summary>The phone gets a fix (speed in m/s): each registered fused-location callback
        /// receives it <paramref name="times"/> times at once (and again at its interval while
        /// RepeatFixes). Returns how many callbacks got it.</summary>
        public static int GiveLocation(double latitude, double longitude, float accuracy = 5, float speed = 0, double altitude = 0, int times = 1)
        {
            LocationCallback[] targets;
            lock (callbacks)
            {
                last = new Android.Locations.Location("fused") { Latitude = latitude, Longitude = longitude, Accuracy = accuracy, Speed = speed, Altitude = altitude };
                targets = GpsEnabled ? callbacks.Keys.ToArray() : new LocationCallback[0];
            }
            for (int i = 0; i < times; i++) foreach (var cb in targets) Deliver(cb);
            return targets.Length;
        }

        // ---- barcode scanners ----
        /// <summary>The Zebra scanner while it is enabled (a Zebra phone, Build.Brand "Zebra").</summary>
        public static Symbol.XamarinEMDK.Barcode.Scanner ZebraScanner { get; internal set; }

        const string DataWedge = "com.symbol.datawedge";

        /// <summary>A Zebra phone: its brand says so (the app looks at it when MainActivity is
        /// created) and Zebra's DataWedge app is installed. Set by SPEDICE_BRAND=Zebra at boot.</summary>
        public static bool Zebra
        {
            get => Android.OS.Build.Brand.ToUpper().Contains("ZEBRA");
            set
            {
                Android.OS.Build.Brand = value ? "Zebra" : "StandIn";
                lock (Phone.InstalledApps) if (value) Phone.InstalledApps[DataWedge] = "8.2"; else Phone.InstalledApps.Remove(DataWedge);
            }
        }

        /// <summary>DataWedge (the scanner's keyboard wedge) is on until an app switches it off by its API intent.</summary>
        public static bool DataWedgeEnabled { get; private set; } = true;

        static void DataWedgeApi(Android.Content.Intent i)
        {
            if (i.Action != DataWedge + ".api.ACTION" || !Zebra || !(i.Extras?.Raw(DataWedge + ".api.ENABLE_DATAWEDGE") is bool on)) return;
            DataWedgeEnabled = on;
            Phone.Print("[DataWedge " + (on ? "enabled]" : "disabled]"));
        }

        static TaskCompletionSource<ZXing.Result> cameraScan;
        static ZXing.Mobile.MobileBarcodeScanner cameraScanner;

        /// <summary>True while the ZXing camera scanner is open.</summary>
        public static bool CameraScanOpen => cameraScan != null;

        internal static Task<ZXing.Result> StartCameraScan(ZXing.Mobile.MobileBarcodeScanner scanner)
        {
            cameraScan?.TrySetResult(null);
            cameraScan = new TaskCompletionSource<ZXing.Result>();
            cameraScanner = scanner;
            Phone.Print("[camera scanner open] " + scanner.TopText + " / " + scanner.BottomText);
            // The scanner's own activity covers the app until a code is read or the user backs out.
            Phone.CurrentActivity?.StartActivityForResult(new Android.Content.Intent(ScanAction), 0x5CA0);
            return cameraScan.Task;
        }

        static void FinishCameraScan(ZXing.Result result)
        {
            var t = cameraScan;
            cameraScan = null;
            cameraScanner = null;
            Phone.Invoke(() => t.TrySetResult(result));   // the app's await goes on on the UI thread
            Phone.BringToFront();
        }

        const string ScanAction = "zxing.mobile.SCAN";

        /// <summary>The user backs out of the camera scanner: Scan() returns null.</summary>
        public static bool CancelCameraScan()
        {
            if (cameraScan == null) return false;
            FinishCameraScan(null);
            return true;
        }

        /// <summary>The user scans a code: the open camera scanner takes it, else the Zebra scanner
        /// if a read is pending. Returns which one took it, or null if nothing was scanning.</summary>
        public static string Scan(string code)
        {
            if (cameraScan != null)
            {
                FinishCameraScan(new ZXing.Result(code, Encoding.UTF8.GetBytes(code), new ZXing.ResultPoint[0], ZXing.BarcodeFormat.CODE_128));
                return "camera";
            }
            return ZebraScanner?.Deliver(code) == true ? "zebra" : null;
        }

        // ---- network, Bluetooth, SIM ----
        /// <summary>The active network: Wifi, Mobile, or null when offline (as Android reports it).</summary>
        public static ConnectivityType? Network { get; set; } = ConnectivityType.Wifi;
        public static string WifiName { get; set; } = "Depo";
        public static bool BluetoothOn { get; set; } = true;
        public static string PhoneNumber { get; set; } = System.Environment.GetEnvironmentVariable("SPEDICE_PHONE_NUMBER") ?? "+420777123456";
        public static string AndroidId { get; set; } = System.Environment.GetEnvironmentVariable("SPEDICE_ANDROID_ID") ?? "5e3d1c0a9b8f7e62";

        // ---- SMS ----
        public class Sms
        {
            public string To, Text;
            public DateTime Time;
            public override string ToString() => $"SMS to {To}: {Text}";
        }

        public static readonly List<Sms> SentSms = new List<Sms>();

        /// <summary>Result the network gives for the next texts: Ok, or an SmsResultError value.</summary>
        public static int SmsResult { get; set; } = (int)Android.App.Result.Ok;

        internal static void SendSms(string to, string text, IList<Android.App.PendingIntent> sent, IList<Android.App.PendingIntent> delivered)
        {
            var sms = new Sms { To = to, Text = text, Time = DateTime.Now };
            lock (SentSms) SentSms.Add(sms);
            Phone.Print("sent " + sms);
            int code = SmsResult;
            Phone.Post(() =>
            {
                foreach (var pi in sent ?? new List<Android.App.PendingIntent>()) pi?.Send(Android.App.Application.Context, (Android.App.Result)code, null);
                if (code == (int)Android.App.Result.Ok)
                    foreach (var pi in delivered ?? new List<Android.App.PendingIntent>()) pi?.Send(Android.App.Application.Context, Android.App.Result.Ok, null);
            });
        }

        // ---- map ----
        /// <summary>The user long-presses the info window of the shown map's marker with this title.</summary>
        public static bool LongClickMarker(string title)
        {
            var map = Android.Gms.Maps.GoogleMap.Current;
            Android.Gms.Maps.Model.Marker m;
            if (map == null) return false;
            lock (map.Markers) m = map.Markers.FirstOrDefault(x => x.Title == title) ?? map.Markers.FirstOrDefault(x => x.Title != null && x.Title.StartsWith(title));
            if (m == null) return false;
            Phone.Invoke(() => map.LongClickInfoWindow(m));
            return true;
        }

        // ---- the camera and gallery apps (Phone.ExternalApps) ----
        class Request { public Android.App.Activity Caller; public int Code; public string Output; public DateTime Opened = DateTime.Now; }
        static Request camera, gallery, battery;

        /// <summary>The phone boots with its other apps installed: camera, gallery, battery settings, ZXing scanner screen, mPOS.</summary>
#pragma warning disable CA2255
        [System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
        internal static void Install()
        {
            Phone.ExternalApps.Add(TakeIntent);
            Phone.ExternalReceivers.Add(DataWedgeApi);
            Zebra = Zebra;   // a Zebra (SPEDICE_BRAND) comes with DataWedge
            Mpos.Install();
        }

        static bool TakeIntent(Android.Content.Intent intent, Android.App.Activity caller, int requestCode)
        {
            if (intent.Action == ScanAction) return true;
            var target = intent.Action == Android.Content.Intent.ActionChooser
                ? intent.GetParcelableExtra(Android.Content.Intent.ExtraIntent) as Android.Content.Intent ?? intent : intent;
            if (target.Action == Android.Provider.MediaStore.ActionImageCapture && caller != null)
            {
                var output = target.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput)?.ToString();
                camera = new Request { Caller = caller, Code = requestCode, Output = output == null ? null : Phone.ContentPath(output) };
                Phone.Print("[camera open] the photo goes to " + (camera.Output ?? "(no output)"));
                return true;
            }
            if (target.Action == "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS" && caller != null)
            {
                battery = new Request { Caller = caller, Code = requestCode, Output = target.Data?.ToString().Replace("package:", "") };
                Phone.Print("[battery request] let " + battery.Output + " run in the background? (battery allow|deny)");
                return true;
            }
            if (target.Action == Android.Content.Intent.ActionGetContent && (target.Type ?? "").StartsWith("image") && caller != null)
            {
                gallery = new Request { Caller = caller, Code = requestCode };
                Phone.Print("[gallery open] choose a picture");
                return true;
            }
            return false;
        }

        /// <summary>The user takes the photo in the open camera app: a JPEG is written to the
        /// intent's output and the app gets Ok. Returns the file, or null if no camera is open.</summary>
        public static string TakePhoto(string text = null)
        {
            var r = camera;
            if (r == null) return null;
            // A shot takes the camera a moment: not within the second it opened in (the app names its photos by the second).
            var busy = r.Opened.AddSeconds(1.05) - DateTime.Now;
            if (busy > TimeSpan.Zero) System.Threading.Thread.Sleep(busy);
            camera = null;
            if (r.Output != null)
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(r.Output));
                System.IO.File.WriteAllBytes(r.Output, Picture(text ?? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            }
            Phone.DeliverResult(r.Caller, r.Code, Android.App.Result.Ok, null);
            return r.Output ?? "";
        }

        /// <summary>The user picks a picture file in the gallery (null: a new photo is made in Pictures).</summary>
        public static string PickPicture(string path = null)
        {
            var r = gallery;
            if (r == null) return null;
            gallery = null;
            if (path == null)
            {
                path = System.IO.Path.Combine(Phone.DataDir, "Pictures", "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg");
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                System.IO.File.WriteAllBytes(path, Picture(System.IO.Path.GetFileName(path)));
            }
            var uri = Phone.AddMedia(path);
            Phone.DeliverResult(r.Caller, r.Code, Android.App.Result.Ok, new Android.Content.Intent().SetData(Android.Net.Uri.Parse(uri)));
            return uri;
        }

        /// <summary>The user backs out of the open camera or gallery: the app gets Canceled.</summary>
        public static bool CancelPicture()
        {
            var r = camera ?? gallery;
            if (r == null) return false;
            camera = gallery = null;
            Phone.DeliverResult(r.Caller, r.Code, Android.App.Result.Canceled, null);
            return true;
        }

        /// <summary>The user answers the system's battery-optimisation request: allowing exempts the package and
        /// the app gets Ok, denying (or Back) gives Canceled. False if no request is open.</summary>
        public static bool AnswerBatteryRequest(bool allow)
        {
            var r = battery;
            if (r == null) return false;
            battery = null;
            if (allow) lock (Phone.BatteryOptimizationExempt) Phone.BatteryOptimizationExempt.Add(r.Output);
            Phone.DeliverResult(r.Caller, r.Code, allow ? Android.App.Result.Ok : Android.App.Result.Canceled, null);
            return true;
        }

        /// <summary>A real JPEG of a parcel with a label, 4000x3000 as a phone camera's 12 MP (drawn on a 1280x960 plan).</summary>
        static byte[] Picture(string label)
        {
            using var bmp = new SkiaSharp.SKBitmap(4000, 3000);
            using (var c = new SkiaSharp.SKCanvas(bmp))
            using (var p = new SkiaSharp.SKPaint { IsAntialias = true })
            {
                c.Scale(4000 / 1280f);
                c.Clear(new SkiaSharp.SKColor(0x70, 0x80, 0x90));
                p.Color = new SkiaSharp.SKColor(0xC8, 0x9B, 0x5A);
                c.DrawRect(320, 220, 640, 520, p);
                p.Color = SkiaSharp.SKColors.White;
                c.DrawRect(420, 320, 440, 160, p);
                p.Color = SkiaSharp.SKColors.Black;
                for (int i = 0; i < 40; i++) c.DrawRect(450 + i * 9, 350, i % 3 == 0 ? 5 : 2, 70, p);
                using var font = new SkiaSharp.SKFont { Size = 22 };
                c.DrawText(label, 450, 455, SkiaSharp.SKTextAlign.Left, font, p);
            }
            using var data = bmp.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 85);
            return data.ToArray();
        }

        /// <summary>What the devices show on the screen print (camera scanner, camera, gallery).</summary>
        public static void Describe(StringBuilder sb)
        {
            var s = cameraScanner;
            if (cameraScan != null) sb.AppendLine("[camera scanner open] " + s?.TopText + " / " + s?.BottomText + " (scan a code or cancel)");
            if (camera != null) sb.AppendLine("[camera open] take the photo or cancel");
            if (gallery != null) sb.AppendLine("[gallery open] pick a picture or cancel");
            Mpos.Describe(sb);
        }
    }
}
