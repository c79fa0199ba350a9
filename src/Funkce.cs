/*
 * Queued records in the local SQLite database are batched, mostly as caret-separated fields ending
 * in '$', and posted to scripts under GlobalVars.WWW_adresa_VELRALOR_domena. Rows are marked sent
 * or deleted only once the reply reports success. The CSOB, GPS, ErrorLog and GoodsChange senders
 * each set a GlobalVars.AktualneOdesilam_* flag that blocks overlapping runs. That flag must be
 * cleared on every exit path, including inside asynchronous WebClient completion handlers, while
 * photos track progress in a per-row status. Database calls run under
 * lock(GlobalVars.CollisionLock), and ShowToast posts to the main looper so background callbacks
 * can use it. Barcode, geocoding, bitmap, number, preference and cipher helpers are also here.
 */
using System.Linq;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net.Wifi;
using Android.Preferences;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V4.Graphics;
using Android.Util;
using Android.Widget;
using Java.Util;
using Com.Symbol.Emdk.Barcode;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Runtime;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;


namespace Spedice
{
    /// <summary>
    /// Purely static class. Shared state lives in GlobalVars, apart from the two private fields
    /// used by the GPS and photo senders and the two events. GlobalVars.Databaze,
    /// GlobalVars.DatabazeFoto, the domain string and the timers must be set up before these
    /// methods are called.
    /// </summary>
    class Funkce
    {
        /// <summary>
        /// event handler pro zobrazení alertDialogu ve třídě Funkce
        /// </summary>
        internal static event EventHandler<TAlertDialog> AlertDialogMainActivity;

        #region WWW procedury pro odeslání dat

        #region FUNKCE CSOB ÚČTENKY

        /// <summary>
        /// Provede funkci zjištění, zda jsou v seznamu akcí v databázi Sqlite nějaké neprovedené akce a pokud ano, provede si odeslání
        /// </summary>
        internal static void Proved_webovou_akci_CSOB_uctenky()
        {
            // In test mode nothing is read or sent and the sending flag is not touched, so
            // receipts stay unsent until GlobalVars.Neodesilat_data is false.
            if (GlobalVars.Neodesilat_data)
            {
                ShowToast("POZOR TESTOVACÍ REŽIM - DATA CSOB ÚČTENKY NEJSOU ODESÍLÁNA!!! " +
                    "KONTAKTUJTE VÝVOJÁŘE PRO VYDÁNÍ NOVÉ VERZE PROGRAMU!!!", false);
                return;
            }

            // Reentrancy guard: a call made while an earlier run is still waiting for its upload
            // does nothing. Every branch that ends a run, including the asynchronous completion
            // handler, clears the flag. A new exit path that forgets to clear it blocks all
            // further receipt sending.
            if (!GlobalVars.AktualneOdesilam_CSOB_uctenky)
            {
                GlobalVars.AktualneOdesilam_CSOB_uctenky = true;

                if (GlobalVars.LogovatTimery)
                {
                    ErrorLogZapisZaznam(3, "Provádění funkce odeslání CSOB účtenky na server...");
                }

                List<CSOB_uctenka_trida> seznam_csob_uctenek = new List<CSOB_uctenka_trida>();

                // This try covers the query and the loop that starts the uploads. Failures inside
                // the completion handler are handled in the handler itself, not by this catch.
                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        lock (GlobalVars.CollisionLock)
                        {
                            // The parameter false selects receipts not yet acknowledged by the
                            // server, in ascending ID_zaznamu order.
                            seznam_csob_uctenek = GlobalVars.Databaze.Query<CSOB_uctenka_trida>("Select * From CSOB_uctenka_trida where OdeslanoWWW=?  " +
                                "order by ID_zaznamu", false);
                        }
                    }

                    // Nothing to send: the guard is released here because no completion handler
                    // will run.
                    if (seznam_csob_uctenek.Count == 0)
                    {
                        GlobalVars.AktualneOdesilam_CSOB_uctenky = false;

                        if (GlobalVars.ZobrazovatToasty && GlobalVars.LogovatTimery)
                        {
                            ShowToast("Není žádná neprovedená akce CSOB úctenka k odeslání...");
                        }
                    }
                    else
                    {
                        // Each receipt gets its own WebClient and asynchronous upload. The loop
                        // does not wait for replies, so several uploads can be in flight at once,
                        // and each completion handler clears the shared flag.
                        foreach (CSOB_uctenka_trida akce in seznam_csob_uctenek)
                        {
                            // Receipts without a positive Shipment_num are not posted and stay
                            // unsent; the else branch only releases the guard for them.
                            if (akce.Shipment_num > 0)
                            {
                                // The endpoint is rebuilt for each receipt from the current
                                // domain, so a switch made by
                                // WWW_adresa_VELRALOR_https_http_otestujNastav applies from the
                                // next receipt on.
                                string wwwAdresaString = GlobalVars.WWW_adresa_VELRALOR_domena + "/procedure/pda_uctenka.php";
                                WebClient objWebClient = new WebClient { Encoding = System.Text.Encoding.UTF8 };
                                Uri adresa = new Uri(wwwAdresaString);

                                // Form fields for the receipt. Null Soupiska_pd and Auth_code are
                                // sent as empty strings, so every value in the collection is a
                                // string.
                                NameValueCollection postData = new NameValueCollection
                                {
                                    { "rok", akce.Rok_shipment.ToString() },
                                    { "pobocka_cislo", akce.Pobocka_shipment.ToString() } ,
                                    { "stredisko_velralor", akce.Stredisko_velralor } ,
                                    { "shipment_num", akce.Shipment_num.ToString() } ,
                                    { "castka_kc", akce.Castka_kc.ToString() } ,
                                    { "terminal_id", akce.Terminal_id } ,
                                    { "telefon", akce.Telefon } ,
                                    { "email", akce.Email } ,
                                    { "id_ridic", akce.ID_ridic.ToString() } ,
                                    { "soupiska_rok", akce.Soupiska_rok.ToString() } ,
                                    { "soupiska_pobocka", akce.Soupiska_pobocka.ToString() } ,
                                    { "soupiska_pd", akce.Soupiska_pd == null ? "" : akce.Soupiska_pd } ,
                                    { "soupiska_mesic", akce.Soupiska_mesic.ToString() } ,
                                    { "soupiska_cislo", akce.Soupiska_cislo.ToString() } ,
                                    { "text_uctenka", akce.Text_uctenka },
                                    { "auth_code", akce.Auth_code == null ? "" : akce.Auth_code },
                                    { "typ_transakce", akce.Typ_transakce.ToString() == null ? "" : akce.Typ_transakce.ToString() } ,
                                };

                                try
                                {
                                    // Runs once when this receipt's upload finishes, successfully
                                    // or not. It captures akce, so the database update below
                                    // targets this loop iteration's receipt; ShowToast is used
                                    // because it posts to the main looper whatever thread raises
                                    // the event.
                                    objWebClient.UploadValuesCompleted += (sender, vysledek_www) =>
                                    {
                                        // Transport failures are classified by substrings of the
                                        // exception message. Connectivity problems get a quiet log
                                        // entry, a TrustFailure with "Authentication failed"
                                        // restarts host detection, and anything else is logged as
                                        // an error. In all three cases the receipt stays unsent
                                        // for a later run.
                                        if (vysledek_www.Error != null)
                                        {
                                            if (vysledek_www.Error.Message.Contains("Network is unreachable")
                                                || vysledek_www.Error.Message.Contains("NameResolutionFailure")
                                                || vysledek_www.Error.Message.Contains("Connection refused")
                                                || vysledek_www.Error.Message.Contains("Connection timed out")//Signaled when a request takes to long to process and is aborted.
                                                || vysledek_www.Error.Message.Contains("The operation has timed out")//Signaled when a socket connection attempt takes too long to process and is aborted.
                                                || vysledek_www.Error.Message.Contains("ReceiveFailure")
                                                || vysledek_www.Error.Message.Contains("Network subsystem is down")
                                                || vysledek_www.Error.Message.Contains("No route to host"))
                                            {
                                                // Connectivity failures are logged at type 0. By
                                                // default Proved_webovou_akci_ErrorLog uploads only
                                                // types 1 and 3, so these entries stay local unless
                                                // GlobalVars.ErrorLog_odesilatVse is set.
                                                ErrorLogZapisZaznam(0, "CHYBA internetu WWW CSOB účtenka: " + vysledek_www.Error.Message);

                                                if (GlobalVars.ZobrazovatToasty)
                                                {
                                                    ShowToast("Není připojení na internet. CSOB účtenka nebyla odeslána.");
                                                }
                                            }
                                            else if (vysledek_www.Error.Message.Contains("TrustFailure")
                                                && vysledek_www.Error.Message.Contains("Authentication failed"))
                                            {
                                                // The certificate failure is logged as an error
                                                // together with the endpoint. The toast below is
                                                // shown even when GlobalVars.ZobrazovatToasty is
                                                // off.
                                                ErrorLogZapisZaznam(1, "CHYBA certifikátu webu při odeslání ČSOB účtenky!" + System.Environment.NewLine +
                                                    wwwAdresaString + System.Environment.NewLine + vysledek_www.Error.Message);
                                                ShowToast("CHYBA certifikátu webu!" + System.Environment.NewLine + vysledek_www.Error.Message);

                                                //nastavení adresy http nebo https na funkční
                                                WWW_adresa_VELRALOR_https_http_otestujNastav();

                                            }
                                            else
                                            {
                                                ErrorLogZapisZaznam(1, "CHYBA WWW CSOB účtenka: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + vysledek_www.Error.Message);
                                                if (GlobalVars.ZobrazovatToasty)
                                                {
                                                    ShowToast("CHYBA WWW CSOB účtenka!" + System.Environment.NewLine + vysledek_www.Error.Message);
                                                }
                                            }
                                            // The guard is released before the early return so a
                                            // later call can retry this receipt.
                                            GlobalVars.AktualneOdesilam_CSOB_uctenky = false;
                                            return;
                                        }

                                        if (vysledek_www != null)
                                        {
                                            if (vysledek_www.Result.ToString() != "")
                                            {
                                                // The body is decoded as UTF-8 first. The platform
                                                // default encoding and then ASCII are tried only
                                                // when the previous attempt produced an empty
                                                // string.
                                                string vystup = "";
                                                try
                                                {
                                                    vystup = System.Text.Encoding.UTF8.GetString(vysledek_www.Result);
                                                }
                                                catch (WebException exwww)
                                                {
                                                    ShowToast("Chyba získání výsledku WWW CSOB účtenka v kódování UTF8!" + System.Environment.NewLine + exwww.Message, false);
                                                    ErrorLogZapisZaznam(1, "Chyba získání výsledku WWW CSOB účtenka v kódování UTF8: " + System.Environment.NewLine
                                                        + wwwAdresaString + System.Environment.NewLine + exwww.Message);

                                                    if (GlobalVars.ZobrazovatToasty)
                                                    {
                                                        // The event is invoked directly with
                                                        // Application.Context as sender, so a subscriber
                                                        // must be attached whenever
                                                        // GlobalVars.ZobrazovatToasty is true.
                                                        AlertDialogMainActivity(Application.Context, new TAlertDialog("CHYBA ODESÍLÁNÍ ÚČTENKY", "Chyba získání výsledku WWW CSOB účtenka v kódování UTF8!" +
                                                            System.Environment.NewLine + exwww.Message, "", "", ""));
                                                    }
                                                }

                                                if (vystup == "")
                                                {
                                                    try
                                                    {
                                                        vystup = System.Text.Encoding.Default.GetString(vysledek_www.Result);
                                                    }
                                                    catch (WebException exwww)
                                                    {
                                                        ShowToast("Chyba získání výsledku WWW CSOB účtenka v kódování default!" + System.Environment.NewLine + exwww.Message, false);
                                                        ErrorLogZapisZaznam(1, "Chyba získání výsledku WWW CSOB účtenka v kódování default: " + System.Environment.NewLine
                                                            + wwwAdresaString + System.Environment.NewLine + exwww.Message);

                                                        if (GlobalVars.ZobrazovatToasty)
                                                        {
                                                            AlertDialogMainActivity(Application.Context, new TAlertDialog("CHYBA ODESÍLÁNÍ ÚČTENKY", "Chyba získání výsledku WWW CSOB účtenka v kódování default!" +
                                                                System.Environment.NewLine + exwww.Message, "", "", ""));
                                                        }
                                                    }
                                                }

                                                if (vystup == "")
                                                {
                                                    try
                                                    {
                                                        vystup = System.Text.Encoding.ASCII.GetString(vysledek_www.Result);
                                                    }
                                                    catch (WebException exwww)
                                                    {
                                                        ShowToast("Chyba získání výsledku WWW CSOB účtenka v kódování ASCII!" + System.Environment.NewLine + exwww.Message, false);
                                                        ErrorLogZapisZaznam(1, "Chyba získání výsledku WWW CSOB účtenka v kódování ASCII: " + System.Environment.NewLine
                                                           + wwwAdresaString + System.Environment.NewLine + exwww.Message);

                                                        if (GlobalVars.ZobrazovatToasty)
                                                        {
                                                            AlertDialogMainActivity(Application.Context, new TAlertDialog("CHYBA ODESÍLÁNÍ ÚČTENKY", "Chyba získání výsledku WWW CSOB účtenka v kódování ASCII!" +
                                                                System.Environment.NewLine + exwww.Message, "", "", ""));
                                                        }
                                                    }
                                                }

                                                // An empty reply after all decoding attempts leaves
                                                // the receipt unsent and is logged at type 0.
                                                if ((vystup == null) || (vystup == ""))
                                                {
                                                    ShowToast("Chyba! Prázdný výsledek WWW CSOB účtenka...");
                                                    ErrorLogZapisZaznam(0, "Chyba! Prázdný výsledek WWW CSOB účtenka...");
                                                }
                                                else
                                                {
                                                    // The server answers with text markers for a
                                                    // temporarily unavailable service, a rejected client
                                                    // IP address or an exceeded communication limit.
                                                    // They are matched in upper case, and in each case
                                                    // the receipt stays unsent.
                                                    if (vystup.ToUpper().Contains("SLUZBA JE DOCASNE NEDOSTUPNA"))
                                                    {
                                                        ShowToast("Nelze odeslat účtenku ČSOB - webová služba je dočasně nedostupná.");
                                                        ErrorLogZapisZaznam(0, "Nelze odeslat účtenku ČSOB - webová služba je dočasně nedostupná.");
                                                    }
                                                    else if (vystup.ToUpper().Contains("SPATNA IP ADRESA"))
                                                    {
                                                        ShowToast("Nelze odeslat účtenku ČSOB - špatná IP adresa, kontaktujte IT podporu!");
                                                        ErrorLogZapisZaznam(0, "Nelze odeslat účtenku ČSOB - špatná IP adresa, kontaktujte IT podporu!");
                                                    }
                                                    else if (vystup.ToUpper().Contains("PREKROCEN LIMIT"))
                                                    {
                                                        ShowToast("Nelze odeslat účtenku ČSOB - překročen limit komunikace, kontaktujte IT podporu!"
                                                            + System.Environment.NewLine + vystup);
                                                        ErrorLogZapisZaznam(0, "Nelze odeslat účtenku ČSOB - překročen limit komunikace, kontaktujte IT podporu!" +
                                                            System.Environment.NewLine + vystup);
                                                    }
                                                    else
                                                    {
                                                        // Only a reply of exactly OK, ignoring surrounding
                                                        // whitespace and letter case, counts as accepted.
                                                        // Any other text falls to the else branch.
                                                        if (vystup.Trim().ToUpper() == "OK")
                                                        {
                                                            if (GlobalVars.ZobrazovatToasty)
                                                            {
                                                                // The success toast depends on
                                                                // GlobalVars.ZobrazovatToasty, while the log entry
                                                                // after the update is always written.
                                                                ShowToast("Provedeno úspěšně odeslání CSOB účtenka webových akcí k zásilce č. " + akce.Shipment_num.ToString());
                                                            }

                                                            try
                                                            {
                                                                lock (GlobalVars.CollisionLock)
                                                                {
                                                                    // Setting OdeslanoWWW to true removes the receipt
                                                                    // from the next query. If this update throws, the
                                                                    // row stays unsent and is posted again on the next
                                                                    // run although the server accepted it.
                                                                    GlobalVars.Databaze.Execute("Update CSOB_uctenka_trida set OdeslanoWWW=? where ID_zaznamu=?", true, akce.ID_zaznamu);
                                                                }

                                                                // Logged at type 0 only after the database update
                                                                // succeeded.
                                                                ErrorLogZapisZaznam(0, "Odeslána účtenka ID " + akce.ID_zaznamu.ToString() + " k zásilce " + akce.Shipment_num.ToString());
                                                            }
                                                            catch (Exception exdb)
                                                            {
                                                                ShowToast("Chyba nastavení akce č. " + akce.ID_zaznamu.ToString() + " k zásilce " + akce.Shipment_num.ToString()
                                                                    + " z tabulky CSOB_uctenka_trida na True..." + System.Environment.NewLine + exdb.Message);
                                                                ErrorLogZapisZaznam(2, "Chyba nastavení akce č. " + akce.ID_zaznamu.ToString() + " k zásilce " + akce.Shipment_num.ToString()
                                                                    + " z tabulky CSOB_uctenka_trida na True..." + System.Environment.NewLine + exdb.Message);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Any other reply is shown trimmed and upper-cased,
                                                            // logged at type 3 and optionally raised as a
                                                            // dialog; the receipt is retried on a later run.
                                                            if (GlobalVars.ZobrazovatToasty)
                                                            {
                                                                ShowToast("Nepovedlo se provést odeslání CSOB účtenky č. " + akce.ID_zaznamu.ToString() + " k zásilce č. " + akce.Shipment_num.ToString() + " - výsledek: " + vystup.Trim().ToUpper());
                                                            }


                                                            ErrorLogZapisZaznam(3, "Nepovedlo se provést odeslání CSOB účtenky č. " + akce.ID_zaznamu.ToString() + " k zásilce č. " + akce.Shipment_num.ToString() + " - výsledek: " + vystup.Trim().ToUpper());

                                                            if (GlobalVars.ZobrazovatToasty)
                                                            {
                                                                AlertDialogMainActivity(Application.Context, new TAlertDialog("CHYBA ODESLÁNÍ ÚČTENKY", "Nepovedlo se provést odeslání CSOB účtenky č. " + akce.ID_zaznamu.ToString() + " k zásilce č. " + akce.Shipment_num.ToString() + " - výsledek: " + vystup.Trim().ToUpper(), "", "", ""));
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // Reached after every reply that was not a transport
                                        // error, accepted or not, releasing the guard.
                                        GlobalVars.AktualneOdesilam_CSOB_uctenky = false;
                                        return;
                                    };
                                }
                                catch (WebException exwww)
                                {
                                    GlobalVars.AktualneOdesilam_CSOB_uctenky = false;

                                    ShowToast("Chyba kontaktování www serveru pro odeslání CSOB účtenky!" + System.Environment.NewLine + exwww.Message);
                                    ErrorLogZapisZaznam(1, "Chyba kontaktování www serveru odeslání CSOB účtenky!" + System.Environment.NewLine +
                                        wwwAdresaString + System.Environment.NewLine + exwww.Message);
                                }

                                try
                                {
                                    // Starts the upload and returns at once; the outcome arrives
                                    // in the handler above. If this call throws, no handler will
                                    // run, so the catch releases the guard.
                                    objWebClient.UploadValuesAsync(adresa, postData);
                                }
                                catch (Exception ex)
                                {
                                    GlobalVars.AktualneOdesilam_CSOB_uctenky = false;

                                    ShowToast("Chyba kontaktování serveru za účelem předání CSOB účtenky!" + System.Environment.NewLine + ex.Message);
                                    ErrorLogZapisZaznam(1, "Chyba kontaktování serveru za účelem předání CSOB účtenky: " + ex.Message);

                                    if (GlobalVars.ZobrazovatToasty)
                                    {
                                        AlertDialogMainActivity(Application.Context, new TAlertDialog("CHYBA ODESÍLÁNÍ ÚČTENKY", "Chyba kontaktování serveru za účelem předání CSOB účtenky!" +
                                            System.Environment.NewLine + ex.Message, "", "", ""));
                                    }
                                }
                            }
                            else
                            {
                                GlobalVars.AktualneOdesilam_CSOB_uctenky = false;
                            }
                        }
                    }
                }
                catch (Exception ex_000)
                {

                    // Any exception while querying or preparing the uploads ends the run and
                    // releases the guard.
                    GlobalVars.AktualneOdesilam_CSOB_uctenky = false;

                    ShowToast("Chyba načtení neprovedených akcí CSOB účtenka z databáze!" + System.Environment.NewLine + ex_000.Message);
                    ErrorLogZapisZaznam(2, "Chyba načtení neprovedených akcí CSOB účtenka z databáze: " + ex_000.Message);
                }
            }
        }

        /// <summary>
        /// Funkce ping dostupnosti serveru podle IP adresy
        /// </summary>
        /// <param name="IP_adresa"></param>
        /// <returns></returns>
        internal static bool PingServer(string IP_adresa, out PingReply pingReply, out long millisecondsPing)
        {
            // Returns true only when an ICMP echo reply arrives with IPStatus.Success within the
            // 5000 ms timeout. pingReply and millisecondsPing are also filled for other statuses,
            // and stay null and 0 when Send throws.
            bool ping_je_ok = false;
            millisecondsPing = 0;
            pingReply = null;


            try
            {
                System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();
                PingOptions options = new PingOptions();

                // Use the default Ttl value which is 128,
                // but change the fragmentation behavior.
                options.Ttl = 128;
                // Time to live 128 and DontFragment set, with a 32-byte zero payload.
                options.DontFragment = true;

                // Create a buffer of 32 bytes of data to be transmitted.
                byte[] buffer = new byte[32];

                // Wait 5 seconds for a reply.
                int timeout = 5000;

                // Synchronous call: it blocks the calling thread until a reply arrives or the
                // timeout expires.
                pingReply = pingSender.Send(IP_adresa, timeout, buffer, options);

                millisecondsPing = pingReply.RoundtripTime;

                if (pingReply.Status == IPStatus.Success)
                {
                    ping_je_ok = true;
                }

            }
            catch (Exception pingEx)
            {
                // Exceptions, for example from an address that cannot be resolved, are toasted and
                // logged as errors, and the method returns false.
                ShowToast("CHYBA PING dostupnosti serveru! Čas " + millisecondsPing.ToString() + " ms." + System.Environment.NewLine + pingEx.Message);
                ErrorLogZapisZaznam(1, "CHYBA PING dostupnosti serveru! Čas " + millisecondsPing.ToString() + " ms." + System.Environment.NewLine + pingEx.Message);
            }

            return ping_je_ok;
        }

        /// <summary>
        /// Tests reachability by opening a TCP connection with a Java socket; milisec is the
        /// connect timeout. Returns true as soon as the connection succeeds, and the using block
        /// closes the socket again.
        /// </summary>
        internal async static Task<bool> JeDostupnyServerPortAsync(string adresa_serveru, int port, int milisec, bool vypisovat_info)
        {
            DateTime cas_start = DateTime.Now;

            try
            {
                Java.Net.InetSocketAddress adresa = new Java.Net.InetSocketAddress(adresa_serveru, port);

                using (var sock = new Java.Net.Socket())
                {

                    // Awaiting keeps the caller's thread free. A refused connection, a name
                    // resolution failure or the timeout throws and ends in the catch.
                    await sock.ConnectAsync(adresa, milisec);

                    // vypisovat_info controls only the success message; failures are always
                    // toasted and logged at type 0.
                    if (vypisovat_info)
                    {
                        ShowToast("Server dostupný... čas " + (DateTime.Now - cas_start).TotalSeconds.ToString() + " s.");
                        ErrorLogZapisZaznam(3, "Server dostupný... čas " + (DateTime.Now - cas_start).TotalSeconds.ToString() + " s.");
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // The elapsed seconds since cas_start are included, so a timeout of about milisec
                // can be told apart from an immediate refusal.
                ShowToast("!!! CHYBA TESTU DOSTUPNOSTI SERVERU POMOCÍ InetSocketAddress !!! čas " + (DateTime.Now - cas_start).TotalSeconds.ToString() + " s." +
                    System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(0, "!!! CHYBA TESTU DOSTUPNOSTI SERVERU POMOCÍ InetSocketAddress !!! čas " + (DateTime.Now - cas_start).TotalSeconds.ToString() + " s." +
                    System.Environment.NewLine + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Chooses between a primary and a backup host and stores the result in
        /// GlobalVars.WWW_adresa_VELRALOR_domena. Probing runs in a background task that is not
        /// awaited, so this method returns before a host has been chosen.
        /// </summary>
        internal static void WWW_adresa_VELRALOR_https_http_otestujNastav()
        {
            //nastavení adresy http nebo https na funkční
            try
            {
                // This setting is process-wide, so it applies to every later WebClient and
                // WebRequest in the app, not only to the probes below.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls13;

                //testovani pokud je pomoci https dostupny server, pokud ne, zkousi se zalozni server, take pres https
                Task.Run(async () =>
                {

                    // The primary is written first, so uploads started while probing runs already
                    // use it.
                    GlobalVars.WWW_adresa_VELRALOR_domena = "https://primary.example";

                    bool jedostupnyserverhttps = false;

                    // The primary is kept only if port 443 accepts a connection within 4000 ms and
                    // the HTTP test also succeeds. Because && short-circuits, the HTTP test is
                    // skipped when the port probe fails.
                    jedostupnyserverhttps = await Funkce.JeDostupnyServerPortAsync("primary.example", 443, 4000, false ) ;

                    if (!(jedostupnyserverhttps && InternetovePripojeniTest(GlobalVars.WWW_adresa_VELRALOR_domena)))
                    {
                        // The backup domain is always stored in its www form. The port probe tries
                        // the www name first and falls back to the bare name.
                        GlobalVars.WWW_adresa_VELRALOR_domena = "https://www.backup.example";

                        bool jedostupnyserverhttp = false;

                        jedostupnyserverhttp = await Funkce.JeDostupnyServerPortAsync("www.backup.example", 443, 4000, false);

                        if (!jedostupnyserverhttp)
                        {
                            jedostupnyserverhttp = await Funkce.JeDostupnyServerPortAsync("backup.example", 443, 4000, false);
                        }

                        // If the backup also fails, the primary is restored, so a domain is always
                        // set even when nothing is reachable.
                        if ((!jedostupnyserverhttp) || (!InternetovePripojeniTest(GlobalVars.WWW_adresa_VELRALOR_domena)))
                        {
                            GlobalVars.WWW_adresa_VELRALOR_domena = "https://primary.example";
                        }

                    }

                    // The chosen domain is logged at type 0 once probing has finished.
                    Funkce.ErrorLogZapisZaznam(0, "WWW adresa serveru VELRALOR pro komunikaci nastavena na:" + System.Environment.NewLine + GlobalVars.WWW_adresa_VELRALOR_domena);
                });

            }
            catch (Exception exo)
            {
                // Only exceptions thrown before Task.Run returns reach this catch; exceptions
                // inside the background task are not seen here.
                Funkce.ShowToast("Chyba detekce WWW adresy VELRALOR https/http!" + System.Environment.NewLine + exo.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba detekce WWW adresy VELRALOR https/http!" + exo.Message);
            }

        }

        /// <summary>
        /// Funkce otestuje připojení k internetu
        /// </summary>
        /// <param name="CheckUrl"></param>
        /// <returns></returns>
        internal static bool InternetovePripojeniTest(string CheckUrl = "https://www.google.cz")
        {
            // Returns true when either check succeeds. With the default argument a fixed public
            // address is pinged first and the HTTP request runs only if the ping fails; any other
            // CheckUrl goes straight to the HTTP request.
            bool jenaInternetu = false;

            try
            {
                // The ping shortcut is chosen by comparing with the literal default string, so
                // passing that same URL explicitly also uses it.
                if (CheckUrl == "https://www.google.cz")
                {
                    jenaInternetu = PingServer("8.8.8.8", out _, out long millisecondsPing);

                    if (jenaInternetu)
                    {
                        jenaInternetu = true;

                        ErrorLogZapisZaznam(0, "Test připojení k internetu OK (" + millisecondsPing.ToString() + " ms ping 8.8.8.8)");


                    }
                }

                if (!jenaInternetu)
                {
                    try
                    {
                        // GetResponse throws a WebException for transport failures and for HTTP
                        // error statuses. Reaching Close therefore means the server answered with
                        // a non-error status, and closing frees the connection.
                        WebRequest myRequest = WebRequest.Create(CheckUrl);
                        HttpWebResponse myResponse = myRequest.GetResponse() as HttpWebResponse;
                        myResponse.Close();
                        jenaInternetu = true;

                        ErrorLogZapisZaznam(0, "Test připojení k internetu OK (adresa " + CheckUrl + ")");
                    }
                    catch (Exception exmyrequest)
                    {
                        // A failed request is logged at type 0 only, without a toast.
                        jenaInternetu = false;
                        ErrorLogZapisZaznam(0, "Chyba testu připojení k internetu: " + exmyrequest.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only unexpected exceptions from the ping path reach here; they are toasted and
                // logged, and false is returned.
                Funkce.ShowToast("Chyba detekce připojení k internetu!" + System.Environment.NewLine + ex.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba detekce připojení k internetu!" + ex.Message);
            }

            return jenaInternetu;
        }

        #endregion

        #region STATICKÉ FUNKCE PRO CELOU TŘÍDU

        /// <summary>
        /// Funkce převede text na shipment num ve formátu long odpovídající obsahu carového kódu, pokud není víc než 10 znaků, pak není nalezen kompletní carový kód
        /// </summary>
        /// <param name="txt_carovy_kod"></param>
        /// <param name="zasilka_id"></param>
        /// <param name="rok_zasilky"></param>
        /// <param name="pobocka_zasilky"></param>
        /// <returns></returns>
        internal static long DejShipmentNumZeStringu(string txt_carovy_kod, out int zasilka_id, out int rok_zasilky, out int pobocka_zasilky, out Zasilka zasilka_trida,
            out int rank_item, out string centre_origin, out string centre_from, out string centre_to)
        {
            // Every out value is reset first, so each return path leaves them defined. Only the
            // shipment number is returned, and 0 means no number was found.
            zasilka_id = 0;
            rok_zasilky = 0;
            pobocka_zasilky = 0;
            long shipment_num_long = 0;
            zasilka_trida = null;
            rank_item = 0;
            centre_origin = "";
            centre_from = "";
            centre_to = "";

            //vyhodnotit čárový kod
            if (txt_carovy_kod.Trim().Length == 21)
            {
                // Full 21-character layout: characters 0-9 are the shipment number, 10-12
                // rank_item, 13-14 centre_origin, 15-16 centre_from, 17-18 centre_to and 19-20 a
                // two-digit year.
                Int32.TryParse(txt_carovy_kod.Substring(19, 2), out rok_zasilky);
                Int64.TryParse(txt_carovy_kod.Substring(0, 10), out shipment_num_long);

                // A two-digit year from 1 to 99 becomes 2000 plus that value, e.g. 15 gives 2015.
                // A zero or non-numeric value stays 0 and is filled in after the database lookup.
                if ((rok_zasilky > 0) && (rok_zasilky < 100))
                {
                    rok_zasilky = rok_zasilky + 2000;
                }

                Int32.TryParse(txt_carovy_kod.Substring(10, 3), out rank_item);

                centre_origin = txt_carovy_kod.Substring(13, 2);
                centre_from = txt_carovy_kod.Substring(15, 2);
                centre_to = txt_carovy_kod.Substring(17, 2);


            }
            else if (txt_carovy_kod.Trim().Length >= 13)
            {
                // Codes of 13 to 20 trimmed characters carry only the shipment number and
                // rank_item; the centre fields stay empty and the year stays 0.
                Int64.TryParse(txt_carovy_kod.Substring(0, 10), out shipment_num_long);

                Int32.TryParse(txt_carovy_kod.Substring(10, 3), out rank_item);

            }
            else if (txt_carovy_kod.Trim().Length >= 10)
            {
                // Codes of 10 to 12 characters carry only the shipment number; shorter codes leave
                // everything at zero.
                Int64.TryParse(txt_carovy_kod.Substring(0, 10), out shipment_num_long);

            }

            // A failed TryParse leaves 0, so a non-numeric prefix is reported the same way as a
            // code that is too short.
            if (shipment_num_long == 0)
            {
                ShowToast("Nebylo nalezeno číslo zásilky v čárovém kódu '" + txt_carovy_kod.Trim() + "'!");
                ErrorLogZapisZaznam(0, "Foto bez dat zásilky - Nebylo nalezeno číslo zásilky v čárovém kódu '" + txt_carovy_kod.Trim() + "'  při detekci DejShipmentNumZeStringu!");
            }
            else if (shipment_num_long > 0)
            {
                //pokud bylo nalezeno číslo zásilky, otestuji číslo zboží
                if ((rank_item > 0) && (rank_item < 101))
                {
                    // rank_item values from 1 to 100 produce a warning but are still returned. A
                    // value of 0 (no item part in the code) and values of 101 or more pass
                    // silently; Gps_data_preved_na_string_multi appends 101 to 10-character codes,
                    // the lowest accepted value.
                    ShowToast("Neplatné číslo zboží zásilky '" + rank_item.ToString() + "'! (musí být větší než 101)");
                    ErrorLogZapisZaznam(0, "Neplatný rank_item '" + rank_item.ToString() + "' zásilky " + shipment_num_long.ToString() + " při detekci DejShipmentNumZeStringu!");
                }
            }

            // The lookup runs only for a found number; otherwise year and branch stay 0.
            if (shipment_num_long > 0)
            {
                List<Zasilka> dotaz = new List<Zasilka>();

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        // A lookup by number and year is tried only when the parsed year is last
                        // year or later. If that finds nothing, or was skipped, the lookup uses
                        // the shipment number alone.
                        if (rok_zasilky >= DateTime.Now.Year - 1)//pokud je máme od loňského roku, zkusím vyhledat i podle roku, pokud byl nalezen jak shipment, tak rok
                        {
                            dotaz = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where Shipment_num=? and Rok=?", shipment_num_long, rok_zasilky);
                        }

                        if (dotaz.Count == 0)//pokud není vyhledáno podle shipment a roku, zkusím vyhledat podle shipment bez roku
                        {
                            dotaz = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where Shipment_num=?", shipment_num_long);
                        }
                    }

                    // The first matching Zasilka supplies id, year and branch, overwriting the
                    // year parsed from the barcode.
                    if (dotaz.Count > 0)
                    {
                        zasilka_id = dotaz[0].ZasilkaID;
                        rok_zasilky = dotaz[0].Rok;
                        pobocka_zasilky = dotaz[0].Pobocka;
                        zasilka_trida = dotaz[0];
                    }

                    // Defaults when no row matched: the current year and
                    // GlobalVars.PobockaAktualni.
                    if (rok_zasilky == 0)
                    {
                        rok_zasilky = DateTime.Now.Year;
                    }

                    if (pobocka_zasilky == 0)
                    {
                        pobocka_zasilky = GlobalVars.PobockaAktualni;
                    }
                }
                catch (Exception exsql)
                {
                    // If the query throws, the parsed number is still returned, but the year and
                    // branch defaults above are not applied.
                    ErrorLogZapisZaznam(1, "CHYBA selectu zásilky pro fotografování bez soupisky!" + exsql.Message);
                    ShowToast("CHYBA selectu zásilky pro fotografování bez soupisky!" + System.Environment.NewLine + exsql.Message);
                }
            }




            return shipment_num_long;
        }

        /// <summary>
        /// otestuje a vrací text v lower diakritice odstraní a odstaraní mezery, ideální pro LIKE klauzuli
        /// </summary>
        /// <param name="text_vstup"></param>
        /// <returns></returns>
        internal static string TextToLowerBezDiakritikyLike(string text_vstup)
        {
            // Null, empty or whitespace-only input is returned lower-cased and otherwise
            // unchanged: null stays null and spaces are not removed.
            if (string.IsNullOrWhiteSpace(text_vstup))
            {
                return text_vstup?.ToLower();
            }

            // FormD splits an accented letter into its base letter and combining marks, e.g. č
            // becomes c followed by a combining caron. Filtering out NonSpacingMark characters
            // then drops the accents.
            string normalizedString = text_vstup.Normalize(NormalizationForm.FormD);

            char[] charsArr = normalizedString.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray();

            // Recomposing to FormC joins any remaining combinable sequences back into single
            // characters.
            normalizedString = new string(charsArr)
                .Normalize(NormalizationForm.FormC);

            // Lower-casing uses the current culture, and every ordinary space is removed, e.g.
            // 'Nové Město' becomes 'novemesto'. Tabs and other whitespace stay.
            normalizedString = normalizedString.ToLower().Replace(" ", "");

            return normalizedString;
        }

        /// <summary>
        ///FUNKCE PRO DOPLNĚNÍ ZÁSILEK O GPS SOUŘADNICE podle zadaného ID soupisky
        /// </summary>
        internal static void GPSgoogle_souradnice_ulozit_do_zasilek_soupisky(int transport_id, out string error_message_hlaseni, out int pocet_chybne_dekodovanych_zasilek,
            out string seznam_chybne_dekodovanych_zasilek, int zasilka_id_optional = 0)
        {
            // Selects this transport's shipments for the current GlobalVars.Stredisko_velralor
            // that lack either coordinate, optionally only one ZasilkaID, in Grupa_cislo order.
            // Geocoding runs synchronously for each, so the method blocks for one network round
            // trip per shipment.
            List<Zasilka> seznam_zasilek = new List<Zasilka>();
            lock (GlobalVars.CollisionLock)
            {
                if (zasilka_id_optional > 0)
                {
                    seznam_zasilek = GlobalVars.Databaze.Query<Zasilka>(
                            "Select * From Zasilka where TransportID=? and Stredisko_velralor=? and (Latitude=0 or Longitude=0) and ZasilkaID=? order by Grupa_cislo asc",
                            transport_id, GlobalVars.Stredisko_velralor, zasilka_id_optional);
                }
                else
                {
                    seznam_zasilek = GlobalVars.Databaze.Query<Zasilka>(
                            "Select * From Zasilka where TransportID=? and Stredisko_velralor=? and (Latitude=0 or Longitude=0) order by Grupa_cislo asc",
                            transport_id, GlobalVars.Stredisko_velralor);
                }
            }

            // The outputs summarise failures: a count, a newline-separated list of shipment
            // numbers, and each distinct error text once.
            error_message_hlaseni = "";
            pocet_chybne_dekodovanych_zasilek = 0;
            seznam_chybne_dekodovanych_zasilek = "";


            foreach (Zasilka soupiskazasilka in seznam_zasilek)
            {
                string GPS_souradnice = "";
                string error_message = "";
                if ((soupiskazasilka.Latitude == 0) || (soupiskazasilka.Longitude == 0))
                {
                    GPS_souradnice = GPS_souradnice_z_adresy_GOOGLE(soupiskazasilka.ZasilkaID, soupiskazasilka.Shipment_num, soupiskazasilka.TransportID, 
                        soupiskazasilka.Street, soupiskazasilka.Postcode, soupiskazasilka.City, soupiskazasilka.Country, out error_message);
                }

                // The geocoder returns 'lat^lng' on success and an empty string otherwise, so a
                // missing caret means no coordinates.
                if (GPS_souradnice.Contains("^"))
                {
                    string[] pole_souradnic = GPS_souradnice.Split('^', StringSplitOptions.RemoveEmptyEntries);
                    if (pole_souradnic.Length >= 2)
                    {
                        // StringToDouble accepts either decimal separator, so the dot-decimal
                        // values from the XML reply parse in any current culture.
                        double latitude = StringToDouble(pole_souradnic[0]);
                        double lontitude = StringToDouble(pole_souradnic[1]);

                        // Coordinates are stored only when both are strictly positive. A zero or
                        // negative value leaves the shipment without coordinates and is not
                        // counted as a failure.
                        if ((latitude > 0) && (lontitude > 0))
                        {
                            //update zasilka v lokální databázi

                            List<Zasilka> soupiskazasilka_list_upd = new List<Zasilka>();

                            // The shipment is read again by ZasilkaID, TransportID and
                            // Stredisko_velralor. Every matching row receives the coordinates, and
                            // fields changed since the first query are kept.
                            lock (GlobalVars.CollisionLock)
                            {
                                try
                                {
                                    lock (GlobalVars.CollisionLock)
                                    {
                                        soupiskazasilka_list_upd = GlobalVars.Databaze.Query<Zasilka>(
                                            "Select * From Zasilka where ZasilkaID=? and TransportID=? and Stredisko_velralor=? order by Grupa_cislo asc", soupiskazasilka.ZasilkaID, soupiskazasilka.TransportID, soupiskazasilka.Stredisko_velralor);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    //chyba načtení, nenastavuji GPS
                                    ShowToast("Chyba načtení zásilky" + soupiskazasilka.Shipment_num.ToString() + " z místní databáze pro uložení GPS souřadnic! " + ex.Message);
                                    ErrorLogZapisZaznam(2, "Chyba načtení zásilky" + soupiskazasilka.Shipment_num.ToString() + " z místní databáze pro uložení GPS souřadnic: " + ex.Message);
                                }
                            }

                            // If the second read failed, the list is empty and no row is updated.
                            foreach (Zasilka zasilka in soupiskazasilka_list_upd)
                            {
                                zasilka.Latitude = latitude;
                                zasilka.Longitude = lontitude;

                                try
                                {
                                    lock (GlobalVars.CollisionLock)
                                    {
                                        GlobalVars.Databaze.Update(zasilka);
                                    }
                                }
                                catch (Exception exwww)
                                {
                                    ShowToast("Chyba aktualizace GPS souřadnic zzásilky " + zasilka.Shipment_num.ToString()
                                        + " v místní databázi: " + exwww.Message);
                                    ErrorLogZapisZaznam(2, "Chyba aktualizace GPS souřadnic zzásilky " + zasilka.Shipment_num.ToString()
                                        + " v místní databázi: " + exwww.Message);
                                }
                            }

                        }

                    }
                }
                else
                {
                    // Only failures that carry an error_message from the geocoder are counted and
                    // listed. Network or parse failures give an empty message and are not counted.
                    if ((error_message.Trim() ?? "") != "")
                    {
                        pocet_chybne_dekodovanych_zasilek = pocet_chybne_dekodovanych_zasilek + 1;
                        seznam_chybne_dekodovanych_zasilek = seznam_chybne_dekodovanych_zasilek + soupiskazasilka.Shipment_num.ToString() + System.Environment.NewLine;

                        // The Contains check keeps each distinct message once, e.g. three
                        // shipments failing with the same text add it to error_message_hlaseni
                        // only once.
                        if (!error_message_hlaseni.Contains(error_message))
                        {
                            error_message_hlaseni = error_message_hlaseni + error_message + System.Environment.NewLine;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PŘEVODNÍ FUNKCE GPS souřadnic from Google UTF8 dekodovány
        /// </summary>
        /// <param name="ulice"></param>
        /// <param name="psc"></param>
        /// <param name="mesto"></param>
        /// <param name="stat"></param>
        /// <param name="error_message"></param>
        internal static string GPS_souradnice_z_adresy_GOOGLE(int zasilka_id, long shipment_num, int transport_id, string ulice, string psc, string mesto, string stat, out string error_message)
        {
            //Formát odpovědi api google podle https://developers.google.com/maps/documentation/geocoding/overview#Types 
            /*
            <GeocodeResponse>
              <status>OK</status>
              <result>
                ...
                <geometry>
                  <location>
                    <lat>...</lat>
                    <lng>...</lng>
                  </location>
                  ...
                </geometry>
              </result>
            </GeocodeResponse>
            */
            string vystup_geografie = "";
            error_message = "";

            // adresa is the unescaped address used for the form field. The URL below escapes each
            // part separately, joins them with '+', and turns null parts into empty text.
            string adresa = ulice + "+" + psc + "+" + mesto + "+" + stat;


            // The address and the API key are sent both in the query string and as form fields,
            // and the reply is requested as XML.
            string wwwAdresaString = "https://maps.googleapis.com/maps/api/geocode/xml?address=" + Uri.EscapeDataString(ulice ?? "") + "+" + Uri.EscapeDataString(psc ?? "") + "+"
                + Uri.EscapeDataString(mesto ?? "") + "+" + Uri.EscapeDataString(stat ?? "") + "&key=" + GlobalVars.APIkeyGoogle;
            WebClient objWebClient = new WebClient();
            System.Net.Cache.RequestCachePolicy nocachepolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            // NoCacheNoStore makes every lookup reach the service instead of being answered from a
            // cache.
            objWebClient.CachePolicy = nocachepolicy;
            Uri adresagoogle = new Uri(wwwAdresaString);
            NameValueCollection postData = new NameValueCollection();
            postData.Add("address", adresa);
            postData.Add("key", GlobalVars.APIkeyGoogle);
            postData.Add("sensor", "true");

            try
            {
                // Synchronous POST: it blocks until the reply arrives or a WebException is thrown.
                byte[] vysledek_www = objWebClient.UploadValues(adresagoogle, postData);

                if (vysledek_www != null)
                {
                    if (vysledek_www.ToString() != "")
                    {
                        string vystup = "";
                        try
                        {
                            vystup = System.Text.Encoding.UTF8.GetString(vysledek_www);
                        }
                        catch (WebException exwww)
                        {
                            ShowToast("Chyba získání XML dat ze serveru GOOGLE pro získání souřadnic zásilky " + shipment_num.ToString() + " v kódování UTF8!" + System.Environment.NewLine + exwww.Message);
                            ErrorLogZapisZaznam(1, "Chyba získání XML dat ze serveru GOOGLE pro získání souřadnic zásilky " + shipment_num.ToString() + " v kódování UTF8: " + exwww.Message);
                        }

                        // Same fallback as the other readers: the platform default encoding, then
                        // ASCII, each only when the previous result is empty.
                        if (vystup == "")
                        {
                            try
                            {
                                vystup = System.Text.Encoding.Default.GetString(vysledek_www);
                                ErrorLogZapisZaznam(0, "XML data GOOLE GPS souřadnic zásilky " + shipment_num.ToString() + " stažena v kódování default.");
                            }
                            catch (WebException exwww)
                            {
                                ShowToast("Chyba získání XML dat ze serveru GOOGLE pro získání souřadnic zásilky " + shipment_num.ToString() + " v kódování default!" + System.Environment.NewLine + exwww.Message);
                                ErrorLogZapisZaznam(1, "Chyba získání XML dat ze serveru GOOGLE pro získání souřadnic zásilky " + shipment_num.ToString() + " v kódování default: " + exwww.Message);
                            }
                        }

                        if (vystup == "")
                        {
                            try
                            {
                                vystup = System.Text.Encoding.ASCII.GetString(vysledek_www);
                                ErrorLogZapisZaznam(0, "XML data GOOLE GPS souřadnic zásilky " + shipment_num.ToString() + " stažena v kódování ASCII.");
                            }
                            catch (WebException exwww)
                            {
                                ShowToast("Chyba získání XML dat ze serveru GOOGLE pro získání souřadnic zásilky " + shipment_num.ToString() + " v kódování ASCII!" + System.Environment.NewLine + exwww.Message);
                                ErrorLogZapisZaznam(1, "Chyba získání XML dat ze serveru GOOGLE pro získání souřadnic zásilky " + shipment_num.ToString() + " v kódování ASCII: " + exwww.Message);
                            }
                        }

                        if (vystup == "")
                        {
                            ShowToast("Chyba XML GOOGLE dat, nejsou údaje pro získání sořadnic zásilky " + shipment_num.ToString() + "...");
                        }
                        else
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            // With no XmlResolver, LoadXml does not fetch external DTDs or
                            // entities referenced by the reply.
                            xmlDoc.XmlResolver = null;

                            try
                            {
                                // A parse failure is only toasted. Processing continues with an
                                // empty document, so the status stays empty and the failure branch
                                // below reports it.
                                xmlDoc.LoadXml(vystup);
                            }
                            catch (Exception xmlex)
                            {
                            ShowToast("CHYBA! Stažená data GOOGLE u zásilky " + shipment_num.ToString() + " není XML GPS!!!! " + System.Environment.NewLine + vystup + System.Environment.NewLine + xmlex.Message);
                            }

                            XmlNodeList xmlNodelist, xmlNodelistArea;
                            xmlNodelist = null;
                            xmlNodelistArea = null;

                            try
                            {
                                // SelectNodes returns an empty list when the node is missing,
                                // leaving the status empty. If several status nodes exist, the
                                // last one wins.
                                xmlNodelist = xmlDoc.SelectNodes("/GeocodeResponse/status");
                            }
                            catch (Exception ex_xml_status)
                            {
                                ShowToast("Nepodařilo se načíst STATUS XML GOOGLE dat zásilky " + shipment_num.ToString() + "!!! " + ex_xml_status.Message);
                            }

                            string google_output_xml_status = "";

                            if (xmlNodelist != null)
                            {
                                foreach (XmlNode xmlNode in xmlNodelist)
                                {
                                    google_output_xml_status = xmlNode.InnerText;
                                }
                            }
                            else
                            {
                                ShowToast("CHYBA! Prázdný STATUS XML GOOGLE dat zásilky " + shipment_num.ToString() + "!!! ");
                                ErrorLogZapisZaznam(1, "CHYBA! Prázdný STATUS XML GOOGLE dat zásilky " + shipment_num.ToString() + "!!! ");
                            }

                            // Only status OK yields coordinates; every other value, including an
                            // empty one, goes to the error branch.
                            if (google_output_xml_status == "OK")
                            {
                                try
                                {
                                    xmlNodelist = xmlDoc.SelectNodes("/GeocodeResponse/result/geometry/location");
                                }
                                catch (Exception ex_xmlSE)
                                {
                                    ShowToast("Nepodařilo se načíst GPS souřadnice z XML GOOGLE dat zásilky " + shipment_num.ToString() + "!!! " + ex_xmlSE.Message);
                                }

                                string lat_google = "";
                                string lng_google = "";

                                // With several results, the last location that has both lat and
                                // lng wins, because each iteration overwrites vystup_geografie.
                                foreach (XmlNode xmlNode1 in xmlNodelist)
                                {
                                    lat_google = xmlNode1["lat"].InnerText;
                                    lng_google = xmlNode1["lng"].InnerText;
                                    if ((lat_google != "") && (lng_google != ""))
                                    {
                                        vystup_geografie = lat_google + "^" + lng_google;
                                    }
                                }
                            }
                            else
                            {
                                // A null or blank status is replaced by a readable label before it
                                // is toasted and logged.
                                if (google_output_xml_status == null)
                                { google_output_xml_status = "nulový status"; }
                                if (google_output_xml_status.Trim() == "")
                                { google_output_xml_status = "prázdný status"; }

                                XmlNodeList xmlNodelist_error = null;

                                try
                                {
                                    // The error_message node is returned to the caller, which
                                    // counts the shipment as failed only when this text is
                                    // non-empty.
                                    xmlNodelist_error = xmlDoc.SelectNodes("/GeocodeResponse/error_message");
                                    foreach (XmlNode xmlNodeST in xmlNodelist_error)
                                    {
                                        error_message = xmlNodeST.InnerText;
                                    }
                                }
                                catch (Exception ex_xml_status2)
                                {
                                    ShowToast("Nepodařilo se načíst ERROR MESSAGE GPS XML GOOGLE dat zásilky " + shipment_num.ToString() + "!!! " + ex_xml_status2.Message);
                                    ErrorLogZapisZaznam(1, "Nepodařilo se načíst ERROR MESSAGE GPS XML GOOGLE dat zásilky " + shipment_num.ToString() + "!!! " + ex_xml_status2.Message);
                                }

                                ShowToast("CHYBA satusu XML geocoding GOOGLE dat zásilky " + shipment_num.ToString() + "!!!"
                                    + System.Environment.NewLine + google_output_xml_status + System.Environment.NewLine + error_message);
                                ErrorLogZapisZaznam(1, "CHYBA statusu XML geocoding GOOGLE dat zásilky " + shipment_num.ToString() + "!!!" +
                                    System.Environment.NewLine + google_output_xml_status + System.Environment.NewLine + error_message);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when UploadValues returned null.
                    ShowToast("CHYBA! Prázdný výsledek XML dat GOOGLE zásilky " + shipment_num.ToString() + "!!! ");
                    ErrorLogZapisZaznam(1, "CHYBA! Prázdný výsledek XML dat GOOGLE zásilky " + shipment_num.ToString() + "!!! ");
                }
            }
            catch (WebException exwww)
            {
                // Only WebException is caught here. Every failure handled in this method returns
                // an empty string.
                ShowToast("Chyba získání dat ze serveru GOOGLE pro získání GPS souřadnic zásilky " + shipment_num.ToString() + "! " + exwww.Message);
                ErrorLogZapisZaznam(1, "Chyba získání dat ze serveru GOOGLE pro získání GPS souřadnic zásilky " + shipment_num.ToString() + ": " + exwww.Message);
            }

            return vystup_geografie;
        }

        /// <summary>
        /// Vrací adresu trasy z aktuální polohy na zadanou polohu pro zobrazení na mapy.cz
        /// </summary>
        /// <param name="gps_adresa"></param>
        /// <returns></returns>
        internal static Android.Net.Uri MapyCZurl_dleSouradnic(Xamarin.Essentials.Location gps_adresa)
        {
            // Starts as an empty Android Uri, so a failure still returns a non-null value.
            Android.Net.Uri adresa_mapy = Android.Net.Uri.Parse("");

            try
            {
                // Builds a request to a server script with s as the current GPS position and c as
                // the target, each given as longitude,latitude. Commas are replaced by dots so
                // cultures with a decimal comma still give values such as '14.42,50.08'.
                string wwwAdresaString = GlobalVars.WWW_adresa_VELRALOR_domena + "/procedure/pda_trasa2mapycz.php?r=1&s="
                    + GlobalVars.GpsCurrentLocation.Longitude.ToString().Replace(",", ".") + "," + GlobalVars.GpsCurrentLocation.Latitude.ToString().Replace(",", ".")
                    + "&c=" + gps_adresa.Longitude.ToString().Replace(",", ".") + "," + gps_adresa.Latitude.ToString().Replace(",", ".");
                // Constructing a System.Uri checks the string format before it is parsed as an
                // Android Uri.
                Uri kontrola_adresy = new Uri(wwwAdresaString);
                adresa_mapy = Android.Net.Uri.Parse(wwwAdresaString);
            }
            catch (WebException exwww)
            {
                ShowToast("Chyba získání adresy pro zobrazení na mapy.cz!" + exwww.Message);
                ErrorLogZapisZaznam(1, "Chyba získání adresy pro zobrazení na mapy.cz: " + exwww.Message);
            }

            return adresa_mapy;
        }

        /// <summary>
        /// Odhlásí řidiče a vymaže jeho údaje z preferencí aplikace
        /// </summary>
        internal static void OdhlasitUzivatele_VymazatSharedPreferences()
        {
            // Clears the in-memory login first, then writes the same cleared values to shared
            // preferences, so the next start also finds no logged-in driver.
            GlobalVars.PobockaAktualni = 0;
            GlobalVars.Stredisko_velralor = "";
            GlobalVars.PrihlaseniRidiceOK = false;
            GlobalVars.UsernameRidic = "";
            GlobalVars.JmenoRidic = "";
            GlobalVars.PrijmeniRidic = "";
            GlobalVars.IdGlobalRidice = 0;

            // Each write falls back to Application.Context when no main activity context is
            // stored; both lead to the same default preferences file.
            Shared_preferences_int_ulozit("pobocka", 0, GlobalVars.Context_main_activity ?? Application.Context);
            Shared_preferences_string_ulozit("stredisko_velralor", "", GlobalVars.Context_main_activity ?? Application.Context);
            Shared_preferences_bool_ulozit("prihlaseni_ridice_ok", false, GlobalVars.Context_main_activity ?? Application.Context);
            Shared_preferences_string_ulozit("ridic_username", "", GlobalVars.Context_main_activity ?? Application.Context);
            Shared_preferences_string_ulozit("ridic_jmeno", "", GlobalVars.Context_main_activity ?? Application.Context);
            Shared_preferences_string_ulozit("ridic_prijmeni", "", GlobalVars.Context_main_activity ?? Application.Context);
            Shared_preferences_int_ulozit("ridic_id_global", 0, GlobalVars.Context_main_activity ?? Application.Context);
            // The two logging switches are reset only in preferences.
            // GlobalVars.ErrorLog_odesilatVse and GlobalVars.LogovatTimery keep their current
            // values until they are loaded again.
            Shared_preferences_bool_ulozit("ErrorLog_odesilatVse", false, GlobalVars.Context_main_activity ?? Application.Context);
            Shared_preferences_bool_ulozit("LogovatTimery", false, GlobalVars.Context_main_activity ?? Application.Context);
        }

        /// <summary>
        /// Načte obrázek ze souboru a zmenší jej tak, aby delší strana měla zadaný počet pixelů
        /// </summary>
        internal static Bitmap LoadAndResizeBitmap(string fileName, int delsi_strana_pixely)
        {
            try
            {
                // Decodes the full-size image into memory before scaling, so the heap must hold
                // the original; LoadAndResizeBitmapInsample subsamples while decoding instead.
                // DecodeFile returns null for an unreadable file, ResizeBitmap then fails, and
                // null is returned.
                Bitmap bitmapa_original = BitmapFactory.DecodeFile(fileName);
                return ResizeBitmap(bitmapa_original, delsi_strana_pixely);
            }
            catch (Exception ex)
            {
                Toast.MakeText(GlobalVars.Context_main_activity ?? Application.Context, "Chyba změny velikosti obrázku! " + ex.Message, ToastLength.Long).Show();
                ErrorLogZapisZaznam(1, "Chyba změny velikosti obrázku! " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Zmenší obrázek tak, aby delší strana měla zadaný počet pixelů
        /// </summary>
        internal static Bitmap ResizeBitmap(Bitmap bitmapa_original, int delsi_strana_pixely)
        {
            try
            {
                // Scales the image so its longer side equals delsi_strana_pixely while keeping the
                // aspect ratio. An image already within the limit keeps its size, with scale
                // factors of 1.
                int sirka_original = bitmapa_original.Width;
                int vyska_original = bitmapa_original.Height;

                float pomer_stran = 1f;
                // pomer_stran is the shorter side divided by the longer side. For a square or
                // portrait image the else branch divides width by height, giving 1 for a square.
                if (sirka_original > vyska_original && sirka_original > 0)
                {
                    pomer_stran = (float)vyska_original / (float)sirka_original;
                }
                else if (vyska_original > 0)
                {
                    pomer_stran = (float)sirka_original / (float)vyska_original;
                }

                int sirka_nova = sirka_original;
                int vyska_nova = vyska_original;

                // Example: 4000 x 3000 with a limit of 1600 gives a ratio of 0.75 and a new size
                // of 1600 x 1200; 3000 x 4000 gives 1200 x 1600. The int cast truncates, so 1600 x
                // 0.333 becomes 533.
                if (sirka_original > delsi_strana_pixely || vyska_original > delsi_strana_pixely)
                {
                    if (sirka_original > vyska_original)
                    {
                        sirka_nova = delsi_strana_pixely;
                        vyska_nova = (int)(delsi_strana_pixely * pomer_stran);
                    }
                    else
                    {
                        sirka_nova = (int)(delsi_strana_pixely * pomer_stran);
                        vyska_nova = delsi_strana_pixely;
                    }
                }

                if (sirka_original > vyska_original && sirka_nova < vyska_nova)
                {
                    int pomocna = sirka_nova;
                    sirka_nova = vyska_nova;
                    vyska_nova = pomocna;
                }

                // The x and y factors come from the integer target sizes, e.g. 1600/4000 = 0.4 and
                // 1200/3000 = 0.4.
                float meritko_sirka = (float)sirka_nova / (float)sirka_original;
                float meritko_vyska = (float)vyska_nova / (float)vyska_original;

                Matrix matice = new Matrix();
                matice.PostScale(meritko_sirka, meritko_vyska);

                // Passing the full source rectangle with the scale matrix produces the scaled
                // copy; false turns off filtering during scaling.
                return Bitmap.CreateBitmap(bitmapa_original, 0, 0, sirka_original, vyska_original, matice, false);
            }
            catch (Exception ex)
            {
                // Any failure, including a null input bitmap, returns null. Unlike ShowToast, the
                // toast here is created on the calling thread.
                Toast.MakeText(GlobalVars.Context_main_activity ?? Application.Context, "Chyba změny velikosti obrázku! " + ex.Message, ToastLength.Long).Show();
                ErrorLogZapisZaznam(1, "Chyba změny velikosti obrázku! " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Načte obrázek ze souboru se zmenšeným vzorkováním podle zadané délky delší strany
        /// </summary>
        internal static Bitmap LoadAndResizeBitmapInsample(string fileName, int delsi_strana_pixely)
        {
            try
            {
                // The first decode with InJustDecodeBounds reads only OutWidth and OutHeight
                // without allocating pixels; the second decode below loads the image.
                BitmapFactory.Options moznosti = new BitmapFactory.Options { InJustDecodeBounds = true };
                BitmapFactory.DecodeFile(fileName, moznosti);

                int sirka_original = moznosti.OutWidth;
                int vyska_original = moznosti.OutHeight;
                int vzorkovani = 1;

                float pomer_stran = 1f;
                if (sirka_original > vyska_original && sirka_original > 0)
                {
                    pomer_stran = (float)vyska_original / (float)sirka_original;
                }
                else if (vyska_original > 0)
                {
                    pomer_stran = (float)sirka_original / (float)vyska_original;
                }

                int sirka_nova = sirka_original;
                int vyska_nova = vyska_original;

                if (sirka_original > delsi_strana_pixely || vyska_original > delsi_strana_pixely)
                {
                    if (sirka_original > vyska_original)
                    {
                        sirka_nova = delsi_strana_pixely;
                        vyska_nova = (int)(delsi_strana_pixely * pomer_stran);
                    }
                    else
                    {
                        sirka_nova = (int)(delsi_strana_pixely * pomer_stran);
                        vyska_nova = delsi_strana_pixely;
                    }
                }

                if (sirka_original > vyska_original && sirka_nova < vyska_nova)
                {
                    int pomocna = sirka_nova;
                    sirka_nova = vyska_nova;
                    vyska_nova = pomocna;
                }

                // InSampleSize is the integer ratio of the shorter original side to the shorter
                // target side: 4000 x 3000 with a limit of 1600 gives 3000 / 1200 = 2. The result
                // is about 2000 x 1500, larger than the limit, and the decoder may round values
                // that are not powers of two down.
                if (vyska_original > vyska_nova || sirka_original > sirka_nova)
                {
                    // An image that already fits keeps a sample size of 1 and is decoded at full
                    // resolution. A missing file reports 0 x 0 bounds, needs no sampling, and the
                    // second decode returns null.
                    vzorkovani = sirka_original > vyska_original ? vyska_original / vyska_nova : sirka_original / sirka_nova;
                }

                moznosti.InSampleSize = vzorkovani;
                moznosti.InJustDecodeBounds = false;

                return BitmapFactory.DecodeFile(fileName, moznosti);
            }
            catch (Exception ex)
            {
                Toast.MakeText(GlobalVars.Context_main_activity ?? Application.Context, "Chyba změny velikosti obrázku! " + ex.Message, ToastLength.Long).Show();
                ErrorLogZapisZaznam(1, "Chyba změny velikosti obrázku! " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Stops four timers in this order. The empty catch means an exception from one of them,
        /// e.g. a timer that was never created, leaves the timers after it running.
        /// </summary>
        internal static void TimeryMainActivity_StopAll()
        {
            try
            {
                GlobalVars.TimerMainActivity.Stop();
                GlobalVars.TimerMainActivity.Enabled = false;
                GlobalVars.timerKontrolaFungovani.Stop();
                GlobalVars.timerKontrolaFungovani.Enabled = false;
                GlobalVars.TimerWakelockMainActivity.Stop();
                GlobalVars.TimerWakelockMainActivity.Enabled = false;
                GlobalVars.timerTachometrFoto.Stop();
                GlobalVars.timerTachometrFoto.Enabled = false;
            }
            catch { }
        }

        /// <summary>
        /// Restarts only TimerMainActivity and timerKontrolaFungovani. The wakelock and tachometer
        /// timers stopped by TimeryMainActivity_StopAll are not restarted, and exceptions are not
        /// caught here.
        /// </summary>
        internal static void TimeryMainActivity_StartAll()
        {
            GlobalVars.TimerMainActivity.Start();
            GlobalVars.TimerMainActivity.Enabled = true;
            GlobalVars.timerKontrolaFungovani.Start();
            GlobalVars.timerKontrolaFungovani.Enabled = true;
        }

        /// <summary>
        /// Zobrazí toast v hlavním vlákně aplikace
        /// </summary>
        internal static void ShowToast(string text, bool IsToastLength_Short = false)
        {
            // Posts the toast to the main looper, so it can be called from any thread, including
            // WebClient callbacks and background tasks. The toast appears after this method has
            // returned.
            Android.OS.Handler handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
            Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
            {
                // The default argument false gives ToastLength.Long.
                ToastLength delka = IsToastLength_Short ? ToastLength.Short : ToastLength.Long;
                // Application.Context is used, so the toast does not depend on any activity being
                // alive.
                Toast.MakeText(Application.Context, text, delka).Show();
            });
            handler.Post(runnable);
        }

        #endregion




        #region FUNKCE GPS zásilek

        /// <summary>
        /// Ids of the NeprovedeneAkce rows in the GPS batch being uploaded. Filled by
        /// NeprovedeneAkceGPS_NactiOdesli and read by the completion handler in
        /// Proved_webovou_akci_GPS_modulu_ridic to delete those rows.
        /// GlobalVars.AktualneOdesilam_NeprovedeneAkceGPS stops a new batch from refilling it while
        /// an upload is in flight.
        /// </summary>
        private static List<int> idcka_provadenych_akci_GPS_list = new List<int>();

        /// <summary>
        /// Načte neprovedené GPS akce z databáze a odešle je na server
        /// </summary>
        internal static bool NeprovedeneAkceGPS_NactiOdesli()
        {
            // Returns true when nothing was attempted, because of test mode or because a send is
            // already running. Returns false when the queue was empty, a batch was started or
            // reading failed. The upload result arrives later through OnWebovaAkceGPS_Odeslano.
            bool odeslano = false;

            if (GlobalVars.Neodesilat_data)
            {
                ShowToast("POZOR TESTOVACÍ REŽIM - DATA NEJSOU ODESÍLÁNA!!! KONTAKTUJTE VÝVOJÁŘE PRO VYDÁNÍ NOVÉ VERZE PROGRAMU!!!", false);
                // In test mode true is returned although nothing was sent.
                odeslano = true;
            }
            else if (!GlobalVars.AktualneOdesilam_NeprovedeneAkceGPS)
            {
                GlobalVars.AktualneOdesilam_NeprovedeneAkceGPS = true;

                if (GlobalVars.LogovatTimery)
                {
                    ErrorLogZapisZaznam(3, "Provádění funkce odeslání GPS akcí na server...");
                }

                List<NeprovedeneAkce> neprovedene_akce_list = new List<NeprovedeneAkce>();

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        lock (GlobalVars.CollisionLock)
                        {
                            // No ORDER BY, so rows come in whatever order the database returns
                            // them, and batching follows that order.
                            neprovedene_akce_list = GlobalVars.Databaze.Query<NeprovedeneAkce>("Select * From NeprovedeneAkce");
                        }
                    }

                    if (neprovedene_akce_list.Count == 0)
                    {
                        // An empty queue also updates the last-sent timestamp, as if everything
                        // had been delivered.
                        GlobalVars.DatumCasPoslednihoOdeslaniNeprovedenychAkci = DateTime.Now;
                        GlobalVars.AktualneOdesilam_NeprovedeneAkceGPS = false;

                        if (GlobalVars.ZobrazovatToasty)
                        {
                            ShowToast("Není žádná neprovedená akce GPS a zásilek...");
                        }
                    }
                    else
                    {
                        string hlavicka = "";
                        string data_slozena = "";

                        // Clearing is allowed here because the guard above ensures no earlier
                        // batch's handler still needs this list.
                        idcka_provadenych_akci_GPS_list.Clear();

                        foreach (NeprovedeneAkce akce in neprovedene_akce_list)
                        {
                            // The 31000-character cap is checked before appending. A batch
                            // therefore stops at the first record reached after the limit, and can
                            // exceed it by one record's Parametry.
                            if (data_slozena.Length >= 31000)
                            {
                                break;
                            }

                            // A batch holds only consecutive records that share the first record's
                            // Hlavicka; the first different header ends it. Example: headers A, A,
                            // B, A send only the first two rows.
                            if (hlavicka == "")
                            {
                                hlavicka = akce.Hlavicka;
                            }

                            if (hlavicka != akce.Hlavicka)
                            {
                                break;
                            }

                            data_slozena = data_slozena + akce.Parametry;

                            // An Id is recorded only for rows whose Parametry were appended, so
                            // deletion after success matches exactly what was posted.
                            idcka_provadenych_akci_GPS_list.Add(akce.Id);
                        }

                        if ((hlavicka != "") && (data_slozena != "") && (idcka_provadenych_akci_GPS_list.Count() > 0))
                        {
                            // The guard stays set here; the completion handler of the upload
                            // clears it.
                            Proved_webovou_akci_GPS_modulu_ridic(hlavicka, data_slozena);
                        }
                        else
                        {
                            GlobalVars.AktualneOdesilam_NeprovedeneAkceGPS = false;
                        }
                    }
                }
                catch (Exception ex_000)
                {
                    GlobalVars.AktualneOdesilam_NeprovedeneAkceGPS = false;

                    ShowToast("Chyba načtení neprovedených akcí z databáze!" + System.Environment.NewLine + ex_000.Message);
                    ErrorLogZapisZaznam(2, "Chyba načtení neprovedených akcí z databáze: " + ex_000.Message);
                }
            }
            else
            {
                odeslano = true;
            }

            return odeslano;
        }

        /// <summary>
        /// Odešle složené GPS akce řidiče na server
        /// </summary>
        /// <param name="hlavicka"></param>
        /// <param name="data_slozena"></param>
        internal static void Proved_webovou_akci_GPS_modulu_ridic(string hlavicka, string data_slozena)
        {
            // Posts one header and the concatenated records asynchronously. The handler deletes
            // the rows listed in idcka_provadenych_akci_GPS_list when the server reports accepted
            // records, then clears the guard and raises OnWebovaAkceGPS_Odeslano.
            string wwwAdresaString = GlobalVars.WWW_adresa_VELRALOR_domena + "/procedure/pda_web_komunikace_multi.php";
            WebClient objWebClient = new WebClient();
            System.Net.Cache.RequestCachePolicy nocachepolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            objWebClient.CachePolicy = nocachepolicy;
            Uri adresa = new Uri(wwwAdresaString);
            NameValueCollection postData = new NameValueCollection();
            postData.Add("hlavicka", hlavicka);
            postData.Add("data", data_slozena);

            // Runs once when the upload finishes. Transport errors are classified like in the
            // other senders and leave all rows queued.
            objWebClient.UploadValuesCompleted += (sender, vysledek_www) =>
            {
                try
                {
                    if (vysledek_www.Error != null)
                    {
                        if (vysledek_www.Error.Message.Contains("Network is unreachable") || vysledek_www.Error.Message.Contains("NameResolutionFailure") || vysledek_www.Error.Message.Contains("Connection refused")
                            || vysledek_www.Error.Message.Contains("Connection timed out")
                            || vysledek_www.Error.Message.Contains("The operation has timed out")
                            || vysledek_www.Error.Message.Contains("ReceiveFailure")
                            || vysledek_www.Error.Message.Contains("Network subsystem is down") ||
                            vysledek_www.Error.Message.Contains("No route to host"))
                        {
                            // Connectivity failures are logged at type 0, and the toast is shown
                            // whatever GlobalVars.ZobrazovatToasty is set to.
                            ErrorLogZapisZaznam(0, "CHYBA internetu při stažení dat webové akce GPS: " + vysledek_www.Error.Message);
                            ShowToast("Není připojení na internet. GPS akce nebyly odeslány.");
                        }
                        else if (vysledek_www.Error.Message.Contains("TrustFailure") && vysledek_www.Error.Message.Contains("Authentication failed"))
                        {
                            ErrorLogZapisZaznam(1, "CHYBA certifikátu webu při stažení dat webové akce GPS!" + System.Environment.NewLine +
                                wwwAdresaString + System.Environment.NewLine + System.Environment.NewLine + vysledek_www.Error.Message);
                            ShowToast("CHYBA certifikátu webu!" + System.Environment.NewLine + vysledek_www.Error.Message);

                            //nastavení adresy http nebo https na funkční
                            WWW_adresa_VELRALOR_https_http_otestujNastav();
                        }
                        else
                        {
                            ErrorLogZapisZaznam(1, "CHYBA při stažení dat webové akce GPS: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + vysledek_www.Error.Message);
                            ShowToast("CHYBA při stažení dat webové akce GPS!" + System.Environment.NewLine + vysledek_www.Error.Message);
                        }
                    }
                    else
                    {
                        string vystup = "";
                        try
                        {
                            // Line breaks are removed so the '^'-separated reply splits into clean
                            // fields.
                            vystup = System.Text.Encoding.UTF8.GetString(vysledek_www.Result).Replace("\r", "").Replace("\n", "");
                            ErrorLogZapisZaznam(0, "Získán výsledek webové GPS akce v kódování UTF8.");
                        }
                        catch (WebException exwww)
                        {
                            ShowToast("Chyba získání dat z www serveru pro akci řidič v UTF8!" + exwww.Message);
                            ErrorLogZapisZaznam(1, "Chyba získání dat z www serveru pro akci řidič v UTF8: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + exwww.Message);
                        }

                        if (vystup == "")
                        {
                            try
                            {
                                vystup = System.Text.Encoding.Default.GetString(vysledek_www.Result).Replace("\r", "").Replace("\n", "");
                                ErrorLogZapisZaznam(0, "Získán výsledek webové GPS akce v kódování DEFAULT " + System.Text.Encoding.Default.EncodingName + ".");
                            }
                            catch (WebException exwww)
                            {
                                ShowToast("Chyba získání dat z www serveru pro akci řidič v DEFAULT!" + exwww.Message);
                                ErrorLogZapisZaznam(1, "Chyba získání dat z www serveru pro akci řidič v DEFAULT: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + exwww.Message);
                            }
                        }

                        if (vystup == "")
                        {
                            try
                            {
                                vystup = System.Text.Encoding.Default.GetString(vysledek_www.Result).Replace("\r", "").Replace("\n", "");
                                ErrorLogZapisZaznam(0, "Získán výsledek webové GPS akce v kódování ASCII.");
                            }
                            catch (WebException exwww)
                            {
                                ShowToast("Chyba získání dat z www serveru pro akci řidič v ASCII!" + exwww.Message);
                                ErrorLogZapisZaznam(1, "Chyba získání dat z www serveru pro akci řidič v ASCII: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + exwww.Message);
                            }
                        }

                        if (vystup == "")
                        {
                            ShowToast("Chyba WWW dat, není znám výsledek webové akce řidič...");
                            ErrorLogZapisZaznam(0, "Chyba WWW dat, není znám výsledek webové akce řidič...");
                        }
                        else if (vystup.ToUpper().Contains("SLUZBA JE DOCASNE NEDOSTUPNA"))
                        {
                            ShowToast("Nepovedlo se odeslat provedené akce - webová služba je dočasně nedostupná.");
                            ErrorLogZapisZaznam(0, "Nepovedlo se odeslat provedené akce - webová služba je dočasně nedostupná.");
                        }
                        else if (vystup.ToUpper().Contains("SPATNA IP ADRESA"))
                        {
                            ShowToast("Nepovedlo se odeslat provedené akce - špatná IP adresa, kontaktujte IT podporu!");
                            ErrorLogZapisZaznam(0, "Nepovedlo se odeslat provedené akce - špatná IP adresa, kontaktujte IT podporu!");
                        }
                        else if (vystup.ToUpper().Contains("PREKROCEN LIMIT"))
                        {
                            ShowToast("Nepovedlo se odeslat provedené akce - překročen limit komunikace, kontaktujte IT podporu!"
                                + System.Environment.NewLine + vystup);
                            ErrorLogZapisZaznam(0, "Nepovedlo se odeslat provedené akce - překročen limit komunikace, kontaktujte IT podporu!" +
                                System.Environment.NewLine + vystup);
                        }
                        else
                        {
                            string[] pole_vysledek = null;
                            // Expected reply is 'text^accepted^rejected', e.g. 'x^12^0'. The
                            // length checks leave missing fields empty.
                            pole_vysledek = vystup.Split('^', StringSplitOptions.None);
                            string pole_0 = "";
                            string pocet_spravne = "";
                            string pocet_spatne = "";

                            if (pole_vysledek.Length >= 1)
                            {
                                pole_0 = pole_vysledek[0].Trim();
                            }
                            if (pole_vysledek.Length >= 2)
                            {
                                pocet_spravne = pole_vysledek[1].Trim();
                            }
                            if (pole_vysledek.Length >= 3)
                            {
                                pocet_spatne = pole_vysledek[2].Trim().Replace("\r", "").Replace("\n", "");
                            }

                            // Only a rejected count of exactly 0 is reported as success and
                            // updates the last-sent timestamp. Any other value, including a
                            // missing field, is logged as an error with all three fields.
                            if (pocet_spatne == "0")
                            {
                                string hlaseni = "Provedeny webové akce:  " + pocet_spravne + " správně ";

                                if (GlobalVars.ZobrazovatToasty)
                                {
                                    ShowToast(hlaseni);
                                }
                                ErrorLogZapisZaznam(0, hlaseni);

                                GlobalVars.DatumCasPoslednihoOdeslaniNeprovedenychAkci = DateTime.Now;
                            }
                            else
                            {
                                string hlaseni_chyba = "Chyba při provádění procedury sql: 'PRIDEJ_GPS_DATA_MULTI' " + wwwAdresaString + " s výstupem: " + System.Environment.NewLine
                                    + pole_0 + System.Environment.NewLine + pocet_spravne + " správně" + System.Environment.NewLine + pocet_spatne + " špatně";
                                ShowToast(hlaseni_chyba);
                                ErrorLogZapisZaznam(1, hlaseni_chyba);
                            }

                            // Deletion depends only on the accepted count: when it is non-zero,
                            // every batched id is removed. Example: 'x^10^2' deletes all twelve
                            // rows of the batch.
                            if (pocet_spravne != "0" && pocet_spravne != "")
                            {
                                foreach (int idvy in idcka_provadenych_akci_GPS_list)
                                {
                                    try
                                    {
                                        lock (GlobalVars.CollisionLock)
                                        {
                                            GlobalVars.Databaze.Execute("Delete from NeprovedeneAkce where Id=?", idvy);
                                        }
                                    }
                                    catch (Exception exdb)
                                    {
                                        ShowToast("Chyba výmazu akce č. " + idvy.ToString() + " z tabulky neprovedených..." + System.Environment.NewLine + exdb.Message);
                                        ErrorLogZapisZaznam(2, "Chyba výmazu akce č. " + idvy.ToString() + " z tabulky neprovedených... " + exdb.Message);
                                    }
                                }
                            }
                        }
                    }

                    // Also reached after transport errors, so the guard is cleared and the event
                    // is raised with true after every completion.
                    GlobalVars.AktualneOdesilam_NeprovedeneAkceGPS = false;
                    OnWebovaAkceGPS_Odeslano(GlobalVars.Context_main_activity ?? Application.Context, true);
                }
                catch (WebException exwww)
                {
                    GlobalVars.AktualneOdesilam_NeprovedeneAkceGPS = false;

                    ShowToast("Chyba odeslání webových akcí řidič!" + exwww.Message);
                    ErrorLogZapisZaznam(1, "Chyba odeslání webových akcí řidič: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + exwww.Message);
                }
            };

            try
            {
                // If this call throws a WebException, no handler will run, so the catch clears the
                // guard.
                objWebClient.UploadValuesAsync(adresa, postData);
            }
            catch (WebException exwww)
            {
                GlobalVars.AktualneOdesilam_NeprovedeneAkceGPS = false;

                ShowToast("Chyba kontaktování www serveru pro akci řidič!" + exwww.Message);
                ErrorLogZapisZaznam(1, "Chyba kontaktování www serveru pro akci řidič: " + exwww.Message);
            }
        }

        /// <summary>
        /// událost po dokončení odeslání GPS akcí řidiče
        /// </summary>
        public static event EventHandler<bool> OnWebovaAkceGPS_Odeslano;

        /// <summary>
        /// Id of the photo row currently being sent by NeprovedeneAkceFOTO_NactiOdesli; set before
        /// each upload.
        /// </summary>
        private static int idcko_provedene_akce_FOTO = 0;

        /// <summary>
        /// funkce pro odeslání neodeslaných fotografií z databáze na server
        /// </summary>
        internal static bool NeprovedeneAkceFOTO_NactiOdesli()
        {
            // No in-progress flag here; FotoOdeslanoWWW_status is 0 for waiting, 2 for being sent
            // and 1 for sent. Uploads run synchronously one after another on the calling thread.
            // The return value is true only in test mode.
            bool odeslano = false;

            if (GlobalVars.Neodesilat_data)
            {
                ShowToast("POZOR TESTOVACÍ REŽIM - DATA FOTOGRAFIÍ NEJSOU ODESÍLÁNA!!! " +
                    "KONTAKTUJTE VÝVOJÁŘE PRO VYDÁNÍ NOVÉ VERZE PROGRAMU!!!", false);
                odeslano = true;
                return odeslano;
            }

            if (GlobalVars.LogovatTimery)
            {
                ErrorLogZapisZaznam(3, "Provádění funkce odeslání akcí FOTO na server...");
            }

            List<ZasilkaFoto> zasilkafoto = new List<ZasilkaFoto>();

            try
            {
                //načtu pole foto akcí a dám jim stav odesílání...
                lock (GlobalVars.CollisionLock)
                {
                    // Only status 0 rows are selected, so rows another run has set to 2 are
                    // skipped.
                    zasilkafoto = GlobalVars.DatabazeFoto.Query<ZasilkaFoto>("Select * From ZasilkaFoto where FotoOdeslanoWWW_status=?", 0);
                }

                if (zasilkafoto.Count == 0)
                {
                    if (GlobalVars.ZobrazovatToasty)
                    {
                        ShowToast("Není žádná neprovedená akce FOTO...");
                    }
                }
                else
                {
                    // All selected rows are set to 2 before any upload starts, so a call running
                    // at the same time finds none of them.
                    foreach (ZasilkaFoto foto in zasilkafoto)
                    {
                        // If the process ends before the finally block runs, rows stay at 2 and
                        // the status 0 query above no longer selects them.
                        foto.FotoOdeslanoWWW_status = 2;//status probíhá

                        lock (GlobalVars.CollisionLock)
                        {
                            GlobalVars.DatabazeFoto.Update(foto);
                        }
                    }

                    foreach (ZasilkaFoto foto in zasilkafoto)
                    {
                        // Set before each upload, so it holds the id of the row being processed,
                        // also after an exception.
                        idcko_provedene_akce_FOTO = foto.Id;

                        // GpsParametryString is passed on as the parametry field and trimmed by
                        // the upload method.
                        string data_gps_slozena = foto.GpsParametryString;

                        // A row is sent when Shipment_num, Rok and Pobocka are all positive, or
                        // when it is of type 120, 10001, 10002, 131 or 132, which may lack
                        // shipment data. It also needs image bytes and a non-empty
                        // Stredisko_velralor. Rows failing these tests stay at 2 until the finally
                        // block resets them, so they are checked again on every run.
                        if ((foto.Shipment_num > 0 && foto.Rok > 0 && foto.Pobocka > 0)
                            || (foto.TypAkce == 120 || foto.TypAkce == 10001 || foto.TypAkce == 10002 || foto.TypAkce == 131 || foto.TypAkce == 132))
                        {
                            if (foto.Foto_byte.Length > 0 && foto.Stredisko_velralor != "")
                            {
                                // File name sent in the multipart header: 'Foto_' by default,
                                // 'DodaciList_' for type 110, and tachometer names for types 131
                                // and 132.
                                string jmeno_fotky = "Foto_" + GlobalVars.PrijmeniRidic + "_" + foto.Id.ToString();

                                if (foto.TypAkce == 110)
                                {
                                    jmeno_fotky = "DodaciList_" + GlobalVars.PrijmeniRidic + "_" + foto.Id.ToString();
                                }
                                else if (foto.TypAkce == 131 || foto.TypAkce == 132)
                                {
                                    jmeno_fotky = "Tachometr Start " + foto.Id.ToString();
                                    if (foto.TypAkce == 132)
                                    {
                                        jmeno_fotky = "Tachometr Konec " + foto.Id.ToString();
                                    }

                                    // The coefficient is cut out of the local path after the
                                    // marker: it starts 16 characters after the marker index (the
                                    // 15-character marker and one separator) and drops the last
                                    // four characters. Example: a path ending
                                    // 'Tachometr_Start_1.25.jpg' gives '1.25'. A path too short
                                    // for this throws, and the name stays without the coefficient.
                                    int indexcoefic = foto.CestaFotoLokal.IndexOf("Tachometr_Start");
                                    if (indexcoefic == -1)
                                    {
                                        indexcoefic = foto.CestaFotoLokal.IndexOf("Tachometr_Konec");
                                    }
                                    if (indexcoefic >= 0)
                                    {
                                        try
                                        {
                                            string coeficient_tachometru = foto.CestaFotoLokal.Substring(indexcoefic + 16, foto.CestaFotoLokal.Length - indexcoefic - 20);
                                            jmeno_fotky = jmeno_fotky + " " + coeficient_tachometru;
                                        }
                                        catch { };
                                    }
                                }

                                // A return of 1 means the server confirmed the upload. Any other
                                // value sets the row back to 0 for a later retry.
                                if (Proved_webovou_akci_FOTO_modulu_ridic(foto.Shipment_num, foto.Rok, foto.Pobocka, data_gps_slozena, foto.Foto_byte, jmeno_fotky, foto.TypAkce) == 1)
                                {
                                    // FotoOdeslanoWWW_stav mirrors the status as a boolean.
                                    foto.FotoOdeslanoWWW_status = 1;//status odesláno
                                    foto.FotoOdeslanoWWW_stav = true;
                                }
                                else
                                {
                                    foto.FotoOdeslanoWWW_status = 0;//status neodesláno
                                    foto.FotoOdeslanoWWW_stav = false;
                                }

                                lock (GlobalVars.CollisionLock)
                                {
                                    GlobalVars.DatabazeFoto.Update(foto);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex_000)
            {
                // An exception here, including one from writing the request stream in the upload
                // method, stops the loop. Rows not yet processed are still at 2 and are reset
                // below.
                ShowToast("Chyba načtení neprovedených akcí FOTO z databáze!" +
                    System.Environment.NewLine + ex_000.Message);
                ErrorLogZapisZaznam(2, "Chyba načtení neprovedených akcí FOTO z databáze: " + ex_000.Message);
            }
            finally
            {
                try
                {
                    // Runs on every exit: rows still at 2, whether skipped by the filters or left
                    // by an exception, go back to 0 so they do not stay in progress.
                    foreach (ZasilkaFoto foto in zasilkafoto.Where(f => f.FotoOdeslanoWWW_status == 2))
                    {
                        foto.FotoOdeslanoWWW_status = 0;//status neodesláno

                        lock (GlobalVars.CollisionLock)
                        {
                            GlobalVars.DatabazeFoto.Update(foto);
                        }
                    }
                }
                catch { }
            }

            return odeslano;
        }

        /// <summary>
        /// funkce provede odeslání dat foto (dodací list může být bez dat - foto bylo uloženo jen pro fotku zásilky samotné)
        /// </summary>
        /// <param name="shipment_num"></param>
        /// <param name="data_gps_slozena"></param>
        /// <param name="obrazek_byte"></param>
        /// <param name="jmeno_souboru"></param>
        /// <returns></returns>
        internal static int Proved_webovou_akci_FOTO_modulu_ridic(long shipment_num, int rok, int pobocka, string data_gps_slozena,
            byte[] obrazek_byte, string jmeno_souboru, int typ_akce)
        {
            // Sends one image synchronously as multipart/form-data. Returns 1 when the first
            // '^'-separated field of the reply is 1, otherwise 0. The request stream is written
            // outside the try, so a failure while connecting or writing is passed on to the
            // caller.
            int odeslano = 0;

            // Types below 100 are treated as 100. The type also chooses the endpoint below.
            if (typ_akce < 100)
            {
                typ_akce = 100;
            }

            // Default endpoint, used for ordinary shipment photos and for type 110.
            string wwwAdresaString = GlobalVars.WWW_adresa_VELRALOR_domena + "/procedure/pda_web_komunikace_foto.php";

            // Types 120, 10001 and 10002 are sent as 120 to the photo-to-branch script, and 130,
            // 131 and 132 as 130 to the tachometer script. Every other type keeps its value.
            // Because typ_akce is overwritten here, later comparisons see only the normalised
            // value.
            switch (typ_akce)
            {
                case 120:
                case 10001:
                case 10002:
                    typ_akce = 120;
                    wwwAdresaString = GlobalVars.WWW_adresa_VELRALOR_domena + "/procedure/pda_app_foto2pobocka.php";
                    break;
                case 130:
                case 131:
                case 132:
                    typ_akce = 130;
                    wwwAdresaString = GlobalVars.WWW_adresa_VELRALOR_domena + "/procedure/pda_app_foto_tachometr2pobocka.php";
                    break;

            }

            Uri adresaGPSzasilkafoto = new Uri(wwwAdresaString);

            // A random GUID is used as the multipart boundary, so it is very unlikely to appear in
            // the field values or the image bytes.
            string boundary = Guid.NewGuid().ToString();
            string outerboundaryformat = string.Format("--{0}", boundary);


            // The multipart body is written by hand below, so the request is built with
            // HttpWebRequest and its request stream.
            var request = (HttpWebRequest)WebRequest.Create(adresaGPSzasilkafoto);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Credentials = CredentialCache.DefaultCredentials;
            request.PreAuthenticate = true;
            // Asks for Czech replies first, then English.
            request.Headers.Add("Accept-Language", "cs, en");
            // The charset parameter declares the text parts as UTF-8, which matches how
            // headerTemplate is encoded below.
            request.ContentType = string.Format("multipart/form-data;charset=utf-8;boundary={0}", boundary);

            // Text fields come first. Each starts with the boundary line, a Content-Disposition
            // line and an empty line before its value. The template ends with the headers of the
            // file part, so the JPEG bytes follow directly.
            string headerTemplate = outerboundaryformat + "\r\n"
                            + "Content-Disposition:form-data;name=\"typ_akce\"\r\n\r\n" + typ_akce.ToString() + "\r\n"
                            + outerboundaryformat + "\r\n"
                            + "Content-Disposition:form-data;name=\"shipment_num\"\r\n\r\n" + shipment_num.ToString() + "\r\n"
                            + outerboundaryformat + "\r\n"
                            + "Content-Disposition:form-data;name=\"rok\"\r\n\r\n" + rok.ToString() + "\r\n"
                            + outerboundaryformat + "\r\n"
                            + "Content-Disposition:form-data;name=\"pobocka\"\r\n\r\n" + pobocka.ToString() + "\r\n"
                            + outerboundaryformat + "\r\n"
                                 + "Content-Disposition:form-data;name=\"kod_strediska\"\r\n\r\n" + GlobalVars.Stredisko_velralor + "\r\n"
                            + outerboundaryformat + "\r\n"
                                + "Content-Disposition:form-data;name=\"ID_ridice\"\r\n\r\n" + GlobalVars.IdGlobalRidice.ToString() + "\r\n"
                            + outerboundaryformat + "\r\n"
                                + "Content-Disposition:form-data;name=\"ID_zarizeni\"\r\n\r\n" + GlobalVars.ID_zarizeni_string + "\r\n"
                            + outerboundaryformat + "\r\n"
                            + "Content-Disposition:form-data;name=\"parametry\"\r\n\r\n" + data_gps_slozena.Trim() + "\r\n"
                            + outerboundaryformat + "\r\n"
                            + "Content-Disposition:form-data;name=\"OBRAZEK_VELRALOR_ZASILKA\";filename=\"" + jmeno_souboru + "\"\r\n"
                            + "Content-Type:image/jpeg\r\n\r\n";


            // Tachometer uploads send soupiska from
            // GlobalVars.Aktualni_soupiska_text_bez_strediska instead of shipment_num and
            // parametry.
            if (typ_akce == 130 || typ_akce == 131 || typ_akce == 132)
            {
                headerTemplate = outerboundaryformat + "\r\n"
                            + "Content-Disposition:form-data;name=\"typ_akce\"\r\n\r\n" + typ_akce.ToString() + "\r\n"
                            + outerboundaryformat + "\r\n"
                            + "Content-Disposition:form-data;name=\"rok\"\r\n\r\n" + rok.ToString() + "\r\n"
                            + outerboundaryformat + "\r\n"
                            + "Content-Disposition:form-data;name=\"pobocka\"\r\n\r\n" + pobocka.ToString() + "\r\n"
                            + outerboundaryformat + "\r\n"
                                 + "Content-Disposition:form-data;name=\"soupiska\"\r\n\r\n" + GlobalVars.Aktualni_soupiska_text_bez_strediska + "\r\n"
                            + outerboundaryformat + "\r\n"
                            + "Content-Disposition:form-data;name=\"kod_strediska\"\r\n\r\n" + GlobalVars.Stredisko_velralor + "\r\n"
                            + outerboundaryformat + "\r\n"
                                + "Content-Disposition:form-data;name=\"ID_ridice\"\r\n\r\n" + GlobalVars.IdGlobalRidice.ToString() + "\r\n"
                            + outerboundaryformat + "\r\n"
                                + "Content-Disposition:form-data;name=\"ID_zarizeni\"\r\n\r\n" + GlobalVars.ID_zarizeni_string + "\r\n"
                             + outerboundaryformat + "\r\n"
                            + "Content-Disposition:form-data;name=\"OBRAZEK_VELRALOR_ZASILKA\";filename=\"" + jmeno_souboru + "\"\r\n"
                            + "Content-Type:image/jpeg\r\n\r\n";
            }




            // Field values with accents, such as centre codes or names, are therefore sent as
            // UTF-8 bytes.
            byte[] headerbytesheader = Encoding.UTF8.GetBytes(headerTemplate);
            byte[] trailer = Encoding.UTF8.GetBytes("\r\n" + outerboundaryformat + "\r\n");

            // Header, image and trailer are written in this order. Opening the stream connects to
            // the server, so network failures here throw before the try below.
            using (Stream poststream = request.GetRequestStream())
            {
                poststream.Write(headerbytesheader, 0, headerbytesheader.Length);
                poststream.Write(obrazek_byte, 0, obrazek_byte.Length);
                poststream.Write(trailer, 0, trailer.Length);
                poststream.Close();
            }

            HttpWebResponse resp = null;

            try
            {
                // GetResponse throws a WebException for HTTP error statuses as well as transport
                // failures; both end in the catch and return 0.
                resp = (HttpWebResponse)request.GetResponse();
                using (var sr = new StreamReader(resp.GetResponseStream()))
                {
                    // The whole reply body is read as text.
                    string txtresult = sr.ReadToEnd();
                    // The same three server markers as in the other senders are checked before the
                    // result field. On any of them 0 is returned and the row is retried later.
                    if (txtresult.ToUpper().Contains("SLUZBA JE DOCASNE NEDOSTUPNA"))
                    {
                        ShowToast("Nepovedlo se odeslat foto dodacího listu - webová služba je dočasně nedostupná.");
                        ErrorLogZapisZaznam(0, "Nepovedlo se odeslat foto dodacího listu - webová služba je dočasně nedostupná.");
                    }
                    else if (txtresult.ToUpper().Contains("SPATNA IP ADRESA"))
                    {
                        ShowToast("Nepovedlo se odeslat foto dodacího listu - špatná IP adresa, kontaktujte IT podporu!");
                        ErrorLogZapisZaznam(0, "Nepovedlo se odeslat foto dodacího listu - špatná IP adresa, kontaktujte IT podporu!");
                    }
                    else if (txtresult.ToUpper().Contains("PREKROCEN LIMIT"))
                    {
                        ShowToast("Nepovedlo se odeslat foto dodacího listu - překročen limit komunikace, kontaktujte IT podporu!"
                            + System.Environment.NewLine + txtresult);
                        ErrorLogZapisZaznam(0, "Nepovedlo se odeslat foto dodacího listu - překročen limit komunikace, kontaktujte IT podporu!" +
                            System.Environment.NewLine + txtresult);
                    }
                    else
                    {
                        // A reply with '^' is judged only by its first field, e.g. '1^...'
                        // succeeds and '0^...' fails. A reply without '^' is treated as an error
                        // text.
                        if (txtresult.Contains("^"))//nezkoumám dopredu zda jde o fotografii nebo dodaci list
                        {
                            string[] vystuppole = null;
                            vystuppole = txtresult.Split('^', StringSplitOptions.None);
                            string vystup1 = "";
                            string vystup2 = "";
                            string vystup3 = "";
                            if (vystuppole.Length >= 1) { vystup1 = vystuppole[0].Trim(); }
                            if (vystuppole.Length >= 2) { vystup2 = vystuppole[1].Trim(); }
                            if (vystuppole.Length >= 3) { vystup3 = vystuppole[2].Trim(); }

                            // Only a first field of 1 sets the result to 1; the other fields are
                            // not used.
                            if (vystup1 == "1")
                            {
                                odeslano = 1;

                                // Success messages differ by type: 110, the 120 group and all
                                // other types.
                                if (typ_akce == 110)//nejde o foto ale jen o dodací list
                                {
                                    if (GlobalVars.ZobrazovatToasty)
                                    {
                                        ShowToast("Provedena webová akce foto dodacího listu zásilky číslo " + shipment_num.ToString() + ".");
                                    }
                                    ErrorLogZapisZaznam(0, "Provedena webová akce foto dodacího listu zásilky číslo " + shipment_num.ToString() + ".");
                                }
                                else
                                {
                                    switch (typ_akce)
                                    {
                                        case 120:
                                        case 10001:
                                        case 10002:

                                            // Photos in the 120 group may have shipment_num 0, so
                                            // the message leaves out the number in that case.
                                            if (shipment_num > 0)
                                            {
                                                if (GlobalVars.ZobrazovatToasty)
                                                {
                                                    ShowToast("Provedena webová akce foto bez dat zásilky číslo " + shipment_num.ToString() + ".");
                                                }
                                                ErrorLogZapisZaznam(0, "Provedena webová akce foto bez dat zásilky číslo " + shipment_num.ToString() + ".");

                                            }
                                            else
                                            {
                                                if (GlobalVars.ZobrazovatToasty)
                                                {
                                                    ShowToast("Provedena webová akce foto bez dat.");
                                                }
                                                ErrorLogZapisZaznam(0, "Provedena webová akce foto bez dat.");
                                            }

                                            break;

                                        default:

                                            if (GlobalVars.ZobrazovatToasty)
                                            {
                                                ShowToast("Provedena webová akce foto zásilky číslo " + shipment_num.ToString() + ".");
                                            }
                                            ErrorLogZapisZaznam(0, "Provedena webová akce foto zásilky číslo " + shipment_num.ToString() + ".");
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // A reply whose first field is not 1 is logged in full together
                                // with the endpoint.
                                ShowToast("Chyba při provádění webové akce foto, výsledek uložení není úspěšný, informace zapsány do logu...");
                                ErrorLogZapisZaznam(1, "Chyba při provádění webové akce foto: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + txtresult);
                            }
                        }
                        else if (typ_akce == 110)
                        {
                            ShowToast("Webová akce foto dodacího listu nebyla na serveru provedena, chybná odpověď serveru: " + txtresult);
                            ErrorLogZapisZaznam(1, "Webová akce foto dodacího listu nebyla na serveru provedena, chybná odpověď serveru: " +
                                System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + txtresult);
                        }
                        else
                        {
                            switch (typ_akce)
                            {
                                case 120:
                                case 10001:
                                case 10002:
                                    ShowToast("Webová akce foto bez dat nebyla na serveru provedena, chybná odpověď serveru: " + txtresult);
                                    ErrorLogZapisZaznam(1, "Webová akce foto bez dat nebyla na serveru provedena, chybná odpověď serveru: " +
                                        System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + txtresult);
                                    break;

                                default:
                                    ShowToast("Webová akce foto nebyla na serveru provedena, chybná odpověď serveru: " + txtresult);
                                    ErrorLogZapisZaznam(1, "Webová akce foto nebyla na serveru provedena, chybná odpověď serveru: " +
                                        System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + txtresult);
                                    break;
                            }
                        }
                    }
                }
                // Returned after a complete reply; the final return is reached only through the
                // catch.
                return odeslano;
            }
            catch (WebException ex)
            {
                if (typ_akce == 110)
                {
                    ShowToast("Chyba získávání odpovědi ze serveru při odeslání dodacího listu!" + System.Environment.NewLine + ex.Message);
                    ErrorLogZapisZaznam(1, "Chyba získávání odpovědi ze serveru při odeslání dodacího listu: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + ex.Message);
                }
                else
                {
                    switch (typ_akce)
                    {
                        case 120:
                        case 10001:
                        case 10002:
                            ShowToast("Chyba získávání odpovědi ze serveru při odeslání fotografií bez dat zásilky!" + System.Environment.NewLine + ex.Message);
                            ErrorLogZapisZaznam(1, "Chyba získávání odpovědi ze serveru při odeslání fotografií bez dat zásilky: " +
                                System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + ex.Message);
                            break;

                        default:
                            ShowToast("Chyba získávání odpovědi ze serveru při odeslání fotografií!" + System.Environment.NewLine + ex.Message);
                            ErrorLogZapisZaznam(1, "Chyba získávání odpovědi ze serveru při odeslání fotografií: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + ex.Message);
                            break;
                    }
                }

                resp?.Close();
            }
            finally
            {
                request = null;
            }

            return odeslano;
        }

        #endregion




        #region FUNKCE Error log

        /// <summary>
        /// Procedura pro odeslání error logu
        /// </summary>
        internal static void Proved_webovou_akci_ErrorLog()
        {
            if (GlobalVars.Neodesilat_data)
            {
                ShowToast("POZOR TESTOVACÍ REŽIM - DATA ERROR LOGU NEJSOU ODESÍLÁNA!!! KONTAKTUJTE VÝVOJÁŘE PRO VYDÁNÍ NOVÉ VERZE PROGRAMU!!!",
                    false);
                return;
            }

            // Guard against overlapping uploads of the log. Each exit path below clears it,
            // including the completion handler.
            if (!GlobalVars.AktualneOdesilam_ErrorLog)
            {
                GlobalVars.AktualneOdesilam_ErrorLog = true;

                if (GlobalVars.LogovatTimery)
                {
                    ErrorLogZapisZaznam(3, "Provádění funkce odeslání ErrorLogu na server...");
                }

                List<ErrorLog> records_list = new List<ErrorLog>();

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        //pokud je zaškrtnuto, všechny hlášky včetně podrobných
                        if (GlobalVars.ErrorLog_odesilatVse)
                        {
                            // Only unsent rows with a non-empty Stredisko_velralor and a positive
                            // IdGlobalRidice qualify, so entries written before a driver logs in
                            // stay local. Sorting by centre and driver keeps rows with the same
                            // header together for the batching below.
                            records_list = GlobalVars.Databaze.Query<ErrorLog>("Select * From ErrorLog where OdeslanoWWW=? and coalesce(Stredisko_velralor,'')<>'' and IdGlobalRidice>0  order by Stredisko_velralor, IdGlobalRidice", false);
                        }
                        else
                        {
                            // By default only types 1 and 3 are uploaded;
                            // GlobalVars.ErrorLog_odesilatVse includes all types.
                            records_list = GlobalVars.Databaze.Query<ErrorLog>("Select * From ErrorLog where OdeslanoWWW=? and coalesce(Stredisko_velralor,'')<>'' and IdGlobalRidice>0 and (Typ=1 or Typ=3)  order by Stredisko_velralor, IdGlobalRidice", false);
                        }
                    }

                    // Empty selection: the guard is released because no upload starts.
                    if (records_list.Count == 0)
                    {
                        GlobalVars.AktualneOdesilam_ErrorLog = false;
                        if (GlobalVars.ZobrazovatToasty)
                        {
                            ShowToast("Není žádná neprovedená akce ErrorLog...");
                        }
                    }
                    else
                    {
                        // Ids are collected in a local list, and the completion handler captures
                        // that list. This differs from the GPS sender's static list.
                        List<int> idcka_provadenych_akci_ErrorLog_list = new List<int>();
                        string hlavicka = "";
                        string data_gps_slozena = "";

                        // popis_minuly and the counter detect runs of identical consecutive
                        // descriptions.
                        string popis_minuly = "první průběh";
                        int pocitadlo_stejnych_za_sebou = 0;

                        foreach (ErrorLog record in records_list)
                        {
                            // The 30000-character cap is checked before appending, as in the GPS
                            // sender.
                            if (data_gps_slozena.Length >= 30000)
                            {
                                break;
                            }

                            if (hlavicka == "")
                            {
                                // The header is 'centre^driver id'. The first row with a different
                                // pair ends the batch, and the remaining rows wait for a later
                                // call.
                                hlavicka = record.Stredisko_velralor + "^" + record.IdGlobalRidice.ToString();
                            }

                            if (hlavicka != (record.Stredisko_velralor + "^" + record.IdGlobalRidice.ToString()))
                            {
                                break;
                            }

                            // Date and time are written without zero padding, e.g. a record at
                            // 7:05:09 gets '7:5:9' as its time part.
                            string datum = record.Datum_p.Day.ToString() + "." + record.Datum_p.Month.ToString() + "." + record.Datum_p.Year.ToString() + " "
                                + record.Datum_p.Hour.ToString() + ":" + record.Datum_p.Minute.ToString() + ":" + record.Datum_p.Second.ToString();

                            // The counter counts repeats of the previous description. For
                            // descriptions A, A, A, A, B it takes the values 0, 1, 2, 3, 0, so the
                            // fourth A is left out of the text.
                            if (popis_minuly == record.Popis)
                            {
                                pocitadlo_stejnych_za_sebou++;
                            }
                            else
                            {
                                pocitadlo_stejnych_za_sebou = 0;
                            }
                            popis_minuly = record.Popis;

                            // Carets and dollars inside the description become '&' because they
                            // separate fields and records. Each record is
                            // 'type^version^date^description$'.
                            if (pocitadlo_stejnych_za_sebou < 3)//pokud se stejné hlášky za sebou opakují, odešlou se jen tři z nich
                            {
                                data_gps_slozena = data_gps_slozena + record.Typ.ToString() + "^"
                                   + record.VerzeCislo.ToString() + "^"
                                   + datum + "^"
                                   + record.Popis.Replace("^", "&").Replace("$", "&") + "$";
                            }

                            // Ids of left-out repeats are still collected, so they are marked sent
                            // with the batch although their text was not uploaded.
                            idcka_provadenych_akci_ErrorLog_list.Add(record.Id);
                        }

                        // If nothing was put together, the else branch releases the guard.
                        if ((hlavicka != "") && (data_gps_slozena != "") && (idcka_provadenych_akci_ErrorLog_list.Count() > 0))
                        {
                            string wwwAdresaString = GlobalVars.WWW_adresa_VELRALOR_domena + "/procedure/pda_web_komunikace_err_log.php";
                            WebClient objWebClient = new WebClient { Encoding = System.Text.Encoding.UTF8 };
                            Uri adresa = new Uri(wwwAdresaString);
                            NameValueCollection postData = new NameValueCollection();
                            // Posted as the two form fields hlavicka and parametry.
                            postData.Add("hlavicka", hlavicka);
                            postData.Add("parametry", data_gps_slozena);

                            try
                            {
                                objWebClient.UploadValuesCompleted += (sender, vysledek_www) =>
                                {
                                    if (vysledek_www.Error != null)
                                    {
                                        if (vysledek_www.Error.Message.Contains("Network is unreachable") || vysledek_www.Error.Message.Contains("NameResolutionFailure") || vysledek_www.Error.Message.Contains("Connection refused")
                                            || vysledek_www.Error.Message.Contains("Connection timed out")//Signaled when a request takes to long to process and is aborted.
                                            || vysledek_www.Error.Message.Contains("The operation has timed out")//Signaled when a socket connection attempt takes too long to process and is aborted.
                                            || vysledek_www.Error.Message.Contains("ReceiveFailure")
                                            || vysledek_www.Error.Message.Contains("Network subsystem is down") ||
                                            vysledek_www.Error.Message.Contains("No route to host"))
                                        {
                                            // Connectivity failures are logged at type 0 with the
                                            // endpoint; the toast depends on
                                            // GlobalVars.ZobrazovatToasty.
                                            ErrorLogZapisZaznam(0, "CHYBA internetu WWW ErrorLogu: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + vysledek_www.Error.Message);

                                            if (GlobalVars.ZobrazovatToasty)
                                            {
                                                ShowToast("Není připojení na internet. ErrorLog nebyl odeslán.");
                                            }
                                        }
                                        else if (vysledek_www.Error.Message.Contains("TrustFailure") && vysledek_www.Error.Message.Contains("Authentication failed"))
                                        {
                                            ErrorLogZapisZaznam(1, "CHYBA certifikátu webu při ErrorLogu!" + System.Environment.NewLine + 
                                                wwwAdresaString + System.Environment.NewLine + System.Environment.NewLine + vysledek_www.Error.Message);
                                            ShowToast("CHYBA certifikátu webu!" + System.Environment.NewLine + vysledek_www.Error.Message);

                                            //nastavení adresy http nebo https na funkční
                                            WWW_adresa_VELRALOR_https_http_otestujNastav();
                                        }
                                        else
                                        {
                                            ErrorLogZapisZaznam(1, "CHYBA WWW ErrorLogu: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + vysledek_www.Error.Message);
                                            if (GlobalVars.ZobrazovatToasty)
                                            {
                                                ShowToast("CHYBA WWW ErrorLogu!" + System.Environment.NewLine + vysledek_www.Error.Message);
                                            }
                                        }

                                        GlobalVars.AktualneOdesilam_ErrorLog = false;
                                        return;
                                    }

                                    if (vysledek_www != null)
                                    {
                                        if (vysledek_www.Result.ToString() != "")
                                        {
                                            string vystup = "";
                                            try
                                            {
                                                vystup = System.Text.Encoding.UTF8.GetString(vysledek_www.Result);
                                            }
                                            catch (WebException exwww)
                                            {
                                                ShowToast("Chyba získání výsledku WWW ErrorLog v kódování UTF8!" + System.Environment.NewLine + exwww.Message);
                                                ErrorLogZapisZaznam(1, "Chyba získání výsledku WWW ErrorLog v kódování UTF8: " + System.Environment.NewLine
                                                    + wwwAdresaString + System.Environment.NewLine + exwww.Message);
                                            }

                                            if (vystup == "")
                                            {
                                                try
                                                {
                                                    vystup = System.Text.Encoding.Default.GetString(vysledek_www.Result);
                                                }
                                                catch (WebException exwww)
                                                {
                                                    ShowToast("Chyba získání výsledku WWW ErrorLog v kódování default!" + System.Environment.NewLine + exwww.Message);
                                                    ErrorLogZapisZaznam(1, "Chyba získání výsledku WWW ErrorLog v kódování default: " + System.Environment.NewLine
                                                        + wwwAdresaString + System.Environment.NewLine + exwww.Message);
                                                }
                                            }

                                            if (vystup == "")
                                            {
                                                try
                                                {
                                                    vystup = System.Text.Encoding.ASCII.GetString(vysledek_www.Result);
                                                }
                                                catch (WebException exwww)
                                                {
                                                    ShowToast("Chyba získání výsledku WWW ErrorLog v kódování ASCII!" + System.Environment.NewLine + exwww.Message);
                                                    ErrorLogZapisZaznam(1, "Chyba získání výsledku WWW ErrorLog v kódování ASCII: " + System.Environment.NewLine
                                                       + wwwAdresaString + System.Environment.NewLine + exwww.Message);
                                                }
                                            }

                                            // An empty reply is only toasted, and all rows stay
                                            // unsent.
                                            if ((vystup == null) || (vystup == ""))
                                            {
                                                ShowToast("Chyba! Prázdný výsledek WWW ErrorLog...");
                                            }
                                            else
                                            {
                                                if (vystup.ToUpper().Contains("SLUZBA JE DOCASNE NEDOSTUPNA"))
                                                {
                                                    ShowToast("Nepovedlo se odeslat log chyb - webová služba je dočasně nedostupná.");
                                                    ErrorLogZapisZaznam(0, "Nepovedlo se odeslat log chyb - webová služba je dočasně nedostupná.");
                                                }
                                                else if (vystup.ToUpper().Contains("SPATNA IP ADRESA"))
                                                {
                                                    ShowToast("Nepovedlo se odeslat log chyb - špatná IP adresa, kontaktujte IT podporu!");
                                                    ErrorLogZapisZaznam(0, "Nepovedlo se odeslat log chyb - špatná IP adresa, kontaktujte IT podporu!");
                                                }
                                                else if (vystup.ToUpper().Contains("PREKROCEN LIMIT"))
                                                {
                                                    ShowToast("Nepovedlo se odeslat log chyb - překročen limit komunikace, kontaktujte IT podporu!"
                                                        + System.Environment.NewLine + vystup);
                                                    ErrorLogZapisZaznam(0, "Nepovedlo se odeslat log chyb - překročen limit komunikace, kontaktujte IT podporu!" +
                                                        System.Environment.NewLine + vystup);
                                                }
                                                else
                                                {
                                                    string[] pole_vysledek = null;
                                                    pole_vysledek = vystup.Split('^', StringSplitOptions.None);
                                                    string pole_0 = "";
                                                    string pole_1 = "";

                                                    if (pole_vysledek.Length >= 1)
                                                    {
                                                        pole_0 = pole_vysledek[0].Trim();
                                                    }
                                                    if (pole_vysledek.Length >= 2)
                                                    {
                                                        pole_1 = pole_vysledek[1].Trim();
                                                    }

                                                    // Success is a first reply field of exactly 1. Then
                                                    // every collected id, including left-out repeats,
                                                    // gets OdeslanoWWW true. Any other reply leaves all
                                                    // rows for the next run.
                                                    if (pole_0 == "1")
                                                    {

                                                        if (GlobalVars.ZobrazovatToasty)
                                                        {
                                                            ShowToast("Provedeno úspěšně " + idcka_provadenych_akci_ErrorLog_list.Count.ToString() + " ErrorLog webových akcí...");
                                                        }

                                                        foreach (int idvy in idcka_provadenych_akci_ErrorLog_list)
                                                        {
                                                            try
                                                            {
                                                                lock (GlobalVars.CollisionLock)
                                                                {
                                                                    GlobalVars.Databaze.Execute("Update ErrorLog set OdeslanoWWW=? where Id=?", true, idvy);
                                                                }
                                                            }
                                                            catch (Exception exdb)
                                                            {
                                                                ShowToast("Chyba nastavení akce č. " + idvy.ToString() +
                                                                    " z tabulky ErrorLog na True..." + System.Environment.NewLine + exdb.Message);
                                                                ErrorLogZapisZaznam(2, "Chyba nastavení akce č. " + idvy.ToString() + " z tabulky ErrorLog na True... " + exdb.Message);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (GlobalVars.ZobrazovatToasty)
                                                        {
                                                            ShowToast("Nepovedlo se provést " + idcka_provadenych_akci_ErrorLog_list.Count.ToString() + " ErrorLog webových akcí: " + vystup);
                                                            
                                                        }
                                                        ErrorLogZapisZaznam(1, "Nepovedlo se provést " + idcka_provadenych_akci_ErrorLog_list.Count.ToString() + " ErrorLog webových akcí: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + vystup);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Clears the guard after every reply that was not a transport
                                    // error.
                                    GlobalVars.AktualneOdesilam_ErrorLog = false;
                                    return;
                                };
                            }
                            catch (WebException exwww)
                            {
                                GlobalVars.AktualneOdesilam_ErrorLog = false;

                                ShowToast("Chyba kontaktování www serveru pro odeslání ErrorLogu!" + exwww.Message);
                                ErrorLogZapisZaznam(1, "Chyba kontaktování www serveru odeslání ErrorLogu: " + System.Environment.NewLine +
                                    wwwAdresaString + System.Environment.NewLine + exwww.Message);
                            }

                            try
                            {
                                // Starts the upload asynchronously. If this call throws, no
                                // handler will run, so the catch clears the guard.
                                objWebClient.UploadValuesAsync(adresa, postData);
                            }
                            catch (Exception ex)
                            {
                                GlobalVars.AktualneOdesilam_ErrorLog = false;

                                ShowToast("Chyba kontaktování serveru za účelem předání ErrorLogu!" + System.Environment.NewLine + ex.Message);
                                ErrorLogZapisZaznam(1, "Chyba kontaktování serveru za účelem předání ErrorLogu: " + System.Environment.NewLine +
                                    wwwAdresaString + System.Environment.NewLine + ex.Message);
                            }
                        }
                        else
                        {
                            GlobalVars.AktualneOdesilam_ErrorLog = false;
                        }
                    }
                }
                catch (Exception ex_000)
                {
                    GlobalVars.AktualneOdesilam_ErrorLog = false;
                    ShowToast("Chyba načtení neprovedených akcí ErrorLog z databáze!" + System.Environment.NewLine + ex_000.Message);
                    ErrorLogZapisZaznam(2, "Chyba načtení neprovedených akcí ErrorLog z databáze: " + ex_000.Message);
                }
            }
        }

        #endregion




        #region FUNKCE pro změnu zboží zásilek

        /// <summary>
        /// Procedura pro odeslání změn zboží zásilek
        /// </summary>
        internal static void Proved_webovou_akci_GoodsChange()
        {
            if (GlobalVars.Neodesilat_data)
            {
                ShowToast("POZOR TESTOVACÍ REŽIM - DATA ERROR LOGU NEJSOU ODESÍLÁNA!!! KONTAKTUJTE VÝVOJÁŘE PRO VYDÁNÍ NOVÉ VERZE PROGRAMU!!!",
                    false);
                return;
            }

            // Guard against overlapping uploads of goods changes, cleared on every exit path
            // below.
            if (!GlobalVars.AktualneOdesilam_GoodsChange)
            {
                GlobalVars.AktualneOdesilam_GoodsChange = true;

                if (GlobalVars.LogovatTimery)
                {
                    ErrorLogZapisZaznam(3, "Provádění funkce odeslání GoodsChange na server...");
                }

                List<ZasilkaZboziZmeneno> records_list = new List<ZasilkaZboziZmeneno>();

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        lock (GlobalVars.CollisionLock)
                        {
                            // Selects every unsent change with no ordering. There is no header, so
                            // all rows can share one batch up to the size limit.
                            records_list = GlobalVars.Databaze.Query<ZasilkaZboziZmeneno>("Select * From ZasilkaZboziZmeneno where OdeslanoWWW=?", false);
                        }
                    }

                    // Empty selection: the guard is released because no upload starts.
                    if (records_list.Count == 0)
                    {
                        GlobalVars.AktualneOdesilam_GoodsChange = false;
                        if (GlobalVars.ZobrazovatToasty)
                        {
                            ShowToast("Není žádná neprovedená akce GoodsChange...");
                        }
                    }
                    else
                    {
                        List<int> idcka_provadenych_akci_GoodsChange_list = new List<int>();
                        string data_gps_slozena = "";

                        foreach (ZasilkaZboziZmeneno record in records_list)
                        {
                            // The 30000-character cap is checked before appending; the remaining
                            // rows wait for the next call.
                            if (data_gps_slozena.Length >= 30000)
                            {
                                break;
                            }

                            // Same unpadded date and time format as in the error log upload.
                            string datum = record.Datum_p.Day.ToString() + "." + record.Datum_p.Month.ToString() + "." + record.Datum_p.Year.ToString() + " "
                                + record.Datum_p.Hour.ToString() + ":" + record.Datum_p.Minute.ToString() + ":" + record.Datum_p.Second.ToString();

                            // Nineteen '^'-separated fields in a fixed order, ending with the date
                            // and the '$' record terminator. Numbers are formatted with the
                            // current culture, so decimal values may contain a comma.
                            data_gps_slozena = data_gps_slozena + record.Rok.ToString() + "^" + record.Pobocka.ToString() + "^" + record.Zasilka_cislo.ToString() + "^"
                                + record.Shipment_num.ToString() + "^" + record.Centre_origin + "^" + record.SoupiskaPD + "^"
                                + record.SoupiskaMesic.ToString() + "^" + record.SoupiskaCislo.ToString() + "^" + record.Rank.ToString()
                                + "^" + record.Kusy.ToString() + "^" + record.Baleni + "^" + record.Hmotnost.ToString() + "^"
                                + record.Objem.ToString() + "^" + record.Delka.ToString() + "^" + record.Sirka.ToString() + "^" + record.Vyska.ToString() + "^"
                                + record.IdGlobalRidice.ToString() + "^" + record.StrediskoZmena + "^" + datum + "$";

                            // ZboziID identifies each row for the update after success.
                            idcka_provadenych_akci_GoodsChange_list.Add(record.ZboziID);
                        }

                        // Only the data string and the id list must be non-empty; otherwise the
                        // else branch clears the guard.
                        if ((data_gps_slozena != "") && (idcka_provadenych_akci_GoodsChange_list.Count() > 0))
                        {
                            string wwwAdresaString = GlobalVars.WWW_adresa_VELRALOR_domena + "/procedure/pda_web_komunikace_goods_change.php";
                            WebClient objWebClient = new WebClient { Encoding = System.Text.Encoding.UTF8 };
                            Uri adresa = new Uri(wwwAdresaString);
                            NameValueCollection postData = new NameValueCollection();
                            // The whole batch goes in the single form field parametry.
                            postData.Add("parametry", data_gps_slozena);

                            try
                            {
                                objWebClient.UploadValuesCompleted += (sender, vysledek_www) =>
                                {
                                    if (vysledek_www.Error != null)
                                    {
                                        if (vysledek_www.Error.Message.Contains("Network is unreachable") || vysledek_www.Error.Message.Contains("NameResolutionFailure") || vysledek_www.Error.Message.Contains("Connection refused")
                                            || vysledek_www.Error.Message.Contains("Connection timed out")//Signaled when a request takes to long to process and is aborted.
                                            || vysledek_www.Error.Message.Contains("The operation has timed out")//Signaled when a socket connection attempt takes too long to process and is aborted.
                                            || vysledek_www.Error.Message.Contains("ReceiveFailure")
                                            || vysledek_www.Error.Message.Contains("Network subsystem is down") ||
                                            vysledek_www.Error.Message.Contains("No route to host"))
                                        {
                                            ErrorLogZapisZaznam(0, "CHYBA internetu WWW GoodsChange: " + vysledek_www.Error.Message);

                                            if (GlobalVars.ZobrazovatToasty)
                                            {
                                                ShowToast("Není připojení na internet. Změna zboží nebyla odeslána.");
                                            }
                                        }
                                        else if (vysledek_www.Error.Message.Contains("TrustFailure") && vysledek_www.Error.Message.Contains("Authentication failed"))
                                        {
                                            ErrorLogZapisZaznam(1, "CHYBA certifikátu webu při GoodsChange!" + System.Environment.NewLine +
                                                wwwAdresaString + System.Environment.NewLine + System.Environment.NewLine + vysledek_www.Error.Message);
                                            ShowToast("CHYBA certifikátu webu!" + System.Environment.NewLine + vysledek_www.Error.Message);

                                            //nastavení adresy http nebo https na funkční
                                            WWW_adresa_VELRALOR_https_http_otestujNastav();
                                        }
                                        else
                                        {
                                            ErrorLogZapisZaznam(1, "CHYBA WWW GoodsChange: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + vysledek_www.Error.Message);
                                            if (GlobalVars.ZobrazovatToasty)
                                            {
                                                ShowToast("CHYBA WWW GoodsChange!" + System.Environment.NewLine + vysledek_www.Error.Message);
                                            }
                                        }

                                        GlobalVars.AktualneOdesilam_GoodsChange = false;
                                        return;
                                    }

                                    if (vysledek_www != null)
                                    {
                                        if (vysledek_www.Result.ToString() != "")
                                        {
                                            string vystup = "";
                                            try
                                            {
                                                vystup = System.Text.Encoding.UTF8.GetString(vysledek_www.Result);
                                            }
                                            catch (WebException exwww)
                                            {
                                                ShowToast("Chyba získání výsledku WWW GoodsChange v kódování UTF8!" + System.Environment.NewLine + exwww.Message);
                                                ErrorLogZapisZaznam(1, "Chyba získání výsledku WWW GoodsChange v kódování UTF8: " + System.Environment.NewLine
                                                    + wwwAdresaString + System.Environment.NewLine + exwww.Message);
                                            }

                                            if (vystup == "")
                                            {
                                                try
                                                {
                                                    vystup = System.Text.Encoding.Default.GetString(vysledek_www.Result);
                                                }
                                                catch (WebException exwww)
                                                {
                                                    ShowToast("Chyba získání výsledku WWW GoodsChange v kódování default!" + System.Environment.NewLine + exwww.Message);
                                                    ErrorLogZapisZaznam(1, "Chyba získání výsledku WWW GoodsChange v kódování default: " + System.Environment.NewLine
                                                        + wwwAdresaString + System.Environment.NewLine + exwww.Message);
                                                }
                                            }

                                            if (vystup == "")
                                            {
                                                try
                                                {
                                                    vystup = System.Text.Encoding.ASCII.GetString(vysledek_www.Result);
                                                }
                                                catch (WebException exwww)
                                                {
                                                    ShowToast("Chyba získání výsledku WWW GoodsChange v kódování ASCII!" + System.Environment.NewLine + exwww.Message);
                                                    ErrorLogZapisZaznam(1, "Chyba získání výsledku WWW GoodsChange v kódování ASCII: " + System.Environment.NewLine
                                                       + wwwAdresaString + System.Environment.NewLine + exwww.Message);
                                                }
                                            }

                                            if ((vystup == null) || (vystup == ""))
                                            {
                                                ShowToast("Chyba! Prázdný výsledek WWW GoodsChange...");
                                            }
                                            else
                                            {
                                                if (vystup.ToUpper().Contains("SLUZBA JE DOCASNE NEDOSTUPNA"))
                                                {
                                                    ShowToast("Nepovedlo se odeslat změnu zboží - webová služba je dočasně nedostupná.");
                                                    ErrorLogZapisZaznam(0, "Nepovedlo se odeslat změnu zboží - webová služba je dočasně nedostupná.");
                                                }
                                                else if (vystup.ToUpper().Contains("SPATNA IP ADRESA"))
                                                {
                                                    ShowToast("Nepovedlo se odeslat změnu zboží - špatná IP adresa, kontaktujte IT podporu!");
                                                    ErrorLogZapisZaznam(0, "Nepovedlo se odeslat změnu zboží - špatná IP adresa, kontaktujte IT podporu!");
                                                }
                                                else if (vystup.ToUpper().Contains("PREKROCEN LIMIT"))
                                                {
                                                    ShowToast("Nepovedlo se odeslat změnu zboží - překročen limit komunikace, kontaktujte IT podporu!"
                                                        + System.Environment.NewLine + vystup);
                                                    ErrorLogZapisZaznam(0, "Nepovedlo se odeslat změnu zboží - překročen limit komunikace, kontaktujte IT podporu!" +
                                                        System.Environment.NewLine + vystup);
                                                }
                                                else
                                                {
                                                    string[] pole_vysledek = null;
                                                    pole_vysledek = vystup.Split('^', StringSplitOptions.None);
                                                    string pole_0 = "";
                                                    string pole_1 = "";

                                                    if (pole_vysledek.Length >= 1)
                                                    {
                                                        pole_0 = pole_vysledek[0].Trim();
                                                    }
                                                    if (pole_vysledek.Length >= 2)
                                                    {
                                                        pole_1 = pole_vysledek[1].Trim();
                                                    }

                                                    // A reply whose first field is 1 marks every
                                                    // collected ZboziID row as sent. Any other reply
                                                    // leaves them all for the next run.
                                                    if (pole_0 == "1")
                                                    {

                                                        if (GlobalVars.ZobrazovatToasty )
                                                        {
                                                            ShowToast("Provedeno úspěšně " + idcka_provadenych_akci_GoodsChange_list.Count.ToString() + " GoodsChange webových akcí...");
                                                        }

                                                        foreach (int idvy in idcka_provadenych_akci_GoodsChange_list)
                                                        {
                                                            try
                                                            {
                                                                lock (GlobalVars.CollisionLock)
                                                                {
                                                                    GlobalVars.Databaze.Execute("Update ZasilkaZboziZmeneno set OdeslanoWWW=? where ZboziID=?", true, idvy);
                                                                }
                                                            }
                                                            catch (Exception exdb)
                                                            {
                                                                ShowToast("Chyba nastavení akce č. " + idvy.ToString() +
                                                                    " z tabulky GoodsChange na True..." + System.Environment.NewLine + exdb.Message);
                                                                ErrorLogZapisZaznam(2, "Chyba nastavení akce č. " + idvy.ToString() + " z tabulky GoodsChange na True... " + exdb.Message);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (GlobalVars.ZobrazovatToasty)
                                                        {
                                                            ShowToast("Nepovedlo se provést " + idcka_provadenych_akci_GoodsChange_list.Count.ToString() + " GoodsChange webových akcí: " + vystup);
                                                        }
                                                        ErrorLogZapisZaznam(1, "Nepovedlo se provést " + idcka_provadenych_akci_GoodsChange_list.Count.ToString() + " GoodsChange webových akcí: " + System.Environment.NewLine + wwwAdresaString + System.Environment.NewLine + vystup);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    GlobalVars.AktualneOdesilam_GoodsChange = false;
                                    return;
                                };
                            }
                            catch (WebException exwww)
                            {
                                GlobalVars.AktualneOdesilam_GoodsChange = false;

                                ShowToast("Chyba kontaktování www serveru pro odeslání GoodsChange!" + exwww.Message);

                                ErrorLogZapisZaznam(1, "Chyba kontaktování www serveru odeslání GoodsChange: " + System.Environment.NewLine +
                                   wwwAdresaString + System.Environment.NewLine + exwww.Message);
                            }

                            try
                            {
                                // If this call throws, no handler will run, so the catch clears
                                // the guard.
                                objWebClient.UploadValuesAsync(adresa, postData);
                            }
                            catch (Exception ex)
                            {
                                GlobalVars.AktualneOdesilam_GoodsChange = false;

                                ShowToast("Chyba kontaktování serveru za účelem předání GoodsChange!" + System.Environment.NewLine + ex.Message);
                                ErrorLogZapisZaznam(1, "Chyba kontaktování serveru za účelem předání GoodsChange: " + System.Environment.NewLine +
                                   wwwAdresaString + System.Environment.NewLine + ex.Message);
                            }
                        }
                        else
                        {
                            GlobalVars.AktualneOdesilam_GoodsChange = false;

                        }
                    }
                }
                catch (Exception ex_000)
                {
                    GlobalVars.AktualneOdesilam_GoodsChange = false;

                    ShowToast("Chyba načtení neprovedených akcí GoodsChange z databáze!" + System.Environment.NewLine + ex_000.Message);
                    ErrorLogZapisZaznam(2, "Chyba načtení neprovedených akcí GoodsChange z databáze: " + ex_000.Message);
                }
            }
        }

        #endregion

        #endregion


        #region PROCEDURY BEZ ODESÍLÁNÍ na WWW

        /// <summary>
        /// Insertuje do NeprovedeneAkce záznam akce k pozdějšímu odeslání
        /// </summary>
        /// <param name="transport_id"></param>
        /// <param name="stredisko_velralor"></param>
        /// <param name="typ_neprovedene_akce"></param>
        /// <param name="hlavicka"></param>
        /// <param name="gps_parametry"></param>
        /// <returns></returns>
        internal static bool Insert_neprovedene_akce(int transport_id, string stredisko_velralor, int typ_neprovedene_akce, string hlavicka, string gps_parametry)
        {
            // Stores a ready-made header and parameter string in NeprovedeneAkce for
            // NeprovedeneAkceGPS_NactiOdesli to send later. GlobalVars.MaxIdNeprovedeneAkce is set
            // to the table's current maximum Id, or to 0 if the query fails, and the record takes
            // that value as its Id.
            try
            {
                lock (GlobalVars.CollisionLock)
                {
                    GlobalVars.MaxIdNeprovedeneAkce = GlobalVars.Databaze.ExecuteScalar<int>("Select max(Id) AS Id From NeprovedeneAkce");
                }
            }
            catch
            {
                GlobalVars.MaxIdNeprovedeneAkce = 0;
            }

            NeprovedeneAkce zaznam = new NeprovedeneAkce
            {
                Id = GlobalVars.MaxIdNeprovedeneAkce,
                Datum_p = DateTime.Now,
                TransportID = transport_id,
                Stredisko_velralor = stredisko_velralor,
                TypAkce = typ_neprovedene_akce,
                Hlavicka = hlavicka,
                Parametry = gps_parametry
            };

            // Returns false only when the insert throws; the failure is also written to the error
            // log.
            lock (GlobalVars.CollisionLock)
            {
                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.Databaze.Insert(zaznam);
                    }

                }
                catch (Exception ex)
                {
                    // The toast is created on the calling thread, unlike the ShowToast call in the
                    // other overload.
                    Toast.MakeText(GlobalVars.Context_main_activity ?? Application.Context, "Chyba aktualizace soupisky v místní databázi: " + ex.Message, ToastLength.Long).Show();
                    ErrorLogZapisZaznam(2, "Chyba aktualizace soupisky v místní databázi: " + ex.Message);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the header and the GPS parameter string from raw values and queues them as one
        /// NeprovedeneAkce record.
        /// </summary>
        internal static bool Insert_neprovedene_akce(int transport_id, string stredisko_velralor, int typ_neprovedene_akce, string cislo_soupisky_slozene, string cislo_zasilky_scan_slozene,
            int aktualni_rok, int aktualni_pobocka, double gps_zemepisna_delka_decimal, double gps_zemepisna_sirka_decimal, double gps_celkova_vzdalenost,
                int gps_pocet_satelitu, int gps_nadmorska_vyska, float gps_rychlost, DateTime ? datum_dalsiho_dodani_zasilky, string auth_code_platebni_karta)
        {
            // Header 'soupiska^year^branch^device id^' with a trailing caret. Records with
            // identical headers are later sent together in one batch.
            string hlavicka = cislo_soupisky_slozene + "^" + aktualni_rok.ToString() + "^" + aktualni_pobocka.ToString() + "^" + GlobalVars.ID_zarizeni_string + "^";
            // gps_rychlost is cast from float to int, which truncates, e.g. 12.9 becomes 12. The
            // current time is used as the event time.
            string gps_parametry = Gps_data_preved_na_string_multi(typ_neprovedene_akce, cislo_zasilky_scan_slozene, DateTime.Now, gps_zemepisna_delka_decimal,
                gps_zemepisna_sirka_decimal, gps_celkova_vzdalenost, gps_nadmorska_vyska, (int)gps_rychlost, datum_dalsiho_dodani_zasilky, 
                gps_pocet_satelitu, auth_code_platebni_karta);

            // The Id comes from incrementing GlobalVars.MaxIdNeprovedeneAkce in memory without
            // reading the table, so that value must already match the table's maximum.
            NeprovedeneAkce zaznam = new NeprovedeneAkce
            {
                Id = ++GlobalVars.MaxIdNeprovedeneAkce,
                Datum_p = DateTime.Now,
                TransportID = transport_id,
                Stredisko_velralor = stredisko_velralor,
                TypAkce = typ_neprovedene_akce,
                Hlavicka = hlavicka,
                Parametry = gps_parametry
            };

            lock (GlobalVars.CollisionLock)
            {
                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.Databaze.Insert(zaznam);
                    }

                }
                catch (Exception ex)
                {
                    Funkce.ShowToast("Chyba aktualizace soupisky v místní databázi: " + ex.Message);
                    Funkce.ErrorLogZapisZaznam(2, "Chyba aktualizace soupisky v místní databázi: " + ex.Message);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Pro načtení jen nejvice vzdaleneho bodu poloměru
        /// </summary>
        /// <param name="transportID"></param>
        /// <returns></returns>
        internal static double GPSVzdalenostKmSoupiska_nacist(int transportID)
        {
            // Returns VzdalenostCelkem from the first SoupiskyVzdalenosti row of the transport.
            // Returns 0 when transportID is not positive, when no row exists or when the query
            // fails.
            double vzdalenost = 0;

            if (transportID > 0)
            {
                try
                {
                    List<SoupiskyVzdalenosti> maxvzdalenost = new List<SoupiskyVzdalenosti>();
                    lock (GlobalVars.CollisionLock)
                    {
                        maxvzdalenost = GlobalVars.Databaze.Query<SoupiskyVzdalenosti>("Select * From SoupiskyVzdalenosti where TransportID=?", transportID);
                    }

                    if (maxvzdalenost.Count > 0)
                    {
                        vzdalenost = maxvzdalenost[0].VzdalenostCelkem;

                        // The stored circle centre is copied into GlobalVars only on the first
                        // successful load. Later calls leave the in-memory centre unchanged, so
                        // values updated during the session are not overwritten from the database.
                        if (!GlobalVars.KruhStredLocationPosledni_jiz_jednou_nacteno)
                        {
                            GlobalVars.KruhStredLocationPosledni_longitude = maxvzdalenost[0].KruhStredLocation_longitude;
                            GlobalVars.KruhStredLocationPosledni_latitude = maxvzdalenost[0].KruhStredLocation_latitude;
                            GlobalVars.KruhStredLocationPosledni_jiz_jednou_nacteno = true;
                        }
                    }

                }
                catch (Exception ex)
                {
                    Toast.MakeText(GlobalVars.Context_main_activity ?? Application.Context, "Nepovedlo se načíst ujetou vzdálednost z databáze...", ToastLength.Long).Show();
                    ErrorLogZapisZaznam(2, "Nepovedlo se načíst ujetou vzdálednost z databáze: " + ex.Message);
                }
            }

            return vzdalenost;
        }

        /// <summary>
        /// Zapíše záznam do ErrorLogu
        /// typ: ladící informace = 0, chyba = 1, ostatní infomace 2, debugovací = 3
        /// </summary>
        /// <param name="typ"></param>
        /// <param name="popis"></param>
        internal static bool ErrorLogZapisZaznam(int typ, string popis)
        {
            // Returns true when the row was inserted, and false when GlobalVars.Databaze is not
            // open yet or the insert failed. Rows start with OdeslanoWWW false for
            // Proved_webovou_akci_ErrorLog, and the driver and centre stored with them decide
            // whether they are ever uploaded.
            bool zapsano = false;

            try
            {
                if (GlobalVars.Databaze != null)
                {
                    ErrorLog errorlog = new ErrorLog
                    {
                        Typ = typ,
                        Popis = popis,
                        Datum_p = DateTime.Now,
                        VerzeCislo = GlobalVars.VerzeCislo,
                        IdGlobalRidice = GlobalVars.IdGlobalRidice,
                        Stredisko_velralor = GlobalVars.Stredisko_velralor,
                        OdeslanoWWW = false
                    };

                    // The message also goes to the Android log, tagged with the application name
                    // resource, before the database insert is attempted.
                    Android.Util.Log.Info(Application.Context.GetString(Resource.String.ApplicationNameString), "CHYBA TYP " + typ.ToString() + "; " + popis);
                    lock (GlobalVars.CollisionLock)
                    {
                        // The Id is assigned by incrementing GlobalVars.MaxIdErrorLog inside the
                        // lock, so concurrent writers get distinct ids as long as the counter was
                        // started from the table's maximum.
                        errorlog.Id = ++GlobalVars.MaxIdErrorLog;
                        GlobalVars.Databaze.Insert(errorlog);
                        zapsano = true;
                    }
                }
            }
            catch (Exception ex)
            {
                zapsano = false;

                // A failure is only toasted and not logged again, so this method does not call
                // itself.
                ShowToast("Chyba ukládání záznamu do logu!" + System.Environment.NewLine + ex.Message);
            }

            return zapsano;
        }

        /// <summary>
        /// Current date as day, month and year without zero padding, e.g. day 5 and month 3 give
        /// '5.3.' followed by the year. An empty separator means '.', while null is not replaced
        /// and adds nothing.
        /// </summary>
        internal static string Datum_aktual_textove(string oddelovac)
        {
            if (oddelovac == "") { oddelovac = "."; }

            return DateTime.Now.Day.ToString() + oddelovac + DateTime.Now.Month.ToString() + oddelovac + DateTime.Now.Year.ToString();
        }

        /// <summary>
        /// Same format as Datum_aktual_textove for a given date.
        /// </summary>
        internal static string Datum_textove(DateTime datum_cas, string oddelovac)
        {
            if (oddelovac == "") { oddelovac = "."; }

            return datum_cas.Day.ToString() + oddelovac + datum_cas.Month.ToString() + oddelovac + datum_cas.Year.ToString();
        }

        /// <summary>
        /// Current time with hours, minutes and seconds padded to two digits, e.g. 7:05:09 gives
        /// '07:05:09'. An empty separator means ':'.
        /// </summary>
        internal static string Cas_aktual_textove(string oddelovac)
        {
            if (oddelovac == "") { oddelovac = ":"; }

            int hod = DateTime.Now.Hour;
            int min = DateTime.Now.Minute;
            int sec = DateTime.Now.Second;

            string hodinydvojne;
            if (hod < 10)
            {
                hodinydvojne = "0" + hod.ToString();
            }
            else
            {
                hodinydvojne = hod.ToString();
            }

            string minutydvojne;
            if (min < 10)
            {
                minutydvojne = "0" + min.ToString();
            }
            else
            {
                minutydvojne = min.ToString();
            }

            string sekunddvojne;
            if (sec < 10)
            {
                sekunddvojne = "0" + sec.ToString();
            }
            else
            {
                sekunddvojne = sec.ToString();
            }



            return hodinydvojne + oddelovac + minutydvojne + oddelovac + sekunddvojne;
        }

        /// <summary>
        /// Same padded format as Cas_aktual_textove for a given time.
        /// </summary>
        internal static string Cas_textove(DateTime datum_cas, string oddelovac)
        {
            if (oddelovac == "") { oddelovac = ":"; }

            int hod = datum_cas.Hour;
            int min = datum_cas.Minute;
            int sec = datum_cas.Second;

            string hodinydvojne;
            if (hod < 10)
            {
                hodinydvojne = "0" + hod.ToString();
            }
            else
            {
                hodinydvojne = hod.ToString();
            }

            string minutydvojne;
            if (min < 10)
            {
                minutydvojne = "0" + min.ToString();
            }
            else
            {
                minutydvojne = min.ToString();
            }

            string sekunddvojne;
            if (sec < 10)
            {
                sekunddvojne = "0" + sec.ToString();
            }
            else
            {
                sekunddvojne = sec.ToString();
            }



            return hodinydvojne + oddelovac + minutydvojne + oddelovac + sekunddvojne;
        }

        /// <summary>
        /// Parses numbers written with either '.' or ',' as decimal separator, whatever the current
        /// culture is. Both spellings are parsed with the current culture, and the result whose
        /// whole part matches the digits before the first separator wins. Returns 0 for null, for
        /// the listed zero spellings and for text that cannot be parsed.
        /// </summary>
        internal static double StringToDouble(string text)
        {
            double vystup = 0;

            try
            {
                // Common zero spellings return at once because the logic below treats a zero
                // result as a failed parse.
                if (
                    text == null ||
                    text == "0" ||
                    text == "0.0" ||
                    text == "0,0" ||
                    text == "0.00" ||
                    text == "0,00" ||
                    text == "0.000" ||
                    text == "0,000" ||
                    text == "0.0000" ||
                    text == "0,0000"
                    )
                {
                    return 0;
                }

                // Spaces are removed first, so '1 234,5' is read as 1234,5.
                text = text.Replace(" ", "");

                double vystup_tecka_dbl;
                // TryParse uses the current culture and allows group separators. In a culture with
                // a '.' decimal and ',' grouping, '50,08' gives 50.08 here and 5008 on the next
                // line. In a culture with a ',' decimal, the dot spelling fails and stays 0.
                double.TryParse(text.Replace(",", "."), out vystup_tecka_dbl);
                double vystup_carka_dbl;
                double.TryParse(text.Replace(".", ","), out vystup_carka_dbl);

                // When both spellings parsed, the one whose truncated value equals the integer
                // before the separator wins. For '50,08' in the first culture above that integer
                // is 50, so 50.08 is chosen over 5008.
                if (vystup_tecka_dbl != 0 && vystup_carka_dbl != 0)
                {
                    int vystup_tecka_trunc_int = (int)Math.Truncate(vystup_tecka_dbl);
                    int vystup_carka_trunc_int = (int)Math.Truncate(vystup_carka_dbl);

                    string text_bez_tecky = text;
                    int indextecky = text.Replace(",", ".").IndexOf(".");
                    if (indextecky >= 0)
                    {
                        text_bez_tecky = text.Substring(0, indextecky);
                    }

                    int text_bez_tecky_int;
                    int.TryParse(text_bez_tecky, out text_bez_tecky_int);

                    if (text_bez_tecky_int == vystup_tecka_trunc_int)
                    {
                        vystup = vystup_tecka_dbl;
                    }
                    else if (text_bez_tecky_int == vystup_carka_trunc_int)
                    {
                        vystup = vystup_carka_dbl;
                    }
                    else
                    {
                        // When neither matches, only the integer part is kept, the fraction is
                        // dropped, and a debug entry is logged.
                        vystup = text_bez_tecky_int;
                        ErrorLogZapisZaznam(3, "CHYBA při převodu textu '" + text + "' na double!" + System.Environment.NewLine +
                            "text_bez_tecky_int " + text_bez_tecky_int.ToString() + " <> vystup_tecka_trunc_int " + vystup_tecka_trunc_int.ToString() + " ani vystup_carka_trunc_int"
                            + vystup_carka_trunc_int.ToString() + "!");
                    }
                }
                else if (vystup_tecka_dbl != 0)
                {
                    // Only one spelling parsed, e.g. '50.08' in a culture with a decimal comma, so
                    // that value is used directly.
                    vystup = vystup_tecka_dbl;
                }
                else if (vystup_carka_dbl != 0)
                {
                    vystup = vystup_carka_dbl;
                }
                else
                {
                    // Both failed or both gave zero: the result stays 0 and a type 3 entry is
                    // logged.
                    ErrorLogZapisZaznam(3, "CHYBA při převodu textu '" + text + "' na double!" + System.Environment.NewLine +
                            "vystup_tecka_dbl " + vystup_tecka_dbl.ToString() + " ani vystup_carka_dbl " + vystup_carka_dbl.ToString() + " není rozdílná od nuly!");
                }
            }
            catch (Exception ex)
            {
                ShowToast("CHYBA převodu textu '" + text + "' na číslo double!"+ System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(0, "CHYBA převodu textu '" + text + "' na číslo double!" + System.Environment.NewLine + ex.Message);
            }

            return vystup;
        }

        /// <summary>
        /// Same algorithm as StringToDouble with float precision, so values beyond about seven
        /// significant digits are rounded, e.g. 14.421234 may lose its last digit.
        /// </summary>
        internal static float StringToFloat(string text)
        {
            float vystup = 0;

            try
            {
                if (
                    text == null ||
                    text == "0" ||
                    text == "0.0" ||
                    text == "0,0" ||
                    text == "0.00" ||
                    text == "0,00" ||
                    text == "0.000" ||
                    text == "0,000" ||
                    text == "0.0000" ||
                    text == "0,0000"
                    )
                {
                    return 0;
                }

                text = text.Replace(" ", "");

                float vystup_tecka_float;
                float.TryParse(text.Replace(",", "."), out vystup_tecka_float);
                float vystup_carka_float;
                float.TryParse(text.Replace(".", ","), out vystup_carka_float);

                if (vystup_tecka_float != 0 && vystup_carka_float != 0)
                {
                    int vystup_tecka_trunc_int = (int)Math.Truncate(vystup_tecka_float);
                    int vystup_carka_trunc_int = (int)Math.Truncate(vystup_carka_float);

                    string text_bez_tecky = text;
                    int indextecky = text.Replace(",", ".").IndexOf(".");
                    if (indextecky >= 0)
                    {
                        text_bez_tecky = text.Substring(0, text.Replace(",", ".").IndexOf("."));
                    }

                    int text_bez_tecky_int;
                    int.TryParse(text_bez_tecky, out text_bez_tecky_int);

                    if (text_bez_tecky_int == vystup_tecka_trunc_int)
                    {
                        vystup = vystup_tecka_float;
                    }
                    else if (text_bez_tecky_int == vystup_carka_trunc_int)
                    {
                        vystup = vystup_carka_float;
                    }
                    else
                    {
                        vystup = text_bez_tecky_int;
                        ErrorLogZapisZaznam(3, "CHYBA při převodu textu '" + text + "' na float!" + System.Environment.NewLine +
                            "text_bez_tecky_int " + text_bez_tecky_int.ToString() + " <> vystup_tecka_trunc_int " + vystup_tecka_trunc_int.ToString() + " ani vystup_carka_trunc_int"
                            + vystup_carka_trunc_int.ToString() + "!");
                    }
                }
                else if (vystup_tecka_float != 0)
                {
                    vystup = vystup_tecka_float;
                }
                else if (vystup_carka_float != 0)
                {
                    vystup = vystup_carka_float;
                }
                else
                {
                    ErrorLogZapisZaznam(3, "CHYBA při převodu textu '" + text + "' na float!" + System.Environment.NewLine +
                            "vystup_tecka_float " + vystup_tecka_float.ToString() + " ani vystup_carka_float " + vystup_carka_float.ToString() + " není rozdílná od nuly!");
                }
            }
            catch (Exception ex)
            {
                ShowToast("CHYBA převodu textu '" + text + "' na číslo float!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(0, "CHYBA převodu textu '" + text + "' na číslo float!" + System.Environment.NewLine + ex.Message);
            }

            return vystup;
        }

        /// <summary>
        /// Same structure for integers, but int.TryParse accepts only an optional sign and digits.
        /// Any text containing '.' or ',' fails in both spellings and returns 0 with a debug entry,
        /// e.g. '12.5' gives 0, while '1 234' gives 1234 after the spaces are removed.
        /// </summary>
        internal static int StringToInt(string text)
        {
            int vystup = 0;

            try
            {
                if (
                    text == null ||
                    text == "0" ||
                    text == "0.0" ||
                    text == "0,0" ||
                    text == "0.00" ||
                    text == "0,00" ||
                    text == "0.000" ||
                    text == "0,000" ||
                    text == "0.0000" ||
                    text == "0,0000"
                    )
                {
                    return 0;
                }

                text = text.Replace(" ", "");

                int vystup_tecka_int;
                int.TryParse(text.Replace(",", "."), out vystup_tecka_int);
                int vystup_carka_int;
                int.TryParse(text.Replace(".", ","), out vystup_carka_int);

                // Both spellings succeed only for text without separators, where they are equal,
                // so the first branch returns that value.
                if (vystup_tecka_int != 0 && vystup_carka_int != 0)
                {
                    string text_bez_tecky = text;
                    int indextecky = text.Replace(",", ".").IndexOf(".");
                    if (indextecky >= 0)
                    {
                        text_bez_tecky = text.Substring(0, text.Replace(",", ".").IndexOf("."));
                    }

                    int text_bez_tecky_int;
                    int.TryParse(text_bez_tecky, out text_bez_tecky_int);

                    if (text_bez_tecky_int == vystup_tecka_int)
                    {
                        vystup = vystup_tecka_int;
                    }
                    else if (text_bez_tecky_int == vystup_carka_int)
                    {
                        vystup = vystup_carka_int;
                    }
                    else
                    {
                        vystup = text_bez_tecky_int;
                        ErrorLogZapisZaznam(3, "CHYBA při převodu textu '" + text + "' na integer!" + System.Environment.NewLine +
                            "text_bez_tecky_int " + text_bez_tecky_int.ToString() + " <> vystup_tecka_int " + vystup_tecka_int.ToString() + " ani vystup_carka_int"
                            + vystup_carka_int.ToString() + "!");
                    }
                }
                else if (vystup_tecka_int != 0)
                {
                    vystup = vystup_tecka_int;
                }
                else if (vystup_carka_int != 0)
                {
                    vystup = vystup_carka_int;
                }
                else
                {
                    ErrorLogZapisZaznam(3, "CHYBA při převodu textu '" + text + "' na integer!" + System.Environment.NewLine +
                            "vystup_tecka_int " + vystup_tecka_int.ToString() + " ani vystup_carka_int " + vystup_carka_int.ToString() + " není rozdílná od nuly!");
                }
            }
            catch (Exception ex)
            {
                ShowToast("CHYBA převodu textu '" + text + "' na číslo integer!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(0, "CHYBA převodu textu '" + text + "' na číslo integer!" + System.Environment.NewLine + ex.Message);
            }

            return vystup;
        }

        /// <summary>
        /// Builds one queued record: type^code^date
        /// time^gps_delka^gps_sirka^distance^altitude^speed^next delivery date^accuracy^driver
        /// id^auth code^$. Coordinates keep 6 decimals, distance 3, altitude and accuracy 1,
        /// formatted with the current culture. The '$' separates records when
        /// NeprovedeneAkceGPS_NactiOdesli joins them.
        /// </summary>
        internal static string Gps_data_preved_na_string_multi(int typ_neprovedene_akce, string carovy_kod, DateTime datum_cas, double gps_delka, double gps_sirka, double gps_vzdalenost,
                double gps_nadmorska_vyska, int gps_rychlost, DateTime? datum_dalsiho_dodani_zasilky, double gps_pocet_satelitu_accuracy, string auth_code_platebni_karta)
        {
            string vystup = "";

            vystup = vystup + typ_neprovedene_akce.ToString() + "^";

            if (carovy_kod != null)
            {
                // A bare 10-character shipment number gets '101' appended, giving the 13-character
                // form with a rank. Carets are removed so the code keeps its field position. A
                // null code leaves the field empty.
                if (carovy_kod.Length == 10)
                {
                    carovy_kod = carovy_kod + "101";
                }
                vystup = vystup + carovy_kod.Replace("^", "").Trim();
            }
            vystup = vystup + "^";


            // Uses the unpadded date helper and the padded time helper with their default
            // separators, e.g. '5.3.' plus the year, a space and '07:05:09'.
            vystup = vystup + (Datum_textove(datum_cas, "") + " " + Cas_textove(datum_cas, "")).ToString().Replace("^", "").Trim() + "^";
            vystup = vystup + Math.Round(gps_delka, 6).ToString() + "^";
            vystup = vystup + Math.Round(gps_sirka, 6).ToString() + "^";
            vystup = vystup + Math.Round(gps_vzdalenost, 3).ToString() + "^";
            vystup = vystup + Math.Round(gps_nadmorska_vyska, 1).ToString() + "^";
            vystup = vystup + gps_rychlost.ToString() + "^";

            // A null next-delivery date leaves the field empty but keeps its caret.
            if (datum_dalsiho_dodani_zasilky != null)
            {
                vystup = vystup + datum_dalsiho_dodani_zasilky.Value.Day.ToString() + "." + datum_dalsiho_dodani_zasilky.Value.Month.ToString() + "." + datum_dalsiho_dodani_zasilky.Value.Year.ToString();
            }
            vystup = vystup + "^";

            vystup = vystup + Math.Round(gps_pocet_satelitu_accuracy, 1).ToString() + "^";

            vystup = vystup + GlobalVars.IdGlobalRidice.ToString() + "^";

            // The auth code is appended as given; null adds nothing.
            vystup = vystup + auth_code_platebni_karta + "^";
            vystup = vystup + "$";

            return vystup;
        }

        /// <summary>
        /// Single-record variant with a different field order: soupiska^code^date
        /// time^year^branch^gps_delka^gps_sirka^distance (2 decimals)^accuracy^altitude^speed^next
        /// date^driver id^, with no '$' terminator. Its output cannot be mixed with the
        /// Gps_data_preved_na_string_multi format.
        /// </summary>
        internal static string Gps_data_preved_na_string_jednotlive(string soupiska, string carovy_kod, DateTime datum_cas, int rok, int pobocka, double gps_delka, double gps_sirka, double gps_vzdalenost, double gps_nadmorska_vyska, int gps_rychlost, DateTime? datum_dalsiho_dodani_zasilky, double gps_pocet_satelitu_accuracy)
        {
            string vystup = "";
            vystup = vystup + soupiska + "^";

            if (carovy_kod != null)
            {
                if (carovy_kod.Length == 10)
                {
                    carovy_kod = carovy_kod + "101";
                }
                vystup = vystup + carovy_kod.Replace("^", "").Trim();
            }
            vystup = vystup + "^";

            vystup = vystup + (Datum_textove(datum_cas, "") + " " + Cas_textove(datum_cas, "")).ToString().Replace("^", "").Trim() + "^";
            vystup = vystup + rok.ToString() + "^";
            vystup = vystup + pobocka.ToString() + "^";
            vystup = vystup + Math.Round(gps_delka, 6).ToString() + "^";
            vystup = vystup + Math.Round(gps_sirka, 6).ToString() + "^";
            vystup = vystup + Math.Round(gps_vzdalenost, 2).ToString() + "^";
            vystup = vystup + Math.Round(gps_pocet_satelitu_accuracy, 1).ToString() + "^";
            vystup = vystup + Math.Round(gps_nadmorska_vyska, 1).ToString() + "^";
            vystup = vystup + gps_rychlost.ToString() + "^";

            if (datum_dalsiho_dodani_zasilky != null)
            {
                vystup = vystup + datum_dalsiho_dodani_zasilky.Value.Day.ToString() + "." + datum_dalsiho_dodani_zasilky.Value.Month.ToString() + "." + datum_dalsiho_dodani_zasilky.Value.Year.ToString();
            }

            vystup = vystup + "^";

            vystup = vystup + GlobalVars.IdGlobalRidice.ToString() + "^";


            return vystup;
        }

        /// <summary>
        /// uložení normálního stringu do preferencí aplikace
        /// </summary>
        /// <param name="klic"></param>
        /// <param name="hodnota"></param>

        internal static void Shared_preferences_string_ulozit(string klic, string hodnota, Context kontext)
        {
            // All setters write to the app's default shared preferences, and a null context falls
            // back to Application.Context. Apply writes to disk asynchronously: readers in this
            // process see the value at once, but it may not be on disk if the process ends right
            // away.
            try
            {
                ISharedPreferences sett = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Application.Context : kontext);
                ISharedPreferencesEditor edit = sett.Edit();
                edit.PutString(klic, hodnota);
                edit.Apply();
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba uložení shared preferences string: " + klic + " / " + ex.Message);
            }

        }

        /// <summary>
        /// načtení normálního stringu z preferencí aplikace
        /// </summary>
        /// <param name="klic"></param>
        internal static string Shared_preferences_string_nacist(string klic, string defaulti_hodnota, Context kontext)
        {
            // Unlike the other getters, GetString runs outside the try, so its exceptions reach
            // the caller.
            ISharedPreferences sett = null;
            try
            {
                sett = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Application.Context : kontext);
                
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba načtení shared preferences string: " + klic + " / " + ex.Message);
            }
            
            // Returns defaulti_hodnota when the key is missing. A key stored with a different type
            // makes GetString throw.
            return sett.GetString(klic, defaulti_hodnota);
        }

        /// <summary>
        /// Stores an int under klic; failures are logged as errors.
        /// </summary>
        internal static void Shared_preferences_int_ulozit(string klic, int hodnota, Context kontext)
        {
            try
            {
                ISharedPreferences sett = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Application.Context : kontext);
                ISharedPreferencesEditor edit = sett.Edit();
                edit.PutInt(klic, hodnota);
                edit.Apply();
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba uložení shared preferences int: " + klic + " / " + ex.Message);
            }
        }

        internal static int Shared_preferences_int_nacist(string klic, int defaulti_hodnota, Context kontext)
        {
            // On any failure, including a key stored with a different type, 0 is returned rather
            // than defaulti_hodnota.
            int vracena_hodnota = 0;

            try
            {
                ISharedPreferences sett = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Application.Context : kontext);
                vracena_hodnota = sett.GetInt(klic, defaulti_hodnota);
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba načtení shared preferences int: " + klic + " / " + ex.Message);
            }

            return vracena_hodnota;
        }

        /// <summary>
        /// Stores a long under klic; failures are logged as errors.
        /// </summary>
        internal static void Shared_preferences_long_ulozit(string klic, long hodnota, Context kontext)
        {
            try
            {
                ISharedPreferences sett = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Application.Context : kontext);
                ISharedPreferencesEditor edit = sett.Edit();
                edit.PutLong(klic, hodnota);
                edit.Apply();
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba uložení shared preferences long: " + klic + " / " + ex.Message);
            }
        }

        internal static long Shared_preferences_long_nacist(string klic, long defaulti_hodnota, Context kontext)
        {
            // Same as the int getter: a failure returns 0, not the given default.
            long vracena_hodnota = 0;

            try
            {
                ISharedPreferences sett = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Application.Context : kontext);
                vracena_hodnota = sett.GetLong(klic, defaulti_hodnota);
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba načtení shared preferences long: " + klic + " / " + ex.Message);
            }

            return vracena_hodnota;
        }

        /// <summary>
        /// Stores a float under klic; failures are logged as errors.
        /// </summary>
        internal static void Shared_preferences_float_ulozit(string klic, float hodnota, Context kontext)
        {
            try
            {
                ISharedPreferences sett = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Application.Context : kontext);
                ISharedPreferencesEditor edit = sett.Edit();
                edit.PutFloat(klic, hodnota);
                edit.Apply();
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba uložení shared preferences float: " + klic + " / " + ex.Message);
            }
        }

        internal static float Shared_preferences_float_nacist(string klic, float defaulti_hodnota, Context kontext)
        {
            // A failure returns 0 rather than defaulti_hodnota.
            float vracena_hodnota = 0;

            try
            {
                ISharedPreferences sett = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Application.Context : kontext);
                vracena_hodnota = sett.GetFloat(klic, defaulti_hodnota);
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba načtení shared preferences float: " + klic + " / " + ex.Message);
            }

            return vracena_hodnota;
        }

        /// <summary>
        /// Stores a boolean under klic; failures are logged as errors.
        /// </summary>
        internal static void Shared_preferences_bool_ulozit(string klic, bool hodnota, Context kontext)
        {
            try
            {
                ISharedPreferences sett = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Application.Context : kontext);
                ISharedPreferencesEditor edit = sett.Edit();
                edit.PutBoolean(klic, hodnota);
                edit.Apply();
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba uložení shared preferences bool: " + klic + " / " + ex.Message);
            }

        }

        internal static bool Shared_preferences_bool_nacist(string klic, bool defaulti_hodnota, Context kontext)
        {
            // A failure returns false whatever defaulti_hodnota is.
            bool vracena_hodnota = false;

            try
            {
                ISharedPreferences sett = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Application.Context : kontext);
                vracena_hodnota = sett.GetBoolean(klic, defaulti_hodnota);
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba načtení shared preferences bool: " + klic + " / " + ex.Message);
            }

            return vracena_hodnota;
        }




        /// <summary>
        /// AES šifrování a dešifrování hesel a primárně také textu pro FOTO funkci
        /// </summary>
        /// <param name="inText"></param>
        /// <param name="key"></param>
        /// <param name="salt"></param>
        /// <param name="iterace_pocet"></param>
        /// <returns></returns>
        internal static string EncryptTextAES(string inText, string key, string salt, int iterace_pocet)
        {
            // Text and salt are encoded as UTF-16LE (Encoding.Unicode), and DecryptTextAES makes
            // the same choice. Rfc2898DeriveBytes (PBKDF2, HMAC-SHA1 by default) with
            // iterace_pocet rounds gives the 32-byte key and then the next 16 bytes as IV. The
            // salt must give at least 8 bytes, i.e. 4 characters. Aes uses CBC with PKCS7 by
            // default; the result is Base64, or null on error.
            try
            {
                byte[] bytesToBeEncrypted = Encoding.Unicode.GetBytes(inText);

                using (Aes encryptor = Aes.Create())
                {
                    Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(key, Encoding.Unicode.GetBytes(salt), iterace_pocet);
                    encryptor.Key = pdb.GetBytes(32);
                    // Successive GetBytes calls continue the same derived stream, so the IV is the
                    // 16 bytes after the key. The same key, salt and count always give the same
                    // IV.
                    encryptor.IV = pdb.GetBytes(16);

                    using (MemoryStream stream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(stream, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                            // Closing the CryptoStream writes the final padded block into the
                            // MemoryStream before ToArray reads it.
                            cryptoStream.Close();
                        }
                        return Convert.ToBase64String(stream.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogZapisZaznam(1, "Chyba EncryptTextAES: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Reverses EncryptTextAES with the same key, salt and iteration count. Returns null on any
        /// failure, including invalid Base64 or a padding mismatch.
        /// </summary>
        internal static string DecryptTextAES(string cryptedText, string key, string salt, int iterace_pocet)
        {
            try
            {
                // Spaces become '+' because a Base64 '+' turns into a space after URL or form
                // decoding.
                cryptedText = cryptedText.Replace(" ", "+"); //mezery nejsou povoleny

                byte[] bytesToBeDecrypted = Convert.FromBase64String(cryptedText);

                using (Aes encryptor = Aes.Create())
                {
                    Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(key, Encoding.Unicode.GetBytes(salt), iterace_pocet);
                    encryptor.Key = pdb.GetBytes(32);
                    encryptor.IV = pdb.GetBytes(16);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                            cryptoStream.Close();
                        }
                        // The plaintext is decoded as UTF-16LE to match the encryption side.
                        return Encoding.Unicode.GetString(ms.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogZapisZaznam(1, "Chyba DecryptTextAES: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Obecnější XOR funkce
        /// </summary>
        /// <param name="text"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        internal static string EncryptOrDecryptXOR(string text, string key)
        {
            // XORs each UTF-16 code unit of text with the key character at its position modulo the
            // key length; a key of length 3 uses key[0], key[1], key[2], key[0], and so on.
            // Applying it twice with the same key gives back the text. An empty key makes the
            // modulo throw, which is logged, and an empty string is returned.
            StringBuilder result = new StringBuilder();
            try
            {
                for (int i = 0; i < text.Length; i++)
                {
                    result.Append((char)(text[i] ^ key[i % key.Length]));
                }
            }
            catch (Exception ex)
            {
                ErrorLogZapisZaznam(1, "Chyba EncryptOrDecryptXOR: " + ex.Message);
            }
            return result.ToString();
        }

        /// <summary>
        /// Same transformation as EncryptOrDecryptXOR, written step by step through uint codes, so
        /// both give identical output for the same inputs.
        /// </summary>
        internal static string EncryptOrDecryptXOR2(string text, string key)
        {
            StringBuilder result = new StringBuilder();
            try
            {

                for (int i = 0; i < text.Length; i++)
                {
                    var znak_textu = text[i];
                    var kod_textu = (uint)znak_textu;
                    var index_klice = i % key.Length;

                    var znak_klice = key[index_klice];
                    var kod_klice = (uint)znak_klice;
                    var novy_kod = kod_textu ^ kod_klice;
                    var novy_znak = (char)novy_kod;

                    result.Append(novy_znak);
                }
            }
            catch (Exception ex) { ErrorLogZapisZaznam(1, "Chyba EncryptOrDecryptXOR2: " + ex.Message); }

            return result.ToString();
        }

        /// <summary>
        /// defaultní šifrování hesla 256 bit pomocí PHP Rijndael protokolu
        /// </summary>
        /// <returns></returns>
        internal static string EncryptRijandel(string plainText, string passPhrase, string salt, string initVector)
        {
            // RijndaelManaged keeps its default 128-bit block, so this is AES-256 in CBC mode with
            // PKCS7 padding. The key is 32 bytes from PBKDF2 with 10000 iterations and the salt's
            // ASCII bytes (at least 8), and the IV is the ASCII bytes of initVector, which must be
            // exactly 16 characters. Non-ASCII characters in salt or initVector become '?'. An
            // error returns an empty string.
            string vystup = "";

            try
            {
                RijndaelManaged rijIv = new RijndaelManaged
                {
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7
                };

                const int iterations = 10000;

                var plainTextInBytes = Encoding.UTF8.GetBytes(plainText);
                var keyInBytes = new Rfc2898DeriveBytes(passPhrase, Encoding.ASCII.GetBytes(salt), iterations).GetBytes(32);
                var transform = rijIv.CreateEncryptor(keyInBytes, Encoding.ASCII.GetBytes(initVector));

                byte[] cipherTextBytes;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                    {
                        cs.Write(plainTextInBytes, 0, plainTextInBytes.Length);
                        // FlushFinalBlock writes the padded last block, so ms.ToArray already
                        // holds the complete ciphertext inside the using.
                        cs.FlushFinalBlock();
                        cipherTextBytes = ms.ToArray();
                        cs.Close();
                    }
                    ms.Close();
                }
                vystup = Convert.ToBase64String(cipherTextBytes);
            }
            catch (Exception ex) { ErrorLogZapisZaznam(1, "Chyba EncryptRijandel: " + ex.Message); }

            return vystup;
        }

        /// <summary>
        /// Reverses EncryptRijandel with the same pass phrase, salt and initVector; any failure
        /// returns an empty string.
        /// </summary>
        internal static string DecryptRijandel(string encryptedText, string passPhrase, string salt, string initVector)
        {
            string vystup = "";

            try
            {
                var rijIv = new RijndaelManaged
                {
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7
                };

                const int iterations = 10000;

                // Decrypts into the ciphertext array itself: the CryptoStream reads through a
                // MemoryStream over encryptedInBytes and writes the plaintext back into that
                // array. count is the number of bytes returned by that single Read.
                var encryptedInBytes = Convert.FromBase64String(encryptedText);
                var keyInBytes = new Rfc2898DeriveBytes(passPhrase, Encoding.ASCII.GetBytes(salt), iterations).GetBytes(32);
                var transform = rijIv.CreateDecryptor(keyInBytes, Encoding.ASCII.GetBytes(initVector));

                int count = 0;

                using (var ms = new MemoryStream(encryptedInBytes))
                {
                    using (var cryptoStream = new CryptoStream(ms, transform, CryptoStreamMode.Read))
                    {
                        count = cryptoStream.Read(encryptedInBytes, 0, encryptedInBytes.Length);
                        cryptoStream.Close();
                    }
                    ms.Close();
                }

                // Only the first count bytes are decoded as UTF-8, and trailing NUL characters are
                // removed.
                vystup = Encoding.UTF8.GetString(encryptedInBytes, 0, count).TrimEnd('\0');
            }
            catch (Exception ex) { ErrorLogZapisZaznam(1, "Chyba DecryptRijandel: " + ex.Message); }

            return vystup;
        }

        /// <summary>
        /// AES in CBC mode with the default PKCS7 padding; plaintext is UTF-8 and the result
        /// Base64.
        /// </summary>
        internal static string EncryptString_proPHP(string plainText, byte[] key, byte[] iv)
        {
            // key must hold at least 32 bytes, and exactly the first 32 are used; iv must be 16
            // bytes. A shorter key makes Array.Copy throw, which is logged, and an empty string is
            // returned.
            string vystup = "";

            try
            {
                Aes aesAlg = Aes.Create();
                aesAlg.Mode = CipherMode.CBC;
                byte[] keyup = new byte[32];
                Array.Copy(key, 0, keyup, 0, 32);
                aesAlg.Key = keyup;
                aesAlg.IV = iv;

                MemoryStream msEncrypt = new MemoryStream();
                ICryptoTransform encryptor = aesAlg.CreateEncryptor();
                CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);

                byte[] planTextAsBytes = Encoding.UTF8.GetBytes(plainText);
                csEncrypt.Write(planTextAsBytes, 0, planTextAsBytes.Length);
                csEncrypt.FlushFinalBlock();

                byte[] encrypted = msEncrypt.ToArray();
                msEncrypt.Close();
                csEncrypt.Close();

                // With PKCS7 the ciphertext is the UTF-8 length rounded up to the next multiple of
                // 16: 5 bytes give 16 and exactly 16 bytes give 32.
                vystup = Convert.ToBase64String(encrypted, 0, encrypted.Length);
            }
            catch (Exception ex) { ErrorLogZapisZaznam(1, "Chyba EncryptString_proPHP!" + System.Environment.NewLine + ex.Message); }

            return vystup;
        }

        /// <summary>
        /// Reverses EncryptString_proPHP under the same key and IV rules.
        /// </summary>
        internal static string DecryptString_proPHP(string cipherText, byte[] key, byte[] iv)
        {
            string vystup = "";

            try
            {
                Aes aesAlg = Aes.Create();
                aesAlg.Mode = CipherMode.CBC;
                byte[] keyup = new byte[32];
                Array.Copy(key, 0, keyup, 0, 32);
                aesAlg.Key = keyup;
                aesAlg.IV = iv;

                MemoryStream msEncrypt = new MemoryStream();

                ICryptoTransform decryptor = aesAlg.CreateDecryptor();
                CryptoStream csEncrypt = new CryptoStream(msEncrypt, decryptor, CryptoStreamMode.Write);
                // Invalid Base64 or a padding mismatch throws here. The streams are closed in
                // finally, and the outer catch logs the error and returns an empty string.
                try
                {
                    byte[] encrypted = Convert.FromBase64String(cipherText);
                    csEncrypt.Write(encrypted, 0, encrypted.Length);
                    csEncrypt.FlushFinalBlock();

                    byte[] bytestext = msEncrypt.ToArray();

                    vystup = Encoding.UTF8.GetString(bytestext, 0, bytestext.Length);
                }
                finally
                {
                    msEncrypt.Close();
                    csEncrypt.Close();
                }
            }
            catch (Exception ex) { ErrorLogZapisZaznam(1, "Chyba DecryptString_proPHP!" + System.Environment.NewLine + ex.Message); }

            return vystup;
        }

        /// <summary>
        /// profunkci šifrování hesla se používá výpočetní RIJANDEL algoritmu, jejichž výsledek je uložen v DB, inicializační vektor je defaultní pro program. Boolean je k tomu jeslti šifrovat nebo dešifrovat heslo.
        /// </summary>
        /// <returns></returns>
        internal static string Zasifrovat_Desifrovat_Heslo(string message, bool zasifrovat_desifrovat)
        {
            // Encrypts when zasifrovat_desifrovat is true and decrypts otherwise, through
            // EncryptString_proPHP and DecryptString_proPHP. A null or empty message returns an
            // empty string without any cipher work.
            string zasifrovane = "";

            try
            {
                if ((message ?? "") != "")
                {
                    string klic = "ENCRYPTION_KEY_PLACEHOLDER";
                    
                    SHA256 mySHA256 = SHA256.Create();
                    // SHA-256 of the UTF-8 key string gives exactly the 32 bytes that
                    // EncryptString_proPHP copies, so the key length never triggers the Array.Copy
                    // failure.
                    byte[] key = mySHA256.ComputeHash(Encoding.UTF8.GetBytes(klic));

                    // The same kind of freshly created 16-byte array is the IV in both directions,
                    // so DecryptString_proPHP can reverse EncryptString_proPHP without a stored
                    // IV.
                    byte[] iv = new byte[16];

                    if (zasifrovat_desifrovat)
                    {
                        zasifrovane = EncryptString_proPHP(message, key, iv);
                    }
                    else
                    {
                        zasifrovane = DecryptString_proPHP(message, key, iv);
                    }
                }
            }
            catch (Exception ex) { ErrorLogZapisZaznam(1, "Chyba Zasifrovat_Desifrovat_Heslo!" + System.Environment.NewLine + ex.Message); }

            return zasifrovane;
        }

        #endregion
    }
}
