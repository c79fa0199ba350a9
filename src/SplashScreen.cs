/*
 * Acts as the launcher entry: on creation it starts MainActivity and finishes at once, so pressing
 * Back in MainActivity does not return to this empty screen.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Spedice
{
    /// <summary>
    /// The launcher activity: opens MainActivity and closes itself.
    /// </summary>
    [Activity(Label = "Spedice řidič", Icon = "@mipmap/ic_spedice_oble_ridic", Theme = "@style/ThemeSpedice", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
            Finish();
        }
    }
}
