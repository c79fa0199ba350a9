/*
 * Handles a long press on a row of the shipment list by showing a popup menu whose items act on
 * that shipment: card payment, goods detail, goods change, map navigation, calling, SMS, delivery
 * photos, photo gallery, a shipment-number message and removal from the list. Every action reads
 * the row again as zasilkyListAktualni[e.Position] at the moment its item is clicked, so the list
 * and the position must still match then. Most actions pass their data to another activity or
 * dialog fragment through intent extras, string arrays in a fixed order, or GlobalVars fields set
 * just before the fragment is shown. Database reads go through GlobalVars.Databaze while holding
 * GlobalVars.CollisionLock. The two navigation items do their coordinate lookup on a background
 * task and then finish on the UI thread.
 */
#region "Náhled_"
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;
using ZXing.Mobile;
using Android.Content.Res;
using Android.Hardware;
using Android.Graphics;
using Android.Views.InputMethods;
using Android.Net.Wifi;
using Android.Icu.Util;
using System.Threading.Tasks;
using Java.Interop;
using System.Net;
using Android.Net.Nsd;
using System.Collections.Generic;
using System.Net.Http;
using Android.Media;
using AlertDialog = Android.App.AlertDialog;

using System.Security.Cryptography.X509Certificates;
using Java.Security.Cert;
using Android.Gms.Location;
using System.Net.Http.Headers;
using Android.Media.Audiofx;
using System.IO;
using Type = System.Type;

#endregion

namespace Spedice
{
    public partial class MainActivity : Android.Support.V4.App.FragmentActivity
    {
        #region "LongClick LIstVIew"
        /// <summary>
        /// Runs on the UI thread when a row is long pressed; e.Position is the row index into
        /// zasilkyListAktualni, and this same value is captured by every click handler below.
        /// </summary>
        private void ListviewZasilka_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)  // reseny dotyky a dlouha prodleva na polozce v gridu LIstView
        {
            // The try covers only building and showing the menu. The click handler runs later,
            // after this method has returned, so an exception thrown inside it is not caught by
            // the catch at the end.
            try
            {
                #region  "aktuální kódy"

                // nastavuji globální proměnou pro smazání led displaye
                ZrusFocusTxtCarovyKod();

                // maže i globální proměnou pro new string smazání led disoplaye - testovací
                TxtCarovyKod_JmenoFirmy_nespoustet = true;

                #endregion


                #region  "default popup menu - bez podbarveni"

                // The wrapper applies the popup style to this menu only, without changing the
                // activity theme; the menu is anchored to the main toolbar at its right edge, not
                // to the pressed row.
                Context popupContext_Grid = new ContextThemeWrapper(this, Resource.Style.popup_Zasilky_style);
                PopupMenu popup_Grid = new PopupMenu(popupContext_Grid, toolbarHlavniMenu, GravityFlags.Right);

                #endregion


                #region  "vychozi menu - nastevení"

                // The menu resource is inflated first so that its items exist before FindItem
                // looks them up below.
                popup_Grid.Inflate(Resource.Menu.popup_zasilky);
                // The pay item is hidden when the rounded cash-on-delivery and the rounded
                // carriage add up to zero, or when Platba_kartou_csob is true. Each amount is
                // rounded on its own with Math.Round, which rounds halves to even, so 0.4 and 0.4
                // give 0 + 0 and hide the item although their exact sum is 0.8.
                if (Math.Round(zasilkyListAktualni[e.Position].Dobirka) + Math.Round(zasilkyListAktualni[e.Position].Prepravne) == 0 || zasilkyListAktualni[e.Position].Platba_kartou_csob)
                {
                    popup_Grid.Menu.FindItem(Resource.Id.popup_Zalsazky_Grid_zaplatit).SetVisible(false);
                }
                else
                {
                    popup_Grid.Menu.FindItem(Resource.Id.popup_Zalsazky_Grid_zaplatit).SetVisible(true);
                }

                // The handler is attached before Show. Each item id is dispatched by the switch,
                // and each case reads the row afresh, so a list refreshed in the meantime gives it
                // whatever row now sits at that position.
                popup_Grid.MenuItemClick += (s, a) =>
                {
                    switch (a.Item.ItemId)
                    {
                        #region "uhrada kartou"

                        // Card payment starts the payment activity only for a single shipment; a
                        // merged group is refused first.
                        case Resource.Id.popup_Zalsazky_Grid_zaplatit:

                            // A row with Grupa_pocet_zasilek_celkem above zero stands for several
                            // merged shipments. Instead of paying, the user may turn grouping off
                            // so the shipments appear as separate rows that can then be paid one
                            // at a time.
                            if (zasilkyListAktualni[e.Position].Grupa_pocet_zasilek_celkem > 0)
                            {
                                new AlertDialog.Builder(this).SetTitle("SLOUČENÉ ZÁSILKY!").SetMessage("Nelze hradit skupinu sloučených zásilek podle názvu!" + System.Environment.NewLine + "Musí být hrazeny samostatné zásilky!" + System.Environment.NewLine + "CHCETE ROZDĚLIT SLOUČENÉ ZÁSILKY a následně VYBRAT K ÚHRADĚ JEDNOTLIVÉ ZÁSILKY?").SetPositiveButton("ANO ROZDĚLIT", (senderAlert, args) =>
                                {
                                    //  musí se zrušit "Grupovat zásilky podle adresy
                                    var item_grupovat = toolbarHlavniMenu.Menu.FindItem(Resource.Id.menu_zasilky_grupovat_podle_adresy);
                                    // The toolbar check mark and the global flag are both cleared
                                    // so the menu and the current session agree that grouping is
                                    // off.
                                    item_grupovat.SetChecked(false);
                                    GlobalVars.Grupovat_zasilky_podle_adresy = false;

                                    if (GlobalVars.ZobrazovatToasty) Funkce.ShowToast("Neslučovat zásilky podle adresy.", false);
                                    // Storing the flag under this key keeps grouping off after the
                                    // app is started again.
                                    Funkce.Shared_preferences_bool_ulozit("grupovat_zasilky_podle_adresy", GlobalVars.Grupovat_zasilky_podle_adresy, this);

                                    //  aktualizace listu zásilek
                                    Zaktualizovat_zasilky_listview(zasilkyListAktualni[e.Position].Name);

                                    // After the refresh the list may be empty, so the first row is
                                    // read only when one exists; the name under the barcode field
                                    // then shows that first row.
                                    if (zasilkyListAktualni.Count > 0)
                                    {
                                        //upravit jmeno firmy pod carovym kodem
                                        etxtCarovyKod_Zasilka_JmenoFirmy.Text = zasilkyListAktualni[0].Name;
                                    }


                                }).SetNegativeButton("ZRUŠIT", (senderAlert, args) =>
                                {
                                    return;
                                }).SetCancelable(false).Show();
                                // Returning here ends the handler at once; the dialog buttons run
                                // later, and the payment activity is not started for the group
                                // whichever button is chosen.
                                return;
                            }

                            // The goods string holds items separated by '^'; empty pieces are
                            // dropped, so a string made only of separators yields no items.
                            var zbozi_names = zasilkyListAktualni[e.Position].ZboziItemsy.Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
                            string baleni_splatba = "101";
                            // The first item is taken as the packaging code; with no items, or
                            // with a first item shorter than three characters, the fallback "101"
                            // stays.
                            if (zbozi_names.Count() > 0) baleni_splatba = zbozi_names[0];
                            if (baleni_splatba.Length < 3) baleni_splatba = "101";

                            // The code sent to the payment activity is the shipment number, the
                            // packaging code, the three centre values and two digits of the year,
                            // joined with no separators; for example shipment 5, code "101",
                            // centres "A", "B", "C" and a four-digit year ending in 07 give
                            // "5101ABC07".
                            var popis = zasilkyListAktualni[e.Position].Shipment_num.ToString() + baleni_splatba;
                            popis = popis + zasilkyListAktualni[e.Position].Centre_origin + zasilkyListAktualni[e.Position].Centre_from + zasilkyListAktualni[e.Position].Centre_to;
                            // Substring(2, 2) needs at least four characters in the year's text
                            // and keeps its third and fourth characters.
                            popis = popis + zasilkyListAktualni[e.Position].Rok.ToString().Substring(2, 2);

                            Intent intentPlatbakartouCHECKOUT = new Intent(this, typeof(CSOBActivity));
                            // ClearTop: when the payment activity is already in the back stack,
                            // the activities above it are closed and that instance is brought
                            // forward instead of a new copy being stacked.
                            intentPlatbakartouCHECKOUT.AddFlags(ActivityFlags.ClearTop);
                            // Every extra is passed as a string under its own key, so the key
                            // names are the contract with the receiving activity.
                            intentPlatbakartouCHECKOUT.PutExtra("vyvolat_uzaverku", "F");
                            intentPlatbakartouCHECKOUT.PutExtra("zasilka_id", zasilkyListAktualni[e.Position].ZasilkaID.ToString());
                            intentPlatbakartouCHECKOUT.PutExtra("rok_shipment", zasilkyListAktualni[e.Position].Rok.ToString());
                            intentPlatbakartouCHECKOUT.PutExtra("pobocka_shipment", zasilkyListAktualni[e.Position].Pobocka.ToString());
                            intentPlatbakartouCHECKOUT.PutExtra("shipment_num", zasilkyListAktualni[e.Position].Shipment_num.ToString());
                            intentPlatbakartouCHECKOUT.PutExtra("svoz_rozvoz", zasilkyListAktualni[e.Position].Svoz_rozvoz);
                            intentPlatbakartouCHECKOUT.PutExtra("carovy_kod", popis);
                            // The amount charged is built the same way as the visibility test
                            // above, from the two separately rounded values; for example 120.6 and
                            // 79.4 give 121 + 79 = 200.
                            intentPlatbakartouCHECKOUT.PutExtra("castka_platby_kartou", (Math.Round(zasilkyListAktualni[e.Position].Dobirka) + Math.Round(zasilkyListAktualni[e.Position].Prepravne)).ToString());
                            // ToString is called on Contact_tel and Contact_email, so both fields
                            // must be non-null when this item is chosen.
                            intentPlatbakartouCHECKOUT.PutExtra("telefon_shipment", zasilkyListAktualni[e.Position].Contact_tel.ToString());
                            intentPlatbakartouCHECKOUT.PutExtra("email_shipment", zasilkyListAktualni[e.Position].Contact_email.ToString());
                            StartActivity(intentPlatbakartouCHECKOUT);

                            break;

                        #endregion


                        #region "detail zboží v zásilce"

                        // Goods detail gathers the goods lines of the shipment, or of its whole
                        // merged group, into one text and opens the detail activity with it.
                        case Resource.Id.popup_Zalsazky_Grid_detail_zbozi: // zobrazit deail drobneho zbozi

                            // Starts empty so that the detail still opens when the goods cannot be
                            // read.
                            string polozkyText = "";
                            try
                            {
                                // The whole read, including the per-item lookups for a group, runs
                                // under this one lock so it does not interleave with other
                                // database work that holds the same lock.
                                lock (GlobalVars.CollisionLock)    // et uzamkne pro jistotu proti dvojímu spuštění kontroly čtení soupisek na pozadí, v místě na kterém není kriticky závislá
                                {
                                    // For a single shipment the goods are those stored with its
                                    // ZasilkaID.
                                    var polozky = GlobalVars.Databaze.Query<ZasilkaZbozi>("Select * From ZasilkaZbozi where ZasilkaID=?", zasilkyListAktualni[e.Position].ZasilkaID);  // nahraji pouze nezbytně nutné 

                                    // verze u sloučení zásilek
                                    if (zasilkyListAktualni[e.Position].Grupa_pocet_zasilek_celkem > 0)
                                    {
                                        // For a merged group the first result is replaced by the
                                        // goods of every shipment that shares
                                        // GlobalVars.Stredisko_fofr and this row's TransportID and
                                        // Grupa_cislo.
                                        polozky = GlobalVars.Databaze.Query<ZasilkaZbozi>("Select z.* From Zasilka a "
                                            + " left join ZasilkaZbozi z on (a.ZasilkaID=z.ZasilkaID) "
                                            + " where a.Stredisko_fofr=? and a.TransportID=? and a.Grupa_cislo=?",
                                            GlobalVars.Stredisko_fofr, zasilkyListAktualni[e.Position].TransportID, zasilkyListAktualni[e.Position].Grupa_cislo);  // nahraji pouze nezbytně nutné 
                                    }

                                    foreach (var Polozka in polozky)
                                    {
                                        // správně naplní číslo zásilky - hlavně u sloučených zásilek!
                                        if (zasilkyListAktualni[e.Position].Grupa_pocet_zasilek_celkem > 0)
                                        {
                                            // In a group each line is prefixed with its own
                                            // shipment number and a dash, found by one extra query
                                            // per goods line; when that shipment is not found the
                                            // prefix is left out.
                                            var zas = GlobalVars.Databaze.FindWithQuery<Zasilka>("Select * From Zasilka where ZasilkaID=?", Polozka.ZasilkaID);
                                            if (zas != null) polozkyText += zas.Shipment_num + "-";
                                        }

                                        // Each goods line holds rank, pieces, packaging, name,
                                        // weight and volume; for example rank 1, 3 pieces,
                                        // packaging "KRT", name "X", 12.5 and 0.2 give "1:  3 KRT
                                        // X 12.5 kg 0.2 m3 ", with the decimal separator of the
                                        // current culture.
                                        polozkyText = polozkyText + Polozka.Rank.ToString() + ":  " + Polozka.Kusy.ToString() + " " + Polozka.Baleni + " " + Polozka.Nazev_zbozi + " " + Polozka.Hmotnost.ToString() + " kg " + Polozka.Objem.ToString() + " m3 ";
                                        // Dimensions are printed only when at least one is above
                                        // zero, as width x length x height in metres on their own
                                        // line; otherwise "(bez rozměrů)" ends the line. Both
                                        // branches end with a newline, so the next item starts on
                                        // a new line.
                                        if (Polozka.Sirka > 0 || Polozka.Delka > 0 || Polozka.Vyska > 0)
                                        {
                                            polozkyText = polozkyText + System.Environment.NewLine + "  rozměry šdv: " + Polozka.Sirka.ToString() + " x " + Polozka.Delka.ToString() + " x " + Polozka.Vyska.ToString() + " m" + System.Environment.NewLine;
                                        }
                                        else
                                        {
                                            polozkyText = polozkyText + "(bez rozměrů) " + System.Environment.NewLine;
                                        }
                                    }
                                }

                            }
                            catch (System.Exception e2)
                            {
                                // On a read error the user and the error log are told, and the
                                // code then goes on to open the detail with whatever text was
                                // gathered before the error.
                                Toast.MakeText(this, "Nepodařilo se načíst detail zboží zásilky " + zasilkyListAktualni[e.Position].Shipment_num.ToString() + "!!! " + e2.Message, ToastLength.Long).Show();
                                Funkce.ErrorLogZapisZaznam((int)TypChybyKONST.tisk_vypis, "Nepodařilo se načíst detail zboží zásilky " + zasilkyListAktualni[e.Position].Shipment_num.ToString() + ": " + e2.Message);
                            }
                            var shipmentNum = zasilkyListAktualni[e.Position].Shipment_num.ToString();
                            // A merged group shows "sloučené" in place of a single shipment
                            // number.
                            if (zasilkyListAktualni[e.Position].Grupa_pocet_zasilek_celkem > 0) shipmentNum = "sloučené";

                            // vlastni detail zasilky - spusteni
                            Intent intentDetailPolozky = new Intent(this, typeof(DetailZasilky));

                            // The 44 values are passed as one list in this fixed order, so any
                            // reader that takes them by position depends on it; new values belong
                            // at the end so earlier positions keep their meaning.
                            var packet = new string[44];
                            packet[0] = zasilkyListAktualni[e.Position].ZasilkaID.ToString();
                            packet[1] = zasilkyListAktualni[e.Position].TransportID.ToString();
                            packet[2] = zasilkyListAktualni[e.Position].Rok.ToString();
                            packet[3] = zasilkyListAktualni[e.Position].Pobocka.ToString();
                            packet[4] = zasilkyListAktualni[e.Position].Zasilka_cislo.ToString();
                            packet[5] = shipmentNum;
                            packet[6] = zasilkyListAktualni[e.Position].Centre_origin;
                            packet[7] = zasilkyListAktualni[e.Position].Centre_from;
                            packet[8] = zasilkyListAktualni[e.Position].Centre_to;
                            packet[9] = zasilkyListAktualni[e.Position].Modul;
                            packet[10] = zasilkyListAktualni[e.Position].Total_colli.ToString();
                            packet[11] = zasilkyListAktualni[e.Position].Total_weight.ToString();
                            packet[12] = zasilkyListAktualni[e.Position].Total_volume.ToString();
                            packet[13] = zasilkyListAktualni[e.Position].Name;
                            packet[14] = zasilkyListAktualni[e.Position].Street;
                            packet[15] = zasilkyListAktualni[e.Position].Postcode;
                            packet[16] = zasilkyListAktualni[e.Position].City;
                            packet[17] = zasilkyListAktualni[e.Position].Country;
                            packet[18] = zasilkyListAktualni[e.Position].Contact_per;
                            packet[19] = zasilkyListAktualni[e.Position].Contact_tel;
                            packet[20] = zasilkyListAktualni[e.Position].Contact_email;
                            packet[21] = zasilkyListAktualni[e.Position].Opposite_Name;
                            packet[22] = zasilkyListAktualni[e.Position].Opposite_Street;
                            packet[23] = zasilkyListAktualni[e.Position].Opposite_Postcode;
                            packet[24] = zasilkyListAktualni[e.Position].Opposite_City;
                            packet[25] = zasilkyListAktualni[e.Position].Opposite_Country;
                            packet[26] = zasilkyListAktualni[e.Position].Opposite_Contact_per;
                            packet[27] = zasilkyListAktualni[e.Position].Opposite_Contact_tel;
                            packet[28] = zasilkyListAktualni[e.Position].Opposite_Contact_email;
                            packet[29] = zasilkyListAktualni[e.Position].Deliv_date;
                            packet[30] = zasilkyListAktualni[e.Position].Note;
                            // Cash on delivery is rounded first and then formatted with N0, which
                            // adds the current culture's group separators, e.g. 12345.6 becomes
                            // "12,346" under an English culture.
                            packet[31] = Math.Round(zasilkyListAktualni[e.Position].Dobirka).ToString("N0");
                            packet[32] = zasilkyListAktualni[e.Position].Svoz_rozvoz;
                            packet[33] = zasilkyListAktualni[e.Position].Memo;
                            packet[34] = zasilkyListAktualni[e.Position].ZboziSumarne;
                            packet[35] = zasilkyListAktualni[e.Position].ZboziItemsy;
                            packet[36] = zasilkyListAktualni[e.Position].Stredisko_fofr;
                            packet[37] = zasilkyListAktualni[e.Position].Grupa_cislo.ToString();
                            packet[38] = zasilkyListAktualni[e.Position].Grupa_pocet_zasilek_celkem.ToString();
                            packet[39] = polozkyText;  // detail závozových položek - slouceno do packetu
                            packet[40] = zasilkyListAktualni[e.Position].Prepravne.ToString("N0");
                            // Carriage is not rounded beforehand; N0 rounds it while formatting.
                            // Slot 41 carries the same total as the card payment amount, formatted
                            // with N0.
                            packet[41] = (Math.Round(zasilkyListAktualni[e.Position].Dobirka) + Math.Round(zasilkyListAktualni[e.Position].Prepravne)).ToString("N0");
                            packet[42] = zasilkyListAktualni[e.Position].Externi_barcode;
                            // The card flag is sent as "True" or "False", the text bool.ToString
                            // produces.
                            packet[43] = zasilkyListAktualni[e.Position].Platba_kartou_csob.ToString();

                            intentDetailPolozky.PutStringArrayListExtra("zasilka_detail_klic", packet);   // jmeno je klic 
                            StartActivity(intentDetailPolozky);


                            break;

                        #endregion


                        #region "změna drobného zboží v zásilce"

                        // Goods change passes eleven values in a fixed order to the change
                        // activity; slot 8 always carries "101" here rather than the packaging
                        // code worked out for payment, and the two damage flags go as "True" or
                        // "False".
                        case Resource.Id.popup_Zalsazky_Grid_zmenit_zbozi: //zmenit drobne zbozi

                            Intent intentZmenaDetailPolozky = new Intent(this, typeof(ZmenaZbozi));

                            var packetZmena = new string[11];
                            packetZmena[0] = zasilkyListAktualni[e.Position].ZasilkaID.ToString();
                            packetZmena[1] = zasilkyListAktualni[e.Position].Rok.ToString();
                            packetZmena[2] = zasilkyListAktualni[e.Position].Pobocka.ToString();
                            packetZmena[3] = zasilkyListAktualni[e.Position].Zasilka_cislo.ToString();
                            packetZmena[4] = zasilkyListAktualni[e.Position].Shipment_num.ToString();
                            packetZmena[5] = zasilkyListAktualni[e.Position].Centre_origin;
                            packetZmena[6] = zasilkyListAktualni[e.Position].Centre_from;
                            packetZmena[7] = zasilkyListAktualni[e.Position].Centre_to;
                            packetZmena[8] = "101";
                            packetZmena[9] = zasilkyListAktualni[e.Position].Poskozena_zasilka.ToString();
                            packetZmena[10] = zasilkyListAktualni[e.Position].Nedorucovat_poskozenou_zasilku.ToString();

                            intentZmenaDetailPolozky.PutStringArrayListExtra("zbozi_zmena_klic", packetZmena);   // jmeno je klic 
                            StartActivity(intentZmenaDetailPolozky);

                            break;

                        #endregion


                        #region "navigace GOOGLE/MAPY.CZ - aplikace mapy.cz a google a výběr mapových navigací v menu"

                        // Navigation first makes sure the row has coordinates, then opens a map
                        // either through Funkce.MapyCZurl_dleSouradnic and a geo: search, or
                        // through Xamarin.Essentials, as chosen by
                        // GlobalVars.MapyNavigaceZobrazAdresu.
                        case Resource.Id.popup_Zalsazky_Grid_navigace: //navigace GPS

                            // The progress bar is shown before the lookup and hidden in the
                            // continuation; a plain ContinueWith runs whether the background task
                            // succeeds or fails, so the bar is always hidden again.
                            progressBar_main.BringToFront();
                            progressBar_main.Visibility = ViewStates.Visible;

                            // The lookup and the database read run on a thread-pool task so the UI
                            // thread is not held while they run; the continuation reads the
                            // coordinates only after the task has ended.
                            _ = Task.Factory.StartNew(() =>
                            {
                                // Exactly (0, 0) is treated as "no coordinates yet", and a lookup
                                // is asked for this one shipment, and the row is given what the
                                // lookup stored, which the continuation then reads.
                                if (zasilkyListAktualni[e.Position].Latitude == 0 && zasilkyListAktualni[e.Position].Longitude == 0)
                                {
                                    string text_zpravy;
                                    int error;
                                    string text_chyby;
                                    Funkce.GPSgoogle_souradnice_ulozit_do_zasilek_soupisky(zasilkyListAktualni[e.Position].TransportID, out text_zpravy, out error, out text_chyby, zasilkyListAktualni[e.Position].ZasilkaID);
                                    // The lookup stores the coordinates in the database only; the row shown takes them from there.
                                    Zasilka ulozena;
                                    // The read takes the shared lock like the other database reads
                                    // here; if the shipment is not found the row keeps its zero
                                    // coordinates.
                                    lock (GlobalVars.CollisionLock) ulozena = GlobalVars.Databaze.Find<Zasilka>(zasilkyListAktualni[e.Position].ZasilkaID);
                                    if (ulozena != null) { zasilkyListAktualni[e.Position].Latitude = ulozena.Latitude; zasilkyListAktualni[e.Position].Longitude = ulozena.Longitude; }
                                }
                            }).ContinueWith(new Action<Task>(task =>
                            {
                                // FromCurrentSynchronizationContext captures the UI thread's
                                // context when the item is clicked, which is what allows this code
                                // to touch views and start activities.
                                progressBar_main.Visibility = ViewStates.Gone;

                                if (GlobalVars.MapyNavigaceZobrazAdresu)
                                {
                                    var adresaNavigaceUlice = zasilkyListAktualni[e.Position].Street + " " + zasilkyListAktualni[e.Position].City;
                                    // bylo zjištěno v předchozích kolech, že lze ukládat 0,0 ale nesmí existovat živě v ostrém provozu souřadnice 0,0 při spuštění navigace, otestováno i v modulrním rpovozu
                                    if (zasilkyListAktualni[e.Position].Latitude > 0 && zasilkyListAktualni[e.Position].Longitude > 0) // jsou k dispozici souradnice - puvotni uloha
                                    {
                                        var geoUri = Funkce.MapyCZurl_dleSouradnic(new Xamarin.Essentials.Location(zasilkyListAktualni[e.Position].Latitude, zasilkyListAktualni[e.Position].Longitude));
                                        var mapIntent = new Intent(Intent.ActionView, geoUri);
                                        // The map link is started only when some installed app can
                                        // handle it; otherwise nothing opens and no message is
                                        // shown.
                                        if (mapIntent.ResolveActivity(PackageManager) != null)
                                        {
                                            StartActivity(mapIntent);
                                        }
                                    }
                                    else // nejsou k dispozici souradnice ->  nutno otevrit standardni aplikaci mapy google - vyhledat  - novinka 3.1.2022
                                    {
                                        // geo:0,0?q= asks the map app to search for the text;
                                        // UrlEncode turns spaces into '+' and writes non-ASCII
                                        // letters as UTF-8 percent codes, e.g. "ě" becomes
                                        // "%C4%9B".
                                        adresaNavigaceUlice = string.Format("geo:0,0?q={0}", WebUtility.UrlEncode(adresaNavigaceUlice));  // slouceni retezce navigace a prekodovani spec. znaku                         
                                        var gmmIntentUri = Android.Net.Uri.Parse(adresaNavigaceUlice);   // uri
                                        var mapIntent = new Intent(Intent.ActionView, gmmIntentUri);  // google maps intent - bez packagename
                                        // Unlike the coordinate branch above, this intent is
                                        // started without checking for an app that can handle it.
                                        StartActivity(mapIntent);
                                    }
                                }
                                else // navigace podle google maps - v menu původní chování až př. 5. 10. 2022
                                {
                                    var adresaNavigaceUlice = zasilkyListAktualni[e.Position].Street + " " + zasilkyListAktualni[e.Position].City;
                                    if (GlobalVars.ZobrazovatToasty) Android.Widget.Toast.MakeText(this, "Navigovat na adresu " + adresaNavigaceUlice, ToastLength.Short).Show();

                                    if (zasilkyListAktualni[e.Position].Latitude > 0 && zasilkyListAktualni[e.Position].Longitude > 0) // jsou k dispozici souradnice
                                    {
                                        var location = new Xamarin.Essentials.Location(zasilkyListAktualni[e.Position].Latitude, zasilkyListAktualni[e.Position].Longitude);
                                        var options = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };
                                        // OpenAsync is not awaited and its task is dropped, so a
                                        // failure to open the map is not reported here.
                                        Xamarin.Essentials.Map.OpenAsync(location, options);
                                    }
                                    else  // pokud nejsou souradnice, pouzit nazev ulice jako vchozi pro mapy
                                    {
                                        // Without coordinates a placemark built from name, street,
                                        // postcode and city is handed over, and the map app
                                        // searches for it.
                                        var placemark = new Xamarin.Essentials.Placemark
                                        {
                                            FeatureName = zasilkyListAktualni[e.Position].Name,
                                            Thoroughfare = zasilkyListAktualni[e.Position].Street,
                                            PostalCode = zasilkyListAktualni[e.Position].Postcode,
                                            Locality = zasilkyListAktualni[e.Position].City

                                        };
                                        var options = new MapLaunchOptions { NavigationMode = NavigationMode.Driving, Name = adresaNavigaceUlice };
                                        Xamarin.Essentials.Map.OpenAsync(placemark, options);

                                    }
                                }
                            }), TaskScheduler.FromCurrentSynchronizationContext());

                            break;

                        #endregion


                        #region "navigace Google"

                        // This item always builds a geo: link for the default map app, with
                        // coordinates when both are above zero and a plain address search
                        // otherwise.
                        case Resource.Id.popup_Zalsazky_Grid_google_mapy: //navigace GPS

                            progressBar_main.BringToFront();
                            progressBar_main.Visibility = ViewStates.Visible;

                            _ = Task.Factory.StartNew(() =>
                            {
                                // The same lookup as in the navigation item above fills missing
                                // coordinates before the link is built.
                                if (zasilkyListAktualni[e.Position].Latitude == 0 && zasilkyListAktualni[e.Position].Longitude == 0)
                                {
                                    string text_zpravy;
                                    int error;
                                    string text_chyby;
                                    Funkce.GPSgoogle_souradnice_ulozit_do_zasilek_soupisky(zasilkyListAktualni[e.Position].TransportID, out text_zpravy, out error, out text_chyby, zasilkyListAktualni[e.Position].ZasilkaID);
                                    // The lookup stores the coordinates in the database only; the row shown takes them from there.
                                    Zasilka ulozena;
                                    lock (GlobalVars.CollisionLock) ulozena = GlobalVars.Databaze.Find<Zasilka>(zasilkyListAktualni[e.Position].ZasilkaID);
                                    if (ulozena != null) { zasilkyListAktualni[e.Position].Latitude = ulozena.Latitude; zasilkyListAktualni[e.Position].Longitude = ulozena.Longitude; }
                                }
                            }).ContinueWith(new Action<Task>(task =>
                            {
                                progressBar_main.Visibility = ViewStates.Gone;


                                var adresaNavigaceUlice = zasilkyListAktualni[e.Position].Street + " " + zasilkyListAktualni[e.Position].City;
                                if (zasilkyListAktualni[e.Position].Latitude > 0 && zasilkyListAktualni[e.Position].Longitude > 0) // jsou k dispozici souradnice
                                {
                                    // The coordinates are written with ToString under the current
                                    // culture and every comma is changed to a dot, since a geo:
                                    // link needs a dot; 50,5 becomes 50.5. The address is added as
                                    // the query part.
                                    adresaNavigaceUlice = string.Format("geo:{0},{1}?q={2}", (zasilkyListAktualni[e.Position].Latitude.ToString()).Replace(",", "."), (zasilkyListAktualni[e.Position].Longitude.ToString()).Replace(",", "."), WebUtility.UrlEncode(adresaNavigaceUlice));
                                }
                                else
                                {
                                    // vychozi navigace bez souradnic pro Google maps
                                    adresaNavigaceUlice = string.Format("geo:0,0?q={0}", WebUtility.UrlEncode(adresaNavigaceUlice));
                                }

                                var gmmIntentUri = Android.Net.Uri.Parse(adresaNavigaceUlice);   // uri
                                var mapIntent = new Intent(Intent.ActionView, gmmIntentUri);  // google maps intent - bez packagename
                                StartActivity(mapIntent);

                            }), TaskScheduler.FromCurrentSynchronizationContext());

                            // This flag is cleared straight after the task is scheduled, before
                            // either the lookup or the map has run.
                            aktualne_jsem_skenoval_shipment_carovy_kod = false;

                            break;

                        #endregion


                        #region "telefon"

                        case Resource.Id.popup_Zalsazky_Grid_menu_tel: //zavolat na tel

                            // Spaces are removed before dialling, e.g. "+12 345 678" becomes
                            // "+12345678".
                            string telefon = zasilkyListAktualni[e.Position].Contact_tel.Trim().Replace(" ", "");
                            // Only the digits are checked below: the plus sign is removed and the
                            // rest parsed, so "+12345678" gives 12345678; text that does not
                            // parse, such as one with a dash, leaves telefon_cislo at 0.
                            long.TryParse(telefon.Replace("+", "").Replace(" ", ""), out long telefon_cislo);
                            // An empty number only warns; the code still goes on and opens the
                            // dialler with nothing filled in.
                            if (telefon.Trim() == "") Funkce.ShowToast("PRÁZDNÉ TELEFONNÍ ČÍSLO!" + System.Environment.NewLine + "Zadejte telefonní číslo ručně.", false);

                            // A number that parsed to a positive value with at most 13 digits gets
                            // a confirm dialog and a direct call; anything else, including 0,
                            // opens the dialler so the user can edit it.
                            if (telefon_cislo > 0 && telefon_cislo.ToString().Length < 14) // ruzna mohutnost mobiloku
                            {
                                var builderTEL = new AlertDialog.Builder(this);
                                builderTEL.SetMessage("Zavolat na číslo " + telefon + "?");
                                builderTEL.SetNeutralButton("Vytočit", (bgc, c) =>
                                {
                                    // ActionCall places the call without the dialler screen and
                                    // needs the CALL_PHONE permission on Android.
                                    Intent intent = new Intent(Intent.ActionCall);
                                    intent.SetData(Android.Net.Uri.Parse("tel:" + telefon));
                                    StartActivity(intent);
                                    Funkce.ErrorLogZapisZaznam((int)TypChybyKONST.informace, "Přímé telefonování na číslo " + telefon_cislo.ToString() + ".");
                                });
                                builderTEL.SetNegativeButton("Zrušit", (bgc, c) =>
                                {
                                    return;
                                });
                                builderTEL.Show();
                            }
                            else
                            {
                                var uriTEL = Android.Net.Uri.Parse("tel:" + telefon);
                                // ActionDial only fills in the dialler; it needs no permission and
                                // the user presses call there.
                                Intent intentTEL = new Intent(Intent.ActionDial, uriTEL);
                                StartActivity(intentTEL);
                                Funkce.ErrorLogZapisZaznam((int)TypChybyKONST.informace, "Otevření formuláře telefonování na číslo " + telefon_cislo.ToString() + ".");
                            }

                            break;

                        #endregion


                        #region "sms"

                        case Resource.Id.popup_Zalsazky_Grid_menu_sms: //poslat sms

                            // The SMS fragment gets the number through this global field, so it
                            // has to be set before the fragment is shown.
                            GlobalVars.StringPredaniTextu = zasilkyListAktualni[e.Position].Contact_tel;
                            
                            // využití Support.v4 FragmentManager  - kvuli DialogFragment.Show(): Can not perform this action after onSaveInstanceState
                            var transactionSMS = SupportFragmentManager.BeginTransaction();
                            var smsDialog = new FragmentSMS();
                            smsDialog.Show(transactionSMS, "Poslat SMS");
                            // The handler is added right after Show; the fragment reports its
                            // result later through this event.
                            smsDialog.OnSmsHotovo += (SmsDialog_OnSmsHotovo);

                            break;

                        #endregion


                        #region "doručeno"

                        case Resource.Id.popup_Zalsazky_Grid_autoDorucovani:
                            // Both photo items need a known device position, since its values go
                            // into the photo description; without one the user is told and nothing
                            // is photographed.
                            if (GlobalVars.GpsCurrentLocation == null)
                            {

                                new AlertDialog.Builder(this)
                                    .SetTitle("CHYBA GPS")
                                    .SetMessage("Není známa GPS poloha zařízení, aby mohla být uložena fotografie dodacího listu... zkontrolujte nastavení získávání polohy GPS a zkuste to později.")
                                    .SetPositiveButton("OK", (senderAlert, args) =>
                                    {
                                        // sychnronizace telefonu se satelity gps
                                        _ = Task.Run(async () =>
                                        {
                                            // After OK, a last known position is requested from
                                            // the bound service in the background, only if the
                                            // service is bound; the user has to choose the item
                                            // again afterwards.
                                            if (sluzbaKontrolaSpedice_isBound) await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                                        });
                                    })
                                    .Show();

                                return;
                            }
                            // Speed in metres per second times 3.6 gives kilometres per hour, and
                            // the cast drops the fraction, e.g. 13.9 m/s gives 50.04 and then 50.
                            // Longitude is passed before latitude in this call.
                            var popisFotoDL2 = Funkce.Gps_data_preved_na_string_jednotlive(GlobalVars.Aktualni_soupiska_text, zasilkyListAktualni[e.Position].Shipment_num.ToString(), DateTime.Now, zasilkyListAktualni[e.Position].Rok, zasilkyListAktualni[e.Position].Pobocka, GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsVzdalenostKmCelkem, GlobalVars.GpsCurrentLocation.Altitude, (int)(GlobalVars.GpsCurrentLocation.Speed * 3.6), null, GlobalVars.GpsCurrentLocation.Accuracy);
                            // This case differs from the next one only in its dialog text and in
                            // the last argument, 110 here and 100 there.
                            FotografujZasilku(zasilkyListAktualni[e.Position].ZasilkaID, zasilkyListAktualni[e.Position].Shipment_num, zasilkyListAktualni[e.Position].Rok, zasilkyListAktualni[e.Position].Pobocka, popisFotoDL2, 110);

                            break;

                        #endregion


                        #region "dodavatelský list"

                        case Resource.Id.popup_Zalsazky_Grid_autoDodavatelskyList:
                            if (GlobalVars.GpsCurrentLocation == null)
                            {

                                new AlertDialog.Builder(this)
                                    .SetTitle("CHYBA GPS")
                                    .SetMessage("Není známa GPS poloha zařízení, aby mohla být uložena fotografie... zkontrolujte nastavení získávání polohy GPS a zkuste to později.")
                                    .SetPositiveButton("OK", (senderAlert, args) =>
                                    {
                                        // sychnronizace telefonu se satelity gps
                                        _ = Task.Run(async () =>
                                        {
                                            if (sluzbaKontrolaSpedice_isBound) await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                                        });
                                    })
                                    .Show();

                                return;
                            }
                            var popisFotoSL2 = Funkce.Gps_data_preved_na_string_jednotlive(GlobalVars.Aktualni_soupiska_text, zasilkyListAktualni[e.Position].Shipment_num.ToString(), DateTime.Now, zasilkyListAktualni[e.Position].Rok, zasilkyListAktualni[e.Position].Pobocka, GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsVzdalenostKmCelkem, GlobalVars.GpsCurrentLocation.Altitude, (int)(GlobalVars.GpsCurrentLocation.Speed * 3.6), null, GlobalVars.GpsCurrentLocation.Accuracy);
                            // Same description and call as the item above, with 100 as the last
                            // argument.
                            FotografujZasilku(zasilkyListAktualni[e.Position].ZasilkaID, zasilkyListAktualni[e.Position].Shipment_num, zasilkyListAktualni[e.Position].Rok, zasilkyListAktualni[e.Position].Pobocka, popisFotoSL2, 100);

                            break;

                        #endregion


                        #region "foto galerie"

                        case Resource.Id.popup_Zalsazky_Grid_fotogalerie:
                            // The gallery opens only when the row counts at least one photo; that
                            // count is taken from the row in the list, not read again from the
                            // database.
                            if (zasilkyListAktualni[e.Position].Pocet_fotografii > 0)
                            {
                                Intent intentFotogalerie = new Intent(this, typeof(FotoGrid));

                                // Seven values are passed to the gallery in this fixed order.
                                var packet10 = new string[7];
                                packet10[0] = zasilkyListAktualni[e.Position].ZasilkaID.ToString();
                                packet10[1] = zasilkyListAktualni[e.Position].TransportID.ToString();
                                packet10[2] = zasilkyListAktualni[e.Position].Rok.ToString();
                                packet10[3] = zasilkyListAktualni[e.Position].Pobocka.ToString();
                                packet10[4] = zasilkyListAktualni[e.Position].Zasilka_cislo.ToString();
                                packet10[5] = zasilkyListAktualni[e.Position].Shipment_num.ToString();
                                packet10[6] = zasilkyListAktualni[e.Position].Stredisko_fofr;

                                intentFotogalerie.PutStringArrayListExtra("zasilka_klic", packet10);   // jmeno je klic
                                StartActivity(intentFotogalerie);
                            }
                            else
                            {
                                Funkce.ShowToast("Zásilka neobsahuje žádné fotografie...", false);
                            }

                            break;

                        #endregion


                        #region "navigace sms zpráva"

                        case Resource.Id.popup_Zalsazky_Grid_navigace_posli_zpravu: //poslat sms na zobrazení zprá

                            string zasilky_cisla_zprava = "";
                            // A positive Grupa_cislo marks a row that belongs to a group, and the
                            // message then lists every shipment of that group, one per line.
                            if (zasilkyListAktualni[e.Position].Grupa_cislo > 0)
                            {
                                //zjistit jednotlive zasilky v koupine pro SMS zprávy
                                try
                                {
                                    List<Zasilka> sdruzena_zasilky = new List<Zasilka>();
                                    // The group is searched within the transport in
                                    // GlobalVars.Aktualni_soupiska_TransportID, not within the
                                    // row's own TransportID.
                                    lock (GlobalVars.CollisionLock)    // uzamkne pro jistotu proti dvojímu spuštění kontroly čtení soupisek na pozadí, v místě na kterém není kriticky závislá
                                    {
                                        // správné pořadí dle čísla zásilky - 01.09.2021
                                        sdruzena_zasilky = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka "
                                            + " where TransportID=? and Stredisko_fofr=? and Grupa_cislo=? "
                                            + " order by Shipment_num asc",
                                           GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr, zasilkyListAktualni[e.Position].Grupa_cislo);
                                    }

                                    foreach (var defaultni_zasilka in sdruzena_zasilky)
                                    {
                                        // Each line reads origin, from, shipment number and to,
                                        // separated by spaces, e.g. "A B 5 C", and ends with a
                                        // newline.
                                        zasilky_cisla_zprava = zasilky_cisla_zprava + defaultni_zasilka.Centre_origin + " " + defaultni_zasilka.Centre_from + " " + defaultni_zasilka.Shipment_num + " " + defaultni_zasilka.Centre_to + System.Environment.NewLine;
                                    }
                                }
                                catch (System.Exception ex2)
                                {
                                    // On an error the message keeps the lines gathered so far and
                                    // is still shown below.
                                    Toast.MakeText(this, "Chyba vytváření seznamu čísel zásilek!!! " + ex2.Message, ToastLength.Long).Show();
                                    Funkce.ErrorLogZapisZaznam((int)TypChybyKONST.tisk_vypis, "Chyba vytváření seznamu čísel zásilek: " + ex2.Message);
                                }

                            }
                            else
                            {
                                // A single row gives one line in the same format, without a
                                // newline at the end.
                                zasilky_cisla_zprava = zasilkyListAktualni[e.Position].Centre_origin + " " + zasilkyListAktualni[e.Position].Centre_from + " " + zasilkyListAktualni[e.Position].Shipment_num + " " + zasilkyListAktualni[e.Position].Centre_to;
                            }


                            // The message fragment reads its text from this global field, so it is
                            // set before the fragment is created and shown.
                            GlobalVars.FragmentZprava_vstup1 = zasilky_cisla_zprava;
                            // nove zobrazení navigace sms zprávy
                            var transactionZPRAVA_SMS = SupportFragmentManager.BeginTransaction();
                            var zpravaDialogSMS = new FragmentZprava();
                            zpravaDialogSMS.Show(transactionZPRAVA_SMS, "Seznam zásilek");
                            zpravaDialogSMS.OnFragmentZpravaHotovo += (ZpravaDialog_OnFragmentZpravaHotovo);

                            break;

                        #endregion


                        #region "odebrat zásilku ze seznamu"

                        // Removal only takes the row out of the list being shown; no database call
                        // is made here.
                        case Resource.Id.popup_Zalsazky_Grid_remove: //odebrat

                            var builderODEBRani = new AlertDialog.Builder(this);
                            builderODEBRani.SetTitle("Odebrat ze seznamu?");
                            builderODEBRani.SetMessage("Opravdu chcete zásilku " + zasilkyListAktualni[e.Position].Shipment_num.ToString() + " odebrat z aktuálního zobrazení?");
                            // The row is removed only after the user confirms, and it is looked up
                            // again by e.Position at that moment.
                            builderODEBRani.SetPositiveButton("Odebrat", (senderAlert, args) =>
                            {
                                string odebrana_shipment_num = "";
                                try
                                {
                                    // The number is saved before removal, since after Remove the
                                    // same position holds the next row or nothing.
                                    odebrana_shipment_num = zasilkyListAktualni[e.Position].Shipment_num.ToString();
                                    zasilkyListAktualni.Remove(zasilkyListAktualni[e.Position]);
                                    // The adapter is told right after the list changes so the grid
                                    // no longer shows a row that is gone.
                                    zasilkaAdapter.NotifyDataSetChanged();
                                    if (GlobalVars.ZobrazovatToasty) Toast.MakeText(this, "Data zaktualizována." + System.Environment.NewLine + "Počet řádků v seznamu: " + zasilkyListAktualni.Count().ToString(), ToastLength.Short).Show();
                                    // Runs as the last step of a removal that got this far without
                                    // an error.
                                    ZaktualizujPocetZasilek_zasilkyListAktualni();
                                }
                                catch (System.Exception exc)
                                {
                                    Toast.MakeText(this, "CHYBA odebrání zásilky ze seznamu!" + System.Environment.NewLine + exc.Message, ToastLength.Long).Show();
                                    Funkce.ErrorLogZapisZaznam((int)TypChybyKONST.tisk_vypis, "CHYBA odebrání zásilky ze seznamu: " + exc.Message);
                                    return;
                                }
                                // This toast and the log entry run only when the try above
                                // completed without an error.
                                Toast.MakeText(this, "Zásilka odebrána ze seznamu!", ToastLength.Short).Show();
                                Funkce.ErrorLogZapisZaznam((int)TypChybyKONST.informace, "Odebrání z přepravního seznamu zásilku číslo " + odebrana_shipment_num + ".");
                            });
                            builderODEBRani.SetNegativeButton("Zrušit", (senderAlert, args) =>
                            {
                                Toast.MakeText(this, "Zrušeno odebrání zásilky ze zobrazení...", ToastLength.Short).Show();
                            });
                            AlertDialog dialogODEBRani = builderODEBRani.Create();
                            dialogODEBRani.Show();

                            break;

                        #endregion


                        // Any other item id ends the handler without doing anything.
                        default:
                            return;
                    }

                };
                // Showing the menu is the last step of the setup; no item can be clicked before
                // this.
                popup_Grid.Show();

                #endregion


            }
            catch (System.Exception ex)
            {

                // An error while building the menu is shown in a dialog that can only be closed
                // with Ok, and it is also written to the error log.
                new AlertDialog.Builder(this)
                .SetTitle("CHYBA!")
                .SetMessage("ListviewZasilka_ItemLongClick" + System.Environment.NewLine + ex.Message)
                .SetPositiveButton("Ok", (senderAlert, args) =>
                {
                    return;
                })
                .SetCancelable(false)
                .Show();

                Funkce.ErrorLogZapisZaznam((int)TypChybyKONST.tisk_vypis, "CHYBA ListviewZasilka_ItemLongClick" + System.Environment.NewLine + ex.Message);

            }
        }
        #endregion
    }
}
