// Stand-in of Android.Media: MediaPlayer prints what it plays (a raw resource of the app).
using System;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        string name;
        DateTime playingUntil;

        public static MediaPlayer Create(Android.Content.Context context, int resid) =>
            new MediaPlayer { name = Android.StandIn.Phone.ResourceName(resid) };

        public bool IsPlaying => DateTime.UtcNow < playingUntil;

        public void Start()
        {
            playingUntil = DateTime.UtcNow.AddSeconds(1);
            Android.StandIn.Phone.Print("[sound] raw/" + name);
        }
    }
}

namespace Android.Media.Audiofx
{
    public class Equalizer : Java.Lang.Object
    {
    }
}
