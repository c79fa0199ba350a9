using System.Reflection;
using Android.StandIn;
using Spedice.Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Spedice.Tests
{
    /// <summary>
    /// One phone and one server for the whole run, as on a real device: the server stand-in is
    /// hosted in this process on a fresh data folder, the phone gets a fresh device folder, and
    /// the app is started once from its launcher. Runs inside stubs/netns.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public string FirstScreen { get; }
        /// <summary>The screen after the user allowed the battery-optimisation request of the first start.</summary>
        public string BatteryAllowed { get; }
        Microsoft.AspNetCore.Builder.WebApplication server;
        readonly string serverData;

        public AppFixture()
        {
            string root = Path.Combine(Path.GetTempPath(), "spedice-tests-" + Guid.NewGuid().ToString("N"));
            serverData = Path.Combine(root, "server");
            StartServer();
            Phone.DataDir = Path.Combine(root, "device");
            FirstScreen = Phone2User.Start();
            BatteryAllowed = Do("battery allow");
        }

        public void Dispose() => StopServer();

        /// <summary>The company's servers go down (no connection for the app) …</summary>
        public void StopServer() => server.StopAsync().GetAwaiter().GetResult();

        /// <summary>… and come back with the data they had.</summary>
        public void StartServer()
        {
            server = SpediceServer.Build(new[] { "--data", serverData });
            server.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>Asks the server stand-in's dispatcher endpoints (/standin/…); returns the body.</summary>
        public string Dispatcher(HttpMethod method, string path, string json = null)
        {
            using var http = new HttpClient();
            var request = new HttpRequestMessage(method, "https://primary.example/standin/" + path);
            if (json != null) request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            var response = http.Send(request);
            return new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
        }

        /// <summary>One device command (see Phone2User.Help); returns the screen after it.</summary>
        public string Do(string command) => Phone2User.Do(command);

        /// <summary>Back to MainActivity with no dialog or popup open, whatever the test before left.</summary>
        public string Reset()
        {
            Phone.WaitIdle();
            Phone.Invoke(() =>
            {
                Android.Widget.PopupMenu.Current?.Dismiss();
                List<Android.App.Dialog> open;
                lock (Phone.Dialogs) open = Phone.Dialogs.ToList();
                open.ForEach(d => d.Dismiss());
                foreach (var a in Phone.Activities.Reverse().TakeWhile(a => a is not MainActivity)) a.Finish();
            });
            Phone.WaitIdle();
            return Phone.Screen();
        }

        /// <summary>The driver ends the app (Back, "Ukončit"); then its process ends, as the app's service ends it after quitting.</summary>
        public void Quit()
        {
            Reset();
            Do("back");
            Do("press Ukončit");
            Assert.Null(Phone.CurrentActivity);
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public static readonly int Month = DateTime.Now.Month;

        /// <summary>Polls until <paramref name="ok"/> holds; after the seconds given the test fails, or
        /// (<paramref name="fail"/> false) false is returned.</summary>
        public static bool Wait(Func<bool> ok, int seconds = 20, bool fail = true)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!ok())
            {
                if (DateTime.Now > end) return fail ? throw new Xunit.Sdk.XunitException("timed out") : false;
                Thread.Sleep(250);
            }
            return true;
        }

        /// <summary>The screen once <paramref name="ok"/> holds for it; after the seconds given the test fails
        /// showing the screen, or (<paramref name="fail"/> false) the last screen is returned.</summary>
        public string Until(Func<string, bool> ok, int seconds = 20, bool fail = true)
        {
            string s = null;
            if (!Wait(() => ok(s = Do("screen")), seconds, fail: false) && fail) throw new Xunit.Sdk.XunitException("timed out on the screen:\n" + s);
            return s;
        }

        /// <summary>Logs out whoever is in (toolbar), then logs in; returns the screen once the app has answered.</summary>
        public string LogIn(string user = "NOVAK", string password = "heslo123")
        {
            Reset();
            Do("choose menu_log_odhlaseni_ridice");
            Do("type txtUsernameRidic " + user);
            Do("type txtHesloRidic " + password);
            Do("tap loginridic_btnPrihlasit");
            return Until(s => s.Contains("btnSoupiskaNastaveni") || s.Contains("Chybné přihlášení!"));
        }

        /// <summary>The list D/month/<paramref name="list"/> chosen in the app's chooser (opened from the toolbar if it is
        /// not open); returns the screen once the app has loaded it.</summary>
        public string SetList(int list)
        {
            int loaded = Loaded();
            if (!Do("screen").Contains("btnSoupiskaNastaveni"))
            {
                Reset();
                Do("choose menu_soupiska_do_jine_epod");
            }
            Do("type gTxtSoupiskaCislo " + list);
            Do("tap btnSoupiskaNastaveni");
            Wait(() => Loaded() > loaded);
            return Until(s => s.Contains($"/ D/{Month}/{list} >") && !s.Contains("progressBar_main"));
        }

        /// <summary>NOVAK logged in with the list D/month/<paramref name="list"/> loaded, the search field empty, nothing open.</summary>
        public string LoggedInWithList(int list)
        {
            Reset();
            if (!Do("menu").Contains("\"Odhlásit (Novák)\"")) LogIn();
            if (!Do("screen").Contains($"/ D/{Month}/{list} >")) SetList(list);
            Reset();
            if (!Do("screen").Contains("etxtCarovyKod_Zasilka_JmenoFirmy: EditText \"\"")) Do("type etxtCarovyKod_Zasilka_JmenoFirmy ");
            return Reset();
        }

        /// <summary>The index of the list row showing this shipment number, once it is listed.</summary>
        public string Row(string num)
        {
            bool Listed(string l) => l.TrimStart().StartsWith('#') && l.Contains(" " + num + " ");
            string line = Until(s => s.Split('\n').Any(Listed)).Split('\n').First(Listed).Trim();
            return line[1..line.IndexOf(':')];
        }

        /// <summary>Long-presses the shipment's row and chooses the popup item; returns the screen.</summary>
        public string Popup(string num, string item)
        {
            Assert.Contains("popup menu:", Do("longrow listViewZasilky " + Row(num)));
            return Do("popup " + item);
        }

        /// <summary>The phone stands here until the app's position (the median of its last fixes) is this one.</summary>
        public static void Fix(double lat, double lon)
        {
            var gps = typeof(MainActivity).Assembly.GetType("Spedice.GlobalVars").GetProperty("GpsCurrentLocation", BindingFlags.NonPublic | BindingFlags.Static);
            Devices.GiveLocation(lat, lon, times: 5);
            Wait(() => gps.GetValue(null) is Android.Locations.Location l && Math.Abs(l.Latitude - lat) < 1e-5 && Math.Abs(l.Longitude - lon) < 1e-5, 40);
        }

        /// <summary>The app's database on the phone, read-only.</summary>
        public static SQLite.SQLiteConnection Db(string file = "SpediceDB.sqlite") =>
            new(Path.Combine(Phone.DataDir, "files", file), SQLite.SQLiteOpenFlags.ReadOnly);

        /// <summary>How many list loads the app has logged as ended.</summary>
        public static int Loaded() => Logged("Z XML zakutalizovány zásilky soupisky...");

        /// <summary>How many times the app has logged exactly this text.</summary>
        public static int Logged(string popis)
        {
            using var db = Db();
            return db.ExecuteScalar<int>("Select count(*) From ErrorLog where Popis=?", popis);
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
