using System.Text.Json.Nodes;
using Android.StandIn;
using Xunit;
using static Spedice.Tests.AppFixture;

namespace Spedice.Tests
{
    /// <summary>Delivery outcomes: status popup, pending actions, sending, reload, no connection.</summary>
    [Collection("app")]
    public class DeliveryTests : IDisposable
    {
        /// <summary>
        /// The one phone and server of the run, shared with every other test class of the "app"
        /// collection.
        /// </summary>
        readonly AppFixture app;
        /// <summary>
        /// Shipment numbers Ready posted for this test; Dispose deletes exactly these on the
        /// server.
        /// </summary>
        readonly List<string> added = new();
        public DeliveryTests(AppFixture app) { this.app = app; }

        /// <summary>The list as before the test: the queue sent, the test's shipments withdrawn and the list reloaded.</summary>
        public void Dispose()
        {
            // Reset first, so the menu choices below reach MainActivity even when the test failed
            // with a dialog or popup open.
            app.Reset();
            // Sends the queue now; the wait after it gives up silently after 15 seconds, so a test
            // that left actions unsent does not also fail here.
            app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");
            Wait(() => added.All(n => Queued(n).Count == 0), 15, fail: false);
            // The deletions come after the send attempt and go to the same list path Ready posted
            // to.
            added.ForEach(n => app.Dispatcher(HttpMethod.Delete, $"lists/CB/D/{Month}/1/shipments/{n}"));
            app.Do("choose menu_subtitle_soupiska");
            // A reload that finds withdrawn shipments shows this dialog; its absence within 15
            // seconds is not a failure, as a test may have added nothing.
            app.Until(s => s.Contains("[dialog \"NOVĚ ODEBRANÉ ZÁSILKY"), 15, fail: false);
            app.Reset();
            app.Do("choose menu_zasilky_zobrazit_vsechny_i_prazdne");               // two refreshes: withdrawn rows leave the list
            app.Do("choose menu_zasilky_zobrazit_vsechny_i_prazdne");
        }

        [Fact]
        public void DeliveredShipmentIsQueuedWithTheGpsFixAndCounted()
        {
            // Ready returns the row index of its first shipment; "R" goes into SVOZ_ROZVOZ and
            // "KRT" into the goods line's BALENI.
            string row = Ready(Shipment(4100906001, "R", "KRT"));
            string s = Outcome(row, "item_status_doruceni");
            Assert.Contains("Dodání zásilky ?", s);
            Confirm("Dodání zásilky 4100906001");

            Assert.False(Listed("4100906001"));                                   // delivered: gone from the undelivered rows
            Assert.Contains("2^4100906001101CBCBCB", Assert.Single(Queued("4100906001")));
            Assert.Matches(@"\^14[.,]4803\^48[.,]9759\^", Queued("4100906001")[0]);   // lon^lat of the device's fix
            app.Do("menu");
            // The menu's send item shows a count of queued GPS actions; Until polls the screen for
            // up to 20 seconds for it.
            Assert.Matches(@"Odeslat data \(\d+ GPS;", app.Until(x => x.Contains(" GPS;")));
            try
            {
                // Toggling the show-all item lists delivered rows too, each with its action type;
                // the finally block toggles it back so the next test sees the undelivered-only
                // view even when this assertion fails.
                Assert.Matches("4100906001[^\n]*Typ akce: DODÁNÍ ZÁSILKY OK", app.Do("choose menu_zasilky_zobrazit_vsechny_i_prazdne"));
            }
            finally
            {
                app.Do("choose menu_zasilky_zobrazit_vsechny_i_prazdne");
            }
        }

        [Fact]
        public void PickUpAsksForPalletsAndPersonalPickUpAsksForADate()
        {
            // A count of 2 on a V-EUR line makes the pick-up ask about the pallets first, answered
            // with Potvrzuji before the usual confirmation.
            Ready(Shipment(4100906011, "S", "V-EUR", 2), Shipment(4100906012, "R", "KRT"));
            string s = Outcome(app.Row("4100906011"), "item_status_doruceni");
            Assert.Contains("Zásilka obsahuje '2' vratných EUR palet.", s);
            Assert.Contains("Svoz zásilky ?", app.Do("press Potvrzuji"));
            Confirm("Svoz zásilky 4100906011");
            var queued = Queued("4100906011");                                 // the service's tick may have sent them already
            if (queued.Count > 0) Assert.Equal(new[] { "11^", "11^" }, queued.Select(r => r[..3]));     // one a piece: 2 pallets
            else Assert.Equal(11, (int)ServerShipment(4100906011)["TYP_AKCE"]);

            Outcome(app.Row("4100906012"), "item_status_dohoda_osobni_odber");
            // The date picker is set a week ahead; the queued action must carry that date as
            // day.month.year without leading zeros, as the assertion below builds it.
            DateTime next = DateTime.Today.AddDays(7);
            app.Do($"date {next:yyyy-MM-dd}");
            Assert.Contains("OSOBNÍ ODBĚR  s datem dodání dne", app.Do("press positive"));
            Confirm("Nedodání - dohoda OSOBNÍ ODBĚR 4100906012");
            queued = Queued("4100906012");
            if (queued.Count > 0) Assert.Contains($"^{next.Day}.{next.Month}.{next.Year}^", Assert.Single(queued));
            else Assert.Equal(12, (int)ServerShipment(4100906012)["TYP_AKCE"]);
        }

        [Fact]
        public void DeliveryWithAReturnDeliveryNoteAsksForItsPhoto()
        {
            string row = Ready(Shipment(4100906021, "R", "VRATDL"));
            string s = Outcome(row, "item_status_doruceni");
            Assert.Contains("[dialog \"FOTO VRATDL\"]", s);
            Assert.Contains("Prosím vyfotografujte VRATNÝ DODACÍ LIST!", s);
            Assert.Contains("[camera open]", app.Do("press OK"));
            app.Do("cancelphoto");
        }

        [Fact]
        public void SendNowPostsTheQueueAndTheServerAppliesIt()
        {
            string row = Ready(Shipment(4100906031, "R", "KRT"));
            Outcome(row, "item_status_zakaznik_nezastizen");
            Confirm("Nedodání - zákazník NEZASTIŽEN 4100906031");

            app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");
            Wait(() => Queued("4100906031").Count == 0);
            Assert.Equal(3, (int)ServerShipment(4100906031)["TYP_AKCE"]);
            // The received log keeps the upload's header, which names the list CB/D/month/1.
            Assert.Contains($"\"hlavicka\":\"CB/D/{Month}/1^", app.Dispatcher(HttpMethod.Get, "received"));
            app.Do("menu");
            // Once the queue is sent, the menu's send item no longer shows a GPS count.
            Assert.DoesNotContain(" GPS;", app.Until(x => !x.Contains(" GPS;")));
        }

        [Fact]
        public void ReloadedListKeepsTheDeliveredShipmentDelivered()
        {
            string row = Ready(Shipment(4100906041, "R", "KRT"));
            Outcome(row, "item_status_doruceni");
            Confirm("Dodání zásilky 4100906041");
            app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");
            Wait(() => Queued("4100906041").Count == 0);
            Assert.Equal(2, (int)ServerShipment(4100906041)["TYP_AKCE"]);

            // Toast count before the reload, so an identical toast from an earlier test does not
            // end the wait.
            int mark = Phone.Toasts.Count;
            app.Do("choose menu_subtitle_soupiska");
            // The reload has ended once its toast was shown and the main progress bar is gone.
            Wait(() => Toasted("Aktualizace soupisky...", mark) && !app.Do("screen").Contains("progressBar_main"));
            // The reloaded list comes from a server holding action type 2 for the shipment, and
            // the row stays out of the undelivered view.
            Assert.False(Listed("4100906041"));
            try
            {
                string all = app.Do("choose menu_zasilky_zobrazit_vsechny_i_prazdne");
                Assert.Matches("4100906041[^\n]*Typ akce: DODÁNÍ ZÁSILKY OK", all);
            }
            finally
            {
                app.Do("choose menu_zasilky_zobrazit_vsechny_i_prazdne");
            }
        }

        [Fact]
        public void WithoutTheServerActionsStayQueuedUntilItIsBack()
        {
            string row = Ready(Shipment(4100906051, "R", "KRT"));
            // The server is stopped before the outcome is chosen; the finally block restarts it on
            // the same data folder even if an assertion fails, so later tests find it running.
            app.StopServer();
            try
            {
                Outcome(row, "item_status_doruceni");
                Confirm("Dodání zásilky 4100906051");
                int mark = Phone.Toasts.Count;
                app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");
                // A send attempt without the server ends in the no-connection toast and leaves the
                // action in NeprovedeneAkce.
                Wait(() => Toasted("Není připojení na internet. GPS akce nebyly odeslány.", mark));
                Assert.NotEmpty(Queued("4100906051"));
            }
            finally
            {
                app.StartServer();
            }
            // With the server back, a second send empties the queue and the server holds the
            // delivery.
            app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");
            Wait(() => Queued("4100906051").Count == 0);
            Assert.Equal(2, (int)ServerShipment(4100906051)["TYP_AKCE"]);
        }

        // ---- helpers ----

        static JsonObject Shipment(long num, string svozRozvoz, string baleni, int kusy = 1) => new()
        {
            ["ZASILKA"] = num % 1000000, ["SHIPMENT_NUM"] = num, ["NAME"] = "Test " + num, ["STREET"] = "Zkušební " + num % 1000,
            ["POSTCODE"] = "37001", ["CITY"] = "České Budějovice", ["SVOZ_ROZVOZ"] = svozRozvoz,
            ["ZBOZI"] = new JsonArray(new JsonObject { ["RANK"] = 1, ["KUSY"] = kusy, ["BALENI"] = baleni, ["NAZEV_ZBOZI"] = "Zboží", ["HMOTNOST"] = 10 }),
        };

        /// <summary>NOVAK logged in, list CB/D/month/1 loaded with these shipments added by the dispatcher, a GPS fix,
        /// and a fresh send tick behind (so the service's minute does not send during the test); returns the first one's row.</summary>
        string Ready(params JsonObject[] add)
        {
            app.Reset();
            // Logs in only when the menu does not already offer NOVAK's logout, so consecutive
            // tests keep one session.
            if (!app.Do("menu").Contains("\"Odhlásit (Novák)\"")) app.LogIn();
            app.Reset();
            // A previous test may have left delivered rows shown, which would make Listed find
            // rows that should be gone.
            if (app.Do("menu").Contains("\"Zobrazit i doručené zásilky\" [checked]"))
            {
                app.Do("choose menu_zasilky_zobrazit_vsechny_i_prazdne");           // only undelivered rows, as by default
            }
            if (!app.Do("screen").Contains("etxtCarovyKod_Zasilka_JmenoFirmy: EditText \"\""))
            {
                app.Do("type etxtCarovyKod_Zasilka_JmenoFirmy ");                 // no filter left by another test
            }
            foreach (var z in add)
            {
                // Recorded before the post, so Dispose deletes the shipment even if a later step
                // fails.
                added.Add(z["SHIPMENT_NUM"].ToString());
                app.Dispatcher(HttpMethod.Post, $"lists/CB/D/{Month}/1/shipments", z.ToJsonString());
            }
            // The subtitle shows the loaded list; if it is not list 1, SetList chooses it,
            // otherwise the loaded list is reloaded from the server.
            if (!app.Do("screen").Contains($"/ D/{Month}/1 >"))
            {
                app.SetList(1);
            }
            else
            {
                app.Do("choose menu_subtitle_soupiska");
            }
            // Waits up to 20 seconds until each posted shipment shows as a numbered row.
            Wait(() => add.All(z => Listed(z["SHIPMENT_NUM"].ToString())));
            app.Reset();
            Devices.GiveLocation(48.9759, 14.4803, times: 5);                  // the app averages 5 fixes into its position
            Phone.WaitIdle();
            app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");
            // The pause lets the send just started finish before the test queues its own actions.
            Thread.Sleep(1500);
            return app.Row(add[0]["SHIPMENT_NUM"].ToString());
        }
        /// <summary>Taps the row and chooses the status popup's item.</summary>
        string Outcome(string row, string item)
        {
            // A tap, not a long-press, opens the status popup; AppFixture.Popup long-presses for
            // the other menu.
            Assert.Contains("popup menu:", app.Do("row listViewZasilky " + row));
            return app.Do("popup " + item);
        }

        void Confirm(string toast)
        {
            // Counts toasts before pressing, so only a toast shown after this confirmation
            // satisfies the wait.
            int mark = Phone.Toasts.Count;
            app.Do("press Potvrdit");
            Wait(() => Toasted(toast, mark));
        }

        /// <summary>This toast was shown after the first <paramref name="mark"/> toasts.</summary>
        static bool Toasted(string text, int mark) { lock (Phone.Toasts) return Phone.Toasts.Skip(mark).Contains(text); }

        /// <summary>
        /// A list row in the screen dump starts with # and has the number between spaces, so a
        /// number inside a longer one does not match.
        /// </summary>
        bool Listed(string num) => app.Do("screen").Split('\n').Any(l => l.TrimStart().StartsWith('#') && l.Contains(" " + num + " "));

        /// <summary>The queued actions (NeprovedeneAkce.Parametry) of this shipment on the phone.</summary>
        static List<string> Queued(string num)
        {
            // A fresh read-only connection on each call, disposed on return, so every poll reads
            // the database anew.
            using var db = Db();
            // The LIKE pattern finds the number right after any ^ in Parametry.
            return db.QueryScalars<string>("Select Parametry From NeprovedeneAkce where Parametry like ?", "%^" + num + "%");
        }

        JsonNode ServerShipment(long num)
        {
            var state = JsonNode.Parse(app.Dispatcher(HttpMethod.Get, "state"));
            return state["lists"].AsArray().SelectMany(l => l["shipments"].AsArray()).First(z => z["SHIPMENT_NUM"].ToString() == num.ToString());
        }
    }
}
