/*
 * Checks photo taking in the app and the uploads the server records for each procedure path. Each
 * test first notes how many uploads were already received (mark) and takes photos through camera
 * or gallery commands. Sent then makes the service send now and polls until enough new uploads for
 * the shipment appear, and Jpeg fetches the kept image to check its size. Phone-side progress is
 * read from the status column of the photo database. Tests that change the list, the fix, console
 * output or the server put them back in finally blocks.
 */
using System.Text.Json.Nodes;
using Android.StandIn;
using Xunit;
using static Spedice.Tests.AppFixture;

namespace Spedice.Tests
{
    /// <summary>Photos: delivery-note and supplier-list photos, the photo grid, photos without a list (camera and
    /// gallery), odometer photos with their reminder, and the queue while the server is away. The images are checked on the
    /// server stand-in. Runs on NOVAK's seed lists CB/D/month/1 (and /2, whose transport wants odometer photos).</summary>
    [Collection("app")]
    public class PhotoTests
    {
        readonly AppFixture app;
        public PhotoTests(AppFixture app) { this.app = app; }

        const double Lat = 48.9759, Lon = 14.4803;   // the fix the other tests expect too

        [Fact]
        public void DeliveryNoteCameraReopensUntilCancelledAndEveryShotReachesTheServer()
        {
            Ready(1);
            // Only uploads after this count belong to this test, since earlier tests' uploads stay
            // in the server's record.
            int mark = Uploads("pda_web_komunikace_foto").Count;
            Assert.Contains("[camera open]", app.Popup("4100120452", "popup_Zalsazky_Grid_autoDorucovani"));
            Assert.Contains("[camera open]", app.Do("photo"));                          // the next page of the delivery note
            app.Do("photo");
            // Cancelling the camera is what ends the delivery-note series and shows the toast.
            Assert.Contains("toast: Fotografování bylo ukončeno.", app.Do("cancelphoto"));
            Assert.Contains("[camera open]", app.Popup("4100120452", "popup_Zalsazky_Grid_autoDodavatelskyList"));
            app.Do("photo");
            app.Do("cancelphoto");

            // Three distinct uploads: the two delivery-note pages, then the supplier-list shot.
            var sent = Sent("pda_web_komunikace_foto", mark, 3, "4100120452");
            // The order of the uploads gives the action codes: delivery-note pages first as "110",
            // the supplier list as "100".
            Assert.Equal(new[] { "110", "110", "100" }, sent.Select(r => (string)r["typ_akce"]));
            Assert.All(sent, r => Assert.StartsWith($"CB/D/{Month}/1^4100120452", (string)r["parametry"]));
            // The shipment, depot code and driver id are compared as one tuple, so any mismatch
            // shows all three.
            Assert.All(sent, r => Assert.Equal(("4100120452", "CB", "1041"), ((string)r["shipment_num"], (string)r["kod_strediska"], (string)r["ID_ridice"])));
            Assert.Matches(@"-DodaciList_Novák_\d+\.jpg$", (string)sent[0]["files"][0]);
            Assert.Equal((1920, 1440), Jpeg(sent[2]));                            // the camera's 4000x3000, long side cut to 1920
        }

        [Fact]
        public void PhotoGridShowsTheShipmentsPhotosAndOpensOneInTheViewer()
        {
            Ready(1);
            // A shipment with no photo opens no grid, only this toast.
            Assert.Contains("toast: Zásilka neobsahuje žádné fotografie...", app.Popup("4100120451", "popup_Zalsazky_Grid_fotogalerie"));
            app.Popup("4100120454", "popup_Zalsazky_Grid_autoDodavatelskyList");
            app.Do("photo");
            app.Do("photo");
            app.Do("cancelphoto");
            string grid = app.Popup("4100120454", "popup_Zalsazky_Grid_fotogalerie");
            Assert.StartsWith("== FotoGrid", grid);
            // The grid must have as many rows as the photo database holds for the shipment.
            Assert.Contains($"gridView1: GridView [{Stored(4100120454).Count} rows]", grid);
            // Links opened before the tap are skipped, so Single checks that the tap opened
            // exactly one.
            int opened = Phone.Opened.Count;
            app.Do("row gridView1 1");
            lock (Phone.Opened) Assert.Matches(@"^opened: android.intent.action.VIEW content://Spedice.Spedice.fileprovider/.*/Pictures/Spedice/Spedice_4100120454-[\d_-]+\.jpg$", Phone.Opened.Skip(opened).Single());
            Assert.StartsWith("== MainActivity", app.Do("tap btnBackFotoGrid"));
        }

        [Fact]
        public void PhotoWithoutAListGoesToTheDepotFromTheCameraAndFromTheGallery()
        {
            Ready(1);
            int mark = Uploads("pda_app_foto2pobocka").Count;
            app.Do("choose menu_foceni_bez_soupisky");
            try
            {
                string s = app.Do("type etxtCarovyKod_Zasilka_JmenoFirmy 4100777001");
                Assert.Contains("button_foceni_bez_soupisky_odeslat_strediska_fofru", s);   // a full number offers the other depot too
                Assert.Contains("[camera open]", app.Do("tap button_foceni_bez_soupisky_odeslat_vlastni_stredisko"));
                app.Do("photo");
                app.Do("cancelphoto");
                app.Do("type etxtCarovyKod_Zasilka_JmenoFirmy 4100777002");
                Assert.Contains("[gallery open]", app.Do("tap button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru"));
                Assert.Contains("[dialog \"FOTO ULOŽENO\"]", app.Do("gallery"));
                app.Do("press OK");

                // The prefix "41007770" matches both typed numbers, and each upload has to name
                // its own number in order.
                var sent = Sent("pda_app_foto2pobocka", mark, 2, "41007770");
                Assert.Equal(new[] { "4100777001", "4100777002" }, sent.Select(r => (string)r["shipment_num"]));
                Assert.All(sent, r => Assert.Equal("120", (string)r["typ_akce"]));
                Assert.StartsWith("FotoBezSoupisky^4100777001", (string)sent[0]["parametry"]);
                Assert.All(sent, r => Assert.True(Jpeg(r).Item1 > 0));
            }
            finally
            {
                // Puts list 1 back on screen after the photo-without-list screen, even when an
                // assertion failed.
                SetList(1);
            }
        }

        [Fact]
        public void OdometerIsRemindedWithABeepAfterDrivingAndStartAndEndPhotosGoToTheDepot()
        {
            Ready(2);
            // The console is swapped for a writer so the played sound's trace can be read; finally
            // restores it.
            var console = Phone.Out;
            var printed = new StringWriter();
            try
            {
                int mark = Uploads("pda_app_foto_tachometr2pobocka").Count;
                Assert.Contains("btn_main_fotoTachometr: Button \"FOTOGRAFOFAT TACHOMETR!\\npřed započetím jízdy\"", app.Until(s => s.Contains("btn_main_fotoTachometr")));
                Assert.Contains("menu_fotografovat_tachometr:", app.Do("menu"));
                // 0.0045° of latitude is about 0.0045 × 111 km, roughly 500 m.
                Fix(Lat + 0.0045, Lon);                                            // 500 m driven without the start photo
                Phone.Out = printed;
                app.Do("type etxtCarovyKod_Zasilka_JmenoFirmy ");                   // a list refresh: the reminder's timer ticks in 1 s
                Assert.Contains("Prosím vyfotografujte stav tachometru před započetím jízdy!!!", app.Until(s => s.Contains("[dialog \"FOTO TACHOMETR\"]"), 40));
                // The writer is read under its lock, since the app writes the sound trace to it
                // from its own thread.
                lock (printed) Assert.Contains("[sound] raw/tachometr_zvuk_bip", printed.ToString());
                Assert.Contains("[camera open]", app.Do("press FOTOGRAFOVAT"));
                app.Do("photo");
                app.Do("cancelphoto");
                // After the start photo the same button turns into the end-of-drive request.
                app.Until(s => s.Contains("FOTOGRAFOFAT TACHOMETR!\\npo ukončení jízdy"));
                app.Do("tap btn_main_fotoTachometr");
                app.Until(s => s.Contains("[camera open]"));
                app.Do("photo");
                app.Do("cancelphoto");
                app.Until(s => !s.Contains("btn_main_fotoTachometr"));                   // both photos taken

                // An empty prefix matches every upload; uploads without shipment_num count as ""
                // in Sent.
                var sent = Sent("pda_app_foto_tachometr2pobocka", mark, 2, "");
                Assert.All(sent, r => Assert.Equal(("130", $"D/{Month}/2", "CB"), ((string)r["typ_akce"], (string)r["soupiska"], (string)r["kod_strediska"])));
                Assert.Matches(@"-Tachometr Start \d+ [\d_-]+\.jpg$", (string)sent[0]["files"][0]);
                Assert.Matches(@"-Tachometr Konec \d+ [\d_-]+\.jpg$", (string)sent[1]["files"][0]);
            }
            finally
            {
                // Restores the console, the fix at the depot and list 1, since list 2 asks for
                // odometer photos and other tests would see them.
                Phone.Out = console;
                app.Reset();
                Fix(Lat, Lon);
                SetList(1);
            }
        }

        [Fact]
        public void WithoutTheServerPhotosStayQueuedAndGoWhenItIsBack()
        {
            Ready(1);
            // The shipment's photo count before, so that exactly one new photo can be checked at
            // the end.
            int mark = Uploads("pda_web_komunikace_foto").Count, before = Stored(4100120453).Count;
            app.StopServer();
            try
            {
                app.Popup("4100120453", "popup_Zalsazky_Grid_autoDodavatelskyList");
                app.Do("photo");
                app.Do("cancelphoto");
                int toasts = Phone.Toasts.Count;
                app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");
                // Only toasts after the noted count are searched, so an older failure toast cannot
                // end the wait.
                Wait(() => { lock (Phone.Toasts) return Phone.Toasts.Skip(toasts).Any(t => t.StartsWith("Chyba získávání odpovědi ze serveru při odeslání fotografií!")); });
                Wait(() => Stored(4100120453).Last() == 0);                         // still waiting (0, not sent 1),
                app.Do("menu");                                                     // and counted in the toolbar
                // The toolbar's send item lists pending work, and a photo count must appear in it.
                app.Until(s => System.Text.RegularExpressions.Regex.IsMatch(s, @"Odeslat data \([^)]*\d FOTO;"));
            }
            finally
            {
                app.StartServer();
            }
            // Restarting the server lets the queued photo go; exactly one distinct upload must
            // arrive.
            Assert.Single(Sent("pda_web_komunikace_foto", mark, 1, "4100120453"));
            // Done only when the new photo is stored and every photo of the shipment has status 1.
            Wait(() => Stored(4100120453).Count == before + 1 && Stored(4100120453).All(s => s == 1));
        }

        // ---- helpers ----

        /// <summary>NOVAK logged in, the list CB/D/month/<paramref name="list"/> shown unfiltered, the fix at the depot.</summary>
        void Ready(int list)
        {
            app.LoggedInWithList(list);
            Fix(Lat, Lon);
        }

        void SetList(int list)
        {
            app.Reset();
            // SetList runs only when the title does not already show the wanted list.
            if (!app.Do("screen").Contains($"/ D/{Month}/{list} >")) app.SetList(list);
            app.Reset();
        }
        /// <summary>The FotoOdeslanoWWW_status of the shipment's photos on the phone (0 waiting, 2 sending, 1 sent), oldest first.</summary>
        static List<int> Stored(long num)
        {
            // Photos are kept in their own database file, not in the main one.
            using var db = Db("SpediceFotoDB.sqlite");
            return db.QueryScalars<int>("Select FotoOdeslanoWWW_status From ZasilkaFoto where Shipment_num=? order by Id", num);
        }

        /// <summary>What the server received on this procedure, oldest first.</summary>
        List<JsonNode> Uploads(string procedure) => app.Dispatcher(HttpMethod.Get, "received").Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(l => JsonNode.Parse(l)).Where(r => (string)r["path"] == "/procedure/" + procedure + ".php").ToList();

        /// <summary>Has the service send now and waits until the server has <paramref name="count"/> more uploads there of
        /// shipments whose number starts so; returns those.</summary>
        List<JsonNode> Sent(string procedure, int mark, int count, string shipment)
        {
            // A missing shipment_num counts as "", and uploads are made distinct by their first
            // file, so a photo sent twice counts once.
            List<JsonNode> Mine() => Uploads(procedure).Skip(mark).Where(r => ((string)r["shipment_num"] ?? "").StartsWith(shipment))
                .DistinctBy(r => (string)r["files"]?[0]).ToList();                  // a photo two ticks at once both sent counts once
            app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");
            // Up to 30 s; the list is queried again after the wait so it holds everything that has
            // arrived.
            Wait(() => Mine().Count >= count, 30);
            return Mine();
        }

        /// <summary>The size of the JPEG the server keeps for this upload.</summary>
        static (int, int) Jpeg(JsonNode upload)
        {
            using var http = new HttpClient();
            // The file name is escaped, because names can hold spaces, as the odometer ones do.
            var bytes = http.GetByteArrayAsync("https://primary.example/standin/files/" + Uri.EscapeDataString((string)upload["files"][0])).Result;
            // SkiaSharp decodes the bytes only to read the image's width and height.
            using var bmp = SkiaSharp.SKBitmap.Decode(bytes);
            return (bmp.Width, bmp.Height);
        }
    }
}
