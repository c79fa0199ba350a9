/*
 * Rebuilds the shipment list on screen from the local database for the current transport and
 * depot. It can filter that list by a typed or scanned number or by company text. When grouping is
 * on, it merges shipments that share an address group into one row, then refreshes the footer
 * money totals and the header counts. The text box's change handler drives this refresh in list
 * mode, and in other modes it toggles the photo buttons or starts a goods change. The rest sets
 * the toolbar's send-data title from counts of unsent items, and starts shipment or odometer
 * photography after collecting GPS data. Every database query shown here runs under
 * GlobalVars.CollisionLock.
 */
using Android.App;
using System;
using Android.OS;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Android.Net;
using Xamarin.Essentials;
using static Spedice.GlobalVars;
using Java.Net;
using Android.Content;
using Java.Security;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Locations;
using System.Threading;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using ZXing.Mobile;
using ZXing;
using Android.Net.Wifi;
using ZXing.Common;
using ZXing.Rendering;
using Android.Content.PM;
using Android.Support.V4.App;

namespace Spedice
{
    public partial class MainActivity : FragmentActivity
    {
        /// <summary>
        /// Reloads zasilkyListAktualni from the Zasilka table for
        /// GlobalVars.Aktualni_soupiska_TransportID and GlobalVars.Stredisko_fofr, keeping only
        /// rows whose AdresaAktualneStazenaWWWtyp is 0 or more. An empty text_like loads every such
        /// row and recomputes the money totals. A positive number searches shipment numbers, and
        /// any other text searches the company text. The closing adapter notification and header
        /// update run only when no exception occurs; any failure is shown in a dialog and logged as
        /// type 2.
        /// </summary>
        private void Zaktualizovat_zasilky_listview(string text_like = "")
        {
            try
            {
                // Trimming comes before every test, so input made only of spaces counts as empty
                // and loads the whole list.
                text_like = text_like.Trim();
                // An unfiltered refresh also empties the search box, so the box and the list
                // agree.
                if (text_like == "" && etxtCarovyKod_Zasilka_JmenoFirmy != null && etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
                {
                    etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
                }
                // Footer and totals are reset on every call, so a filtered list leaves the footer
                // at "0" and these fields at zero.
                textViewListZasilka_footer_celkem_hotovost_cislo.Text = "0";
                sum_hotovost_celkem_za_soupisku = 0;
                double sum_hotovost_celkem_za_soupisku_hotove = 0;
                double sum_hotovost_celkem_za_soupisku_karta = 0;

                sum_zasilka_cse_za_soupisku = 0;

                // Both current lists are cleared and the adapter is told at once, so no rows from
                // the previous load stay visible while the new list is built.
                zasilkyListAktualni.Clear();
                zasilkyZboziListAktualni.Clear();
                zasilkaAdapter.NotifyDataSetChanged();

                List<Zasilka> zasilkyList = new List<Zasilka>();

                // TryParse leaves 0 for text that is not a number, which sends it to the
                // company-text search. For example, "4711" becomes 4711, "0815" becomes 815
                // (leading zero lost), and "abc" becomes 0.
                long lngText = 0;
                long.TryParse(text_like, out lngText);
                if (lngText >= 1)
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        // The pattern is built from the parsed long, so only its digits enter the
                        // SQL text. Casting the shipment number lets like find the digits
                        // anywhere, e.g. 815 matches 1000815000.
                        zasilkyList = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where TransportID=? and Stredisko_fofr=? and AdresaAktualneStazenaWWWtyp>=0 and cast(Shipment_num as long) like '%" + lngText.ToString() + "%'  order by Grupa_cislo asc", GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr);
                    }
                }
                else
                {
                    if (text_like != "")
                    {
                        text_like = Funkce.TextToLowerBezDiakritikyLike(text_like);
                        
                        string text_like_2 = text_like;
                        // With at least three non-empty parts between dashes, a second pattern
                        // drops the last two characters. For example, "abc-def-gh" also searches
                        // "abc-def-".
                        if (text_like.Length > 2 && text_like.Contains("-") && text_like.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries).Count() >= 3)
                        {
                            text_like_2 = text_like_2.Substring(0, text_like_2.Length - 2);
                        }
                        
                        lock (GlobalVars.CollisionLock)
                        {
                            // Both patterns are wrapped in % and passed as parameters, so a row
                            // matches if its stored company text contains either form anywhere.
                            zasilkyList = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where TransportID=? and Stredisko_fofr=? and AdresaAktualneStazenaWWWtyp>=0 and (Text_firma_lower_bez_diakritiky like ? or Text_firma_lower_bez_diakritiky like ?)  order by Grupa_cislo asc", GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr, "%" + text_like + "%", "%" + text_like_2 + "%");
                        }
                    }
                    else
                    {
                        lock (GlobalVars.CollisionLock)
                        {

                            zasilkyList = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where TransportID=? and Stredisko_fofr=? and AdresaAktualneStazenaWWWtyp>=0  order by Grupa_cislo asc", GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr);
                        }
                    }
                }

                // Only a search that came from scanning and found nothing shows the dialog. A
                // typed search that finds nothing just leaves the list empty.
                if (aktualne_jsem_skenoval_shipment_carovy_kod && text_like != "" && zasilkyList.Count == 0)
                {
                    AlertDialog alert = new AlertDialog.Builder(this).SetTitle("Žádný výsledek!").SetMessage("Čárový kód zásilky '" + text_like + "' nebyl nalezen v seznamu zásilek...").SetPositiveButton("OK", (senderAlert, args) => { }).Show();
                    Funkce.ErrorLogZapisZaznam(typ: 0, popis: "Skenovaný čárový kód zásilky '" + text_like + "' nebyl nalezen v seznamu zásilek...");

                    lock (GlobalVars.CollisionLock)
                    {
                        // The full list is reloaded but text_like stays non-empty, so the totals
                        // block below is skipped and the footer stays at "0".
                        zasilkyList = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where TransportID=? and Stredisko_fofr=? and AdresaAktualneStazenaWWWtyp>=0  order by Grupa_cislo asc", GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr);
                    }
                }

                // Totals and pocet_zasilek_celkem_za_soupisku are set only for the full list.
                // While a filter is active, that count keeps the value from the last unfiltered
                // load, and the header shows it as the "z" figure.
                if (text_like == "")
                {
                    pocet_zasilek_celkem_za_soupisku = zasilkyList.Count();

                    try
                    {
                        // Math.Round without a mode rounds halves to even, and it rounds each row
                        // before summing. For example, Dobirka 1200.5 and 300.5 add 1200 + 300 =
                        // 1500. The grand total takes every row whatever its TypAkce or card flag.
                        sum_hotovost_celkem_za_soupisku += zasilkyList.Sum(item => Math.Round(item.Dobirka));
                        sum_hotovost_celkem_za_soupisku += zasilkyList.Sum(item => Math.Round(item.Prepravne));

                        // The cash part counts only rows with TypAkce 2 or 11 not paid by card.
                        // The card part counts every card-flagged row whatever its TypAkce. So the
                        // total need not equal cash plus card; for example, a TypAkce 0 row adds
                        // only to the total.
                        sum_hotovost_celkem_za_soupisku_hotove += zasilkyList.Where(item => (item.TypAkce == 2 || item.TypAkce == 11) && item.Platba_kartou_csob == false).Sum(item => Math.Round(item.Dobirka));
                        sum_hotovost_celkem_za_soupisku_hotove += zasilkyList.Where(item => (item.TypAkce == 2 || item.TypAkce == 11) && item.Platba_kartou_csob == false).Sum(item => Math.Round(item.Prepravne));

                        sum_hotovost_celkem_za_soupisku_karta += zasilkyList.Where(item => item.Platba_kartou_csob == true).Sum(item => Math.Round(item.Dobirka));
                        sum_hotovost_celkem_za_soupisku_karta += zasilkyList.Where(item => item.Platba_kartou_csob == true).Sum(item => Math.Round(item.Prepravne));

                        // "N0" uses the current culture's group separator and no decimals, e.g.
                        // 12345 is shown as "12,345" or "12 345".
                        textViewListZasilka_footer_celkem_hotovost_cislo.Text = sum_hotovost_celkem_za_soupisku.ToString("N0") + " Kč / hotově: " + sum_hotovost_celkem_za_soupisku_hotove.ToString("N0") + " kartou: " + sum_hotovost_celkem_za_soupisku_karta.ToString("N0");

                        // Adds Zasilka_cislo over the same full list into the field reset at the
                        // top of the method.
                        sum_zasilka_cse_za_soupisku += zasilkyList.Sum(item => item.Zasilka_cislo);
                    }
                    catch (Exception ex)
                    {
                        Funkce.ShowToast("Chyba při součtu hotovosti na soupisce!" + System.Environment.NewLine + ex.Message, false);
                        Funkce.ErrorLogZapisZaznam(typ: 1, popis: "Chyba při součtu hotovosti na soupisce: " + ex.Message);
                        // The footer is blanked, but the sum fields keep whatever was added before
                        // the exception.
                        textViewListZasilka_footer_celkem_hotovost_cislo.Text = "";
                    }
                }

                // predcislo_seskupeni holds the previous grouped row's group number, zasilka the
                // row standing for the current group, and polozka_pridana whether that row is
                // already listed. Starting at true keeps the ungrouped branch from adding the
                // empty placeholder Zasilka before any group has begun.
                int predcislo_seskupeni = 0;
                bool polozka_pridana = true;
                Zasilka zasilka = new Zasilka();
                // The loop sees a group only as a run of adjacent rows, which the Grupa_cislo
                // ordering of every query above provides. In another order, one group would appear
                // as several rows.
                foreach (var item in zasilkyList)
                {
                    // A group number of 0 or less lists the row on its own, the same as when
                    // grouping is off.
                    if (GlobalVars.Grupovat_zasilky_podle_adresy == true && item.Grupa_cislo > 0)
                    {
                        if (predcislo_seskupeni != item.Grupa_cislo)
                        {
                            // polozka_pridana stays false while the group has no shown row yet,
                            // for example when its first shipment is delivered and delivered rows
                            // are hidden. The next shown row of the same group then becomes the
                            // group's row. Until then zasilka is the hidden first shipment, so a
                            // group with no shown row is not added after the loop.
                            polozka_pridana = false;
                            zasilka = item;
                            // A row is shown when all shipments are displayed or its TypAkce is 0.
                            // The same test guards every add in this loop.
                            if ((GlobalVars.Zobrazovat_vsechny_i_dorucene_zasilky == true) || (item.TypAkce == 0))
                            {
                                //jenom první položku seskupení nacpu do listu
                                // The count starts at 1 and each row added later in the group
                                // raises it by one. ZaktualizujPocetZasilek_zasilkyListAktualni
                                // reads this count to count the shipments behind a grouped row.
                                zasilka.Grupa_pocet_zasilek_celkem = 1;
                                polozka_pridana = true;
                                zasilkyListAktualni.Add(zasilka);
                            }

                            //Speciální uspořádaný výpis pro barevné ikonky na Adaptéru na Zasilka
                            zasilka.Shipment_num = -99;

                            string zboziSouhrn = "";
                            try
                            {
                                lock (GlobalVars.CollisionLock)
                                {
                                    // The summary covers every shipment of the group in this
                                    // transport and depot, including hidden ones and ones outside
                                    // the text filter, with one result row per Baleni. For
                                    // example, rows (3, "pal") and (5, "kar") give "3 pal^5 kar^".
                                    var databaze_select_zasilka = GlobalVars.Databaze.Query<ZboziSumar>("Select sum(ZasilkaZbozi.Kusy) as Kusy, ZasilkaZbozi.Baleni  From Zasilka  left join ZasilkaZbozi on (Zasilka.ZasilkaID=ZasilkaZbozi.ZasilkaID)   where Zasilka.TransportID=? and Zasilka.Stredisko_fofr=? and Zasilka.Grupa_cislo=? group by ZasilkaZbozi.Baleni", GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr, zasilka.Grupa_cislo);
                                    foreach (var item1 in databaze_select_zasilka)
                                    {
                                        zboziSouhrn += item1.Kusy.ToString() + " " + item1.Baleni + "^";
                                    }
                                }
                                // The summary is stored even when zasilka is hidden, so the
                                // group's first shown member can copy it below.
                                zasilka.ZboziSumarne = zboziSouhrn;
                            }
                            catch (Exception ex)
                            {
                                Funkce.ShowToast("Nepodařilo se načíst zboží zásilky " + zasilka.Shipment_num.ToString() + "!!! " + ex.Message, false);
                                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se načíst zboží zásilky " + zasilka.Shipment_num.ToString() + ": " + ex.Message);
                            }
                        }
                        else
                        {
                            // Same group as the previous row. Either no row is listed for the
                            // group yet, or a row exists and this member is merged into it.
                            if (polozka_pridana == false)
                            {
                                if ((GlobalVars.Zobrazovat_vsechny_i_dorucene_zasilky == true) || (item.TypAkce == 0))
                                {
                                    //jenom první položku seskupení nacpu do listu
                                    // It takes over the merge mark and the group's goods
                                    // summary set on the hidden first shipment above.
                                    item.Shipment_num = zasilka.Shipment_num;
                                    item.ZboziSumarne = zasilka.ZboziSumarne;
                                    zasilka = item;
                                    zasilka.Grupa_pocet_zasilek_celkem = 1;
                                    polozka_pridana = true;
                                    zasilkyListAktualni.Add(zasilka);
                                }
                            }
                            else if (item.TypAkce == 0 || GlobalVars.Zobrazovat_vsechny_i_dorucene_zasilky == true)
                            {
                                // Each later shown member folds into the group's row. Prepravne
                                // and Dobirka add the member's rounded value, e.g. a row with 100
                                // plus a member with 49.6 gives 150. Hidden members are skipped,
                                // so the row's sums cover only shown shipments.
                                zasilka.Grupa_pocet_zasilek_celkem += 1;

                                zasilka.Total_colli += item.Total_colli;
                                zasilka.Total_volume += item.Total_volume;
                                zasilka.Total_weight += item.Total_weight;
                                zasilka.Prepravne += (float)Math.Round(item.Prepravne);
                                zasilka.Dobirka += (float)Math.Round(item.Dobirka);

                                // A member's memo is appended unless it is empty or equal to the
                                // row's whole current Memo. For example, row "A" and member "B"
                                // give "A; ", a new line, then ">> B".
                                if ((item.Memo ?? "") != "")
                                {
                                    if ((item.Memo ?? "") != (zasilka.Memo ?? ""))
                                    {
                                        zasilka.Memo += "; " + System.Environment.NewLine + ">> " + item.Memo;
                                    }
                                }
                                // The two damage fields keep the largest value among the merged
                                // rows. The floor field keeps the first non-zero value found.
                                if (zasilka.Poskozena_zasilka < item.Poskozena_zasilka)
                                {
                                    zasilka.Poskozena_zasilka = item.Poskozena_zasilka;
                                }
                                if (zasilka.Nedorucovat_poskozenou_zasilku < item.Nedorucovat_poskozenou_zasilku)
                                {
                                    zasilka.Nedorucovat_poskozenou_zasilku = item.Nedorucovat_poskozenou_zasilku;
                                }
                                if (zasilka.Vynos_do_patra_podlazi == 0 && item.Vynos_do_patra_podlazi != 0)
                                {
                                    zasilka.Vynos_do_patra_podlazi = item.Vynos_do_patra_podlazi;
                                }                                
                            }
                        }

                        // This is set for every grouped row, shown or hidden, so the group-change
                        // test always compares with the row just before in query order.
                        predcislo_seskupeni = item.Grupa_cislo;
                    }
                    else
                    {
                        //nemám seskupeno

                        if (polozka_pridana == false)
                        {
                            // This handles a group that ended without a shown row before an
                            // ungrouped row. zasilka is that group's first shipment; it is added
                            // only if it passes the display test, and its group count is set to 0.
                            if ((GlobalVars.Zobrazovat_vsechny_i_dorucene_zasilky == true) || (zasilka.TypAkce == 0))
                            {
                                zasilkyListAktualni.Add(zasilka);
                            }
                            predcislo_seskupeni = zasilka.Grupa_cislo;
                            polozka_pridana = true;
                            zasilka.Grupa_pocet_zasilek_celkem = 0;
                        }
                        // Ungrouped rows are listed as they are, with no goods summary and no
                        // merge mark.
                        if ((GlobalVars.Zobrazovat_vsechny_i_dorucene_zasilky == true) || (item.TypAkce == 0))
                        {
                            zasilkyListAktualni.Add(item);
                        }
                    }
                };
                //pokud mam seskupeno, pak vložím i poslední zásilku ze seskupení bez ohledu na začátek polozka_pridana=false
                if (polozka_pridana == false)
                {
                    if ((GlobalVars.Zobrazovat_vsechny_i_dorucene_zasilky == true) || (zasilka.TypAkce == 0))
                    {
                        zasilkyListAktualni.Add(zasilka);
                    }
                    polozka_pridana = true;
                }

                if (GlobalVars.Radit_zasilky_podle_abecedy == true)
                {
                    // The final order comes from this sort; the query order only served the
                    // grouping. List.Sort is not stable, so rows with equal Name or Poradi may
                    // swap places between refreshes.
                    zasilkyListAktualni.Sort((x, y) => x.Name.CompareTo(y.Name));
                }
                else
                {
                    zasilkyListAktualni.Sort((x, y) => x.Poradi.CompareTo(y.Poradi));
                }

                //Aktualizace UI po změně dat v Listu
                zasilkaAdapter.NotifyDataSetChanged();
                // The header reads the list just built, so it must come after the sort; its
                // returned count is not used here.
                ZaktualizujPocetZasilek_zasilkyListAktualni();
                
                // After every successful load, timerTachometrFoto's interval is set to 1000 ms.
                GlobalVars.timerTachometrFoto.Interval = 1000;
                
            }
            catch (Exception ex)
            {
                AlertDialog alert = new AlertDialog.Builder(this).SetTitle("Chyba!").SetMessage("Nelze načíst zásilky z databáze!" + System.Environment.NewLine + ex.Message).SetPositiveButton("Ok", (senderAlert, args) => { }).Show();
                Funkce.ErrorLogZapisZaznam(2, "Nelze načíst zásilky z databáze: " + ex.Message);
            }

            // This sits after the try/catch, so the toast also appears after a failed load and
            // counts whatever rows the list holds then.
            if (ZobrazovatToasty)
            {
                Funkce.ShowToast("Data zaktualizována." + System.Environment.NewLine + "Počet řádků v seznamu: " + zasilkyListAktualni.Count().ToString(), true);
            }
            // The flag is reset even on failure, so the not-found dialog applies only to the
            // refresh that directly follows a scan.
            aktualne_jsem_skenoval_shipment_carovy_kod = false;
        }

        /// <summary>
        /// Writes the header counts for the rows now in zasilkyListAktualni and returns the
        /// shipment count. With grouping on, a grouped row counts as its Grupa_pocet_zasilek_celkem
        /// shipments, e.g. one group row of 3 plus two single rows gives "ZÁSILKY (5 z N)". Weight
        /// and volume add up the listed rows, whose group rows already hold their members' merged
        /// totals. Errors are logged and toasted, and the count reached so far is returned.
        /// </summary>
        private int ZaktualizujPocetZasilek_zasilkyListAktualni()
        {
            int pocet = 0;
            double hmotnost_suma = 0;
            double objem_suma = 0;

            try
            {
                // An empty list skips the loop, but the header is still written with zero count,
                // weight and volume.
                if (zasilkyListAktualni.Count > 0)
                {
                    foreach (var item in zasilkyListAktualni)
                    {
                        if (GlobalVars.Grupovat_zasilky_podle_adresy)
                        {
                            if (item.Grupa_cislo > 0)
                            {
                                pocet += item.Grupa_pocet_zasilek_celkem;
                            }
                            else
                            {
                                pocet += 1;
                            }
                        }
                        else
                        {
                            pocet += 1;
                        }

                        hmotnost_suma += item.Total_weight;
                        objem_suma += item.Total_volume;
                    }
                }

                textViewListZasilka_ShipmentNum_hlavicka.Text = "ZÁSILKY (" + pocet.ToString() + " z " + pocet_zasilek_celkem_za_soupisku.ToString() + ")";
                // "N1" shows one decimal place, e.g. 1234.56 becomes "1,234.6" in a culture with
                // comma grouping.
                textViewListZasilka_Kg_hlavicka.Text = "kg(" + hmotnost_suma.ToString("N1") + ")";
                textViewListZasilka_m3_hlavicka.Text = "m3(" + objem_suma.ToString("N1") + ")";
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(typ: 1, popis: "Chyba při aktualizaci počtu zásilek v listu!" + System.Environment.NewLine + ex.Message);
                Funkce.ShowToast("Chyba při aktualizaci počtu zásilek v listu!" + System.Environment.NewLine + ex.Message, false);
            }

            return pocet;
        }

        #region Webová akce GPS - Vysílání do webu spojovacích akcí v pozadí s odesláním i offline spojení - pak z lokální DB ukládat do WEB DB asynchronně

        /// <summary>
        /// Handles the result of a background send. Only a true result recounts the pending items,
        /// and it does so on a pool thread. The catch covers only starting that task, not failures
        /// inside it.
        /// </summary>
        private void Event_OnWebovaAkceGPS_Odeslano(object sender, bool e)
        {
            try
            {
                if (GlobalVars.LogovatTimery)
                {
                    Funkce.ErrorLogZapisZaznam(3, "Event OnWebovaAkceGPS odesláno");
                }

                if (e == true)
                {
                    // The recount queries both databases under the lock. It runs off the calling
                    // thread; the menu update itself is posted to the UI thread inside the called
                    // method.
                    Task.Run(() =>
                    {
                        GPS_pocetNeprovedenychAkci_ZapisDoToolbarMenu();
                    });
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba Event_OnWebovaAkceGPS_Odeslano!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba Event_OnWebovaAkceGPS_Odeslano!" + System.Environment.NewLine + ex.Message);
            }
        }



        /// <summary>
        /// Builds the toolbar send-data title from the number of unsent actions and photos, the
        /// time since the last send, and the service timer's interval. It then sets the title on
        /// the UI thread and starts StatusTeckaNastavit in the background. For example, 12 pending
        /// actions, no photos, 45 s and the default interval give "Odeslat data (12 GPS; 45s/80s)".
        /// </summary>
        public void GPS_pocetNeprovedenychAkci_ZapisDoToolbarMenu()
        {
            // radek records the last step reached, and the outer catch adds it to the error
            // message to show where the failure happened.
            string radek = "ř.0";
            try
            {
                int pocet_neodeslaneho = 0;

                radek = "ř.1";

                // Each count has its own try, so a failed query leaves that count at 0 and the
                // title is still built.
                try
                {                    
                    lock (GlobalVars.CollisionLock)
                    {
                        pocet_neodeslaneho = GlobalVars.Databaze.ExecuteScalar<int>("Select count(*) From NeprovedeneAkce");
                    }
                }
                catch(Exception ex)
                {
                    Funkce.ShowToast("Chyba načtení počtu neprovedených akcí z databáze! " + ex.Message, false);
                    Funkce.ErrorLogZapisZaznam(2, "Chyba načtení počtu neprovedených akcí z databáze: " + ex.Message);
                }

                int pocet_neodeslaneho_foto = 0;

                try
                {
                    radek = "ř.2";
                    lock (GlobalVars.CollisionLock)
                    {
                        // This counts photos in DatabazeFoto whose FotoOdeslanoWWW_status is
                        // anything other than 1.
                        pocet_neodeslaneho_foto = GlobalVars.DatabazeFoto.ExecuteScalar<int>("Select count(*) From ZasilkaFoto where FotoOdeslanoWWW_status<>?", 1);
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ShowToast("Chyba načtení počtu neprovedených akcí FOTO z databáze! " + ex.Message, false);
                    Funkce.ErrorLogZapisZaznam(2, "Chyba načtení počtu neprovedených akcí FOTO z databáze: " + ex.Message);
                }

                //zobrazit i počet prvků v DB offline

                radek = "ř.3";
                // Elapsed local time since GlobalVars.DatumCasPoslednihoOdeslaniNeprovedenychAkci,
                // rounded to whole seconds.
                int sekundy_od_posledni_akce = (int)(Math.Round((DateTime.Now - GlobalVars.DatumCasPoslednihoOdeslaniNeprovedenychAkci).TotalSeconds));

                radek = "ř.4";
                string text_menu = "Odeslat data";
                text_menu = text_menu + " (";
                // A zero count leaves its part out entirely, so with nothing pending the title
                // holds only the time figures.
                if (pocet_neodeslaneho > 0)
                {
                    text_menu = text_menu + pocet_neodeslaneho.ToString("N0") + " GPS; ";
                }
                if (pocet_neodeslaneho > 0 && pocet_neodeslaneho_foto > 0)
                {
                    text_menu = text_menu + " ";
                }
                if (pocet_neodeslaneho_foto > 0)
                {
                    text_menu = text_menu + pocet_neodeslaneho_foto.ToString("N0") + " FOTO; ";
                }

                radek = "ř.5";

                // This is the fallback when the service timer cannot be read; it is shown as "80s"
                // after dividing by 1000 and rounding.
                double timerGPSpocetMilisecondIntervalu = 80139;
                try
                {
                    // All four checks must pass before Interval is read. Otherwise the method logs
                    // a type 0 entry and keeps the fallback.
                    if (sluzbaKontrolaSpedice_isBound == true &&
                        sluzbaKontrolaSpediceBinder != null &&
                        sluzbaKontrolaSpediceBinder.Service != null &&
                        sluzbaKontrolaSpediceBinder.Service.timerSluzbaSpedice != null)
                    {
                        timerGPSpocetMilisecondIntervalu = sluzbaKontrolaSpediceBinder.Service.timerSluzbaSpedice.Interval;
                    }
                    else
                    {
                        Funkce.ErrorLogZapisZaznam(typ: 0, popis: "GPS_pocetNeprovedenychAkci_ZapisDoToolbarMenu - Timer milisekundy nelze načíst - služba neběží?");
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ErrorLogZapisZaznam(typ: 0, popis: "Chyba GPS_pocetNeprovedenychAkci_ZapisDoToolbarMenu! Služba neběží?" + System.Environment.NewLine + ex.Message);
                }

                radek = "ř.5.2";
                // Up to 60 seconds the age is shown in seconds, e.g. 45 gives "45s/80s".
                if (sekundy_od_posledni_akce <= 60)
                {
                    radek = "ř.5.3";
                    text_menu = text_menu + sekundy_od_posledni_akce.ToString("N0") + "s/" + ((int)Math.Round(timerGPSpocetMilisecondIntervalu / 1000)).ToString() + "s";
                }
                else
                {
                    radek = "ř.5.4";
                    // Minutes come from integer division before Math.Round, so the remainder is
                    // dropped, e.g. 150 s gives 2 and then "2m/80s".
                    text_menu = text_menu + Math.Round((double)(sekundy_od_posledni_akce / 60)).ToString("N0") + "m/" + ((int)Math.Round(timerGPSpocetMilisecondIntervalu / 1000)).ToString() + "s";
                }

                radek = "ř.5.5";
                text_menu = text_menu.Trim();
                text_menu = text_menu + ")";

                radek = "ř.6";
                // Menu titles are changed on the UI thread. FindItem returns null when the item is
                // not in the menu, and then the title is left unchanged.
                RunOnUiThread(() =>
                {
                    radek = "ř.7";
                    IMenu itemMenu = toolbarHlavniMenu.Menu;
                    radek = "ř.8";
                    var itemMenuvlastni = itemMenu.FindItem(Resource.Id.menu_hlavni_text_send_data);
                    radek = "ř.9";
                    if (itemMenuvlastni != null)
                    {
                        itemMenuvlastni.SetTitle(text_menu);
                    }
                });

                // StatusTeckaNastavit runs on a pool thread and is not awaited, so this method
                // returns without waiting for it.
                Task.Run(() => {
                    radek = "ř.10";
                    StatusTeckaNastavit();
                });

                radek = "ř.11";
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba GPS_pocetNeprovedenychAkci_ZapisDoToolbarMenu! Řádek " + radek + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba GPS_pocetNeprovedenychAkci_ZapisDoToolbarMenu! Řádek " + radek + System.Environment.NewLine + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Reacts to every change of the barcode and company box according to
        /// GlobalVars.Mod_programu_spedice. In list mode it filters the list, in photo mode without
        /// a transport it shows or hides the photo buttons, and in goods-change mode it starts the
        /// change. Any other mode reports a wrong-mode error, and unexpected exceptions are toasted
        /// and logged.
        /// </summary>
        private void TxtCarovyKod_JmenoFirmy_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.ZobrazitSeznamZasilek)
                {
                    // TxtCarovyKod_JmenoFirmy_nespoustet is cleared after every change, so setting
                    // it before writing to the box suppresses the refresh for that one change
                    // only.
                    if (TxtCarovyKod_JmenoFirmy_nespoustet == false)
                    {
                        //Kontrola - abych si někdy náhodou při čtení QR neaktualizoval seznam!!!
                        if (GlobalVars.Aktualni_soupiska_TransportID > 0 && GlobalVars.Stredisko_fofr != "")
                        {
                            Zaktualizovat_zasilky_listview(etxtCarovyKod_Zasilka_JmenoFirmy.Text);
                        }
                    }
                    TxtCarovyKod_JmenoFirmy_nespoustet = false;

                    //Toto už nechci filtrovat v daném středisku - můžou se takhle hledat zásilky napříč středisky!

                    GlobalVars.Filtrovat_shipment_z_google_mapy = 0;
                }
                else if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.FotoBezSoupisky)
                {
                    //Ověřím číslo zásilky
                    if (etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim().Length >= 10)
                    {
                        // Only the first ten trimmed characters are read, and 1000000000 or more
                        // means ten digits with a non-zero first digit. "1234567890ABC" shows the
                        // buttons, while "0123456789" (parses to 123456789) and "12345X7890"
                        // (fails to parse, giving 0) hide them.
                        long zasilka_shipment_text_long = 0;
                        long.TryParse(etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim().Substring(0, 10), out zasilka_shipment_text_long);

                        if (zasilka_shipment_text_long >= 1000000000L)
                        {
                            button_foceni_bez_soupisky_odeslat_strediska_fofru.Visibility = ViewStates.Visible;
                            button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            button_foceni_bez_soupisky_odeslat_strediska_fofru.Visibility = ViewStates.Gone;
                            button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru.Visibility = ViewStates.Gone;
                        }
                    }
                    else
                    {
                        button_foceni_bez_soupisky_odeslat_strediska_fofru.Visibility = ViewStates.Gone;
                        button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru.Visibility = ViewStates.Gone;
                    }
                }
                else if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.ZmenaZbozi_BezDat)
                {
                    // The test uses the untrimmed text, so a trailing space also triggers the
                    // change, e.g. "ABC " passes "ABC".
                    if (etxtCarovyKod_Zasilka_JmenoFirmy.Text.Contains(" "))
                    {
                        ZmenaZboziBezSoupisky(etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim());
                    }
                }
                else
                {
                    // Any mode not handled above is reported three ways: a toast, a type 0 log
                    // entry and a dialog.
                    Funkce.ShowToast("CHYBNÝ mód programu '" + GlobalVars.Mod_programu_spedice.ToString() + "' při ručním zadání čísla zásilky!!!", false);
                    Funkce.ErrorLogZapisZaznam(typ: 0, popis: "CHYBNÝ mód programu '" + GlobalVars.Mod_programu_spedice.ToString() + "' při ručním zadání čísla zásilky!!!");
                    AlertDialog alert = new AlertDialog.Builder(this).SetTitle("CHYBA!").SetMessage("CHYBNÝ mód programu '" + GlobalVars.Mod_programu_spedice.ToString() + "' při ručním zadání čísla zásilky!!!").SetPositiveButton("OK", (senderAlert, args) => { }).Show();
                }
            }
            catch(Exception ex)
            {
                Funkce.ShowToast("Systémová chyba při detekci textu firmy pro filtrování zásilek!" + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(typ: 1, popis: "Systémová chyba při detekci textu firmy pro filtrování zásilek!" + ex.Message);
            }
        }

        /// <summary>
        /// Validates the typed or scanned code, collects GPS data, and starts a shipment photo
        /// through FotografujZasilku. The last argument is 100 when sending for the depot and 120
        /// otherwise. Text without a valid shipment number only shows an error dialog. Exceptions
        /// are toasted and logged as type 1.
        /// </summary>
        private void FotografovaniZasilkyBezSoupisky(string txt_carovy_kod, bool odeslat_strediska_fofru)
        {
            #region Získat aktuální polohu GPS

            try
            {
                // With no current fix, a location request to the bound service starts in the
                // background. This call does not wait for it and uses the fallback coordinates
                // below.
                if (GlobalVars.GpsCurrentLocation == null)
                {
                    Task.Run(async () =>
                    {
                        if (sluzbaKontrolaSpedice_isBound == true)
                        {
                            await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                        }
                    });
                }

            #endregion

                int rok = 0;
                int pobocka = 0;
                int cislo_zasilky = 0;
                Zasilka zasilka_vlastni = null;
                int zasilkaID_strediska_fofru = 0;
                
                string zasilkaID_text = "";
                string zasilkaID_RouteCode = "";
                string zasilkaID_VehicleCode = "";
                // DejShipmentNumZeStringu returns the shipment number and fills the out values.
                // The number must be at least 10 * 100000000 = 1000000000, i.e. a ten-digit
                // number, for the photo to proceed.
                long zasilkaID_strediska_fofru_shipmentnum_long = Funkce.DejShipmentNumZeStringu(txt_carovy_kod, out zasilkaID_strediska_fofru, out rok, out pobocka, out zasilka_vlastni, out cislo_zasilky, out zasilkaID_text, out zasilkaID_RouteCode, out zasilkaID_VehicleCode);

                //Platná zásilka
                if (zasilkaID_strediska_fofru_shipmentnum_long >= 10 * 100000000L)
                {
                    //Uložit do historie
                    if (txt_carovy_kod != "9999999999")
                    {
                        // The code "9999999999" is kept out of the scan history.
                        HistorieSkenovani_ButtonyNaplnit(txt_carovy_kod);
                    }

                    #region Naplní daty z GPS

                    double longitude = 0;
                    double latitude = 0;
                    double vzdalenost = 0;
                    double gps_nadmorska_vyska = 0;
                    int gps_predepsana_rychlost_jizdniho_radu = 0;
                    float gps_accuracy = 0;
                    // With a current fix, all six values are taken. Speed is converted from m/s to
                    // km/h and truncated by the cast, e.g. 13.9 m/s gives 50.04 and then 50.
                    // Without a fix, only the last known longitude and latitude are used and the
                    // rest stay 0.
                    if (GlobalVars.GpsCurrentLocation != null)
                    {
                        longitude = GlobalVars.GpsCurrentLocation.Longitude;
                        latitude = GlobalVars.GpsCurrentLocation.Latitude;
                        vzdalenost = GlobalVars.GpsVzdalenostKmCelkem;
                        gps_nadmorska_vyska = GlobalVars.GpsCurrentLocation.Altitude;
                        gps_predepsana_rychlost_jizdniho_radu = (int)(GlobalVars.GpsCurrentLocation.Speed * 3.6);
                        gps_accuracy = GlobalVars.GpsCurrentLocation.Accuracy;

                    }
                    else
                    {
                        longitude = GlobalVars.GPS_location_posledni_longitude;
                        latitude = GlobalVars.GPS_location_posledni_latitude;
                    }

                    string gps_data = Funkce.Gps_data_preved_na_string_jednotlive("FotoBezSoupisky", txt_carovy_kod.Trim(), DateTime.Now, rok, pobocka, longitude, latitude, vzdalenost, gps_nadmorska_vyska, gps_predepsana_rychlost_jizdniho_radu, null, gps_accuracy);

                    #endregion

                    // 100 is used only when the depot send was requested and the code is not
                    // "9999999999"; that code always gets 120.
                    if (odeslat_strediska_fofru == true && txt_carovy_kod != "9999999999")
                    {
                        FotografujZasilku(zasilkaID_strediska_fofru, zasilkaID_strediska_fofru_shipmentnum_long, rok, pobocka, gps_data, 100);
                    }
                    else
                    {
                        FotografujZasilku(zasilkaID_strediska_fofru, zasilkaID_strediska_fofru_shipmentnum_long, rok, pobocka, gps_data, 120);
                    }
                }
                //Špatné zadání - poslat zpět do vstupního okna pro označení zásilky, které se snažím vyfotit
                else
                {
                    // Invalid input only shows the dialog; no photo is started.
                    AlertDialog alert = new AlertDialog.Builder(this).SetTitle("CHYBA!").SetMessage("V zadaném textu '" + txt_carovy_kod + "' nebylo detekováno číslo zásilky o 10 znacích, napište číslo správně!").SetPositiveButton("OK", (senderAlert, args) => { }).Show();
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba FotografovaniZasilkyBezSoupisky!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(typ: 1, popis: "Chyba FotografovaniZasilkyBezSoupisky!" + System.Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// After a goods change is saved, offers to photograph it. Pressing "Fotografovat" needs a
        /// current GPS fix; there are no fallback coordinates here, unlike the photo without a
        /// transport. The GPS text uses the current transport text and the event's shipment data.
        /// </summary>
        private void ZmenaZbozi_FoceniZmenyZbozi_Event(object sender, ZasilkaZboziZmeneno e)
        {
            try
            {
                new AlertDialog.Builder(this)
                   .SetTitle("ZMĚNA ZBOŽÍ")
                   .SetMessage("Změny zboží byly uloženy." + System.Environment.NewLine + "Pořiďte fotodokumentaci!" + System.Environment.NewLine + "(etiketu, váhu/balení, celkový pohled)")
                   .SetPositiveButton("Fotografovat", (senderAlert, args) =>
                   {
                       // Without a fix, an error dialog appears, and its OK button starts a
                       // background location request. This attempt then ends without a photo.
                       if (GlobalVars.GpsCurrentLocation == null)
                       {
                           new AlertDialog.Builder(this)
                               .SetTitle("CHYBA GPS")
                               .SetMessage("Není známa GPS poloha zařízení, aby mohla být uložena fotografie... zkontrolujte nastavení získávání polohy GPS a zkuste to později.")
                               .SetPositiveButton("OK", (senderAlert1, args1) =>
                               {
                                   Task.Run(async () =>
                                   {
                                       if (sluzbaKontrolaSpedice_isBound == true)
                                       {
                                           await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                                       }
                                   });
                               }).Show();
                           return;
                       }

                       //Připraví text do GPS_Location_Data - pokud nemám null
                       string gps_data = Funkce.Gps_data_preved_na_string_jednotlive(GlobalVars.Aktualni_soupiska_text, e.Shipment_num.ToString(), DateTime.Now, e.Rok, e.Pobocka,
                       GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsVzdalenostKmCelkem, GlobalVars.GpsCurrentLocation.Altitude, (int)(GlobalVars.GpsCurrentLocation.Speed * 3.6), null, GlobalVars.GpsCurrentLocation.Accuracy);


                       // Goods-change photos always use 120 as the last argument.
                       FotografujZasilku(e.ZasilkaID, e.Shipment_num, e.Rok, e.Pobocka, gps_data, 120);
                   })
                   .Show();
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba při spouštění fotografování po změně zboží!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(typ: 1, popis: "Chyba při spouštění fotografování po změně zboží!" + System.Environment.NewLine + ex.Message);
            }
        }


        /// <summary>
        /// The click returns at once while the odometer check runs on a pool thread with true
        /// passed in. Exceptions thrown inside FotografovatTachometr_Spustit_Kontrola stay on that
        /// task and do not reach this catch.
        /// </summary>
        private void Btn_main_fotoTachometr_Click(object sender, EventArgs e)
        {
            try
            {            
                Task.Run(() =>
                {
                    FotografovatTachometr_Spustit_Kontrola(true);
                });
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba tlačítka fotografování tachometru!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(typ: 1, popis: "Chyba tlačítka fotografování tachometru!" + System.Environment.NewLine + ex.Message);
            }
        }
    }
}
