using Android.StandIn;
using Xunit;
using static Spedice.Tests.AppFixture;

namespace Spedice.Tests
{
    /// <summary>Scanning: the Zebra trigger, the camera scanner, typed codes, the scan history and
    /// scans in the two modes without a list. Runs on NOVAK's seed list CB/D/month/1 (4100120451 carries the
    /// group label VEL-CB-120451 + a 2-digit piece number; its goods: rank 1 two pieces, rank 2 one).</summary>
    [Collection("app")]
    public class ScanTests
    {
        readonly AppFixture app;
        public ScanTests(AppFixture app) { this.app = app; }

        const string Field = "etxtCarovyKod_Zasilka_JmenoFirmy";

        [Fact]
        public void ZebraTriggerShowsTheScannedShipmentAlsoFromAGroupLabel()
        {
            Restart(zebra: true);
            try
            {
                Ready();
                Assert.False(Devices.DataWedgeEnabled);                                   // the app took the scanner from DataWedge
                Assert.Equal(new[] { "4100120453" }, Shown(Trigger("004100120453101")));
                Assert.Equal(new[] { "4100120451" }, Shown(Trigger("VEL-CB-12045103")));
            }
            finally
            {
                Restart(zebra: false);
            }
        }

        [Fact]
        public void CameraScanShowsTheShipmentCancelKeepsTheListAndAnUnknownOneIsReported()
        {
            Ready();
            Assert.Contains("[camera scanner open]", Scanner());
            Assert.Equal(4, Shown(app.Do("cancelscan")).Count);
            Scanner();
            Assert.Equal(new[] { "4100120452" }, Shown(app.Do("scan 4100120452")));
            Scanner();
            string s = app.Do("scan 4100999999");
            Assert.Contains("Čárový kód zásilky '4100999999' nebyl nalezen v seznamu zásilek...", s);
            Assert.Equal(4, Shown(s).Count);                                               // the whole list again
            Scanner();
            Assert.Contains("toast: Čárový kód '1234' nevypadá jako číslo zásilky...", app.Do("scan 1234"));
        }

        [Fact]
        public void TypedCodeShowsTheShipmentAndEnterKeepsItAnUnknownOneShowsNone()
        {
            Ready();
            app.Do("type " + Field + " 4100120454");
            Assert.Equal(new[] { "4100120454" }, Shown(app.Do("enter " + Field)));
            app.Do("type " + Field + " 4100999999");
            string s = app.Do("enter " + Field);
            Assert.Empty(Shown(s));
            Assert.Contains("\"ZÁSILKY (0 z 4)\"", s);
        }

        [Fact]
        public void HistoryButtonsRecallTheLastThreeScans()
        {
            Ready();
            app.Do("choose menu_zmena_zbozi_bez_soupisky");
            foreach (var code in new[] { "4100120451101", "4100120452101", "4100120453101", "4100120454201" })
            {
                Scanner();
                app.Do("scan " + code);
                Assert.Contains("textView_ZmenaZbozi_ZasilkaShipNum: TextView \"" + code[..10] + "\"", app.Do("press ZMĚNA"));
                app.Reset();
            }
            string s = app.Do("screen");
            Assert.Contains("button_historie_skenovani_1: Button \"4100120454201\"", s);
            Assert.Contains("button_historie_skenovani_2: Button \"4100120453101\"", s);
            Assert.Contains("button_historie_skenovani_3: Button \"4100120452101\"", s);
            Assert.Contains(Field + ": EditText \"4100120452101\"", app.Do("tap button_historie_skenovani_3"));
        }

        [Fact]
        public void ScanInPhotoModeFillsTheNumberAndInGoodsModeOpensTheGoodsChange()
        {
            Ready();
            app.Do("choose menu_foceni_bez_soupisky");
            string code = "4100120451201CBCBCB" + DateTime.Now.ToString("yy"), s = "";
            int mark = 0;
            for (int i = 0; i < 3 && !s.Contains(Field + ": EditText \"" + code + "\""); i++)   // again if a list-check dialog came over the scan
            {
                Scanner();
                mark = Phone.Toasts.Count;
                app.Do("scan VEL-CB-12045103");                                              // piece 3 = rank 2, piece 1
                s = app.Until(x => x.Contains(Field + ": EditText \"" + code + "\"") || x.Contains("[dialog \"NOVĚ"));
            }
            Assert.Contains(Field + ": EditText \"" + code + "\"", s);
            lock (Phone.Toasts) Assert.Contains("Vyber akci pro oskenovaný čárový kód '" + code + "'...", Phone.Toasts.Skip(mark));
            Assert.Contains("button_foceni_bez_soupisky_odeslat_strediska_fofru:", s);

            app.Do("choose menu_zmena_zbozi_bez_soupisky");
            Scanner();
            Assert.Contains("Byl naskenován čárový kód '4100120453101'.", app.Do("scan 4100120453101"));
            s = app.Do("press ZMĚNA");
            Assert.Contains("== ZmenaZbozi", s);
            Assert.Contains("textView_ZmenaZbozi_ZasilkaShipNum: TextView \"4100120453\"", s);
            app.Reset();
        }

        /// <summary>Taps SKENUJ until the camera scanner is open (a dialog of the app's list check over the screen is closed first).</summary>
        string Scanner()
        {
            string s = app.Do("tap btnSkenuj");
            for (int i = 0; i < 3 && !s.Contains("[camera scanner open]"); i++)
            {
                app.Reset();
                s = app.Do("tap btnSkenuj");
            }
            return s;
        }

        /// <summary>The user pulls the Zebra's trigger over a code once the scanner waits for it.</summary>
        string Trigger(string code)
        {
            Wait(() => Devices.ZebraScanner?.IsReadPending == true);
            Assert.Equal("zebra", Devices.Scan(code));
            Phone.WaitIdle();
            return app.Do("screen");
        }

        /// <summary>The user quits the app (Back, Ukončit) and starts it again, on a Zebra phone or not.</summary>
        void Restart(bool zebra)
        {
            app.Quit();
            Devices.Zebra = zebra;
            Phone.Launch();
            app.Reset();
        }

        /// <summary>NOVAK logged in, list CB/D/month/1 set (driver mode), the whole list shown.</summary>
        void Ready()
        {
            app.LoggedInWithList(1);
            app.Do("type " + Field + " x");
            app.Do("type " + Field + " ");
            Wait(() => Shown(app.Do("screen")).Count == 4);
        }

        static List<string> Shown(string screen) => screen.Split('\n').Where(l => l.TrimStart().StartsWith('#'))
            .Select(l => System.Text.RegularExpressions.Regex.Match(l, @" (\d{10}) ").Groups[1].Value).Where(n => n != "").ToList();
    }
}
