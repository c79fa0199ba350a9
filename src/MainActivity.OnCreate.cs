/*
 * Starts the driver activity and does all one-time setup in a fixed order. It first resets the
 * shared GlobalVars flags and reads saved preferences, then opens the two SQLite files, fixes an
 * outdated goods table, prunes old rows and loads the current maximum IDs. Only after that does it
 * start the repeating timers and bind the background service, so their callbacks find the database
 * and settings ready. It then either asks the driver to log in or keeps the saved login, and asks
 * which saved delivery list (soupiska) to use. One outer try/catch reports any startup failure in
 * a dialog instead of crashing, and the activity stays open with whatever setup has finished.
 */
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Hardware;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Java.Net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using ZXing;
using ZXing.Mobile;
using static Android.OS.PowerManager;
using Environment = System.Environment;
using Path = System.IO.Path;

namespace Spedice
{
    public partial class MainActivity : Android.Support.V4.App.FragmentActivity
    {
        #region Metody

        /// <summary>
        /// Runs once per activity creation. The regions run top to bottom because later steps
        /// depend on earlier ones: views must be found before the preferences set the toolbar
        /// title, the lock and connections must exist before any query, and the database must be
        /// ready before the timers and service that use it start.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            try
            {
                #region Globální proměnné 1-še

                // These fixed version values are written into the start banner of the error log
                // further down, next to the version read from the package.
                GlobalVars.VerzeDatum = "20.12.2024";
                GlobalVars.BetaverzeCislo = 4;

                GlobalVars.Neodesilat_data = false; // pokud je nastaveno na true, nebudou se odesílat data

                // The program mode is fixed to the driver mode every time the activity is created.
                // It does not come from preferences.
                GlobalVars.Mod_programu_spedice = GlobalVars.ModProgramu.Ridic;


                // These busy flags are cleared on every start. A flag left set by a previous run
                // would otherwise block the matching work for this run.
                GlobalVars.Aktualne_menim_zbozi_neodesilat = false;
                GlobalVars.Aktualne_mam_otevreny_log_neodesilat = false;

                GlobalVars.DistanceNesmyslna = 800;
                GlobalVars.DistanceNesmyslnaCount = 0;

                GlobalVars.KruhStredLocationPosledni_jiz_jednou_nacteno = false;

                // The last GPS update time starts at the moment of launch, so any check of how
                // long ago the last fix arrived begins from now.
                GlobalVars.GpsDatumCasPosledniAktualizace = DateTime.Now;
                GlobalVars.Gps_probiha_vypocet = false; // aktuálně se neprobíhá výpočet

                GlobalVars.DatumCasPoslednihoOdeslaniNeprovedenychAkci = DateTime.Now; // čas posledního odeslání
                GlobalVars.AktualneOdesilam_NeprovedeneAkceGPS = false;

                GlobalVars.AktualneOdesilam_ErrorLog = false;
                GlobalVars.AktualneOdesilam_GoodsChange = false;

                GlobalVars.AktualneZobrazenoHlaseni_kontrolaCasuGPS = false;

                // This flag is set before the TextChanged handler is attached to the filter field
                // further down.
                TxtCarovyKod_JmenoFirmy_nespoustet = true;

                GlobalVars.Zobrazovat_vsechny_i_dorucene_zasilky = false;

                GlobalVars.ErrorLog_odesilatVse = false;

                // The last-connection time starts ten hours in the past, so it counts as old from
                // the first moment instead of as a fresh connection.
                DatumCas_posledniho_pripojeni_internetu = DateTime.Now.AddHours(-10);

                GlobalVars.WWW_adresa_VELRALOR_domena = "https://objednavky.carrier.example"; // bez posledního lomítka !!!!
                GlobalVars.WWW_adresa_TRAFO_domena = "https://www.forwarder.example"; // bez posledního lomítka !!!!

                // ČSOB mPos
                GlobalVars.AktualneOdesilam_CSOB_uctenky = false;
                GlobalVars.CSOB_broadcast_receiver_Aktivni = false;


                // The three scanner flags start false on every device. Only the brand check
                // further down creates the scanner objects.
                GlobalVars.Zarizeni_je_zebra = false; // implicitně nastaveno na FALSE
                GlobalVars.ZebraSkennerAktivni = false; // implicitně nastaveno na FALSE
                GlobalVars.ZebraSkennerChciInicializovat = false; // implicitně nastaveno na FALSE


                // Detection runs early. Its result is checked and logged near the end of startup,
                // where the marker text "chyba detekce" triggers an error entry and a toast.
                VlastniTelefonniCislo_Detekce();

                #endregion

                #region Layout Main (bez titulku)

                // Android only accepts RequestFeature before SetContentView and throws after it,
                // so this call comes first and any failure is ignored.
                try
                {
                    this.Window.RequestFeature(WindowFeatures.NoTitle);
                }
                catch
                {
                }


                #endregion

                #region Layout Main (1x spouštěný kód)

                // Inflating the layout must come before every FindViewById call below, or those
                // calls return null.
                SetContentView(Resource.Layout.Main);

                GlobalVars.SirkaObrazovky = Resources.DisplayMetrics.WidthPixels;
                GlobalVars.VyskaObrazovky = Resources.DisplayMetrics.HeightPixels;

                // Xamarin.Essentials needs Platform.Init with this activity and bundle before any
                // of its APIs are used.
                Xamarin.Essentials.Platform.Init(this, bundle);


                try
                {
                    // If the camera barcode scanner cannot be initialised, the app still starts; a
                    // dialog only warns that codes cannot be photographed.
                    MobileBarcodeScanner.Initialize(Application);
                }
                catch
                {
                    new AlertDialog.Builder(this).SetTitle("CHYBA SKENERU").SetMessage("Nepodařilo inicializovat skener, nebude možné fotografovat čárové kódy...").SetPositiveButton("OK", (senderAlert, args) => {}).Show();
                }


                // The activity is stored globally so that code without its own reference can use
                // it as the main context.
                GlobalVars.Context_main_activity = this;
                GlobalVars.AplikaceJeVPozadi = false;

                #endregion

                #region Power manager - zajištění, že nebude zařízení usínat

                // Two wake locks are acquired with no timeout. The screen-dim lock keeps the
                // screen from turning off fully, and the partial lock keeps the CPU running. Both
                // stay held until released.
                power_manager = (PowerManager)GetSystemService(PowerService);
                wakeLock_dim = power_manager.NewWakeLock(WakeLockFlags.ScreenDim, "SpediceRidicScreenDim");
                wakeLock_partial = power_manager.NewWakeLock(WakeLockFlags.Partial, "SpediceRidicPartial");
                wakeLock_dim.Acquire();
                wakeLock_partial.Acquire();
                // Reporting user activity resets the device idle timer at startup. The true
                // argument asks that the screen is not brightened.
                power_manager.UserActivity(SystemClock.UptimeMillis(), true);
                #endregion

                #region Optimalizace baterie - žádost o vypnutí optimalizace

                try
                {
                    // Battery-optimisation exemption exists only from API 23. On older devices the
                    // request is skipped and no dialog appears.
                    if ((int)Build.VERSION.SdkInt >= 23)
                    {
                        // The system dialog is requested only while the app is not yet exempt. Its
                        // result comes back to OnActivityResult with the request code
                        // NOTIFICATION_ID_BATTERY_OPTIMIZATION.
                        if (!power_manager.IsIgnoringBatteryOptimizations(PackageName))
                        {
                            Intent intent1 = new Intent();
                            intent1.SetAction("android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
                            intent1.SetData(Android.Net.Uri.Parse("package:" + PackageName));
                            StartActivityForResult(intent1, NOTIFICATION_ID_BATTERY_OPTIMIZATION);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Toast.MakeText(this, "Chyba optimalizace baterie!" + Environment.NewLine + ex.Message, ToastLength.Long).Show();
                }

                #endregion

                #region Toolbar a jeho nastavení

                // This Toolbar is the framework Android.Widget version, so it is installed with
                // SetActionBar rather than the support-library method.
                toolbarHlavniMenu = FindViewById<Toolbar>(Resource.Id.toolbarHlavniMenu);
                SetActionBar(toolbarHlavniMenu);

                toolbarHlavniMenu.SetLogo(Resource.Mipmap.ic_Velralor_takovy_nejaky);

                toolbarHlavniMenu.SetTitleTextColor(Android.Graphics.Color.White);
                toolbarHlavniMenu.SetSubtitleTextColor(Android.Graphics.Color.White);
                toolbarHlavniMenu.Subtitle = "doručování";

                #endregion

                #region Deklarace a prvotní nastavení Controlu

                // The shipment list starts visible. Its scroll-state handler is attached here; the
                // adapter and item clicks are connected later, once the list data exists.
                listViewZasilky = FindViewById<ListView>(Resource.Id.listViewZasilky);
                listViewZasilky.Visibility = ViewStates.Visible;
                listViewZasilky.ScrollStateChanged += ListViewZasilky_ScrollStateChanged;

                imageButton_klavesnice = FindViewById<ImageButton>(Resource.Id.imageButton_klavesnice);
                imageButton_klavesnice.Click += ImageButton_klavesnice_Click;

                // Typing in this field fires TxtCarovyKod_JmenoFirmy_TextChanged. The hint tells
                // the user it filters by shipment number or company.
                etxtCarovyKod_Zasilka_JmenoFirmy = FindViewById<EditText>(Resource.Id.etxtCarovyKod_Zasilka_JmenoFirmy);
                etxtCarovyKod_Zasilka_JmenoFirmy.Hint = "filtruj číslo zásilky / firmu     ";
                etxtCarovyKod_Zasilka_JmenoFirmy.TextChanged += TxtCarovyKod_JmenoFirmy_TextChanged;

                textViewListZasilka_ShipmentNum_hlavicka = FindViewById<TextView>(Resource.Id.textViewListZasilka_ShipmentNum_hlavicka);
                textViewListZasilka_Kg_hlavicka = FindViewById<TextView>(Resource.Id.textViewListZasilka_Kg_hlavicka);
                textViewListZasilka_m3_hlavicka = FindViewById<TextView>(Resource.Id.textViewListZasilka_m3_hlavicka);
                textViewListZasilka_footer_celkem_hotovost_cislo = FindViewById<TextView>(Resource.Id.textViewListZasilka_footer_celkem_hotovost_cislo);
                // The scanner status footer starts hidden on every device. Nothing in this method
                // shows it again.
                textViewListZasilka_footer_zebra_status_nadpis = FindViewById<TextView>(Resource.Id.textViewListZasilka_footer_zebra_status_nadpis);
                textViewListZasilka_footer_zebra_status_nadpis.Visibility = ViewStates.Gone; // implicitně skryto...
                textViewListZasilka_footer_zebra_status_text = FindViewById<TextView>(Resource.Id.textViewListZasilka_footer_zebra_status_text);
                textViewListZasilka_footer_zebra_status_text.Visibility = ViewStates.Gone; // implicitně skryto...

                btnSkenuj = FindViewById<Button>(Resource.Id.btnSkenuj);
                btnSkenuj.Click += BtnSkenuj_Click;

                // The odometer photo button starts hidden. The odometer photo timer started
                // further down is what can run the related checks.
                btn_main_fotoTachometr = FindViewById<Button>(Resource.Id.btn_main_fotoTachometr);
                btn_main_fotoTachometr.Click += Btn_main_fotoTachometr_Click;
                btn_main_fotoTachometr.Visibility = ViewStates.Gone;

                // The history, goods-change and photo panels for work without a delivery list
                // start hidden, so only the list and scan controls appear at launch.
                layout_buttony_historie = FindViewById<LinearLayout>(Resource.Id.layout_buttony_historie);
                layout_buttony_historie.Visibility = ViewStates.Gone;
                layout_buttony_zmena_zbozi_bez_soupisky = FindViewById<LinearLayout>(Resource.Id.layout_buttony_zmena_zbozi_bez_soupisky);
                layout_buttony_zmena_zbozi_bez_soupisky.Visibility = ViewStates.Gone;
                layout_buttony_foceni_bez_soupisky = FindViewById<LinearLayout>(Resource.Id.layout_buttony_foceni_bez_soupisky);
                layout_buttony_foceni_bez_soupisky.Visibility = ViewStates.Gone;
                button_zmena_zbozi_bez_soupisky_potvrdit_cislo_zasilky = FindViewById<Button>(Resource.Id.button_zmena_zbozi_bez_soupisky_potvrdit_cislo_zasilky);
                button_zmena_zbozi_bez_soupisky_potvrdit_cislo_zasilky.Click += Button_zmena_zbozi_bez_soupisky_potvrdit_cislo_zasilky_Click;
                button_foceni_bez_soupisky_odeslat_vlastni_stredisko = FindViewById<Button>(Resource.Id.button_foceni_bez_soupisky_odeslat_vlastni_stredisko);
                button_foceni_bez_soupisky_odeslat_vlastni_stredisko.Click += Button_foceni_bez_soupisky_odeslat_vlastni_stredisko_Click;
                button_foceni_bez_soupisky_odeslat_strediska_fofru = FindViewById<Button>(Resource.Id.button_foceni_bez_soupisky_odeslat_strediska_fofru);
                button_foceni_bez_soupisky_odeslat_strediska_fofru.Click += Button_foceni_bez_soupisky_odeslat_strediska_fofru_Click;
                // The second centre's photo buttons start hidden even inside their panel. They
                // stay hidden after the panel is shown unless other code changes them.
                button_foceni_bez_soupisky_odeslat_strediska_fofru.Visibility = ViewStates.Gone;
                button_foceni_bez_soupisky_nahrat_z_galerie_vlastni_stredisko = FindViewById<Button>(Resource.Id.button_foceni_bez_soupisky_nahrat_z_galerie_vlastni_stredisko);
                button_foceni_bez_soupisky_nahrat_z_galerie_vlastni_stredisko.Click += Button_foceni_bez_soupisky_nahrat_z_galerie_vlastni_stredisko_Click;
                button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru = FindViewById<Button>(Resource.Id.button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru);
                button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru.Click += Button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru_Click;
                button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru.Visibility = ViewStates.Gone;
                button_historie_skenovani_1 = FindViewById<Button>(Resource.Id.button_historie_skenovani_1);
                button_historie_skenovani_1.Click += Button_historie_skenovani_1_Click;
                button_historie_skenovani_2 = FindViewById<Button>(Resource.Id.button_historie_skenovani_2);
                button_historie_skenovani_2.Click += Button_historie_skenovani_2_Click;
                button_historie_skenovani_3 = FindViewById<Button>(Resource.Id.button_historie_skenovani_3);
                button_historie_skenovani_3.Click += Button_historie_skenovani_3_Click;
                editText_foceni_log = FindViewById<EditText>(Resource.Id.editText_foceni_log);
                editText_foceni_log.Visibility = ViewStates.Gone;

                layout_main_hlavicka_shipmentu = FindViewById<LinearLayout>(Resource.Id.layout_main_hlavicka_shipmentu);
                layout_main_hlavicka_shipmentu.Visibility = ViewStates.Visible;

                // Both progress bars start hidden and appear only while work is running.
                progressBar_main = FindViewById<ProgressBar>(Resource.Id.progressBar_main);
                progressBar_main.Visibility = ViewStates.Gone; // default - nebude viditelný
                progressBar_mainDownload = FindViewById<ProgressBar>(Resource.Id.progressBar_mainDownload);
                progressBar_mainDownload.Visibility = ViewStates.Gone; // default - nebude viditelný


                #endregion

                #region Shared preferences

                try
                {
                    // Each preference is read with a default, so a first run gets false, 0 or an
                    // empty string. Those defaults make the login check further down fail and open
                    // the login dialog.
                    GlobalVars.Radit_zasilky_podle_abecedy = Funkce.Shared_preferences_bool_nacist("radit_zasilky_podle_abecedy", false, this);

                    // The current year is always taken from the system clock and is never stored.
                    GlobalVars.RokAktualni = DateTime.Now.Year; // vždy dle aktuálního data v systému
                    GlobalVars.PobockaAktualni = Funkce.Shared_preferences_int_nacist("pobocka", 0, this);
                    GlobalVars.ProgramPrvniSpusteni = Funkce.Shared_preferences_int_nacist("ProgramPrvniSpusteni", 0, this);
                    GlobalVars.ZobrazitAktualizaceProgramu = Funkce.Shared_preferences_bool_nacist("ZobrazitAktualizaceProgramu", false, this);


                    GlobalVars.Stredisko_velralor = Funkce.Shared_preferences_string_nacist("stredisko_velralor", "", this);
                    // The toolbar title is set here, so toolbarHlavniMenu must already be found
                    // above this block.
                    toolbarHlavniMenu.Title = "Spedice řidič " + GlobalVars.Stredisko_velralor;

                    GlobalVars.PrihlaseniRidiceOK = Funkce.Shared_preferences_bool_nacist("prihlaseni_ridice_ok", false, this);
                    GlobalVars.UsernameRidic = Funkce.Shared_preferences_string_nacist("ridic_username", "", this);
                    GlobalVars.JmenoRidic = Funkce.Shared_preferences_string_nacist("ridic_jmeno", "", this);
                    GlobalVars.PrijmeniRidic = Funkce.Shared_preferences_string_nacist("ridic_prijmeni", "", this);
                    GlobalVars.IdGlobalRidice = Funkce.Shared_preferences_int_nacist("ridic_id_global", 0, this);
                    // When no login date is saved, the default is ten days ago in RFC1123 ("R")
                    // format. Example: a missing value parses to ten days ago, which is more than
                    // 10 hours, so the login dialog opens. If parsing fails, DateTime.MinValue is
                    // used, which also counts as stale.
                    string Ridic_Datum_posledni_login = Funkce.Shared_preferences_string_nacist("ridic_datum_posledni_login", DateTime.Now.AddDays(-10).ToString("R"), this);
                    DateTime.TryParse(Ridic_Datum_posledni_login, out DateTime parsedDateTime);
                    GlobalVars.PosledniPrihlaseniRidiceDatum = parsedDateTime;

                    GlobalVars.ZobrazovatToasty = Funkce.Shared_preferences_bool_nacist("zobrazovat_toasty", false, this);

                    GlobalVars.MapyNavigaceZobrazAdresu = Funkce.Shared_preferences_bool_nacist("MapyNavigaceZobrazAdresu", false, this);
                    GlobalVars.LogovatTimery = Funkce.Shared_preferences_bool_nacist("LogovatTimery", false, this);

                    GlobalVars.ErrorLog_odesilatVse = Funkce.Shared_preferences_bool_nacist("ErrorLog_odesilatVse", false, this);
                    GlobalVars.Grupovat_zasilky_podle_adresy = Funkce.Shared_preferences_bool_nacist("grupovat_zasilky_podle_adresy", false, this);

                    GlobalVars.APIkeyGoogle = "YOUR_GOOGLE_API_KEY";

                    // The start time is saved in round-trip ("O") format and the ended flag is
                    // cleared, so the saved state shows the program as running from now on.
                    Funkce.Shared_preferences_string_ulozit("Timestamp_PosledniAktivityProgramu", DateTime.Now.ToString("O"), this); // "O" je timestamp
                    Funkce.Shared_preferences_bool_ulozit("ProgramSpediceRidicUkoncen", false, this);


                    GlobalVars.GpsPolohaStrediskaFofru_sirka = Funkce.Shared_preferences_float_nacist("GpsPolohaStrediskaFofru_sirka", 0, this);

                    GlobalVars.GpsPolohaStrediskaFofru_delka = Funkce.Shared_preferences_float_nacist("GpsPolohaStrediskaFofru_delka", 0, this);

                    GlobalVars.GPS_location_posledni_longitude = Funkce.Shared_preferences_float_nacist("GPS_location_posledni_longitude", 0, this.ApplicationContext);
                    GlobalVars.GPS_location_posledni_latitude = Funkce.Shared_preferences_float_nacist("GPS_location_posledni_latitude", 0, this.ApplicationContext);
                    GlobalVars.GPS_interval_ms = Funkce.Shared_preferences_int_nacist("GPS_interval_ms", 1000, this.ApplicationContext);
                    // A stored interval below 100 ms is replaced by 1000. Example: a saved 0
                    // becomes 1000, while a saved 250 is kept.
                    if (GlobalVars.GPS_interval_ms < 100)
                    {           // kontrola, protože občas se objevila nula...
                        GlobalVars.GPS_interval_ms = 1000;
                    }
                    GlobalVars.GPS_prumejruj_pocet_poloh = Funkce.Shared_preferences_int_nacist("GPS_prumejruj_pocet_poloh", 5, this.ApplicationContext);
                    // Fewer than 3 positions to average is replaced by 5. Example: a saved 0 or 2
                    // becomes 5, while a saved 4 is kept.
                    if (GlobalVars.GPS_prumejruj_pocet_poloh < 3)
                    {           // kontrola, protože občas se objevila nula...
                        GlobalVars.GPS_prumejruj_pocet_poloh = 5;
                    }

                    // ČSOB mPos
                    string Csob_mPos_posledniSpusteni = Funkce.Shared_preferences_string_nacist("Csob_mPos_posledniSpusteni", DateTime.Now.AddHours(-20).ToString(), Application.Context);
                    // The default is written with the current-culture ToString and read back with
                    // the current-culture TryParse, so both sides use the same format. If parsing
                    // fails, DateTime.MinValue is used.
                    DateTime.TryParse(Csob_mPos_posledniSpusteni, out DateTime _Csob_mPos_posledniSpusteni);
                    GlobalVars.Csob_mPos_posledniSpusteni = _Csob_mPos_posledniSpusteni;

                }
                catch (Exception ex)
                {
                    // A failure in any read leaves the remaining preferences of this block at
                    // their earlier values. Startup continues after logging and showing a toast.
                    Funkce.ErrorLogZapisZaznam(1, "CHYBA načtení SHARED PREFERENCES: " + ex.Message);
                    Funkce.ShowToast("CHYBA načtení SHARED PREFERENCES!" + Environment.NewLine + ex.Message, false);
                }

                // These lists are created before the adapter further down uses
                // zasilkyListAktualni.
                zasilkyListAktualni = new List<Zasilka>();
                zasilkyZboziListAktualni = new List<ZasilkaZbozi>();
                transporListtAktualni = new List<Transport>();


                #endregion

                #region SQLite

                try
                {
                    // One lock object guards both connections. Every query in this method takes
                    // it, so database work on other threads, such as the timer callbacks, cannot
                    // run at the same time.
                    GlobalVars.CollisionLock = new object();

                    // Both database files are placed in the app's private Personal folder, one for
                    // shipments and logs and a separate one for photos.
                    GlobalVars.CestaDbSqlite = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SpediceDB.sqlite");  //Získání cesty k databázi
                    GlobalVars.Databaze = new SQLite.SQLiteConnection(GlobalVars.CestaDbSqlite, storeDateTimeAsTicks: true);     // v argumentu musí být True - jinak pri porovnavani Where(t=> t.DatumCas_od >=xxxxx) vraci ERROR

                    GlobalVars.CestaDbSqliteFoto = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SpediceFotoDB.sqlite");
                    GlobalVars.DatabazeFoto = new SQLite.SQLiteConnection(GlobalVars.CestaDbSqliteFoto, storeDateTimeAsTicks: true);     // v argumentu musí být True - jinak pri porovnavani Where(t=> t.DatumCas_od >=xxxxx) vraci ERROR
                }
                catch (Exception ex)
                {
                    // If a connection cannot be opened, nothing after this point can work, so the
                    // app shuts down and OnCreate returns before any timer or service starts.
                    Toast.MakeText(this, "CHYBA! Nepodařilo se vytvořit lokální databázi, není možné pokračovat, program bude ukončen!" + Environment.NewLine + ex.Message, ToastLength.Long).Show();
                    stahovani_nove_verze = true;
                    if (sluzbaKontrolaSpedice_isBound)
                    {
                        sluzbaKontrolaSpediceBinder.Service.Stahovani_nove_verze = true;
                    }
                    Konec_aplikace();
                    return;
                }

                // This must run before CreateTable below. If the first column of an existing
                // ZasilkaZbozi table is not ZboziID, the rows are deleted and the table is
                // dropped, so CreateTable rebuilds it with the current layout. A table that does
                // not exist yet gives no columns and is left alone.
                try // pokud tato uz existuje může se stát, že selže
                {
                    List<SQLite.SQLiteConnection.ColumnInfo> sloupceZasilkaZbozi_old = new List<SQLite.SQLiteConnection.ColumnInfo>();
                    lock (GlobalVars.CollisionLock)
                    {
                        sloupceZasilkaZbozi_old = GlobalVars.Databaze.GetTableInfo("ZasilkaZbozi");
                    }
                    if (sloupceZasilkaZbozi_old != null && sloupceZasilkaZbozi_old.Count > 0 && sloupceZasilkaZbozi_old[0].Name != null)
                    {
                        if (sloupceZasilkaZbozi_old[0].Name != "ZboziID")
                        {
                            lock (GlobalVars.CollisionLock)
                            {
                                GlobalVars.Databaze.DeleteAll<ZasilkaZbozi>();
                                GlobalVars.Databaze.DropTable<ZasilkaZbozi>();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is reported only when toasts are enabled. CreateTable still
                    // runs next.
                    if (GlobalVars.ZobrazovatToasty) // pokud se zobrazují všechny toasty
                    {
                        Funkce.ShowToast("CHYBA! Nepodařilo se vymazat tabulku ZBOŽÍ s původní strukturou v lokální databázi!" + Environment.NewLine + ex.Message, false);
                    }
                }

                try
                {
                    // CreateTable adds missing tables and is run on every start. The photo table
                    // is created in its own file through DatabazeFoto.
                    lock (GlobalVars.CollisionLock)
                    {

                        GlobalVars.Databaze.CreateTable<Zasilka>();
                        GlobalVars.Databaze.CreateTable<ZasilkaZbozi>();
                        GlobalVars.Databaze.CreateTable<ZasilkaZboziZmeneno>();
                        GlobalVars.Databaze.CreateTable<Transport>();
                        GlobalVars.Databaze.CreateTable<SoupiskyVzdalenosti>();
                        GlobalVars.Databaze.CreateTable<NeprovedeneAkce>();
                        GlobalVars.Databaze.CreateTable<ErrorLog>();
                        GlobalVars.Databaze.CreateTable<CSOB_uctenka_trida>();
                    }

                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.DatabazeFoto.CreateTable<ZasilkaFoto>();
                    }
                }
                catch (Exception ex)
                {
                    // A failure here shows a toast and calls Konec_aplikace.
                    Funkce.ShowToast("CHYBA! Nepodařilo se vytvořit tabulky v lokální databázi, není možné pokračovat, program bude ukončen!" + Environment.NewLine + ex.Message, false);
                    Konec_aplikace();
                    return;
                }

                // Each prune runs in its own try, so one failing table does not stop the others.
                // Retention periods: pending actions 7 days, error log 1 day, photos and shipment
                // data 60 days. Because dates are stored as ticks, each DateTime parameter
                // compares numerically with Datum_p.
                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.Databaze.Execute("Delete from NeprovedeneAkce where Datum_p<?", DateTime.Now.AddDays(-7));
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ErrorLogZapisZaznam(2, "Chyba výmazu sql dat NeprovedeneAkce: " + ex.Message);
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        // Photos are kept in the separate photo database, so they are pruned
                        // through DatabazeFoto, not Databaze.
                        GlobalVars.DatabazeFoto.Execute("Delete from ZasilkaFoto where Datum_p<?", DateTime.Now.AddDays(-60));
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ErrorLogZapisZaznam(2, "Chyba výmazu sql dat ZasilkaFoto: " + ex.Message);
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.Databaze.Execute("Delete from ErrorLog where Datum_p<?", DateTime.Now.AddDays(-1));
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ErrorLogZapisZaznam(2, "Chyba výmazu sql dat ErrorLog: " + ex.Message);
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.Databaze.Execute("Delete from SoupiskyVzdalenosti where Datum_p<?", DateTime.Now.AddDays(-60));
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ErrorLogZapisZaznam(2, "Chyba výmazu sql dat SoupiskyVzdalenosti: " + ex.Message);
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.Databaze.Execute("Delete from Transport where Datum_p<?", DateTime.Now.AddDays(-60));
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ErrorLogZapisZaznam(2, "Chyba výmazu sql dat Transport: " + ex.Message);
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.Databaze.Execute("Delete from Zasilka where Datum_p<?", DateTime.Now.AddDays(-60));
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ErrorLogZapisZaznam(2, "Chyba výmazu sql dat Zasilka: " + ex.Message);
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.Databaze.Execute("Delete from ZasilkaZbozi where Datum_p<?", DateTime.Now.AddDays(-60));
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ErrorLogZapisZaznam(2, "Chyba výmazu sql dat ZasilkaZbozi: " + ex.Message);
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.Databaze.Execute("Delete from ZasilkaZboziZmeneno where Datum_p<?", DateTime.Now.AddDays(-60));
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ErrorLogZapisZaznam(2, "Chyba výmazu sql dat ZasilkaZboziZmeneno: " + ex.Message);
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        // Unlike the other prunes, this one wraps Datum_p in coalesce, so rows
                        // without a date are also compared against the cutoff.
                        GlobalVars.Databaze.Execute("Delete from CSOB_uctenka_trida where coalesce(Datum_p, current_date-60)<?", DateTime.Now.AddDays(-60));
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ErrorLogZapisZaznam(2, "Chyba výmazu sql dat CSOB_uctenka_trida: " + ex.Message);
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {   // FotoOdeslanoWWW_status 2 se vrací na 0 (pokud se program vypnul uprostřed odesílání www)
                        // This reset happens before the timers and the service are started, so no
                        // sender is running yet while status 2 rows are set back to 0.
                        GlobalVars.DatabazeFoto.Execute("Update ZasilkaFoto set FotoOdeslanoWWW_status=0 where FotoOdeslanoWWW_status=2", new object[0]);
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ErrorLogZapisZaznam(2, "Chyba update FotoOdeslanoWWW_status=0 where FotoOdeslanoWWW_status=2: " + ex.Message);
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        // The current highest IDs are loaded once here. If a query throws, the
                        // value falls back to 0.
                        GlobalVars.MaxIdTransport = GlobalVars.Databaze.ExecuteScalar<int>("Select max(TransportID) AS TransportID From Transport");
                    }
                }
                catch
                {
                    GlobalVars.MaxIdTransport = 0;
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.MaxIdZasilka = GlobalVars.Databaze.ExecuteScalar<int>("Select max(ZasilkaID) AS ZasilkaID From Zasilka");
                    }
                }
                catch
                {
                    GlobalVars.MaxIdZasilka = 0;
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.MaxIdZbozi = GlobalVars.Databaze.ExecuteScalar<int>("Select max(ZboziID) AS ZboziID From ZasilkaZbozi");
                    }
                }
                catch
                {
                    GlobalVars.MaxIdZbozi = 0;
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.MaxIdZboziZmeneno = GlobalVars.Databaze.ExecuteScalar<int>("Select max(ZboziID) AS ZboziID From ZasilkaZboziZmeneno");
                    }
                }
                catch
                {
                    GlobalVars.MaxIdZboziZmeneno = 0;
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.MaxIdNeprovedeneAkce = GlobalVars.Databaze.ExecuteScalar<int>("Select max(Id) From NeprovedeneAkce");
                    }
                }
                catch
                {
                    GlobalVars.MaxIdNeprovedeneAkce = 0;
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        GlobalVars.MaxIdErrorLog = GlobalVars.Databaze.ExecuteScalar<int>("Select max(Id) From ErrorLog order by Datum_p desc");
                    }
                }
                catch
                {
                    GlobalVars.MaxIdErrorLog = 0;
                }

                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        // The photo ID comes from the photo database file, not from the main one.
                        GlobalVars.MaxIdZasilkaFoto = GlobalVars.DatabazeFoto.ExecuteScalar<int>("Select max(Id) From ZasilkaFoto");
                    }
                }
                catch
                {
                    GlobalVars.MaxIdZasilkaFoto = 0;
                }

                #endregion

                #region Načtení číslo verze + info logfile

                try
                {
                    PackageManager manager = this.PackageManager;
                    PackageInfo info = manager.GetPackageInfo(this.PackageName, 0);
                    // The long version code is cast to int. If the package info cannot be read,
                    // 9999 and a fixed name are used, and the start banner shows those values.
                    GlobalVars.VerzeCislo = (int)Android.Support.V4.Content.PM.PackageInfoCompat.GetLongVersionCode(info);
                    GlobalVars.VerzeNazev = info.VersionName;
                }
                catch (Exception ex)
                {
                    Funkce.ShowToast("Chyba! Nepovedlo se načíst číslo verze!" + Environment.NewLine + ex.Message, false);
                    Funkce.ErrorLogZapisZaznam(1, "Chyba! Nepovedlo se načíst číslo verze: " + ex.Message);
                    GlobalVars.VerzeCislo = 9999;
                    GlobalVars.VerzeNazev = "neznámá verze";
                }

                // These type 0 banner lines mark the start of a new run in the local error log,
                // ahead of the version and device details.
                Funkce.ErrorLogZapisZaznam(0, ">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>" + Environment.NewLine);
                Funkce.ErrorLogZapisZaznam(0, "================================");
                Funkce.ErrorLogZapisZaznam(0, "=========START PROGRAMU=========");

                #region Get the ANDROID_ID (Settings.Secure.ANDROID_ID) = jednoznačné ID zařízení

                try
                {
                    // If reading ANDROID_ID fails, the error is ignored and ID_zarizeni_string
                    // keeps its previous value. The log line below shows that value.
                    GlobalVars.ID_zarizeni_string = Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
                }
                catch
                {
                }

                #endregion

                // Version, device ID, Android release and device model are logged as type 3
                // entries, the same type that is used for a low battery further down.
                Funkce.ErrorLogZapisZaznam(3, "--- start programu verze: " + GlobalVars.VerzeNazev + " beta " + GlobalVars.BetaverzeCislo + " z " + GlobalVars.VerzeDatum + " ---");
                Funkce.ErrorLogZapisZaznam(3, "--- ID zařízeni: " + GlobalVars.ID_zarizeni_string + " ---");

                Funkce.ErrorLogZapisZaznam(3, "--- verze androidu - Release: '" + Build.VERSION.Release + "', SDK: '" + Build.VERSION.SdkInt + "' Codename: " + Build.VERSION.Codename);
                Funkce.ErrorLogZapisZaznam(3, "--- zařízení Značka: '" + (Build.Brand ?? Build.Manufacturer ?? "") + "', Model: '" + Build.Model + "', Produkt: '" + Build.Product + "' (" + Build.Display + ")");

                // Example: at 35 % the entry becomes type 3; at 80 %, or at 0 or below, it stays
                // type 0.
                int Baterie_DejProcentoNabiti_intVal = Baterie_DejProcentoNabiti();
                int TypZaznamu_Baterie = 0;
                if ((Baterie_DejProcentoNabiti_intVal > 0) && (Baterie_DejProcentoNabiti_intVal <= 50))
                {
                    TypZaznamu_Baterie = 3; // úroveň baterie při spuštění je malá - zaznamenáme do ERROR logu a odešleme na server
                }
                Funkce.ErrorLogZapisZaznam(TypZaznamu_Baterie, "Baterie úroveň nabití při spuštění: " + Baterie_DejProcentoNabiti_intVal + " %");

                // The brand and manufacturer strings are compared in upper case, so any mix of
                // letter case matches. Only matching devices get the ZebraSkener and
                // ZebraDatawedge objects.
                if (Build.Brand.ToUpper().Contains("ZEBRA") || Build.Manufacturer.ToUpper().Contains("ZEBRA")) // zjisti, zda telefon patří firmě Zebra - pokud ano vytvoř třídu ZebraSkenner
                {
                    zebra_sken_trida = new ZebraSkener(this); // vytvoř třídu ZEBRA skeneru

                    _ = new ZebraDatawedge(this, false); // 1x spuštěno pro zjištění aktuálních profilů v zebře - pokud toto nevolám - nejde skener zebra!
                }
                #endregion

                #region Timery

                Funkce.WWW_adresa_VELRALOR_https_http_otestujNastav(); // musí se spustit před spuštěním timerů, které mohou volat posílání ERROR logu přes API...

                // All these are System.Timers.Timer objects. Their Elapsed handlers run on
                // thread-pool threads, not on the UI thread, so any UI work in them has to be sent
                // back to the UI thread. AutoReset true makes each timer repeat until it is
                // stopped. Intervals are in milliseconds.
                GlobalVars.TimerMainActivity = new System.Timers.Timer
                {
                    Interval = 10379,
                    AutoReset = true,
                    Enabled = true,
                };

                GlobalVars.TimerMainActivity.Elapsed += TimerMainActivity_Elapsed;



                // Enabled = true in the initializer already starts this timer. The later Start and
                // Enabled calls leave it running.
                GlobalVars.timerKontrolaFungovani = new System.Timers.Timer
                {
                    Interval = 107777,
                    AutoReset = true,
                    Enabled = true,
                };
                GlobalVars.timerKontrolaFungovani.Elapsed += TimerKontrolaFungovani_Elapsed;
                GlobalVars.timerKontrolaFungovani.Start();
                GlobalVars.timerKontrolaFungovani.Enabled = true;


                // The odometer photo timer fires every 30 s from startup.
                GlobalVars.timerTachometrFoto = new System.Timers.Timer
                {
                    Interval = 30000,
                    AutoReset = true,
                    Enabled = true,
                };
                GlobalVars.timerTachometrFoto.Elapsed += TimerTachometrFoto_Elapsed;
                GlobalVars.timerTachometrFoto.Start();
                GlobalVars.timerTachometrFoto.Enabled = true;


                // ----------------------------------------------------------------
                // WakelockTimer
                // ----------------------------------------------------------------
                GlobalVars.TimerWakelockMainActivity = new System.Timers.Timer
                {
                    Interval = 5 * 1000,
                    AutoReset = true,
                    Enabled = false,      // default vypnuto
                };
                GlobalVars.TimerWakelockMainActivity.Elapsed += TimerWakelockMainActivity_Elapsed;
                GlobalVars.TimerWakelockMainActivity.Enabled = false;

                #endregion

                #region Poznámky k wakelock power manageru

                // Each supported wake-lock level from 1 to 3 is written to the log. The catch
                // ignores devices where the query throws.
                try
                {

                    if (power_manager.IsWakeLockLevelSupported(3))
                    {
                        Funkce.ErrorLogZapisZaznam(0, "Zařízení má IsWakeLockLevelSupported(3)");
                    }
                    if (power_manager.IsWakeLockLevelSupported(2))
                    {
                        Funkce.ErrorLogZapisZaznam(0, "Zařízení má IsWakeLockLevelSupported(2)");
                    }
                    if (power_manager.IsWakeLockLevelSupported(1))
                    {
                        Funkce.ErrorLogZapisZaznam(0, "Zařízení má IsWakeLockLevelSupported(1)");
                    }
                }
                catch { } // pokud by verze nepodporovala IsWakeLockLevelSupported

                #endregion

                #region První spuštění -přihlášení řidiče
                // Any missing login part forces a new login: the flag, the username, the surname,
                // the centre, a branch of 0 or less, a global ID of 0 or less, or a last login
                // more than 10 hours ago. Example: a login 11 hours old opens the dialog even if
                // every other value is set.
                if (!GlobalVars.PrihlaseniRidiceOK || GlobalVars.UsernameRidic == "" || GlobalVars.PrijmeniRidic == "" || GlobalVars.Stredisko_velralor == "" || GlobalVars.PobockaAktualni <= 0 || GlobalVars.IdGlobalRidice <= 0 || (DateTime.Now - GlobalVars.PosledniPrihlaseniRidiceDatum).TotalHours > 10)
                {
                    GlobalVars.PrihlaseniRidiceOK = false; // aby bylo možné znovu se přihlásit
                    PrihlaseniRidice_dialogFragment();
                }
                else
                {
                    // The new-version check runs only after a valid saved login. When the login
                    // dialog is shown instead, it is skipped here.
                    NovaVerzeProgramuDetekce(false);
                }
                #endregion

                #region ListView - nastavení naplnění daty...

                // The adapter is connected only now, after the list objects exist and the login
                // decision is made. Tapping or long-pressing a shipment goes to the two item
                // handlers.
                zasilkaAdapter = new ListViewAdapterZasilka(this, zasilkyListAktualni);
                listViewZasilky.Adapter = zasilkaAdapter;
                listViewZasilky.ItemClick += ListviewZasilka_ItemClick;
                listViewZasilky.ItemLongClick += ListviewZasilka_ItemLongClick;

                #endregion

                #region Načíst naposledy nastavenou soupisku a nastavit aktuální soupisku

                // If the saved list date is missing, the default is now, so the age is 0 days and
                // no question is asked. If the date cannot be parsed, DateTime.MinValue is used,
                // which is always 1 day or older.
                DateTime.TryParse(Funkce.Shared_preferences_string_nacist("aktualni_soupiska_datum_posledniho_nastaveni", DateTime.Now.ToString("R"), this), out DateTime _aktualni_soupiska_datum_posledniho_nastaveni);
                GlobalVars.Aktualni_soupiska_datum_posledniho_nastaveni = _aktualni_soupiska_datum_posledniho_nastaveni;

                // The list question is asked only for a logged-in driver whose list was set at
                // least 1 day ago. For a newer list the saved one is kept silently. When the
                // driver is not logged in, neither branch runs.
                if (((DateTime.Now - _aktualni_soupiska_datum_posledniho_nastaveni).TotalDays >= 1) && GlobalVars.PrihlaseniRidiceOK)
                {
                    string SPS_PD = Funkce.Shared_preferences_string_nacist("aktualni_soupiska_PD", "", this);
                    string SPS_Mesic = Funkce.Shared_preferences_int_nacist("aktualni_soupiska_mesic", 0, this).ToString();
                    string SPS_Cislo = Funkce.Shared_preferences_int_nacist("aktualni_soupiska_cislo", 0, this).ToString();
                    // A saved list counts as complete only if the PD text is not empty and the
                    // month and number are both above 0. Otherwise the driver goes straight to
                    // choosing a new list.
                    if (((SPS_PD != "") && (Funkce.Shared_preferences_int_nacist("aktualni_soupiska_mesic", 0, this) > 0) && (Funkce.Shared_preferences_int_nacist("aktualni_soupiska_cislo", 0, this) > 0)))
                    {
                        // Existuje uložená soupiska - ideme se zeptat, zda chceme založit novou, nebo používat stávající, která je nastavena v programu
                        new AlertDialog.Builder(this).SetTitle("Výběr soupisky").SetMessage("Aktuálně máte nastavenu soupisku: " + Environment.NewLine + SPS_PD + "/" + SPS_Mesic + "/" + SPS_Cislo + Environment.NewLine + "Chcete soupisku ponechat, nebo nastavit novou?").SetPositiveButton("PONECHAT", (senderAlert, args) =>
                        {
                            Ponechat_dosavadni_soupisku_z_sharedPreferences();
                        }).SetNegativeButton("NOVOU", (senderAlert, args) =>
                        {
                            SoupiskaNastavitAktualni_dialogFragment();
                        }).Show();

                    }
                    else
                    {
                        SoupiskaNastavitAktualni_dialogFragment();
                    }
                }
                else if (GlobalVars.PrihlaseniRidiceOK)
                {
                    Ponechat_dosavadni_soupisku_z_sharedPreferences();
                }

                #endregion

                #region GPS vzdálenost ujeto dnes načíst z databáze

                // The distance is loaded for whatever Aktualni_soupiska_TransportID holds at this
                // moment. The dialogs above return at once, so a list chosen in them is not yet
                // reflected here.
                GlobalVars.GpsVzdalenostKmCelkem = Funkce.GPSVzdalenostKmSoupiska_nacist(GlobalVars.Aktualni_soupiska_TransportID);

                // An empty argument is passed, leaving ToolbarHlavniMenu_subtitle_nastavit to
                // build the subtitle from its own state.
                ToolbarHlavniMenu_subtitle_nastavit("");

                #endregion

                #region telefonní číslo

                // The phone number from VlastniTelefonniCislo_Detekce is compared with the marker
                // text "chyba detekce". A match is logged as a type 1 error; any other value is
                // logged and shown only when toasts are enabled.
                if (GlobalVars.Telefonni_cislo_vlastni == "chyba detekce")
                {
                    Funkce.ErrorLogZapisZaznam(1, "Chyba detekce vlastního telefonního čísla");
                    Funkce.ShowToast("Chyba detekce vlastního telefonního čísla!", false);
                }
                else
                {
                    Funkce.ErrorLogZapisZaznam(0, "Detekováno vlastní telefonní číslo: " + GlobalVars.Telefonni_cislo_vlastni);
                    if (GlobalVars.ZobrazovatToasty) // pokud se zobrazují všechny toasty
                    {
                        Funkce.ShowToast("Detekováno vlastní telefonní číslo: " + GlobalVars.Telefonni_cislo_vlastni, false);
                    }
                }

                #endregion

                #region První spuštění programu - výzva NASTAVENÍ ÚSPORY ENERGIE

                // This prompt uses the value read at startup. The preference set to 1 just below
                // does not change GlobalVars.ProgramPrvniSpusteni, so both first-run blocks still
                // run on the first start. The OK button opens the system list of
                // battery-optimisation settings.
                if ((GlobalVars.ProgramPrvniSpusteni == 0) && ((int)Build.VERSION.SdkInt >= 23))
                {
                    try
                    {
                        new AlertDialog.Builder(this).SetTitle("NASTAVENÍ ÚSPORY ENERGIE Spedice").SetMessage("V systémovém nastavení 'Baterie' nastavte ve 'Spouštění aplikací' ruční spravování programu Spedice řidič a umožněte spouštění na pozadí...").SetPositiveButton("OK", (senderAlert, args) =>
                        {
                            Intent intent = new Intent();
                            intent.SetAction("android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS");
                            StartActivity(intent);
                        }).Show();
                    }
                    catch (Exception ex)
                    {
                        Funkce.ShowToast("Chyba při otevírání systémového nastavení!" + Environment.NewLine + ex.Message, false);
                        Funkce.ErrorLogZapisZaznam(1, "Chyba při otevírání systémového nastavení!" + Environment.NewLine + ex.Message);
                    }
                }

                #endregion

                #region Při prvním spuštění programu vytvořit zástupce

                // The flag is saved before the shortcut is created, so even if AddShortcut fails,
                // the shortcut and the power prompt are not offered again on later starts.
                if (GlobalVars.ProgramPrvniSpusteni == 0)
                {
                    Funkce.Shared_preferences_int_ulozit("ProgramPrvniSpusteni", 1, this);
                    AddShortcut(); // Add shortcut to the desktop for the application
                }

                #endregion

                #region IsIgnoringBatteryOptimizations - Zjištění, zda je povolen režim na pozadí pro Doze

                // This only logs an existing exemption. It does not request one; the request was
                // made near the top.
                if ((int)Build.VERSION.SdkInt >= 23) //M)
                {
                    if (power_manager.IsIgnoringBatteryOptimizations(PackageName))
                    {
                        Funkce.ErrorLogZapisZaznam(0, "Zařízení má IsIgnoringBatteryOptimizations True");
                    }
                }

                #endregion

                #region Služba starna Kontrola Spedice

                // The background service is started and bound only after the database, timers and
                // preferences are ready, because it uses the same shared state.
                SluzbaStartBind();

                #endregion

                #region Funkce.OnWebovaAkceGPS_Odeslano - když se odešlou data "WebovaAkce_GPS" na server

                // This subscribes to a static event, so Funkce can call back into this activity
                // when the GPS data has been sent.
                Funkce.OnWebovaAkceGPS_Odeslano += Event_OnWebovaAkceGPS_Odeslano;

                #endregion

                #region Při změně aktualizačně nastavení v mém programu = zobrazit hlášení o změně...

                // When the update-info flag is set, the about screen is opened over this activity.
                // From API 24 the user is also asked to close the app, and OK calls
                // Konec_aplikace.
                if (GlobalVars.ZobrazitAktualizaceProgramu)
                {
                    O_Programu.KonecAplikaceMainActivity += O_Programu_KonecAplikaceMainActivity;

                    StartActivity(typeof(O_Programu));

                    // od Android SDK 24 a vyšší musí být program nejprve vypnut
                    if ((int)Build.VERSION.SdkInt >= 24)
                    {
                        new AlertDialog.Builder(this).SetTitle("RESTARTUJTE PROGRAM").SetMessage("Program je třeba vypnout a zapnout, tato verze androidu se chová podivně, pokud je program spuštěn instalátorem... :-)").SetPositiveButton("OK ukončit", (senderAlert, args) =>
                        {
                            Konec_aplikace();
                        }).Show();
                    }
                }

                #endregion

                #region EVENTY

                // These static events from other screens and from the service call back into this
                // activity. They include goods-change photos, alert dialogs, payment delivery
                // marking, bringing the activity to the front and GPS time warnings.
                ZmenaZbozi.FoceniZmenyZbozi += ZmenaZbozi_FoceniZmenyZbozi_Event;

                Funkce.AlertDialogMainActivity += Funkce_AlertDialogMainActivity;

                CSOBActivity.EventCsobActivity_nastavitDoruceniZasilkyListAktualni += CSOBActivity_nastavitDorucenouZasilkuListAktualni;
                CSOBActivity.EventCsobActivity_nastavitMainAcitivity_doPopredi += EventActivity_nastavitMainAcitivity_doPopredi;

                SluzbaKontrolaSpedice.EventSluzbaKontrolaCasuGPS += SluzbaKontrolaSpedice_EventSluzbaKontrolaCasuGPS;

                // The connection test runs on a thread-pool task, so a slow network does not block
                // OnCreate or the UI thread.
                Task.Run(() =>
               {
                   InternetovePripojeniTest(false, "https://www.google.cz");
               });

                // The device clock is checked against network time after everything else is set
                // up.
                DatumCasNetworkTimeNTP_kontrolaLocaltime();

                #endregion

            }
            catch (Exception ex)
            {
                // Any exception not handled above ends up here. The activity stays open with
                // whatever setup had finished, and a toast and a dialog tell the user to restart
                // the program or the phone.
                Funkce.ShowToast("CHYBA tvorby hlavního formuláře programu!" + Environment.NewLine + ex.Message, false);
                new AlertDialog.Builder(this).SetTitle("CHYBA SPUŠTĚNÍ!").SetMessage("Došlo k chybě při tvorbě hlavního formuláře programu! Zkuste program či následně telefon zrestartovat..." + Environment.NewLine + ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                {
                }).Show();
            }
        }
        #endregion

    }
}
