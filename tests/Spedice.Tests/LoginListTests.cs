/*
 * Checks login, logout, choosing a list, and what a restart keeps or drops, using both the screen
 * dumps and the app's default shared preferences. A separate HttpClient reaches the server's test
 * endpoints to add or delete shipments without going through the app and to count the procedure
 * calls the server has received. Restart tests quit the app, start it again through
 * Device.Phone2User, and then poll the screen, the log or the request count until the expected
 * state appears.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Android.StandIn;
using Xunit;
using static Spedice.Tests.AppFixture;

namespace Spedice.Tests
{
    /// <summary>Driver login and logout, choosing and loading the delivery list, its restore at the next start and
    /// the online count check, against the seed driver NOVAK and his list CB/D/month/1.</summary>
    [Collection("app")]
    public class LoginListTests
    {
        readonly AppFixture app;
        public LoginListTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// Requests from this client go to the server's test endpoints under /standin, not through
        /// the app.
        /// </summary>
        static readonly HttpClient Http = new() { BaseAddress = new Uri("https://primary.example") };

        [Fact]
        public void WrongPasswordIsRefusedWithTheAppsDialog()
        {
            string s = app.LogIn("NOVAK", "spatne");
            Assert.Contains("[dialog \"Chybné přihlášení!\"]", s);
            Assert.Contains("loginridic_btnPrihlasit: Button \"PŘIHLÁSIT\"", s);         // the login stays open
            // The default is true, so the check passes only if the app actually stored false.
            Assert.False(Prefs.GetBoolean("prihlaseni_ridice_ok", true));
        }

        [Fact]
        public void LoginShowsTheDriverKeepsItAndOpensTheListChooser()
        {
            string s = app.LogIn();
            Assert.Contains("toolbarHlavniMenu: Toolbar \"Spedice řidič CB", s);
            Assert.Contains("btnSoupiskaNastaveni: Button \"NASTAVIT\"", s);
            Assert.Contains($"gTxtSoupiskaMesic: EditText \"{Month}\"", s);
            Assert.Contains("menu_log_odhlaseni_ridice: \"Odhlásit (Novák)\"", app.Do("menu"));
            Assert.True(Prefs.GetBoolean("prihlaseni_ridice_ok", false));
            Assert.Equal("NOVAK", Prefs.GetString("ridic_username", ""));
            // The driver id stored at login must be the one the server returned for this driver.
            Assert.Equal(1041, Prefs.GetInt("ridic_id_global", 0));
        }

        [Fact]
        public void LogoutFromTheMenuForgetsTheDriverAndAsksForLogin()
        {
            LoadList(1, 4);
            string s = app.Do("choose menu_log_odhlaseni_ridice");
            Assert.Contains("loginridic_btnPrihlasit", s);
            Assert.Contains("listViewZasilky: ListView [0 rows]", s);
            Assert.False(Prefs.GetBoolean("prihlaseni_ridice_ok", true));
            // Defaults that differ from the expected values make sure the app cleared these
            // entries rather than never writing them.
            Assert.Equal("", Prefs.GetString("ridic_username", "x"));
            Assert.Equal(0, Prefs.GetInt("aktualni_soupiska_cislo", -1));
        }

        [Fact]
        public void ChosenListShowsItsShipmentsTotalsAndSubtitle()
        {
            string s = LoadList(1, 4);
            Assert.Contains($"Spedice řidič CB / D/{Month}/1 >", s);
            // [.,] accepts either decimal separator.
            Assert.Matches(@"kg\(522[.,]9\)", s);
            Assert.Matches(@"m3\(1[.,]8\)", s);
            Assert.Matches(@"footer_celkem_hotovost_cislo: TextView ""4\D?930 Kč", s);   // 1250 + 180 + 3500 (rounded 3499.5)
            Assert.Contains("\"Pekařství U Mlýna s.r.o.\" \"CB / CB 4100120451 CB\"", s);
            Assert.Equal(1, Prefs.GetInt("aktualni_soupiska_cislo", 0));
        }

        [Fact]
        public void EmptyListLoadsWithNoShipments()
        {
            LoadList(1, 4);
            // Choosing list 2 after list 1 replaces the saved list number.
            string s = LoadList(2, 0);
            Assert.Matches(@"footer_celkem_hotovost_cislo: TextView ""0 Kč", s);
            Assert.Equal(2, Prefs.GetInt("aktualni_soupiska_cislo", 0));
        }

        [Fact]
        public void NextStartRestoresTheSavedListWithoutLogin()
        {
            LoadList(1, 4);
            app.Quit();
            // The request count is taken before the restart, so only list requests from the new
            // start count.
            int requests = Received("pda_soupiska");
            Device.Phone2User.Start();
            string s = app.Until(x => x.Contains("[4 rows]") && Received("pda_soupiska") > requests);
            Assert.Contains($"/ D/{Month}/1 >", s);
            Assert.DoesNotContain("loginridic_btnPrihlasit", s);
        }

        [Fact]
        public void StartWithTheServersCertificateRefusedMovesToTheBackupOverHttpsOnly()
        {
            LoadList(1, 4);
            // Set returns how many log entries announce this server address, so a rise in the
            // count marks a new switch.
            int Set(string domain) => Logged("WWW adresa serveru VELRALOR pro komunikaci nastavena na:" + Environment.NewLine + domain);
            int backup = Set("https://www.backup.example"), primary = Set("https://primary.example");
            try
            {
                // Certificates are refused for the primary host and accepted for other hosts only
                // when they have no policy errors.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
                    errors == System.Net.Security.SslPolicyErrors.None && (sender as System.Net.HttpWebRequest)?.RequestUri.Host != "primary.example";
                app.Quit();
                Device.Phone2User.Start();
                Wait(() => Set("https://www.backup.example") > backup, 40);
                // The backup is reached only over https: no log entry names its http address.
                Assert.Equal(0, Set("http://www.backup.example"));
            }
            finally
            {
                // The validation callback is cleared and the app restarted until the primary
                // address is logged again, so later tests use the primary server.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
                app.Quit();
                Device.Phone2User.Start();
                Wait(() => Set("https://primary.example") > primary, 40);
            }
        }

        [Fact]
        public void StartMoreThanTenHoursAfterTheLoginAsksForLoginAgain()
        {
            LoadList(1, 4);
            app.Quit();
            // "R" writes the time in RFC 1123 form, set eleven hours back.
            Prefs.Edit().PutString("ridic_datum_posledni_login", DateTime.Now.AddHours(-11).ToString("R")).Commit();   // the driver logged in 11 hours ago
            string s = Device.Phone2User.Start();
            Assert.Contains("loginridic_btnPrihlasit", s);
            Assert.False(Prefs.GetBoolean("prihlaseni_ridice_ok", true));
            Assert.Equal(0, Prefs.GetInt("aktualni_soupiska_cislo", -1));
        }

        [Fact]
        public void ShipmentAddedOnTheServerIsNoticedByTheCountCheckAndLoaded()
        {
            LoadList(1, 4);
            var z = new JsonObject
            {
                ["ZASILKA"] = 120460, ["SHIPMENT_NUM"] = 4100120460, ["NAME"] = "Květinářství Lilie", ["STREET"] = "Krajinská 17",
                ["POSTCODE"] = "37001", ["CITY"] = "České Budějovice",
                ["ZBOZI"] = new JsonArray(new JsonObject { ["RANK"] = 1, ["KUSY"] = 1, ["BALENI"] = "KRT", ["NAZEV_ZBOZI"] = "Květiny", ["HMOTNOST"] = 3 }),
            };
            // The shipment is added on the server, so the app can learn of it only through its own
            // periodic check.
            Http.PostAsJsonAsync($"/standin/lists/CB/D/{Month}/1/shipments", z).Result.EnsureSuccessStatusCode();
            try
            {
                int mark;
                // The toast count is taken under the lock before waiting, so only toasts raised
                // afterwards are searched.
                lock (Phone.Toasts) mark = Phone.Toasts.Count;
                string s = app.Until(x => x.Contains("[5 rows]") && x.Contains("NOVĚ PŘIDANÉ ZÁSILKY: 1"), 130);   // the app's check runs every 108 s
                lock (Phone.Toasts) Assert.Contains(Phone.Toasts.Skip(mark), t => t.StartsWith("AKTUALIZACE SOUPISKY ONLINE") && t.Contains("Nové zásilky: 1"));
                Assert.Contains("4100120460", s);
            }
            finally
            {
                // The shipment is deleted and the list reloaded until the app reports the removal,
                // which brings the app back to the four seed shipments.
                Http.DeleteAsync($"/standin/lists/CB/D/{Month}/1/shipments/4100120460").Wait();
                app.Reset();
                app.Do("choose menu_subtitle_soupiska");
                app.Until(x => x.Contains("NOVĚ ODEBRANÉ ZÁSILKY: 1"));
                app.Reset();
            }
        }

        // ---------------------------------------------------------------- helpers

        static Android.Content.ISharedPreferences Prefs => Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);

        /// <summary>NOVAK logged in and list D/month/NUMBER chosen in the app's chooser; returns the screen once its rows are shown.</summary>
        string LoadList(int number, int rows)
        {
            app.LogIn();
            app.SetList(number);
            // The header must show the same number shown and in total, and the list view must hold
            // that many rows.
            return app.Until(s => s.Contains($"ZÁSILKY ({rows} z {rows})") && s.Contains($"[{rows} rows]"));
        }


        /// <summary>
        /// This counts the lines in the server's received-request log that name the given procedure
        /// script.
        /// </summary>
        static int Received(string procedure) =>
            Http.GetStringAsync("/standin/received").Result.Split('\n').Count(l => l.Contains("/procedure/" + procedure + ".php"));
    }
}
