using System.Globalization;
using System.Reflection;
using System.Text.Json.Nodes;
using Android.StandIn;
using Xunit;
using static Spedice.Tests.AppFixture;

namespace Spedice.Tests
{
    /// <summary>Background service, GPS tracking and distance, watchdog and clock check, error-log upload, log and Haversine screens.</summary>
    [Collection("app")]
    public class ServiceGpsTests
    {
        readonly AppFixture app;
        public ServiceGpsTests(AppFixture app) { this.app = app; }

        static readonly CultureInfo Cs = CultureInfo.GetCultureInfo("cs-CZ");
        static readonly Type Service = typeof(SluzbaKontrolaSpedice);

        [Fact]
        public void ServiceRunsInTheForegroundBoundToTheAppAndItsAlarmRestartsItWhenKilled()
        {
            Ready();
            var first = Phone.RunningService(Service);
            Assert.NotNull(first);
            Assert.Equal("Služba v pozadí - Spedice řidič", Foreground()?.ContentTitle);

            DateTime mark = DateTime.Now;
            app.Do("killservice");
            Assert.Null(Phone.RunningService(Service));
            Assert.Null(Foreground());
            Wait(() => Phone.RunningService(Service) is { } s && s != first, 25);          // the alarm set in OnDestroy, ~12 s later
            Assert.Equal("Služba v pozadí - Spedice řidič", Foreground()?.ContentTitle);
            Assert.Contains("SLUŽBA OnBind připojena", Log(mark));                           // the app's binding reaches the new instance

            app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");                           // through the binder: the tick runs now and uploads
            Wait(() => ServerLog(Seconds(mark)).Any(r => r["text"].ToString() == "!!! ALARM MANAGER !!! Opětovné spuštění služby"));
            Wait(() => System.Text.RegularExpressions.Regex.IsMatch(app.Do("menu"), @"Odeslat data \([^)]*s/60s\)"));   // the bound service's timer, back at its minute
        }

        [Fact]
        public void AveragedFixesAddUpTheDistanceOfTheListAndReachTheServer()
        {
            Ready();
            Settle(48.9759, 14.4803);
            double start = Km();
            Drive(48.9779, 14.4803);
            Wait(() => Km() > start);                                                         // from near the centre: added
            double before = Km();
            Drive(48.9799, 14.4803);                                                          // 222.6 m north of the last point
            double km = 0;
            Wait(() => (km = Km()) > before);
            Assert.True(km - before >= 0.2225, $"{km - before} km");                           // a segment at least (a killed service's callback stays)
            Wait(() => app.Do("screen").Contains($"CB / D/{Month}/1 > {Math.Round((double)Global("GpsVzdalenostKmCelkem"), 1).ToString(Cs)} km"), 25);   // the app's total

            JsonNode point = null;
            Wait(() =>
            {
                app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");                       // a tick sends one list's batch of the queue
                Thread.Sleep(1000);
                return (point = Server("gps").LastOrDefault(p => (double)p["lat"] == 48.9799 && p["list"].ToString() == $"CB/D/{Month}/1"
                    && (double)p["km"] == Math.Round(km, 3))) != null;
            }, 30);
            Assert.Equal("1041", point["driver"].ToString());
            Assert.Equal(43.0, (double)point["speed"]);                                       // 12 m/s in whole km/h
            Assert.Equal(420.0, (double)point["altitude"]);
            Assert.Equal(5.0, (double)point["accuracy"]);
        }

        [Fact]
        public void EachListKeepsItsOwnDistanceWhenTheDriverSwitchesLists()
        {
            Ready();
            try
            {
                Settle(48.9759, 14.4803);
                double start = Km();
                Drive(48.9779, 14.4803);
                Wait(() => Km() > start);
                double km1 = Km();

                app.SetList(4);
                Settle(48.9779, 14.4803);                                                         // where the car is (a list's saved centre is used once)
                double before = Km();
                Drive(48.9799, 14.4803);
                Wait(() => Km() > before);
                Assert.True(Km() - before >= 0.2225);                                             // list 4 goes on from its own total

                Devices.RepeatFixes = false;                                                      // no fix while switching back
                Phone.WaitIdle();
                Wait(() => !(bool)Global("Gps_probiha_vypocet"));
                app.SetList(1);
                Assert.Equal(km1, Km());
                Assert.Equal(km1, (double)Global("GpsVzdalenostKmCelkem"));                       // goes on from the list's own total, not from 0
            }
            finally
            {
                Devices.RepeatFixes = true;
                app.SetList(1);
            }
        }

        [Fact]
        public void WhenFixesStopTheWatchdogAsksAnewAndTheHealthCheckWarns()
        {
            Ready();
            try
            {
                app.Do("gpsoff");
                DateTime mark = DateTime.Now;
                TimePassesWithoutFixes(11);
                app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");                       // the tick's five-minute watchdog
                Wait(() => Log(mark).Contains("FusedLocationProviderSample IsLocationAvailable: False"));

                InvokePrivate(Phone.Activities.OfType<MainActivity>().First(), "TimerKontrolaFungovani_Elapsed");   // the health check's tick
                string s = app.Until(x => x.Contains("[dialog \"PROBLÉM AKTUALIZACE POLOHY!\"]"));
                Assert.Contains("Za posledních 11 minut nedošlo k aktualizaci GPS polohy.", s);
                app.Do("press OK");
            }
            finally
            {
                app.Do("gpson");
                Drive(48.9759, 14.4803);
            }
        }

        [Fact]
        public void ClockCheckWarnsWhenThePhoneClockIsOffTheGpsTime()
        {
            Ready();
            var old = Phone.RunningService(Service);
            try
            {
                app.Do("clock 15");                                                           // the phone's clock 15 min ahead
                app.Do("killservice");                                                        // a new instance checks at its 36th position
                Wait(() => Phone.RunningService(Service) is { } s && s != old, 25);
                string screen = "";
                for (int n = 0; n < 300 && !screen.Contains("ROZDÍLNÝ ČAS SERVERU!"); n++)
                {
                    Devices.GiveLocation(48.9759 + (n % 2) * 0.0001, 14.4803, times: 5);
                    Thread.Sleep(30);
                    screen = app.Do("screen");
                }
                Assert.Contains("[dialog \"ROZDÍLNÝ ČAS SERVERU!\"]", screen);
                Assert.Contains("rozdíl minut: 15", screen);
                int opened = Phone.Opened.Count;
                app.Do("press OK");
                Assert.Contains("android.settings.DATE_SETTINGS", string.Join("\n", Phone.Opened.Skip(opened)));
            }
            finally
            {
                app.Do("clock 0");
                app.Reset();
            }
        }

        [Fact]
        public void ErrorLogRecordsReachTheServerOnTheTick()
        {
            Ready();
            DateTime mark = DateTime.Now;
            app.LogIn();                                                                      // writes "Přihlášení řidiče" (type 3)
            Ready();
            app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");
            Wait(() => ServerLog(Seconds(mark)).Any(r => r["text"].ToString() == "Přihlášení řidiče: Jan Novák\n Středisko CB." && (int)r["typ"] == 3
                && r["depot"].ToString() == "CB" && r["driver"].ToString() == "1041"));
            Wait(() => Rows(mark).Where(r => r.Popis.StartsWith("Přihlášení řidiče")).All(r => r.OdeslanoWWW));
        }

        [Fact]
        public void LogScreenFiltersShowsLiveGpsInfoAndSavesTheGpsFields()
        {
            Ready();
            Drive(48.9759, 14.4803);
            string s = Shown("choose menu_log_spedice");                                     // all records, newest first
            Assert.Contains("textVersionAppLogSpedice: TextView \"Log systému v. 1.0\"", s);
            Assert.Contains("GPS poloha: \\nLNG: 14,4803\\nLAT: 48,9759", s);
            Assert.DoesNotContain("GPS poloha:", Shown("tap btnErrorSluzba"));               // errors only (type 1)
            Assert.Contains("GPS poloha: \\nLNG: 14,4803\\nLAT: 48,9759", Shown("tap btnErrorByry"));   // info (types 0 and 3)

            Assert.Contains("Pozice:                                     48,9759, 14,4803", app.Do("tap btnLogNacistGPS"));
            Devices.GiveLocation(48.9761, 14.4803, 5, 12, 420, times: 5);
            app.Until(x => x.Contains("48,9761, 14,4803") && x.Contains("43,2 km/hod"));            // refreshed every 2 s

            try
            {
                Assert.Contains("toast: GPS poloha bude ukládána každých 10 sekund.", app.Do("type editText_log_GPS_interval_ms 2000"));
                Assert.Contains("toast: Počet poloh pro výpočet průměru je příliš nízký, nastavte min. 3 GPS polohy.",
                    app.Do("type editText_log_GPS_prumejruj_pocet_poloh 2"));
                app.Do("back");
                s = Shown("choose menu_log_spedice");
                Assert.Contains("editText_log_GPS_interval_ms: EditText \"2000\"", s);
                Assert.Contains("editText_log_GPS_prumejruj_pocet_poloh: EditText \"5\"", s);
            }
            finally
            {
                app.Do("type editText_log_GPS_interval_ms 1000");
                app.Reset();
            }
        }

        [Fact]
        public void HaversineScreenComputesTheDistanceOfTwoTypedPoints()
        {
            app.Reset();
            app.Do("choose menu_nastaveni_programu");
            app.Do("tap button_Nastaveni_GPS");
            app.Do("type editText_haversine_sirka_od 49,0001");
            app.Do("type editText_haversine_delka_od 14,5");
            app.Do("type editText_haversine_sirka_do 49,0101");
            app.Do("type editText_haversine_delka_do 14.5");
            Assert.Matches("textView_haversine_vypocteno: TextView \"Vypočtená vzdálenost:\\\\n1113,19\\d* m\\\\n1113,19\\d* m verze 2 test\"",
                app.Do("tap button_haversine_vypocti"));
            app.Reset();
        }

        // ---------------------------------------------------------------- helpers

        /// <summary>MainActivity with NOVAK logged in and the list CB/D/month/1 set.</summary>
        void Ready() => app.LoggedInWithList(1);

        /// <summary>The car stands at a place until the service has taken its averaged position (12 m/s, 420 m, 5 m).</summary>
        void Drive(double lat, double lon)
        {
            DateTime mark = DateTime.Now;
            for (int i = 0; i < 5; i++) app.Do(string.Format(CultureInfo.InvariantCulture, "gps {0} {1} 5 12 420", lat, lon));
            Wait(() => Log(mark).Contains($"LAT: {lat.ToString(Cs)}"));
            Wait(() => !(bool)Global("Gps_probiha_vypocet"));
        }

        /// <summary>The car stays around a place until the service measures from there: a point within 50 m is not
        /// added, and after a jump the service takes the new place as its centre once enough points agree.</summary>
        void Settle(double lat, double lon)
        {
            for (int i = 0; i < 30; i++)
            {
                DateTime mark = DateTime.Now;
                Drive(lat + (i % 2) * 0.0001, lon);
                if (i > 0 && Log(mark).Contains("GPS neukládám malou distanci")) return;
            }
            Assert.Fail("the service never measured from " + lat);
        }

        static Android.App.Notification Foreground() { lock (Android.App.NotificationManager.Active) return Android.App.NotificationManager.Active.GetValueOrDefault(11011); }

        /// <summary>Whole seconds, as the server's log times.</summary>
        static DateTime Seconds(DateTime t) => t.AddTicks(-(t.Ticks % TimeSpan.TicksPerSecond));

        static PropertyInfo GlobalVar(string name) =>
            typeof(MainActivity).Assembly.GetType("Spedice.GlobalVars").GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic);

        static object Global(string name) => GlobalVar(name).GetValue(null);

        /// <summary>No fix came for these minutes (as when the GPS fails on the road).</summary>
        static void TimePassesWithoutFixes(int minutes) => GlobalVar("GpsDatumCasPosledniAktualizace").SetValue(null, DateTime.Now.AddMinutes(-minutes));

        static void InvokePrivate(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { null, null });

        public class Row
        {
            public int Id { get; set; }
            public int Typ { get; set; }
            public string Popis { get; set; }
            public DateTime Datum_p { get; set; }
            public bool OdeslanoWWW { get; set; }
        }

        /// <summary>The phone's log records (table ErrorLog) written since <paramref name="mark"/>.</summary>
        static List<Row> Rows(DateTime mark)
        {
            using var db = Db();
            return db.Query<Row>("Select * From ErrorLog where Datum_p>=?", mark);
        }

        static string Log(DateTime mark) => string.Join("\n", Rows(mark).Select(r => r.Popis));

        /// <summary>The total distance of the current list (its row of SoupiskyVzdalenosti) in km.</summary>
        static double Km()
        {
            int transport = (int)Global("Aktualni_soupiska_TransportID");
            using var db = Db();
            return db.ExecuteScalar<double>("Select VzdalenostCelkem From SoupiskyVzdalenosti where TransportID=?", transport);
        }

        IEnumerable<JsonNode> Server(string what) => JsonNode.Parse(app.Dispatcher(HttpMethod.Get, "state"))[what]?.AsArray() ?? new JsonArray();

        IEnumerable<JsonNode> ServerLog(DateTime mark) => Server("errorLog").Where(r =>
            DateTime.ParseExact(r["time"].ToString(), "d.M.yyyy H:m:s", CultureInfo.InvariantCulture) >= mark);

        /// <summary>The log screen after a command, once its records are loaded.</summary>
        string Shown(string command)
        {
            app.Do(command);
            return app.Until(x => x.Contains("etxtLog:"));
        }
    }
}
