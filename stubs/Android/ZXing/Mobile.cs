// Stand-in of ZXing.Net.Mobile (ZXing.Mobile): the camera barcode scanner; a scan waits until
// the user scans a code (Android.StandIn.Devices.Scan) or backs out (Devices.CancelCameraScan).
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static void Initialize(global::Android.App.Application app) { }

        public bool UseCustomOverlay { get; set; }
        public string TopText { get; set; }
        public string BottomText { get; set; }

        public Task<ZXing.Result> Scan() => global::Android.StandIn.Devices.StartCameraScan(this);

        public void Cancel() => global::Android.StandIn.Devices.CancelCameraScan();
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
    }
}
