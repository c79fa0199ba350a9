/*
 * Turns scanned barcodes into actions for the current program mode, and keeps the local shipment
 * list in step with the server. A camera scan is trimmed and handed to SkenujCarovyKod. That
 * method first rewrites a group label (three or more dash-separated parts) into a full shipment
 * barcode, using a database lookup and the rank/slot digits from RankItem_ZboziVelralorItems. It
 * then branches on GlobalVars.Mod_programu_spedice. AktualizacePocetZasilekSoupiskyOnlineStredisko
 * asks a PHP endpoint for a count and checksums, and reloads the list when they differ from the
 * local totals. The other methods group a transport's shipments by address, send an SMS in parts,
 * and open the login dialog while clearing the session; every database call holds
 * GlobalVars.CollisionLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Text;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Telephony;
using Android.Widget;
using ZXing.Mobile;
using AlertDialog = Android.App.AlertDialog;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;




namespace Spedice
{
    public partial class MainActivity : FragmentActivity
    {
        /// <summary>
        /// Walks every piece of every goods row of the shipment in Rank order, counting pieces
        /// across rows, and returns the code of the cislo_sk_baliku-th piece: its rank followed by
        /// its two-digit slot within that row. Example: rows Rank 1 with Kusy 2 and Rank 2 with
        /// Kusy 3, package 4: the pieces give 101, 102, 201, 202, so 202 is returned. If the
        /// package number is larger than the total number of pieces, the default is returned.
        /// </summary>
        private int RankItem_ZboziVelralorItems(int zasilka_ID, int cislo_sk_baliku)// vrátí pořadové číslo ve skládaném čárovém kódu SK balíku, podle pořadí ve sloupci Rank tabulky ZasilkaZbozi, počtu kusů a podle cislo_sk_baliku
        {
            // 101 means rank 1, slot 01. It is returned when no piece matches, when the query
            // throws, and whenever the computed code is below 101.
            int sk_cislo_rankitems = 101;   // 3 pozice sk ranu + 2 pozice SK balíku  101 = stará výchozí hodnota

            try
            {
                List<ZasilkaZbozi> ZasilkaZbozi_list = new List<ZasilkaZbozi>();

                lock (GlobalVars.CollisionLock)
                {
                    // The ascending Rank order is what makes the running piece count line up with
                    // the package numbers printed on the group labels.
                    ZasilkaZbozi_list = GlobalVars.Databaze.Query<ZasilkaZbozi>("Select * From ZasilkaZbozi where ZasilkaID=? order by Rank asc", zasilka_ID);
                }

                // Counts pieces over all rows, so the target package number can fall inside any
                // row, not just the first one.
                int soucet_slot_num = 0;    // slot_num(slotů, ne kusů) sumarizovaný

                foreach (ZasilkaZbozi zz in ZasilkaZbozi_list)
                {
                    int slot_num = 1;
                    int sk_cislo_rankitems__temp = 0;

                    // One slot per piece; a row with Kusy 0 or less adds no slots and does not
                    // advance the running count.
                    while (slot_num <= zz.Kusy)
                    {
                        if (slot_num <= 9)
                        {
                            // Slots 1 to 9 are padded with a zero so the slot always takes two
                            // digits: rank 3, slot 5 gives "305", which parses to 305.
                            int.TryParse(zz.Rank.ToString() + "0" + slot_num.ToString(), out sk_cislo_rankitems__temp);
                        }
                        else
                        {
                            // Slots of 10 and above are appended as they are: rank 3, slot 12
                            // gives "312". If the text does not fit in an int, TryParse leaves 0,
                            // which fails the check below.
                            int.TryParse(zz.Rank.ToString() + slot_num.ToString(), out sk_cislo_rankitems__temp);
                        }

                        slot_num++;
                        soucet_slot_num++;
                        // A code below 101 (for example from rank 0) is not taken even when the
                        // count matches. The break only leaves the inner loop; the outer loop goes
                        // on, but the running count is already past the target, so the first match
                        // stands.
                        if (soucet_slot_num == cislo_sk_baliku && sk_cislo_rankitems__temp >= 101)
                        {
                            sk_cislo_rankitems = sk_cislo_rankitems__temp;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure the message is shown and logged, and the method still returns
                // the default 101.
                Funkce.ShowToast("CHYBA při zjišťování zboží SK zásilky!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při zjišťování zboží SK zásilky: " + ex.Message);
            }

            // Keeps the result at 101 or more in every path.
            if (sk_cislo_rankitems < 101)
            {
                sk_cislo_rankitems = 101;
            }
            return sk_cislo_rankitems;
        }


        
        /// <summary>
        /// Runs the ZXing camera scanner and forwards the decoded text to SkenujCarovyKod. The
        /// scanner object is created once and reused by later calls. Because the method is async
        /// void, the try/catch around the awaited Scan is the only place its failures are handled.
        /// </summary>
        async void Skenuj_carovy_kod_ZxingScanner()
        {
            try
            {
                if (ZXingScanner == null)
                {
                    ZXingScanner = new MobileBarcodeScanner();
                }


                // The built-in overlay is used, and its top and bottom instruction texts are set
                // again before every scan.
                ZXingScanner.UseCustomOverlay = false;
                ZXingScanner.TopText = "Podrže fotoaparát cca 15 cm nad čárovým kódem";
                ZXingScanner.BottomText = "Počekejte, dokud nebude čárový kód automaticky naskenován";

                var zxingResult = await ZXingScanner.Scan();

                // A null result, such as when the scanner is closed without a code, is ignored
                // without a message.
                if (zxingResult != null)
                {
                    Funkce.ErrorLogZapisZaznam(0, "ZXingScanner oskenován čárový kód " + zxingResult.Text.Trim());
                    // The text is trimmed before it is logged and forwarded, so surrounding
                    // whitespace from the scanner never reaches the parsing below.
                    SkenujCarovyKod(zxingResult.Text.Trim() ?? "");
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA při skenování čárovéo kódu!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při skenování čárovéo kódu: " + ex.Message);
            }
        }


        /// <summary>
        /// Normalises one scanned code and acts on it according to the program mode. A group label
        /// is first turned into a full shipment barcode; after that the branch for the mode either
        /// filters the shipment list, fills the input field, or asks to change the goods. An empty
        /// code only produces a message. A null argument fails at the Length check and ends in the
        /// catch block.
        /// </summary>
        internal void SkenujCarovyKod(String carovy_kod)
        {
            try
            {
                if (carovy_kod.Length > 0)
                {
                    // RemoveEmptyEntries means "A--B" counts as two parts and is not treated as a
                    // group label. At least three non-empty parts are needed, as in "ABC-D-E07".
                    if (carovy_kod.Contains("-") && carovy_kod.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries).Count() >= 3) //dvě pomlčky "-" a více - skupinová polepka
                    {
                        Funkce.ErrorLogZapisZaznam(0, "Sken čárového kódu detekce SK polepky: " + carovy_kod);    //pokud čárový kód pak číslo balíku

                        // Stays 1 if the last two characters are not a number.
                        int cislo_sk_baliku = 1;    //Toto je první, druhý, ... sk_balík

                        if (carovy_kod.Length >= 2)
                        {
                            //najde poslední dvojciferné číslo
                            int.TryParse(carovy_kod.Substring(carovy_kod.Length - 2, 2), out cislo_sk_baliku);

                            // The last two characters are the package number: "ABC-D-E07" gives 7
                            // and leaves "ABC-D-E". A suffix like "XY" or "00" gives 0, which
                            // becomes package 1.
                            if (cislo_sk_baliku == 0)
                            {
                                cislo_sk_baliku = 1;
                            }

                            // The two characters are cut whether or not they parsed as digits.
                            carovy_kod = carovy_kod.Substring(0, carovy_kod.Length - 2); //odřízne poslední dvojciferné číslo SK balíku
                        }


                        // The rest of the label is lowered and stripped of diacritics by
                        // Funkce.TextToLowerBezDiakritikyLike, and it is then used as a LIKE %…%
                        // substring match on the stored company text.
                        String Text_firma_lower_without_diakritiky = Funkce.TextToLowerBezDiakritikyLike(carovy_kod);
                        List<Zasilka> zasilka_nalezena = new List<Zasilka>();

                        lock (GlobalVars.CollisionLock)
                        {
                            // Only shipments of the current centre with
                            // AdresaAktualneStazenaWWWtyp at 0 or more are searched. Sorting by
                            // Grupa_cislo means the row with the lowest group number is used when
                            // several match.
                            zasilka_nalezena = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where Stredisko_velralor=? and AdresaAktualneStazenaWWWtyp>=0 and Text_firma_lower_bez_diakritiky like ? order by Grupa_cislo asc", GlobalVars.Stredisko_velralor, "%" + Text_firma_lower_without_diakritiky + "%");
                        }

                        // With no match, carovy_kod keeps the label without its two-digit suffix
                        // and goes on to the mode branch below unchanged.
                        if (zasilka_nalezena.Count() > 0)
                        {
                            string rok_vlastni = zasilka_nalezena[0].Rok.ToString();
                            // A four-digit year keeps only its last two digits. A shorter year
                            // value is used as it is.
                            if (rok_vlastni.Length >= 4) rok_vlastni = rok_vlastni.Substring(2, 2);
                            // Rebuilds the full barcode: shipment number, three-digit rank/slot
                            // from RankItem_ZboziVelralorItems, the three centre codes, and the
                            // two-digit year.
                            carovy_kod = zasilka_nalezena[0].Shipment_num.ToString() + RankItem_ZboziVelralorItems(zasilka_nalezena[0].ZasilkaID, cislo_sk_baliku).ToString() + zasilka_nalezena[0].Centre_origin + zasilka_nalezena[0].Centre_from + zasilka_nalezena[0].Centre_to + rok_vlastni;
                        }
                    }

                    // In this mode the code must become a shipment number of exactly ten digits,
                    // which then filters the shipment list.
                    if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.ZminZasilky_NaMobilu)
                    {
                        long carovy_kod_long;
                        if (carovy_kod.Length >= 2)
                        {
                            int prvni_dve_cislice;
                            // TryParse gives 0 both for "00" and for a pair that is not a number,
                            // such as "AB", so both are cut off. Example: "001234567890" becomes
                            // "1234567890".
                            int.TryParse(carovy_kod.Substring(0, 2), out prvni_dve_cislice);
                            if (prvni_dve_cislice == 0) //úvodní dvě nuly se odříznou
                            {
                                carovy_kod = carovy_kod.Substring(2, Math.Min(10, carovy_kod.Length - 2));
                            }
                        }
                        // Keeps at most the first ten characters: "12345678901234" becomes
                        // "1234567890".
                        carovy_kod = carovy_kod.Substring(0, Math.Min(10, carovy_kod.Length));
                        // Any non-digit in those characters makes TryParse leave 0, which fails
                        // the range check.
                        long.TryParse(carovy_kod, out carovy_kod_long);

                        // With at most ten characters, this accepts exactly the ten-digit numbers
                        // from 1000000000 to 9999999999.
                        if (carovy_kod_long >= 1000000000) //minimálně 10 číslic čárového kódu
                        {
                            // The flag aktualne_jsem_skenoval_shipment_carovy_kod is set both
                            // before and after the list refresh, so it is true when the refresh
                            // runs and also when it returns, even if the refresh resets it.
                            aktualne_jsem_skenoval_shipment_carovy_kod = true;
                            Zaktualizovat_zasilky_listview(carovy_kod_long.ToString());
                            aktualne_jsem_skenoval_shipment_carovy_kod = true;
                        }
                        else
                        {
                            // The message shows the shortened code, not the original scan.
                            Funkce.ShowToast("Čárový kód '" + carovy_kod + "' nevypadá jako číslo zásilky...", false);
                            Funkce.ErrorLogZapisZaznam(0, "Čárový kód '" + carovy_kod + "' nevypadá jako číslo zásilky o minimálně 10 číselných znacích...");
                        }
                    }

                    else if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.FotoBezSoupisky)
                    {
                        // No action is taken here; the code is placed in the input field and the
                        // user picks what to do with it.
                        etxtCarovyKod_Zasilka_JmenoFirmy.Text = carovy_kod.Trim();
                        Funkce.ShowToast("Vyber akci pro oskenovaný čárový kód '" + carovy_kod.Trim() + "'...", false);
                    }
                    else if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.ZmenaZbozi_BezDat)
                    {
                        // The dialog lambdas capture carovy_kod after any group-label rewrite
                        // above, so a confirmed change uses the rebuilt barcode.
                        new AlertDialog.Builder(this)
                            .SetTitle("ZMĚNA ZBOŽÍ?")
                            .SetMessage("Byl naskenován čárový kód '" + carovy_kod.Trim() + "'." + Environment.NewLine + "Provést změnu zboží zásilky?")
                            .SetPositiveButton("ZMĚNA", (senderAlert, args) =>
                             {
                                 // Only the ZMĚNA button changes anything.
                                 ZmenaZboziBezSoupisky(carovy_kod.Trim());
                             })
                             .SetNegativeButton("ZRUŠ", (senderAlert, args) =>
                             {

                                 // Cancelling just closes the dialog with nothing changed.
                                 return;
                             })
                            .Show();
                    }
                    else
                    {
                        // Any other mode is reported three ways: a toast, a log entry and a
                        // dialog. The code itself is not processed.
                        Funkce.ShowToast("CHYBNÝ mód programu '" + GlobalVars.Mod_programu_spedice.ToString() + "' při skenování zásilky!!!", false);
                        Funkce.ErrorLogZapisZaznam(0, "CHYBNÝ mód programu '" + GlobalVars.Mod_programu_spedice.ToString() + "' při skenování zásilky!!!");

                        new AlertDialog.Builder(this)
                            .SetTitle("CHYBA!")
                            .SetMessage("CHYBNÝ mód programu '" + GlobalVars.Mod_programu_spedice.ToString() + "' při skenování zásilky!!!")
                             .SetPositiveButton("OK", (senderAlert, args) =>
                             {

                                 return;
                             })
                            .Show();
                    }
                }
                else
                {
                    // The empty case uses a plain Toast rather than Funkce.ShowToast.
                    Toast.MakeText(this, "Čárový kód je prázdný...", ToastLength.Long).Show();
                    Funkce.ErrorLogZapisZaznam(0, "Čárový kód je prázdný...");
                }
            }
            catch (Exception ex)
            {
                // The message shows carovy_kod as it stood when the failure happened, which may
                // already be the rewritten or shortened form.
                Funkce.ShowToast("CHYB skenování čárového kódu: '" + carovy_kod + "'" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYB skenování čárového kódu: '" + carovy_kod + "'" + Environment.NewLine + ex.Message);
            }
        }


        /// <summary>
        /// Asks the server how many shipments, and what checksum and cash total, belong to the
        /// given list, and reloads the list if the numbers differ from the local totals. It does
        /// nothing unless rok, mesic and cislo are positive, stredisko is not empty and pd is "D".
        /// The request is asynchronous: the method returns at once and the completion handler does
        /// the comparison and reload.
        /// </summary>
        internal void AktualizacePocetZasilekSoupiskyOnlineStredisko(int rok, string stredisko, string pd, int mesic, int cislo)
        {
            //zjistí počet zásilek soupisky online sql. Na jeho základě provede aktualizaci soupisky

            String wwwAdresaString;
            try
            {
                // Null texts become empty strings so that the checks below compare instead of
                // throwing.
                if (stredisko == null) stredisko = "";
                if (pd == null) pd = "";


                if ((rok > 0) && (stredisko != "") && (pd == "D") && (mesic > 0) && (cislo > 0))
                {

                    // The checks short-circuit: the test request to the given URL is made only
                    // when neither LTE nor Wi-Fi reports a connection.
                    if (IsLTEconnected() || IsWifiConnected() || InternetovePripojeniTest(false, "https://www.google.cz"))
                    {
                        wwwAdresaString = (GlobalVars.WWW_adresa_VELRALOR_domena + "/procedure/pda_soupiska.php");

                        WebClient webClient = new WebClient();
                        // Bypassing the cache makes every call fetch a fresh count instead of an
                        // earlier response.
                        webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
                        Uri uri = new Uri(wwwAdresaString);
                        // The script's form fields; typ_pd has "^COUNT" appended, so "D" is sent
                        // as "D^COUNT".
                        System.Collections.Specialized.NameValueCollection parameters = new System.Collections.Specialized.NameValueCollection
                        {
                            { "rok", rok.ToString() },
                            { "pobocka", stredisko },
                            { "typ_pd", pd.ToString() + "^COUNT" },
                            { "mesic", mesic.ToString() },
                            { "cislo", cislo.ToString() }
                        };

                        // The handler is attached before the upload starts, so it is in place
                        // whenever the upload completes.
                        webClient.UploadValuesCompleted += (sender, e) =>
                        {
                            // When the event arguments are null, the handler does nothing.
                            // Otherwise it takes either the error path or the result path.
                            if (e != null)
                                if (e.Error != null)
                                {
                                    // Error handling runs inside RunOnUiThread, and all its toasts
                                    // and logging happen there.
                                    RunOnUiThread(() =>
                                    {
                                        // Errors are sorted by text in the exception message.
                                        // Connection problems listed here are logged at level 0
                                        // and only tell the user there is no connection.
                                        if (e.Error.Message.Contains("Network is unreachable") //nemá připojení
                                        || e.Error.Message.Contains("NameResolutionFailure")
                                        || e.Error.Message.Contains("Connection refused")
                                        || e.Error.Message.Contains("Connection timed out")
                                        || e.Error.Message.Contains("The operation has timed out")
                                        || e.Error.Message.Contains("ReceiveFailure")
                                        || e.Error.Message.Contains("Network subsystem is down") //air plane mod
                                        || e.Error.Message.Contains("No route to host"))
                                        {
                                            Funkce.ErrorLogZapisZaznam(0, "CHYBA internetu při stažení počtu zásilek soupisky: " + e.Error.Message);
                                            Funkce.ShowToast("Není připojení na internet. Počet zásilek soupisky nebyl stažen.", false);
                                        }
                                        else
                                         if (e.Error.Message.Contains("TrustFailure") && e.Error.Message.Contains("Authentication failed"))
                                        {
                                            // A certificate failure needs both "TrustFailure" and
                                            // "Authentication failed" in the message. After
                                            // logging it,
                                            // Funkce.WWW_adresa_VELRALOR_https_http_otestujNastav
                                            // is called.
                                            Funkce.ErrorLogZapisZaznam(1, "CHYBA certifikátu webu při stažení počtu zásilek soupisky!"
                                        + Environment.NewLine + wwwAdresaString + Environment.NewLine + e.Error.Message);

                                            Funkce.ShowToast("CHYBA certifikátu webu!" + Environment.NewLine + e.Error.Message, false);
                                            Funkce.WWW_adresa_VELRALOR_https_http_otestujNastav();
                                        }
                                        else
                                        {
                                            // Every other error is logged at level 1 together with
                                            // the URL.
                                            Funkce.ErrorLogZapisZaznam(1, "CHYBA při stažení počtu zásilek soupisky: "
                                        + Environment.NewLine + wwwAdresaString + Environment.NewLine + e.Error.Message);

                                            Funkce.ShowToast("CHYBA při stažení počtu zásilek soupisky!" + Environment.NewLine + e.Error.Message, false);
                                        }

                                        // The return only leaves the lambda.
                                        return;
                                    });
                                }
                                else
                                {
                                    // The body is decoded as UTF-8 first, and then as the default
                                    // encoding and as ASCII, each tried only while the text is
                                    // still empty. Each attempt catches only WebException.
                                    string result_dat = "";

                                    try
                                    {
                                        result_dat = Encoding.UTF8.GetString(e.Result);
                                        Funkce.ErrorLogZapisZaznam(0, "Počet zásilek soupisky stažen v kódování UTF8.");
                                    }
                                    catch (WebException ex)
                                    {
                                        RunOnUiThread(() =>
                                        {

                                            new AlertDialog.Builder(this)
                                            .SetTitle("Chyba získání počtu zásilek ze serveru v kódování UTF8!")
                                            .SetMessage(ex.Message + Environment.NewLine + ex.Message)
                                            .Show();
                                        });

                                        Funkce.ErrorLogZapisZaznam(1, "Chyba získání počtu zásilek ze serveru v kódování UTF8: "
                                        + Environment.NewLine + wwwAdresaString + Environment.NewLine + ex.Message);
                                    }

                                    // A zero-length response stays empty through all three
                                    // decoders and ends in the empty-result branch.
                                    if (result_dat == "") //jinak pokud je prázdný
                                    {
                                        try
                                        {
                                            result_dat = Encoding.Default.GetString(e.Result);
                                            Funkce.ErrorLogZapisZaznam(0, "Počet zásilek soupisky stažen v kódování DEFAULT: " + Encoding.Default.EncodingName + ".");
                                        }
                                        catch (WebException ex)
                                        {
                                            RunOnUiThread(() =>
                                            {

                                                new AlertDialog.Builder(this)
                                                .SetTitle("Chyba získání počtu zásilek ze serveru v kódování DEFAULT!")
                                                .SetMessage(ex.Message + Environment.NewLine + ex.Message)
                                                .Show();
                                            });

                                            Funkce.ErrorLogZapisZaznam(1, "Chyba získání počtu zásilek ze serveru v kódování DEFAULT: "
                                            + Environment.NewLine + wwwAdresaString + Environment.NewLine + ex.Message);
                                        }
                                    }
                                    if (result_dat == "") //jinak pokud
                                    {
                                        try
                                        {
                                            result_dat = Encoding.ASCII.GetString(e.Result);
                                            Funkce.ErrorLogZapisZaznam(0, "Počet zásilek soupisky stažen v kódování ASCII: "
                                                + Environment.NewLine + wwwAdresaString + Environment.NewLine + Encoding.Default.EncodingName + ".");
                                        }
                                        catch (WebException ex)
                                        {
                                            RunOnUiThread(() =>
                                            {

                                                new AlertDialog.Builder(this)
                                                .SetTitle("Chyba získání počtu zásilek ze serveru v kódování ASCII!")
                                                .SetMessage(ex.Message + Environment.NewLine + ex.Message)
                                                .Show();
                                            });

                                            Funkce.ErrorLogZapisZaznam(1, "Chyba získání počtu zásilek ze serveru v kódování ASCII: "
                                            + Environment.NewLine + wwwAdresaString + Environment.NewLine + ex.Message);
                                        }
                                    }
                                    // An empty result is reported and nothing is reloaded.
                                    if (result_dat == "") //jinak pokud
                                    {
                                        Funkce.ShowToast("Počet zásilek soupisky online je prázdný...", false);
                                        Funkce.ErrorLogZapisZaznam(1, "Počet zásilek soupisky online je prázdný..."
                                        + Environment.NewLine + wwwAdresaString + Environment.NewLine);
                                    }
                                    else
                                    {
                                        // Server error texts are matched in upper case, so their
                                        // letter case does not matter. Each of the three known
                                        // texts stops the method with a message and no reload.
                                        if ((result_dat.ToUpper().Contains("SLUZBA JE DOCASNE NEDOSTUPNA")))
                                        {
                                            Funkce.ShowToast("Nepovedlo se stáhnout počet zásilek soupisky - webová služba je dočasně nedostupná.", false);
                                            Funkce.ErrorLogZapisZaznam(0, "Nepovedlo se stáhnout počet zásilek soupisky - webová služba je dočasně nedostupná.");
                                        }
                                        else
                                        {
                                            if (result_dat.ToUpper().Contains("SPATNA IP ADRESA"))
                                            {
                                                Funkce.ShowToast("Nepovedlo se stáhnout počet zásilek soupisky - špatná IP adresa, kontaktujte IT podporu!", false);
                                                Funkce.ErrorLogZapisZaznam(0, "Nepovedlo se stáhnout počet zásilek soupisky - špatná IP adresa, kontaktujte IT podporu!");
                                            }
                                            else
                                            {
                                                if (result_dat.ToUpper().Contains("PREKROCEN LIMIT"))
                                                {
                                                    Funkce.ShowToast("Nepovedlo se stáhnout počet zásilek soupisky - překročen limit komunikace, kontaktujte IT podporu!" + Environment.NewLine + result_dat, false);
                                                    Funkce.ErrorLogZapisZaznam(0, "Nepovedlo se stáhnout počet zásilek soupisky - překročen limit komunikace, kontaktujte IT podporu!" + Environment.NewLine + result_dat);
                                                }
                                                else
                                                {
                                                    // Expected formats are "count^checksum^cash" or just
                                                    // "count". For "12^3456^789.5" this gives 12, 3456
                                                    // and 789.5; for "12", checksum and cash stay 0.
                                                    // Missing or unparsable fields stay 0.
                                                    Int32 pocet_zasilek_online = 0;
                                                    Int32 sum_zasilka_cse_online = 0;
                                                    Double suma_hotovosti_online = 0;
                                                    if (result_dat.Contains("^"))
                                                    {
                                                        // Empty parts are dropped, so "12^^5" gives two
                                                        // parts and 5 is read as the checksum, not the cash.
                                                        string[] split = result_dat.Split(new Char[] { '^' }, StringSplitOptions.RemoveEmptyEntries); ;

                                                        if (split.Length >= 1)
                                                        {
                                                            Int32.TryParse(split[0].Trim(), out pocet_zasilek_online);
                                                        }
                                                        if (split.Length >= 2)
                                                        {
                                                            Int32.TryParse(split[1].Trim(), out sum_zasilka_cse_online);
                                                        }
                                                        if (split.Length >= 3)
                                                        {
                                                            // The cash value is parsed by Funkce.StringToDouble
                                                            // rather than by TryParse.
                                                            suma_hotovosti_online = Funkce.StringToDouble(split[2].Trim());
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Int32.TryParse(result_dat.Trim(), out pocet_zasilek_online);
                                                    }
                                                    // The local totals pocet_zasilek_celkem_za_soupisku,
                                                    // sum_zasilka_cse_za_soupisku and
                                                    // sum_hotovost_celkem_za_soupisku are fields of this
                                                    // class, read here as they stand when the response
                                                    // arrives.
                                                    Funkce.ErrorLogZapisZaznam(0, "Stažený počet zásilek soupisky z internetu: " + pocet_zasilek_online.ToString() + " / soupiska lokálně: " + pocet_zasilek_celkem_za_soupisku.ToString()
                                                      + Environment.NewLine + "Stažená suma zásilek (kontrolní součet) soupisky z internetu: " + sum_zasilka_cse_online.ToString() + " / soupiska lokálně: " + sum_zasilka_cse_za_soupisku.ToString());

                                                    // A reload happens if the count differs, or if a
                                                    // positive checksum differs, or if a positive cash
                                                    // total differs after rounding to one decimal. A
                                                    // server value of 0 turns off that comparison.
                                                    // Example: 150.04 online against 150.0 locally both
                                                    // round to 150.0, so no reload.
                                                    if (pocet_zasilek_online != pocet_zasilek_celkem_za_soupisku
                                                        || ((sum_zasilka_cse_online > 0) && (sum_zasilka_cse_online != sum_zasilka_cse_za_soupisku))
                                                         || ((suma_hotovosti_online > 0) && (Math.Round(suma_hotovosti_online, 1) != Math.Round(sum_hotovost_celkem_za_soupisku, 1)))
                                                        )
                                                    {
                                                        RunOnUiThread(() =>
                                                        {
                                                            // The lists are cleared and the adapter notified
                                                            // before the reload, so old rows are not shown while
                                                            // the new data loads.
                                                            zasilkyListAktualni.Clear();
                                                            zasilkyZboziListAktualni.Clear();
                                                            zasilkaAdapter.NotifyDataSetChanged();

                                                            string text = "";
                                                            // The message reports the count difference first and
                                                            // the checksum only when the counts match. Example:
                                                            // 14 online against 12 locally gives "Nové zásilky:
                                                            // 2".
                                                            if (pocet_zasilek_online != pocet_zasilek_celkem_za_soupisku)
                                                            { //nejdříve tedy u počtu zkládek a pak už jen u čísla sumy ceny zásilek
                                                                text = "Nové zásilky: " + (pocet_zasilek_online - pocet_zasilek_celkem_za_soupisku).ToString() + Environment.NewLine;

                                                            }
                                                            else
                                                            if ((sum_zasilka_cse_online > 0) && (sum_zasilka_cse_online != sum_zasilka_cse_za_soupisku))
                                                            {
                                                                text = "Byly nahrazeny zásilky na soupisce v celkovém stejném počtu " + pocet_zasilek_celkem_za_soupisku.ToString() + Environment.NewLine;
                                                            }

                                                            // When the cash also differs, this message replaces
                                                            // the text built above instead of adding to it.
                                                            if ((suma_hotovosti_online > 0) && (Math.Round(suma_hotovosti_online, 1) != Math.Round(sum_hotovost_celkem_za_soupisku, 1)))
                                                            {
                                                                text = "Změna výběru hotovosti: " + (suma_hotovosti_online - sum_hotovost_celkem_za_soupisku).ToString() + Environment.NewLine;

                                                            }

                                                            text += Environment.NewLine + "Je prováděna aktualizace dat zásilek na soupisce...";
                                                            Funkce.ShowToast("AKTUALIZACE SOUPISKY ONLINE" + Environment.NewLine + text, false);
                                                            Funkce.ErrorLogZapisZaznam(0, "AKTUALIZACE SOUPISKY ONLINE" + Environment.NewLine + text);
                                                            // The reload is started from the UI thread after the
                                                            // message.
                                                            NahrajXmlDataSoupisky();
                                                            return;
                                                        });
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                        };

                        try
                        {
                            // Only failures while starting the upload arrive in this catch.
                            // Failures of the transfer itself reach the handler through e.Error.
                            webClient.UploadValuesAsync(uri, parameters);
                        }
                        catch (Exception ex)
                        {
                            RunOnUiThread(() =>
                            {
                                Funkce.ShowToast("Chyba kontaktování www serveru při získávání počtu zásilek na soupisce!", false);
                            });
                            Funkce.ErrorLogZapisZaznam(1, "Chyba kontaktování www serveru při získávání počtu zásilek na soupisce: " + ex.Message);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures before the request is sent, such as building the URI.
                Funkce.ErrorLogZapisZaznam(1, "CHYBA aktualizace počtu zásilek soupisky online: " + ex.Message);
                Funkce.ShowToast("CHYBA aktualizace počtu zásilek soupisky online!" + Environment.NewLine + ex.Message, false);
            }
        }

        /// <summary>
        /// Gives shipments of one transport and centre a shared Grupa_cislo when their Name, Street
        /// and City are equal (ignoring case and spaces) and their Svoz_rozvoz is equal. Example:
        /// A, B and C share an address, all with group 0. A finds B, and both get 1. B is then
        /// skipped because it has a group. C finds A first and joins group 1. Shipments with no
        /// match keep 0. A null Name, Street or City ends in the catch.
        /// </summary>
        private void Zasilky_transportu_grupnout_do_skupiny_podle_nazvu_firmy_a_ulozit_do_dtb(int transport_id, string stredisko_velralor)
        {
            try
            {
                List<Zasilka> zasilky_list = new List<Zasilka>();
                lock (GlobalVars.CollisionLock)
                {
                    zasilky_list = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where TransportID=? and Stredisko_velralor=? and AdresaAktualneStazenaWWWtyp>=0  order by TransportID asc", transport_id, stredisko_velralor);
                }


                // The counter starts at 0 on each call, so groups created in one call are numbered
                // 1, 2, 3 in the order they are found.
                Int32 grupa_cislo_tmp = 0;

                foreach (Zasilka zasilka_tmp_master in zasilky_list)
                {
                    // Shipments that already have a group, set earlier in this loop or stored
                    // before, are not regrouped. The objects in the list are updated as the loop
                    // goes, so later iterations see the new numbers.
                    if (zasilka_tmp_master.Grupa_cislo == 0) //pokud už ji někdo nenahodil třeba z jiného koše
                    {
                        foreach (Zasilka zasilka_tmp_child in zasilky_list)
                        {
                            // The shipment is never compared with itself; only equal IDs are
                            // excluded.
                            if ((zasilka_tmp_master.ZasilkaID != zasilka_tmp_child.ZasilkaID)
                           && (zasilka_tmp_master.Name.ToUpper().Replace(" ", "") == zasilka_tmp_child.Name.ToUpper().Replace(" ", ""))
                           && (zasilka_tmp_master.Street.ToUpper().Replace(" ", "") == zasilka_tmp_child.Street.ToUpper().Replace(" ", ""))
                           && (zasilka_tmp_master.City.ToUpper().Replace(" ", "") == zasilka_tmp_child.City.ToUpper().Replace(" ", ""))
                           && (zasilka_tmp_master.Svoz_rozvoz == zasilka_tmp_child.Svoz_rozvoz)
                            )
                            {

                                // Joins the existing group of the matching shipment. The matching
                                // shipment is not saved again here.
                                if (zasilka_tmp_child.Grupa_cislo > 0) //podřízená/master zásilka už má nastaveno cislo skupiny
                                { zasilka_tmp_master.Grupa_cislo = zasilka_tmp_child.Grupa_cislo; }
                                else //podřízená/master zásilka zatím ještě nemá nastaveno cislo skupiny
                                {
                                    // A new group number goes to both shipments, and the matching
                                    // one is saved right away.
                                    grupa_cislo_tmp++;
                                    zasilka_tmp_child.Grupa_cislo = grupa_cislo_tmp;
                                    lock (GlobalVars.CollisionLock)
                                    {
                                        GlobalVars.Databaze.Update(zasilka_tmp_child);
                                    }
                                    zasilka_tmp_master.Grupa_cislo = grupa_cislo_tmp;
                                }

                                // The current shipment is saved in both branches.
                                lock (GlobalVars.CollisionLock)
                                {
                                    GlobalVars.Databaze.Update(zasilka_tmp_master);
                                }
                                // Only the first matching shipment in list order decides the
                                // group.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error dialog is posted to the UI thread; the log entry is written from the
                // current thread.
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this)
               .SetTitle("Chyba!")
               .SetMessage("Chyba při seskupování zásilek podle názvu firmy!" + Environment.NewLine + ex.Message)
               .SetPositiveButton("Ok", (senderAlert, args) =>
               {
                   return;
               })
               .Show();
                });
                Funkce.ErrorLogZapisZaznam(1, "Chyba při seskupování zásilek podle názvu firmy: " + ex.Message);
            }
        }

        private void ZpravaDialog_OnFragmentZpravaHotovo(object sender, OnFragmentZpravaEventArgs e)   //vstupní zpráva FragmentZpravaDialog
        {
            try
            {
                String Vysledek1 = e.Vysledek1;
                String Vysledek2 = e.Vysledek2;
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba ZpravaDialog_OnFragmentZpravaHotovo!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba ZpravaDialog_OnFragmentZpravaHotovo!" + Environment.NewLine + ex.Message);
            }
        }


        /// <summary>
        /// Sends the text from the SMS dialog to the number in GlobalVars.StringPredaniTextu. The
        /// text is split into parts, and each part gets a sent and a delivered PendingIntent whose
        /// extras carry the part text and index. Send and delivery results arrive as broadcasts
        /// with the actions "SMS_SENT" and "SMS_DELIVERED".
        /// </summary>
        private void SmsDialog_OnSmsHotovo(object sender, OnSmsEventArgs e)   //vstupní zpráva
        {
            try
            {
                String SmsZprava = e.SmsZprava;

                // The progress toast appears only when GlobalVars.ZobrazovatToasty is set.
                if (GlobalVars.ZobrazovatToasty)
                {
                    Toast.MakeText(this, "Posílání SMS zprávy...", ToastLength.Long).Show();
                }

                try
                {
                    // The default SmsManager is stored in the field smsManazer and reused for the
                    // split and the send.
                    smsManazer = SmsManager.Default;
                    // DivideMessage returns the parts that each fit one SMS. The two lists of
                    // PendingIntents below must have one entry per part, in the same order.
                    IList<string> message_long = smsManazer.DivideMessage(SmsZprava);
                    IList<PendingIntent> sendPIList = new global::System.Collections.Generic.List<PendingIntent>(message_long.Count);
                    for (int i = 0; i < message_long.Count; i++)
                    {
                        Intent si = new Intent("SMS_SENT");
                        si.PutExtra("MessagePartText", message_long[i]);
                        // The index is stored as text, not as a number.
                        si.PutExtra("MessagePartId", i.ToString());
                        // Every part uses its own request code, because Android matches
                        // PendingIntents on the action and request code, not on the extras; the
                        // extras are refreshed for each part.
                        var pi = PendingIntent.GetBroadcast(this, i, si, PendingIntentFlags.UpdateCurrent);
                        sendPIList.Add(pi);
                    }

                    IList<PendingIntent> deliveredPIList = new List<PendingIntent>();
                    for (int i = 0; i < message_long.Count; i++)
                    {
                        // The delivered intents reuse the request codes 0, 1, 2 of the sent
                        // intents. Their different action keeps them separate PendingIntents.
                        Intent di = new Intent("SMS_DELIVERED");
                        di.PutExtra("MessagePartText", message_long[i]);
                        di.PutExtra("MessagePartId", i.ToString());
                        var pi = PendingIntent.GetBroadcast(this, i, di, PendingIntentFlags.UpdateCurrent);
                        deliveredPIList.Add(pi);
                    }

                    // Spaces are removed from the number, and the null service-centre address
                    // leaves the choice to the platform default.
                    smsManazer.SendMultipartTextMessage(GlobalVars.StringPredaniTextu.Trim().Replace(" ", ""), null,
                        message_long,
                        sendPIList,
                        deliveredPIList);

                    Funkce.ErrorLogZapisZaznam(0, "Poslání SMSM zprávy na telefon číslo " + GlobalVars.StringPredaniTextu.Trim().Replace(" ", "") + ".");
                }
                catch (Exception ex)
                {
                    // A failure while sending is shown with a plain Toast. The outer catch covers
                    // the steps before it, such as reading the event arguments.
                    Toast.MakeText(this, "CHYBA odeslání SMS!" + Environment.NewLine + ex.Message, ToastLength.Long).Show();
                    Funkce.ErrorLogZapisZaznam(1, "CHYBA odeslání SMS: " + ex.Message);
                }

            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba SmsDialog_OnSmsHotovo!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba SmsDialog_OnSmsHotovo!" + Environment.NewLine + ex.Message);
            }

        }

        /// <summary>
        /// Opens the login dialog and resets the session. It clears the list variables with
        /// Soupiska_nastav_do_promennych(0, "", 0, 0, false), deletes the stored user data, empties
        /// the shipment lists and shuts down the Zebra scanner. The login result is delivered to
        /// FragmentDialog_PrihlaseniRidicSpedice_Hotovo.
        /// </summary>
        internal void PrihlaseniRidice_dialogFragment()
        {
            try
            {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                FragmentLogin Logindialog = new FragmentLogin();
                Logindialog.Show(transaction, "Přihlášení");
                Logindialog.OnPrihlaseniHotovo += FragmentDialog_PrihlaseniRidicSpedice_Hotovo;

                Soupiska_nastav_do_promennych(0, "", 0, 0, false);
                Funkce.OdhlasitUzivatele_VymazatSharedPreferences();
                // The lists and adapter are cleared only when both zasilkyListAktualni and
                // zasilkaAdapter exist.
                if ((zasilkyListAktualni != null) && (zasilkaAdapter != null))
                {
                    zasilkyListAktualni.Clear();
                    zasilkyZboziListAktualni.Clear();
                    zasilkaAdapter.NotifyDataSetChanged();

                }
                // The scanner is shut down only on a Zebra device whose scanner is active and
                // whose scanner object exists.
                if (GlobalVars.Zarizeni_je_zebra && GlobalVars.ZebraSkennerAktivni && zebra_sken_trida != null)
                {
                    zebra_sken_trida.Zebra_DeinitScanner();
                }
                // The flag is cleared on every device, so no scanner setup is requested until
                // something sets it again.
                GlobalVars.ZebraSkennerChciInicializovat = false;
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "CHYBA přihlášení řidiče dialog fragment: " + ex.Message);
                Funkce.ShowToast("CHYBA přihlášení řidiče dialog fragment!" + Environment.NewLine + ex.Message, false);

            }
        }
    }
}
