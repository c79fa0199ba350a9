/*
 * Runs the payment terminal's daily closure and supports it with amount formatting, timer handlers
 * and an install check. On confirmation, the closure call runs on a background task, and its
 * pipe-separated key=value reply is parsed into a message with three cross-checked sums. The
 * result is shown on the UI thread and stored through CSOB_uzaverka_ulozit_do_seznamu_uctenek.
 * Every entry point first compares idCSOBActivityRandom_local with idCSOBActivityRandom_global, so
 * an older instance of the activity stops early. The methods share uzaverka_stav,
 * status_terminalu_csob, pocet_opakovani_timeru_pripojeni and TimerCsob_TerminalPripojeni.
 */
using System;
using System.Linq;
using System.Text;
using System.Timers;
using System.Threading.Tasks;
using static Spedice.GlobalVars;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Content;
using Android.Views;
using Android.Preferences;
using Android.Graphics;
using Android.Content.PM;
using Android.Net;
using Android.Content.Res;
using Android.Locations;
using Android.Provider;
using Org.Json;
using Java.Lang;
using System.Net.Http;
using static Android.Locations.LocationManager;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Environment = System.Environment;

namespace Spedice
{
    public partial class CSOBActivity : AppCompatActivity
    {
        //'*****************************************' 
        //' Spuštění uzávěrky terminálu ' 
        //'*****************************************'
        internal void CSOB_uzaverkaTerminalu()
        {
            try
            {
                // When another activity instance has set a newer global id, this one records the
                // closure as Chyba and returns before any dialog or timer change, so the older
                // instance never starts a closure.
                if (idCSOBActivityRandom_local != idCSOBActivityRandom_global)
                {
                    Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - TimerCSOB_internet_Elapsed");
                    uzaverka_stav = UzaverkaStav.Chyba;
                    return;
                }
                Funkce.ErrorLogZapisZaznam(0, "Dotaz na spuštění CSOB uzávěrky terminálu");
                TimerCsob_TerminalPripojeni.Enabled = false;

                //'*****************************************' 
                //' Dotaz na SPUŠTĚNÍ uzávěrky terminálu ' 
                //'*****************************************'

                RunOnUiThread(() =>
                {
                    // Android dialogs must be built and shown on the UI thread, hence
                    // RunOnUiThread. SetCancelable(false) means the dialog can only close through
                    // one of the two buttons, so uzaverka_stav always ends in a state set by one
                    // of the button handlers.
                    new AlertDialog.Builder(this)
                    .SetTitle("Uzávěrka ČSOB terminálu")
                    .SetMessage("Opravdu chcete provést denní uzávěrku platebniho terminálu ČSOB?")
                    .SetPositiveButton("ANO PROVÉST UZÁVĚRKU", (senderAlert, args) =>
                    {
                        uzaverka_stav = UzaverkaStav.Provádění;
                        Funkce.ErrorLogZapisZaznam(0, "CSOB uzávěrka terminálu start...");
                        // The response timeout timer is enabled before the service check, so it
                        // runs in both the success branch and the missing-service branch below.
                        TimerCSOB_timeoutOdezvy.Enabled = true;

                        // The null-conditional makes a missing connection object and a missing
                        // SluzbaCSOB take the same path: the else branch reports the error and
                        // restarts the terminal connection.
                        if (csobServiceConnection?.SluzbaCSOB != null)
                        {
                            TimerCsob_TerminalPripojeni.Enabled = true;

                            progressBar_stahovani.Visibility = ViewStates.Gone;
                            progressBar_csob.Visibility = ViewStates.Visible;
                            textView_progressbar_info.Text = "Probíhá uzávěrka terminálu ČSOB";
                            textView_progressbar_info.SetTextColor(Color.LightGreen);

                            // DoClosure blocks until the terminal answers, so it runs on a pool
                            // thread. All view updates that follow go back through RunOnUiThread,
                            // because views may only be touched on the UI thread.
                            Task.Run(() =>
                            {
                                string vysledek = csobServiceConnection?.SluzbaCSOB.DoClosure(Application.PackageName);
                                Funkce.ErrorLogZapisZaznam(0, "CSOB uzávěrka terminálu: " + vysledek);
                                RunOnUiThread(() =>
                                {
                                    // A null reply is treated as an unreachable terminal and sets
                                    // the state to Neprobíhá rather than Chyba, unlike the empty
                                    // reply below. It is still stored in the receipt list with
                                    // amount 0.0 and the last flag set to true.
                                    if (vysledek == null)
                                    {
                                        uzaverka_stav = UzaverkaStav.Neprobíhá;
                                        textView_progressbar_info.Text = "CHYBA uzávěrky - terminál NENÍ dostupný!"; 
                                        textView_progressbar_info.SetTextColor(Color.Red);
                                        Funkce.ErrorLogZapisZaznam(1, "CHYBA uzávěrky - null - terminál NENÍ dostupný!");
                                        button_zaplatit.Text = "CHYBA výsledku uzávěrky - terminál NENÍ dostupný!";
                                        button_zaplatit.Enabled = true;
                                        CSOB_uzaverka_ulozit_do_seznamu_uctenek("Nedostupné", "CHYBA uzávěrky - null - terminál NENÍ dostupný!", 0.0, true);
                                        return; 
                                    }
                                    // A reply of only whitespace counts as an error. This path
                                    // alone also shows the close button, so the user can leave the
                                    // activity.
                                    if (vysledek.Trim() == "")
                                    {
                                        uzaverka_stav = UzaverkaStav.Chyba;
                                        textView_progressbar_info.Text = "CHYBA uzávěrky - výsledek je prázdný!";
                                        textView_progressbar_info.SetTextColor(Color.Red);
                                        Funkce.ErrorLogZapisZaznam(1, "CHYBA uzávěrky - výsledek je prázdný!");
                                        button_zaplatit.Text = "CHYBA uzávěrky - výsledek je prázdný!";
                                        button_zaplatit.Enabled = true;
                                        button_zavrit_csob.Enabled = true;
                                        button_zavrit_csob.Visibility = ViewStates.Visible;
                                        CSOB_uzaverka_ulozit_do_seznamu_uctenek("Prázdné", "CHYBA uzávěrky - výsledek je prázdný!", 0.0, true); 
                                        return; 
                                    }
                                    string VYSLEDEK_HLASKA = "";
                                    string cislo_uzaverky = "";
                                    double SUMA_POS = 0;
                                    double SUMA_SERVER = 0;
                                    double SUMA_KC = 0;
                                    // Entries are separated by '|' and RemoveEmptyEntries skips
                                    // doubled separators. For example,
                                    // "BATCHNUM=12|SUMPOS=12345|SUMHOST=12345|CZK=12345" yields
                                    // four entries. Both sums then become "123,45", and no
                                    // mismatch line is added.
                                    string[] vysledek_uzaverky = vysledek.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (string vysl_uzav_text in vysledek_uzaverky)
                                    {
                                        // An entry like "KEY=" splits into one part and fails the
                                        // count check, so it is dropped. An entry like "KEY=a=b"
                                        // keeps only "a" as its value.
                                        string[] klic_hodnota = vysl_uzav_text.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (klic_hodnota.Count() >= 2)
                                        {
                                            if (klic_hodnota[0].Trim() == "BATCHNUM") {
                                                // The batch number is put at the front of the
                                                // message, so it appears first no matter where
                                                // BATCHNUM sits in the reply.
                                                VYSLEDEK_HLASKA = "Číslo uzávěrky: " + klic_hodnota[1].Trim() + Environment.NewLine + VYSLEDEK_HLASKA;
                                                cislo_uzaverky = klic_hodnota[1].Trim() ?? "";
                                            }
                                            else if (klic_hodnota[0].Trim() == "SUMPOS") {
                                                // Sums arrive as integers in hundredths. The text
                                                // shown to the user and the value passed to
                                                // Funkce.StringToDouble both go through the comma
                                                // insertion first, so "12345" becomes "123,45".
                                                VYSLEDEK_HLASKA += "Součet za terminál: " + Text_PridatDesetinnouCarku_2mista(klic_hodnota[1].Trim() ?? "") + Environment.NewLine;
                                                SUMA_POS = Funkce.StringToDouble(Text_PridatDesetinnouCarku_2mista(klic_hodnota[1].Trim() ?? ""));
                                            }
                                            else if (klic_hodnota[0].Trim() == "SUMHOST") {
                                                VYSLEDEK_HLASKA += "Součet za autorizační server: " + Text_PridatDesetinnouCarku_2mista(klic_hodnota[1].Trim() ?? "") + Environment.NewLine;
                                                SUMA_SERVER = Funkce.StringToDouble(Text_PridatDesetinnouCarku_2mista(klic_hodnota[1].Trim() ?? ""));
                                            }
                                            else if (klic_hodnota[0].Trim() == "CZK") {
                                                VYSLEDEK_HLASKA += "Součet CZK: " + Text_PridatDesetinnouCarku_2mista(klic_hodnota[1].Trim() ?? "") + Environment.NewLine;
                                                SUMA_KC = Funkce.StringToDouble(Text_PridatDesetinnouCarku_2mista(klic_hodnota[1].Trim() ?? "")); 
                                            }
                                            else if (klic_hodnota[0].Trim() == "EUR") {
                                                // EUR, GBP and USD totals are only shown in the
                                                // message. They take no part in the sum comparisons
                                                // below.
                                                VYSLEDEK_HLASKA += "Součet EUR: " + Text_PridatDesetinnouCarku_2mista(klic_hodnota[1].Trim() ?? "") + Environment.NewLine;
                                            }
                                            else if (klic_hodnota[0].Trim() == "GBP") {
                                                VYSLEDEK_HLASKA += "Součet GBP: " + Text_PridatDesetinnouCarku_2mista(klic_hodnota[1].Trim() ?? "") + Environment.NewLine;
                                            }
                                            else if (klic_hodnota[0].Trim() == "USD") {
                                                VYSLEDEK_HLASKA += "Součet USD: " + Text_PridatDesetinnouCarku_2mista(klic_hodnota[1].Trim() ?? "") + Environment.NewLine;
                                            } 
                                            else {
                                                // An unknown key is shown as "key: value" with its
                                                // raw value. No decimal comma is inserted.
                                                VYSLEDEK_HLASKA += klic_hodnota[0].Trim() + ": " + klic_hodnota[1].Trim() + Environment.NewLine;
                                            }
                                        }
                                    }

                                    // The colour is reset to green first. Any failing comparison
                                    // below turns it red, and nothing turns it back.
                                    textView_progressbar_info.SetTextColor(Color.LightGreen);
                                    // Each pair is compared only when at least one side is
                                    // positive, so a closure with all sums zero shows no mismatch.
                                    // If CZK is missing while SUMPOS=12345, then SUMA_KC stays 0.
                                    // The second check then sees 123.45 != 0 and adds a mismatch
                                    // line.
                                    if (SUMA_POS > 0 || SUMA_SERVER > 0)
                                    {
                                        if (SUMA_POS != SUMA_SERVER)
                                        {
                                            VYSLEDEK_HLASKA += Environment.NewLine + "CHYBA - NESEDÍ VÝSLEDNÁ ČÁSTKA TERMINÁLU A SERVERU!!!"; 
                                            textView_progressbar_info.SetTextColor(Color.Red);
                                        }
                                    }
                                    if (SUMA_POS > 0 || SUMA_KC > 0)
                                    {
                                        if (SUMA_POS != SUMA_KC)
                                        {
                                            VYSLEDEK_HLASKA += Environment.NewLine + "CHYBA - NESEDÍ VÝSLEDNÁ ČÁSTKA TERMINÁLU A ČÁSTCE V KČ!!!";
                                            textView_progressbar_info.SetTextColor(Color.Red);
                                        }
                                    }
                                    if (SUMA_SERVER > 0 || SUMA_KC > 0)
                                    {
                                        if (SUMA_SERVER != SUMA_KC)
                                        {
                                            VYSLEDEK_HLASKA += Environment.NewLine + "CHYBA - NESEDÍ VÝSLEDNÁ ČÁSTKA TERMINÁLU A SERVERU!!!";
                                            textView_progressbar_info.SetTextColor(Color.Red);
                                        }
                                    }

                                    // The state becomes Dokončeno even when mismatch lines were
                                    // added. Mismatches only change the message text and its
                                    // colour.
                                    uzaverka_stav = UzaverkaStav.Dokončeno;
                                    progressBar_csob.Visibility = ViewStates.Gone;
                                    textView_progressbar_info.Text = "VÝSLEDEK UZÁVĚRKY:" + Environment.NewLine + VYSLEDEK_HLASKA;
                                    Funkce.ErrorLogZapisZaznam(0, "VÝSLEDEK UZÁVĚRKY:" + Environment.NewLine + VYSLEDEK_HLASKA);
                                    button_zaplatit.Text = "Uzávěrka ukončena";
                                    button_zaplatit.Enabled = true;
                                    // A successful parse is stored with the batch number, the full
                                    // message, the CZK sum and the last flag set to false. The two
                                    // error paths above pass true.
                                    CSOB_uzaverka_ulozit_do_seznamu_uctenek(cislo_uzaverky, VYSLEDEK_HLASKA, SUMA_KC, false);
                                });
                            });
                        }
                        else
                        {
                            textView_progressbar_info.Text = "CHYBA - služba ČSOB je prázdná, připojte terminál a opakujte akci!";
                            textView_progressbar_info.SetTextColor(Color.Red);
                            Funkce.ErrorLogZapisZaznam(0, "CHYBA - služba ČSOB je prázdná, připojte terminál a opakujte akci!");
                            CSOB_restart_terminalu_odpoj_pripoj();
                        }
                    })                                   
                    .SetNegativeButton("ZRUŠIT A ZAVŘÍT", (senderAlert, args) =>
                    {
                        // Cancelling marks the closure as Zrušeno, re-enables the payment button
                        // and passes control to Konec_CsobActivity_dotaz.
                        uzaverka_stav = UzaverkaStav.Zrušeno;
                        button_zaplatit.Text = "Uzávěrka zrušena!";
                        button_zaplatit.Enabled = true;
                        Konec_CsobActivity_dotaz();
                    })
                    .SetCancelable(false)
                    .Show();
                });
            }
            catch (System.Exception ex)
            {
                // This catch only covers exceptions thrown while the method runs. Code inside the
                // dialog handlers and inside Task.Run runs later, outside this try block.
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this)
                    .SetTitle("Chyba uzávěrky ČSOB terminálu")
                    .SetMessage(ex.Message)
                    .SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        // The empty handler only closes the dialog; the error has already been
                        // logged below.
                        return;
                    })
                    .SetCancelable(false)
                    .Show();
                });
                Funkce.ErrorLogZapisZaznam(1, "Chyba uzávěrky ČSOB terminálu!" + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Turns an integer string in hundredths into text with a decimal comma before the last two
        /// digits. Shorter inputs are left-padded with zeros to three characters: "" gives "0,00",
        /// "5" gives "0,05", "45" gives "0,45", and "12345" gives "123,45".
        /// </summary>
        private string Text_PridatDesetinnouCarku_2mista(string text)
        {
            string pomocny_text = text;
            try
            {
                // Padding to at least three characters keeps at least one digit before the comma,
                // so "7" becomes "007" and then "0,07" instead of ",7".
                if (text.Length == 0) { text = "000"; } else if (text.Length == 1) { text = "00" + text; } else if (text.Length == 2) { text = "0" + text; }
                if (text.Length >= 2) 
                {
                    pomocny_text = text.Substring(0, text.Length - 2);
                    pomocny_text += ",";
                    pomocny_text += text.Substring(text.Length - 2, 2);
                }
            }
            catch (System.Exception ex)
            {
                Funkce.ShowToast("Chyba přidání desetinné čárky!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba přidání desetinné čárky!" + Environment.NewLine + ex.Message);
            }
            // If an exception is thrown, for example on a null input, the return value is
            // pomocny_text, which still holds the original input.
            return pomocny_text;
        }

        //Protože cs_cz vygeneruje i jednotlivé desetinná místa současně s desetinnou čárku (jako oddělovač tisíců),
        //tak je nutné desetinnou čárku rucně falešně vložit a odstranit
        private static string ConvertAmountCSOB(string castka_text)
        {
            // Works the other way from Text_PridatDesetinnouCarku_2mista. It turns decimal text
            // into a digit string with two implied decimals: "123,4" gives "1234", "123.456" gives
            // "12345", and "123" gives "12300". Null or empty input returns "0".
            StringBuilder sb_dotacky = new StringBuilder();
            try
            {
                if (castka_text == null || castka_text == "") { return "0"; }
                castka_text = castka_text.Replace(",", ".").Trim();
                // Only the last separator counts as the decimal point. The digits after it become
                // the two implied decimals.
                int zapornyAdjustment = castka_text.LastIndexOf(".");
                string cislaPravaParam = "";
                string desetinneHodnotyParametr = "";
                if (zapornyAdjustment > 0)
                {
                    cislaPravaParam = castka_text.Substring(0, zapornyAdjustment);
                    desetinneHodnotyParametr = castka_text.Substring(zapornyAdjustment + 1, castka_text.Length - zapornyAdjustment - 1);
                    // Extra decimal places are cut off, not rounded, so "9.999" gives "999".
                    if (desetinneHodnotyParametr.Length > 2)
                    {
                        desetinneHodnotyParametr = desetinneHodnotyParametr.Substring(0, 2); 
                    }
                    sb_dotacky.Append(cislaPravaParam).Append(desetinneHodnotyParametr);
                    // One or zero decimal digits are padded with zeros to two, so "5." gives "500"
                    // and "5.5" gives "550".
                    if (desetinneHodnotyParametr.Length == 1)
                    {
                        sb_dotacky.Append("0");
                    }
                    else if (desetinneHodnotyParametr.Length == 0)
                    {
                        sb_dotacky.Append("00");
                    }
                }
                else
                {
                    sb_dotacky.Append(castka_text).Append("00"); 
                }
            }
            catch (System.Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba úpravy částky platby na terminálu!" + Environment.NewLine + ex.Message);
                Funkce.ShowToast("Chyba úpravy částky platby na terminálu!" + Environment.NewLine + ex.Message, false);
            }
            // If an exception is thrown, whatever was already appended is returned, which may be
            // an empty string.
            return sb_dotacky.ToString();
        }
       

        //'*******************************************************' 
        //' Provádění timer odeslání účtekny na server čsob (po platbe na terminálu) - TimerCsobUctenka_Elapsed' 
        //'*******************************************************'
        private void TimerCsobUctenka_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // An older activity instance returns here without changing any state. The shared
                // timer keeps firing, and the current instance does the work.
                if (idCSOBActivityRandom_local != idCSOBActivityRandom_global)
                {
                    Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - TimerCsobUctenka_Elapsed");
                    return;
                }

                // The timer lives in GlobalVars and is shared by all activity instances. Setting
                // Interval on a running System.Timers.Timer restarts its countdown, so each tick
                // schedules the next one 191161 ms later.
                GlobalVars.TimerCsob_UctenkaOdeslani.Interval = 191161;
                if (GlobalVars.LogovatTimery)
                {
                    Funkce.ErrorLogZapisZaznam(3, "Provádění Timeru odesílání ČSOB účtenka...");
                }
                // The upload runs as a separate task, so the handler returns at once. An exception
                // inside Proved_webovou_akci_CSOB_uctenky is not caught by the catch below.
                Task.Run(() =>
                {
                    Funkce.Proved_webovou_akci_CSOB_uctenky();
                });
            }
            catch (System.Exception ex)
            {
                Funkce.ShowToast("Chyba timeru CSOB odeslání účtenky!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba timeru CSOB odeslání účtenky!" + Environment.NewLine + ex.Message);
            }
        }

        //'***************************************' 
        //' Timer připojení terminálu - TimerCsob_TerminalPripojeni_Elapsed ' 
        //'***************************************'
        private void TimerCsob_TerminalPripojeni_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (idCSOBActivityRandom_local != idCSOBActivityRandom_global)
                {
                    Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - TimerCsob_TerminalPripojeni_Elapsed");
                    return;
                }

                if (this != null)
                {
                    // The message shows the interval that led to this tick. Interval is a double,
                    // so 1000 shows as 1 and 20000 as 20.
                    Funkce.ShowToast("Připojování terminálu po " + ((TimerCsob_TerminalPripojeni.Interval / 1000).ToString()) + "s.", false);
                    Funkce.ErrorLogZapisZaznam(0, "CSOB Timer Obnovení připojení k terminálu po " + ((TimerCsob_TerminalPripojeni.Interval / 1000).ToString()) + "s.");
                    TimerCsob_TerminalPripojeni.Interval = 20000;

                    // The status is refreshed before the check, so status_terminalu_csob reflects
                    // this tick and not an earlier one.
                    CSOB_status_terminalu_pripojeno();
                    if (status_terminalu_csob == TerminalState.NOT_LOGGED_IN || status_terminalu_csob == TerminalState.HTTP_CONNECTION_FAILURE)
                    {
                        CSOB_restart_terminalu_odpoj_pripoj();
                        Funkce.ErrorLogZapisZaznam(0, "CSOB Timer připojení terminálu - restartování - status terminálu je " + status_terminalu_csob);

                        if (pocet_opakovani_timeru_pripojeni >= 2 && this != null)
                        {
                            RunOnUiThread(() =>
                            {
                                button_zavrit_csob.Enabled = true;
                                button_zavrit_csob.Visibility = ViewStates.Visible;
                            });
                        };

                        // The equality test means the mPOS setup dialog appears at most once for
                        // each run of ten ticks.
                        if (pocet_opakovani_timeru_pripojeni == 3 && this != null)
                        {
                            RunOnUiThread(() =>
                            {
                                new AlertDialog.Builder(this)
                                .SetTitle("Konfigurovat ČSOB mPOS")
                                .SetMessage("Terminál se nedaří připojit, pokud je zařízení spuštěno, doporučujeme otevřít aplikaci ČSOB mPOS a ověřit nastavení připojení terminálu..." + Environment.NewLine + "Přihlášení do aplikace: 8 znaků bez mezer, ve formátu 'velralorCB01', výchozí heslo '1234'" + Environment.NewLine + "Nastavení -> Výběr periferí -> 1.záložka TERMINÁL 'Vybrat terminál', 2.záložka TISKÁRNA 'Nepoužívat tiskárnu' -> OK + zavřít tlačítkem zpět.")
                               
                                .SetPositiveButton("Otevřít ČSOB mPOS", (senderAlert, args) =>
                                {
                                    CSOB_start_mPosApp();
                                    // This flag is set right after the mPOS app is launched.
                                    CSOB_vynutit_pripojeni_terminalu_onresume = true;
                                })
                                .SetNegativeButton("Zrušit", (senderAlert, args) =>
                                {
                                    return;
                                })
                                .SetCancelable(false)
                                .Show();
                            });                            
                        }                       
                    }
                    else
                    {
                        TimerCsob_TerminalPripojeni.Enabled = false;
                        Funkce.ErrorLogZapisZaznam(0, "CSOB Timer připojení terminálu - zastaven - statu terminálu je " + status_terminalu_csob);
                    }
                    // The counter grows on both branches, including the one that just stopped the
                    // timer. Nothing on the success path resets it.
                    pocet_opakovani_timeru_pripojeni++;
                    // After ten counted ticks the timer stops and the counter goes back to 0. The
                    // user then chooses between closing the activity and a new round of ten ticks.
                    if (pocet_opakovani_timeru_pripojeni >= 10)
                    {
                        Funkce.ErrorLogZapisZaznam(3, "ČSOB timer připojení - opakování po " + pocet_opakovani_timeru_pripojeni + " - ukončení timeru a dotaz na ukončení aktivity...");
                        TimerCsob_TerminalPripojeni.Enabled = false;
                        pocet_opakovani_timeru_pripojeni = 0;
                        if (this != null)
                        {
                            RunOnUiThread(() =>
                            {
                                new AlertDialog.Builder(this)
                                .SetTitle("PROBLÉM PŘIPOJENÍ TERMINÁLU!")
                                .SetMessage("Opakované připojování k terminálu selhalo, doporučujeme ukončit okno ČSOB a případně také vypnout a zapntou program...")
                                .SetPositiveButton("OK zavřít okno ČSOB", (senderAlert, args) =>
                                {
                                    Konec_CsobActivity();
                                })
                                .SetNegativeButton("Nezavírat a opakovat připojení", (senderAlert, args) =>
                                {
                                    TimerCsob_TerminalPripojeni.Interval = 1000;
                                    TimerCsob_TerminalPripojeni.Enabled = true;
                                })
                                .SetCancelable(false)
                                .Show();
                            });
                        }
                        else
                        {
                            Funkce.ErrorLogZapisZaznam(1, "Chyba dotazu opakování připojení terminálu ČSOB activity - this = null!");
                        }
                    }                    
                }
                else
                {
                    Funkce.ErrorLogZapisZaznam(1, "Chyba ČSOB activity - TimerCsob_TerminalPripojeni - this = null!!");
                }
            }
            catch (System.Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba Timeru Připojení terminálu!" + Environment.NewLine + ex.Message);
                Funkce.ShowToast("Chyba časovače připojení terminálu!" + Environment.NewLine + ex.Message, false);
            }
        }




        //****************************************************************' 
        //' Ověření že služba ČSOB mPOS je stažená - CsobMPosService_JeNainstalovan ' 
        //'****************************************************************' 
        private bool CsobMPosService_JeNainstalovan()
        {
            // Returns true only when the mPOS package is installed. The battery optimisation
            // dialog does not change the result. When the app is missing, the method returns false
            // at once, without waiting for the user to answer the download dialog.
            bool mpos_nainstalovan = false;
            try
            {
                // MPOS_APP_PACKAGE is used both for the install check and for the battery
                // optimisation check below.
                if (IsAppInstalled(MPOS_APP_PACKAGE))
                {
                    mpos_nainstalovan = true;
                    Funkce.ErrorLogZapisZaznam(0, "CSOB test nainstalované 'cz.ingenico.mposservice' - existuje");
                    // When power_manager_csob is null, the battery check is skipped and the result
                    // stays true.
                    if (power_manager_csob != null)
                    {
                        if (!power_manager_csob.IsIgnoringBatteryOptimizations(MPOS_APP_PACKAGE))
                        {
                            // counter_zadosti_optimalizace_baterie counts each time the app is
                            // found not exempt from battery optimisation, which also shows the
                            // settings dialog.
                            counter_zadosti_optimalizace_baterie++;
                            RunOnUiThread(() =>
                            {
                                new AlertDialog.Builder(this)
                                .SetTitle("NASTAVENÍ ÚSPORY ENERGIE ČSOB")
                                .SetMessage("V systémovém nastavení 'Baterie' nastavte ve 'Spouštění aplikací' ruční spravování programu 'mPOS Service' a umožněte spouštění na pozadí...")
                                .SetPositiveButton("OTEVŘÍT NASTAVENÍ", (senderAlert, args) =>
                                {
                                    // The intent opens the system list of battery optimisation
                                    // settings, not a page for one app, so the user has to find
                                    // mPOS Service there.
                                    var intent = new Intent();
                                    intent.SetAction(Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
                                    StartActivity(intent);
                                })
                                .SetCancelable(false)
                                .Show();
                            });                            
                        }
                    }
                }
                else
                {
                    mpos_nainstalovan = false;
                    Funkce.ErrorLogZapisZaznam(0, "CSOB test nainstalované 'cz.ingenico.mposservice' - chybí");

                    RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(this)
                        .SetTitle("CHYBĚJÍCÍ APLIKACE")
                        .SetMessage("V zařízení není nainstalván program ČSOB mPos pro platby kartami!" + Environment.NewLine + "Aplikace bude stažena, prosím proveďte následnou instalaci a opakujte platbu...")
                        .SetPositiveButton("OK", (senderAlert, args) =>
                        {
                            // Only the OK button starts CsobMPosService_Stazeni_Spusteni; Zrušit
                            // just closes the dialog.
                            CsobMPosService_Stazeni_Spusteni();
                        })
                        .SetNegativeButton("Zrušit", (senderAlert, args) =>
                        {
                            return;
                        })
                        .SetCancelable(false)
                        .Show();
                    });                    
                }
            }
            catch (System.Exception ex)
            {
                Funkce.ShowToast("Chyba CSOB testu mPos Service je nainstalován!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba CSOB testu mPos Service je nainstalován!" + Environment.NewLine + ex.Message);
            }

            return mpos_nainstalovan;
        }
    }
}
