/*
 * Tests of the settings screen, About, the update check, the home-screen shortcut and exit,
 * driving the app through the shared fixture's text commands and checking the rendered screen
 * text, toasts and what the phone opened. Several tests change state that outlasts them
 * (checkboxes, the published version file, the stopped server, launcher pin support, a deleted
 * database) and put it back in finally blocks or by a restart. Restart ends the app and relaunches
 * it through Phone2User, and LogIn logs NOVAK in, which makes the app check for a new version.
 * Opened and Toasted take a count first and read only the entries added after it.
 */
using System.Reflection;
using Android.StandIn;
using Spedice.Device;
using Xunit;
using static Spedice.Tests.AppFixture;

namespace Spedice.Tests
{
    /// <summary>Settings, About, app update, home-screen shortcut, exit.</summary>
    [Collection("app")]
    public class SettingsTests
    {
        readonly AppFixture app;
        public SettingsTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// Publish sends its PUT requests relative to this base address.
        /// </summary>
        static readonly HttpClient Http = new() { BaseAddress = new Uri("https://primary.example") };
        /// <summary>
        /// The version text restored after the update test: it matches the installed "1.0 v.4", so
        /// a start's check offers nothing, while "2^0^..." yields the offer "verze číslo '2' beta
        /// '0'".
        /// </summary>
        const string Same = "1^4^MPOS:1.2.0";
        /// <summary>
        /// Each switch is tapped once per test, so each one must read back flipped.
        /// </summary>
        static readonly string[] Switches = { "checkBox_ZobrazovatToasty", "checkBox_errorlog_odesilat_vse", "checkBox_stahovat_betaverze",
            "checkBox_Csob_mPosPeriodickySpoustet", "checkBox_logovat_timery" };

        [Fact]
        public void SettingsSwitchesAreSavedAndReadBackAfterARestart()
        {
            // Kept so the finally block can compare against the state before any tap.
            string before = Settings();
            try
            {
                foreach (var s in Switches) app.Do("tap " + s);
                // A restart proves the switches were saved, not just shown as checked.
                Restart();
                string after = Settings();
                foreach (var s in Switches) Assert.NotEqual(Checked(before, s), Checked(after, s));
            }
            finally
            {
                string now = Settings();
                // Taps only the switches that still differ from before, so a test that failed
                // midway does not flip back switches it never tapped.
                foreach (var s in Switches.Where(s => Checked(now, s) != Checked(before, s))) app.Do("tap " + s);
            }
        }

        [Fact]
        public void SettingsButtonsOpenSystemSettingsSendDataAndCopyTheDatabase()
        {
            Settings();
            Assert.Contains("[dialog \"NASTAVTE SPOUŠTĚNÍ PROGRAMU NA POZADÍ\"]", app.Do("tap button_nastaveni_battery_optimizations"));
            Assert.Contains("opened: android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS", Opened(() => app.Do("press OK")));
            Assert.Contains("opened: android.settings.APPLICATION_DETAILS_SETTINGS package:Spedice.Spedice", Opened(() => app.Do("tap button_errorlog_nastaveni_aplikace")));

            string s = app.Do("tap button_GpsAFoto_OdesliData");
            Assert.Contains("toast: Odesílání GPS dat...", s);
            Assert.Contains("toast: Odesílání Fotografií...", s);

            // Deleted first so that the length check below can only pass for a copy written by
            // this tap.
            string copy = Path.Combine(Phone.DataDir, "sdcard", "Download", "SpediceDB.sqlite");
            File.Delete(copy);
            Assert.Contains("toast: Databáze zkopírována do souboru:\n" + copy, app.Do("tap button_dtb_kopie"));
            Assert.True(new FileInfo(copy).Length > 0);
        }

        [Fact]
        public void ClearingTablesAndDeletingTheDatabaseFilesAskFirst()
        {
            Settings();
            string s = app.Do("tap btnSqlVymazat");
            // Splitting on the marker gives one more part than its occurrences, so 10 parts means
            // 9 stacked confirmation dialogs.
            Assert.Equal(9, s.Split("[dialog \"SqLite\"]").Length - 1);
            // The dialogs are answered top first: NEmazat answers the NeprovedeneAkce one, and the
            // next press answers the CSOB_uctenka_trida one.
            Assert.Contains("toast: Neprovedeno promazání zabulky NeprovedeneAkce...", app.Do("press NEmazat"));
            Assert.Contains("toast: Tabulka CSOB_uctenka_trida promazána...", app.Do("press Vymazat!!!"));
            app.Reset();

            string main = Path.Combine(Phone.DataDir, "files", "SpediceDB.sqlite"), foto = Path.Combine(Phone.DataDir, "files", "SpediceFotoDB.sqlite");
            Settings();
            // A long tap asks about the two database files instead of the tables.
            s = app.Do("longtap btnSqlVymazat");
            Assert.Contains("[dialog \"SqLite databáze\"]", s);
            Assert.Contains("[dialog \"SqLite databáze FOTO\"]", s);
            try
            {
                // The first answer goes to the FOTO dialog, the second keeps the main database.
                Assert.Contains("toast: Databáze FOTO byla vymazaná z cesty:\n" + foto, app.Do("press Vymazat!!!"));
                Assert.False(File.Exists(foto));
                app.Do("press NEmazat");
                Assert.True(File.Exists(main));
            }
            finally
            {
                // Restarting in finally means the app never goes on without its photo database,
                // which the start creates again.
                Restart();
            }
            Assert.True(File.Exists(foto));                                      // the next start makes it anew
        }

        [Fact]
        public void ClearingTheGoodsTableKeepsTheShipmentNumbering()
        {
            // The predicate accepts the first screen after login; if it lacks the list settings
            // button, that screen is opened from the menu.
            if (!LogIn(x => true).Contains("btnSoupiskaNastaveni")) app.Do("choose menu_soupiska_do_jine_epod");
            app.Do("type gTxtSoupiskaCislo 1");
            app.Do("tap btnSoupiskaNastaveni");
            // Waits until list number 1 of the current month is shown with its rows loaded.
            app.Until(x => x.Contains($"/ D/{DateTime.Now.Month}/1 >") && !x.Contains("[0 rows]"));
            // MaxIdZasilka is a non-public static property, so it is read by reflection.
            var maxId = typeof(MainActivity).Assembly.GetType("Spedice.GlobalVars").GetProperty("MaxIdZasilka", BindingFlags.NonPublic | BindingFlags.Static);
            int before = (int)maxId.GetValue(null);
            Assert.True(before > 0);

            Settings();
            app.Do("tap btnSqlVymazat");
            // Seven refusals leave the eighth of the nine dialogs, the goods table, on top.
            for (int i = 0; i < 7; i++) app.Do("press NEmazat");                 // NeprovedeneAkce … TRANSPORT
            Assert.Contains("toast: Tabulka ZBOŽÍ promazána...", app.Do("press Vymazat!!!"));
            // Clearing the goods table leaves the highest shipment id as it was.
            Assert.Equal(before, (int)maxId.GetValue(null));                    // a new shipment would get the next free id
            app.Reset();
            // Reloads the list so later tests see its goods.
            app.Do("choose menu_subtitle_soupiska");                             // the list's goods again
        }

        [Fact]
        public void AboutShowsTheVersionHelpAndLogAndInstallsTheTeamViewerAddOn()
        {
            app.Reset();
            string s = app.Do("choose menu_o_programu_spedice");
            Assert.Contains("editText_oProgramu_app_verze: EditText \"Verze: 1.0 v.4   Datum: 20.12.2024\"", s);
            Assert.Contains("opened: android.intent.action.VIEW https://info.freight-backup.example/spedice-ridic-napoveda-programu/",
                Opened(() => app.Do("tap button_oProgramu_napoveda")));
            Assert.StartsWith("== LogSpedice", app.Do("tap button_oProgramu_log"));
            Assert.StartsWith("== O_Programu", app.Do("back"));

            string apk = Path.Combine(Phone.DataDir, "sdcard", "Download", "TeamViewerQSAddon.apk");
            // Two dialogs come up, the add-on's on top, as the press below relies on.
            app.Do("tap button_oProgramu_teamViewer");
            s = app.Until(x => x.Contains("Doplněk TeamViewer není na zařízení nainstalován!"));
            Assert.Contains("TeamViewer Quicksupport není na zařízení nainstalován!", s);
            int mark = Phone.Opened.Count;
            app.Do("press OK");                                                   // the add-on's dialog is on top
            // The add-on download finishes after the press returns, so the installer entry is
            // waited for.
            Wait(() => { lock (Phone.Opened) return Phone.Opened.Skip(mark).Contains($"installer: {apk} (1500000 bytes)"); });
            // The second OK answers the Quicksupport dialog and opens the store page.
            Assert.Contains("opened: android.intent.action.VIEW market://details?id=com.teamviewer.quicksupport.market", Opened(() => app.Do("press OK")));
        }

        [Fact]
        public void ANewerVersionIsOfferedDownloadedAndHandedToTheInstaller()
        {
            string apk = Path.Combine(Phone.DataDir, "sdcard", "Download", "SpediceRidic2.apk");
            app.Reset();
            // Logging in leaves a saved login; the sleep lets the login's own version check finish
            // before the newer version is published.
            if (!app.Do("menu").Contains("\"Odhlásit (Novák)\""))
            {
                LogIn(x => true);                                                 // a saved login: the start checks for a new version
                Thread.Sleep(1000);
            }
            Publish("verze.txt", "2^0^MPOS:1.2.0");
            try
            {
                Restart();
                string s = app.Until(x => x.Contains("[dialog \"AKTUALIZACE PROGRAMU\"]"));
                Assert.Contains("Chcete stáhnout novou verzi číslo '2' beta '0'?", s);
                int mark = Phone.Opened.Count;
                s = app.Do("press STÁHNOUT");
                Assert.Contains("textView_progressbar_nadpis: TextView \"Stahování nové verze programu\"", s);
                // The background service is already stopped while the download runs.
                Assert.Null(Phone.RunningService(typeof(SluzbaKontrolaSpedice)));
                // The installer takes over and no activity of the app is left.
                Wait(() => Phone.CurrentActivity == null);                        // installer started, app closed
                lock (Phone.Opened) Assert.Contains($"installer: {apk} (10500000 bytes)", Phone.Opened.Skip(mark));

                // The first start after the update opens About with the button that checks the
                // version and exits.
                s = Phone2User.Start();                                           // the first start after the update
                Assert.StartsWith("== O_Programu", s);
                Assert.Contains("button_OverVerzi: Button \"OVĚŘIT VERZI A UKONČIT PROGRAM\"", s);
                Assert.StartsWith("== home screen", app.Do("tap button_OverVerzi"));
            }
            finally
            {
                // Restores the server's version file so later starts offer nothing, and relaunches
                // the app if the test left it closed.
                Publish("verze.txt", Same);
                File.Delete(apk);
                if (Phone.CurrentActivity == null) Phone2User.Start();
            }
        }

        [Fact]
        public void TheBetaVersionIsOfferedOnlyWhenBetaDownloadsAreSwitchedOn()
        {
            LogIn(x => true);
            // With the same version published, the login's check offers no update.
            Thread.Sleep(2000);                                                   // the check has run: same version, nothing offered
            Assert.DoesNotContain("AKTUALIZACE PROGRAMU", app.Do("screen"));

            string s = Settings();
            // Remembered so the finally block switches beta downloads off only if this test
            // switched them on.
            bool wasOn = Checked(s, "checkBox_stahovat_betaverze");
            if (!wasOn) app.Do("tap checkBox_stahovat_betaverze");
            try
            {
                s = LogIn(x => x.Contains("[dialog \"AKTUALIZACE PROGRAMU\"]"));
                Assert.Contains("Chcete stáhnout novou BETA verzi číslo '1' beta '5'?", s);   // verze_test_IT.txt
                app.Do("press ZRUŠIT");
            }
            finally
            {
                if (!wasOn) { Settings(); app.Do("tap checkBox_stahovat_betaverze"); }
            }
        }

        [Fact]
        public void WithoutTheServerTheUpdateCheckSaysSoAndTheAppGoesOn()
        {
            app.Reset();
            int mark = Phone.Toasts.Count;
            // The finally block starts the server again even if the toast never comes.
            app.StopServer();
            try
            {
                app.Do("choose menu_aktualizace_programu_spedice");
                // Only toasts after the mark count, so an earlier identical toast cannot satisfy
                // the wait.
                Wait(() => Toasted("Není připojení na internet. Informace o nové verzi programu nebyla stažena.", mark));
            }
            finally
            {
                app.StartServer();
            }
            string s = app.Do("screen");
            Assert.StartsWith("== MainActivity", s);
            Assert.DoesNotContain("AKTUALIZACE PROGRAMU", s);
        }

        [Fact]
        public void TheFirstStartPutsTheShortcutOnTheHomeScreenBothWays()
        {
            const string Legacy = "launcher: legacy shortcut \"Spedice řidič\" -> Intent { act=android.intent.action.MAIN cmp=Spedice.Spedice/Spedice.SplashScreen }";
            // The list is read under its lock, as every read of it here is.
            lock (Launcher.Shortcuts)                                             // the fixture's start was the first one
            {
                Assert.Contains("launcher: pinned shortcut \"Spedice řidič\" -> Intent { act=android.intent.action.VIEW cmp=Spedice.Spedice/Spedice.MainActivity }", Launcher.Shortcuts);
                Assert.Contains(Legacy, Launcher.Shortcuts);
            }
            int mark = Launcher.Shortcuts.Count;
            // Without pinning support the app is expected to fall back to a dynamic shortcut.
            Launcher.PinSupported = false;
            try
            {
                // Resetting this preference to 0 makes the next start count as the first one.
                Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit().PutInt("ProgramPrvniSpusteni", 0).Apply();
                Restart();
            }
            finally
            {
                Launcher.PinSupported = true;
            }
            // Exactly two new entries in this order: the dynamic shortcut, then the legacy one.
            lock (Launcher.Shortcuts)
                Assert.Equal(new[] { "launcher: dynamic shortcut \"Spedice řidič\" -> Intent { act=android.intent.action.VIEW cmp=Spedice.Spedice/Spedice.MainActivity }", Legacy },
                    Launcher.Shortcuts.Skip(mark));
        }

        [Fact]
        public void ExitFromTheToolbarAsksThenStopsTheServiceAndTimersAndClosesTheApp()
        {
            app.Reset();
            Assert.Contains("[dialog \"Ukončit aplikaci?\"]", app.Do("choose menu_info_konec_aplikace_spedice"));
            // Cancelling leaves the app on its main screen.
            Assert.StartsWith("== MainActivity", app.Do("press Zrušit"));
            app.Do("choose menu_info_konec_aplikace_spedice");
            try
            {
                Assert.StartsWith("== home screen", app.Do("press Ukončit"));
                Wait(() => Phone.RunningService(typeof(SluzbaKontrolaSpedice)) == null);
                var timers = typeof(MainActivity).Assembly.GetType("Spedice.GlobalVars");
                foreach (var t in new[] { "TimerMainActivity", "timerKontrolaFungovani", "TimerWakelockMainActivity" })
                    Assert.False((timers.GetField(t, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) as System.Timers.Timer)?.Enabled ?? false, t);
            }
            finally
            {
                // Relaunches the app so later tests in the collection find it running.
                if (Phone.CurrentActivity == null) Phone2User.Start();
            }
        }

        // ---- helpers ----

        /// <summary>Opens the settings screen from the main menu.</summary>
        string Settings()
        {
            app.Reset();
            string s = app.Do("choose menu_nastaveni_programu");
            Assert.StartsWith("== NastaveniProgramu", s);
            return s;
        }

        /// <summary>
        /// Reads the first line whose trimmed text starts with the id and a colon; First throws if
        /// the id is not on the screen.
        /// </summary>
        static bool Checked(string screen, string id) => screen.Split('\n').First(l => l.TrimStart().StartsWith(id + ":")).EndsWith("[checked]");

        /// <summary>The app ended (its process too) and started again from the launcher.</summary>
        void Restart()
        {
            app.Reset();
            // Quit runs only while an activity is shown, since after an exit or an update the app
            // is already closed.
            if (Phone.CurrentActivity != null) app.Quit();
            Phone2User.Start();
        }

        /// <summary>NOVAK logs in from the menu (this checks for a new version); returns the screen once <paramref name="ok"/>.</summary>
        string LogIn(Func<string, bool> ok)
        {
            app.Reset();
            app.Do("choose menu_log_odhlaseni_ridice");
            app.Do("type txtUsernameRidic NOVAK");
            app.Do("type txtHesloRidic heslo123");
            app.Do("tap loginridic_btnPrihlasit");
            // Waits until the menu offers logout for Novák, then waits on the caller's predicate.
            Wait(() => app.Do("menu").Contains("\"Odhlásit (Novák)\""));
            return app.Until(ok);
        }

        /// <summary>The dispatcher puts a file into the server's software/spedice-android-ridic/ folder.</summary>
        static void Publish(string name, string text) =>
            Http.PutAsync("/standin/software/spedice-android-ridic/" + name, new StringContent(text)).Result.EnsureSuccessStatusCode();

        /// <summary>What the phone printed as opened while doing <paramref name="act"/>.</summary>
        static string Opened(Action act)
        {
            int mark = Phone.Opened.Count;
            act();
            // Returns only the entries opened since the count taken before the action.
            lock (Phone.Opened) return string.Join("\n", Phone.Opened.Skip(mark));
        }

        /// <summary>
        /// Looks at toasts after the mark under the list's lock.
        /// </summary>
        static bool Toasted(string text, int mark) { lock (Phone.Toasts) return Phone.Toasts.Skip(mark).Contains(text); }
    }
}
