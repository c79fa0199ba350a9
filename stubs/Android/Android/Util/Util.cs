// Stand-in of Android.Util: logcat (printed only when SPEDICE_LOGCAT is set), screen metrics.
using System;
using Android.StandIn;

namespace Android.Util
{
    public static class Log
    {
        static int Write(string level, string tag, string msg)
        {
            if (System.Environment.GetEnvironmentVariable("SPEDICE_LOGCAT") != null) Phone.Print(level + "/" + tag + ": " + msg);
            // Returns 0, while Android returns the number of bytes written.
            return 0;
        }
        public static int Info(string tag, string msg) => Write("I", tag, msg);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }

    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message) : base(message) { }
    }
}
