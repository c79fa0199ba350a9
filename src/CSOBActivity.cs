/*
 * Runs one card payment or one terminal day-close (chosen by the "vyvolat_uzaverku" extra) on a
 * Bluetooth card terminal, in its own screen. OnCreate resets shared and local state, reads and
 * checks the intent extras, builds the views, and then starts connecting to the terminal. It skips
 * the connection when the extras are bad, when a conflicting package is installed, or when a
 * broadcast receiver from an earlier instance is still flagged as active. Timers run beside this:
 * one polls internet reachability every three seconds, one drives receipt sending, and a one-shot
 * timer reveals the close button. A random instance id is copied to GlobalVars so that timers of
 * an older instance can tell they are stale.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Widget;
using System;
using Android.Views;
using Android.Content.PM;
using Android.Bluetooth;
using Android.Views.InputMethods;
using System.IO;
using ZXing.Mobile;
using Android.Media;
using Android.Graphics;
using Newtonsoft.Json.Linq;
using Android.Content;
using System.Timers;
using Android.Locations;
using System.Threading;
using Android.Content.Res;
using Android.Net;
using System.Net;
using System.Threading.Tasks;
using Android.Telephony;
using Environment = System.Environment;

namespace Spedice
{
    [Activity(Label = "Spedice ČSOB platba kartou", MainLauncher = false, Icon = "@mipmap/ic_spedice_oble_ridic", Theme = "@style/ThemeSpediceAppCompat", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait)]
    public partial class CSOBActivity : AppCompatActivity
    {
        /// <summary>
        /// Random id of this instance. It is compared with GlobalVars.idCSOBActivityRandom_global,
        /// which always holds the id of the most recently created instance.
        /// </summary>
        private int idCSOBActivityRandom_local = 0;

        //Tlačítka
        Button button_restartTerminalu;

        // UI UPRAVY
        internal EditText editText_varsy, editText_castka;
        TextView textView_status_terminal_csob;
        TextView textView_status_internet_csob;
        internal Button button_zaplatit;
        internal Button button_zavrit_csob;
        TextView textView_progressbar_info;
        TextView textView_varsy;
        TextView textView_castka;
        ProgressBar progressBar_stahovani;
        ProgressBar progressBar_csob;
        TextView textView_stav_posledni_transakce_hlavicka;
        TextView textView_stav_posledni_transakce;

        // UKONČOVÁNÍ CSOB
        private bool ukoncuji_csob_activity = false; //OnCreate False pokud ne F, pokud ano true tedy nespouštět plnou CSOB.
        /// <summary>
        /// Set when the user is sent to the system app-details settings page, so that the activity
        /// can be closed once it resumes.
        /// </summary>
        private bool chci_ukoncit_csob_activity_onresume = false;
        /// <summary>
        /// Set to true in OnCreate before any connection attempt is made.
        /// </summary>
        private bool neni_mozne_ukoncit_pred_pripojenim_terminalu = true;

        // TIMERY
        internal System.Timers.Timer TimerCsob_TerminalPripojeni;
        /// <summary>
        /// Reset to 0 in OnCreate immediately before the terminal-connection timer is created.
        /// </summary>
        private int pocet_opakovani_timeru_pripojeni = 0;

        /// <summary>
        /// Selected from the intent: Uzávěrka only when "vyvolat_uzaverku" is exactly "T",
        /// otherwise PlatbaKartou.
        /// </summary>
        private TypAkceCsob typ_akce_csob = TypAkceCsob.PlatbaKartou;
        internal PlatbaStav platba_stav = PlatbaStav.Neprobíhá;
        private UzaverkaStav uzaverka_stav = UzaverkaStav.Neprobíhá;

        // Nacteni intent extras
        internal int zasilka_id = 0;
        /// <summary>
        /// Parsed from a string extra with int.TryParse, so a missing or non-numeric value leaves
        /// 0.
        /// </summary>
        private int rok_shipment = 0;
        private int pobocka_shipment = 0;
        internal string shipment_num_string = "";
        internal string zasilka_svoz_rozvoz = ""; //"TRUE","FALSE"
        internal string carovy_kod = "";
        private string telefon_shipment = "";
        private string email_shipment = "";
        /// <summary>
        /// Kept as raw text from the intent. OnCreate only copies it into the amount field and does
        /// not parse it.
        /// </summary>
        internal string castka_platby_kartou = "";
        const int permissionCode_hromadne = 333;
        internal int posledniTransakce_Cislo; //pro ID transakce v databázi

        //BLUETOOTH CSOB
        static BluetoothManager bluetoothManager;
        static BluetoothAdapter bluetoothAdapter;

        private CSOBbroadcastReceiver csob_broadcast_receiver;

        /// <summary>
        /// OnCreate resets these two flags so that a new payment, not a query for the last payment,
        /// is the default choice.
        /// </summary>
        internal bool CSOB_dotazatSeNa_posledniPlatbu_poAvaillable = false;
        internal bool CSOB_zahajit_NovouPlatbu_poAvaillable = true;
        /// <summary>
        /// Starts as NEINICIALIZOVANO on every OnCreate.
        /// </summary>
        internal GlobalVars.TerminalState status_terminalu_csob = GlobalVars.TerminalState.NEINICIALIZOVANO;
        private bool CSOB_vynutit_pripojeni_terminalu_onresume = false;
        private PowerManager power_manager_csob = null;

        internal bool SluzbaCSOB_isBound = false;

        private CsobServiceConnection csobServiceConnection;

        // INTERNET stav
        bool internet_pripojen = false;
        /// <summary>
        /// Created in OnCreate with a 100 ms first interval. The handler then raises it to 3000 ms.
        /// </summary>
        System.Timers.Timer TimerCSOB_internet;
        /// <summary>
        /// One-shot timer (AutoReset false). When enabled it fires once after 120 s and shows the
        /// close button.
        /// </summary>
        System.Timers.Timer TimerCSOB_timeoutOdezvy;
        //************TERMINAL BUG, kdy potřebuju opakovat placení.
        bool zahajena_nova_platba_po_zrusenem_opakovani_transakce = false;
        internal bool zobrazena_hlaska_opakovani_posledni_transakce = false;
        int counter_zadosti_optimalizace_baterie = 0;

        /// <summary>
        /// Static events, so subscribers are attached to the class and not to one instance.
        /// </summary>
        internal static event EventHandler<long> EventCsobActivity_nastavitDoruceniZasilkyListAktualni;
        internal static event EventHandler<bool> EventCsobActivity_nastavitMainAcitivity_doPopredi;

        /// <summary>
        /// Sets up the screen in a fixed order: ids and state, intent checks, views, package check,
        /// receipt id baseline, timers, and finally either the stale-receiver dialog or the
        /// terminal connection.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials needs the activity and its bundle before any of its APIs are
            // used.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Progress marker. It is updated before each step and written into the error log by
            // the outer catch, so a logged failure shows how far OnCreate got.
            string prubeh = "";
            try
            {
                prubeh = "0.řádek";
                // Random.Next(Int32.MaxValue) gives 0 to Int32.MaxValue-1. Writing it to the
                // global makes this the current instance, and any older instance's internet timer
                // then stops doing checks.
                idCSOBActivityRandom_local = new System.Random().Next(Int32.MaxValue);//vygeneruj random Id aktivity
                GlobalVars.idCSOBActivityRandom_global = idCSOBActivityRandom_local;//přepiš global

                prubeh = "1.řádek";
                Funkce.ErrorLogZapisZaznam(0, ">> SPUŠTĚNÍ formuláře ČSOB activiy");
                GlobalVars.CSOB_ActivitySpustena = true;

                prubeh = "2.řádek";
                // The instance fields already have these values from their initializers. The
                // GlobalVars resets matter more, because those values persist across activity
                // instances.
                CSOB_dotazatSeNa_posledniPlatbu_poAvaillable = false;
                CSOB_zahajit_NovouPlatbu_poAvaillable = true;
                neni_mozne_ukoncit_pred_pripojenim_terminalu = true;
                // Terminal id comes from shared preferences and falls back to an empty string.
                GlobalVars.Terminal_ID_CSOB_aktualni = Funkce.Shared_preferences_string_nacist("csob_terminal_id", "", Android.App.Application.Context);
                GlobalVars.Transaction_Id_CSOB_posledni = "";
                GlobalVars.Auth_code_CSOB_posledni = "";
                GlobalVars.CSOB_MaxIdUctenka = 0;
                status_terminalu_csob = GlobalVars.TerminalState.NEINICIALIZOVANO;
                CSOB_vynutit_pripojeni_terminalu_onresume = false;
                ukoncuji_csob_activity = false;
                chci_ukoncit_csob_activity_onresume = false;
                typ_akce_csob = TypAkceCsob.PlatbaKartou;
                platba_stav = PlatbaStav.Neprobíhá;
                uzaverka_stav = UzaverkaStav.Neprobíhá;
                zasilka_id = 0;
                rok_shipment = 0;
                pobocka_shipment = 0;
                shipment_num_string = "";
                zasilka_svoz_rozvoz = "";
                carovy_kod = "";
                telefon_shipment = "";
                email_shipment = "";
                castka_platby_kartou = "";

                prubeh = "3.řádek";
                // Each of the three failure branches below sets ukoncuji_csob_activity so that the
                // terminal connection is skipped later, and shows a non-cancelable dialog whose OK
                // closes the activity. They do not return, so the views are still built
                // afterwards.
                if (this.Intent == null)
                {
                    prubeh = "3a1.řádek";
                    ukoncuji_csob_activity = true;
                    Funkce.ShowToast("Problém spouštění ČSOB activity - Intent je null!!!", false);
                    Funkce.ErrorLogZapisZaznam(3, "Problém spouštění ČSOB activity - Intent je null!!!");
                    new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba spuštení aktivity ČSOB!")
                            .SetMessage("Problém spouštění ČSOB activity - Intent je null!!! Okno bude ukončeno.")
                            .SetPositiveButton("OK", (senderAlert, args) =>
                            {
                                Konec_CsobActivity();
                            })
                            .SetCancelable(false).Show();
                }
                else if (this.Intent.Extras == null)
                {
                    prubeh = "3a2.řádek";
                    ukoncuji_csob_activity = true;
                    Funkce.ShowToast("Problém spouštění ČSOB activity - Intent.Extras je null!!!", false);
                    Funkce.ErrorLogZapisZaznam(3, "Problém spouštění ČSOB activity - Intent.Extras je null!!!");
                    new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba spuštení aktivity ČSOB!")
                            .SetMessage("Problém spouštění ČSOB activity - Intent.Extras je null!!! Okno bude ukončeno.")
                            .SetPositiveButton("OK", (senderAlert, args) =>
                            {
                                Konec_CsobActivity();
                            })
                            .SetCancelable(false).Show();
                }
                else if (this.Intent.Extras.GetString("vyvolat_uzaverku") == null)
                {
                    prubeh = "3a3.řádek";
                    ukoncuji_csob_activity = true;
                    Funkce.ShowToast("Problém spouštění ČSOB activity - Intent.Extras.GetString vyvolat_uzaverku je null!!!", false);
                    Funkce.ErrorLogZapisZaznam(3, "Problém spouštění ČSOB activity - Intent.Extras.GetString vyvolat_uzaverku je null!!!");
                    new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba spuštení aktivity ČSOB!")
                            .SetMessage("Problém spouštění ČSOB activity - Intent.Extras.GetString je null!!! Okno bude ukončeno.")
                            .SetPositiveButton("OK", (senderAlert, args) =>
                            {
                                Konec_CsobActivity();
                            })
                            .SetCancelable(false).Show();
                }
                else
                {
                    prubeh = "3b.řádek";
                    // Only the exact string "T" selects the day-close. For example "t", "F" or ""
                    // all keep PlatbaKartou.
                    if ((this.Intent.Extras.GetString("vyvolat_uzaverku") ?? "") == "T")
                    {
                        typ_akce_csob = TypAkceCsob.Uzávěrka;
                    }
                    prubeh = "4.řádek";
                    // On a missing or invalid value TryParse sets the out field to 0. For example
                    // "12a" gives zasilka_id = 0.
                    int.TryParse(this.Intent.Extras.GetString("zasilka_id") ?? "", out zasilka_id);
                    prubeh = "5.řádek";
                    int.TryParse(this.Intent.Extras.GetString("rok_shipment") ?? "", out rok_shipment);
                    prubeh = "6.řádek";
                    int.TryParse(this.Intent.Extras.GetString("pobocka_shipment") ?? "", out pobocka_shipment);
                    prubeh = "7.řádek";
                    // A missing string extra becomes "", so the later view setup never receives
                    // null.
                    shipment_num_string = this.Intent.Extras.GetString("shipment_num") ?? ""; //@numberpako
                    prubeh = "8.řádek";
                    zasilka_svoz_rozvoz = this.Intent.Extras.GetString("svoz_rozvoz") ?? ""; // @svozrozvoz
                    prubeh = "9.řádek";
                    carovy_kod = this.Intent.Extras.GetString("carovy_kod") ?? "";//carovykod
                    prubeh = "10.řádek";
                    telefon_shipment = this.Intent.Extras.GetString("telefon_shipment") ?? "";//telefon_target
                    prubeh = "11.řádek";
                    email_shipment = this.Intent.Extras.GetString("email_shipment") ?? "";//e_mail_target
                    castka_platby_kartou = this.Intent.Extras.GetString("castka_platby_kartou") ?? "";//amount_to_pay
                }
                prubeh = "12.řádek";
                // The content view must be set before any FindViewById call below.
                SetContentView(Resource.Layout.csob_main);

                textView_stav_posledni_transakce_hlavicka = FindViewById<TextView>(Resource.Id.textView_stav_posledni_transkace_hlavicka);
                // Last-transaction texts and both progress bars start hidden.
                textView_stav_posledni_transakce_hlavicka.Visibility = ViewStates.Gone;
                textView_stav_posledni_transakce = FindViewById<TextView>(Resource.Id.textView_stav_posledni_transkace);
                textView_stav_posledni_transakce.Visibility = ViewStates.Gone;
                textView_progressbar_info = FindViewById<TextView>(Resource.Id.textView_progressbar_info);
                textView_progressbar_info.Text = "čekání na připojení terminálu";

                progressBar_stahovani = FindViewById<ProgressBar>(Resource.Id.progressBar_stahovani);
                progressBar_stahovani.Visibility = ViewStates.Gone;
                progressBar_csob = FindViewById<ProgressBar>(Resource.Id.progressBar_csob);
                progressBar_csob.Visibility = ViewStates.Gone;

                prubeh = "13.řádek";
                textView_varsy = FindViewById<TextView>(Resource.Id.textView_varsy);
                editText_varsy = FindViewById<EditText>(Resource.Id.editText_vs);
                // Prefills the editable fields from the extras. In day-close mode they are hidden
                // further below.
                editText_varsy.Text = shipment_num_string;
                textView_castka = FindViewById<TextView>(Resource.Id.textView_castka);
                editText_castka = FindViewById<EditText>(Resource.Id.editText_castka);
                prubeh = "14.řádek";
                editText_castka.Text = castka_platby_kartou;
                prubeh = "15.řádek";
                button_zaplatit = FindViewById<Button>(Resource.Id.button_zaplatit);
                button_zaplatit.Click += Button_zaplatit_Click;
                button_zavrit_csob = FindViewById<Button>(Resource.Id.button_zavrit_csob);
                // The close button goes through Konec_CsobActivity_dotaz and not directly to
                // Konec_CsobActivity.
                button_zavrit_csob.Click += (a, c) =>
                {
                    Konec_CsobActivity_dotaz();
                };
                prubeh = "16.řádek";
                textView_status_terminal_csob = FindViewById<TextView>(Resource.Id.textView_status_terminal_csob);
                textView_status_internet_csob = FindViewById<TextView>(Resource.Id.textView_status_internet_csob);
                button_restartTerminalu = FindViewById<Button>(Resource.Id.button_restartTerminalu);
                button_restartTerminalu.Click += Button_restartTerminalu_Click;
                // Restart button starts hidden. This method never shows it.
                button_restartTerminalu.Visibility = ViewStates.Gone;

                //ŘEŠENÍ STARÝCH A ŠPATNÝCH APK
                if (IsAppInstalled("cz.ingenico.ingpcl"))
                {
                    ukoncuji_csob_activity = true;
                    Funkce.ErrorLogZapisZaznam(1, "CSOB chyba - je nainstalovaná oficiální aplikace Ingenico CZ 'cz.ingenico.ingpcl'!");
                    RunOnUiThread(() =>
                    {
                        new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("CHYBNÁ APLIKACE ČSOB Ingenico CZ")
                                .SetMessage("Je nainstalovaná oficiální aplikace Ingenico CZ 'cz.ingenico.ingpcl' z Obchodu Google Play!" + Environment.NewLine +
                                "Karetní platby ČSOB s touto aplikací nefungují!" + Environment.NewLine + Environment.NewLine + "Aplikaci je nutné ODINSTALOVAT a použít program mPOS nabízený ke stažení programem Spedice řidič!")
                                .SetPositiveButton("OK zobraz nastavení", (senderAlert, args) =>
                                {
                                    // Set before leaving for the settings page, so the resume path
                                    // knows the activity should be closed.
                                    chci_ukoncit_csob_activity_onresume = true;
                                    Intent intent = new Intent();
                                    intent.AddFlags(ActivityFlags.NewTask);
                                    Android.Net.Uri uri = Android.Net.Uri.FromParts("package", "cz.ingenico.ingpcl", null);
                                    intent.SetData(uri);
                                    intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
                                    StartActivity(intent);
                                })
                                .SetCancelable(false).Show();
                    });
                }
                prubeh = "17.řádek";
                // Day-close needs neither variable symbol nor amount, so those labels and fields
                // are hidden. A card payment shows all four.
                if (this.typ_akce_csob == TypAkceCsob.Uzávěrka)
                {
                    prubeh = "18.řádek";
                    editText_varsy.Visibility = ViewStates.Gone;
                    editText_castka.Visibility = ViewStates.Gone;
                    textView_varsy.Visibility = ViewStates.Gone;
                    textView_castka.Visibility = ViewStates.Gone;
                }
                else
                {
                    prubeh = "19.řádek";
                    editText_varsy.Visibility = ViewStates.Visible;
                    editText_castka.Visibility = ViewStates.Visible;
                    textView_varsy.Visibility = ViewStates.Visible;
                    textView_castka.Visibility = ViewStates.Visible;
                }
                try
                {
                    prubeh = "20.řádek";
                    // The database query runs under the shared CollisionLock. Any exception, for
                    // example an unreadable table, leaves the baseline at 0.
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.CSOB_MaxIdUctenka = GlobalVars.Databaze.ExecuteScalar<int>("Select max(ID_zaznamu) From CSOB_uctenka_trida");
                    }
                }
                catch
                {
                    GlobalVars.CSOB_MaxIdUctenka = 0;
                }
                prubeh = "21.řádek";
                Funkce.ErrorLogZapisZaznam(0, "<<< ČSOB ACTIVITY ONCREATE >>>" + Environment.NewLine + Environment.NewLine);

                prubeh = "22.řádek";
                power_manager_csob = (PowerManager)GetSystemService(Context.PowerService);

                prubeh = "23.řádek";
                // The receipt timer is stored in GlobalVars and replaces any earlier reference
                // there. It repeats and is started on every OnCreate, whichever branch follows.
                GlobalVars.TimerCsob_UctenkaOdeslani = new System.Timers.Timer();
                GlobalVars.TimerCsob_UctenkaOdeslani.Interval = 19161;
                GlobalVars.TimerCsob_UctenkaOdeslani.AutoReset = true;
                GlobalVars.TimerCsob_UctenkaOdeslani.Enabled = true;
                GlobalVars.TimerCsob_UctenkaOdeslani.Elapsed += TimerCsobUctenka_Elapsed;

                //BROADCAST LISTENER
                prubeh = "24.řádek";
                // A receiver flag that is still true means an earlier instance did not shut down
                // its receiver. The user is told to close and restart the app, and no connection
                // is attempted.
                if (GlobalVars.CSOB_broadcast_receiver_Aktivni)//Je-li nastavena globální proměnná broadcast aktivní, okno ČSOB nebylo řádně uzavřeno
                {
                    prubeh = "25.řádek";
                    if (this != null)
                    {
                        prubeh = "26.řádek";
                        new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba spouštění ČSOB activity!")
                            .SetMessage("Pozor! Program již přijímá v pozadí data z terminálu, nejspíš nebylo okno ČSOB řádně uzavřeno!" + Environment.NewLine + "Je nutné zavřít okno, ukončit program Spedice řidič a spustit znovu!")
                            .SetPositiveButton("OK", (senderAlert, args) =>
                            {
                                Konec_CsobActivity();
                            })
                            .SetCancelable(false).Show();
                    }
                    else
                    {
                        prubeh = "27.řádek";
                        Funkce.ErrorLogZapisZaznam(1, "Chyba ČSOB activity this = null!");
                    }
                    prubeh = "28.řádek";
                    Funkce.ErrorLogZapisZaznam(1, "Chyba spouštění ČSOB activity - CSOB_broadcast_receiver_Aktivni = true!");
                }
                else if (!ukoncuji_csob_activity)
                {
                    prubeh = "29.řádek";
                    pocet_opakovani_timeru_pripojeni = 0;
                    // The connection timer is created disabled with a 70 s interval. This method
                    // does not enable it.
                    TimerCsob_TerminalPripojeni = new System.Timers.Timer();
                    TimerCsob_TerminalPripojeni.Interval = 70000; //timeout pro jeden AutoConnect 
                    TimerCsob_TerminalPripojeni.AutoReset = true;
                    TimerCsob_TerminalPripojeni.Enabled = false;
                    TimerCsob_TerminalPripojeni.Elapsed += TimerCsob_TerminalPripojeni_Elapsed;

                    prubeh = "30.řádek";
                    // Connection starts only after the timer exists, so the connection code can
                    // use it.
                    CSOB_pripoj_terminal();

                    prubeh = "31.řádek";
                }
                //TIMER KONTROLY INTERNET
                prubeh = "32.řádek";
                // Created in every branch. The 100 ms first tick gives an almost immediate
                // internet check, and the handler then raises the interval to 3 s.
                TimerCSOB_internet = new System.Timers.Timer();
                TimerCSOB_internet.Interval = 100;
                TimerCSOB_internet.AutoReset = true;
                TimerCSOB_internet.Enabled = true;
                TimerCSOB_internet.Elapsed += TimerCSOB_internet_Elapsed;
                //TIMER PRO ZOBRAZENÍ TLAČÍTKA UKONČENÍ OKNA ČSOB KDYŽ APLIKACE NEODPOVÍDÁ
                TimerCSOB_timeoutOdezvy = new System.Timers.Timer();
                TimerCSOB_timeoutOdezvy.Interval = 120000;//timeout pro zobrazení tlačítka ukončit okno při neodpovědi od aktivity
                TimerCSOB_timeoutOdezvy.AutoReset = false;
                TimerCSOB_timeoutOdezvy.Enabled = false;
                TimerCSOB_timeoutOdezvy.Elapsed += TimerCSOB_timeoutOdezvy_Elapsed;
            }
            catch (System.Exception exc)
            {
                // On failure the activity stays open with the exception message, and the log entry
                // includes the progress marker.
                if (this != null)
                    new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba startu ČSOB activity!")
                            .SetMessage(exc.Message)
                            .SetPositiveButton("OK", (senderAlert, args) =>
                            {
                            })
                            .SetCancelable(false).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba startu ČSOB activity! (" + prubeh + ")" + Environment.NewLine + exc.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It turns itself off and then enables and shows the close
        /// button through RunOnUiThread, because views may only be touched on the UI thread.
        /// </summary>
        private void TimerCSOB_timeoutOdezvy_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                TimerCSOB_timeoutOdezvy.Enabled = false;
                RunOnUiThread(() =>
                {
                    button_zavrit_csob.Enabled = true;
                    button_zavrit_csob.Visibility = ViewStates.Visible;
                });
            }
            catch (Exception exc)
            {
                Funkce.ShowToast("Chyba timeru odezvy terminálu ČSOB!" + Environment.NewLine + exc.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba timeru odezvy terminálu ČSOB!" + Environment.NewLine + exc.Message);
            }
        }

        /// <summary>
        /// Internet reachability check. Each tick sets the interval to 3000 ms (setting Interval on
        /// a running System.Timers.Timer restarts its countdown) and hands the actual check to a
        /// background task, so the timer thread does not wait on the network.
        /// </summary>
        private void TimerCSOB_internet_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                TimerCSOB_internet.Interval = 3000;
                //Asynchronní úloha
                if (idCSOBActivityRandom_local != GlobalVars.idCSOBActivityRandom_global)
                {
                    Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - TimerCSOB_internet_Elapsed");
                }
                else
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            // There are three outcomes. No active network, or a network that is
                            // not connected, gives false without any request. A connected network
                            // makes an HTTPS request to a fixed public site: success gives true,
                            // and any exception gives false and a level-0 log entry.
                            ConnectivityManager connectivity = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
                            NetworkInfo activeNetwork = connectivity.ActiveNetworkInfo;
                            if (activeNetwork != null)
                            {
                                if (activeNetwork.IsConnected)
                                {
                                    try
                                    {
                                        WebRequest request = WebRequest.Create("https://www.google.cz");
                                        HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                                        // The response is closed so its connection is released
                                        // before the next check in 3 s.
                                        response.Close();
                                        internet_pripojen = true;
                                    }
                                    catch (Exception exc)
                                    {
                                        internet_pripojen = false;
                                        Funkce.ErrorLogZapisZaznam(0, "Chyba testu připojení k internetu ČSOB: " + exc.Message);
                                    }
                                }
                                else
                                {
                                    internet_pripojen = false;
                                }
                            }
                            else
                            {
                                internet_pripojen = false;
                            }
                            // The status text is updated on the UI thread: red NEDOSTUPNÝ or
                            // light-green PŘIPOJENO.
                            if (!internet_pripojen)
                            {
                                RunOnUiThread(() =>
                                {
                                    textView_status_internet_csob.Text = "NEDOSTUPNÝ"; textView_status_internet_csob.SetTextColor(Android.Graphics.Color.Red);
                                });
                            }
                            else
                            {
                                RunOnUiThread(() =>
                                {
                                    textView_status_internet_csob.Text = "PŘIPOJENO"; textView_status_internet_csob.SetTextColor(Android.Graphics.Color.LightGreen);
                                });
                            }
                        }
                        catch (Exception exc)
                        {
                            Funkce.ShowToast("Chyba zjištění stavu internetu v rámci timeru ČSOB!" + Environment.NewLine + exc.Message, false);
                            Funkce.ErrorLogZapisZaznam(1, "Chyba zjištění stavu internetu v rámci timeru ČSOB!" + Environment.NewLine + exc.Message);
                        }
                    });
                }
            }
            catch (Exception exc)
            {
                Funkce.ShowToast("Chyba timeru ČSOB!" + Environment.NewLine + exc.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba timeru ČSOB!" + Environment.NewLine + exc.Message);
            }
        }

        /// <summary>
        /// The button is disabled while the terminal reconnects. The reconnect itself runs off the
        /// UI thread, and the button is re-enabled when CSOB_restart_terminalu_odpoj_pripoj
        /// returns.
        /// </summary>
        private void Button_restartTerminalu_Click(object sender, EventArgs e)
        {
            try
            {
                RunOnUiThread(() => { button_restartTerminalu.Enabled = false; });

                //Asynchronní úloha
                Task.Run(() =>
                {
                    CSOB_restart_terminalu_odpoj_pripoj();
                    RunOnUiThread(() => { button_restartTerminalu.Enabled = true; });
                });
            }
            catch (System.Exception exc)
            {
                // This catch covers only failures that happen while starting the task, not those
                // inside it.
                new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba restartu terminálu!")
                             .SetMessage(exc.Message)
                             .SetPositiveButton("OK", (senderAlert, args) =>
                             {
                             })
                             .SetCancelable(false).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba restartu terminálu!" + Environment.NewLine + exc.Message);
            }
        }

        /// <summary>
        /// Disables the pay button before anything else so that a second tap cannot start another
        /// payment. It then hides the soft keyboard and calls CSOB_proved_platbu.
        /// </summary>
        private void Button_zaplatit_Click(object sender, EventArgs e)
        {
            try
            {
                button_zaplatit.Enabled = false;
                DismissKeyboard();
                CSOB_proved_platbu();
            }
            catch (System.Exception exc)
            {
                // On an exception the user gets a dialog with the message. This method does not
                // re-enable the pay button.
                new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba placení!")
                             .SetMessage(exc.Message)
                             .SetPositiveButton("OK", (senderAlert, args) =>
                             {
                             })
                             .SetCancelable(false).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba placení!" + Environment.NewLine + exc.Message);
            }
        }
    }
}
