// Stand-in of Android.Provider: the system settings screens the app opens (action names),
// the device id, and the MediaStore names of the camera intent and the gallery's image table.
namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionSettings = "android.settings.SETTINGS",
            ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS",
            ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS",
            ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS",
            ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS",
            ActionDateSettings = "android.settings.DATE_SETTINGS",
            ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// Any name other than android_id gives null in this stub, while Android looks the name
            /// up among the device's secure settings.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) =>
                name == AndroidId ? Android.StandIn.Devices.AndroidId : null;
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output";

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts
                {
                    public const string Id = "_id", Data = "_data";
                }
            }
        }
    }

    public static class ContactsContract
    {
        public static class CommonDataKinds
        {
        }
    }

    public static class Telephony
    {
        public static class Mms
        {
        }
    }
}
