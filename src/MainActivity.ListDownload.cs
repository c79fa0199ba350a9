/*
 * Handles the server response to a delivery-list download. The bytes are decoded to text,
 * transport errors and server notices are filtered out, and the XML is parsed. The first TRANSPORT
 * element is written at once and becomes the current list. A background task then writes the
 * SHIPMENT elements and their ZBOZI goods, and every database call it makes takes
 * GlobalVars.CollisionLock. A continuation runs after the task ends: it refreshes the list view
 * and shows dialogs for added, damaged and removed shipments, finding removed ones through the
 * AdresaAktualneStazenaWWWtyp flag, which is reset to 0 before the import and set to 1 for each
 * shipment the import updates or inserts.
 */
using System;

using System.Net;
using System.Threading.Tasks;
using System.Xml;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;

using System.Collections.Generic;



using System.Xml.Serialization;
using System.Text;
using Android.Media;
using Android.Hardware;
using Newtonsoft.Json;
using Android.Content.PM;
using Android.Net;
using Android.Provider;
using Android.Locations;
using Android.Support.V7.Widget;




namespace Spedice
{
    public partial class MainActivity : FragmentActivity
    {
        #region Načtení soupisky z www - XML data soupisky a zásilek
        /// <summary>
        /// Completion handler for the upload that fetches the current delivery list as XML. It
        /// stores the list (Transport), its shipments (Zasilka) and their goods (ZasilkaZbozi) in
        /// the local database, then reports added, removed and damaged shipments. The list row is
        /// written synchronously. Shipments are processed on a background task, and a continuation
        /// reports the results on the UI thread.
        /// </summary>
        private void WwwClient_NahrajXmlDataSoupiskyCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            // The outer try covers only the work this handler does synchronously. Exceptions
            // thrown inside the background shipment task, or inside its continuation, do not reach
            // the catch at the end of the method.
            try
            {
                // e.Error is checked before e.Result is touched, because the result is not usable
                // after a failed upload. Every error path returns before the progress bar is
                // shown, so nothing has to be hidden here.
                if (e.Error != null)
                {

                    // Known connection failures are recognised by text inside the exception
                    // message. They produce only a toast and an info-level log entry.
                    if (e.Error.Message.Contains("Network is unreachable") || e.Error.Message.Contains("NameResolutionFailure") || e.Error.Message.Contains("Connection refused") || e.Error.Message.Contains("Connection timed out") || e.Error.Message.Contains("The operation has timed out") || e.Error.Message.Contains("ReceiveFailure") || e.Error.Message.Contains("Network subsystem is down") || e.Error.Message.Contains("No route to host"))
                    {
                        Funkce.ErrorLogZapisZaznam(0, "CHYBA internetu při stažení dat soupisky: " + e.Error.Message);
                        // Unlike the two branches below, the toast leaves out the exception text.
                        // The user sees only that the list was not downloaded, while the log keeps
                        // the full message.
                        Funkce.ShowToast("Není připojení na internet. Soupiska nebyla stažena.", false);
                    }
                    else if (e.Error.Message.Contains("TrustFailure") && e.Error.Message.Contains("Authentication failed"))
                    {
                        // SSL TrustFailure Authentication failed chyba web certifikátu, zapíšu to do logu a zkusím vypnout SSL certifikát a stáhnout soubor znovu
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA certifikátu webu při stažení dat soupisky!" + System.Environment.NewLine + e.Error.Message);
                        // This branch needs both substrings. A TrustFailure message without
                        // 'Authentication failed' falls through to the generic branch below.
                        Funkce.ShowToast("CHYBA certifikátu webu!" + System.Environment.NewLine + e.Error.Message, false);
                        // After a certificate error, the https/http server address is retested and
                        // set. No retry happens in this handler.
                        Funkce.WWW_adresa_VELRALOR_https_http_otestujNastav();
                    }
                    else
                    {
                        // Any error message that matches none of the texts above ends up here and
                        // is logged at level 1 with its full text.
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA při stažení dat soupisky: " + e.Error.Message);
                        Funkce.ShowToast("CHYBA při stažení dat soupisky!" + System.Environment.NewLine + e.Error.Message, false);
                    }
                    // After any download error, the list already loaded is shown again from the
                    // local database.
                    if (GlobalVars.Aktualni_soupiska_TransportID > 0 && GlobalVars.Stredisko_velralor != "")
                    {
                        // The refresh is posted with RunOnUiThread because it changes the list
                        // view. It runs only when a list is already selected (a positive
                        // TransportID) and a centre is set, so a device with no list keeps its
                        // current screen.
                        RunOnUiThread(() =>
                        {
                            this.Zaktualizovat_zasilky_listview("");
                        });
                    }

                    // Returning here skips all parsing. The database and the in-memory lists stay
                    // as they were before the download.
                    return;
                }

                // nacteni z www response data
                String s = "";

                try
                {
                    // The bytes are decoded in up to three ways. Encoding.GetString returns an
                    // empty string for an empty byte array, so an empty body passes through all
                    // three attempts and ends in the 'no data' branch below.
                    s = Encoding.UTF8.GetString(e.Result);
                    Funkce.ErrorLogZapisZaznam(0, "XML data soupisky stažena v kódování UTF8.");
                }
                catch (WebException ex)
                {
                    Funkce.ErrorLogZapisZaznam(1, "Chyba získání dat ze serveru v kódování UTF8: " + ex.Message);
                }

                // Each fallback decoding is tried only when the previous one produced nothing.
                if (s == null || s == "")
                {
                    try
                    {
                        // Encoding.Default is the platform's default text encoding. Its name goes
                        // into the log, so the log records which decoding produced the text.
                        s = Encoding.Default.GetString(e.Result);
                        Funkce.ErrorLogZapisZaznam(0, "XML data soupisky stažena v kódování DEFAULT: " + Encoding.Default.EncodingName + ".");
                    }
                    catch (WebException ex)
                    {
                        Funkce.ErrorLogZapisZaznam(1, "Chyba získání dat ze serveru v kódování DEFAULT: " + ex.Message);
                    }
                }

                if (s == null || s == "")
                {
                    try
                    {
                        // ASCII is the last attempt. Its decoder replaces every byte above 127
                        // with '?', so diacritics in names and addresses are lost when the text
                        // comes from this path.
                        s = Encoding.ASCII.GetString(e.Result);
                        Funkce.ErrorLogZapisZaznam(0, "XML data soupisky stažena v kódování ASCII: " + Encoding.Default.EncodingName + ".");
                    }
                    catch (WebException ex)
                    {
                        // Unlike the two earlier attempts, a failure here also opens a dialog, so
                        // the user sees it even if the toast is missed.
                        new AlertDialog.Builder(this).SetTitle("Chyba získání dat ze serveru v kódování ASCII!").SetMessage(ex.Message + System.Environment.NewLine + ex.Message).Show();
                        Funkce.ErrorLogZapisZaznam(1, "Chyba získání dat ze serveru v kódování ASCII: " + ex.Message);
                    }
                }

                if (s == null || s == "")
                {
                    // Reached when every decoding produced null or empty text. The handler then
                    // ends without touching the database or the progress bar.
                    Toast.MakeText(this, "Chyba XML dat, neexistují žádné údaje o soupisce...", ToastLength.Long).Show();
                    Funkce.ErrorLogZapisZaznam(0, "Chyba XML dat, neexistují žádné údaje o soupisce...");
                }
                else
                {
                    // Server service messages count as errors only when the response does not also
                    // contain the PDA_DATA_TRANSPORT root, so a valid XML that merely contains
                    // these words still loads.
                    if (s.ToUpper().Contains("SLUZBA JE DOCASNE NEDOSTUPNA") && !s.ToUpper().Contains("<PDA_DATA_TRANSPORT>"))
                    {
                        // The checks run in order and the first match wins. Example: a response
                        // that contains both 'SLUZBA JE DOCASNE NEDOSTUPNA' and 'PREKROCEN LIMIT',
                        // but no root element, reports only the service outage.
                        Funkce.ShowToast("Nepovedlo se stáhnout data soupisky - webová služba je dočasně nedostupná.", false);
                        Funkce.ErrorLogZapisZaznam(0, "Nepovedlo se stáhnout data soupisky - webová služba je dočasně nedostupná.");
                    }
                    else if (s.ToUpper().Contains("SPATNA IP ADRESA") && !s.ToUpper().Contains("<PDA_DATA_TRANSPORT>"))
                    {
                        Funkce.ShowToast("Nepovedlo se stáhnout data soupisky - špatná IP adresa, kontaktujte IT podporu!", false);
                        Funkce.ErrorLogZapisZaznam(0, "Nepovedlo se stáhnout data soupisky - špatná IP adresa, kontaktujte IT podporu!");
                    }
                    else if (s.ToUpper().Contains("PREKROCEN LIMIT") && !s.ToUpper().Contains("<PDA_DATA_TRANSPORT>"))
                    {
                        // Only this message appends the raw response to both the toast and the
                        // log, so the server's own limit text is kept.
                        Funkce.ShowToast("Nepovedlo se stáhnout data soupisky - překročen limit komunikace, kontaktujte IT podporu!" + System.Environment.NewLine + s, false);
                        Funkce.ErrorLogZapisZaznam(0, "Nepovedlo se stáhnout data soupisky - překročen limit komunikace, kontaktujte IT podporu!" + System.Environment.NewLine + s);
                    }
                    else if (s.Contains("0^chyba procedury"))
                    {
                        // This test is case-sensitive, unlike the three above, and has no
                        // root-element guard. Any response containing '0^chyba procedury' is
                        // therefore rejected, even if it also holds list XML.
                        Funkce.ShowToast("Nepovedlo se stáhnout xml data zásilek soupisky, pravděpodobně není dostupné internetové připojení na pobočku. Zkuste ručně aktualizovat soupisku později." + System.Environment.NewLine + s, false);

                        // The same text appears twice: once as a toast and once as a dialog that
                        // stays until OK is pressed. The OK handler only closes the dialog.
                        new AlertDialog.Builder(this).SetTitle("CHYBA STAŽENÍ DAT").SetMessage("Nepovedlo se stáhnout xml data zásilek do soupisky, pravděpodobně není dostupné internetové připojení na pobočku. Zkuste ručně aktualizovat soupisku později." + System.Environment.NewLine + s).SetPositiveButton("OK", (senderAlert, args) =>
                        {
                            return;
                        }).Show();

                        Funkce.ErrorLogZapisZaznam(0, "Procedura xml dat stažení zásilek soupisky vrátila chybu, pravděpodobně nedostupné připojení na pobočku: " + s);
                    }
                    else if (!s.ToUpper().Contains("<?XML"))
                    {
                        // Only '<?XML' is tested, case-insensitively. A response without an XML
                        // declaration is rejected here even if it is otherwise well-formed XML.
                        Funkce.ShowToast("Nepovedlo se stáhnout data soupisky - výsledek neobsahuje XML!", false);
                        Funkce.ErrorLogZapisZaznam(1, "Nepovedlo se stáhnout data soupisky - výsledek neobsahuje XML!" + System.Environment.NewLine + s);
                    }
                    else
                    {
                        // zobrazim progres bar soupisky
                        RunOnUiThread(() =>
                        {
                            // The toast and the progress bar are set inside RunOnUiThread because
                            // both touch views.
                            Funkce.ShowToast("Aktualizace soupisky...", false);
                            progressBar_main.Visibility = Android.Views.ViewStates.Visible;
                        });

                        // From here on the progress bar is visible. Every return below must hide
                        // it again.
                        XmlDocument doc1 = new XmlDocument();

                        try
                        {
                            // LoadXml parses the whole text in one go. Any syntax error lands in
                            // the catch below, which hides the progress bar before returning.
                            doc1.LoadXml(s);
                        }
                        catch (Exception ex)
                        {
                            Toast.MakeText(this, "Nepodařilo se načíst data XML!!! " + ex.Message, ToastLength.Long).Show();
                            Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se načíst data XML: " + ex.Message);

                            RunOnUiThread(() =>
                            {
                                progressBar_main.Visibility = Android.Views.ViewStates.Gone;
                            });
                            return;
                        }

                        // Each list stays null only if its SelectNodes call throws. When the XML
                        // has no matching elements, SelectNodes returns an empty list instead, and
                        // the code below treats that as a list with nothing in it.
                        XmlNodeList xnList_transporty = null;
                        XmlNodeList xnList_shipmenty = null;

                        try
                        {
                            // Both paths are absolute, so they match only under a
                            // PDA_DATA_TRANSPORT root. With any other root both lists are empty:
                            // no list row is written, and the shipment branch still runs, with
                            // zero shipments.
                            xnList_transporty = doc1.SelectNodes("/PDA_DATA_TRANSPORT/TRANSPORT");
                        }
                        catch (Exception ex)
                        {
                            // A failed TRANSPORT query does not stop the import. The shipment
                            // query below still runs, and shipments are attached to whichever list
                            // is current in GlobalVars.
                            Toast.MakeText(this, "Nepodařilo se načíst data soupisky z XML!!! " + ex.Message, ToastLength.Long).Show();
                            Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se načíst data soupisky z XML: " + ex.Message);
                        }
                        try
                        {
                            xnList_shipmenty = doc1.SelectNodes("/PDA_DATA_TRANSPORT/SHIPMENTS/SHIPMENT");
                        }
                        catch (Exception ex)
                        {
                            Toast.MakeText(this, "Nepodařilo se načíst data zásilek z XML!!! " + ex.Message, ToastLength.Long).Show();
                            Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se načíst data zásilek z XML: " + ex.Message);
                        }

                        // The background task and its continuation both capture these locals. Only
                        // the task adds to them, and the continuation reads them after the task
                        // has ended, so it sees the final counts and texts.
                        int pocet_nove_pridanych_zasilek = 0;
                        string nove_pridane_zasilky_text = "";
                        string nedorucovat_nove_pridane_zasilky = "";

                        // transport_existuje_v_databazi is set in the TRANSPORT block and read
                        // later by the shipment task to decide whether new shipments are
                        // announced. If the XML has no TRANSPORT element it stays false, so no
                        // shipment is reported as added.
                        string transport_status = "";
                        bool transport_existuje_v_databazi = false;
                        // The photo flag goes into the list row and is passed to
                        // Soupiska_nastav_do_promennych as its last argument. It starts false for
                        // each download.
                        bool transport_fotit_tachometr = false;

                        // TRANSPORT
                        if (xnList_transporty != null)
                        {
                            // Only the first TRANSPORT element is used; the loop always ends with
                            // a break after it.
                            foreach (XmlNode node in xnList_transporty)
                            {
                                // Nastavím data soupisky
                                string datum_p_text = System.DateTime.Now.ToString();
                                // A DATUM_P element that is present but empty gives an empty
                                // string, which fails to parse and leaves datum_p at
                                // DateTime.MinValue. TryParse without a culture uses the device's
                                // current culture, so the date text must match that format.
                                if (node["DATUM_P"] != null) { datum_p_text = node["DATUM_P"].InnerText; }
                                // If DATUM_P is missing, the current time is used. If parsing
                                // fails, TryParse leaves datum_p as DateTime.MinValue.
                                DateTime.TryParse(datum_p_text, out DateTime datum_p);
                                // A missing element becomes an empty string, and InnerText of a
                                // present element is never null, so these columns of the list row
                                // always hold a string.
                                string nazev_dopravce = "";
                                if (node["NAZEV"] != null) { nazev_dopravce = node["NAZEV"].InnerText; }
                                string ridic_jmeno = "";
                                if (node["RIDIC_KONTAKT"] != null) { ridic_jmeno = node["RIDIC_KONTAKT"].InnerText; }
                                string ridic_telefon = "";
                                if (node["RIDIC_TELEFON"] != null) { ridic_telefon = node["RIDIC_TELEFON"].InnerText; }
                                string spz = "";
                                if (node["SPZ"] != null) { spz = node["SPZ"].InnerText; }
                                string transport_num = "";
                                if (node["TRANSPORT_NUM"] != null) { transport_num = node["TRANSPORT_NUM"].InnerText; }

                                // Any non-empty STATUS text, whatever its value, marks the list as
                                // closed in the check below.
                                transport_status = "";
                                if (node["STATUS"] != null) { transport_status = node["STATUS"].InnerText; }
                                // END Nastavím data soupisky

                                transport_existuje_v_databazi = false;

                                if (node["FOTIT_TACHOMETR"] != null)
                                {
                                    String FOTIT_TACHOMETR = node["FOTIT_TACHOMETR"].InnerText ?? "";
                                    if (FOTIT_TACHOMETR == "T")
                                    {
                                        // The flag is set only when the value is "T"; any other
                                        // value leaves it false.
                                        transport_fotit_tachometr = true;
                                    }
                                }

                                if (transport_status != "")
                                {
                                    // A list that has a STATUS counts as closed and is rejected,
                                    // except for the listed drivers at centre CB. Only for those
                                    // drivers does a closed list continue to load.
                                    if (!(GlobalVars.Stredisko_velralor == "CB" && (GlobalVars.UsernameRidic == "RIDIC_A" || GlobalVars.UsernameRidic == "RIDIC_B" || GlobalVars.UsernameRidic == "RIDIC_C" || GlobalVars.UsernameRidic == "RIDIC_D")))
                                    {
                                        // Show does not block. The code below runs at once, so the
                                        // lists and the adapter are emptied while the dialog is
                                        // still open.
                                        new AlertDialog.Builder(this).SetTitle("Chyba stavu soupisky").SetMessage("Soupiska je ve Spedici potvrzena jako UKONČENÁ a nelze ji tedy použít!" + System.Environment.NewLine + "Obraťte se na příslušného disponenta!").SetPositiveButton("OK", (senderAlert, args) =>
                                        {
                                            return;
                                        }).Show();

                                        zasilkyListAktualni.Clear();
                                        zasilkyZboziListAktualni.Clear();
                                        zasilkaAdapter.NotifyDataSetChanged();

                                        // Rejecting the list clears the in-memory current list, so
                                        // no shipments remain attached to it.
                                        Soupiska_nastav_do_promennych(0, "", 0, 0, false);

                                        // This return leaves the whole handler, so shipments in
                                        // the same XML are neither read nor stored. The progress
                                        // bar is hidden directly here, not through RunOnUiThread.
                                        progressBar_main.Visibility = Android.Views.ViewStates.Gone;
                                        return;
                                    }
                                }

                                // A phone-number mismatch only shows a warning and logs it;
                                // loading continues. The check is skipped when the device's own
                                // number is blank, when toasts are off, or for RIDIC_A. Spaces are
                                // ignored, and a containment test is used, so a number with a
                                // prefix still matches.
                                if (GlobalVars.ZobrazovatToasty && !ridic_telefon.Replace(" ", "").Contains(GlobalVars.Telefonni_cislo_vlastni.Replace(" ", "")) && GlobalVars.Telefonni_cislo_vlastni.Trim() != "" && GlobalVars.UsernameRidic != "RIDIC_A")
                                {
                                    // Example: a list phone '+420 111 222 333' and an own number
                                    // '111222333' become '+420111222333' and '111222333'. The
                                    // first contains the second, so no warning is shown. If only
                                    // the device's own number carries the prefix, the test fails
                                    // and the warning appears.
                                    new AlertDialog.Builder(this).SetTitle("Chyba telefonního čísla soupisky").SetMessage("Telefonní číslo '" + ridic_telefon + "' soupisky ve Spedici nesouhlasí s vlastním číslem mobilního telefonu '" + GlobalVars.Telefonni_cislo_vlastni + "'!" + System.Environment.NewLine + "Obraťte se na příslušného disponenta!").SetPositiveButton("OK", (senderAlert, args) =>
                                    {
                                        // METODA TOTO IGNORUJE A POUTI SE SOUPISKOU DÁL
                                        return;
                                    }).Show();

                                    Funkce.ErrorLogZapisZaznam(0, "Telefonní číslo '" + ridic_telefon + "' soupisky ve Spedici nesouhlasí s vlastním číslem mobilního telefonu '" + GlobalVars.Telefonni_cislo_vlastni + "'!");
                                }

                                // Načtu id aktuální soupisky břes kterého budu zásilky vkládat
                                int ID_transportu = 0;
                                try
                                {
                                    // Each database call in this handler, including those inside
                                    // the background task, takes GlobalVars.CollisionLock. Calls
                                    // made here therefore run one at a time with any other code
                                    // that takes the same lock.
                                    lock (GlobalVars.CollisionLock)
                                    {
                                        // The list is looked up by year, centre, Pd, month and
                                        // number from GlobalVars, not by TRANSPORT_NUM from the
                                        // XML. A match updates that row; otherwise a new ID is
                                        // taken from GlobalVars.MaxIdTransport. If the query
                                        // throws, the list is treated as new.
                                        ID_transportu = GlobalVars.Databaze.ExecuteScalar<int>("Select max(TransportID) From Transport where Rok=? and Stredisko=? and Pd=? and Mesic=? and Cislo=?", GlobalVars.RokAktualni, GlobalVars.Stredisko_velralor, GlobalVars.Aktualni_soupiska_PD, GlobalVars.Aktualni_soupiska_mesic, GlobalVars.Aktualni_soupiska_cislo);

                                        if (ID_transportu > 0)
                                        {
                                            transport_existuje_v_databazi = true;
                                        }
                                        else
                                        {
                                            transport_existuje_v_databazi = false;
                                        }
                                    }
                                }
                                catch
                                {
                                    ID_transportu = 0;
                                    transport_existuje_v_databazi = false;
                                }

                                if (!transport_existuje_v_databazi)
                                {
                                    // New IDs come from an in-memory counter that is
                                    // pre-incremented, so the counter must already hold the
                                    // highest stored ID. The same holds for MaxIdZasilka and
                                    // MaxIdZbozi below.
                                    ID_transportu = ++GlobalVars.MaxIdTransport;
                                }

                                // The key columns (year, centre, Pd, month, number) always come
                                // from GlobalVars, so an update rewrites the same key and only the
                                // XML-sourced columns change. Example: an existing row with
                                // TransportID 42 keeps that ID and receives the new carrier,
                                // driver, phone, SPZ, number, date and photo flag.
                                Transport transport_aktualni = new Transport
                                {
                                    TransportID = ID_transportu,//sloupec 1
                                    Rok = GlobalVars.RokAktualni,//2
                                    Stredisko = GlobalVars.Stredisko_velralor, //3
                                    Pd = GlobalVars.Aktualni_soupiska_PD,//4
                                    Mesic = GlobalVars.Aktualni_soupiska_mesic,//5
                                    Cislo = GlobalVars.Aktualni_soupiska_cislo,//6
                                    Datum_p = datum_p,//7
                                    NazevDopravce = nazev_dopravce,//8
                                    RidicJmeno = ridic_jmeno,//9
                                    RidicTelefon = ridic_telefon,//10
                                    Spz = spz,//11
                                    TransportNum = transport_num,//12
                                    Fotit_tachometr = transport_fotit_tachometr,//13
                                   
                                };
                                // It is cleared first, so no earlier list stays in it and
                                // transporListtAktualni then holds exactly this one list.
                                transporListtAktualni.Clear();
                                transporListtAktualni.Add(transport_aktualni);

                                // aktualizace soupisky v lokalní databázi
                                if (transport_existuje_v_databazi)
                                {
                                    // A failed update or insert is reported but does not stop the
                                    // import. Shipments are still stored under the list ID chosen
                                    // above.
                                    try
                                    {
                                        lock (GlobalVars.CollisionLock)
                                        {
                                            GlobalVars.Databaze.Update(transport_aktualni);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Toast.MakeText(this, "Chyba aktualizace soupisky v místní databázi: " + ex.Message, ToastLength.Long).Show();
                                        Funkce.ErrorLogZapisZaznam(2, "Chyba aktualizace soupisky v místní databázi: " + ex.Message);
                                    }
                                }
                                else // nova soupiska v lokalní databázi
                                {
                                    try
                                    {
                                        lock (GlobalVars.CollisionLock)
                                        {
                                            GlobalVars.Databaze.Insert(transport_aktualni);
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                        // Failures to write to the local database log at level 2
                                        // here and in the shipment task, one level above download
                                        // and parse errors.
                                        Toast.MakeText(this, "Chyba uložení soupisky do místní databáze!" + System.Environment.NewLine + ex.Message, ToastLength.Long).Show();
                                        Funkce.ErrorLogZapisZaznam(2, "Chyba uložení soupisky do místní databáze: " + ex.Message);
                                    }
                                }



                                // This runs even if the insert or update above failed, so the app
                                // switches to the new list ID either way.
                                Soupiska_nastav_do_promennych(ID_transportu, GlobalVars.Aktualni_soupiska_PD, GlobalVars.Aktualni_soupiska_mesic, GlobalVars.Aktualni_soupiska_cislo, transport_fotit_tachometr);

                                // The shipment task below takes its list ID from
                                // GlobalVars.Aktualni_soupiska_TransportID, not from the local
                                // ID_transportu.
                                Funkce.ErrorLogZapisZaznam(0, "Z XML nastavena nová soupiska " + GlobalVars.Aktualni_soupiska_text + ".");

                                // ukončím foreach
                                break;
                            }

                        }
                        else
                        {
                            // This shows only when SelectNodes threw for the TRANSPORT path. An
                            // XML with no TRANSPORT elements skips the block without any message.
                            Toast.MakeText(this, "XML data soupisky jsou prázdné...", ToastLength.Long).Show();
                            Funkce.ErrorLogZapisZaznam(0, "XML data soupisky jsou prázdné...");
                        }
                        //END TRANSPORT

                        // SHIPMENT
                        if (xnList_shipmenty != null)
                        {
                            // vyprázdním poleZasilkyTransportuAktualni a zasilkaAdapter
                            zasilkyListAktualni.Clear();
                            // Both in-memory lists are emptied on the calling thread before the
                            // task starts, so the task adds goods to an empty
                            // zasilkyZboziListAktualni and the adapter shows no stale rows.
                            zasilkyZboziListAktualni.Clear();
                            zasilkaAdapter.NotifyDataSetChanged();

                            // toto update .AdresaAktualneStazenaWWWtyp NEDĚLAT PŘED ULOŽENÍM TRANSPORTU! PŘI JEDU PRÁZDNOU SOUPISKU, vynulují se příznaky AdresaAktualneStazenaWWWtyp zásilek v databázi


                            //  při znovunačtení zásilek, toto metoda asynchronizuje při dlouhých soupiskách, tudíž se zobrazí stahování soupisky a za chvíli zásilky
                            try
                            {
                                // Rows already at -1 are left out of this reset, so a shipment
                                // reported as removed earlier keeps -1 and does not go back to 0.
                                lock (GlobalVars.CollisionLock)
                                {
                                    // všem zásilkám transportu vynuluji AdresaAktualneStazenaWWWtyp, 
                                    GlobalVars.Databaze.Execute("Update Zasilka set AdresaAktualneStazenaWWWtyp=0 where TransportID=? and Stredisko_velralor=? and AdresaAktualneStazenaWWWtyp>=0;", GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_velralor);
                                }
                            }
                            catch (Exception ex)
                            {
                                // If the reset fails, rows keep their previous value of 1, and
                                // shipments missing from this download are not detected as removed
                                // afterwards.
                                Funkce.ShowToast("Chyba vynulování nastavení zásilek soupisky 'AdresaAktualneStazenaWWWtyp'!!!" + System.Environment.NewLine + ex.Message, false);
                                Funkce.ErrorLogZapisZaznam(2, "Chyba vynulování nastavení zásilek soupisky 'AdresaAktualneStazenaWWWtyp': " + ex.Message);

                            }

                            // The shipment loop runs in a task, so this handler goes straight on
                            // to hide the progress bar while shipments are still being written.
                            Task.Factory.StartNew(() =>
                            {
                                // zpracuji zásilky
                                int i = 0;
                                // After this loop ends, normally or by a break, the grouping call
                                // runs once for the whole list, using the list ID and centre from
                                // GlobalVars, so shipments written before a break are still
                                // grouped.
                                foreach (XmlNode node in xnList_shipmenty)
                                {
                                    try
                                    {
                                        // The full field check only warns. Processing continues
                                        // whenever the four key fields below are present.
                                        if (node["ROK"] != null && node["POBOCKA"] != null && node["ZASILKA"] != null && node["SHIPMENT_NUM"] != null && node["CENTRE_ORIGIN"] != null && node["CENTRE_FROM"] != null && node["CENTRE_TO"] != null && node["MODUL"] != null && node["TOTAL_COLLI"] != null && node["TOTAL_WEIGHT"] != null && node["TOTAL_VOLUME"] != null && node["NAME"] != null && node["STREET"] != null && node["POSTCODE"] != null && node["CITY"] != null && node["COUNTRY"] != null && node["CONTACT_PER"] != null && node["CONTACT_TEL"] != null && node["OPOSITE_NAME"] != null && node["OPOSITE_STREET"] != null && node["OPOSITE_POSTCODE"] != null && node["OPOSITE_CITY"] != null && node["OPOSITE_COUNTRY"] != null && node["OPOSITE_CONTACT_PER"] != null && node["OPOSITE_CONTACT_TEL"] != null && node["DELIV_DATE"] != null && node["NOTE"] != null && node["DOBIRKA"] != null && node["PREPRAVNE"] != null && node["SVOZ_ROZVOZ"] != null && node["MEMO"] != null)
                                        {
                                            // vše je  v pořádku, ale potřebuji entitu zásilky pro update/insert, která z této metody vyjde.
                                        }
                                        else
                                        {

                                            // Without SHIPMENT_NUM the message cannot name the
                                            // shipment, so a generic text is used. Such a node
                                            // also fails the key check below, which ends the loop.
                                            if (node["SHIPMENT_NUM"] == null)
                                            {
                                                this.RunOnUiThread(() =>
                                                    Toast.MakeText(this, "CHYBA XML!!! Údaje o záslkách jsou prázdné či neúplné!", ToastLength.Long).Show()
                                                );
                                                Funkce.ErrorLogZapisZaznam(1, "CHYBA XML!!! Údaje o záslkách jsou prázdné či neúplné!");
                                            }
                                            else
                                            {
                                                // Toasts are posted with RunOnUiThread because this
                                                // code runs inside the background task. The log
                                                // entry is written directly.
                                                this.RunOnUiThread(() =>
                                                    Toast.MakeText(this, "CHYBA XML!!! Údaje o záslce " + node["SHIPMENT_NUM"].InnerText + " jsou prázdné či neúplné!", ToastLength.Long).Show()
                                                );
                                                Funkce.ErrorLogZapisZaznam(1, "CHYBA XML!!! Údaje o záslce " + node["SHIPMENT_NUM"].InnerText + " jsou prázdné či neúplné!");
                                            }
                                        }
                                        if (node["ROK"] != null && node["POBOCKA"] != null && node["ZASILKA"] != null && node["SHIPMENT_NUM"] != null)
                                        {
                                            int ZasilkaID = 0;

                                            // i counts only shipments that have the key fields,
                                            // and it becomes the order of new shipments.
                                            i++;

                                            // The ID is read from GlobalVars for every shipment,
                                            // not taken from the TRANSPORT block's local variable.
                                            // All shipments of one run go to whichever list is
                                            // current while the task runs.
                                            int ID_transportu = GlobalVars.Aktualni_soupiska_TransportID;
                                            // TryParse leaves 0 when the text is not a number. A
                                            // present but non-numeric ROK, POBOCKA or ZASILKA
                                            // still passes the key check and is looked up as 0.
                                            int.TryParse(node["ROK"].InnerText, out int rok);
                                            int.TryParse(node["POBOCKA"].InnerText, out int pobocka);
                                            int.TryParse(node["ZASILKA"].InnerText, out int zasilka_cislo);

                                            // A non-numeric SHIPMENT_NUM becomes 0. This parsed
                                            // number is the one shown for the shipment in every
                                            // message and dialog below.
                                            long.TryParse(node["SHIPMENT_NUM"].InnerText, out long shipment_num);

                                            string externi_barcode = "";
                                            if (node["EXTERNI_BARCODE"] != null) { externi_barcode = node["EXTERNI_BARCODE"].InnerText; }
                                            string centre_origin = "";
                                            if (node["CENTRE_ORIGIN"] != null) { centre_origin = node["CENTRE_ORIGIN"].InnerText; }
                                            string centre_from = "";
                                            if (node["CENTRE_FROM"] != null) { centre_from = node["CENTRE_FROM"].InnerText; }
                                            string centre_to = "";
                                            if (node["CENTRE_TO"] != null) { centre_to = node["CENTRE_TO"].InnerText; }
                                            string modul = "";
                                            if (node["MODUL"] != null) { modul = node["MODUL"].InnerText; }

                                            int total_colli = 0;
                                            // TOTAL_COLLI stays 0 when it is missing or cannot be
                                            // parsed, the same default the numeric fields below
                                            // use.
                                            if (node["TOTAL_COLLI"] != null) { int.TryParse(node["TOTAL_COLLI"].InnerText, out total_colli); }

                                            float total_weight = 0;
                                            // Float and double fields go through
                                            // Funkce.StringToFloat or Funkce.StringToDouble only
                                            // when their text is non-empty. A missing or empty
                                            // element keeps 0.
                                            if ((node["TOTAL_WEIGHT"]) != null && node["TOTAL_WEIGHT"].InnerText != null && node["TOTAL_WEIGHT"].InnerText != "")
                                            {
                                                total_weight = Funkce.StringToFloat(node["TOTAL_WEIGHT"].InnerText);
                                            }

                                            float total_volume = 0;
                                            if ((node["TOTAL_VOLUME"]) != null && node["TOTAL_VOLUME"].InnerText != null && node["TOTAL_VOLUME"].InnerText != "")
                                            {
                                                total_volume = Funkce.StringToFloat(node["TOTAL_VOLUME"].InnerText);
                                            }

                                            string name = "";
                                            if (node["NAME"] != null) { name = node["NAME"].InnerText; }
                                            string street = "";
                                            if (node["STREET"] != null) { street = node["STREET"].InnerText; }
                                            string postcode = "";
                                            if (node["POSTCODE"] != null) { postcode = node["POSTCODE"].InnerText; }

                                            string city = "";
                                            // A missing CITY leaves the city empty.
                                            if (node["CITY"] != null) { city = node["CITY"].InnerText; }
                                            string country = "";
                                            if (node["COUNTRY"] != null) { country = node["COUNTRY"].InnerText; }
                                            string contact_per = "";
                                            if (node["CONTACT_PER"] != null) { contact_per = node["CONTACT_PER"].InnerText; }
                                            string contact_tel = "";
                                            if (node["CONTACT_TEL"] != null) { contact_tel = node["CONTACT_TEL"].InnerText; }
                                            string contact_email = "";
                                            // CONTACT_EMAIL and the later optional elements (GPS,
                                            // card code, damage and floor fields) are not part of
                                            // the full field check above, so leaving them out
                                            // triggers no warning.
                                            if (node["CONTACT_EMAIL"] != null) { contact_email = node["CONTACT_EMAIL"].InnerText; }
                                            string poznamka_cas = "";
                                            if (node["POZNAMKA_CAS"] != null) { poznamka_cas = node["POZNAMKA_CAS"].InnerText; }
                                            string prijem_datum_dodrzet = "";
                                            bool prijem_datum_dodrzet_bool = false;
                                            if (node["PRIJEM_DATUM_DODRZET"] != null) { prijem_datum_dodrzet = node["PRIJEM_DATUM_DODRZET"].InnerText; }
                                            // Only the exact text 'T' sets the flag. 't', 'TRUE'
                                            // or '1' leave it false.
                                            if (prijem_datum_dodrzet == "T") { prijem_datum_dodrzet_bool = true; }

                                            double gps_adresa_lat_double = 0;
                                            // Coordinates default to 0, and the update branch
                                            // treats 0 as 'no coordinate stored yet'.
                                            if (node["GPS_ADRESA_LAT"] != null && node["GPS_ADRESA_LAT"].InnerText != null && node["GPS_ADRESA_LAT"].InnerText != "")
                                            {
                                                gps_adresa_lat_double = Funkce.StringToDouble(node["GPS_ADRESA_LAT"].InnerText);
                                            }
                                            double gps_adresa_lng_double = 0;
                                            if (node["GPS_ADRESA_LNG"] != null && node["GPS_ADRESA_LNG"].InnerText != null && node["GPS_ADRESA_LNG"].InnerText != "")
                                            {
                                                gps_adresa_lng_double = Funkce.StringToDouble(node["GPS_ADRESA_LNG"].InnerText);
                                            }

                                            string opposite_name = "";
                                            if (node["OPOSITE_NAME"] != null) { opposite_name = node["OPOSITE_NAME"].InnerText; }

                                            string opposite_street = "";
                                            if (node["OPOSITE_STREET"] != null) { opposite_street = node["OPOSITE_STREET"].InnerText; }

                                            string opposite_postcode = "";
                                            if (node["OPOSITE_POSTCODE"] != null) { opposite_postcode = node["OPOSITE_POSTCODE"].InnerText; }

                                            string opposite_city = "";
                                            if (node["OPOSITE_CITY"] != null) { opposite_city = node["OPOSITE_CITY"].InnerText; }

                                            string opposite_country = "";
                                            if (node["OPOSITE_COUNTRY"] != null) { opposite_country = node["OPOSITE_COUNTRY"].InnerText; }

                                            string opposite_contact_per = "";
                                            if (node["OPOSITE_CONTACT_PER"] != null) { opposite_contact_per = node["OPOSITE_CONTACT_PER"].InnerText; }
                                            string opposite_contact_tel = "";
                                            if (node["OPOSITE_CONTACT_TEL"] != null) { opposite_contact_tel = node["OPOSITE_CONTACT_TEL"].InnerText; }
                                            string opposite_contact_email = "";
                                            if (node["OPOSITE_CONTACT_EMAIL"] != null) { opposite_contact_email = node["OPOSITE_CONTACT_EMAIL"].InnerText; }

                                            string deliv_date = "";
                                            if (node["DELIV_DATE"] != null) { deliv_date = node["DELIV_DATE"].InnerText; }

                                            string note = "";
                                            if (node["NOTE"] != null) { note = node["NOTE"].InnerText; }

                                            float dobirka = 0;
                                            if ((node["DOBIRKA"]) != null && node["DOBIRKA"].InnerText != null && node["DOBIRKA"].InnerText != "")
                                            {
                                                dobirka = Funkce.StringToFloat(node["DOBIRKA"].InnerText);
                                            }

                                            float prepravne = 0;
                                            if (node["PREPRAVNE"] != null && node["PREPRAVNE"].InnerText != null && node["PREPRAVNE"].InnerText != "")
                                            {
                                                prepravne = Funkce.StringToFloat(node["PREPRAVNE"].InnerText);
                                            }

                                            // A shipment without SVOZ_ROZVOZ defaults to "R".
                                            string svoz_rozvoz = "R";
                                            // A SVOZ_ROZVOZ element that is present but empty
                                            // stores an empty string, not 'R'. The default applies
                                            // only when the element is missing.
                                            if (node["SVOZ_ROZVOZ"] != null) { svoz_rozvoz = node["SVOZ_ROZVOZ"].InnerText; }
                                            string memo = "";
                                            if (node["MEMO"] != null) { memo = node["MEMO"].InnerText; }
                                            // A MEMO of "0" is stored as empty.
                                            if (memo == "0") { memo = ""; }

                                            // ZboziSumarne and ZboziItemsy start empty for each
                                            // shipment and are built from its goods below. A
                                            // shipment with no ZBOZI elements keeps both empty,
                                            // and an update then clears the stored summaries.
                                            string ZboziSumarne = "";
                                            string ZboziItemsy = "";
                                            // TypAkce is always 0 here and is written only on
                                            // insert. An update leaves the stored TypAkce as it
                                            // was.
                                            int TypAkce = 0;
                                            // Datum_p is the time the shipment is processed. Both
                                            // update and insert write it, so every download
                                            // restamps each shipment it contains.
                                            DateTime Datum_p = DateTime.Now;
                                            bool zasilka_existuje_v_databazi = false;


                                            // The search text is built from the recipient name
                                            // together with the external barcode.
                                            string jmenoPrijemciBezDiakritikyVsechnoLower = Funkce.TextToLowerBezDiakritikyLike(name + externi_barcode);

                                            // adresa_zmenena starts true. Only the update branch
                                            // can set it to false, and only when street, postcode,
                                            // city and country match and both stored coordinates
                                            // are non-zero.
                                            bool adresa_zmenena = true;

                                            string pouziti_online_platby_kartou = "";

                                            // Any non-empty PK_AUTH_CODE counts as a card payment.
                                            // The code itself is not stored by this method.
                                            if (node["PK_AUTH_CODE"] != null)
                                            {
                                                pouziti_online_platby_kartou = node["PK_AUTH_CODE"].InnerText;
                                            }

                                            bool platba_kartou = false;
                                            if (pouziti_online_platby_kartou != "")
                                            {
                                                platba_kartou = true;
                                            }

                                            // POSKOZENA_ZASILKA: 0 = neposkozena, 1 = mirne poskozena, 2 = vice poskozena
                                            // NEDORUCOVAT_POSKOZENOU_ZASILKU: 0 = doručujem, 1 = nedoručujem vůbec
                                            int poskozena_zasilka = 0;
                                            // A missing or unparsable value leaves 0, which the
                                            // dialog rule below treats as an undamaged,
                                            // deliverable shipment.
                                            if (node["POSKOZENA_ZASILKA"] != null)
                                            {
                                                int.TryParse(node["POSKOZENA_ZASILKA"].InnerText, out poskozena_zasilka);
                                            }

                                            int nedorucovat_poskozenou_zasilku = 0;
                                            if (node["NEDORUCOVAT_POSKOZENOU_ZASILKU"] != null)
                                            {
                                                int.TryParse(node["NEDORUCOVAT_POSKOZENOU_ZASILKU"].InnerText, out nedorucovat_poskozenou_zasilku);
                                            }

                                            // VYNOS_DO_PATRA_PODLAZI is stored on the shipment as
                                            // parsed. It is separate from the per-goods
                                            // VYNOS_DO_PATRA, which decides the 'VÝNOS' prefix in
                                            // the goods summary.
                                            int vynos_do_patra_podlazi = 0;
                                            if (node["VYNOS_DO_PATRA_PODLAZI"] != null)
                                            {
                                                int.TryParse(node["VYNOS_DO_PATRA_PODLAZI"].InnerText, out vynos_do_patra_podlazi);
                                            }

                                            // Novy 07/2020 end

                                            // Načtu Zásilku podle aktuálního ID soupisky a čísla zásilky (kvůli vzniku dvou kópií zasiílek jako nové ID, ale duplikátní číslo zásilky), kód poradí adresy, kod fotek, kód předtištěných dokladů atd..
                                            List<Zasilka> zasilky = new List<Zasilka>();
                                            // zasilka_db stays a blank Zasilka when no stored row
                                            // is found. The insert branch replaces it with a new
                                            // object.
                                            Zasilka zasilka_db = new Zasilka();

                                            try
                                            {
                                                lock (GlobalVars.CollisionLock)
                                                {
                                                    // A shipment counts as existing only within the same
                                                    // list ID and centre. The same shipment number on
                                                    // another list gets a new ZasilkaID. Because the
                                                    // match is on the current list ID, order, photos and
                                                    // documents stay tied to the row of this list.
                                                    zasilky = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where TransportID=? and Rok=? and Pobocka=? and Zasilka_cislo=? and Shipment_num=? and Stredisko_velralor=? order by TransportID asc", ID_transportu, rok, pobocka, zasilka_cislo, shipment_num, GlobalVars.Stredisko_velralor);
                                                }

                                                // When several rows match, only the first one
                                                // returned is updated. Its ZasilkaID is kept, so
                                                // goods and photos stay keyed to that ID.
                                                if (zasilky.Count > 0)
                                                {
                                                    zasilka_existuje_v_databazi = true;
                                                    zasilka_db = zasilky[0];
                                                    ZasilkaID = zasilky[0].ZasilkaID; //Aktualizace

                                                    // The card-payment flag only ever turns on. It stays
                                                    // true once it is true in the database, even if
                                                    // PK_AUTH_CODE is missing from a later download.
                                                    if (zasilky[0].Platba_kartou_csob || platba_kartou == true)
                                                    {
                                                        platba_kartou = true;
                                                    }
                                                }
                                                else
                                                {
                                                    zasilka_existuje_v_databazi = false;
                                                }
                                            }
                                            catch
                                            {
                                                // A failed lookup counts as 'not found', so the
                                                // shipment is inserted as a new row with a new ID.
                                                zasilka_existuje_v_databazi = false;
                                            }

                                            // tato zasilka se musi pridat, nenasla se v místní databázi
                                            if (zasilky.Count == 0 || ZasilkaID == 0)
                                            {
                                                // Example: with MaxIdZasilka at 500, two new
                                                // shipments get 501 and 502, and the counter keeps
                                                // 502 for the next insert anywhere that uses it.
                                                ZasilkaID = ++GlobalVars.MaxIdZasilka;
                                            }
                                            // END Načtu Zásilku podle aktuálního ID soupisky a čísla zásilky (kvůli vzniku dvou kópií zasiílek jako nové ID, ale duplikátní číslo zásilky)


                                            //MAIN NACTI ZBOZI ZASILKY
                                            if (node.HasChildNodes)
                                            {
                                                XmlNodeList xnList_zbozi_zasilky = null;
                                                try
                                                {
                                                    // './/ZBOZI' matches ZBOZI elements at any depth
                                                    // under the shipment, not only direct children.
                                                    xnList_zbozi_zasilky = node.SelectNodes(".//ZBOZI");
                                                }
                                                catch (Exception ex)
                                                {
                                                    this.RunOnUiThread(() =>
                                                        Toast.MakeText(this, "Nepodařilo se načíst data zboží z XML!!! " + ex.Message, ToastLength.Long).Show()
                                                    );
                                                    Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se načíst data zboží z XML: " + ex.Message);
                                                }
                                                // před uložením smažu všechny zbozí dané zásilky a pak uložím znovu., hlavně kvůli Zkratka a Cislo

                                                try
                                                {
                                                    lock (GlobalVars.CollisionLock)
                                                    {
                                                        // All goods of the shipment are deleted and inserted
                                                        // again rather than updated. Rank and the item codes
                                                        // built from it are rebuilt from the XML each time.
                                                        GlobalVars.Databaze.ExecuteScalar<ZasilkaZbozi>("delete From ZasilkaZbozi where ZasilkaID=? and TransportID=?", ZasilkaID, ID_transportu);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    this.RunOnUiThread(() =>
                                                        Funkce.ShowToast("Chyba smazání zboží z databáze k zásilce " + shipment_num.ToString() + ":" + System.Environment.NewLine + ex.Message, false)
                                                    );
                                                    // If the delete fails, the goods below are still
                                                    // inserted with new IDs, so the shipment's old and
                                                    // new goods rows can both remain.
                                                    Funkce.ErrorLogZapisZaznam(2, "Chyba smazání zboží z databáze k zásilce " + shipment_num.ToString() + "!" + System.Environment.NewLine + ex.Message);
                                                }



                                                // If SelectNodes threw above, xnList_zbozi_zasilky
                                                // is null. Iterating it throws, and the outer catch
                                                // then stops the whole shipment loop.
                                                foreach (XmlNode xmlNode_zbozi_zasilky in xnList_zbozi_zasilky)
                                                {
                                                    try
                                                    {
                                                        int rank = 0;
                                                        // A non-numeric RANK parses to 0 and is handled like
                                                        // a missing one.
                                                        if (xmlNode_zbozi_zasilky["RANK"] != null) { int.TryParse(xmlNode_zbozi_zasilky["RANK"].InnerText, out rank); }
                                                        // Goods with a missing or zero RANK are skipped and
                                                        // reported, because Rank drives the piece codes.
                                                        if (rank > 0)
                                                        {
                                                            int kusy = 0;
                                                            // KUSY sets how many piece codes are built below. A
                                                            // value of 0 or a missing KUSY produces no codes,
                                                            // but the goods row is still stored.
                                                            if (xmlNode_zbozi_zasilky["KUSY"] != null) { int.TryParse(xmlNode_zbozi_zasilky["KUSY"].InnerText, out kusy); }
                                                            string baleni = "";
                                                            if (xmlNode_zbozi_zasilky["BALENI"] != null) { baleni = xmlNode_zbozi_zasilky["BALENI"].InnerText; }
                                                            string nazev_zbozi = "";
                                                            if (xmlNode_zbozi_zasilky["NAZEV_ZBOZI"] != null) { nazev_zbozi = xmlNode_zbozi_zasilky["NAZEV_ZBOZI"].InnerText; }

                                                            float hmotnost = 0;
                                                            if ((xmlNode_zbozi_zasilky["HMOTNOST"]) != null && xmlNode_zbozi_zasilky["HMOTNOST"].InnerText != null && xmlNode_zbozi_zasilky["HMOTNOST"].InnerText != "")
                                                            {
                                                                hmotnost = Funkce.StringToFloat(xmlNode_zbozi_zasilky["HMOTNOST"].InnerText);
                                                            }

                                                            float objem = 0;
                                                            if ((xmlNode_zbozi_zasilky["OBJEM"]) != null && xmlNode_zbozi_zasilky["OBJEM"].InnerText != null && xmlNode_zbozi_zasilky["OBJEM"].InnerText != "")
                                                            {
                                                                objem = Funkce.StringToFloat(xmlNode_zbozi_zasilky["OBJEM"].InnerText);
                                                            }

                                                            float delka = 0;
                                                            if ((xmlNode_zbozi_zasilky["DELKA"]) != null && xmlNode_zbozi_zasilky["DELKA"].InnerText != null && xmlNode_zbozi_zasilky["DELKA"].InnerText != "")
                                                            {
                                                                delka = Funkce.StringToFloat(xmlNode_zbozi_zasilky["DELKA"].InnerText);
                                                            }

                                                            float sirka = 0;
                                                            if ((xmlNode_zbozi_zasilky["SIRKA"]) != null && xmlNode_zbozi_zasilky["SIRKA"].InnerText != null && xmlNode_zbozi_zasilky["SIRKA"].InnerText != "")
                                                            {
                                                                sirka = Funkce.StringToFloat(xmlNode_zbozi_zasilky["SIRKA"].InnerText);
                                                            }

                                                            float vyska = 0;
                                                            if ((xmlNode_zbozi_zasilky["VYSKA"]) != null && xmlNode_zbozi_zasilky["VYSKA"].InnerText != null && xmlNode_zbozi_zasilky["VYSKA"].InnerText != "")
                                                            {
                                                                vyska = Funkce.StringToFloat(xmlNode_zbozi_zasilky["VYSKA"].InnerText);
                                                            }

                                                            int vynos_do_patra = 0;
                                                            if ((xmlNode_zbozi_zasilky["VYNOS_DO_PATRA"]) != null && xmlNode_zbozi_zasilky["VYNOS_DO_PATRA"].InnerText != null && xmlNode_zbozi_zasilky["VYNOS_DO_PATRA"].InnerText != "")
                                                            {
                                                                // Any non-zero VYNOS_DO_PATRA, negative ones
                                                                // included, puts the 'VÝNOS' prefix in the summary
                                                                // below.
                                                                vynos_do_patra = Funkce.StringToInt(xmlNode_zbozi_zasilky["VYNOS_DO_PATRA"].InnerText);
                                                            }

                                                            // Vytvořím zboží zásilky a uložím do DB

                                                            ZasilkaZbozi zasilka_zbozi = new ZasilkaZbozi
                                                            {
                                                                ZboziID = ++GlobalVars.MaxIdZbozi,
                                                                ZasilkaID = ZasilkaID,
                                                                TransportID = ID_transportu,
                                                                Rank = rank,
                                                                Kusy = kusy,
                                                                Baleni = baleni,
                                                                Nazev_zbozi = nazev_zbozi,
                                                                Hmotnost = hmotnost,
                                                                Objem = objem,
                                                                Delka = delka,
                                                                Sirka = sirka,
                                                                Vyska = vyska,
                                                                Datum_p = System.DateTime.Now,
                                                                Vynos_do_patra = vynos_do_patra,
                                                            };
                                                            // Each goods row takes a fresh ID from
                                                            // GlobalVars.MaxIdZbozi, so re-imported goods never
                                                            // reuse the deleted rows' IDs. The row is added to
                                                            // the shared list on the UI thread before its
                                                            // database insert, so it stays in the list even if
                                                            // the insert fails.
                                                            this.RunOnUiThread(() => zasilkyZboziListAktualni.Add(zasilka_zbozi));

                                                            // Pro zobrazeni počtu a náhledu v detailu
                                                            for (int i2 = 1; i2 <= kusy; i2++)
                                                            {
                                                                // Each piece's code is the rank followed by the
                                                                // piece number, padded to two digits below 10.
                                                                // Example: rank 3 with 2 pieces gives '301^302^'.
                                                                // Rank 3 with 12 pieces gives '301^' to '309^' and
                                                                // then '310^311^312^'. Piece numbers of 100 or more
                                                                // give three digits, so code length is not fixed.
                                                                if (i2 < 10)
                                                                {
                                                                    ZboziItemsy = ZboziItemsy + rank.ToString() + "0" + i2.ToString() + "^";
                                                                }
                                                                else
                                                                {
                                                                    ZboziItemsy = ZboziItemsy + rank.ToString() + i2.ToString() + "^";
                                                                }
                                                            }
                                                            if (vynos_do_patra == 0)
                                                            {
                                                                // One "^"-terminated entry per goods row. Example: 2
                                                                // pieces of "PAL" gives "2 PAL^", or "VÝNOS 2 PAL^"
                                                                // when the row needs carrying to a floor.
                                                                ZboziSumarne = ZboziSumarne + kusy.ToString() + " " + baleni + "^";
                                                            }
                                                            else
                                                            {
                                                                ZboziSumarne = ZboziSumarne + "VÝNOS " + kusy.ToString() + " " + baleni + "^";
                                                            }

                                                            // vytvořím nové zboži do tabulky ZasilkaZbozi
                                                            try
                                                            {
                                                                lock (GlobalVars.CollisionLock)
                                                                {
                                                                    GlobalVars.Databaze.Insert(zasilka_zbozi);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                this.RunOnUiThread(() =>
                                                                    Toast.MakeText(this, "Chyba zápisu zboží zásilky " + shipment_num.ToString() + " do místní databáze!" + System.Environment.NewLine + ex.Message, ToastLength.Long).Show()
                                                                );
                                                                Funkce.ErrorLogZapisZaznam(1, "Chyba zboží zásilky " + shipment_num.ToString() + " do místní databáze: " + ex.Message);
                                                            }


                                                        }
                                                        else
                                                        {
                                                            // Goods skipped for a zero RANK add nothing to
                                                            // ZboziSumarne or ZboziItemsy, so the shipment's
                                                            // summaries cover only goods with a positive RANK.
                                                            this.RunOnUiThread(() =>
                                                                    Toast.MakeText(this, "Údaje o zboží zásilky " + shipment_num.ToString() + " jsou prázdné, zboží nebylo vytvořeno!", ToastLength.Long).Show()
                                                            );
                                                            Funkce.ErrorLogZapisZaznam(1, "Údaje o zboží zásilky " + shipment_num.ToString() + " jsou prázdné, zboží nebylo vytvořeno!");
                                                        }

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        this.RunOnUiThread(() =>
                                                        {
                                                            Toast.MakeText(this, "Chyba nahrání údajů o zboží z XML: " + ex.Message, ToastLength.Long).Show();
                                                            // An exception in one goods row clears the on-screen
                                                            // lists and stops reading this shipment's remaining
                                                            // goods. The shipment itself is still updated or
                                                            // inserted below, with the summaries built up to
                                                            // that point.
                                                            zasilkyListAktualni.Clear();
                                                            zasilkyZboziListAktualni.Clear();
                                                            zasilkaAdapter.NotifyDataSetChanged();
                                                        });
                                                        Funkce.ErrorLogZapisZaznam(1, "Chyba nahrání údajů o zboží z XML: " + ex.Message);
                                                        break;
                                                    }

                                                }

                                            } // END NAČTI ZBOZI SOUPISKY

                                            // Načtu počet fotek k zásilce z databáze fotek
                                            int pocetFotekZasilky = 0;
                                            try
                                            {
                                                lock (GlobalVars.CollisionLock)
                                                {
                                                    // The count comes from the separate photo database
                                                    // GlobalVars.DatabazeFoto, keyed by the same
                                                    // ZasilkaID and list ID. A shipment that keeps its
                                                    // ZasilkaID therefore keeps its photo count across
                                                    // downloads.
                                                    pocetFotekZasilky = GlobalVars.DatabazeFoto.ExecuteScalar<int>("Select count(*) From ZasilkaFoto where ZasilkaID=? and TransportID=?", ZasilkaID, ID_transportu);
                                                }
                                            }
                                            catch
                                            {
                                                // If counting photos fails, the photo counter is
                                                // reset, and the shipment is stored with 0 photos.
                                                GlobalVars.MaxIdZasilkaFoto = 0;
                                            }

                                            // UPDATE ZASÍLEK DANÉ SOUPISKY
                                            if (zasilka_existuje_v_databazi == true)
                                            {
                                                // zjistím aktuální stav dat zásilky, jestli je stejný i adresa jako pomocná zásilka z XML


                                                if (zasilka_db.Street != street || zasilka_db.Postcode != postcode || zasilka_db.City != city || zasilka_db.Country != country || zasilka_db.Longitude == 0 || zasilka_db.Latitude == 0)
                                                {
                                                    // The comparison runs before the fields are
                                                    // overwritten below, because it compares the stored
                                                    // address with the one from the XML. A missing
                                                    // stored coordinate (0) also marks the address as
                                                    // changed, even when the text is identical.
                                                    adresa_zmenena = true;
                                                }
                                                else
                                                {
                                                    adresa_zmenena = false;
                                                }

                                                // A stored order is kept. Only a shipment with no
                                                // order yet (0) takes its position i in the XML.
                                                if (zasilka_db.Poradi == 0) { zasilka_db.Poradi = i; }

                                                zasilka_db.Externi_barcode = externi_barcode;
                                                zasilka_db.Centre_origin = centre_origin;
                                                zasilka_db.Centre_from = centre_from;
                                                zasilka_db.Centre_to = centre_to;
                                                zasilka_db.Modul = modul;
                                                zasilka_db.Total_colli = total_colli;
                                                zasilka_db.Total_weight = total_weight;
                                                zasilka_db.Total_volume = total_volume;
                                                zasilka_db.Name = name;
                                                zasilka_db.Street = street;
                                                zasilka_db.Postcode = postcode;
                                                zasilka_db.City = city;
                                                zasilka_db.Country = country;
                                                zasilka_db.Contact_per = contact_per;
                                                zasilka_db.Contact_tel = contact_tel;
                                                zasilka_db.Contact_email = contact_email;
                                                zasilka_db.Poznamka_cas = poznamka_cas;
                                                zasilka_db.Prijem_datum_dodrzet = prijem_datum_dodrzet_bool;

                                                // XML coordinates only fill empty stored ones;
                                                // existing coordinates are never overwritten. Only
                                                // values above 0 are accepted, so negative latitudes
                                                // or longitudes are ignored.
                                                if (gps_adresa_lat_double > 0 && zasilka_db.Latitude == 0)
                                                {
                                                    zasilka_db.Latitude = gps_adresa_lat_double;
                                                }
                                                if (gps_adresa_lng_double > 0 && zasilka_db.Longitude == 0)
                                                {
                                                    zasilka_db.Longitude = gps_adresa_lng_double;
                                                }

                                                zasilka_db.Opposite_Name = opposite_name;
                                                zasilka_db.Opposite_Street = opposite_street;
                                                zasilka_db.Opposite_Postcode = opposite_postcode;
                                                zasilka_db.Opposite_City = opposite_city;
                                                zasilka_db.Opposite_Country = opposite_country;
                                                zasilka_db.Opposite_Contact_per = opposite_contact_per;
                                                zasilka_db.Opposite_Contact_tel = opposite_contact_tel;
                                                zasilka_db.Opposite_Contact_email = opposite_contact_email;
                                                zasilka_db.Deliv_date = deliv_date;
                                                zasilka_db.Note = note;
                                                zasilka_db.Dobirka = dobirka;
                                                zasilka_db.Prepravne = prepravne;
                                                zasilka_db.Svoz_rozvoz = svoz_rozvoz;
                                                zasilka_db.Memo = memo;

                                                zasilka_db.ZboziSumarne = ZboziSumarne;
                                                zasilka_db.ZboziItemsy = ZboziItemsy;
                                                zasilka_db.Datum_p = Datum_p;
                                                zasilka_db.Grupa_cislo = 0; // zde se grupuje
                                                zasilka_db.Pocet_fotografii = pocetFotekZasilky;
                                                // An updated shipment always clears the newly-added
                                                // mark, so the mark lasts only until the next
                                                // download.
                                                zasilka_db.Zasilka_nove_pridana = false;
                                                zasilka_db.Text_firma_lower_bez_diakritiky = jmenoPrijemciBezDiakritikyVsechnoLower;
                                                zasilka_db.AdresaZmenenaPridana = adresa_zmenena;
                                                // Setting 1 here is what keeps an updated shipment
                                                // out of the removed-shipment check in the
                                                // continuation.
                                                zasilka_db.AdresaAktualneStazenaWWWtyp = 1;
                                                // platba_kartou already includes the stored
                                                // card-payment flag from the lookup above.
                                                zasilka_db.Platba_kartou_csob = platba_kartou;

                                                // Novy 07/2020 
                                                zasilka_db.Poskozena_zasilka = poskozena_zasilka;
                                                zasilka_db.Nedorucovat_poskozenou_zasilku = nedorucovat_poskozenou_zasilku;
                                                zasilka_db.Vynos_do_patra_podlazi = vynos_do_patra_podlazi;
                                                // Novy 07/2020 end

                                                try
                                                {
                                                    lock (GlobalVars.CollisionLock)
                                                    {
                                                        // A failed update leaves the row at the 0 written by
                                                        // the reset before the task, so this shipment is
                                                        // then reported as removed.
                                                        GlobalVars.Databaze.Update(zasilka_db);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    this.RunOnUiThread(() =>
                                                        Toast.MakeText(this, "Chyba aktualizace údajů zásilky " + shipment_num.ToString() + " v místní databázi: " + ex.Message, ToastLength.Long).Show()
                                                    );
                                                    Funkce.ErrorLogZapisZaznam(2, "Chyba aktualizace údajů zásilky " + shipment_num.ToString() + " v místní databázi: " + ex.Message);
                                                }
                                            } // END UPDATE ZASÍLEK DANÉ SOUPISKY
                                            else // VYTVOŘENÍ NOVYCH ZÁSILEK 
                                            {
                                                bool notifikovat_zasilky_na_update = false;
                                                // A shipment counts as newly added only when the
                                                // list already existed locally. On the first
                                                // download of a list, every shipment is new, and
                                                // none are announced.
                                                if (transport_existuje_v_databazi)
                                                {
                                                    notifikovat_zasilky_na_update = true;
                                                    pocet_nove_pridanych_zasilek++;

                                                    // Each added shipment contributes two lines, its
                                                    // number and then the recipient name indented by
                                                    // three spaces. Together they form the message of
                                                    // the added-shipments dialog.
                                                    nove_pridane_zasilky_text = nove_pridane_zasilky_text + shipment_num.ToString() + System.Environment.NewLine + "   " + name + System.Environment.NewLine;
                                                    // Only shipments with damage level 2 and a
                                                    // do-not-deliver flag above 0 go into the warning
                                                    // dialog. This applies only to shipments added to an
                                                    // existing list, not to updated ones.
                                                    if (poskozena_zasilka == 2 && nedorucovat_poskozenou_zasilku > 0)
                                                    {
                                                        nedorucovat_nove_pridane_zasilky = nedorucovat_nove_pridane_zasilky + shipment_num.ToString() + System.Environment.NewLine + "   " + name + System.Environment.NewLine;
                                                    }
                                                }
                                                else
                                                {
                                                    notifikovat_zasilky_na_update = false;
                                                }

                                                // A new shipment takes the XML coordinates as they
                                                // are, 0 included, and is always marked as having a
                                                // changed address. An update instead compares
                                                // against the stored address.
                                                zasilka_db = new Zasilka
                                                {
                                                    ZasilkaID = ZasilkaID,
                                                    Poradi = i,
                                                    TransportID = ID_transportu, // sloupec c.2
                                                    Rok = rok,//3
                                                    Pobocka = pobocka,//4
                                                    Zasilka_cislo = zasilka_cislo,//5
                                                    Shipment_num = shipment_num,
                                                    Externi_barcode = externi_barcode,
                                                    Centre_origin = centre_origin,
                                                    Centre_from = centre_from,
                                                    Centre_to = centre_to,
                                                    Modul = modul,
                                                    Total_colli = total_colli,
                                                    Total_weight = total_weight,
                                                    Total_volume = total_volume,
                                                    Name = name,
                                                    Street = street,
                                                    Postcode = postcode,
                                                    City = city,
                                                    Country = country,
                                                    Contact_per = contact_per,
                                                    Contact_tel = contact_tel,
                                                    Contact_email = contact_email,
                                                    Poznamka_cas = poznamka_cas,
                                                    Prijem_datum_dodrzet = prijem_datum_dodrzet_bool,
                                                    Latitude = gps_adresa_lat_double,
                                                    Longitude = gps_adresa_lng_double,
                                                    Opposite_Name = opposite_name,
                                                    Opposite_Street = opposite_street,
                                                    Opposite_Postcode = opposite_postcode,
                                                    Opposite_City = opposite_city,
                                                    Opposite_Country = opposite_country,
                                                    Opposite_Contact_per = opposite_contact_per,
                                                    Opposite_Contact_tel = opposite_contact_tel,
                                                    Opposite_Contact_email = opposite_contact_email,
                                                    Deliv_date = deliv_date,
                                                    Note = note,
                                                    Dobirka = dobirka,
                                                    Prepravne = prepravne,
                                                    Svoz_rozvoz = svoz_rozvoz,
                                                    Memo = memo,
                                                    ZboziSumarne = ZboziSumarne,
                                                    ZboziItemsy = ZboziItemsy,
                                                    TypAkce = TypAkce,
                                                    Datum_p = Datum_p,
                                                    Stredisko_velralor = GlobalVars.Stredisko_velralor,
                                                    Grupa_cislo = 0,// zde se grupuje
                                                    Pocet_fotografii = pocetFotekZasilky,
                                                    Zasilka_nove_pridana = notifikovat_zasilky_na_update,
                                                    Text_firma_lower_bez_diakritiky = jmenoPrijemciBezDiakritikyVsechnoLower,
                                                    AdresaZmenenaPridana = true,
                                                    AdresaAktualneStazenaWWWtyp = 1,
                                                    Platba_kartou_csob = platba_kartou,

                                                    // novy 07/2020
                                                    Poskozena_zasilka = poskozena_zasilka,
                                                    Nedorucovat_poskozenou_zasilku = nedorucovat_poskozenou_zasilku,
                                                    Vynos_do_patra_podlazi = vynos_do_patra_podlazi
                                                    // end

                                                };

                                                // vytvořím novou zásilku
                                                try
                                                {
                                                    lock (GlobalVars.CollisionLock)
                                                    {
                                                        GlobalVars.Databaze.Insert(zasilka_db);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failed insert only shows a toast. The shipment
                                                    // then has no row, so it appears neither in the list
                                                    // nor in the removed-shipment check.
                                                    this.RunOnUiThread(() =>
                                                        Toast.MakeText(this, "Chyba zápisu nové zásilky " + shipment_num.ToString() + " do místní databáze!" + System.Environment.NewLine + ex.Message, ToastLength.Long).Show()
                                                    );
                                                    Funkce.ErrorLogZapisZaznam(2, "Chyba zápisu nové zásilky " + shipment_num.ToString() + "  do místní databáze: " + ex.Message);
                                                }

                                            } // END VYTVOŘENÍ NOVÝCH ZÁSILEK


                                        }
                                        else
                                        {
                                            // A shipment without ROK, POBOCKA, ZASILKA or
                                            // SHIPMENT_NUM ends processing of all the following
                                            // shipments, not just this one.
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        this.RunOnUiThread(() =>
                                        {
                                            Toast.MakeText(this, "Chyba nahrání údajů o soupisce z XML: " + ex.Message, ToastLength.Long).Show();
                                            zasilkyListAktualni.Clear();
                                            zasilkyZboziListAktualni.Clear();
                                            zasilkaAdapter.NotifyDataSetChanged();
                                        });
                                        Funkce.ErrorLogZapisZaznam(1, "Chyba nahrání údajů o soupisce z XML: " + ex.Message);
                                        // Any exception in one shipment clears the on-screen lists
                                        // and stops the loop. Shipments already written to the
                                        // database remain.
                                        break;
                                    }
                                }
                                // END ZPRACOVAT ZÁSILKY


                                Zasilky_transportu_grupnout_do_skupiny_podle_nazvu_firmy_a_ulozit_do_dtb(GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_velralor);
                            })
                           .ContinueWith(task =>
                           {
                               // ContinueWith without options runs however the task ends, so the
                               // refresh and dialogs below also happen if the task threw, for
                               // example from the grouping call.
                               // TaskScheduler.FromCurrentSynchronizationContext needs a
                               // synchronization context on the thread that builds the
                               // continuation; without one it throws, and the outer catch receives
                               // that exception.
                               Funkce.ErrorLogZapisZaznam(0, "Z XML zakutalizovány zásilky soupisky...");

                               this.RunOnUiThread(() =>
                               {
                                   // The list view is refreshed only here, after the task has
                                   // ended. Until then, the lists emptied before the task stay
                                   // empty on screen, apart from goods already added to
                                   // zasilkyZboziListAktualni.
                                   this.Zaktualizovat_zasilky_listview("");

                                   // Scanner set-up runs only after the list has loaded, and only
                                   // on the devices this flag selects.
                                   if (GlobalVars.Zarizeni_je_zebra)
                                   {

                                       // The Zebra scanner is initialised only on Zebra devices
                                       // where it is not active yet.
                                       if (GlobalVars.ZebraSkennerAktivni == false)
                                       {
                                           if (GlobalVars.Zarizeni_je_zebra && zebra_sken_trida != null)
                                           {
                                               zebra_sken_trida.Zebra_InitScanner();
                                           }
                                       }
                                   }
                                   // This flag is set on every device after each finished import,
                                   // whether or not the scanner was initialised above.
                                   GlobalVars.ZebraSkennerChciInicializovat = true;

                                   // The added-shipments, do-not-deliver and removed-shipments
                                   // dialogs are each shown without waiting for the one before, so
                                   // several can be open at once.
                                   if (pocet_nove_pridanych_zasilek > 0)
                                   {
                                       new AlertDialog.Builder(this).SetTitle("NOVĚ PŘIDANÉ ZÁSILKY: " + pocet_nove_pridanych_zasilek.ToString()).SetMessage(nove_pridane_zasilky_text).SetPositiveButton("OK", (senderAlert, args) =>
                                       {
                                           return;
                                       }).Show();
                                   }

                                   // This text is filled only for shipments added to a list that
                                   // already existed, so this dialog never appears on a list's
                                   // first download.
                                   if (nedorucovat_nove_pridane_zasilky != "")
                                   {
                                       new AlertDialog.Builder(this).SetTitle("NEDORUČOVAT POŠKOZENÉ ZÁSILKY!").SetMessage("Zákazník si nepřeje dodat zásilku, která je poškozená - NEROZVÁŽET!" + System.Environment.NewLine + "Prosím prověřte její stav a DOHODNĚTE SE S DISPEČINKEM a odesílacím střediskem!" + System.Environment.NewLine + System.Environment.NewLine + nedorucovat_nove_pridane_zasilky).SetPositiveButton("OK", (senderAlert, args) =>
                                       {
                                           return;
                                       }).Show();
                                   }




                                    // NOVY 07/2020 - SMAZÁNÍ VYJETÝCH ZÁSILEK
                                    // tyto zásilky v tomto stavu jsou (typ -1), tudíž se asi nestahly při nahrání XML zásilek z www
                                    List<Zasilka> zasilky = new List<Zasilka>();
                                   // Example: a list stores shipments A, B and C, but the download
                                   // holds only A and B. The task sets A and B to 1 and C stays at
                                   // 0, so C is listed here and set to -1. A later download
                                   // without C finds nothing at 0 and shows no dialog.
                                   string shipment_numSmazanych = "";
                                   try
                                   {
                                       lock (GlobalVars.CollisionLock)
                                       {
                                           // Rows still at 0 here were reset before the import and
                                           // were not in this download, so they are marked -1 and
                                           // listed as removed. Rows already at -1 do not match
                                           // again, so each removed shipment is announced once.
                                           zasilky = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where TransportID=? and Stredisko_velralor=? and AdresaAktualneStazenaWWWtyp=0  order by Shipment_num;", GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_velralor);
                                       }
                                   }
                                   catch (Exception ex)
                                   {
                                       // If the query fails, zasilky stays empty, and no shipment
                                       // is marked or reported as removed.
                                       Funkce.ShowToast("Chyba selectu nestažených zásilek z WWW z místní databáze!!!" + System.Environment.NewLine + ex.Message, false);
                                       Funkce.ErrorLogZapisZaznam(2, "Chyba selectu nestažených zásilek z WWW z místní databáze: " + ex.Message);

                                   }

                                   if (zasilky.Count > 0)
                                   {
                                       foreach (Zasilka zasilka_smazana in zasilky)
                                       {
                                           // Each removed shipment adds its number, then a line
                                           // with recipient name and city in parentheses.
                                           shipment_numSmazanych = shipment_numSmazanych + zasilka_smazana.Shipment_num.ToString() + System.Environment.NewLine + " (" + zasilka_smazana.Name + ", " + zasilka_smazana.City + ")" + System.Environment.NewLine;
                                           // The object is changed before it is written. If the
                                           // write fails, the row stays at 0 in the database, and
                                           // the shipment is reported again after the next
                                           // download.
                                           zasilka_smazana.AdresaAktualneStazenaWWWtyp = -1;
                                           try
                                           {
                                               lock (GlobalVars.CollisionLock)
                                               {
                                                   GlobalVars.Databaze.Update(zasilka_smazana);
                                               }
                                           }
                                           catch (Exception ex)
                                           {
                                               Funkce.ShowToast("Nepodařilo se aktualizovat AdresaAktualneStazenaWWWtyp zásilky v databázi!!!" + System.Environment.NewLine + ex.Message, false);
                                               Funkce.ErrorLogZapisZaznam(2, "Nepodařilo se aktualizovat AdresaAktualneStazenaWWWtyp zásilky v databázi: " + ex.Message);

                                           }

                                       }

                                       if (shipment_numSmazanych.Trim() != "")
                                       {
                                           // The title count is the number of rows found at 0,
                                           // including any whose change to -1 failed to save.
                                           new AlertDialog.Builder(this).SetTitle("NOVĚ ODEBRANÉ ZÁSILKY: " + zasilky.Count.ToString()).SetMessage(shipment_numSmazanych).SetPositiveButton("OK", (senderAlert, args) =>
                                           {
                                               return;
                                           }).Show();
                                       }
                                   }
                                   // END NOVY 07/2020

                               });
                           }, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        else if (xnList_shipmenty == null)
                        {
                            // Reached only when SelectNodes threw for the SHIPMENT path. The flags
                            // of existing shipments are not reset in this case, so nothing is
                            // reported as removed.
                            Toast.MakeText(this, "XML data zásilek jsou prázdná...", ToastLength.Long).Show();
                            Funkce.ErrorLogZapisZaznam(0, "XML data zásilek jsou prázdná...");
                        }

                        // skryji progres bar soupisky
                        RunOnUiThread(() =>
                        {
                            // This runs right after the task is started, not when it ends. The
                            // continuation does not change the progress bar.
                            progressBar_main.Visibility = Android.Views.ViewStates.Gone;
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                // Only exceptions from the synchronous part reach here, including one thrown while
                // the continuation is being set up.
                Funkce.ShowToast("Chyba WwwClient_NahrajXmlDataSoupiskyCompleted!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba WwwClient_NahrajXmlDataSoupiskyCompleted!" + System.Environment.NewLine + ex.Message);
            }
        }
        #endregion
    }
}
