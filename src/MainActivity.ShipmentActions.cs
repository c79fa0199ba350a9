/*
 * Records an action chosen for a shipment of the current list, or for its whole address group, as
 * pending rows tagged with the current GPS fix. Typ_akce_zasilky_listu_updateDTB collects the
 * target shipments, sums their V-EUR pieces and, if there are any, asks to confirm that count or
 * open ZmenaZbozi before PotvrditAkciSeZasilkou asks for confirmation. That method waits for a
 * location if none is known, writes rows through Funkce.Insert_neprovedene_akce, sets TypAkce on
 * each stored Zasilka and then refreshes the list or, for code 6, requests a photo. Two event
 * handlers restart this flow after a card payment or bring the activity forward. Database access
 * goes through GlobalVars.CollisionLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Text;
using Android.Text.Style;
using Android.Locations;

using Newtonsoft.Json;
using ZXing.Mobile;
using ZXing;
using SQLite;
using Android.Support.V4.App;
using Android.Gms.Location;
using Android.Support.V4.Content;
using Newtonsoft.Json.Linq;
using static Android.Gms.Location.FusedLocationProviderClient;
using Android.Content.Res;
using Android.Support.V4.Graphics.Drawable;
using Android.Media;
using Android.Net.Wifi;
using Android.Net;
using Xamarin.Essentials;
using Android.Provider;
using Android.Database;
using Symbol.XamarinEMDK;

namespace Spedice
{
    public partial class MainActivity : FragmentActivity
    {
        #region Metoda - Zapište Typ_akce zásilek v seznamu
        /// <summary>
        /// Takes the index of the tapped row in zasilkyListAktualni, the action code, its display
        /// text and an optional next delivery date. Dialogs are posted with RunOnUiThread and
        /// answered later, so this method returns before the user makes any choice. The button
        /// handlers index zasilkyListAktualni with the same position when they run, so the list
        /// must still hold that shipment at that index.
        /// </summary>
        void Typ_akce_zasilky_listu_updateDTB(int pozice_zasilky_v_aktualnim_listu, int typ_akce_nastav, string typ_akce_text_nastav, DateTime? datum_dalsiho_dodani_zasilky)
        {
            // Any exception not caught by an inner block ends here with a toast and a level 1
            // error-log entry, and nothing further is shown for this action.
            try
            {
                // přidat zásilky se stejným Grupa_cislo uložit je rízeně

                List<Zasilka> list_shipmentu = new List<Zasilka>();
                // Grouping applies only when the row has a positive Grupa_cislo and
                // GlobalVars.Grupovat_zasilky_podle_adresy is on. In that case every shipment of
                // the current transport with that group number is loaded, ordered by Shipment_num.
                // Otherwise the list holds just the tapped row object taken from
                // zasilkyListAktualni.
                if (zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Grupa_cislo > 0 && GlobalVars.Grupovat_zasilky_podle_adresy)
                {
                    try
                    {
                        // The shared SQLite connection is only touched inside
                        // GlobalVars.CollisionLock, here and in every other query in this file. If
                        // the query throws, the user gets a toast, the error is logged and
                        // list_shipmentu stays empty, so the loops over it below run zero times.
                        lock (GlobalVars.CollisionLock)
                        { list_shipmentu = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka  where TransportID=? and Stredisko_fofr=? and Grupa_cislo=?  order by Shipment_num asc", GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr, zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Grupa_cislo); }
                    }
                    catch (Exception ex)
                    { Funkce.ShowToast("Chyba vtváření seznamu čísel zásilek!!! " + Environment.NewLine + ex.Message, false); Funkce.ErrorLogZapisZaznam(1, "Chyba vytváření seznamu čísel zásilek: " + ex.Message); }
  
                }
                else
                { list_shipmentu.Add(zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu]); }


                // zkontrolovat, zda zásilky obsahují V-EUR palety a pokud ano tak potvrdit jejich počet nebo změnit balení
                int pocet_eur_palet_potvrdit = 0;
                // Sums pieces with V-EUR packaging across every shipment in the list, so a group
                // gets one combined figure in the dialog. For example, 2 pieces on one shipment
                // and 3 on another show as 5.
                foreach (Zasilka item in list_shipmentu)
                {
                    int pocet_eur_palet = 0;
                    try
                    {
                        // Reads the summed Kusy of ZasilkaZbozi rows for this shipment within the
                        // current transport; the column alias is not used. Any failure, including
                        // a query error, counts as 0 for that shipment and does not stop the loop.
                        lock (GlobalVars.CollisionLock)
                        { pocet_eur_palet = GlobalVars.Databaze.ExecuteScalar<int>("Select sum(Kusy) AS ZboziID From ZasilkaZbozi where TransportID=? and ZasilkaID=? and Baleni=?", GlobalVars.Aktualni_soupiska_TransportID, item.ZasilkaID, "V-EUR"); }
                    }
                    catch
                    { pocet_eur_palet = 0; }

                    // The running total only decides whether the dialog appears and what number it
                    // shows; the pieces themselves are not changed here.
                    pocet_eur_palet_potvrdit = pocet_eur_palet_potvrdit + pocet_eur_palet;
                }



                #region Okno pro potvrzení počtu EUR palet
                // A total of zero skips the dialog and goes straight to the action confirmation in
                // the else branch.
                if (pocet_eur_palet_potvrdit > 0)
                {
                    // Every button path of this dialog ends in PotvrditAkciSeZasilkou except a
                    // group asking to change packaging. Dismissing the dialog without pressing a
                    // button leads to no confirmation at all.
                    RunOnUiThread(() =>
                    {
                       new Android.App.AlertDialog.Builder(this)
                       .SetTitle("EUR PALETY")
                       .SetMessage("Zásilka obsahuje '" + pocet_eur_palet_potvrdit.ToString() + "' vratných EUR palet." + Environment.NewLine + "Prosím potvrďte tento počet nebo změňte balení.")
                       .SetPositiveButton("Potvrzuji", (senderAlert, args) =>
                       {
                           PotvrditAkciSeZasilkou(list_shipmentu, pozice_zasilky_v_aktualnim_listu, typ_akce_nastav, typ_akce_text_nastav, datum_dalsiho_dodani_zasilky);
                       })
                       .SetNegativeButton("NESOUHLASÍ - ZMĚNIT", (senderAlert, args) =>
                       {
                           // Packaging can only be changed one shipment at a time. For a group of
                           // more than one, the user is told to split the group, and no action is
                           // confirmed from this path.
                           if (list_shipmentu.Count > 1)
                           {
                               new Android.App.AlertDialog.Builder(this)
                                    .SetTitle("PROBLÉM SLOUČENÍ ZÁSILEK")
                                    .SetMessage("Pro změnu zboží jednotlivých zásilek je nutné zrušit sloučení zásilek v menu a potvrdit zásilky po jednom.")
                                    .SetPositiveButton("OK", (senderAlert2, args2) =>
                                    { })
                                    .Show();
                           }
                           else
                           {
                               // For a single shipment, ZmenaZbozi is started with the shipment's
                               // identifying fields, and the confirmation dialog is also opened on
                               // this activity right after.
                               Intent intent = new Intent(this, typeof(ZmenaZbozi));
                               // The element order is fixed: ZasilkaID, Rok, Pobocka,
                               // Zasilka_cislo, Shipment_num, the three centre codes, the constant
                               // "101", and then the two damage flags as their ToString values.
                               string[] zbozi_zmena_list_string = { zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].ZasilkaID.ToString(), zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Rok.ToString(),
                                                                        zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Pobocka.ToString(),
                                                                        zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Zasilka_cislo.ToString(),
                                                                        zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Shipment_num.ToString(),
                                                                        zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Centre_origin,
                                                                        zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Centre_from,
                                                                        zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Centre_to,
                                                                        "101",
                                                                        zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Poskozena_zasilka.ToString(),
                                                                        zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Nedorucovat_poskozenou_zasilku.ToString() };
                               // The string array is handed over as the list extra under the key
                               // zbozi_zmena_klic. It is passed to the started activity by
                               // position.
                               intent.PutStringArrayListExtra("zbozi_zmena_klic", zbozi_zmena_list_string);
                               // StartActivity does not wait for ZmenaZbozi to finish, so the
                               // confirmation below is shown on this activity while the other one
                               // opens.
                               this.StartActivity(intent);

                               // uložit data akce do DTB k odeslání
                               PotvrditAkciSeZasilkou(list_shipmentu, pozice_zasilky_v_aktualnim_listu, typ_akce_nastav, typ_akce_text_nastav, datum_dalsiho_dodani_zasilky);
                           }
                       })
                       .Show();
                    });
                }
                else
                {
                    // uložit data akce do DTB k odeslání
                    PotvrditAkciSeZasilkou(list_shipmentu, pozice_zasilky_v_aktualnim_listu, typ_akce_nastav, typ_akce_text_nastav, datum_dalsiho_dodani_zasilky);
                }
                #endregion



                // nastavit fotografování vratného dodacího listu
                if (typ_akce_nastav == 2)
                {
                    // The return delivery note photo is requested only for code 2, and only when
                    // ZboziSumarne, compared in upper case, contains VRATDL, so lower-case text
                    // matches as well. This check runs right after the EUR step has posted its
                    // dialog or confirmation, not after the user answers it.
                    if (zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].ZboziSumarne.ToUpper().Contains("VRATDL"))
                    {
                        // Building the photo data needs a location. Without one, the user is
                        // warned, pressing OK asks the bound service for the last known device
                        // location, and this call produces no photo prompt.
                        if (GlobalVars.GpsCurrentLocation == null)
                        {
                            RunOnUiThread(() =>
                            {
                                new Android.App.AlertDialog.Builder(this)
                                 .SetTitle("CHYBA GPS")
                                 .SetMessage("Není známa GPS poloha zařízení, aby mohla být uložena fotografie dodacího listu... zkontrolujte nastavení získávání polohy GPS a zkuste to později.")
                                 .SetPositiveButton("OK", (senderAlert, args) =>
                                 {
                                     // zkusím to ještě jednow!!!
                                     Task.Run(async () =>
                                     {
                                         // The service lookup is skipped entirely when the service
                                         // is not bound; the awaited task runs on a pool thread
                                         // and its result is not read here.
                                         if (sluzbaKontrolaSpedice_isBound)
                                             await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                                     });
                                 })
                                .Show();
                            });


                            // Returns as soon as the warning is posted; the location lookup
                            // happens later, if at all, from the OK handler.
                            return;
                        }

                        // The photo prompt has only an OK button, so the photo is taken only if
                        // the user presses it.
                        RunOnUiThread(() =>
                        {
                            new Android.App.AlertDialog.Builder(this)
                            .SetTitle("FOTO VRATDL")
                            .SetMessage("Prosím vyfotografujte VRATNÝ DODACÍ LIST!")
                            .SetPositiveButton("OK", (senderAlert, args) =>
                            {
                                // The location is read when OK is pressed, not when the dialog was
                                // built. Speed is converted from metres per second to km/h and
                                // truncated, e.g. 5.5 m/s × 3.6 = 19.8 becomes 19; the null
                                // argument is passed as given.
                                string soubor_data_strings = Funkce.Gps_data_preved_na_string_jednotlive(GlobalVars.Aktualni_soupiska_text, zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Shipment_num.ToString(),
                                                                                                    DateTime.Now, zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Rok,
                                                                                                    zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Pobocka,
                                                                                                    GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude,
                                                                                                    GlobalVars.GpsVzdalenostKmCelkem,
                                                                                                    GlobalVars.GpsCurrentLocation.Altitude, (int)(GlobalVars.GpsCurrentLocation.Speed * 3.6), null, GlobalVars.GpsCurrentLocation.Accuracy);

                                // Passes request code 110 with the tapped shipment's ZasilkaID,
                                // Shipment_num, Rok, Pobocka and the GPS data string built above.
                                FotografujZasilku(zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].ZasilkaID, zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Shipment_num, zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Rok,
                                zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Pobocka, soubor_data_strings, 110);


                            }).Show();
                        });
                        return;
                    }
                }


            }
            catch (Exception ex)
            { Funkce.ShowToast("Chyba nastavení typu akce zásilky!" + Environment.NewLine + ex.Message, false); Funkce.ErrorLogZapisZaznam(1, "Chyba nastavení typu akce zásilky!" + Environment.NewLine + ex.Message); }

        }
        #endregion

        #region Metoda - Potvrzení změny Typu akce zásilky a případné fotografování
        /// <summary>
        /// Shows a yes/no dialog that describes the action and, on confirmation, records it for
        /// each eligible shipment in list_shipmentu. Only codes from 1 to 99 are saved; any other
        /// code still shows the dialog, but Potvrdit then does nothing. The list position is used
        /// only for the code 6 photo, so for a group the photo belongs to the tapped shipment.
        /// </summary>
        void PotvrditAkciSeZasilkou(List<Zasilka> list_shipmentu, int pozice_zasilky_v_aktualnim_listu, int typ_akce_nastav, string typ_akce_text_nastav, DateTime? datum_dalsiho_dodani_zasilky)
        {
            try
            {
                // RunOnUiThread runs the block at once when already on the UI thread and otherwise
                // queues it there, so the dialog is always built on the UI thread.
                RunOnUiThread(() =>

                {
                    Android.App.AlertDialog.Builder alerts = new Android.App.AlertDialog.Builder(this);
                    alerts.SetTitle("Nastavit a uložit akci?");
                    string text_pro_dorucit_jedna_poskozena_zasilka = "Chcete zásilku nastavit na:";
                    // Group wording is used only for more than one shipment and a code from 1 to
                    // 99. For example, three grouped shipments with code 2 read "Chcete skupinu 3
                    // zásilek nastavit na:" followed by the action text on a new line.
                    if (list_shipmentu.Count > 1 && typ_akce_nastav > 0 && typ_akce_nastav < 100)
                    { text_pro_dorucit_jedna_poskozena_zasilka = "Chcete skupinu " + list_shipmentu.Count.ToString() + " zásilek nastavit na:"; }
                    text_pro_dorucit_jedna_poskozena_zasilka = text_pro_dorucit_jedna_poskozena_zasilka + Environment.NewLine + typ_akce_text_nastav;
                    // The date is formatted with the long date pattern "D" of the current culture
                    // and appended after the action text, before the closing question mark.
                    if (datum_dalsiho_dodani_zasilky != null)
                    { text_pro_dorucit_jedna_poskozena_zasilka = text_pro_dorucit_jedna_poskozena_zasilka + " s datem dodání dne " + datum_dalsiho_dodani_zasilky.Value.ToString("D"); }
                    text_pro_dorucit_jedna_poskozena_zasilka = text_pro_dorucit_jedna_poskozena_zasilka + "?";
                    alerts.SetMessage(text_pro_dorucit_jedna_poskozena_zasilka);
                    alerts.SetPositiveButton("Potvrdit", (senderAlert, args) =>
                    {
                        // Codes outside 1 to 99 close the dialog without saving anything or
                        // changing the list.
                        if (typ_akce_nastav > 0 && typ_akce_nastav < 100)
                        {
                            // StartNew with an async lambda returns a Task of Task. Unwrap makes
                            // the continuation wait for the awaited location lookup inside to
                            // finish, not just for the lambda's first return. The lookup runs only
                            // when no location is known and the service is bound. The continuation
                            // uses the scheduler captured here on the UI thread, and RunOnUiThread
                            // keeps its body there as well.
                            Task.Factory.StartNew(async () =>
                            {
                                // tady je použitý await aby zde čekalo na dokončení v rámci vlákna async/await
                                if (GlobalVars.GpsCurrentLocation == null && sluzbaKontrolaSpedice_isBound)
                                    await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                            }).Unwrap().ContinueWith(task => RunOnUiThread(() =>
                            {
                                // z jeho vnitra běží na hlavním vlákně... - zde už by jen mělo chybět Gps...
                                if (GlobalVars.GpsCurrentLocation == null)
                                {
                                    // If the location is still unknown, nothing is saved. The
                                    // event is logged at level 0, a warning is shown and the
                                    // continuation stops, leaving TypAkce and the list as they
                                    // were.
                                    Funkce.ErrorLogZapisZaznam(0, "CHYBA GPS: Není známa GPS poloha! Není možné uložit data k odeslání...");
                                    new Android.App.AlertDialog.Builder(this)
                                    .SetTitle("CHYBA GPS")
                                    .SetMessage("Není známa GPS poloha!" + Environment.NewLine + "Není možné uložit data k odeslání..." + Environment.NewLine + "Zkontrolujte nastavení telefonu.")
                                    .SetPositiveButton("OK", (senderAlert1, args1) =>
                                    {
                                        return;
                                    })
                                    .Show();
                                    // Ends the continuation before any row is written; the OK
                                    // handler's return only closes the warning.
                                    return;
                                }

                                //proměná pro uložení chyb zápisu akcí k odeslání...
                                bool UlozeniDoneChybi = false;

                                // Each shipment is handled on its own, and a failed database
                                // update of one shipment is reported without stopping the loop for
                                // the others.
                                foreach (Zasilka item_shipment in list_shipmentu)
                                {
                                    // A single shipment is always processed. In a group, only
                                    // members whose TypAkce is still 0 are processed, and any
                                    // member that already has an action is skipped and flagged.
                                    // For example, in a group of three where one already has code
                                    // 2, two are saved and the warning follows.
                                    if (item_shipment.TypAkce == 0 || list_shipmentu.Count == 1)
                                    {
                                        // uložím jednotlivou akci s daný děním k uložení v seznamu pro odeslání API - jako u carovych kodu
                                        Funkce.ErrorLogZapisZaznam(0, "Nastavení typ akce " + typ_akce_text_nastav.ToString() + " k zásilce " + item_shipment.Shipment_num.ToString() + ".");

                                        // kontroluji zda soupiska má correct formát do API (shipment_num, ZboziItemsy, Centre_origin, Centre_from, Centre_to, rok)
                                        if (item_shipment.Shipment_num.ToString().Length == 10 && item_shipment.ZboziItemsy.Length >= 4 && item_shipment.Centre_origin.Length == 2 && item_shipment.Centre_from.Length == 2 && item_shipment.Centre_to.Length == 2)
                                        {
                                            // Reached for a 10-digit Shipment_num with at least 4
                                            // characters of ZboziItemsy and three 2-character
                                            // centre codes. With a 4-digit Rok, one row is written
                                            // per goods item; otherwise one row is written with
                                            // the bare Shipment_num.
                                            if (item_shipment.Rok.ToString().Length == 4)
                                            {
                                                // vytvořím jednotlivý záznam v DTB pro každou položku zboží
                                                string[] shipmentItemsyZbozi = item_shipment.ZboziItemsy.Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries);

                                                // Empty parts are dropped, so "0001^0002^" gives two
                                                // items and two inserted rows, and a ZboziItemsy
                                                // made only of carets gives none.
                                                foreach (string item_zbozi in shipmentItemsyZbozi)
                                                {
                                                    // Builds the key from Shipment_num, the item, the
                                                    // three centre codes and the last two digits of Rok.
                                                    // For example, 1234567890, "0001", "AA", "BB", "CC"
                                                    // and Rok 1234 give "12345678900001AABBCC34".
                                                    string shipment_num_item1 = item_shipment.Shipment_num.ToString() + item_zbozi + item_shipment.Centre_origin + item_shipment.Centre_from + item_shipment.Centre_to + item_shipment.Rok.ToString().Substring(2, 2);
                                                    // Each row carries the current transport,
                                                    // GlobalVars.Stredisko_fofr, the action code and
                                                    // GlobalVars.Aktualni_soupiska_text. It also carries
                                                    // GlobalVars.RokAktualni and PobockaAktualni rather
                                                    // than the shipment's own values, the GPS fix with
                                                    // accuracy and altitude truncated to int, speed in
                                                    // km/h, the optional date and an empty last string.
                                                    Funkce.Insert_neprovedene_akce(GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr, typ_akce_nastav, GlobalVars.Aktualni_soupiska_text, shipment_num_item1, GlobalVars.RokAktualni, GlobalVars.PobockaAktualni, GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsVzdalenostKmCelkem, (int)GlobalVars.GpsCurrentLocation.Accuracy, (int)GlobalVars.GpsCurrentLocation.Altitude, (float)(GlobalVars.GpsCurrentLocation.Speed * 3.6), datum_dalsiho_dodani_zasilky, "");
                                                }
                                            }
                                            else
                                            {
                                                // If Rok is not four digits, no goods suffix is
                                                // built and the plain Shipment_num is stored once.
                                                Funkce.Insert_neprovedene_akce(GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr, typ_akce_nastav, GlobalVars.Aktualni_soupiska_text, item_shipment.Shipment_num.ToString(), GlobalVars.RokAktualni, GlobalVars.PobockaAktualni, GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsVzdalenostKmCelkem, (int)GlobalVars.GpsCurrentLocation.Accuracy, (int)GlobalVars.GpsCurrentLocation.Altitude, (float)(GlobalVars.GpsCurrentLocation.Speed * 3.6), datum_dalsiho_dodani_zasilky, "");
                                            }
                                        }
                                        else if(item_shipment.Shipment_num.ToString().Length == 13 && item_shipment.Centre_origin.Length == 2 && item_shipment.Centre_from.Length == 2 && item_shipment.Centre_to.Length == 2)
                                        {
                                            // A 13-digit Shipment_num with three 2-character
                                            // centre codes gets no goods suffix, and ZboziItemsy
                                            // is not checked. With a 4-digit Rok, 1234567890123,
                                            // "AA", "BB", "CC" and 1234 give
                                            // "1234567890123AABBCC34".
                                            if (item_shipment.Rok.ToString().Length == 4)
                                            {
                                                // API sedí
                                                string shipment_num_item1 = item_shipment.Shipment_num.ToString() + item_shipment.Centre_origin + item_shipment.Centre_from + item_shipment.Centre_to + item_shipment.Rok.ToString().Substring(2, 2);
                                                Funkce.Insert_neprovedene_akce(GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr, typ_akce_nastav, GlobalVars.Aktualni_soupiska_text, shipment_num_item1, GlobalVars.RokAktualni, GlobalVars.PobockaAktualni, GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsVzdalenostKmCelkem, (int)GlobalVars.GpsCurrentLocation.Accuracy, (int)GlobalVars.GpsCurrentLocation.Altitude, (float)(GlobalVars.GpsCurrentLocation.Speed * 3.6), datum_dalsiho_dodani_zasilky, "");

                                            }
                                            else
                                            {
                                                // A 13-digit number whose Rok is not four digits is
                                                // stored as the bare Shipment_num, like the 10-digit
                                                // case.
                                                Funkce.Insert_neprovedene_akce(GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr, typ_akce_nastav, GlobalVars.Aktualni_soupiska_text, item_shipment.Shipment_num.ToString(), GlobalVars.RokAktualni, GlobalVars.PobockaAktualni, GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsVzdalenostKmCelkem, (int)GlobalVars.GpsCurrentLocation.Accuracy, (int)GlobalVars.GpsCurrentLocation.Altitude, (float)(GlobalVars.GpsCurrentLocation.Speed * 3.6), datum_dalsiho_dodani_zasilky, "");
                                            }
                                        }
                                        else
                                        {
                                            // Any other number length or centre code length falls
                                            // back to one row with the plain Shipment_num.
                                            Funkce.Insert_neprovedene_akce(GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr, typ_akce_nastav, GlobalVars.Aktualni_soupiska_text, item_shipment.Shipment_num.ToString(), GlobalVars.RokAktualni, GlobalVars.PobockaAktualni, GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsVzdalenostKmCelkem, (int)GlobalVars.GpsCurrentLocation.Accuracy, (int)GlobalVars.GpsCurrentLocation.Altitude, (float)(GlobalVars.GpsCurrentLocation.Speed * 3.6), datum_dalsiho_dodani_zasilky, "");
                                        }

                                        // Toast
                                        Android.Widget.Toast.MakeText(this, typ_akce_text_nastav + item_shipment.Shipment_num.ToString(), ToastLength.Short).Show();

                                        // upravím zásilku v seznamu - najdu zásilku v lokálně - podle stránky seznamu
                                        List<Zasilka> seznam_zasilek = new List<Zasilka>();
                                        // Re-reads the row by ZasilkaID and Stredisko_fofr so that
                                        // the TypAkce change goes to the stored record. When
                                        // several rows match, the first is used.
                                        Zasilka zasilka_db = new Zasilka();
                                        bool is_zasilka = false;

                                        // No match, or a query error, leaves is_zasilka false and
                                        // leads to the error dialog below instead of an update.
                                        try
                                        {
                                            lock (GlobalVars.CollisionLock)
                                            { seznam_zasilek = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where ZasilkaID=? and Stredisko_fofr=?", item_shipment.ZasilkaID, GlobalVars.Stredisko_fofr); }
                                            if (seznam_zasilek.Count > 0)
                                            {
                                                is_zasilka = true;
                                                zasilka_db = seznam_zasilek[0];
                                            }
                                        }
                                        catch
                                        { is_zasilka = false; }


                                        // Only TypAkce is changed on the fetched row. Update
                                        // writes the whole object back, so its other columns keep
                                        // the values just read.
                                        if (is_zasilka)
                                        {
                                            // zasilka existuje => upravit...
                                            zasilka_db.TypAkce = typ_akce_nastav;

                                            // A failed update shows a dialog and logs at level 2,
                                            // while the pending action rows already written for
                                            // this shipment remain.
                                            try
                                            {
                                                lock (GlobalVars.CollisionLock)
                                                { GlobalVars.Databaze.Update(zasilka_db); }
                                            }
                                            catch (Exception ex)
                                            { new Android.App.AlertDialog.Builder(this).SetTitle("Chyba!").SetMessage("Nepodařilo se aktualizovat status zásilky v databázi!" + Environment.NewLine + ex.Message).Show();
                                                Funkce.ErrorLogZapisZaznam(2, "Nepodařilo se aktualizovat status zásilky v databázi: " + ex.Message);
                                            }
                                        }
                                        else
                                        {
                                            // A missing row is reported and logged at level 1, but
                                            // the pending action rows written above stay in place.
                                            new Android.App.AlertDialog.Builder(this)
                                                .SetTitle("CHYBA!!!")
                                                .SetMessage("Zásilka neexistuje v dtabázi!!!")
                                                .SetPositiveButton("OK", (senderAlert2, args2) =>
                                                { })
                                                .Show();
                                            Funkce.ErrorLogZapisZaznam(1, "Chyba nelze aktalizovat status zásilky, neexistuje v dtabázi: " + item_shipment.Shipment_num.ToString());
                                        }

                                    }
                                    else
                                    {
                                        UlozeniDoneChybi = true;
                                    }
                                }
                                // The group warning is shown once after the loop, however many
                                // members were skipped, and is logged at level 0.
                                if (UlozeniDoneChybi)
                                {
                                    new Android.App.AlertDialog.Builder(this)
                                      .SetTitle("PROBLÉM!")
                                      .SetMessage("Stav zásilek ve skupině již byl měněn, prosím rozpusťte skupinu a nastavte status každé zásilce zvlášť.")
                                      .SetPositiveButton("OK", (senderAlert2, args2) =>
                                      { })
                                      .Show();
                                    Funkce.ErrorLogZapisZaznam(0, "PROBLÉM! Stav zásilek ve skupině již byl měněn, prosím rozpusťte skupinu a nastavte status každé zásilce zvlášť.");
                                }


                                // pokus se nastavila akce 6 - tak je opravdu nutné následně fotit zásilku
                                bool PotomFotografovatAEnd = false;
                                // Code 6 always asks for a photo next and sets
                                // PotomFotografovatAEnd, so the list refresh below is skipped for
                                // this confirmation.
                                if (typ_akce_nastav == 6)
                                {
                                    PotomFotografovatAEnd = true;

                                    // The prompt is queued even though this code already runs on
                                    // the UI thread, so it appears after the dialogs raised in the
                                    // loop above.
                                    RunOnUiThread(() =>
                                    {
                                        new Android.App.AlertDialog.Builder(this)
                                        .SetTitle("FOTOGRAFOVÁNÍ")
                                        .SetMessage("Prosím pořiďte fotodokumentaci zásilky.")
                                        .SetPositiveButton("OK", (senderAlert2, args2) =>
                                        {
                                            // zkontrola zda je gps pozice známá
                                            //toto je další kontrola protože Location se zjišťuje v servisu...
                                            if (GlobalVars.GpsCurrentLocation == null)
                                            {
                                                // The location is checked again when OK is pressed.
                                                // If it is missing, OK on this warning asks the
                                                // bound service for the last known location, and no
                                                // photo is taken this time.
                                                new Android.App.AlertDialog.Builder(this).SetTitle("CHYBA GPS").SetMessage("Není známa GPS poloha zařízení, aby mohla být uložena fotografie... zkontrolujte nastavení získávání polohy GPS a zkuste to později.").SetPositiveButton("OK", (senderAlert1, args1) =>
                                                {
                                                    // zkusím to ještě jednow!!!
                                                    Task.Run(async () =>
                                                    {
                                                        if (sluzbaKontrolaSpedice_isBound)
                                                            await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                                                    });
                                                })
                                               .Show();
                                                // Leaves only the OK handler; the user has to set
                                                // the action again to get another photo prompt from
                                                // this path.
                                                return;
                                            }


                                            // The photo data come from the row at the original
                                            // list position, which is the tapped shipment, even
                                            // when the action was saved for a whole group.
                                            string soubor_data_strings = Funkce.Gps_data_preved_na_string_jednotlive(GlobalVars.Aktualni_soupiska_text, zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Shipment_num.ToString(),
                                                                                                            DateTime.Now, zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Rok,
                                                                                                            zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Pobocka,
                                                                                                            GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude,
                                                                                                            GlobalVars.GpsVzdalenostKmCelkem,
                                                                                                            GlobalVars.GpsCurrentLocation.Altitude, (int)(GlobalVars.GpsCurrentLocation.Speed * 3.6), null, GlobalVars.GpsCurrentLocation.Accuracy);

                                            // Request code 100 is used here, while the VRATDL
                                            // photo in Typ_akce_zasilky_listu_updateDTB uses 110.
                                            FotografujZasilku(zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].ZasilkaID, zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Shipment_num, zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Rok,
                                                zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Pobocka, soubor_data_strings, 100);

                                        })
                                        .Show();
                                    });
                                }

                                // vyvolat zobrazaní pouze pokud nebudu fotografovat...
                                if (!PotomFotografovatAEnd)
                                {
                                    // Clears the scan flag and reloads the list with an empty
                                    // argument so that the new TypAkce values show. The row count
                                    // in the toast is read after the reload.
                                    aktualne_jsem_skenoval_shipment_carovy_kod = false;
                                    // Aktualziace seznamu v RecyclerView
                                    Zaktualizovat_zasilky_listview("");
                                    // Toast
                                    if (GlobalVars.ZobrazovatToasty) { Android.Widget.Toast.MakeText(this, "Data zaktualizována." + Environment.NewLine + "Počet řádků v seznamu: " + zasilkyListAktualni.Count().ToString(), ToastLength.Short).Show(); }
                                }



                            })
            , TaskScheduler.FromCurrentSynchronizationContext() );


                        }
                    });
                    // Cancelling only shows a long toast with the action text; nothing is written
                    // and TypAkce is unchanged.
                    alerts.SetNegativeButton("Zrušit", (senderAlert, args) =>
                    {
                        Android.Widget.Toast.MakeText(this, "Zrušeno nastavení zásilky na " + typ_akce_text_nastav + ".", ToastLength.Long).Show();
                    });
                    // Create followed by Show opens the same dialog that the builder's own Show
                    // would open.
                    Dialog dialog = alerts.Create();
                    dialog.Show();
                });

            }
            catch (Exception ex)
            { Funkce.ShowToast("Chyba potvrzení akce se zásilkou!" + Environment.NewLine + ex.Message, false); Funkce.ErrorLogZapisZaznam(1, "Chyba potvrzení akce se zásilkou!" + Environment.NewLine + ex.Message); }
        }
        #endregion

        #region Metoda - External event CSOB nastavit k zasilce stav doručeno na strení zásilek pro APC po návratu z platby kartou
        /// <summary>
        /// Handles an event that carries a Shipment_num after a card payment returns. It checks the
        /// application context, the activity and the sender, finds the shipment in
        /// zasilkyListAktualni and starts Typ_akce_zasilky_listu_updateDTB with code 2, or 11 when
        /// Svoz_rozvoz is "S", and no date. Each failed check is logged at level 1.
        /// </summary>
        private void CSOBActivity_nastavitDorucenouZasilkuListAktualni(object sender, long shipment_num)
        {
            // Records the last step reached, and the catch block adds it to the log entry. For
            // example, an exception during the list search is logged with "3.řádek".
            string try_radek = "";
            try
            {
                try_radek = "1a.řádek";
                // Checks are nested, so only the first failing condition is logged and nothing
                // after it runs.
                if (Android.App.Application.Context != null)
                {
                    try_radek = "1b.řádek";
                    if (this != null)
                    {
                        try_radek = "1c.řádek";
                        // A finishing activity gets no dialog and no action; the event is only
                        // logged.
                        if (!this.IsFinishing)
                        {

                            try_radek = "2.řádek";
                            if (sender != null)
                            {
                                try_radek = "3.řádek";
                                // najdi dorukovanou zásilku v seznamu
                                int pozice_zasilky_v_aktualnim_listu = zasilkyListAktualni.FindIndex(
                                delegate (Zasilka bk)
                                {
                                    // Matches on the exact Shipment_num. FindIndex returns the
                                    // first matching position, or -1 when there is none.
                                    return bk.Shipment_num == shipment_num;
                                }
                                ); ;
                                try_radek = "4.řádek";
                                // A position of -1 goes to the else branch, which asks the user to
                                // set delivery manually.
                                if (pozice_zasilky_v_aktualnim_listu >= 0)
                                {

                                    try_radek = "5.řádek";
                                    int typ_akce_nastav = 2;
                                    string typ_akce_text_nastav = "Dodání zásilky ";
                                    try_radek = "6.řádek";
                                    // Only the exact value "S" switches to code 11 with the text
                                    // "Svoz zásilky ". Any other value, including null, keeps code
                                    // 2.
                                    if (zasilkyListAktualni[pozice_zasilky_v_aktualnim_listu].Svoz_rozvoz == "S")
                                    {
                                        try_radek = "7.řádek";
                                        // SVOZ
                                        typ_akce_nastav = 11;
                                        typ_akce_text_nastav = "Svoz zásilky ";
                                    }

                                    try_radek = "8.řádek";
                                    switch (typ_akce_nastav)
                                    {
                                        case 5:
                                        case 12:
                                            break;
                                        default:
                                            // Codes from 1 to 99 start the normal action flow with
                                            // no next delivery date, including the EUR check and
                                            // the confirmation dialog.
                                            if (typ_akce_nastav > 0 && typ_akce_nastav < 100)
                                            {
                                                try_radek = "9.řádek";
                                                Typ_akce_zasilky_listu_updateDTB(pozice_zasilky_v_aktualnim_listu, typ_akce_nastav, typ_akce_text_nastav, null);
                                            }
                                            break;
                                    }

                                }
                                else
                                {
                                    // nenalezena zásilka v listu!
                                    try_radek = "10.řádek";
                                    if (sender != null)
                                    {
                                        try_radek = "11.řádek";
                                        if (this != null)
                                        {
                                            // The log entry and the dialog are posted to the UI
                                            // thread. SetCancelable(false) keeps the dialog open
                                            // until OK is pressed.
                                            RunOnUiThread(() =>
                                            {
                                                try_radek = "12.1.řádek";
                                                Funkce.ErrorLogZapisZaznam(1, "CSOB CHYBA NASTAVENÍ AKCE DORUČENÍ - zásilka " + shipment_num.ToString() + " nebyla nalezena v listu!");
                                                try_radek = "12.2.řádek";
                                                new Android.App.AlertDialog.Builder(this)
                                                .SetTitle("CHYBA NASTAVENÍ AKCE")
                                                .SetMessage("Zásilka " + shipment_num.ToString() + " nebyla nalezena v seznamu!" + Environment.NewLine + "Nastavte prosím dodání zásilky ručně!")
                                                .SetPositiveButton("OK", (senderAlert, args) =>
                                                {
                                                    return;
                                                })
                                                .SetCancelable(false)
                                                .Show();
                                                return;
                                            });
                                        }
                                        else
                                        { Funkce.ErrorLogZapisZaznam(1, "CSOB CHYBA NASTAVENÍ AKCE DORUČENÍ - ZÁSILKA NENALEZENA V LISTU - this je null!"); }
                                    }
                                    else
                                    {
                                        try_radek = "13.řádek";
                                        Funkce.ErrorLogZapisZaznam(1, "Chyba CSOB při dialogu nastavení akce doručení zásilky - sender=null");
                                    }
                                }

                            }
                            else
                            {
                                try_radek = "14.řádek";
                                // A null sender gets a non-cancelable dialog asking the user to
                                // set delivery manually. The log entry below is written right
                                // after the dialog is posted, so it comes before the dialog
                                // appears.
                                RunOnUiThread(() =>
                                {
                                    try_radek = "15.řádek";
                                    new Android.App.AlertDialog.Builder(this)
                                    .SetTitle("CHYBA NASTAVENÍ AKCE")
                                    .SetMessage("Původní okno ČSOB bylo nejspíše dříve zavřeno a vynulováno! Nastavte případné dodání zásilky ručně!")
                                    .SetPositiveButton("OK", (senderAlert, args) =>
                                    {
                                        return;
                                    })
                                    .SetCancelable(false)
                                    .Show();
                                    return;
                                });

                                try_radek = "16.řádek";
                                Funkce.ErrorLogZapisZaznam(1, "Chyba CSOB při nastavení akce doručení zásilky - sender=null");

                            }
                        }
                        else
                        {
                            try_radek = "17a.řádek";
                            Funkce.ErrorLogZapisZaznam(1, "Chyba CSOB při nastavení akce doručení zásilky - this is finishing");
                        }
                    }
                    else
                    {
                        try_radek = "17b.řádek";
                        Funkce.ErrorLogZapisZaznam(1, "Chyba CSOB při nastavení akce doručení zásilky - this=null");
                    }

                }
                else
                {
                    try_radek = "18.řádek";
                    Funkce.ErrorLogZapisZaznam(1, "Chyba CSOB při nastavení akce doručení zásilky - application context=null");
                }

            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Systémová chyba při nastavení statusu doručení zásilky po platbě kartou!" + Environment.NewLine + ex.Message, false);
                // The step marker in parentheses shows how far the handler got before the
                // exception; the toast shows only the message.
                Funkce.ErrorLogZapisZaznam(1, "Systémová chyba při nastavení statusu doručení zásilky po platbě kartou! (" + try_radek + ")" + Environment.NewLine + ex.Message);
            }



        }
        #endregion

        #region OnDotykemVRatoAplikaceZEventListView
        /// <summary>
        /// Brings the existing MainActivity back to the front when the event fires. The event's
        /// bool argument is not read.
        /// </summary>
        private void EventActivity_nastavitMainAcitivity_doPopredi(object sender, bool e)
        {
            try
            {
                Intent intent = new Intent(this, typeof(MainActivity));
                // ReorderToFront moves an existing instance of this activity within its task to
                // the top instead of creating a new one. SetFlags replaces any flags already on
                // the intent.
                intent.SetFlags(ActivityFlags.ReorderToFront);
                this.StartActivity(intent);
            }
            catch (Exception ex)
            { Funkce.ErrorLogZapisZaznam(1, "CHYBA! Nepovodlo se zrušit fokus textového pole pro čárový kód při doteku listviw: "+ex.Message); Funkce.ShowToast("CHYBA! Nepovodlo se schovat textového pole pro čárový kód při doteku listviw!"+ Environment.NewLine+ex.Message,false); }
        }
        #endregion
    }
}
