// Stand-in of Plugin.CurrentActivity: the activity in front is the phone's current one.
namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();
        public global::Android.App.Activity Activity => global::Android.StandIn.Phone.CurrentActivity;
    }
}
