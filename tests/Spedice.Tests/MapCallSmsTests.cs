using Android.StandIn;
using Xunit;
using static Spedice.Tests.AppFixture;

namespace Spedice.Tests
{
    /// <summary>Map of the list, geocoding, navigation, calling and texting the recipient, on NOVAK's seed list
    /// CB/D/month/4: 4100120461 and 4100120462 go to one recipient (one group), 4100120463 has no coordinates and no phone
    /// but an address the geocoder knows (Krajinská 17), 4100120464 has an address nobody knows.</summary>
    [Collection("app")]
    public class MapCallSmsTests
    {
        readonly AppFixture app;
        public MapCallSmsTests(AppFixture app) { this.app = app; }

        const double Lat = 48.9759, Lon = 14.4803;   // the fix the other tests expect too

        [Fact]
        public void MapShowsOneMarkerPerGroupTheDriverAndTheDepotAndAMarkersMenu()
        {
            Ready();
            string s = OpenMap();
            Assert.Contains("marker \"4100120461\" (Železářství Kovář, České Budějovice) @48.9667,14.4712", s);
            Assert.DoesNotContain("marker \"4100120462\"", s);                      // same recipient: the group's one marker
            Assert.Contains("marker \"aktuální pozice\" @48.9759,14.4803 icon=oznaceni_moje", s);
            Assert.Matches(@"marker ""VELRALOR depo CB"" @48\.974(5|499),14\.4956 icon=oznaceni_velralor", s);   // kept as float after a restart
            Assert.Contains("4100120464 (Dačice)", s);                               // the "POZOR!" list of those without a place
            app.Do("press OK");

            s = app.Do("marker 4100120461");
            Assert.Contains("popisekPopsat: \"Zobrazit detail zásilky\"", s);
            Assert.Contains("popisekPrejit: \"Navigovat na zásilku\"", s);
            Assert.Contains("popisekDelatTelefonovani: \"Nechat avízo\"", s);
            s = app.Do("popup popisekShowInTable");
            Assert.Contains("== MainActivity", s);
            Assert.Contains("etxtCarovyKod_Zasilka_JmenoFirmy: EditText \"4100120461\"", s);
            app.Do("type etxtCarovyKod_Zasilka_JmenoFirmy ");                      // the next tests want the whole list

            app.SetList(9);                                                          // no shipment with a place: the camera
            var camera = System.Text.RegularExpressions.Regex.Match(OpenMap(), @"map camera ([\d.]+),([\d.]+) ").Groups;   // between driver and depot
            Assert.InRange(double.Parse(camera[1].Value, System.Globalization.CultureInfo.InvariantCulture), 48.97, 48.98);
            Assert.InRange(double.Parse(camera[2].Value, System.Globalization.CultureInfo.InvariantCulture), 14.48, 14.50);
        }

        [Fact]
        public void MapItemGeocodesShipmentsWithoutCoordinatesAndStoresThem()
        {
            Ready();
            Assert.Contains("marker \"4100120463\" (Papírnictví Dudák, České Budějovice) @48.9757,14.4731", OpenMap());
            Assert.Equal((48.9757, 14.4731), Stored(4100120463));                  // the seed's place of Krajinská 17
            Assert.Equal((0d, 0d), Stored(4100120464));                            // ZERO_RESULTS: nothing stored
            Assert.Contains("\"address\":\"Krajinská 17+37001+České Budějovice+CZ\"", app.Dispatcher(HttpMethod.Get, "received"));
        }

        [Fact]
        public void NavigationOpensTheMapyCzRouteGoogleMapsOrTheAddress()
        {
            Ready();
            AddressNavigation(true);
            try
            {
                app.Popup("4100120461", "popup_Zalsazky_Grid_navigace");
                string link = Opened("https://primary.example/procedure/pda_trasa2mapycz.php?r=1&s=14.4803,48.9759&c=14.4712,48.9667");
                using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                {
                    var answer = http.GetAsync(link).Result;                       // what the browser gets from the company's server
                    Assert.Equal(System.Net.HttpStatusCode.Redirect, answer.StatusCode);
                    Assert.Equal("https://mapy.cz/fnc/v1/route?start=14.4803,48.9759&end=14.4712,48.9667&routeType=car_fast", answer.Headers.Location.ToString());
                }
                app.Popup("4100120463", "popup_Zalsazky_Grid_google_mapy");             // no coordinates: geocoded first
                Opened("geo:48.9757,14.4731?q=Krajinsk%C3%A1+17+%C4%8Cesk%C3%A9+Bud%C4%9Bjovice");
                app.Popup("4100120464", "popup_Zalsazky_Grid_navigace");                // no place known: search by address
                Opened("geo:0,0?q=Lesn%C3%AD+999+Da%C4%8Dice");
            }
            finally
            {
                AddressNavigation(false);
            }
            app.Popup("4100120461", "popup_Zalsazky_Grid_navigace");                    // driving navigation in the maps app
            Opened("google.navigation:q=48.9667,14.4712&mode=d");
        }

        [Fact]
        public void CallingTheRecipientAsksAndCallsOrOpensTheDialerWithoutANumber()
        {
            Ready();
            Assert.Contains("Zavolat na číslo +420606200300?", app.Popup("4100120461", "popup_Zalsazky_Grid_menu_tel"));
            app.Do("press Vytočit");
            Opened("android.intent.action.CALL tel:+420606200300");
            Assert.Contains("toast: PRÁZDNÉ TELEFONNÍ ČÍSLO!", app.Popup("4100120463", "popup_Zalsazky_Grid_menu_tel"));
            Opened("android.intent.action.DIAL tel:");
        }

        [Fact]
        public void SmsToTheRecipientIsSentAndItsSentAndDeliveredNoticesShow()
        {
            Ready();
            string s = app.Popup("4100120461", "popup_Zalsazky_Grid_menu_sms");
            Assert.Contains("telefonniCislo: EditText \"+420 606 200 300\"", s);
            app.Do("select spinnerSmsPredlohy 1");
            int sent = Devices.SentSms.Count;
            s = app.Do("tap btnPoslatSms");
            Wait(() => Devices.SentSms.Count > sent && Phone.Toasts.Contains("SMS doručena..."));
            var sms = Devices.SentSms.Last();
            Assert.Equal("+420606200300", sms.To);
            Assert.Equal("Dobry den, dorucuji Vam zasilku, nemohu se dovolat, prosim ozvete se zpet. Za prepravni system VELRALOR Novák", sms.Text);
            Assert.Contains("SMS byla zaslána...", Phone.Toasts);
        }

        [Fact]
        public void SmsToARecipientWithoutANumberGetsTheAppsMessage()
        {
            Ready();
            Assert.Contains("telefonniCislo: EditText \"\"", app.Popup("4100120463", "popup_Zalsazky_Grid_menu_sms"));
            int sent = Devices.SentSms.Count;
            Assert.Contains("[dialog \"PRÁZDNÉ TELEFONNÍ ČÍSLO\"]", app.Do("tap btnPoslatSms"));
            Assert.Equal(sent, Devices.SentSms.Count);
        }

        // ---- helpers ----

        /// <summary>NOVAK logged in, list CB/D/month/4 shown unfiltered and ungrouped, the phone at the fix.</summary>
        void Ready()
        {
            app.LoggedInWithList(4);
            if (app.Do("menu").Split('\n').Any(l => l.Contains("menu_zasilky_grupovat_podle_adresy") && l.Contains("[checked]")))
            {
                app.Do("choose menu_zasilky_grupovat_podle_adresy");
            }
            Fix(Lat, Lon);
            app.Reset();
        }

        /// <summary>The toolbar's map item; returns the map's screen once it has drawn.</summary>
        string OpenMap()
        {
            app.Do("choose menu_zasilky_mapa");
            return app.Until(s => s.Contains("== GoogleMapa") && s.Contains("marker \"VELRALOR depo CB\""));
        }

        /// <summary>The menu's "navigate by address (not GPS)" switch (MapyNavigaceZobrazAdresu) set so.</summary>
        void AddressNavigation(bool on)
        {
            app.Reset();
            if (app.Do("menu").Split('\n').Any(l => l.Contains("menu_zasilky_ikona_mapy_adresa") && l.Contains("[checked]")) != on)
            {
                app.Do("choose menu_zasilky_ikona_mapy_adresa");
            }
            app.Reset();
        }
        /// <summary>Waits until the other app was opened with this link (the last one opened ends so); returns the link.</summary>
        string Opened(string link)
        {
            Wait(() => { lock (Phone.Opened) return Phone.Opened.LastOrDefault()?.EndsWith(" " + link) == true; });
            return link;
        }

        /// <summary>The coordinates of the shipment in the phone's database.</summary>
        static (double, double) Stored(long num)
        {
            using var db = Db();
            return (db.ExecuteScalar<double>("Select Latitude From Zasilka where Shipment_num=?", num), db.ExecuteScalar<double>("Select Longitude From Zasilka where Shipment_num=?", num));
        }
    }
}
