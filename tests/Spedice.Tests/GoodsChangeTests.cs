using System.Text.Json.Nodes;
using Android.StandIn;
using Xunit;
using static Spedice.Tests.AppFixture;

namespace Spedice.Tests
{
    /// <summary>Change of a shipment's goods: ZmenaZbozi from the list and without a list, its photo, its upload and the
    /// app's messages for empty or unparsable fields. Runs on NOVAK's list CB/D/month/1; the shipments a test adds are removed again.</summary>
    [Collection("app")]
    public class GoodsChangeTests : IDisposable
    {
        readonly AppFixture app;
        /// <summary>
        /// Shipment numbers this test posted; Dispose deletes them and waits for their rows to
        /// leave the list.
        /// </summary>
        readonly List<string> added = new();
        public GoodsChangeTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// The main screen's search field, also used for the number typed after choosing the change
        /// without a list.
        /// </summary>
        const string Field = "etxtCarovyKod_Zasilka_JmenoFirmy";

        public void Dispose()
        {
            // Closes a camera the photo test may have left open, before Reset returns to
            // MainActivity.
            app.Do("cancelphoto");
            app.Reset();
            added.ForEach(n => app.Dispatcher(HttpMethod.Delete, $"lists/CB/D/{Month}/1/shipments/{n}"));
            // LoadList reloads and redraws until none of the deleted shipments is listed.
            LoadList(() => added.All(n => !Listed(n)));
        }

        [Fact]
        public void ChangedLineIsSavedAfterTheVolumeAndHeightFollowedTheDimensionsAndAnUndo()
        {
            // Open returns the editor's screen, which lists the shipment's two goods lines by
            // index.
            string s = Open(Ready(Shipment(4100908011)));
            Assert.Contains("#0: \"2\" \"KARTON\" \"Krabice\"", s);
            Assert.Contains("#1: \"1\" \"PALETA\" \"Paleta\"", s);
            // Row 1 is the pallet line with RANK 2 and 1,2 x 0,8 x 1 m, 0,96 m3; the edits below
            // act on it.
            Assert.Contains("textView_ZmenaZbozi_nazevZbozi_text: TextView \"Paleta\"", app.Do("row listView_ZmenaZbozi 1"));
            Assert.Contains("editText_ZmenaZbozi_objem_m3: EditText \"1,2\"", app.Do("type editText_ZmenaZbozi_delka_metry 1,5"));   // 1,5 x 0,8 x 1 x 1 ks
            s = app.Do("type editText_ZmenaZbozi_objem_m3 2,4");
            Assert.Contains("editText_ZmenaZbozi_vyska_metry: EditText \"2\"", s);                                                  // 2,4 / 1,5 / 0,8 / 1 ks
            Assert.Contains("toast: PŘEPOČÍTÁNA VÝŠKA podle objemu!", s);
            // Undo restores the pallet line's stored length, volume and height and their neutral
            // background.
            s = app.Do("tap btn_ZmenaZbozi_VratitZmeny");
            Assert.Contains("editText_ZmenaZbozi_delka_metry: EditText \"1,2\" [number, bg #404040]", s);
            Assert.Contains("editText_ZmenaZbozi_objem_m3: EditText \"0,96\" [number, bg #404040]", s);
            Assert.Contains("editText_ZmenaZbozi_vyska_metry: EditText \"1\" [number, bg #404040]", s);

            // A changed field is drawn with another background, which the assertion checks for the
            // new count.
            Assert.Contains("editText_ZmenaZbozi_kusy_pocet: EditText \"2\" [number, bg #f2a715", app.Do("type editText_ZmenaZbozi_kusy_pocet 2"));
            app.Do("select spinner_ZmenaZbozi_baleni_obal 7");
            // After the undo only the count and the packing differ from the stored line.
            s = app.Do("tap btn_ZmenaZbozi_PotvrditZmeny");
            Assert.Contains("toast: Změny zboží byly uloženy...", s);
            Assert.Contains("== MainActivity", s);
            var row = Assert.Single(Changes(4100908011));
            // Spinner item 7 is saved as BEDNA; the fields the undo restored are saved as -1.
            Assert.Equal((2, 2, "BEDNA", -1f, -1f, -1f, -1f, -1f, false), (row.Rank, row.Kusy, row.Baleni, row.Hmotnost, row.Objem, row.Delka, row.Sirka, row.Vyska, row.OdeslanoWWW));
            // The line also records the list (month, number, D) and the driver id the app holds
            // for NOVAK.
            Assert.Equal((Month, 1, "D", 1041), (row.SoupiskaMesic, row.SoupiskaCislo, row.SoupiskaPD, row.IdGlobalRidice));
        }

        [Fact]
        public void SavedChangeAsksForAPhotoWithoutDataAndSendsIt()
        {
            // Only the weight changes here; saving it opens the photo dialog rather than returning
            // to MainActivity.
            Open(Ready(Shipment(4100908021)));
            app.Do("type editText_ZmenaZbozi_hmotnost_kg 11");
            string s = app.Do("tap btn_ZmenaZbozi_PotvrditZmeny");
            Assert.Contains("[dialog \"ZMĚNA ZBOŽÍ\"]", s);
            Assert.Contains("Pořiďte fotodokumentaci!", s);
            Assert.Contains("[camera open]", app.Do("press Fotografovat"));
            // The photo command takes a picture without data, which the app stores for the
            // shipment.
            Assert.Contains("toast: Fotografie bez dat uložena do databáze k zásilce číslo 4100908021.", app.Do("photo"));
            app.Do("cancelphoto");
            Wait(() => app.Dispatcher(HttpMethod.Get, "received").Contains("pda_app_foto2pobocka.php\",\"typ_akce\":\"120\",\"shipment_num\":\"4100908021\""));
        }

        [Fact]
        public void WithoutAListATypedNumberOpensTheChangeOnANewLocalShipment()
        {
            // With no shipments Ready only logs in, shows list 1 and gives a fix; it returns null.
            Ready();
            app.Do("choose menu_zmena_zbozi_bez_soupisky");
            // Thirteen digits: the editor's header shows the first ten as the shipment number.
            app.Do($"type {Field} 4100908931201");
            string s = app.Do("tap button_zmena_zbozi_bez_soupisky_potvrdit_cislo_zasilky");
            Assert.Contains("== ZmenaZbozi", s);
            Assert.Contains("textView_ZmenaZbozi_ZasilkaShipNum: TextView \"4100908931\"", s);
            // A shipment not on the list gets one placeholder line with count 0 and packing "-".
            Assert.Contains("#0: \"0\" \"-\" \"změna zboží bez soupisky\"", s);
            app.Do("type editText_ZmenaZbozi_kusy_pocet 4");
            app.Do("select spinner_ZmenaZbozi_baleni_obal 0");
            Assert.Contains("toast: Změny zboží byly uloženy...", app.Do("tap btn_ZmenaZbozi_PotvrditZmeny"));
            var row = Assert.Single(Changes(4100908931));
            // Spinner item 0 is saved as PALETA; the line gets RANK 2, TransportID 0, the current
            // year and Pobocka 12.
            Assert.Equal((2, 4, "PALETA", 0, DateTime.Now.Year, 12), (row.Rank, row.Kusy, row.Baleni, row.TransportID, row.Rok, row.Pobocka));
        }

        [Fact]
        public void UploadedChangeIsAppliedByTheServerAndAReloadedListShowsIt()
        {
            string num = Ready(Shipment(4100908041));
            Open(num);
            app.Do("type editText_ZmenaZbozi_kusy_pocet 3");
            app.Do("type editText_ZmenaZbozi_hmotnost_kg 12,5");
            app.Do("tap btn_ZmenaZbozi_PotvrditZmeny");
            app.Reset();
            // Sends now; OdeslanoWWW turns true on each saved line once the app has uploaded it.
            app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");
            Wait(() => Changes(4100908041).All(c => c.OdeslanoWWW));
            // The uploaded line carries count 3 and weight 12,5, with -1 for volume and
            // dimensions, then the list and driver fields.
            Assert.Contains($"^4100908041^CB^D^{Month}^1^1^3^^12,5^-1^-1^-1^-1^1041^CB^", app.Dispatcher(HttpMethod.Get, "received"));
            var goods = ServerShipment(4100908041)["ZBOZI"][0];
            // The server took the new count and weight, while OBJEM stays 0.048, the original 0.4
            // x 0.3 x 0.2 m x 2 pieces.
            Assert.Equal((3, 12.5, 0.048), ((int)goods["KUSY"], (double)goods["HMOTNOST"], (double)goods["OBJEM"]));

            // The reloaded row sums up the goods lines and now shows the server's count 3.
            LoadList(() => app.Do("screen").Contains("\"3 KARTON; 1 PALETA; \""));
            Assert.Contains("editText_ZmenaZbozi_kusy_pocet: EditText \"3\"", Open(num));
            string s = app.Do("tap btn_ZmenaZbozi_VratitZmeny");                          // sent: no undo
            Assert.Contains("[dialog \"ZMĚNA ZBOŽÍ JIŽ ODESLÁNA!\"]", s);
        }

        [Fact]
        public void EmptyOrUnparsableFieldsSaveNothing()
        {
            var z = Shipment(4100908051);
            z["ZBOZI"][0]["BALENI"] = "Karton";                                  // the spinner shows it as KARTON: no change either
            Open(Ready(z));
            // An empty count, a letter for weight and a lone comma for volume cannot be parsed, so
            // none of them may count as a change.
            app.Do("type editText_ZmenaZbozi_kusy_pocet ");
            app.Do("type editText_ZmenaZbozi_hmotnost_kg x");
            app.Do("type editText_ZmenaZbozi_objem_m3 ,");
            string s = app.Do("tap btn_ZmenaZbozi_PotvrditZmeny");
            Assert.Contains("toast: Nebyly uloženy žádné změny...", s);
            // No photo dialog appears, as nothing was saved.
            Assert.DoesNotContain("ZMĚNA ZBOŽÍ", s);
            Assert.Empty(Changes(4100908051));
        }

        [Fact]
        public void WithoutAListAnEmptyShortOrWrongNumberGetsTheAppsMessage()
        {
            Ready();
            app.Do("choose menu_zmena_zbozi_bez_soupisky");
            const string Tap = "tap button_zmena_zbozi_bez_soupisky_potvrdit_cislo_zasilky";
            // Nothing typed yet: the empty-number message.
            Assert.Contains("Bylo zadáno prázdné číslo zásilky!", app.Do(Tap));
            app.Reset();
            // Nine digits give the wrong-number dialog.
            app.Do($"type {Field} 410090893");
            Assert.Contains("[dialog \"CHYBNĚ ZADANÉ ČÍSLO ZÁSILKY\"]", app.Do(Tap));
            app.Reset();
            // Thirteen digits whose first ten are zeros yield no shipment number.
            app.Do($"type {Field} 0000000000101");
            Assert.Contains("nebylo detekováno číslo zásilky o 10 znacích", app.Do(Tap));
            app.Reset();
            // A valid shipment number whose last three digits are 100 gets the app's message about
            // goods number 100 and saves nothing.
            app.Do($"type {Field} 4100908941100");
            Assert.Contains("Detekované číslo zboží '100'", app.Do(Tap));
            Assert.Empty(Changes(4100908941));
        }

        // ---- helpers ----

        static JsonObject Shipment(long num) => new()
        {
            ["ZASILKA"] = num % 1000000, ["SHIPMENT_NUM"] = num, ["NAME"] = "Zboží " + num, ["STREET"] = "Zkušební " + num % 1000,
            ["POSTCODE"] = "37001", ["CITY"] = "České Budějovice",
            ["ZBOZI"] = new JsonArray(
                new JsonObject { ["RANK"] = 1, ["KUSY"] = 2, ["BALENI"] = "KARTON", ["NAZEV_ZBOZI"] = "Krabice", ["HMOTNOST"] = 10, ["OBJEM"] = 0.048, ["DELKA"] = 0.4, ["SIRKA"] = 0.3, ["VYSKA"] = 0.2 },
                new JsonObject { ["RANK"] = 2, ["KUSY"] = 1, ["BALENI"] = "PALETA", ["NAZEV_ZBOZI"] = "Paleta", ["HMOTNOST"] = 300, ["OBJEM"] = 0.96, ["DELKA"] = 1.2, ["SIRKA"] = 0.8, ["VYSKA"] = 1 }),
        };

        /// <summary>NOVAK logged in, list CB/D/month/1 shown with these shipments added by the dispatcher, a GPS fix; returns the first's number.</summary>
        string Ready(params JsonObject[] add)
        {
            // This Ready leaves the delivered-rows setting alone, and LoadList clears the search
            // field itself.
            app.Reset();
            if (!app.Do("menu").Contains("\"Odhlásit (Novák)\"")) app.LogIn();
            app.Reset();
            foreach (var z in add)
            {
                // Recorded before the post, so Dispose deletes the shipment even if a later step
                // fails.
                added.Add(z["SHIPMENT_NUM"].ToString());
                app.Dispatcher(HttpMethod.Post, $"lists/CB/D/{Month}/1/shipments", z.ToJsonString());
            }
            // Waits until each posted shipment shows as a row.
            LoadList(() => add.All(z => Listed(z["SHIPMENT_NUM"].ToString())));
            // Five identical fixes, the same point DeliveryTests.Ready gives.
            Devices.GiveLocation(48.9759, 14.4803, times: 5);
            Phone.WaitIdle();
            // Null when called without shipments, as the no-list tests do.
            return add.Length > 0 ? add[0]["SHIPMENT_NUM"].ToString() : null;
        }

        /// <summary>The list CB/D/month/1 (re)loaded in the driver's mode and shown whole, until <paramref name="done"/>; the app marks
        /// shipments the server no longer has after it has shown the list, so the list is shown again until then.</summary>
        void LoadList(Func<bool> done)
        {
            // The check includes CB; any other subtitle makes SetList choose list 1.
            if (!app.Do("screen").Contains($"CB / D/{Month}/1 >"))
            {
                app.SetList(1);
            }
            else
            {
                // Loaded counts the app's log entries for finished list loads, so a higher count
                // means this reload has ended.
                int loaded = Loaded();
                app.Do("choose menu_subtitle_soupiska");
                Wait(() => Loaded() > loaded);
            }
            Thread.Sleep(300);
            Wait(() =>
            {
                // Each round closes whatever is open and retypes the search field to redraw the
                // list, then checks done.
                app.Reset();
                app.Do($"type {Field} x");                 // the first change after a menu choice is no search, the next one is
                // The type command with nothing after it leaves the field empty, so the whole list
                // is shown.
                app.Do($"type {Field} ");
                return done();
            });
        }

        /// <summary>ZmenaZbozi of this shipment, from its row's long-press popup.</summary>
        string Open(string num)
        {
            app.Reset();
            // Popup long-presses the shipment's row and chooses the goods-change item.
            string s = app.Popup(num, "popup_Zalsazky_Grid_zmenit_zbozi");
            // Fails unless the editor opened for this very shipment.
            Assert.Contains("textView_ZmenaZbozi_ZasilkaShipNum: TextView \"" + num + "\"", s);
            return s;
        }

        /// <summary>
        /// The same row test as DeliveryTests.Listed: # at the start, the number between spaces.
        /// </summary>
        bool Listed(string num) => app.Do("screen").Split('\n').Any(l => l.TrimStart().StartsWith('#') && l.Contains(" " + num + " "));

        /// <summary>The saved goods changes (ZasilkaZboziZmeneno) of this shipment on the phone.</summary>
        static List<Change> Changes(long num)
        {
            // A fresh read-only connection on each call, disposed on return.
            using var db = Db();
            // Every saved change line of the shipment, mapped onto Change by column name.
            return db.Query<Change>("Select * From ZasilkaZboziZmeneno where Shipment_num=?", num);
        }

        /// <summary>
        /// The ZasilkaZboziZmeneno columns the tests assert; the tests expect -1 in the float
        /// fields the user did not change.
        /// </summary>
        public class Change
        {
            public int Rank { get; set; }
            public int Kusy { get; set; }
            public string Baleni { get; set; }
            public float Hmotnost { get; set; }
            public float Objem { get; set; }
            public float Delka { get; set; }
            public float Sirka { get; set; }
            public float Vyska { get; set; }
            public int TransportID { get; set; }
            public int Rok { get; set; }
            public int Pobocka { get; set; }
            /// <summary>
            /// True once the app has uploaded the line; the upload test waits for it.
            /// </summary>
            public bool OdeslanoWWW { get; set; }
            public string SoupiskaPD { get; set; }
            public int SoupiskaMesic { get; set; }
            public int SoupiskaCislo { get; set; }
            public int IdGlobalRidice { get; set; }
        }

        JsonNode ServerShipment(long num) => JsonNode.Parse(app.Dispatcher(HttpMethod.Get, "state"))["lists"].AsArray()
            .SelectMany(l => l["shipments"].AsArray()).First(z => z["SHIPMENT_NUM"].ToString() == num.ToString());
    }
}
