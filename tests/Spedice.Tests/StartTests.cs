/*
 * Two tests check how the app starts on the simulated phone, reading screen text from the shared
 * AppFixture. One checks that the launcher opens MainActivity with the login dialog and a logout
 * menu item. The other checks the battery-optimisation request: the exempt first start, then a
 * start after the package leaves the exemption set, where a denial brings a dialog whose button
 * opens the system settings.
 */
using Android.StandIn;
using Xunit;

namespace Spedice.Tests
{
    /// <summary>
    /// Tests in one xunit collection share the fixture and run one after another, so the quit and
    /// restart below cannot overlap another test's session.
    /// </summary>
    [Collection("app")]
    public class StartTests
    {
        readonly AppFixture app;
        public StartTests(AppFixture app) { this.app = app; }

        [Fact]
        public void LauncherOpensMainActivityWithTheLoginDialog()
        {
            // This prefix also matches "== MainActivity (in the background)", the form the next
            // test expects for the same screen.
            Assert.StartsWith("== MainActivity", app.FirstScreen);
            Assert.Contains("loginridic_btnPrihlasit: Button \"PŘIHLÁSIT\"", app.FirstScreen);
            Assert.Contains("menu_log_odhlaseni_ridice", Device.Phone2User.Do("menu"));
        }

        [Fact]
        public void FirstStartAsksToIgnoreBatteryOptimisationAndADenialOffersTheSettings()
        {
            Assert.StartsWith("== MainActivity (in the background)", app.FirstScreen);     // the system's request covers the app
            Assert.StartsWith("== MainActivity\n", app.BatteryAllowed);
            Assert.DoesNotContain("[dialog \"NASTAVENÍ ÚSPORY ENERGIE\"]", app.BatteryAllowed);
            app.Quit();
            // The exemption set is shared, so it is changed under its lock and restored in finally
            // for the tests that follow.
            lock (Phone.BatteryOptimizationExempt) Phone.BatteryOptimizationExempt.Remove("Spedice.Spedice");   // as on a new phone
            try
            {
                Assert.StartsWith("== MainActivity (in the background)", Device.Phone2User.Start());
                Assert.Contains("[dialog \"NASTAVENÍ ÚSPORY ENERGIE\"]", app.Do("battery deny"));
                int opened;
                // Counting first means only entries added by the press are searched: with 3
                // entries already there, Skip(3) checks just the new ones.
                lock (Phone.Opened) opened = Phone.Opened.Count;
                app.Do("press OTEVŘÍT NASTAVENÍ");
                lock (Phone.Opened) Assert.Contains("opened: android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS", Phone.Opened.Skip(opened));
            }
            finally
            {
                lock (Phone.BatteryOptimizationExempt) Phone.BatteryOptimizationExempt.Add("Spedice.Spedice");
            }
        }
    }
}
