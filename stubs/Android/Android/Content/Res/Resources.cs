// Stand-in of Android.Content.Res.Resources: strings by id and the screen's metrics.
using Android.StandIn;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        public string GetString(int id) => Phone.GetString(id);
        public class NotFoundException : Android.Util.AndroidException
        {
            public NotFoundException(string message) : base(message) { }
        }

    }
}
