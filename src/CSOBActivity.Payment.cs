using Android.Content;
using Android.Net;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using System;
using System.Timers;

namespace Spedice
{
    public partial class CSOBActivity : AppCompatActivity
    {
        /// <summary>
        /// Runs the whole payment or closing sequence as a chain of early returns, each cancelling
        /// the flow and restoring the buttons. The chain is: stale activity, already paid, no
        /// internet, connect failed, unfinished transaction, invalid input, and terminal not
        /// connected. Only when all checks pass does it call PayInvoice; the outcome of the
        /// transaction itself arrives later through the broadcast receiver and the response timeout
        /// timer, not through this method.
        /// </summary>
        internal void CSOB_proved_platbu()
        { //ČSOB procedura provedení platby nebo uzávěrky podle typ_akce_csob
            // Every failure inside, including ones thrown by the service call, lands in the catch
            // below, which re-enables the pay button and clears the connect-pending flag.
            try
            {
                //ověření, že se ID aktivity shoduje s posledním spuštěním, jinak zobrazí chybu a nejde dál
                if (idCSOBActivityRandom_local != GlobalVars.idCSOBActivityRandom_global)
                {
                    // A mismatch means another instance of this activity was started later;
                    // continuing here could drive the terminal from a stale screen, so the method
                    // stops without touching the UI beyond a toast.
                    Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - CSOB_proved_platbu");
                    Funkce.ShowToast("Chyba! Tato aktivita není poslední spuštěná, nelze pokračovat! Pokud problém přetrvává, restartujte program.", false);
                    return;
                }

                // A second tap after a successful payment must not charge again; the dialog's OK
                // closes the activity instead of starting anything.
                if (platba_stav == PlatbaStav.Uhrazeno) //už je uhrazeno
                {
                    RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(this).SetTitle("JIŽ UHRAZENO!").SetMessage("Částka již byla kartou uhrazena, platební formulář bude ukončen...")
                            .SetPositiveButton("OK", (senderAlert, args) =>
                            {
                                Konec_CsobActivity();
                            }).SetCancelable(false).Show();
                    });
                    // Cleared so the activity may be closed, since no terminal connection is
                    // pending on this path.
                    neni_mozne_ukoncit_pred_pripojenim_terminalu = false;
                    return;
                }

                // The terminal pays over the phone's connection, so without internet the terminal
                // is not even contacted; the dialog only informs and leaves the form open for
                // another attempt.
                if (!internet_pripojen)
                {
                    RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(this).SetTitle("INTERNET NEDOSTUPNÝ").SetMessage("Nelze provést úhradu kartou na terminálu - internet není dostupný! Terminál využívá k platbě interetové připojení telefonu..." + Environment.NewLine + "Zkontrolujte dostupnost signálu a internetového připojení!")
                            .SetPositiveButton("OK", (senderAlert, args) =>
                            {
                            }).SetCancelable(false).Show();
                    });
                    neni_mozne_ukoncit_pred_pripojenim_terminalu = false;
                    return;
                }

                // CSOB_pripoj_terminal returns false when the service app is missing, Bluetooth is
                // off, the activity is stale or it threw; in each case the pay button is
                // re-enabled so the user can retry.
                if (!CSOB_pripoj_terminal())
                {
                    //chyba připojení terminálu
                    RunOnUiThread(() =>
                    {
                        button_zaplatit.Enabled = true;
                    });
                    neni_mozne_ukoncit_pred_pripojenim_terminalu = false;
                    return;
                }

                // Reads the terminal state as it stands when CSOB_pripoj_terminal returns; the
                // polling task that call starts keeps running on its own and may update the state
                // only afterwards.
                if (status_terminalu_csob == GlobalVars.TerminalState.AVAILABLE)
                { //terminál je připojen
                    // Fills posledniTransakce_Cislo, _Shipment and _Castka from the values that a
                    // previous PayInvoice call stored in shared preferences.
                    CSOB_nactiUdaje_NedokonceneTransakce();
                    // A positive number means an earlier transaction was started and its number is
                    // still stored. The failure branches below reset the stored number to 0, so
                    // they never trigger this path.
                    if (posledniTransakce_Cislo > 0)
                    { //existuje rozpracovaná transakce
                        // The query dialog takes over the decision about the unfinished
                        // transaction, so no new payment or closing is started from this call.
                        CSOB_zobraz_stav_transakce_dotaz(posledniTransakce_Cislo, posledniTransakce_Shipment, posledniTransakce_Castka);
                        return;
                    }
                    else //neexistuje rozpracovaná transakce, OK, může start
                    {
                        textView_stav_posledni_transakce_hlavicka.Visibility = ViewStates.Gone;
                        textView_stav_posledni_transakce.Visibility = ViewStates.Gone;

                        // The closing needs no variable symbol or amount, so those inputs are
                        // hidden and the rest of this branch runs entirely on the UI thread.
                        if (typ_akce_csob == TypAkceCsob.Uzávěrka) //UZÁVĚRKA TERMINÁLU
                        {
                            RunOnUiThread(() =>
                            {
                                editText_varsy.Visibility = ViewStates.Gone;
                                textView_varsy.Visibility = ViewStates.Gone;
                                editText_castka.Visibility = ViewStates.Gone;
                                textView_castka.Visibility = ViewStates.Gone;
                                // Shows a final dialog matching the closing's current result;
                                // Dokončeno and Chyba only offer closing the form, while Zrušeno
                                // also offers a retry.
                                if (uzaverka_stav == UzaverkaStav.Dokončeno)
                                {
                                    new AlertDialog.Builder(this).SetTitle("HOTOVO").SetMessage("Uzávěrka byla ukončena, formulář bude zavřen?")
                                        .SetPositiveButton("OK", (senderAlert, args) =>
                                        {
                                            Konec_CsobActivity();
                                        }).SetCancelable(false).Show();
                                }
                                else
                                {
                                    if (uzaverka_stav == UzaverkaStav.Chyba)
                                    {
                                        new AlertDialog.Builder(this).SetTitle("CHYBA UZÁVĚRKY").SetMessage("Uzávěrka NEBYLA provedena úspěšně, formulář bude uzavřen.")
                                            .SetPositiveButton("OK", (senderAlert, args) =>
                                            {
                                                Konec_CsobActivity();
                                            }).SetCancelable(false).Show();
                                    }
                                    else
                                    {
                                        if (uzaverka_stav == UzaverkaStav.Zrušeno)
                                        {
                                            new AlertDialog.Builder(this).SetTitle("UZÁVĚRKA ZRUŠENA").SetMessage("Uzávěrka nebyla provedena, chcete zavřítformulář?")
                                                .SetPositiveButton("OK", (senderAlert, args) =>
                                                {
                                                    Konec_CsobActivity();
                                                })
                                                .SetNegativeButton("NE provést znovu", (senderAlert, args) =>
                                                {
                                                    // Resetting to Neprobíhá before calling
                                                    // CSOB_uzaverkaTerminalu again gives the new attempt
                                                    // a state other than Zrušeno.
                                                    uzaverka_stav = UzaverkaStav.Neprobíhá;
                                                    CSOB_uzaverkaTerminalu();
                                                })
                                                .SetCancelable(false).Show();
                                        }
                                    }
                                }
                                // The button label mirrors uzaverka_stav. Only Ocekavani (closing
                                // requested but not yet run) actually starts the closing; the
                                // other states just label the button after their dialog.
                                button_zaplatit.Enabled = true;
                                if (uzaverka_stav == UzaverkaStav.Ocekavani)
                                {
                                    button_zaplatit.Text = "Provést uzávěrku";
                                    CSOB_uzaverkaTerminalu();
                                }
                                else
                                {
                                    if (uzaverka_stav == UzaverkaStav.Dokončeno)
                                        button_zaplatit.Text = "Uzávěrka dokončena - zavřít";
                                    else
                                    {
                                        if (uzaverka_stav == UzaverkaStav.Chyba)
                                            button_zaplatit.Text = "Chyba uzávěrky";
                                        else
                                        {
                                            if (uzaverka_stav == UzaverkaStav.Zrušeno)
                                                button_zaplatit.Text = "Uzávěrka zrušena";
                                        }
                                    }
                                }
                            });
                        }
                        else
                        {
                            // The payment branch shows the variable symbol and amount inputs
                            // again, in case a closing hid them earlier.
                            RunOnUiThread(() =>
                            {
                                editText_varsy.Visibility = ViewStates.Visible;
                                textView_varsy.Visibility = ViewStates.Visible;
                                editText_castka.Visibility = ViewStates.Visible;
                                textView_castka.Visibility = ViewStates.Visible;
                            });
                            //START PLATBY
                            long.TryParse(shipment_num_string.Trim(), out long var_symb_long);
                            double castka_double = Funkce.StringToDouble(castka_platby_kartou.Trim());

                            // The variable symbol must be a positive shipment (consignment note)
                            // number; on failure the button is restored to "Zaplatit" so the user
                            // can correct it and pay again.
                            if (var_symb_long <= 0)
                            {
                                RunOnUiThread(() =>
                                {
                                    new AlertDialog.Builder(this).SetTitle("ZADEJTE VARIABILNÍ SYMBOL").SetMessage($"Variabilní symbol '{shipment_num_string.Trim()}' je chybný, musí být zadáno číslo přepravního listu!")
                                    .SetPositiveButton("OK", (senderAlert, args) =>
                                    {
                                    }).SetCancelable(false).Show();

                                    button_zaplatit.Enabled = true;
                                    button_zaplatit.Text = "Zaplatit";
                                    textView_progressbar_info.Text = $"Zadejte variabilní symbol a opakujte platbu";
                                });
                                return;
                            }

                            // Zero, negative and NaN amounts are all rejected. The message is
                            // chosen between an invalid value and an empty input, so "-5" and ""
                            // produce different texts.
                            if (castka_double <= 0 || double.IsNaN(castka_double))
                            {
                                RunOnUiThread(() =>
                                {
                                    string zprava = $"Zadaná částka platby '{castka_platby_kartou.Trim()}' je chybná, musí být zadáno kladné číslo!";
                                    if (castka_platby_kartou.Trim() == "")
                                    {
                                        zprava = "Nebyla zadaná částka platby!" + Environment.NewLine + "Opakujte platbu se správnou částkou...";
                                    }
                                    new AlertDialog.Builder(this).SetTitle("ZADEJTE ČÁSKU V KČ").SetMessage(zprava)
                                   .SetPositiveButton("OK", (senderAlert, args) =>
                                   {
                                   }).SetCancelable(false).Show();

                                    button_zaplatit.Enabled = true;
                                    button_zaplatit.Text = "Zaplatit";
                                    textView_progressbar_info.Text = $"Zadejte částku a opakujte platbu";
                                });
                                return;
                            }

                            // The connection is checked again right before paying; a false result
                            // goes to the reconnect branch below instead of calling the service.
                            if (CSOB_status_terminalu_pripojeno()) //terminál by měl být připojen
                            {
                                // A new payment is allowed only from a fresh state or after the
                                // previous one was refused or cancelled. Provádění (in progress)
                                // and Chyba block it, so for example after a -7 result below the
                                // next attempt ends in the else branch with a toast.
                                if (platba_stav == PlatbaStav.NEINICIALIZOVANO || platba_stav == PlatbaStav.Odmítnuto || platba_stav == PlatbaStav.Zrušeno)
                                {
                                    // Clears the request to start a new payment once the terminal
                                    // reports available, so that request does not fire again while
                                    // this payment is running.
                                    CSOB_zahajit_NovouPlatbu_poAvaillable = false;

                                    // Clears the transaction ID and authorisation code of the
                                    // previous payment, so values from an older transaction cannot
                                    // be attributed to this one.
                                    GlobalVars.Transaction_Id_CSOB_posledni = "";
                                    GlobalVars.Auth_code_CSOB_posledni = "";

                                    // castka_double.ToString() follows the current culture, so a
                                    // Czech-formatted "125,5" is turned into "125.5" before
                                    // ConvertAmountCSOB converts it to the haléř string the
                                    // terminal requires.
                                    string castkaCSOB_halere = ConvertAmountCSOB((castka_double.ToString()).Replace(",", ".")); //částka v haléřích - ČSOB terminál vyžaduje
                                    // PayInvoice passes the app's package name, the amount string,
                                    // currency "CZK" and the variable symbol as text. The branches
                                    // below treat a return of 0 or more as the transaction number,
                                    // -1 as terminal not connected, -7 as a bad variable symbol,
                                    // and anything else as an unknown error.
                                    int cislo_transakce_probihajici = csobServiceConnection.SluzbaCSOB.PayInvoice(this.PackageName, castkaCSOB_halere, "CZK", var_symb_long.ToString()); //Transakční kód // NÁVRAT:  Identifikační číslo transakce
                                    // The result and inputs are stored before the result is
                                    // checked, so an interrupted app can find the transaction
                                    // later; each failure branch below overwrites them with 0 and
                                    // empty strings.
                                    Funkce.Shared_preferences_int_ulozit("cislo_transakce_csob", cislo_transakce_probihajici, Android.App.Application.Context);
                                    Funkce.Shared_preferences_string_ulozit("shipment_transakce_csob", shipment_num_string.Trim(), Android.App.Application.Context);
                                    Funkce.Shared_preferences_string_ulozit("castka_transakce_csob", castka_platby_kartou.Trim(), Android.App.Application.Context);

                                    //PayInvoice vrací CLO transakce, neslouží jako následný test připojení
                                    if (cislo_transakce_probihajici >= 0)
                                    {
                                        Funkce.ShowToast("Zahájena platba ČSOB", false);
                                        Funkce.ErrorLogZapisZaznam(0, "Zahájena platba ČSOB, částka " + castkaCSOB_halere.ToString() + " varsy " + var_symb_long.ToString() +", číslo transakce "+ cislo_transakce_probihajici.ToString());
                                        // Provádění blocks another PayInvoice call, and the
                                        // timeout timer covers the case where the terminal never
                                        // reports the transaction end.
                                        platba_stav = PlatbaStav.Provádění;
                                        TimerCSOB_timeoutOdezvy.Enabled = true;
                                        RunOnUiThread(() =>
                                        {
                                            progressBar_stahovani.Visibility = ViewStates.Gone;
                                            progressBar_csob.Visibility = ViewStates.Visible;
                                            textView_progressbar_info.Text = "Probíhá transakce na platebním terminálu, PROVEĎTE PLATBU." + Environment.NewLine + "Případné STORNO platby je nutné rovněž provést na terminálu!";
                                            textView_progressbar_info.SetTextColor(Android.Graphics.Color.Orange);
                                            // The close button is hidden while the transaction
                                            // runs, because a cancellation has to be done on the
                                            // terminal itself, as the message above tells the
                                            // user.
                                            button_zavrit_csob.Visibility = ViewStates.Gone;
                                        });
                                    }
                                    else if (cislo_transakce_probihajici == -1)
                                    {
                                        // Unlike the other failures, this branch leaves
                                        // platba_stav unchanged, so a later call can still pass
                                        // the state check and start a new payment once the
                                        // terminal is connected.
                                        Funkce.ShowToast("CHYBA platby ČSOB, terminál není připojen!", false);
                                        Funkce.ErrorLogZapisZaznam(0, "CHYBA platby ČSOB, terminál není připojen!");
                                        RunOnUiThread(() =>
                                        {
                                            progressBar_stahovani.Visibility = ViewStates.Gone;
                                            progressBar_csob.Visibility = ViewStates.Gone;
                                            textView_progressbar_info.Text = "CHYBA vyvolání platební transakce, terminál není připojen!";
                                            textView_progressbar_info.SetTextColor(Android.Graphics.Color.Red);
                                        });
                                        Funkce.Shared_preferences_int_ulozit("cislo_transakce_csob", 0, Android.App.Application.Context);
                                        Funkce.Shared_preferences_string_ulozit("shipment_transakce_csob", "", Android.App.Application.Context);
                                        Funkce.Shared_preferences_string_ulozit("castka_transakce_csob", "", Android.App.Application.Context);
                                    }
                                    else if (cislo_transakce_probihajici == -7)
                                    {
                                        Funkce.ShowToast("CHYBA zadání variabilního symbolu!", false);
                                        Funkce.ErrorLogZapisZaznam(0, "CHYBA platby - zadání variabilního symbolu!");
                                        // Setting Chyba makes the next call stop at the state
                                        // check above, showing the toast about an error in the
                                        // last transaction instead of paying.
                                        platba_stav = PlatbaStav.Chyba;
                                        RunOnUiThread(() =>
                                        {
                                            progressBar_stahovani.Visibility = ViewStates.Gone;
                                            progressBar_csob.Visibility = ViewStates.Gone;
                                            textView_progressbar_info.Text = "CHYBA ZADÁNÍ VARIABILNÍHO SYMBOLU!";
                                            textView_progressbar_info.SetTextColor(Android.Graphics.Color.Red);
                                        });
                                        Funkce.Shared_preferences_int_ulozit("cislo_transakce_csob", 0, Android.App.Application.Context);
                                        Funkce.Shared_preferences_string_ulozit("shipment_transakce_csob", "", Android.App.Application.Context);
                                        Funkce.Shared_preferences_string_ulozit("castka_transakce_csob", "", Android.App.Application.Context);
                                    }
                                    else
                                    {
                                        Funkce.ShowToast("CHYBA platby ČSOB!", false);
                                        Funkce.ErrorLogZapisZaznam(0, "CHYBA platby ČSOB!");

                                        // Any other return code is treated the same as -7 and is
                                        // shown with its number, for example "neznámá chyba ID
                                        // -3".
                                        platba_stav = PlatbaStav.Chyba;
                                        RunOnUiThread(() =>
                                        {
                                            progressBar_stahovani.Visibility = ViewStates.Gone;
                                            progressBar_csob.Visibility = ViewStates.Gone;
                                            textView_progressbar_info.Text = $"CHYBA vyvolání platební transakce - neznámá chyba ID {cislo_transakce_probihajici}";
                                            textView_progressbar_info.SetTextColor(Android.Graphics.Color.Red);
                                        });
                                        Funkce.Shared_preferences_int_ulozit("cislo_transakce_csob", 0, Android.App.Application.Context);
                                        Funkce.Shared_preferences_string_ulozit("shipment_transakce_csob", "", Android.App.Application.Context);
                                        Funkce.Shared_preferences_string_ulozit("castka_transakce_csob", "", Android.App.Application.Context);
                                    }
                                }
                                else
                                {
                                    // Reached when platba_stav is Provádění or Chyba; the close
                                    // button is made available so the user can leave the form
                                    // instead of retrying.
                                    Funkce.ShowToast("Došlo k chybě u poslední transakce, nelze zahájit novou platbu!", false);
                                    button_zavrit_csob.Enabled = true;
                                    button_zavrit_csob.Visibility = ViewStates.Visible;
                                }
                            }
                            else
                            {
                                //terminál není připojen - pokus o znovupřipojení
                                RunOnUiThread(() =>
                                {
                                    button_zaplatit.Enabled = true;
                                });
                                // Only NOT_LOGGED_IN and NEINICIALIZOVANO schedule an automatic
                                // reconnect; BUSY and other states just leave the pay button
                                // enabled.
                                if (status_terminalu_csob == GlobalVars.TerminalState.NOT_LOGGED_IN || status_terminalu_csob == GlobalVars.TerminalState.NEINICIALIZOVANO)
                                {
                                    // With Interval 2000 ms, the log text computes 2000 / 1000 =
                                    // 2, giving "pokus o připojení za 2 s."
                                    TimerCsob_TerminalPripojeni.Interval = 2000; //2s
                                    TimerCsob_TerminalPripojeni.Enabled = true;
                                    Funkce.ErrorLogZapisZaznam(0, "Zahájení platby - terminál není připojen - pokus o připojení za " + (TimerCsob_TerminalPripojeni.Interval / 1000).ToString() + " s.");
                                }
                                neni_mozne_ukoncit_pred_pripojenim_terminalu = false;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    //nelze se připojit s terminálu
                    Funkce.ShowToast("Terminál není připojen!", false);
                    // Same handling as the reconnect branch above, used when the state after
                    // connecting is not AVAILABLE.
                    RunOnUiThread(() =>
                    {
                        button_zaplatit.Enabled = true;
                    });
                    if (status_terminalu_csob == GlobalVars.TerminalState.NOT_LOGGED_IN || status_terminalu_csob == GlobalVars.TerminalState.NEINICIALIZOVANO)
                    {
                        TimerCsob_TerminalPripojeni.Interval = 2000; //2s
                        TimerCsob_TerminalPripojeni.Enabled = true;
                        Funkce.ErrorLogZapisZaznam(0, "Zahájení platby - terminál není připojen - pokus o připojení za " + (TimerCsob_TerminalPripojeni.Interval / 1000).ToString() + " s.");
                    }
                }
                // Reached after a payment was started or the reconnect timer was scheduled;
                // several earlier branches return before this line.
                neni_mozne_ukoncit_pred_pripojenim_terminalu = false;
            }
            catch (Exception ex)
            {
                // The exception text is shown in a blocking dialog and logged, and the UI is left
                // ready for another attempt.
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this).SetTitle("Chyba placení!").SetMessage(ex.Message)
                             .SetPositiveButton("OK", (senderAlert, args) =>
                             {
                             }).SetCancelable(false).Show();
                });
                Funkce.ErrorLogZapisZaznam(1, "Chyba placení!" + Environment.NewLine + ex.Message);
                RunOnUiThread(() =>
                {
                    button_zaplatit.Enabled = true;
                });
                neni_mozne_ukoncit_pred_pripojenim_terminalu = false;
            }
        }

        /// <summary>
        /// Returns true only when the service app is installed and Bluetooth is on. It does not
        /// wait for the terminal: binding or login is triggered, and a background task polls
        /// status_terminalu_csob for up to 3 seconds after the method has already returned.
        /// </summary>
        internal bool CSOB_pripoj_terminal()
        {
            bool terminal_pripojeno = false;
            //ověření, že se ID aktivity shoduje s posledním spuštěním, jinak nejde dál
            if (idCSOBActivityRandom_local != GlobalVars.idCSOBActivityRandom_global)
            {
                Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - CSOB_pripoj_terminal");
                neni_mozne_ukoncit_pred_pripojenim_terminalu = false;
                return false;
            }
            try
            {
                // Also refuses to reconnect while the activity is being closed, so a late call
                // cannot rebind the service during shutdown.
                if ((this == null) || ukoncuji_csob_activity)
                {
                    neni_mozne_ukoncit_pred_pripojenim_terminalu = false;
                    return false;
                }

                // Disables the pay button first, so repeated taps cannot start a second connection
                // attempt.
                RunOnUiThread(() =>
                {
                    button_zaplatit.Text = "Připojování terminálu...";
                    button_zaplatit.Enabled = false;
                });
                Funkce.ErrorLogZapisZaznam(0, "Připojování terminálu...");

                // Both the installed service and Bluetooth are required; either missing yields
                // false, and the pay button is labelled for a manual retry.
                terminal_pripojeno = CsobMPosService_JeNainstalovan();
                if (terminal_pripojeno && BluetoothZapnutyTest())
                {
                    terminal_pripojeno = true;
                }
                else
                {
                    terminal_pripojeno = false;
                }

                if (terminal_pripojeno) //OK
                {
                    // A new binding is created only when there is none; an existing bound service
                    // is reused and only logged in again.
                    if (!SluzbaCSOB_isBound || csobServiceConnection == null) //žádná služba není dostupná, není bound
                    {
                        CSOB_pripoj_sluzbu();
                    }
                    else //služba je bound, funguje
                    {
                        CSOB_Login_mPos_service();
                    }

                    RunOnUiThread(() =>
                    {
                        button_zaplatit.Text = "Čekání na terminál";
                        button_zaplatit.Enabled = false;
                        textView_status_terminal_csob.Text = "Čekání na terminál";
                        textView_status_terminal_csob.SetTextColor(Android.Graphics.Color.OrangeRed);


                    });

                    // Waits 1 s per round for up to 3 rounds. NEINICIALIZOVANO means no state has
                    // been reported yet, so the rounds continue; the task ends early on AVAILABLE
                    // or BUSY and clears the connect-pending flag. After 3 s with no such state
                    // the task ends without clearing it.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        for (int i = 1; i <= 3; i++) //čekání až 3x1s na odpověď terminálu
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (status_terminalu_csob != GlobalVars.TerminalState.NEINICIALIZOVANO)
                            {
                                Funkce.ErrorLogZapisZaznam(0, "CSOB test připojení terminálu při OnCreate - poslední stav terminálu: " + status_terminalu_csob.ToString());
                                // The return value is not used here; the loop reads
                                // status_terminalu_csob itself right after.
                                CSOB_status_terminalu_pripojeno();
                                if (status_terminalu_csob == GlobalVars.TerminalState.AVAILABLE)
                                {
                                    neni_mozne_ukoncit_pred_pripojenim_terminalu = false;
                                    return;
                                }
                                if (status_terminalu_csob == GlobalVars.TerminalState.BUSY)
                                {
                                    neni_mozne_ukoncit_pred_pripojenim_terminalu = false;
                                    return;
                                }
                            }
                        }
                    });
                }
                else
                {
                    // Connecting was not possible (no service app or Bluetooth off), so the button
                    // now offers a manual reconnect.
                    RunOnUiThread(() =>
                    {
                        button_zaplatit.Text = "Připojit terminál";
                        button_zaplatit.Enabled = true;
                    });
                }
            }
            catch (Exception ex)
            {
                // terminal_pripojeno keeps whatever value it had when the exception was thrown, so
                // the return can still be true if the failure came after the checks.
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this).SetTitle("Chyba terminálu!").SetMessage("Nepodařilo se připojit platební terminál ČSOB!" + Environment.NewLine + ex.Message)
                        .SetPositiveButton("OK", (senderAlert, args) =>
                        {
                        }).SetCancelable(false).Show();
                });
                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se připojit platební terminál ČSOB!" + Environment.NewLine + ex.Message);
            }

            return terminal_pripojeno;
        }

        /// <summary>
        /// Logs out of the terminal service first and waits 100 ms, then unregisters the receiver
        /// and unbinds. This order lets the logout request be sent while the service is still
        /// bound.
        /// </summary>
        internal void CSOB_odpoj_terminal()
        {
            try
            {
                CSOB_Logout_mPos_service();

                System.Threading.Thread.Sleep(100);

                CSOB_odpoj_sluzbu();
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this).SetTitle("Chyba terminálu!").SetMessage("Nepodařilo se připojit platební terminál ČSOB!" + Environment.NewLine + ex.Message)
                        .SetPositiveButton("OK", (senderAlert, args) =>
                        {
                        }).SetCancelable(false).Show();
                });
                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se připojit platební terminál ČSOB!" + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Blocks the calling thread for about 5.1 s in total: 100 ms in CSOB_odpoj_terminal plus
        /// the 5000 ms pause here, before reconnecting. CSOB_pripoj_terminal then repeats the
        /// activity ID check and the connect sequence.
        /// </summary>
        internal void CSOB_restart_terminalu_odpoj_pripoj()
        {
            try
            {
                // A stale activity must not restart the connection, because disconnecting would
                // also unbind the service used by the current activity.
                if (idCSOBActivityRandom_local != GlobalVars.idCSOBActivityRandom_global)
                {
                    Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - CSOB_restart_terminalu_odpoj_pripoj");
                    return;
                }

                CSOB_odpoj_terminal();

                System.Threading.Thread.Sleep(5000);

                CSOB_pripoj_terminal();

            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this).SetTitle("CHYBA restartu!").SetMessage("Nepodařilo se restartovat připojení platebního terminálu ČSOB!" + Environment.NewLine + ex.Message)
                        .SetPositiveButton("OK", (senderAlert, args) =>
                        {
                        }).SetCancelable(false).Show();
                });
                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se restartovat připojení platebního terminálu ČSOB!" + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Binding goes through the application context with an explicit package and service name
        /// and AutoCreate, so the service is started if needed. Binding is asynchronous, and the
        /// CsobServiceConnection created with this activity receives the connection callback.
        /// </summary>
        internal void CSOB_pripoj_sluzbu()
        {
            try
            {
                //ověření, že se ID aktivity shoduje s posledním spuštěním, jinak nejde dál
                if (idCSOBActivityRandom_local != GlobalVars.idCSOBActivityRandom_global)
                {
                    Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - CSOB_pripoj_sluzbu");
                    return;
                }

                // Skipped when a binding already exists, so repeated calls do not create a second
                // connection.
                if (!SluzbaCSOB_isBound || csobServiceConnection == null)
                {
                    Intent intent = new Intent();
                    intent.SetClassName(MPOS_APP_PACKAGE, MPOS_APP_SERVICE);
                    csobServiceConnection = new CsobServiceConnection(this);
                    this.ApplicationContext.BindService(intent, csobServiceConnection, Bind.AutoCreate);
                    Funkce.ErrorLogZapisZaznam(0, "ČSOB připojování služby...");
                }

                // The receiver is registered only once per instance and listens for four events:
                // terminal state change, signature verification, receipt printing and transaction
                // end. CSOB_odpoj_sluzbu nulls the field, so the next connect registers a fresh
                // one.
                if (csob_broadcast_receiver == null)
                {
                    csob_broadcast_receiver = new CSOBbroadcastReceiver(this);
                    IntentFilter filter = new IntentFilter(EVENT_TERMINAL_STATE_CHANGED);
                    filter.AddAction(EVENT_DO_VERIFY_SIGNATURE); filter.AddAction(EVENT_DO_PRINT_RCPT); filter.AddAction(EVENT_TRANSACTION_END);
                    // Registered on the application context, the same one CSOB_odpoj_sluzbu uses
                    // to unregister it.
                    Android.App.Application.Context.RegisterReceiver(csob_broadcast_receiver, filter);
                    GlobalVars.CSOB_broadcast_receiver_Aktivni = true;
                    Funkce.ErrorLogZapisZaznam(0, "CSOB registrace broadcast receiver");
                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this).SetTitle("Chyba služby ČSOB!").SetMessage("Nepodařilo se připojit službu ČSOB!" + Environment.NewLine + ex.Message)
                        .SetPositiveButton("OK", (senderAlert, args) =>
                        {
                        }).SetCancelable(false).Show();
                });
                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se připojit službu ČSOB!" + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Uses two separate try blocks, so a failure while unregistering the receiver still lets
        /// the service be unbound. Errors are reported only as toasts and log entries, not dialogs.
        /// </summary>
        internal void CSOB_odpoj_sluzbu()
        {
            try
            {
                if (csob_broadcast_receiver != null)
                {
                    Funkce.ErrorLogZapisZaznam(0, "CSOB unregister receiver...");
                    // Unregistering and then nulling the field lets CSOB_pripoj_sluzbu register a
                    // new receiver on the next connect.
                    Android.App.Application.Context.UnregisterReceiver(csob_broadcast_receiver);
                    csob_broadcast_receiver?.Dispose();
                    csob_broadcast_receiver = null;
                    if (csob_broadcast_receiver == null)
                    {
                        GlobalVars.CSOB_broadcast_receiver_Aktivni = false;
                        Funkce.ErrorLogZapisZaznam(0, "CSOB broadcast receiver nastaven na null.");
                    }
                    else
                    {
                        GlobalVars.CSOB_broadcast_receiver_Aktivni = true;
                        Funkce.ErrorLogZapisZaznam(3, "ZÁVAŽNÝ PROBLÉM ČSOB RECEIVER - po UnregisterReceiver není csob_broadcast_receiver null!!");
                    }
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Nepodařilo se odpojit ČSOB broadcast receiver!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se odpojit ČSOB broadcast receiver!" + Environment.NewLine + ex.Message);
            }
            try
            {
                // Unbinding only happens when a binding exists. The service object, the connection
                // and the isBound flag are all reset, so the next CSOB_pripoj_terminal binds again
                // instead of logging in.
                if (SluzbaCSOB_isBound && csobServiceConnection != null)
                {
                    Funkce.ErrorLogZapisZaznam(0, "CSOB odpojit a vynulovat službu");
                    this.ApplicationContext.UnbindService(csobServiceConnection);
                    csobServiceConnection?.SluzbaCSOB?.Dispose();
                    csobServiceConnection?.Dispose();
                    csobServiceConnection = null;
                    SluzbaCSOB_isBound = false;
                    RunOnUiThread(() =>
                    {
                        textView_status_terminal_csob.Text = "ODPOJEN";
                        textView_status_terminal_csob.SetTextColor(Android.Graphics.Color.Red);
                    });
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Nepodařilo se odpojit službu ČSOB!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se odpojit službu ČSOB!" + Environment.NewLine + ex.Message);
            }
            // Cleared at the end whether or not either step failed, so the activity can always be
            // closed after disconnecting.
            neni_mozne_ukoncit_pred_pripojenim_terminalu = false;
        }
    }
}
