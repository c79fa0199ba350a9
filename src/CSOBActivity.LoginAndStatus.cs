/*
 * Queries a payment-terminal service bound to this activity, logs in and out of it, and shows
 * terminal, payment and closing states on the status label, the progress text and the pay button.
 * Every remote call goes through csobServiceConnection.SluzbaCSOB, after checks on
 * SluzbaCSOB_isBound, the connection object and the service proxy. Login first runs the status
 * check and calls Login only when that returns false. The status check passes each reply to
 * CSOB_stav_Terminalu_textview_zobrazit, which stores status_terminalu_csob and sets the pay
 * button, in some states through ButtonZaplatit_nastavTextStavuPlatby. Result and query handlers
 * update platba_stav or uzaverka_stav and either clear or keep the pending transaction stored
 * under three shared-preference keys. Most UI changes are passed to RunOnUiThread, so from a
 * worker thread they can land after the calling method has already returned.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Database;
using Android.Support.V4.View;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;

using Java.Interop;

using System.Xml.Serialization;

using Android.Locations;
using System.Threading;
using static Spedice.MainActivity;
using Android.Graphics;
using System.Timers;
using static Spedice.GlobalVars;
using static Spedice.Funkce;
using static Android.Support.V7.App.AlertDialog;
using Android.App.Usage;
using Newtonsoft.Json;
using Android.Provider;
using Android.Nfc;
using Android.Hardware.Fingerprints;
using Android.Security;
using Android.Security.Keystore;
using System.Security.Cryptography.X509Certificates;
using Javax.Crypto;
using Android.Content.Res;
using System.Net.Http;
using Android.Hardware;
using Xamarin.Android.Net;
using System.Net.Security;
using Java.Security;
using System.Net.NetworkInformation;
using Android.Service.VR;
using Android.OS.Storage;

namespace Spedice
{
    public partial class CSOBActivity : AppCompatActivity
    {
        /// <summary>
        /// Returns true only when the service reports state 1, 2 or 3, and false on every other
        /// path, including both catch blocks. Besides the return value, it updates the terminal
        /// label through CSOB_stav_Terminalu_textview_zobrazit. A missing binding, connection or
        /// proxy starts CSOB_restart_terminalu_odpoj_pripoj. A RemoteException calls
        /// CSOB_odpoj_terminal, stops TimerCsob_TerminalPripojeni and queues a reconnect dialog.
        /// CSOB_Login_mPos_service calls this first and skips its own Login call whenever this
        /// returns true.
        /// </summary>
        internal bool CSOB_status_terminalu_pripojeno()
        {
            // Returned as false unless a reply in the connected range arrives; the stale-activity
            // guard returns false directly without using it.
            var terminal_pripojen = false;

            // Starts outside the range 1 to 3 that is tested below, so a value that was never
            // overwritten cannot count as connected.
            int status = -2;
            // There are two catch levels. A RemoteException from Status gets the reconnect dialog
            // and stops the timer. Any other exception gets a plain error dialog and re-enables
            // the pay button, but the timer keeps running.
            try
            {
                // Every entry point checks this: callbacks that reach a superseded instance of
                // this activity do nothing. A stale instance returns false here without logging in
                // or touching the terminal.
                if (idCSOBActivityRandom_local != GlobalVars.idCSOBActivityRandom_global)
                {
                    // In this file, level 1 is passed to ErrorLogZapisZaznam for failures and
                    // level 0 for routine status entries.
                    Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - CSOB_status_terminalu_pripojeno");
                    return false;
                }

                // The three checks run from the outside in: the bound flag, then the connection
                // object, then the proxy it holds. The remote Status call is made only when all
                // three pass.
                if (SluzbaCSOB_isBound)
                {
                    if (csobServiceConnection != null)
                    {
                        if (csobServiceConnection?.SluzbaCSOB != null)
                        {
                            // Set before the remote call so that status holds 0 rather than -2 if
                            // the call returns at all. If Status throws, the catch blocks handle
                            // it and status is not used further.
                            status = 0;
                            // Passes this app's package name. The int reply is cast straight to
                            // GlobalVars.TerminalState, so a number with no enum member still
                            // displays as that number and falls into the display method's final
                            // branch.
                            status = csobServiceConnection.SluzbaCSOB.Status(Application.PackageName);

                            // The label is updated before the field is assigned, but the display
                            // method also assigns status_terminalu_csob itself. The explicit
                            // assignment still takes effect when that method returns early for a
                            // stale activity ID.
                            CSOB_stav_Terminalu_textview_zobrazit((GlobalVars.TerminalState)status);
                            status_terminalu_csob = (GlobalVars.TerminalState)status;

                            // Only 1 (AVAILABLE), 2 (BUSY) and 3 (FAILURE) count as connected.
                            // FAILURE counts as connected because the service answered. 0
                            // (UNKNOWN) and -1 (NOT_LOGGED_IN) return false, and so does any other
                            // value.
                            if (status == 1 || status == 2 || status == 3)
                            {
                                terminal_pripojen = true;
                            }

                            // Logged for every reply, whether or not it counts as connected.
                            // Example: a reply of -1 logs NOT_LOGGED_IN and the method returns
                            // false.
                            Funkce.ErrorLogZapisZaznam(0, "CSOB dotaz na status terminálu: " + ((GlobalVars.TerminalState)status).ToString());
                        }
                        else
                        {
                            // The log call sits inside the UI lambda, so it is written only when
                            // the UI thread runs the lambda. That can be after the reconnect below
                            // has already started.
                            RunOnUiThread(() => {
                                textView_progressbar_info.Text = "Služba ČSOB není připojena!";
                                textView_progressbar_info.SetTextColor(Color.Red);
                                Funkce.ErrorLogZapisZaznam(0, "CSOB dotaz na status terminálu - služba ČSOB není připojena!");
                            });

                            // Each of the three "service not bound" branches ends in a
                            // disconnect/reconnect attempt, so a missing binding recovers on its
                            // own instead of needing the user.
                            CSOB_restart_terminalu_odpoj_pripoj();
                        }
                    }
                    else
                    {
                        // Reached when the bound flag is set but the connection object is null.
                        // The user sees the same message as in the proxy-null case.
                        RunOnUiThread(() => {
                            textView_progressbar_info.Text = "Služba ČSOB není připojena!";
                            textView_progressbar_info.SetTextColor(Color.Red);
                            Funkce.ErrorLogZapisZaznam(0, "CSOB dotaz na status terminálu - služba ČSOB není připojena!");
                        });

                        CSOB_restart_terminalu_odpoj_pripoj();
                    }
                }
                else
                {
                    // Reached when the bound flag is false, before the connection object is
                    // examined at all.
                    RunOnUiThread(() => {
                        textView_progressbar_info.Text = "Služba ČSOB není připojena!";
                        textView_progressbar_info.SetTextColor(Color.Red);
                        Funkce.ErrorLogZapisZaznam(0, "CSOB dotaz na status terminálu - služba ČSOB není připojena!");
                    });

                    CSOB_restart_terminalu_odpoj_pripoj();
                }
            }
            catch (Android.OS.RemoteException roe)
            {
                // The exception text is appended on a new line after the fixed message, so the log
                // entry shows both.
                Funkce.ErrorLogZapisZaznam(1, "Funkce CSOB_status_terminalu_pripojeno - služba ČSOB mPos není spuštěna!" + System.Environment.NewLine + roe.Message);

                // CSOB_odpoj_terminal runs before the timer is stopped and before the dialog is
                // queued. Its effect is therefore in place when the user chooses the reconnect
                // button.
                CSOB_odpoj_terminal();

                // Setting Enabled to false stops TimerCsob_TerminalPripojeni. Nothing in this
                // method turns it back on, so any further attempts depend on the dialog buttons or
                // on other code.
                TimerCsob_TerminalPripojeni.Enabled = false;

                RunOnUiThread(() =>
                {
                    // The dialog has three buttons. Positive calls CSOB_pripoj_terminal, neutral
                    // calls CSOB_start_mPosApp, and negative only closes the dialog.
                    var osetreni_service_not_connected_msg_box = new Android.Support.V7.App.AlertDialog.Builder(this);
                    osetreni_service_not_connected_msg_box.SetTitle("Chyba služby mPos!");
                    osetreni_service_not_connected_msg_box.SetMessage("Služba ČSOB mPos není spuštěna, zkontrolujte stav terminálu a proveďte opětovné připojení...");
                    osetreni_service_not_connected_msg_box.SetPositiveButton("Připojit terminál", (senderAlert, args) =>
                    {
                        // Runs on the UI thread when the button is clicked. The bool result of the
                        // connect attempt is not used here.
                        CSOB_pripoj_terminal();
                    });
                    osetreni_service_not_connected_msg_box.SetNeutralButton("Konfigurovat v mPOS", (senderAlert, args) =>
                    {
                        // On this path the timer also stays disabled; only the button handler
                        // runs.
                        CSOB_start_mPosApp();
                    });
                    osetreni_service_not_connected_msg_box.SetNegativeButton("Zrušit", (senderAlert, args) =>
                    {
                    });
                    // Not cancellable: the user must pick reconnect, open the mPOS app or dismiss
                    // explicitly.
                    osetreni_service_not_connected_msg_box.SetCancelable(false);
                    osetreni_service_not_connected_msg_box.Show();

                });
            }
            catch (Exception ex)
            {
                // The exception message goes into the dialog text, so the user sees the cause as
                // well as the fixed sentence.
                RunOnUiThread(() =>
                {
                    var snd = new Android.Support.V7.App.AlertDialog.Builder(this);
                    snd.SetTitle("CHYBA TERMINÁLU");
                    snd.SetMessage("Nepodařilo se zjistit stav platebního terminálu!" + System.Environment.NewLine + ex.Message);
                    snd.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                    });
                    snd.SetCancelable(false);
                    snd.Show();

                    // Re-enabled so a failed status query does not leave the pay button locked.
                    button_zaplatit.Enabled = true;
                });

                // Written on the calling thread, independent of when the queued dialog is actually
                // shown.
                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se zjistit stav platebního terminálu!" + System.Environment.NewLine + ex.Message);
            }

            // Example: a reply of 3 (FAILURE) returns true, while replies of 0 or -1 return false.
            return terminal_pripojen;
        }

        /// <summary>
        /// Logs in only when the terminal is not already reported as connected. Returns true
        /// straight away if CSOB_status_terminalu_pripojeno succeeds.
        /// </summary>
        internal bool CSOB_Login_mPos_service()
        {
            // Besides the asynchronous case, this also stays false on the stale-activity exit, on
            // each missing-service branch and in both catch blocks.
            var prihlaseno = false;

            try
            {
                // A stale instance stops here, before the status check, so it neither logs in nor
                // triggers the reconnect that the status check can start.
                if (idCSOBActivityRandom_local != GlobalVars.idCSOBActivityRandom_global)
                {
                    Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - CSOB_Login_mPos_service");
                    return false;
                }

                // Uses the same three-level binding check as the status method. Here, though, a
                // failure only changes the label: nothing is logged and no reconnect is started.
                if (SluzbaCSOB_isBound)
                {
                    if (csobServiceConnection != null)
                    {
                        if (csobServiceConnection?.SluzbaCSOB != null)
                        {
                            // This status check can itself trigger a reconnect or show a dialog
                            // when the service is not bound.
                            if (CSOB_status_terminalu_pripojeno())
                            {
                                // An already connected terminal keeps its current session. A
                                // terminal that reports FAILURE (3) also counts as connected, so
                                // this method never sends Login for it.
                                return true;
                            }

                            int CSOB_prihlaseni_status;
                            // Sends the package name together with GlobalVars.CSOB_token_login.
                            // The int reply is held in a local variable so that the UI lambda
                            // reads the value from this particular call.
                            CSOB_prihlaseni_status = csobServiceConnection.SluzbaCSOB.Login(Application.PackageName, GlobalVars.CSOB_token_login);

                            // Logged as a raw number. Example: 'CSOB login mPos service: -3' for a
                            // device that has no configuration.
                            Funkce.ErrorLogZapisZaznam(0, "CSOB login mPos service: " + CSOB_prihlaseni_status.ToString());

                            // The result code is only interpreted inside the UI callback.
                            // prihlaseno is set there asynchronously, so this method may return
                            // before the lambda runs. A successful login may therefore not be
                            // reflected in the return value.
                            RunOnUiThread(() =>
                            {
                                // The negative replies and unknown replies only change the label
                                // text and colour; none of them retries or reconnects. Example: a
                                // reply of 5 falls to default and shows the unknown-reply text.
                                switch (CSOB_prihlaseni_status)
                                {
                                    case -3:    // LoginState : DEVICE_NOT_CONFIGURED
                                        textView_progressbar_info.Text = "Chybí konfigurace v mPos!";
                                        textView_progressbar_info.SetTextColor(Color.Red);
                                        return;
                                    case -2: // System internal error
                                        textView_progressbar_info.Text = "Chyba interní služby ČSOB!";
                                        textView_progressbar_info.SetTextColor(Color.Red);
                                        return;
                                    case -1: // Collision with another token
                                        textView_progressbar_info.Text = "Chyba služby ČSOB, kolize aplikace!";
                                        textView_progressbar_info.SetTextColor(Color.Red);
                                        return;
                                    // 0 means the login succeeded. The result only counts as
                                    // logged in if the terminal connection is also established.
                                    case 0: // SUCCESS
                                        // CSOB_pripoj_terminal runs on the UI thread here. If this
                                        // method was itself called on the UI thread, RunOnUiThread
                                        // runs the lambda at once, and then a successful connect
                                        // is already reflected in the return value.
                                        if (CSOB_pripoj_terminal())
                                        {
                                            prihlaseno = true;
                                        }
                                        return;
                                    default:
                                        textView_progressbar_info.Text = "Chyba služby ČSOB, neznámá odpověd!"; // UNKNOWN
                                        textView_progressbar_info.SetTextColor(Color.Red);
                                        return;
                                }

                            });

                        }
                        else
                        {
                            // Proxy missing while the bound flag and the connection object are
                            // both present.
                            RunOnUiThread(() =>
                            {
                                textView_progressbar_info.Text = "Služba ČSOB neni připojena!";
                                textView_progressbar_info.SetTextColor(Color.Red);
                            });
                        }
                    }
                    else
                    {
                        // Connection object is null although the bound flag is set.
                        RunOnUiThread(() =>
                        {
                            textView_progressbar_info.Text = "Služba ČSOB neni připojena!";
                            textView_progressbar_info.SetTextColor(Color.Red);
                        });
                    }
                }
                else
                {
                    // The bound flag is false, so no part of the connection is examined.
                    RunOnUiThread(() =>
                    {
                        textView_progressbar_info.Text = "Služba ČSOB neni připojena!";
                        textView_progressbar_info.SetTextColor(Color.Red);
                    });
                }
            }
            catch (Android.OS.RemoteException roe)
            {
                // Handled the same way as a RemoteException in the status method:
                // CSOB_odpoj_terminal, stop the timer, then queue a dialog with the connect and
                // configure choices.
                Funkce.ErrorLogZapisZaznam(1, "Funkce CSOB_Login_mPos_service - služba ČSOB mPos není spuštěna " + System.Environment.NewLine + roe.Message);

                CSOB_odpoj_terminal();

                TimerCsob_TerminalPripojeni.Enabled = false;

                RunOnUiThread(() =>
                {
                    var osetreni_service_not_connected_msg_box = new Android.Support.V7.App.AlertDialog.Builder(this);
                    osetreni_service_not_connected_msg_box.SetTitle("Chyba služby mPos!");
                    osetreni_service_not_connected_msg_box.SetMessage("Služba ČSOB mPos není spuštěna nebo je instalována nesprávná verze mPos!" + System.Environment.NewLine + "Služba ČSOB mPos není spuštěna, nebo je nainstalována nesprávná verze mPos!");
                    osetreni_service_not_connected_msg_box.SetPositiveButton("Připojit terminál", (senderAlert, args) =>
                    {
                        CSOB_pripoj_terminal();
                    });
                    osetreni_service_not_connected_msg_box.SetNeutralButton("Konfigurovat v mPOS", (senderAlert, args) =>
                    {
                        CSOB_start_mPosApp();
                    });
                    osetreni_service_not_connected_msg_box.SetNegativeButton("Zrušit", (senderAlert, args) =>
                    {
                    });
                    osetreni_service_not_connected_msg_box.SetCancelable(false);
                    osetreni_service_not_connected_msg_box.Show();

                });
            }
            catch (Exception ex)
            {
                // Every non-remote exception is logged twice: once here with the service wording
                // and once at the end of the catch with the login wording.
                Funkce.ErrorLogZapisZaznam(1, "Funkce CSOB_Login_mPos_service - služba ČSOB mPos není spuštěna " + System.Environment.NewLine + ex.Message);

                // Recognised by message text: the system refused to start the service while the
                // app was idle or in the background. Any other exception only gets a generic
                // dialog.
                if (ex.Message.Contains("Not allowed to start service Intent") && ex.Message.Contains("idle"))
                {
                    // Treated like a remote failure, so CSOB_odpoj_terminal runs and the timer
                    // stops before the dialog is queued.
                    CSOB_odpoj_terminal();

                    TimerCsob_TerminalPripojeni.Enabled = false;

                    RunOnUiThread(() =>
                    {
                        // This dialog has only a positive and a negative button, with no neutral
                        // configure option, unlike the RemoteException dialog.
                        var neni_v_popredi_msg_box = new Android.Support.V7.App.AlertDialog.Builder(this);
                        neni_v_popredi_msg_box.SetTitle("Chyba služby mPos!");
                        neni_v_popredi_msg_box.SetMessage("Nepodařilo se nastartovat službu 'mPos',  spusťte prosím ručně aplikaci Spedice a/nebo mPOS Service!");
                        neni_v_popredi_msg_box.SetPositiveButton("Spustit mPOS Service", (senderAlert, args) =>
                        {
                            // The activity is finished first, and the reconnect is attempted after
                            // a one-second pause on the calling thread.
                            this.Finish();
                            Thread.Sleep(1000);
                            CSOB_pripoj_terminal();
                        });
                        neni_v_popredi_msg_box.SetNegativeButton("Zrušit", (senderAlert, args) =>
                        {
                        });
                        neni_v_popredi_msg_box.SetCancelable(false);
                        neni_v_popredi_msg_box.Show();

                    });
                }
                else
                {
                    // Any other exception gets a single OK dialog. The connection and the timer
                    // are left as they are.
                    RunOnUiThread(() =>
                    {
                        var snd = new Android.Support.V7.App.AlertDialog.Builder(this);
                        snd.SetTitle("Chyba stavu platby");
                        snd.SetMessage("Nepodařilo se přihlásit do aplikace mPOS Service!" + System.Environment.NewLine + ex.Message);
                        snd.SetPositiveButton("OK", (senderAlert, args) =>
                        {

                        });
                        snd.SetCancelable(false);
                        snd.Show();
                    });
                }

                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se přihlásit do aplikace mPOS Service!" + System.Environment.NewLine + ex.Message);
            }

            // Returns right after the UI work has been queued. See the login switch for the only
            // case in which true can already be set by this point.
            return prihlaseno;
        }

        /// <summary>
        /// Returns true only for logout result 0. Result -1 (not logged in) and unlisted codes
        /// return false without changing state.
        /// </summary>
        internal bool CSOB_Logout_mPos_service()
        {
            // Set only for logout reply 0; every other reply, and each exception, leaves it false.
            bool odhlasen = false;

            try
            {
                // Unlike status and login, logout has no activity-ID guard, so a superseded
                // instance can still call Logout on the service.
                if (SluzbaCSOB_isBound)
                {
                    if (csobServiceConnection != null)
                    {
                        if (csobServiceConnection?.SluzbaCSOB != null)
                        {
                            int CSOB_odhlaseni_status;
                            // Only the package name is passed; no token is sent here, unlike in
                            // Login.
                            CSOB_odhlaseni_status = csobServiceConnection.SluzbaCSOB.Logout(Application.PackageName);
                            Funkce.ErrorLogZapisZaznam(0, "CSOB Logout: " + CSOB_odhlaseni_status.ToString());

                            // Only -1 and 0 are interpreted. Both messages are shown in red,
                            // including the success message, and any other code changes nothing on
                            // screen.
                            if (CSOB_odhlaseni_status == -1)
                            {
                                RunOnUiThread(() =>
                                {
                                    textView_progressbar_info.Text = "ČSOB aplikace není přihlášena";
                                    textView_progressbar_info.SetTextColor(Color.Red);
                                });
                            }
                            else if (CSOB_odhlaseni_status == 0)
                            {
                                RunOnUiThread(() =>
                                {
                                    textView_progressbar_info.Text = "ČSOB aplikace úspěšně odhlášena...";
                                    textView_progressbar_info.SetTextColor(Color.Red);
                                });

                                odhlasen = true;
                            }
                        }
                        else
                        {
                            // ZobrazovatToasty controls only the toast. The log entry and the
                            // label update happen either way.
                            if (ZobrazovatToasty)
                            {
                                Funkce.ShowToast("Odhlášení ČSOB, služba není připojena...", false);
                            }

                            Funkce.ErrorLogZapisZaznam(0, "CSOB Logout - služba ČSOB není připojena!");

                            // The view is null-checked here because logout can run when the layout
                            // is no longer available. The other methods do not check it.
                            if (textView_progressbar_info != null)
                            {
                                RunOnUiThread(() =>
                                {
                                    textView_progressbar_info.Text = "Odhlášení ČSOB, služba není připojena...";
                                    textView_progressbar_info.SetTextColor(Color.Red);
                                });
                            }
                        }
                    }
                    else
                    {
                        if (ZobrazovatToasty)
                        {
                            Funkce.ShowToast("Odhlášení ČSOB, služba není připojena...", false);
                        }

                        // Connection object is null. Handled the same as the proxy-null case
                        // above: optional toast, level-0 log and guarded label update.
                        Funkce.ErrorLogZapisZaznam(0, "CSOB Logout - služba ČSOB není připojena!");

                        if (textView_progressbar_info != null)
                        {
                            RunOnUiThread(() =>
                            {
                                textView_progressbar_info.Text = "Odhlášení ČSOB, služba není připojena...";
                                textView_progressbar_info.SetTextColor(Color.Red);
                            });
                        }
                    }
                }
                else
                {
                    // The bound flag is false. Same handling as the two branches above.
                    if (ZobrazovatToasty)
                    {
                        Funkce.ShowToast("Odhlášení ČSOB, služba není připojena...", false);
                    }

                    Funkce.ErrorLogZapisZaznam(0, "CSOB Logout - služba ČSOB není připojena!");

                    if (textView_progressbar_info != null)
                    {
                        RunOnUiThread(() =>
                        {
                            textView_progressbar_info.Text = "Odhlášení ČSOB, služba není připojena...";
                            textView_progressbar_info.SetTextColor(Color.Red);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including RemoteException, ends here with an OK dialog. There
                // is no disconnect, no timer change and no reconnect on logout.
                RunOnUiThread(() =>
                {
                    var snd = new Android.Support.V7.App.AlertDialog.Builder(this);
                    snd.SetTitle("Chyba odhlášení ČSOB!");
                    snd.SetMessage("Nepodařilo se odhlášení z aplikace mPOS Service!" + System.Environment.NewLine + ex.Message);
                    snd.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                    });
                    snd.SetCancelable(false);
                    snd.Show();
                });

                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se odhlášení z aplikace mPOS Service!" + System.Environment.NewLine + ex.Message);
            }

            return odhlasen;
        }

        /// <summary>
        /// Sets the pay button text from the current closing or payment state unless a fixed text
        /// is given. A non-empty text_natvrdo always overrides the state text and is trimmed. A
        /// whitespace-only text therefore ends up as an empty label.
        /// </summary>
        private void ButtonZaplatit_nastavTextStavuPlatby(string text_natvrdo = "", bool enabled_disabled = true, bool visibled = true)
        {
            // Only errors raised while queueing the lambda can reach this catch. An exception
            // thrown inside the lambda when it runs later does not come back here.
            try
            {
                RunOnUiThread(() =>
                {
                    // Example: '  Zavřít ' is shown as 'Zavřít'. Passing the default '' uses the
                    // state texts below.
                    if (text_natvrdo != "")
                    {
                        button_zaplatit.Text = text_natvrdo.Trim();
                    }
                    else
                    {
                        // The closing state drives the label only in closing mode. Otherwise the
                        // payment state does.
                        if (typ_akce_csob == TypAkceCsob.Uzávěrka)
                        {
                            // Each UzaverkaStav value has its own text, and the final else covers
                            // any value not listed, so the label is always overwritten in this
                            // mode.
                            if (uzaverka_stav == UzaverkaStav.Nenastaveno)
                            {
                                button_zaplatit.Text = "Provést uzávěrku";
                            }
                            else if (uzaverka_stav == UzaverkaStav.Dokončeno)
                            {
                                button_zaplatit.Text = "Uzávěrka dokončena - zavřít";
                            }
                            else if (uzaverka_stav == UzaverkaStav.Chyba)
                            {
                                button_zaplatit.Text = "CHYBA, čekání na opakování uzávěrky...";
                            }
                            else if (uzaverka_stav == UzaverkaStav.Odmítnuto)
                            {
                                button_zaplatit.Text = "Uzávěrka odmítnuta!";
                            }
                            else if (uzaverka_stav == UzaverkaStav.Zrušeno)
                            {
                                button_zaplatit.Text = "Uzávěrka zrušena!";
                            }
                            else if (uzaverka_stav == UzaverkaStav.Provádění)
                            {
                                button_zaplatit.Text = "UZÁVĚRKA NA TERMINÁLU";
                            }
                            else
                            {
                                button_zaplatit.Text = "Neznámý stav uzávěrky";
                            }
                        }
                        else
                        {
                            // Example: after a cancelled payment, platba_stav is Zrušeno and the
                            // label becomes 'ZRUŠENO, nová platba?'.
                            if (platba_stav == PlatbaStav.Nenastaveno)
                            {
                                button_zaplatit.Text = "Zaplatit";
                            }
                            else if (platba_stav == PlatbaStav.Uhrazeno)
                            {
                                button_zaplatit.Text = "Uhrazeno - zavřít";
                            }
                            else if (platba_stav == PlatbaStav.Odmítnuto)
                            {
                                button_zaplatit.Text = "ODMÍTNUTO, nová platba?";
                            }
                            else if (platba_stav == PlatbaStav.Zrušeno)
                            {
                                button_zaplatit.Text = "ZRUŠENO, nová platba?";
                            }
                            else if (platba_stav == PlatbaStav.Chyba)
                            {
                                button_zaplatit.Text = "CHYBA, čekání na opakování platby...";
                            }
                            else if (platba_stav == PlatbaStav.Provádění)
                            {
                                button_zaplatit.Text = "PLATBA NA TERMINÁLU";
                            }
                            else
                            {
                                button_zaplatit.Text = "Neznámý stav platby";
                            }
                        }
                    }

                    if (visibled)
                    {
                        // Example: when both states are Nenastaveno, the close button is left as
                        // it was. It is neither shown nor hidden here.
                        button_zaplatit.Visibility = ViewStates.Visible;

                        // The close button appears only once a payment or closing has started.
                        // Hiding the pay button always hides the close button too.
                        if (platba_stav != PlatbaStav.Nenastaveno || uzaverka_stav != UzaverkaStav.Nenastaveno)
                        {
                            button_zavrit_csob.Visibility = ViewStates.Visible;
                        }
                    }
                    else
                    {
                        // Both buttons use Gone, so they also stop taking up layout space.
                        button_zaplatit.Visibility = ViewStates.Gone;
                        button_zavrit_csob.Visibility = ViewStates.Gone;
                    }

                    // The enabled flag is applied after text and visibility, whichever branch ran.
                    button_zaplatit.Enabled = enabled_disabled;
                });
            }
            catch (Exception ex)
            {
                // The toast is shown whether or not ZobrazovatToasty is set, unlike the logout
                // messages.
                Funkce.ShowToast("Chyba nastavení textu tlačítka platby!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba nastavení textu tlačítka platby!" + System.Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Maps a terminal state to the status label and the pay button. Only AVAILABLE enables
        /// payment; every other state disables the button.
        /// </summary>
        internal void CSOB_stav_Terminalu_textview_zobrazit(GlobalVars.TerminalState status)
        {
            try
            {
                // A stale instance returns before status_terminalu_csob is written, and it leaves
                // both the label and the buttons untouched.
                if (idCSOBActivityRandom_local != GlobalVars.idCSOBActivityRandom_global)
                {
                    Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - CSOB_stav_Terminalu_textview_zobrazit");
                    return;
                }

                // Stored before the UI work is queued, so other code reading the field can see the
                // new state while the label still shows the old one.
                status_terminalu_csob = status;

                // The state name is logged once per call, before the branch that matches it is
                // taken.
                Funkce.ErrorLogZapisZaznam(0, "CSOB zobrazení stavu terminálu : " + status.ToString());

                RunOnUiThread(() =>
                {
                    // A neutral placeholder is shown first. Every branch below overwrites it
                    // within the same UI callback.
                    textView_status_terminal_csob.Text = "zjišťování";
                    textView_status_terminal_csob.SetTextColor(Android.Graphics.Color.LightSlateGray);

                    // AVAILABLE is the only branch that goes through
                    // ButtonZaplatit_nastavTextStavuPlatby. The text, both buttons' visibility and
                    // the enabled flag therefore follow the payment or closing state.
                    if (status == GlobalVars.TerminalState.AVAILABLE)   // AVAILABLE(1)  Terminal is ready for processing next request.
                    {
                        textView_status_terminal_csob.Text = "PŘIPRAVEN";
                        textView_status_terminal_csob.SetTextColor(Android.Graphics.Color.LightGreen);

                        // Example: in payment mode with platba_stav Uhrazeno, the button reads
                        // 'Uhrazeno - zavřít' and is enabled and visible.
                        ButtonZaplatit_nastavTextStavuPlatby("", true, true);
                    }
                    else if (status == GlobalVars.TerminalState.BUSY)    // BUSY(2)  Terminal is busy processing the last request.
                    {
                        textView_status_terminal_csob.Text = "ZANEPRÁZDNĚN";
                        textView_status_terminal_csob.SetTextColor(Android.Graphics.Color.GreenYellow);

                        // While busy, the label keeps pointing at whichever operation is running
                        // on the terminal.
                        if (platba_stav == PlatbaStav.Provádění)
                        {
                            button_zaplatit.Text = "PLATBA NA TERMINÁLU";
                        }
                        else if (uzaverka_stav == UzaverkaStav.Provádění)
                        {
                            button_zaplatit.Text = "UZÁVĚRKA NA TERMINÁLU";
                        }
                        else
                        {
                            button_zaplatit.Text = "Čekání na terminál";
                        }

                        // Disabled directly, without ButtonZaplatit_nastavTextStavuPlatby, so
                        // neither button's visibility changes in this branch or in the branches
                        // after it.
                        button_zaplatit.Enabled = false;
                    }
                    else if (status == GlobalVars.TerminalState.UNKNOWN)    // UNKNOWN(0)  Terminal is not configured or login invalid or some other error.
                    {
                        textView_status_terminal_csob.Text = "NEDOSTUPNÝ";
                        textView_status_terminal_csob.SetTextColor(Android.Graphics.Color.Red);

                        // UNKNOWN, FAILURE, unlisted states and display errors clear this flag.
                        // NOT_LOGGED_IN and BUSY leave it unchanged.
                        neni_mozne_ukoncit_pred_pripojenim_terminalu = false;

                        // The text is fixed and does not depend on platba_stav or uzaverka_stav,
                        // unlike the BUSY branch.
                        button_zaplatit.Text = "Čekání na terminál";
                        button_zaplatit.Enabled = false;
                    }
                    else if (status == GlobalVars.TerminalState.FAILURE)    // FAILURE(3)   Some error occurred (logged on device).
                    {
                        textView_status_terminal_csob.Text = "CHYBA TERMINÁLU ČI PLATBY!";
                        textView_status_terminal_csob.SetTextColor(Android.Graphics.Color.Red);

                        neni_mozne_ukoncit_pred_pripojenim_terminalu = false;

                        // FAILURE gets the same button treatment as UNKNOWN; only the label text
                        // differs.
                        button_zaplatit.Text = "Čekání na terminál";
                        button_zaplatit.Enabled = false;
                    }
                    else if (status == GlobalVars.TerminalState.NOT_LOGGED_IN)    // NOT_LOGGED_IN(-1)   Logged in with invalid token
                    {
                        textView_status_terminal_csob.Text = "NENÍ PŘIHLÁŠEN";
                        textView_status_terminal_csob.SetTextColor(Android.Graphics.Color.Red);

                        // The label is red, as for UNKNOWN and FAILURE, but the button is the only
                        // thing changed besides it.
                        button_zaplatit.Text = "Čekání na terminál";
                        button_zaplatit.Enabled = false;
                    }
                    else // dosud neznámý stav - nemělo by nastat
                    {
                        textView_status_terminal_csob.Text = "NEZNÁMÝ";
                        textView_status_terminal_csob.SetTextColor(Android.Graphics.Color.Red);

                        neni_mozne_ukoncit_pred_pripojenim_terminalu = false;

                        button_zaplatit.Text = "Neznámy stav terminálu";
                        button_zaplatit.Enabled = false;
                    }
                });
            }
            catch (Exception ex)
            {
                // Only failures that happen while queueing reach this catch. The state name is
                // included in both the toast and the log text.
                Funkce.ShowToast("Chyba zobrazení stavu platebního terminálu '" + status.ToString() + "'!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba zobrazení stavu platebního terminálu '" + status.ToString() + "'!" + System.Environment.NewLine + ex.Message);

                neni_mozne_ukoncit_pred_pripojenim_terminalu = false;
            }
        }

        /// <summary>
        /// Handles the result string for the transaction trxId. APPROVED, DECLINED and CANCELLED
        /// clear the stored pending transaction (number 0, empty shipment and amount), so it is no
        /// longer queried or retried later. FAILURE, APPROVED_SGN_FAIL and unknown results keep it.
        /// </summary>
        internal void CSOB_vysledekPlatby(int trxId, string result)
        {
            try
            {
                // Calling ToString on a string returns the same text. A null result would throw
                // here, and the catch would show the error dialog instead.
                Funkce.ErrorLogZapisZaznam(0, "CSOB výsledek platby: " + result.ToString() + " ID " + trxId.ToString());

                RunOnUiThread(() =>
                {
                    // Reset for every result before branching: the info text is shown, both
                    // progress bars are hidden, pay is enabled and close is shown. The branches
                    // below then change only what differs.
                    textView_progressbar_info.Visibility = ViewStates.Visible;
                    progressBar_stahovani.Visibility = ViewStates.Gone;
                    progressBar_csob.Visibility = ViewStates.Gone;

                    button_zaplatit.Enabled = true;
                    button_zavrit_csob.Visibility = ViewStates.Visible;

                    if (result == "APPROVED")  // Platba byla schvalena
                    {
                        // APPROVED always sets the payment state, even in closing mode.
                        platba_stav = PlatbaStav.Uhrazeno;

                        textView_progressbar_info.Text = "Stav platby: ZAPLACENO :-)";
                        textView_progressbar_info.SetTextColor(Android.Graphics.Color.LightGreen);

                        // In payment mode this gives 'Uhrazeno - zavřít'. In closing mode the
                        // label still follows uzaverka_stav, which this branch does not change.
                        ButtonZaplatit_nastavTextStavuPlatby("", true, true);

                        // The three keys are cleared together in each branch that clears them, so
                        // number, shipment and amount are emptied at the same time.
                        Funkce.Shared_preferences_int_ulozit("cislo_transakce_csob", 0, Android.App.Application.Context);
                        Funkce.Shared_preferences_string_ulozit("shipment_transakce_csob", "", Android.App.Application.Context);
                        Funkce.Shared_preferences_string_ulozit("castka_transakce_csob", "", Android.App.Application.Context);
                    }
                    else if (result == "DECLINED")    // Platba byla zamítnuta ze strany banky 
                    {
                        // A declined closing is recorded as Zrušeno, so its dialog offers to run
                        // it again; a declined payment is recorded as Odmítnuto. The label text
                        // says ODMÍTNUTO.
                        if (typ_akce_csob == TypAkceCsob.Uzávěrka)
                        {
                            uzaverka_stav = UzaverkaStav.Zrušeno;

                            textView_progressbar_info.Text = "Stav uzávěrky: ODMÍTNUTO!";
                        }
                        else
                        {
                            platba_stav = PlatbaStav.Odmítnuto;

                            textView_progressbar_info.Text = "Stav platby: ODMÍTNUTO!";
                        }

                        ButtonZaplatit_nastavTextStavuPlatby("", true, true);
                        // The colour is set after the button update, which only queues its own UI
                        // work.
                        textView_progressbar_info.SetTextColor(Android.Graphics.Color.Red);

                        // Cleared just as for APPROVED, so a declined transaction is not checked
                        // again through a later query that uses these keys.
                        Funkce.Shared_preferences_int_ulozit("cislo_transakce_csob", 0, Android.App.Application.Context);
                        Funkce.Shared_preferences_string_ulozit("shipment_transakce_csob", "", Android.App.Application.Context);
                        Funkce.Shared_preferences_string_ulozit("castka_transakce_csob", "", Android.App.Application.Context);
                    }
                    else if (result == "CANCELLED")    // Platba byla zrušena (částečná nebo celková storno transakce) 
                    {
                        // A cancelled closing and a declined closing both end in the Zrušeno
                        // state; only the label text differs between them.
                        if (typ_akce_csob == TypAkceCsob.Uzávěrka)
                        {
                            uzaverka_stav = UzaverkaStav.Zrušeno;
                            textView_progressbar_info.Text = "Stav uzávěrky: ZRUŠENO!";
                        }
                        else
                        {
                            platba_stav = PlatbaStav.Zrušeno;
                            textView_progressbar_info.Text = "Stav platby: ZRUŠENO!";
                        }

                        ButtonZaplatit_nastavTextStavuPlatby("", true, true);
                        textView_progressbar_info.SetTextColor(Android.Graphics.Color.Red);

                        Funkce.Shared_preferences_int_ulozit("cislo_transakce_csob", 0, Android.App.Application.Context);
                        Funkce.Shared_preferences_string_ulozit("shipment_transakce_csob", "", Android.App.Application.Context);
                        Funkce.Shared_preferences_string_ulozit("castka_transakce_csob", "", Android.App.Application.Context);
                    }
                    else if (result == "FAILURE")    // Provedení vrátilo selhání 
                    {
                        if (typ_akce_csob == TypAkceCsob.Uzávěrka)
                        {
                            // Example: a failed closing sets uzaverka_stav to Chyba, so the button
                            // reads 'CHYBA, čekání na opakování uzávěrky...' but is disabled a few
                            // lines below.
                            uzaverka_stav = UzaverkaStav.Chyba;
                            textView_progressbar_info.Text = "Stav uzávěrky: CHYBA!" + System.Environment.NewLine + "Zkontroljte stav terminálu, bude provedeno opakování uzávěrky...";
                        }
                        else
                        {
                            platba_stav = PlatbaStav.Chyba;
                            textView_progressbar_info.Text = "Stav platby: CHYBA!" + System.Environment.NewLine + "Zkontroljte stav terminálu, bude provedeno opakování platby...";
                        }

                        ButtonZaplatit_nastavTextStavuPlatby("", true, true);
                        textView_progressbar_info.SetTextColor(Android.Graphics.Color.Red);

                        // On failure, closing is hidden and paying blocked while the retry runs.
                        // This comes after ButtonZaplatit_nastavTextStavuPlatby, which would
                        // otherwise show the close button again.
                        progressBar_csob.Visibility = ViewStates.Visible;
                        // Disabling pay and hiding close leave the user waiting on the retry, with
                        // only the progress bar as visible activity.
                        button_zaplatit.Enabled = false;
                        button_zavrit_csob.Visibility = ViewStates.Gone;

                        // Triggers an automatic retry of the last transaction. The stored
                        // transaction data is kept for this.
                        CSOB_opakovat_posledni_transakci();
                    }
                    else if (result == "APPROVED_SGN_FAIL")  // Platba byla schválena, ale verifikace digitálního podpisu selhala 
                    {
                        // Approved but with a failed signature check, this is treated as an error.
                        // The stored transaction is not cleared.
                        platba_stav = PlatbaStav.Chyba;

                        // This branch does not call ButtonZaplatit_nastavTextStavuPlatby, and it
                        // sets platba_stav even in closing mode. Pay stays enabled and close stays
                        // shown from the reset above.
                        textView_progressbar_info.Text = "Stav platby: CHYBA OVĚŘENÍ PODPISU!";
                        textView_progressbar_info.SetTextColor(Android.Graphics.Color.Red);

                        button_zaplatit.Text = "Nová platba?";
                    }
                    else
                    {
                        // Example: an unknown result 'TIMEOUT' in payment mode shows 'Stav platby:
                        // NEZNÁMÝ! (TIMEOUT)' and the button 'CHYBA, nová platba?'. The stored
                        // transaction is kept.
                        if (typ_akce_csob == TypAkceCsob.Uzávěrka)
                        {
                            uzaverka_stav = UzaverkaStav.Chyba;
                            button_zaplatit.Text = "CHYBA";
                            textView_progressbar_info.Text = "Stav uzávěrky: NEZNÁMÝ! (" + result + ")";
                            textView_progressbar_info.SetTextColor(Android.Graphics.Color.Red);
                        }
                        else
                        {
                            platba_stav = PlatbaStav.Chyba;
                            button_zaplatit.Text = "CHYBA, nová platba?";
                            textView_progressbar_info.Text = "Stav platby: NEZNÁMÝ! (" + result + ")";
                            textView_progressbar_info.SetTextColor(Android.Graphics.Color.Red);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Reached, for example, when result is null. The dialog text combines a fixed
                // message with the exception message.
                RunOnUiThread(() =>
                {
                    var snd = new Android.Support.V7.App.AlertDialog.Builder(this);
                    snd.SetTitle("Chyba stavu platby");
                    snd.SetMessage("Chyba zobrazení stavu platební transakce!" + System.Environment.NewLine + ex.Message);
                    snd.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                    });
                    snd.SetCancelable(false);
                    snd.Show();
                });

                Funkce.ErrorLogZapisZaznam(1, "Chyba zobrazení stavu platební transakce!" + System.Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Asks the service for the state of a stored transaction and shows it. Numbers of 0 or
        /// below are ignored, which matches the 0 stored after a finished transaction. Replies are
        /// compared against forms ending in "|", such as "DECLINED|".
        /// </summary>
        internal void CSOB_zobraz_stav_transakce_dotaz(int cislo_transakce_dotaz, string shipment_transakce_dotaz, string castka_transakce_dotaz)
        {
            try
            {
                // Only the service proxy is checked here. SluzbaCSOB_isBound and the activity ID
                // are not consulted before PayState is called.
                if (csobServiceConnection?.SluzbaCSOB != null)
                {
                    // A number of 0 or below skips the query, and both last-transaction views are
                    // left exactly as they were.
                    if (cislo_transakce_dotaz > 0)
                    {
                        var hlaska_stavu_transakce = "";
                        // PayState returns a string. The null-conditional gives null if the
                        // connection object has become null since the check above.
                        var stav_transakce = csobServiceConnection?.SluzbaCSOB.PayState(Application.PackageName, cislo_transakce_dotaz);
                        // The raw reply is logged as it is. In string concatenation a null reply
                        // simply adds nothing.
                        Funkce.ErrorLogZapisZaznam(0, "CSOB dotaz na platbu číslo " + cislo_transakce_dotaz.ToString() + " zásilka " + shipment_transakce_dotaz + System.Environment.NewLine + " Stav: " + stav_transakce);

                        // The reply is passed on before it is checked for null, so that method
                        // receives null when the device is not logged in.
                        UlozNeprovedenouAkciCsob_PoDotazuStavuTransakceApproved(stav_transakce, cislo_transakce_dotaz, shipment_transakce_dotaz, castka_transakce_dotaz);

                        // Null is tested first because the Contains call further down would throw
                        // on a null reply.
                        if (stav_transakce == null)
                        {
                            hlaska_stavu_transakce = "Zařízení není přihlášeno, není možné zjistit stav poslední transakce...";
                        }
                        else if (stav_transakce == "INPROGRESS|")
                        {
                            // A transaction still in progress is retried rather than just
                            // reported.
                            CSOB_opakovat_posledni_transakci();
                            hlaska_stavu_transakce = "probíhá opakování poslední transakce č. " + cislo_transakce_dotaz.ToString();
                        }
                        else if (stav_transakce == "DECLINED|")
                        {
                            // These are exact matches, trailing '|' included. Example: a reply of
                            // 'DECLINED|x' fails this test and the APPROVED test, and ends up as
                            // unknown.
                            hlaska_stavu_transakce = "č. " + cislo_transakce_dotaz.ToString() + " 'ZAMÍTNUTO'";
                        }
                        else if (stav_transakce == "CANCELLED|")
                        {
                            hlaska_stavu_transakce = "č. " + cislo_transakce_dotaz.ToString() + " 'ZRUŠENO'";
                        }
                        else if (stav_transakce.Contains("APPROVED"))
                        {
                            // Matched with Contains rather than equality, so any reply that holds
                            // APPROVED, including one with APPROVED_SGN_FAIL, is reported here as
                            // approved.
                            hlaska_stavu_transakce = "č. " + cislo_transakce_dotaz.ToString() + " 'SCHVÁLENO'";
                        }
                        else
                        {
                            hlaska_stavu_transakce = "č. " + cislo_transakce_dotaz.ToString() + " NEZNÁMÝ: '" + stav_transakce + "'!";
                        }

                        // The header and the value become visible only after a query with a
                        // positive number; the text replaces any earlier result.
                        RunOnUiThread(() =>
                        {
                            textView_stav_posledni_transakce_hlavicka.Visibility = ViewStates.Visible;
                            textView_stav_posledni_transakce.Visibility = ViewStates.Visible;
                            textView_stav_posledni_transakce.Text = hlaska_stavu_transakce;
                        });
                    }
                }
                else
                {
                    // The proxy is null here. The label and button are set directly, without
                    // CSOB_stav_Terminalu_textview_zobrazit, so status_terminalu_csob keeps its
                    // previous value.
                    RunOnUiThread(() =>
                    {
                        textView_status_terminal_csob.Text = "SLUŽBA ČSOB NEDOSTUPNÁ!";
                        textView_status_terminal_csob.SetTextColor(Android.Graphics.Color.Red);

                        button_zaplatit.Text = "Čekání na terminál";
                        button_zaplatit.Enabled = false;
                    });
                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    var snd = new Android.Support.V7.App.AlertDialog.Builder(this);
                    snd.SetTitle("Chyba dotazu stavu tranaskce!");
                    snd.SetMessage(ex.Message);
                    snd.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                    });
                    snd.SetCancelable(false);
                    snd.Show();
                });

                // Logged on the calling thread. The two UI callbacks, the dialog and then the
                // button re-enable, are queued separately.
                Funkce.ErrorLogZapisZaznam(1, "CSOB chyba dotazu na stav tranaskce!" + System.Environment.NewLine + ex.Message);

                RunOnUiThread(() =>
                {
                    // Re-enabled after a failed query so the user can pay again.
                    button_zaplatit.Enabled = true;
                });
            }
        }
    }
}
