/*
 * Shows the shipments of the current transport as markers on a Google map and offers a menu for
 * each marker. OnCreate hosts a map fragment and asks it for the map. OnMapReady, called back once
 * the map exists, queries the shipments from the shared SQLite connection under
 * GlobalVars.CollisionLock and adds one marker per shipment group, plus markers for the driver's
 * position and the depot; it then picks a centre and zoom and subscribes to info-window
 * long-presses. The long-press handler reads the marker's Tag to find the shipment again and
 * routes the chosen menu item to a detail screen, navigation, a phone call or back to the shipment
 * list.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using SQLite;
using Xamarin.Essentials;
using Android.Net;
using Android.Support.V4.App;

namespace Spedice
{
    /// <summary>
    /// Portrait-only activity in SingleInstance launch mode, so it is the sole activity of its own
    /// task and activities it starts, such as the detail screen, open in a different task.
    /// </summary>
    [Activity(Label = "O programu SPEDICE řidič", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, Icon = "@mipmap/ic_spedice_oble_ridic", Theme = "@style/ThemeSpedice", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class GoogleMapa : FragmentActivity, IOnMapReadyCallback
    {
        /// <summary>
        /// Set once in OnMapReady; null until the fragment delivers the map.
        /// </summary>
        GoogleMap GMap;
        /// <summary>
        /// Close button; it also serves as the anchor view for the long-press popup menu.
        /// </summary>
        ImageButton btnZavrit;

        /// <summary>
        /// Builds the layout and attaches the map fragment; everything that needs the map waits for
        /// OnMapReady.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //NO TITLE
            try
            {
                // A window feature can only be requested before content is set, so this must come
                // before SetContentView; any exception is swallowed and the activity continues
                // without the feature.
                Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);
            }
            catch
            {
            }

            // Create your application here
            SetContentView(Resource.Layout.GoogleMapa);

            //nacteni a funkčnost tlačítka Zavřít:
            btnZavrit = FindViewById<ImageButton>(Resource.Id.imageButtonZavrit);
            // Finish ends this activity; nothing is saved or reset on close.
            btnZavrit.Click += (sender, e) =>
            {
                Finish();
            };

            // Looking the fragment up by tag first means a fragment restored by the
            // FragmentManager after recreation is reused, instead of a second map being added on
            // top of it.
            var fragment = SupportFragmentManager.FindFragmentByTag("SpediceRidicMapaSoupisky") as SupportMapFragment;
            if (fragment == null)
            {
                // Normal map type with zoom buttons and compass; these options only apply when a
                // new fragment is created here.
                var mapOptions = new GoogleMapOptions().InvokeMapType(GoogleMap.MapTypeNormal).InvokeZoomControlsEnabled(true).InvokeCompassEnabled(true);
                var fragTx = SupportFragmentManager.BeginTransaction();
                fragment = SupportMapFragment.NewInstance(mapOptions);
                fragTx.Add(Resource.Id.mapFragmentSpedice, fragment, "SpediceRidicMapaSoupisky");
                fragTx.Commit();
            }
            // The map is delivered asynchronously on the main thread; this activity passes itself
            // as the callback, so OnMapReady receives it.
            fragment.GetMapAsync(this);
        }

        /// <summary>
        /// Does all map work in order: loads shipments, places markers, frames the camera and
        /// finally wires the long-press handler, after every marker exists.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            GMap = googleMap;

            // Starts empty so that a failed query still leaves a usable list; the map then shows
            // only the driver and depot markers.
            List<Zasilka> zasilky_list = new List<Zasilka>();
            try
            {
                // Database access is serialized on the shared lock, so these queries do not
                // interleave with other code that uses GlobalVars.Databaze under the same lock.
                lock (GlobalVars.CollisionLock)
                {
                    if (GlobalVars.Zobrazovat_vsechny_i_dorucene_zasilky == true)
                    {
                        // Parameters bind positionally to the ? placeholders: transport ID first,
                        // then centre. Sorting by Grupa_cislo keeps the shipments of one group
                        // adjacent, which the one-marker-per-group check in the loop depends on.
                        zasilky_list = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where TransportID=? and Stredisko_velralor=? and AdresaAktualneStazenaWWWtyp>=0 order by Grupa_cislo asc", GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_velralor);
                    }
                    else
                    {
                        // Same query with an extra TypAkce=0 filter, used when
                        // GlobalVars.Zobrazovat_vsechny_i_dorucene_zasilky is not true.
                        zasilky_list = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where TransportID=? and Stredisko_velralor=? and AdresaAktualneStazenaWWWtyp>=0 and TypAkce=0 order by Grupa_cislo asc", GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_velralor);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the user sees a toast and the error is logged; execution continues
                // with the empty list.
                Funkce.ShowToast("Nepodařilo se načíst seznam zásilek pro zobrazení na mapě!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(2, "Nepodařilo se načíst seznam zásilek pro zobrazení na mapě: " + ex.Message);
            }


            // The average sums are divided only when no shipment has coordinates. Otherwise the
            // camera centre comes from the min/max bounds.
            double lon_prumer = 0;
            double lat_prumer = 0;
            // Bounds start inverted, with min above and max below any real value, so the first
            // shipment with coordinates sets both ends. If no shipment has coordinates they stay
            // inverted, which the centring step below detects.
            double lon_min = 9999;
            double lon_max = -9999;
            double lat_min = 9999;
            double lat_max = -9999;

            // 1) z db vyberu sdružené zásilky podle grupy_cislo, pro každou ZavaseID jeden záznam např. zásilky 12345, 12346 se skupinou = 22
            // 2) vypsat jen jeden bod a do jeho názvu přidat text: 3 zásilky 12345, 12346...
            int gr_cislo_old = 0;
            // Shipments without usable coordinates are counted and listed here for the warning
            // dialog and the log entry.
            int pocet_bodu_bez_gps = 0;
            string vypis_bodu_bez_gps = "";

            // Counts shipments with coordinates and, later, the driver and depot markers; it is
            // the divisor for the averages.
            int pocet_vykreslenych_bodu = 0;

            foreach (Zasilka z in zasilky_list)
            {
                // Only strictly positive latitude and longitude count as usable; a zero or
                // negative value sends the shipment to the missing-position list.
                if ((z.Longitude > 0) && (z.Latitude > 0)) 
                {
                    pocet_vykreslenych_bodu = pocet_vykreslenych_bodu + 1;
                    lon_prumer = lon_prumer + z.Longitude;
                    lat_prumer = lat_prumer + z.Latitude;
                    if (z.Longitude < lon_min) lon_min = z.Longitude;
                    if (z.Longitude > lon_max) lon_max = z.Longitude;
                    if (z.Latitude < lat_min) lat_min = z.Latitude;
                    if (z.Latitude > lat_max) lat_max = z.Latitude;
                    // One marker per run of equal Grupa_cislo: a shipment gets a marker when the
                    // previous row's group differs or was 0. Example: groups 0, 0, 22, 22, 23 give
                    // markers for the first, second, third and fifth shipment. Every shipment with
                    // coordinates still widens the bounds, even without its own marker.
                    if (gr_cislo_old == 0 || z.Grupa_cislo != gr_cislo_old)
                    {
                        string nazev_zasilky = z.Shipment_num.ToString();
                        // Example: shipment 12345 with Grupa_pocet_zasilek_celkem 3 is titled
                        // "12345 (3 zásilek)"; with 0 the title is just the number.
                        if (z.Grupa_pocet_zasilek_celkem > 0) nazev_zasilky = nazev_zasilky + " (" + z.Grupa_pocet_zasilek_celkem.ToString() + " zásilek)";
                        // The marker tag carries ZasilkaID, which the long-press menu later parses
                        // to load the shipment. The title is the shipment number (with the group's
                        // count when it has one) and the snippet is "name, city".
                        MapaPridatBod(GMap, z.ZasilkaID, z.Latitude, z.Longitude, nazev_zasilky, z.Name + ", " + z.City);
                    }
                }
                else
                {
                    //zde jsou nalezeny nějaké zásilky s kterých nemůžeme zobrazit značku na mapě
                    pocet_bodu_bez_gps = pocet_bodu_bez_gps + 1;
                    // Each skipped shipment adds one line of the form number, then the city in
                    // parentheses, then a newline.
                    vypis_bodu_bez_gps = vypis_bodu_bez_gps + z.Shipment_num.ToString() + " (" + z.City + ")" + System.Environment.NewLine;
                }
                // Updated for every shipment, including those without coordinates, so the group
                // comparison always looks at the immediately preceding row of the sorted list.
                gr_cislo_old = z.Grupa_cislo;
            }

            // The dialog only appears when at least one shipment was skipped; its OK button just
            // closes it.
            if (pocet_bodu_bez_gps > 0)
            {
                new Android.App.AlertDialog.Builder(this).SetTitle("POZOR!").SetMessage("Tyto zásilky nejsou zobrazeny na mapě díky chybějícím údajům o poloze!" + System.Environment.NewLine + System.Environment.NewLine + vypis_bodu_bez_gps).SetPositiveButton("OK", (senderAlert, args) =>
                {
                    //nic
                }).Show();
                Funkce.ErrorLogZapisZaznam(0, "POZOR! " + pocet_bodu_bez_gps.ToString() + " zásilek ve městech: " + vypis_bodu_bez_gps + "není zobrazeno na mapě díky chybějícím GPS souřadnicím!");
            }
            // The count here covers shipments only, because the driver and depot are added to
            // pocet_vykreslenych_bodu afterwards. It counts each shipment with coordinates,
            // including those that share a group marker.
            Funkce.ShowToast("Na mapě zobrazeno " + pocet_vykreslenych_bodu.ToString() + " zásilek.", false);

            //Pozice depa a pozice řidiče:
            if (GlobalVars.GpsCurrentLocation != null)
            {
                // The driver's position goes into the averages only, not the bounds, so it affects
                // the camera only when no shipment has coordinates.
                if (GlobalVars.GpsCurrentLocation.Latitude > 0 && GlobalVars.GpsCurrentLocation.Longitude > 0)
                {
                    // Tag 0 keeps the long-press menu from treating this marker as a shipment, and
                    // its title does not match the depot title, so menu choices on it do nothing.
                    MapaPridatBod(GMap, 0, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsCurrentLocation.Longitude, "aktuální pozice", "", "home");
                    lon_prumer = lon_prumer + GlobalVars.GpsCurrentLocation.Longitude;
                    lat_prumer = lat_prumer + GlobalVars.GpsCurrentLocation.Latitude;
                    pocet_vykreslenych_bodu = pocet_vykreslenych_bodu + 1;
                };
            }
            // The depot marker is drawn only when both stored coordinates are positive; like the
            // driver, it feeds the averages but not the bounds.
            if (GlobalVars.GpsPolohaStrediskaFofru_delka > 0 && GlobalVars.GpsPolohaStrediskaFofru_sirka > 0 && GlobalVars.GpsPolohaStrediskaFofru_sirka > 0 && GlobalVars.GpsPolohaStrediskaFofru_delka > 0)
            {
                // This title string is also how the long-press handler recognises the depot. Both
                // places must build exactly "VELRALOR depo " + Stredisko_velralor. Note the order:
                // latitude (sirka) first, then longitude (delka).
                MapaPridatBod(GMap, 0, GlobalVars.GpsPolohaStrediskaFofru_sirka, GlobalVars.GpsPolohaStrediskaFofru_delka, "VELRALOR depo " + GlobalVars.Stredisko_velralor, "", "stredisko_velralor");
                lon_prumer = lon_prumer + GlobalVars.GpsPolohaStrediskaFofru_delka;
                lat_prumer = lat_prumer + GlobalVars.GpsPolohaStrediskaFofru_sirka;
                pocet_vykreslenych_bodu = pocet_vykreslenych_bodu + 1;
            }

            //Scale zoomu:
            //world = 1
            //continent = 5
            //city = 10
            //streets = 15
            //buildings = 20
            //atom nucleus = 25

            double xe = 0;
            double ye = 0;

            // The zoom is chosen from the spans of the shipment bounds; tests run from widest to
            // narrowest and the first match wins.
            int mapa_zoom = 9; //výchozí hodnota

            // With no shipment coordinates, each span is |-9999 - 9999| = 19998, which lands in
            // the widest case and gives zoom 8.
            double rozpeti_WE = Math.Abs(lon_max - lon_min);
            double rozpeti_SN = Math.Abs(lat_max - lat_min);
            // Example: spans of 0.3 longitude and 0.2 latitude fail the first two tests and pass
            // the third (0.3 > 0.24), giving zoom 10.
            if (rozpeti_WE > 0.9 || rozpeti_SN > 0.7)
            {
                mapa_zoom = 8; //celá ČR
            }
            else if (rozpeti_WE > 0.4 || rozpeti_SN > 0.4)
            {
                mapa_zoom = 9; //celá moravy
            }
            else if (rozpeti_WE > 0.24 || rozpeti_SN > 0.24)
            {
                mapa_zoom = 10; //moravs.část (až 0.24)            
            }
            else if (rozpeti_WE > 0.12 || rozpeti_SN > 0.1)
            {
                mapa_zoom = 11; //větší město (až 0.12)            
            }
            else if (rozpeti_WE > 0.06 || rozpeti_SN > 0.04)
            {
                mapa_zoom = 12; //menší město (až 0.06)            
            }
            else //jinak velmi malé město
            {
                mapa_zoom = 13; //malé město okolo střed. bodu            
            }

            // Example: shipments between longitudes 16.5 and 17.1 centre the camera at 16.8; the
            // driver and depot do not move this centre.
            xe = (lon_max + lon_min) / 2; //střed mezí
            ye = (lat_max + lat_min) / 2; //střed mezí
            // Inverted bounds mean no shipment had coordinates. If nothing was drawn at all, the
            // untouched bounds give (9999 + -9999) / 2 = 0 for both axes, so the camera goes to
            // 0,0 at zoom 8.
            if (lon_min > lon_max && pocet_vykreslenych_bodu > 0)
            {
                // No shipment widened the bounds, so the camera centres on the driver and depot.
                xe = lon_prumer / pocet_vykreslenych_bodu;
                ye = lat_prumer / pocet_vykreslenych_bodu;
            }

            // LatLng takes latitude first, so ye comes before xe; MoveCamera jumps there without
            // animation.
            var iv = CameraUpdateFactory.NewLatLngZoom(new LatLng(ye, xe), mapa_zoom);
            GMap.MoveCamera(iv);

            // Each OnMapReady call adds one subscription; the handler works on the markers created
            // above.
            GMap.InfoWindowLongClick += GMap_InfoWindowLongClick;
        }


        /// <summary>
        /// Runs when the user long-presses a marker's info window. It only builds and shows the
        /// popup; the real work happens when a menu item is clicked, using the marker captured from
        /// this event.
        /// </summary>
        private void GMap_InfoWindowLongClick(object sender, GoogleMap.InfoWindowLongClickEventArgs e)
        {
            //MENU PRO ZVOLENOU ZÁSILKU:
            try
            {
                //Event nastane když uživatel dlouze stiskne InfoWindow (popisek v mapě u zásilky, který se zobrazí poklepem na značku dané zásilky)
                PopupMenu menu = new PopupMenu(this, btnZavrit, Android.Views.GravityFlags.Left);
                // Item IDs not handled in the switch statements below are ignored.
                menu.Inflate(Resource.Menu.RidicDetailZasilky);
                menu.MenuItemClick += (s, a) =>
                {
                    // The marker is checked only when an item is clicked, not when the menu opens.
                    if (e.Marker == null)
                    {
                        Funkce.ShowToast("CHYBA nelze najít záznam...", false);
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA GoogleMap.InfoWindowLongClickEventArgs - e.Marker == null");
                    }
                    else
                    {
                        // Shipment markers carry ZasilkaID as their tag; the driver and depot
                        // carry 0. A failed parse also leaves 0, so both cases fall through to the
                        // depot title check.
                        Int32.TryParse(e.Marker.Tag.ToString(), out int zasilka_id_proma); //zásilkaID je uloženo v marker.Tag
                        if (zasilka_id_proma > 0)
                        {
                            List<Zasilka> zasilky_list = new List<Zasilka>();
                            try
                            {
                                lock (GlobalVars.CollisionLock)
                                {
                                    // Re-reads the shipment by ID within the current transport and
                                    // centre, so the menu acts on current database values rather
                                    // than on what the marker showed. It uses the same lock as
                                    // OnMapReady.
                                    zasilky_list = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where TransportID=? and Stredisko_velralor=? and ZasilkaID=?", GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_velralor, zasilka_id_proma);
                                }
                            }
                            catch (Exception ex)
                            {
                                Funkce.ShowToast("Nepodařilo se načíst zásilku z mapy!" + System.Environment.NewLine + ex.Message, false);
                                Funkce.ErrorLogZapisZaznam(2, "Nepodařilo se načíst zásilku z mapy: " + ex.Message);
                            }

                            // An empty result, from a failed query or a shipment no longer in the
                            // current transport and centre, skips every action and reports that
                            // the shipment was not found.
                            if (zasilky_list.Count > 0)
                            {
                                //Otevření detailu zásilky                   
                                switch (a.Item.ItemId)
                                {
                                    // Detail view: gathers the shipment and its goods rows and
                                    // opens DetailZasilky.
                                    case Resource.Id.popisekPopsat:
                                        //"Zobrazit detail zásilky" 
                                        //Načtení detailu zboží zásilky z ZasilkaZbozi
                                        string zasilasezbozi_detail = "";
                                        try
                                        {
                                            lock (GlobalVars.CollisionLock)
                                            {
                                                // The goods rows of the shipment are joined into one
                                                // multiline string that travels with the detail
                                                // array below.
                                                List<ZasilkaZbozi> zasilkazbozi_list = GlobalVars.Databaze.Query<ZasilkaZbozi>("Select * From ZasilkaZbozi where ZasilkaID=?", zasilky_list[0].ZasilkaID);
                                                foreach (ZasilkaZbozi z in zasilkazbozi_list)
                                                {
                                                    // Each row becomes one line of rank, pieces,
                                                    // packaging, goods name, weight in kg and volume in
                                                    // m3. A failed query keeps whatever text was built
                                                    // before the error.
                                                    zasilasezbozi_detail = zasilasezbozi_detail + z.Rank.ToString() + ": " + z.Kusy.ToString() + " " + z.Baleni + " " + z.Nazev_zbozi + " " + z.Hmotnost.ToString() + " kg " + z.Objem.ToString() + " m3" + System.Environment.NewLine;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Toast.MakeText(this, "Nepodařilo se načíst detail zboží zásilky " + zasilky_list[0].Shipment_num.ToString() + "!!! " + ex.Message, ToastLength.Long).Show();
                                            Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se načíst detail zboží zásilky " + zasilky_list[0].Shipment_num.ToString() + ": " + ex.Message);
                                        }

                                        //Přesměrování zobrazení
                                        Intent C_detailZasilky = new Intent(this, typeof(DetailZasilky));
                                        // Entries are positional and have no keys, so the
                                        // receiving activity must read them in exactly this order;
                                        // adding, removing or reordering an entry shifts every
                                        // later index.
                                        string[] detail_zasilka;
                                        // Dobirka is rounded and formatted with N0, meaning no
                                        // decimals and the current culture's group separators. The
                                        // total entry adds the rounded Dobirka and the rounded
                                        // Prepravne: 1234.6 and 200.4 give 1235 + 200 = 1435. A
                                        // null Externi_barcode becomes an empty string.
                                        detail_zasilka = new string[] {
                                                             zasilky_list[0].ZasilkaID.ToString()
                                                            ,zasilky_list[0].TransportID.ToString()
                                                            ,zasilky_list[0].Rok.ToString()
                                                            ,zasilky_list[0].Pobocka.ToString()
                                                            ,zasilky_list[0].Zasilka_cislo.ToString()
                                                            ,zasilky_list[0].Shipment_num.ToString()

                                                            ,zasilky_list[0].Centre_origin
                                                            ,zasilky_list[0].Centre_from
                                                            ,zasilky_list[0].Centre_to

                                                            ,zasilky_list[0].Modul
                                                            ,zasilky_list[0].Total_colli.ToString()
                                                            ,zasilky_list[0].Total_weight.ToString()
                                                            ,zasilky_list[0].Total_volume.ToString()
                                                            ,zasilky_list[0].Name
                                                            ,zasilky_list[0].Street
                                                            ,zasilky_list[0].Postcode
                                                            ,zasilky_list[0].City
                                                            ,zasilky_list[0].Country
                                                            ,zasilky_list[0].Contact_per
                                                            ,zasilky_list[0].Contact_tel
                                                            ,zasilky_list[0].Contact_email

                                                            ,zasilky_list[0].Opposite_Name
                                                            ,zasilky_list[0].Opposite_Street
                                                            ,zasilky_list[0].Opposite_Postcode
                                                            ,zasilky_list[0].Opposite_City
                                                            ,zasilky_list[0].Opposite_Country
                                                            ,zasilky_list[0].Opposite_Contact_per
                                                            ,zasilky_list[0].Opposite_Contact_tel
                                                            ,zasilky_list[0].Opposite_Contact_email

                                                            ,zasilky_list[0].Deliv_date
                                                            ,zasilky_list[0].Note
                                                            ,Math.Round((double)zasilky_list[0].Dobirka).ToString("N0")
                                                            ,zasilky_list[0].Svoz_rozvoz
                                                            ,zasilky_list[0].Memo
                                                            ,zasilky_list[0].ZboziSumarne
                                                            ,zasilky_list[0].ZboziItemsy
                                                            ,zasilky_list[0].Stredisko_velralor
                                                            ,zasilky_list[0].Grupa_cislo.ToString()
                                                            ,zasilky_list[0].Grupa_pocet_zasilek_celkem.ToString()
                                                            ,zasilasezbozi_detail
                                                            ,zasilky_list[0].Prepravne.ToString("N0")
                                                            ,(Math.Round((double)zasilky_list[0].Dobirka) + Math.Round((double)zasilky_list[0].Prepravne)).ToString("N0")
                                                            ,zasilky_list[0].Externi_barcode ?? ""
                                                            ,zasilky_list[0].Platba_kartou_csob.ToString()
                                                        };

                                        // Passed under the key zasilka_detail_klic; this activity
                                        // is not finished and stays open.
                                        C_detailZasilky.PutStringArrayListExtra("zasilka_detail_klic", detail_zasilka);
                                        StartActivity(C_detailZasilky);
                                        break;
                                    // Navigation has two routes chosen by
                                    // GlobalVars.MapyNavigaceZobrazAdresu: intents built here when
                                    // true, Xamarin.Essentials Map.OpenAsync otherwise. Both
                                    // prefer coordinates and fall back to the address.
                                    case Resource.Id.popisekPrejit:
                                        //"Navigovat na zásilku"  
                                        if (GlobalVars.MapyNavigaceZobrazAdresu == true)
                                        {
                                            // Street and city joined by a space; used as the
                                            // address text when no coordinates exist.
                                            string routeText = zasilky_list[0].Street + " " + zasilky_list[0].City;
                                            if (zasilky_list[0].Latitude > 0 && zasilky_list[0].Longitude > 0)
                                            {
                                                var location4 = new Xamarin.Essentials.Location(zasilky_list[0].Latitude, zasilky_list[0].Longitude); //GPS souřadnice pokud jsou známy
                                                Android.Net.Uri gmmIntentUri = Funkce.MapyCZurl_dleSouradnic(location4);
                                                Intent mapIntent = new Intent(Intent.ActionView, gmmIntentUri);
                                                // ResolveActivity returns null when no installed app
                                                // handles the URI; in that case nothing is started
                                                // and nothing is shown.
                                                if (mapIntent.ResolveActivity(PackageManager) != null)
                                                {
                                                    StartActivity(mapIntent);
                                                } 
                                            }
                                            else
                                            {
                                                //Adresa ulice v textové podobě
                                                routeText = string.Format("geo:0,0?q={0}", System.Net.WebUtility.UrlEncode(routeText));
                                                // Example: street "Main 5" in city "Town" yields
                                                // geo:0,0?q=Main+5+Town, since UrlEncode turns
                                                // spaces into plus signs.
                                                Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse(routeText);
                                                Android.Content.Intent mapIntent = new Android.Content.Intent(Intent.ActionView, gmmIntentUri);
                                                StartActivity(mapIntent);
                                            }
                                        }
                                        else
                                        {
                                            string routeText = zasilky_list[0].Street + " " + zasilky_list[0].City;
                                            // The toast only appears when
                                            // GlobalVars.ZobrazovatToasty is true; navigation goes
                                            // ahead either way.
                                            if (GlobalVars.ZobrazovatToasty == true) Toast.MakeText(this, "Navigovat na adresu " + routeText, ToastLength.Short).Show();
                                            if (zasilky_list[0].Latitude > 0 && zasilky_list[0].Longitude > 0)
                                            {
                                                //1) Otevrit Mapu pomocí souřadnic
                                                var location4 = new Xamarin.Essentials.Location(zasilky_list[0].Latitude, zasilky_list[0].Longitude); //GPS souřadnice pokud jsou známy
                                                // Driving mode asks the map app for a driving route;
                                                // OpenAsync is started without awaiting, so the
                                                // handler returns at once.
                                                var options3 = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };
                                                Map.OpenAsync(location4, options3);
                                            }
                                            else //2) Otevřít Mapu pomocí zadané adresty
                                            {
                                                // Without coordinates, the placemark carries name,
                                                // street, postcode and city, and routeText is passed
                                                // as the label.
                                                var placemark = new Xamarin.Essentials.Placemark
                                                {
                                                    FeatureName = zasilky_list[0].Name,
                                                    Thoroughfare = zasilky_list[0].Street,
                                                    PostalCode = zasilky_list[0].Postcode,
                                                    Locality = zasilky_list[0].City
                                                };
                                                MapLaunchOptions mapLaunchOptions = new MapLaunchOptions()
                                                {
                                                    NavigationMode = NavigationMode.Driving,
                                                    Name = routeText
                                                };

                                                Map.OpenAsync(placemark, mapLaunchOptions);
                                            }
                                        }
                                        break;
                                    case Resource.Id.popisekDelatTelefonovani:
                                        //"Nechat avízo"
                                        string telefon = zasilky_list[0].Contact_tel.Trim().Replace(" ", "");
                                        // Digits only: spaces were removed above and the plus sign
                                        // is removed here before parsing. Example: "+420 123 456
                                        // 789" becomes telefon "+420123456789" and the number
                                        // 420123456789.
                                        Int64.TryParse(telefon.Replace("+", "").Replace(" ", ""), out Int64 telefon_cislo);
                                        // A positive number under 14 digits gets a confirmation
                                        // dialog that calls directly. Anything else, including
                                        // text that fails to parse and leaves 0, opens the dialer
                                        // with the raw text instead. The example above has 12
                                        // digits, so it gets the dialog.
                                        if (telefon_cislo > 0 && telefon_cislo.ToString().Length < 14)
                                        {
                                            var alert = new Android.App.AlertDialog.Builder(this);
                                            alert.SetMessage("Zavolat na číslo " + telefon + "?");
                                            alert.SetNeutralButton("Vytočit", (x, c) =>
                                            {
                                                // ActionCall places the call without further
                                                // confirmation and needs the CALL_PHONE permission
                                                // granted; the dialled text keeps its plus sign.
                                                Intent callIntent = new Intent(Intent.ActionCall);
                                                callIntent.SetData(Android.Net.Uri.Parse("tel:" + telefon));
                                                StartActivity(callIntent);
                                                Funkce.ErrorLogZapisZaznam(0, "Přímé telefonování na číslo " + telefon_cislo.ToString() + ".");
                                            });
                                            alert.SetNegativeButton("Zrušit", (x, c) =>
                                            {
                                                return;
                                            });
                                            alert.Show();
                                        }
                                        else
                                        {
                                            // ActionDial only opens the dialer prefilled with the
                                            // text, and the user must press call. The log records
                                            // the parsed number, which is 0 when parsing failed.
                                            Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse("tel:" + telefon);
                                            Android.Content.Intent mapIntent = new Android.Content.Intent(Intent.ActionDial, gmmIntentUri);
                                            StartActivity(mapIntent);
                                            Funkce.ErrorLogZapisZaznam(0, "Otevření formuláře telefonování na číslo " + telefon_cislo.ToString() + ".");
                                        }
                                        break;
                                    case Resource.Id.popisekShowInTable:
                                        //"Zobrazit v seznamu zásilek"
                                        GlobalVars.Filtrovat_shipment_z_google_mapy = zasilky_list[0].Shipment_num;
                                        // Shipment_num stays in
                                        // GlobalVars.Filtrovat_shipment_z_google_mapy after this
                                        // activity closes; nothing here clears it.
                                        Finish();
                                        break;
                                }
                            }
                            else
                            {
                                Funkce.ShowToast("Zásilka nebyla nalezena v databázi!", false);
                                Funkce.ErrorLogZapisZaznam(1, "Zásilka nebyla nalezena v databázi");
                            }
                        }
                        else if (e.Marker.Title != null && e.Marker.Title == "VELRALOR depo " + GlobalVars.Stredisko_velralor)
                        {
                            // Reached for markers whose tag is not a positive ID and whose title
                            // equals the depot title built in OnMapReady. Only navigation is
                            // supported; the other items show a toast.
                            switch (a.Item.ItemId)
                            {
                                case Resource.Id.popisekPopsat:
                                    //"Zobrazit detail zásilky" 
                                    Funkce.ShowToast("NELZE provést pro VELRALOR depo " + GlobalVars.Stredisko_velralor, false);
                                    break;
                                case Resource.Id.popisekPrejit:
                                    //"Navigovat na zásilku"  
                                    if (GlobalVars.MapyNavigaceZobrazAdresu == true)
                                    {                                                
                                       // Same two navigation routes as for shipments, but with no
                                       // address fallback: missing depot coordinates only show a
                                       // toast.
                                       if (GlobalVars.GpsPolohaStrediskaFofru_sirka > 0 && GlobalVars.GpsPolohaStrediskaFofru_delka > 0)
                                       {
                                            var location4 = new Xamarin.Essentials.Location(GlobalVars.GpsPolohaStrediskaFofru_sirka, GlobalVars.GpsPolohaStrediskaFofru_delka); //GPS souřadnice pokud jsou známy
                                            Android.Net.Uri maoCZ_url = Funkce.MapyCZurl_dleSouradnic(location4);
                                            Intent mapIntentMapyCZ = new Intent(Intent.ActionView, maoCZ_url);
                                            // As in the shipment branch, nothing happens when no
                                            // installed app can handle the URI.
                                            if (mapIntentMapyCZ.ResolveActivity(PackageManager) != null)
                                            {
                                                StartActivity(mapIntentMapyCZ);
                                            }    
                                        }
                                        else
                                        {
                                          Funkce.ShowToast("Chybí GPS adresa!", false);
                                        }
                                    }
                                    else
                                    {
                                        //navigace pomocí xamarin navigation:
                                        if (GlobalVars.GpsPolohaStrediskaFofru_sirka > 0 && GlobalVars.GpsPolohaStrediskaFofru_delka > 0)
                                        {
                                            var location4 = new Xamarin.Essentials.Location(GlobalVars.GpsPolohaStrediskaFofru_sirka, GlobalVars.GpsPolohaStrediskaFofru_delka); //GPS souřadnice pokud jsou známy
                                            var options3 = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };
                                            Map.OpenAsync(location4, options3);
                                        }
                                        else
                                        {
                                            Funkce.ShowToast("Chybí GPS adresa!", false);
                                        }
                                    }
                                    break;
                                case Resource.Id.popisekDelatTelefonovani:
                                    //"Nechat avízo"
                                    Funkce.ShowToast("NELZE provést pro depo...", false);
                                    break;
                                case Resource.Id.popisekShowInTable:
                                    //"Zobrazit v seznamu zásilek"
                                    Funkce.ShowToast("NELZE provést pro depo...", false);
                                    break;
                            }
                        }
                    }
                };
                // The try below covers only building and showing the menu; the item click lambda
                // runs later, after this method has returned.
                menu.Show();
            }
            catch (Exception ex)
            {
                // Failures are reported by toast and logged; the map stays open.
                Funkce.ShowToast("CHYBA funkce dlouhéko kliknutí na mapu!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA funkce dlouhéko kliknutí na mapu!" + System.Environment.NewLine + ex.Message);
            }
        }


        //Pomocné funkce
        void MapaPridatBod(GoogleMap mapa, int zasilka_id, double latitude, double longitude, string nazevMista, string popisMista, string typ_bodu = "zasilka")
        {
            // Adds one marker and stores zasilka_id on it so that the long-press handler can read
            // it back.
            MarkerOptions marker1 = new MarkerOptions();
            Android.Gms.Maps.Model.LatLng poloha = new Android.Gms.Maps.Model.LatLng(latitude, longitude);
            marker1.SetPosition(poloha);
            marker1.SetTitle(nazevMista);
            // The driver and the depot get their own drawables; the default "zasilka" type keeps
            // the standard marker icon.
            if (typ_bodu == "home") marker1.SetIcon(Android.Gms.Maps.Model.BitmapDescriptorFactory.FromResource(Resource.Drawable.oznaceni_moje));
            if (typ_bodu == "stredisko_velralor") marker1.SetIcon(Android.Gms.Maps.Model.BitmapDescriptorFactory.FromResource(Resource.Drawable.oznaceni_velralor));
            // An empty description means no snippet, so the driver and depot info windows show
            // only the title.
            if (popisMista != "") marker1.SetSnippet(popisMista);
            Marker m = mapa.AddMarker(marker1);
            // Tag is set on the created Marker rather than on the options. The int is stored as a
            // Java object whose ToString gives back the decimal digits that the long-press handler
            // parses.
            m.Tag = zasilka_id;
        } 
    }
}
