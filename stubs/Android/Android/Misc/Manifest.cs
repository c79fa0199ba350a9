// Stand-in of Android.Manifest (permission names) and Android.Resource (the framework
// resources the app uses, with the ids of Android's framework-res).
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE",
                WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE",
                ReadPhoneState = "android.permission.READ_PHONE_STATE",
                ReadPhoneNumbers = "android.permission.READ_PHONE_NUMBERS";
        }
    }

    public static class Resource
    {
        public static class Color
        {
            public const int HoloGreenLight = 0x01060014, HoloRedDark = 0x01060017;
        }

        public static class Layout
        {
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }
    }
}
