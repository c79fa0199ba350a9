/*
 * Handles the options menu, the exit flow and the cleanup of the card-payment activity. The menu
 * either opens the receipt list or the help page, or calls Konec_CsobActivity_dotaz. That method
 * picks one confirmation dialog from the terminal and payment state. Only its closing buttons
 * reach Konec_CsobActivity, which disconnects the terminal, may mark the shipment delivered and
 * finishes the activity. OnDestroy then stops and releases the timers and Bluetooth objects and
 * disconnects again. MPosCSOB_prihlaseni logs in to the external payment service and, on success,
 * starts the connection-check timer.
 */
using System;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Support.V7.App;
using Android.Widget;
using Java.Math;
using Android.Content;
using Android.Speech;

using Android.Bluetooth;
using Android.Views.InputMethods;
using Android.Content.PM;
using Android.Animation;
using Android.Graphics;
using Xamarin.Essentials;
using Android.Views.Accessibility;
using Android.Text;

using SQLite;
using System.Linq.Expressions;
using Android.Graphics.Drawables;
using Java.IO;
using Android.Icu.Lang;

using static Spedice.GlobalVars;
using static Android.Renderscripts.Sampler;
using Java.Util;
using static Xamarin.Essentials.Permissions;
using static Android.Support.V4.Graphics.Drawable.IconCompat;
using static Android.Provider.ContactsContract;
using Android.Content.Res;
using Java.Text;
using static Android.Provider.Telephony.Mms;
using Android.Graphics.Drawables.Shapes;

namespace Spedice
{
    public partial class CSOBActivity : AppCompatActivity
    {
        /// <summary>
        /// Shipment number and amount of the last transaction, kept as text and starting empty
        /// rather than null.
        /// </summary>
        internal string posledniTransakce_Shipment = "";
        internal string posledniTransakce_Castka = "";

        /// <summary>
        /// Package name and service class name of the external payment app, kept as string
        /// constants.
        /// </summary>
        internal readonly string MPOS_APP_PACKAGE = "cz.ingenico.mposservice";
        internal readonly string MPOS_APP_SERVICE = "cz.ingenico.ingpcl.services.IngCZService";

        /// <summary>
        /// Intent action names of the terminal-state, signature, receipt-print and transaction-end
        /// events.
        /// </summary>
        internal readonly string EVENT_TERMINAL_STATE_CHANGED = "cz.ingenico.ingpcl.intent.action.TERM_STATE_CHANGED";
        internal readonly string EVENT_DO_VERIFY_SIGNATURE = "cz.ingenico.ingpcl.intent.action.DO_VERIFY_SIGNATURE";
        internal readonly string EVENT_DO_PRINT_RCPT = "cz.ingenico.ingpcl.intent.action.DO_PRINT_RCPT";
        internal readonly string EVENT_TRANSACTION_END = "cz.ingenico.ingpcl.intent.action.TRANSACTION_END";

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // Any failure here is shown to the user and logged with error level 1, but the
                // method still returns true, so the menu is displayed even if nothing was
                // inflated.
                MenuInflater.Inflate(Resource.Menu.csob_menu, menu);
            }
            catch (Exception ex)
            {
                new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("CHYBA tvorby Menu ČSOB!").SetMessage(ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                {
                    return;
                }).SetCancelable(false).Show();

                Funkce.ErrorLogZapisZaznam(1, "CHYBA tvorby Menu ČSOB!" + System.Environment.NewLine + ex.Message);
            }
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                // Each handled item returns true before the base call. Unknown ids, and items
                // whose handler threw, fall through to base.OnOptionsItemSelected.
                switch (item.ItemId)
                {
                    case Resource.Id.action_seznam_transakci:
                        StartActivity(typeof(CSOB_uctenkySeznam));
                        return true;
                    case Resource.Id.action_help:
                        Android.Net.Uri webpage = Android.Net.Uri.Parse("https://help.example/csob-platby-kartou/");
                        Intent webIntent = new Intent(Intent.ActionView, webpage);
                        StartActivity(webIntent);
                        return true;
                    // Exit from the menu does not close at once; it goes through the confirmation
                    // dialog, which may refuse to close.
                    case Resource.Id.action_exit:
                        Konec_CsobActivity_dotaz();
                        return true;
                }
            }
            catch (Exception ex)
            {
                new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("CHYBA Menu ČSOB - výběr položky!").SetMessage(ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                {
                    return;
                }).SetCancelable(false).Show();

                Funkce.ErrorLogZapisZaznam(1, "CHYBA Menu ČSOB - výběr položky!" + System.Environment.NewLine + ex.Message);
            }

            return base.OnOptionsItemSelected(item);
        }

        protected internal void Konec_CsobActivity_dotaz()
        {
            try
            {
                // Both timers are stopped before the dialog is built so they cannot fire while it
                // is shown. Dismissing a blocking branch re-enables only
                // TimerCsob_TerminalPripojeni at 5000 ms; TimerCsob_UctenkaOdeslani stays disabled
                // in every branch.
                GlobalVars.TimerCsob_UctenkaOdeslani.Enabled = false;
                TimerCsob_TerminalPripojeni.Enabled = false;

                var builder = new Android.Support.V7.App.AlertDialog.Builder(this);

                // The branches are checked in priority order and only the first match builds the
                // dialog. An active connection attempt blocks closing even if the service is
                // missing, and a missing service or unconnected terminal allows closing before the
                // terminal state or button text is looked at.
                if (neni_mozne_ukoncit_pred_pripojenim_terminalu == true)
                {
                    builder.SetTitle("PŘIPOJOVÁNÍ TERMINÁLU");
                    builder.SetMessage("POZOR!!!" + System.Environment.NewLine + "PROBÍHÁ PŘIPOJOVÁNÍ TERMINÁLU A INICIALIZACE PLATBY!!!" + System.Environment.NewLine + "NENÍ MOŽNÉ UZAVŘÍT OKNO ČSOB PŘED DOKONČENÍM TÉTO AKCE!");           
                    builder.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        TimerCsob_TerminalPripojeni.Interval = 5000;
                        TimerCsob_TerminalPripojeni.Enabled = true;
                        return;
                    });
                }
                else if (csobServiceConnection?.SluzbaCSOB == null || CSOB_status_terminalu_pripojeno() == false)
                {
                    builder.SetTitle("Zavřít okno ČSOB?");
                    builder.SetMessage("Terminál není připojen! Ukončit okno ČSOB placení kartou?");
                    builder.SetPositiveButton("Ukončit a zavřít", (senderAlert, args) =>
                    {
                        Konec_CsobActivity();
                    });

                    builder.SetNegativeButton(" NE ", (senderAlert, args) =>
                    {
                        TimerCsob_TerminalPripojeni.Interval = 5000;
                        TimerCsob_TerminalPripojeni.Enabled = true;
                    });
                }
                else if(status_terminalu_csob == GlobalVars.TerminalState.NOT_LOGGED_IN || status_terminalu_csob == GlobalVars.TerminalState.OFFLINE  || status_terminalu_csob == GlobalVars.TerminalState.NEINICIALIZOVANO)
                {
                    builder.SetTitle("TERMINÁL ODPOJEN");
                    builder.SetMessage("OKNO ČSOB BUDE UKONČENO." + System.Environment.NewLine + "PŘI PŘÍŠTÍM SPOJENÍ S TERMINÁLEM BUDE NEJSPÍŠE VYŽÁDANO OPAKOVÁNÍ PŘEDCHOZÍ PLATBY!");
                    builder.SetPositiveButton("ZAVŘÍT", (senderAlert, args) =>
                    {
                        Konec_CsobActivity();
                    });
                }
                else if (button_zaplatit.Text.Contains("PLATBA NA TERMINÁLU") == true)
                {
                    builder.SetTitle("PLATBA NA TERMINÁLU");
                    builder.SetMessage("POZOR!!!" + System.Environment.NewLine + "PROBÍHÁ PLATBA NA TERMINÁLU!!!" + System.Environment.NewLine + "NENÍ MOŽNÉ UZAVŘÍT OKNO ČSOB! DOKONČETE AKCI NA TERMINÁLU.");                    
                    builder.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        TimerCsob_TerminalPripojeni.Interval = 5000;
                        TimerCsob_TerminalPripojeni.Enabled = true;
                        return;
                    });
                }
                else if (button_zaplatit.Text.ToUpper() == "PROVÉST UZÁVĚRKU" || button_zaplatit.Text.ToUpper() == "UZÁVĚRKA NA TERMINÁLU")
                {
                    builder.SetTitle("UZÁVĚRKA NA TERMINÁLU");
                    builder.SetMessage("POZOR!!!" + System.Environment.NewLine + "PROBÍHÁ UZÁVĚRKA NA TERMINÁLU!!!" + System.Environment.NewLine + "NENÍ MOŽNÉ UZAVŘÍT OKNO ČSOB! DOKONČETE AKCI NA TERMINÁLU.");
                    builder.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        TimerCsob_TerminalPripojeni.Interval = 5000;
                        TimerCsob_TerminalPripojeni.Enabled = true;
                        return;
                    });;
                }
                else
                {
                    builder.SetTitle("Zavřít okno ČSOB?");
                    builder.SetMessage("Ukončit okno ČSOB placení kartou?");
                    builder.SetPositiveButton("Ukončit a zavřít", (senderAlert, args) =>
                    {
                        Konec_CsobActivity();
                    });

                    builder.SetNegativeButton(" NE ", (senderAlert, args) =>
                    {
                        TimerCsob_TerminalPripojeni.Interval = 5000;
                        TimerCsob_TerminalPripojeni.Enabled = true;
                    });
                }

                // SetCancelable(false) on the dialog means Back and outside taps cannot dismiss
                // it; only its buttons can, so every path either closes or restarts the connection
                // timer.
                var dialog = builder.Create();
                dialog.SetCancelable(false);
                dialog.Show();
            }
            catch (Exception ex)
            {
                new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("CHYBA dotazu ukončení programu!").SetMessage(ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                {
                    return;
                }).SetCancelable(false).Show();

                Funkce.ErrorLogZapisZaznam(1, "CHYBA dotazu ukončení programu!" + System.Environment.NewLine + ex.Message);
            }
        }

        protected void Konec_CsobActivity()
        {
            // The flag is set first, in its own try block, before any step that might throw.
            try { ukoncuji_csob_activity = true; } catch { }

            // Each step below has its own try/catch, so a failed disconnect or a failed delivery
            // marking still lets the activity finish.
            try
            {
                CSOB_odpoj_terminal();
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba ČSOB Konec_CsobActivity CSOB_odpoj_terminal!" + System.Environment.NewLine + ex.Message);
            }

            try
            {
                // A missing or unparsable shipment number leaves the value at 0, which fails the
                // "> 0" check, so no delivery marking is triggered in that case; zero and negative
                // numbers are skipped.
                long shipment_num_long = 0;
                // TryParse after Trim lets padded text such as " 123 " parse to 123, which, with
                // platba_stav Uhrazeno, marks shipment 123 delivered. The event is called without
                // a null check; if it has no handler, the exception is caught below.
                if (shipment_num_string != null) { long.TryParse(shipment_num_string.Trim(), out shipment_num_long); }
                if (platba_stav == PlatbaStav.Uhrazeno && shipment_num_long > 0)
                {
                    EventCsobActivity_nastavitDoruceniZasilkyListAktualni(Android.App.Application.Context, shipment_num_long);
                }
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba ukončení ČSOB aktivity s vyvoláním doručení zásilky!" + System.Environment.NewLine + ex.Message);
                Funkce.ShowToast("Chyba ukončení ČSOB aktivity s vyvoláním doručení zásilky!" + System.Environment.NewLine + ex.Message, false);

                new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba ukončení aktivity ČSOB!").SetMessage(ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                {
                    return;
                }).SetCancelable(false).Show();
            }

            try
            {
                if (GlobalVars.ZobrazovatToasty == true) { Funkce.ShowToast("ČSOB placení kartou ukončeo...", false); }
                Funkce.ErrorLogZapisZaznam(0, "<<< ČSOB activity ukončeo >>>");
            }
            catch { }

            try
            {
                // The global running flag is cleared before finishing, even if finishing then
                // throws.
                GlobalVars.CSOB_ActivitySpustena = false;

                // From Lollipop on, FinishAndRemoveTask also removes the task from the recent-apps
                // list; older versions can only call Finish.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    FinishAndRemoveTask();
                }
                else
                {
                    Finish();
                }
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba ukončení Finish ČSOB aktivity!" + System.Environment.NewLine + ex.Message);
                Funkce.ShowToast("Chyba ukončení Finish ČSOB aktivity!" + System.Environment.NewLine + ex.Message, false);
            }
        }

        protected override void OnDestroy()
        {
            // The base call comes first. Every cleanup step after it is wrapped separately so one
            // failure does not skip the rest.
            base.OnDestroy();
            try
            {
                // A fresh random value in the range 0 to Int32.MaxValue − 1 replaces the
                // activity's id.
                idCSOBActivityRandom_local = new System.Random().Next(Int32.MaxValue);
            }
            catch { }

            try
            {
                // Asks any subscriber to bring the main activity back to the foreground; with no
                // subscriber, nothing is invoked.
                EventCsobActivity_nastavitMainAcitivity_doPopredi?.Invoke(Android.App.Application.Context, true);
            }
            catch { }

            try
            {
                // The receipt-sending timer is global, so it is also set to null, so nothing keeps
                // using the disposed instance after this activity is gone.
                GlobalVars.TimerCsob_UctenkaOdeslani?.Stop();
                GlobalVars.TimerCsob_UctenkaOdeslani?.Dispose();
                GlobalVars.TimerCsob_UctenkaOdeslani = null;
            }
            catch (Exception ex)
            { Funkce.ErrorLogZapisZaznam(1, "Chyba ČSOB OnDestroy odstranění  TimerCsob_TerminalPripojeni." + System.Environment.NewLine + ex.Message); }

            try
            {
                TimerCsob_TerminalPripojeni.Stop();
                TimerCsob_TerminalPripojeni?.Dispose();
                TimerCsob_TerminalPripojeni = null;
            }
            catch (Exception ex)
            { Funkce.ErrorLogZapisZaznam(1, "Chyba ČSOB OnDestroy odstranění  TimerCsob_TerminalPripojeni." + System.Environment.NewLine + ex.Message); }

            try
            {
                TimerCSOB_internet.Stop();
                TimerCSOB_internet?.Dispose();
                TimerCSOB_internet = null;
            }
            catch (Exception ex)
            { Funkce.ErrorLogZapisZaznam(1, "Chyba ČSOB OnDestroy odstranění TimerCSOB_internet." + System.Environment.NewLine + ex.Message); }

            // Both Bluetooth wrappers are disposed and cleared; null-conditional calls make this a
            // no-op if they were never created.
            try
            {
                bluetoothAdapter?.Dispose();
                bluetoothAdapter = null;
                bluetoothManager?.Dispose();
                bluetoothManager = null;
            }
            catch (Exception ex)
            { Funkce.ErrorLogZapisZaznam(1, "Chyba ČSOB OnDestroy odstranění bluetoothAdapter." + System.Environment.NewLine + ex.Message); }

            // odpojit terminál
            try
            {
                // The terminal is disconnected here as well. After an exit through
                // Konec_CsobActivity, CSOB_odpoj_terminal therefore runs twice, and it also runs
                // when the system destroys the activity without that path.
                CSOB_odpoj_terminal();
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba ČSOB OnDestroy CSOB_odpoj_terminal!" + System.Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// NEINICIALIZOVANO and Nenastaveno are aliases of Neprobíhá, all with value 0. A default
        /// PlatbaStav equals each of them, and a comparison against any alias gives the same
        /// result.
        /// </summary>
        internal enum PlatbaStav
        {
            Neprobíhá,
            Provádění,
            Uhrazeno,
            Odmítnuto,
            Zrušeno,
            Chyba,
            NEINICIALIZOVANO = Neprobíhá,
            Nenastaveno = Neprobíhá
        }

        /// <summary>
        /// platba is an alias of PlatbaKartou, so both names compare equal.
        /// </summary>
        private enum TypAkceCsob
        {
            PlatbaKartou,
            Uzávěrka,
            platba = PlatbaKartou
        }

        /// <summary>
        /// Ocekavani and Nenastaveno share value 0 with Neprobíhá, which is also the default value.
        /// </summary>
        private enum UzaverkaStav
        {
            Neprobíhá,
            Provádění,
            Dokončeno,
            Odmítnuto,
            Zrušeno,
            Chyba,
            Ocekavani = Neprobíhá,
            Nenastaveno = Neprobíhá
        }

        private void MPosCSOB_prihlaseni()
        {
            // With no bound service, the configuration dialog and the red status text are posted
            // to the UI thread, and the method returns without trying to log in. Its buttons
            // either start the external app or disconnect the terminal.
            if (csobServiceConnection?.SluzbaCSOB == null)
            {
                this.RunOnUiThread(() =>
                {
                    new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Nastavit ČSOB mPOS").SetMessage("Terminál není nakonfigurován v aplikaci ČSOB mPOS, je nutné provést spuštění a konfiguraci!" + System.Environment.NewLine + "Přihlášení do aplikace: 8 znaků bez mezer, ve formátu 'demoCB01', výchozí heslo '1234'" + System.Environment.NewLine + "Nastavení -> Výběr periferí -> 1.záložka TERMINÁL 'Vybrat terminál', 2.záložka TISKÁRNA 'Nepoužívat tiskárnu' -> OK + zavřít tlačítkem zpět").SetPositiveButton("Otevřít ČSOB mPos", (senderAlert, args) =>
                    {
                        CSOB_start_mPosApp();
                    }).SetNegativeButton("Zrušit a odpojit terminál", (senderAlert, args) =>
                    {
                        CSOB_odpoj_terminal();
                    })
                    .SetCancelable(false).Show();
                });

                this.RunOnUiThread(() =>
                {
                    textView_progressbar_info.Text = "Služba ČSOB není připojena!";
                    textView_progressbar_info.SetTextColor(Android.Graphics.Color.Red);
                    Funkce.ErrorLogZapisZaznam(0, "CSOB login mPos service - služba není připojena");
                });
                return;
            }

            bool prihlaseno = false;

            try
            {
                // This repeats the check above. It only matters if SluzbaCSOB becomes null between
                // the two reads.
                if (csobServiceConnection?.SluzbaCSOB == null)
                {
                    this.RunOnUiThread(() =>
                    {
                        new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba služby mPos!").SetMessage("Služba ČSOB mPos není spuštěna, zkontrolujte stav terminálu a proveďte opětovné připojení...")
                        .SetPositiveButton("Připojit terminál", (senderAlert, args) =>
                        {
                            CSOB_pripoj_terminal();
                        })
                        .SetNeutralButton("Konfigurovat v mPOS", (senderAlert, args) =>
                        {
                            CSOB_start_mPosApp();
                        })
                        .SetNegativeButton("Zrušit", (senderAlert, args) =>
                        {
                            return;
                        }).SetCancelable(false).Show();
                    });

                    prihlaseno = false;
                }
                else
                {
                    // CSOB_Login_mPos_service decides success on its own; only its boolean result
                    // is used from here on.
                    prihlaseno = CSOB_Login_mPos_service();
                }
            }
            catch (Exception ex)
            {
                // An exception leaves prihlaseno false. The error dialog is posted to the UI
                // thread because this method may run off it.
                this.RunOnUiThread(() =>
                {
                    new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba přihlášení ČSOB!").SetMessage("Nepodařilo se přihlásit do aplikace mPOS Service!" + System.Environment.NewLine + ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        return;
                    }).SetCancelable(false).Show();
                });
            }

            // A successful login gives status 0; after a failed one no branch below matches, and
            // the login's own messages stay. The -6 and -2 branches keep their handling for other
            // status values.
            int CSOB_prihlaseni_status = prihlaseno ? 0 : -1;

            // All view updates for the result happen in one UI-thread callback. The prihlaseno
            // assignments inside it do not affect anything after the method, which ends here.
            this.RunOnUiThread(() =>
            {
                if (CSOB_prihlaseni_status == -6)
                {
                    // This callback already runs on the UI thread, so this nested call runs its
                    // dialog right away rather than later.
                    this.RunOnUiThread(() =>
                    {
                        new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Nastavit ČSOB mPOS").SetMessage("Terminál není nakonfigurován v aplikaci ČSOB mPOS, je nutné provést spuštění a konfiguraci!" + System.Environment.NewLine + "Přihlášení do aplikace: 8 znaků bez mezer, ve formátu 'demoCB01', výchozí heslo '1234'" + System.Environment.NewLine + "Nastavení -> Výběr periferí -> 1.záložka TERMINÁL 'Vybrat terminál', 2.záložka TISKÁRNA 'Nepoužívat tiskárnu' -> OK + zavřít tlačítkem zpět").SetPositiveButton("Otevřít ČSOB mPos", (senderAlert, args) =>
                        {
                            CSOB_start_mPosApp();
                        }).SetNegativeButton("Zrušit a odpojit terminál", (senderAlert, args) =>
                        {
                            CSOB_odpoj_terminal();
                        }).SetCancelable(false).Show();
                    });

                    textView_progressbar_info.Text = "Terminál není nakonfigurován v aplikaci ČSOB mPOS!";
                    textView_progressbar_info.SetTextColor(Android.Graphics.Color.Red);
                }
                else if (CSOB_prihlaseni_status == -2)
                {
                    textView_progressbar_info.Text = "ČSOB aplikace připojena...";
                    textView_progressbar_info.SetTextColor(Android.Graphics.Color.LightGreen);
                    prihlaseno = true;
                }
                else if (CSOB_prihlaseni_status == 0) //OK
                {
                    textView_progressbar_info.Text = "Připojení ČSOB aplikace úspěšné...";
                    textView_progressbar_info.SetTextColor(Android.Graphics.Color.LightGreen);
                    prihlaseno = true;

                    // After a successful login the close button is hidden, and the connection
                    // timer is started with a longer 20000 ms interval than the 5000 ms used after
                    // exit dialogs.
                    button_zavrit_csob.Visibility = ViewStates.Gone;

                    //zkontrolovat aktuální stav připojení
                    TimerCsob_TerminalPripojeni.Interval = 20000;
                    TimerCsob_TerminalPripojeni.Enabled = true;
                }
            });
        }
    }
}
