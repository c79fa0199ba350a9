// Stand-in of Android.Bluetooth: the adapter is on or off as the user sets it (Android.StandIn.Devices.BluetoothOn).
namespace Android.Bluetooth
{
    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public bool IsEnabled => Android.StandIn.Devices.BluetoothOn;
    }
}
