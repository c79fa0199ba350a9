/*
 * Runs as a sticky foreground Android service that, on a timer of just over one minute, starts
 * background work to upload queued records, probe internet access and, once the app has been
 * marked as ended, stop itself and kill the process. Location updates from the fused provider feed
 * GpsAkce. GpsAkce stores the last position, compares the GPS clock with the device clock every
 * 719 positions, and adds driven distance, measured from a moving circle centre, into GlobalVars
 * and the SQLite database. State is shared through static GlobalVars fields, one static SQLite
 * connection guarded by GlobalVars.CollisionLock, and shared preferences. OnCreate opens the
 * database and creates the timer, and OnStartCommand then sets the power manager and re-enables
 * the timer. OnDestroy schedules a restart alarm unless the shutdown was intended.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Util;
using Android.Widget;
using Android.Support.V4;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Gms.Common;
using Android.Gms.Location;
using SQLite;

#endregion
namespace Spedice
{
    /// <summary>
    /// Registers the class as an Android service in the generated manifest; it has to be started
    /// through OnStartCommand before the power manager is set, and it can also be bound through
    /// OnBind.
    /// </summary>
    [Service]
    public class SluzbaKontrolaSpedice : Service
    {
        /// <summary>
        /// Number of implausible positions in a row needed before the circle centre is moved; it
        /// grows by one after each move and is never reset, so the first move needs 10, the next
        /// 11, and so on for the life of this instance.
        /// </summary>
        int DistanceNesmyslnaLimit = 10;//Podíváme se 10x zda nám chodí GPS nesmyslná vzdálenost od středu kruhu, pokud ano, nastavíme nový střed kruhu

        // Constants
        public const int SERVICE_RUNNING_NOTIFICATION_ID = 11011;

        // Fields
        bool isStarted_OnStartCommand = false;
        /// <summary>
        /// Channel id used both to create the channel and to build the foreground notification on
        /// Android 8+, so the two always refer to the same channel.
        /// </summary>
        readonly static string SERVICE_CHANNEL_ID = "sluzba_spedice_ridic_notifikace";
        /// <summary>
        /// Static switch for debug toasts, refreshed from shared preferences on every start and
        /// every timer tick; the static helpers read it as well.
        /// </summary>
        static bool ZobrazovatToasty = false;
        /// <summary>
        /// Enables extra log records and toasts for ticks, positions and connection tests;
        /// refreshed from the LogovatTimery preference together with the toast switch.
        /// </summary>
        static bool LogovatTimery = false;
        /// <summary>
        /// Obtained in OnStartCommand and read on each timer tick, where it is used only to log the
        /// interactive, idle and power-save states.
        /// </summary>
        PowerManager power_manager = null;
        /// <summary>
        /// Raises TimerSluzbaKontrolaSpedice_Elapsed on a thread-pool thread about every 60 039 ms;
        /// UkonceniSluzebSluzby_PredKill disables it and sets it to null.
        /// </summary>
        internal System.Timers.Timer timerSluzbaSpedice = null;
        /// <summary>
        /// While true, the tick sends nothing and skips the self-kill path, and OnDestroy sets no
        /// restart alarm, so installing an update is not interrupted.
        /// </summary>
        internal bool Stahovani_nove_verze { get; set; } = false;
        /// <summary>
        /// Binder handed to clients by OnBind; created on demand, cleared in OnUnbind and before
        /// the process is killed.
        /// </summary>
        internal IBinder BinderSluzby { get; private set; } = null;
        /// <summary>
        /// Text collected across positions while GlobalVars.LogovatTimery is on; the whole
        /// collected string is written to the error log after each accepted distance segment.
        /// </summary>
        static string gps_souradnice_zasebou = "";


        #region GPS

        /// <summary>
        /// Created the first time GPS is started and reused by later restarts; set to null before
        /// the process is killed.
        /// </summary>
        FusedLocationProviderClient fusedLocationProviderClient = null;
        /// <summary>
        /// Receives the location updates; the same instance is passed to
        /// RemoveLocationUpdatesAsync, because updates are removed per callback object.
        /// </summary>
        LocationCallback locationCallback = null;
        /// <summary>
        /// Built once, so its intervals are taken from GlobalVars.GPS_interval_ms at that moment; a
        /// later change of that value has no effect until the request is rebuilt.
        /// </summary>
        LocationRequest locationRequest = null;

        /// <summary>
        /// Set only after RequestLocationUpdatesAsync completes and cleared only after removal
        /// completes; Gps_zapnout_fusedLocationProvider checks it to avoid registering twice.
        /// </summary>
        bool isRequestingLocationUpdates = false;
        /// <summary>
        /// Counts GpsAkce calls in a cycle from 1 to 719; the clock check runs when it equals 36,
        /// so on the 36th position and then once every 719 positions.
        /// </summary>
        int prubeh_kontroly_casu_pocitadlo = 0;
        /// <summary>
        /// Událost pro oznámení o rozdílu času GPS a času v zařízení (více než 10 minut, nebo čas GPS napřed o více než 5 minut)
        /// </summary>
        internal static event EventHandler<KontrolaCasuGPS> EventSluzbaKontrolaCasuGPS;

        #endregion

        #region Databáze lokální, název tabulky = NazevTridyDB, cesta = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
        /// <summary>
        /// One static connection used by the lifecycle methods, the static helpers and the error
        /// log; the second constructor argument true makes SQLite-net store DateTime values as
        /// ticks.
        /// </summary>
        static SQLiteConnection Databaze = null;
        #endregion


        // Methods
        public override void OnCreate()
        {
            // 1 - When the service is first created, OnCreate is called
            try
            {
                // The lock object has to exist before the database is used, because every SQLite
                // access in this class locks on it.
                if (GlobalVars.CollisionLock == null) { GlobalVars.CollisionLock = new object(); }//Uzamykací objekt pro databázi v rámci celé aplikace - aktivita, fragmenty a všechny databázové akce z fragmnetů a aktitit
                //Načtení databáze
                Databaze = new SQLiteConnection(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "SpediceDB.sqlite"), true);
                // Runs after the connection is opened and before the first ErrorLogZapisZaznam
                // call, so the first record already gets an id below the lowest one in the table.
                NactiNastavMinIdErrorLogu();
                if (ZobrazovatToasty)
                {
                    ShowToast("SLUŽBA oncreate...");
                }
                // Written even when toasts are off, so every service creation leaves a record in
                // the local log.
                ErrorLogZapisZaznam(0, "SLUŽBA oncreate");



                //Zapnu GPS podle nastavení
                if (GlobalVars.opravneni_gps_udeleno) { Gps_zapnout_fusedLocationProvider(); }

                // Only the first OnCreate of an instance creates the timer; it starts enabled at
                // once, and OnStartCommand later sets the interval again and re-enables it.
                if (timerSluzbaSpedice == null)
                {
                    timerSluzbaSpedice = new System.Timers.Timer { Interval = 1000 * 60 * 1 + 39L/*Každou minutu plus 39 msek (kvůli rozprostření v čase zátěže při asynchronním volání GPS a FTP)*/, AutoReset = true/*stále se opakuje*/, Enabled = true/*po nainicializaci se spustí*/ };
                }
                // Removing the handler before adding it keeps exactly one subscription if this
                // code runs on an existing timer; removing a handler that was never added does
                // nothing.
                try { timerSluzbaSpedice.Elapsed -= TimerSluzbaKontrolaSpedice_Elapsed; } catch { }
                timerSluzbaSpedice.Elapsed += TimerSluzbaKontrolaSpedice_Elapsed;
            }
            catch (Exception ex)
            {
                // Errors here are both shown and logged, and the catch lets base.OnCreate still
                // run, so Android's lifecycle call completes.
                ShowToast("Chyba " + this.GetType().Name + " OnCreate!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(1, "Chyba " + this.GetType().Name + " OnCreate!" + System.Environment.NewLine + ex.Message);
            }
            
            base.OnCreate();
        }//public override void OnCreate()

        /// <summary>
        /// Work for one tick: refresh the settings, log the power state, start uploads, check for
        /// an intended shutdown and restart GPS if it has gone quiet. Every background piece is
        /// started and not awaited, so the method returns quickly, and a slow upload can still be
        /// running at the next tick.
        /// </summary>
        private void ProvedSluzbyTimeru()
        {
            try
            {
                // Runs at the same time as the rest of this tick, so the toast and logging
                // switches used below are still the values from before the refresh.
                new System.Threading.Thread(() => { Nastavit_pravzate_promenne(); }).Start();//Ve vlákně - aby aplikace neblokovala

                if (ZobrazovatToasty) { ShowToast("Timer služby Spedice řidič ELAPSED"); }
                if (LogovatTimery) { ErrorLogZapisZaznam(3, "Timer služby Spedice řidič ELAPSED..."); }


                //Kontrola Interactive, IdleMode a PowerSaveMode
                if ((int)Android.OS.Build.VERSION.SdkInt >= Build.VERSION_CODES.KitkatWatch)//API 20
                {
                    // Logging only; none of the three power checks changes what the tick does.
                    if (power_manager.IsInteractive)
                    {
                        ErrorLogZapisZaznam(0, "Zařízení je v Interactive Mode");
                    }
                }
                // The idle (Doze) query exists only from API 23, hence the version guard.
                if ((int)Android.OS.Build.VERSION.SdkInt >= Build.VERSION_CODES.M)//API 23
                {
                    //ANDROID M / API 23
                    //  - Doze mode

                    //Pokud je tohle zapnuto, jsou přerušena síťová spojení
                    if (power_manager.IsDeviceIdleMode)
                    {
                        ErrorLogZapisZaznam(0, "Zařízení je v IdleMode při odesílání GPS dat");
                    }
                }
                // The power-save query exists from API 21, hence the version guard.
                if ((int)Android.OS.Build.VERSION.SdkInt >= Build.VERSION_CODES.Lollipop)//Lollipop = 21
                {
                    //Pokud je tohle zapnuto, jsou přerušena síťová spojení
                    if (power_manager.IsPowerSaveMode)
                    {
                        ErrorLogZapisZaznam(0, "Zařízení je v PowereSaveMode při odesílání GPS dat");
                    }
                }


                // During an update download both the connectivity probe and all uploads are
                // skipped.
                if (!Stahovani_nove_verze)
                {
                    //zda jsou dostupné internetové služby - ping google
                    Task task_InternetovePripojeniTest = Task.Run(() => { InternetovePripojeniTest(false); });

                    //Neodesílat data, pokud aktivita má otevřený log
                    if (!GlobalVars.Aktualne_mam_otevreny_log_neodesilat)
                    {
                        //Odesílání GPS polohy
                        new System.Threading.Thread(() => { Funkce.NeprovedeneAkceGPS_NactiOdesli(); }).Start();//Spustím na pozadí vlákno - načte a odešle neodeslané záznamy z databáze
                        // Photo records go on their own thread, so a slow photo upload does not
                        // hold up the position records started just above.
                        new System.Threading.Thread(() => { Funkce.NeprovedeneAkceFOTO_NactiOdesli(); }).Start();
                        //Odešle nasbíraný error log
                        new System.Threading.Thread(() => { Funkce.Proved_webovou_akci_ErrorLog(); }).Start();

                        //Odešle data o změně zboží
                        if (!GlobalVars.Aktualne_menim_zbozi_neodesilat)
                        {
                            // Skipped while the goods-change screen is editing, so records still
                            // being changed are not sent half-finished.
                            new System.Threading.Thread(() => { Funkce.Proved_webovou_akci_GoodsChange(); }).Start();
                        }

                        //Odešle uctenky, které se z nějakého důvodu nepodařilo odeslat z aktivity SpedFormCSOB
                        Task task_Proved_webovouAkci_CSOB_uctenky = Task.Run(() => { Funkce.Proved_webovou_akci_CSOB_uctenky(); });
                        if (ZobrazovatToasty) { ShowToast("Odesílání GPS dat...", true); }
                    }
                    else
                    {
                        // Logged so the local log shows why this minute sent nothing.
                        ErrorLogZapisZaznam(0, "NEODESÍLÁM DATA - mám otevřený log");
                    }
                }// if(!Stahovani_nove_verze)
                else
                {
                    ErrorLogZapisZaznam(0, "Ukončení programu za účelem instalace nové verze programu...");
                }


                // Read fresh on every tick, so the service notices that the app was ended within
                // about a minute.
                bool Program_Spedice_Ridic_ukoncen = Shared_preferences_bool_nacist("ProgramSpediceRidicUkoncen", false, this);
                // Shutdown path: the service stops its timer, GPS and foreground state, waits 20
                // seconds, then kills the whole process. If OnDestroy runs first, it reads the
                // same flag and sets no restart alarm. The path is skipped during an update
                // download.
                if (Program_Spedice_Ridic_ukoncen && !Stahovani_nove_verze)
                {
                    ErrorLogZapisZaznam(0, "Kill v rámci služby po ukončení programu.");
                    Task task_koncksluzby = Task.Run(() =>
                    {
                        UkonceniSluzebSluzby_PredKill();
                        //GPS se vypíná asynchronně - musím počkat, aby mohlo být dokončeno
                        Task.Delay(20000).Wait();//Počkám 20 sekund
                    }).ContinueWith((task) =>
                    {
                        // ContinueWith has no condition here, so the process is killed after the
                        // delay even when the shutdown task failed.
                        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());//MyPid= PID aktuální android aplikace
                    });//Killnu-li aplikaci hned, neukončí se služby (GPS atd.)... proto čekám 20 sekund, pak se app killne
                }
                // Watchdog: if no position has been handled for more than five minutes, the
                // location request is removed and registered again. For example, a last position
                // at 10:00 and a tick at 10:06 give 6 minutes, which triggers the restart.
                if (!Program_Spedice_Ridic_ukoncen && !Stahovani_nove_verze)
                {
                    //opětovná kontrola obnovení požadavků o aktualizaci gps polohy v případě, že neproběhla (občas se to stane - Nexus 5 / Android 6.0)
                    if ((DateTime.Now - GlobalVars.GpsDatumCasPosledniAktualizace).TotalMinutes > 5)
                    {
                        GPSrestartRequestLocationUpdates();
                    }
                }

            }
            catch (Exception ex)
            {
                ShowToast("Chyba " + this.GetType().Name + " ProvedSluzbyTimeru!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(1, "Chyba " + this.GetType().Name + " ProvedSluzbyTimeru!" + System.Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Called by System.Timers on a thread-pool thread. Setting Interval on an enabled timer
        /// restarts its countdown, so the next tick comes a full interval after this one starts.
        /// </summary>
        private void TimerSluzbaKontrolaSpedice_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                timerSluzbaSpedice.Interval = 1000 * 60 * 1 + 39L;
                ProvedSluzbyTimeru();
            }
            catch (Exception ex)
            {
                ShowToast("Chyba " + this.GetType().Name + " TimerSluzbaKontrolaSpedice_Elapsed!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(1, "Chyba " + this.GetType().Name + " TimerSluzbaKontrolaSpedice_Elapsed!" + System.Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Reads the two debug switches from the default shared preferences; a read that throws
        /// leaves the switch false.
        /// </summary>
        private void Nastavit_pravzate_promenne()
        {
            try
            {
                LogovatTimery = SluzbaKontrolaSpedice.Shared_preferences_bool_nacist("LogovatTimery", false, this);
                ZobrazovatToasty = SluzbaKontrolaSpedice.Shared_preferences_bool_nacist("zobrazovat_toasty", false, this);
            }
            catch (Exception ex) { ShowToast("CHYBA SLUŽBY NASTAVENÍ PŘEVZATÝCH PROMĚNNÝCH: " + System.Environment.NewLine + ex.Message); ErrorLogZapisZaznam(1, "CHYBA SLUŽBY NASTAVENÍ PŘEVZATÝCH PROMĚNNÝCH: " + ex.Message); }
        }

        /// <summary>
        /// Runs on every StartService call, including a sticky restart with a null intent; the
        /// intent is never read, so both cases are handled alike.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                // Reloads the error-log id in case it was still 0 after OnCreate, for example
                // because the query failed then.
                NactiNastavMinIdErrorLogu();
                //----------------------------------------------------
                // 2 - Each time the client explicitly starts the service by calling StartService OnStartCommand is called
                // 2a - Handle starting / restaring the service
                //Nastavit převzaté proměnné
                Nastavit_pravzate_promenne();

                // The foreground notification is posted on every start; the fixed id makes each
                // post replace the previous one instead of adding another.
                RegisterForService_Notification();

                if (power_manager == null)
                {
                    power_manager = (PowerManager)GetSystemService(Context.PowerService);
                }

                // Only tells first and repeated starts apart in the log; both paths go on to set
                // up the timer.
                if (!(isStarted_OnStartCommand))
                {
                    if (ZobrazovatToasty) { ShowToast("SLUŽBA OnStartCommand - starting"); }
                    ErrorLogZapisZaznam(0, "SLUŽBA OnStartCommand - starting");

                    isStarted_OnStartCommand = true;
                }
                else
                {
                    if (ZobrazovatToasty) { ShowToast("SLUŽBA OnStartCommand - již běží"); }
                    ErrorLogZapisZaznam(0, "SLUŽBA OnStartCommand - již běží");
                }

                //Timer interval z hodnoty
                timerSluzbaSpedice.Interval = 1000 * 60 * 1 + 39L;
                // The interval is 60 000 + 39 ms; if OnCreate failed before creating the timer,
                // this line throws and the catch below logs it.
                timerSluzbaSpedice.Enabled = true;


            }
            catch (Exception ex)
            {
                ShowToast("Chyba " + this.GetType().Name + " StartCommandResult OnStartCommand!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(1, "Chyba " + this.GetType().Name + " StartCommandResult OnStartCommand!" + System.Environment.NewLine + ex.Message);

            }

            // 3
            // If we get killed, after returning from here, restart
            return StartCommandResult.Sticky;
        }//public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)

        /// <summary>
        /// Makes the service a foreground service, so Android keeps it running behind a visible
        /// ongoing notification. On Android 8+ the channel is created first; creating a channel
        /// whose id already exists updates only its name and description. Older versions build the
        /// notification without a channel.
        /// </summary>
        void RegisterForService_Notification()
        {
            try
            {
                // 2b - register this service as foreground service
                if ((int)Android.OS.Build.VERSION.SdkInt >= Build.VERSION_CODES.O)
                {
                    // The initializer runs after the constructor, so the channel is created with
                    // Default importance, not Low.
                    NotificationChannel nChannel = new NotificationChannel(SERVICE_CHANNEL_ID, "Spedice řidič služba", NotificationImportance.Low)
                    {
                        Description = "Foreground Service Channel Spedice řidič",
                        LockscreenVisibility = NotificationVisibility.Public,
                        Importance = NotificationImportance.Default
                    };
                    // Hides the launcher badge for this permanent notification.
                    nChannel.SetShowBadge(false);
                    NotificationManager nManager = (NotificationManager)GetSystemService(NotificationService);
                    nManager.CreateNotificationChannel(nChannel);

                    // SetOngoing stops the user from swiping it away; tapping it opens
                    // MainActivity through BuildIntentToShowMainActivity.
                    Notification notification = new NotificationCompat.Builder(this, SERVICE_CHANNEL_ID)
                        .SetContentTitle("Služba v pozadí - Spedice řidič")
                        .SetContentText("Služba programu Spedice řidič běží v pozadí, zvolte pro spuštění programu...")
                        .SetLargeIcon(Android.Graphics.BitmapFactory.DecodeResource(Resources, Resource.Mipmap.icon))
                        .SetSmallIcon(Resource.Mipmap.Icon_small_for_notification).SetColor(Android.Graphics.Color.ParseColor("#FFFF0000"))
                        .SetStyle(new NotificationCompat.BigTextStyle())
                        .SetContentIntent(BuildIntentToShowMainActivity())
                        .SetOngoing(true)
                        .SetVisibility(1)//VISIBILITY_PUBLIC
                        .Build();
                    // Uses the same id as the pre-Android 8 branch, so either version replaces an
                    // earlier notification from this service.
                    StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
                }
                else
                {
                    // Builder without a channel id for versions before Android 8; the visibility
                    // call used above is left out here.
                    Notification notification = new NotificationCompat.Builder(this)
                        .SetContentTitle("Služba v pozadí - Spedice řidič")
                        .SetContentText("Služba programu Spedice řidič běží v pozadí, zvolte pro spuštění programu...")
                        .SetLargeIcon(Android.Graphics.BitmapFactory.DecodeResource(Resources, Resource.Mipmap.icon))
                        .SetSmallIcon(Resource.Mipmap.Icon_small_for_notification).SetColor(Android.Graphics.Color.ParseColor("#FFFF0000"))
                        .SetStyle(new NotificationCompat.BigTextStyle())
                        .SetContentIntent(BuildIntentToShowMainActivity())
                        .SetOngoing(true)
                        .Build();
                    StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
                }
            }
            catch (Exception ex)
            {
                ShowToast("CHYBA NOTIFIKACE SLUŽBY!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(1, "CHYBA NOTIFIKACE SLUŽBY: " + ex.Message);
            }
        }//void RegisterForService_Notification()

        // Methods - notification from service
        PendingIntent BuildIntentToShowMainActivity()
        {
            // Stays null if building the intent throws; the notification is then posted without a
            // tap action.
            PendingIntent result = null;
            try
            {
                Intent notificationIntent = new Intent(this.ApplicationContext, typeof(MainActivity));
                notificationIntent.SetAction(MAIN_ACTIVITY_ACTION);
                // SingleTop reuses MainActivity when it is already on top, instead of stacking a
                // second copy.
                notificationIntent.SetFlags(ActivityFlags.SingleTop);
                // Adds a true flag under the PUT_EXTRA key for MainActivity to read.
                notificationIntent.PutExtra(PUT_EXTRA, true);

                // Request code 0 with UpdateCurrent means every call returns the same
                // PendingIntent, with its extras refreshed.
                result = PendingIntent.GetActivity(this.ApplicationContext, 0, notificationIntent, PendingIntentFlags.UpdateCurrent);
                return result;
            }
            catch (Exception ex)
            {
                ShowToast("CHYBA BuildIntentToShowMainActivity!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(1, "CHYBA BuildIntentToShowMainActivity: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Action and extra key put on the notification intent; MainActivity has to use the same
        /// strings to recognise it.
        /// </summary>
        private const string MAIN_ACTIVITY_ACTION = "Main_activity";
        private const string PUT_EXTRA = "has_service_been_started";
        /// <summary>
        /// Returns a binder wrapping this service, created once and reused until OnUnbind clears
        /// it; if creating it throws, null is returned.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            // 4 - Return the communication channel to the service
            try
            {
                if (ZobrazovatToasty) { ShowToast("SLUŽBA OnBind připojena"); }
                ErrorLogZapisZaznam(0, "SLUŽBA OnBind připojena");

                if (BinderSluzby == null)
                {
                    BinderSluzby = new SluzbaKontrolaSpediceBinder(this);
                }
            }
            catch (Exception ex)
            {
                ShowToast("Chyba " + this.GetType().Name + " OnBind!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(1, "Chyba " + this.GetType().Name + " OnBind!" + System.Environment.NewLine + ex.Message);
            }
            return BinderSluzby;
        }

        /// <summary>
        /// Recreates the binder if it was cleared. Android calls this only when OnUnbind returned
        /// true, which the base call used there does not.
        /// </summary>
        public override void OnRebind(Intent intent)
        {
            try
            {
                if (ZobrazovatToasty) { ShowToast("SLUŽBA OnRebind"); }
                ErrorLogZapisZaznam(0, "SLUŽBA OnRebind");
                if (BinderSluzby == null)
                {
                    IBinder bind = new SluzbaKontrolaSpediceBinder(this);
                    BinderSluzby = bind;
                }
            }
            catch (Exception ex)
            {
                ShowToast("Chyba " + this.GetType().Name + " OnRebind!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(1, "Chyba " + this.GetType().Name + " OnRebind!" + System.Environment.NewLine + ex.Message);
            }
            base.OnRebind(intent);
        }

        /// <summary>
        /// Clears the binder when the last client unbinds; the base call returns false, so a later
        /// bind goes through OnBind again, which builds a new binder.
        /// </summary>
        public override bool OnUnbind(Intent intent)
        {
            // 5 - All clients have unbound with unbindService()
            try
            {
                if (ZobrazovatToasty) { ShowToast("SLUŽBA OnUnbind odpojena"); }
                ErrorLogZapisZaznam(0, "SLUŽBA OnBind odpojena");
                //App wants to unbind from the service
                BinderSluzby = null;
            }
            catch (Exception ex)
            {
                ShowToast("Chyba " + this.GetType().Name + " OnUnbind!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(1, "Chyba " + this.GetType().Name + " OnUnbind!" + System.Environment.NewLine + ex.Message);
            }

            return base.OnUnbind(intent);
        }

        /// <summary>
        /// Unless the app was ended on purpose or an update is being installed, schedules an alarm
        /// about 12 seconds ahead that sends a broadcast to AlarmReceiverSluzba.
        /// </summary>
        public override void OnDestroy()
        {
            // 6 - Service is no longer used and is being destroyed
            try
            {
                if (ZobrazovatToasty) { ShowToast("SLUŽBA OnDestroy"); }
                ErrorLogZapisZaznam(0, "SLUŽBA OnDESTROY");

                bool Program_Spedice_Ridic_ukoncen = Shared_preferences_bool_nacist("ProgramSpediceRidicUkoncen", false, this);
                if (!Program_Spedice_Ridic_ukoncen && !Stahovani_nove_verze)
                {
                    //https://stackoverflow.com/questions/11782336/how-to-keep-a-service-running-even-if-app-is-closed/11787593#11787593

                    //pokud aplikace nebyla ukončena programově, tak služba pustí alarm a přibližně za 12 sekund půjde služba opět nahoru
                    ErrorLogZapisZaznam(3, "!!! ALARM MANAGER OnDestroy !!!" + System.Environment.NewLine + "Opětovné spuštění služby aktivováno");
                    AlarmManager alarm = (AlarmManager)GetSystemService(AlarmService);
                    // Elapsed realtime counts from boot, including sleep, so changes to the wall
                    // clock do not move the alarm; it is set 11 973 ms ahead.
                    long RestartServicePeriod = SystemClock.ElapsedRealtime() + 11973L;
                    Intent service_intent = new Intent(this, typeof(AlarmReceiverSluzba));//Intent pro alarm manager - po uplynutí času se spustí
                    // Request code 0 and no flags give a PendingIntent that matches any earlier
                    // one for the same intent, which lets Cancel below remove an alarm still
                    // pending.
                    PendingIntent pintent = PendingIntent.GetBroadcast(this, 0, service_intent, 0);
                    if ((int)Android.OS.Build.VERSION.SdkInt >= Build.VERSION_CODES.M)
                    {
                        //Cancel() - Remove any alarms with a matching Intent. Any alarm, of any type, whose Intent matches this one (as defined by Filterequals(Intent)), will be canceled.
                        alarm.Cancel(pintent);
                        //SetAndAllowWhileIdle() - pro časově přesný alarm manager (Marshmellow / 6.0 / API 23+) ! spouští se i když jsme v Doze mode !!!
                        alarm.SetAndAllowWhileIdle(AlarmType.ElapsedRealtimeWakeup, RestartServicePeriod, pintent);
                    }
                    else
                    {
                        // Before Android 6 there is no Doze, so a plain wake-up alarm is enough.
                        alarm.Set(AlarmType.ElapsedRealtimeWakeup, RestartServicePeriod, pintent);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowToast("Chyba " + this.GetType().Name + " OnDestroy!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(1, "Chyba " + this.GetType().Name + " OnDestroy!" + System.Environment.NewLine + ex.Message);
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Stops everything the service started, in an order that matters: the timer first so no
        /// new tick starts, then the binder, then location updates, then the foreground state.
        /// Called by the tick's shutdown task before the process is killed.
        /// </summary>
        internal void UkonceniSluzebSluzby_PredKill()
        {
            try
            {
                if (ZobrazovatToasty) { ShowToast("KONEC SLUŽBY SPEDICE ŘIDIČ..."); }
                ErrorLogZapisZaznam(0, ">>> FUNKCE KONEC SLUŽBY SPEDICE ŘIDIČ<<<");

                // Disabling before setting the field to null stops further Elapsed events.
                timerSluzbaSpedice.Enabled = false;
                timerSluzbaSpedice = null;

                BinderSluzby = null;

                //GPS - návrat do základního stavu
                GPSstopRequestionLocationUpdates();
                // The removal call has already read the client and callback before its first
                // await, so clearing these fields now does not affect it; the caller waits 20
                // seconds for the removal to finish.
                fusedLocationProviderClient = null;
                locationCallback = null;
                locationRequest = null;

                // Passing true also removes the foreground notification.
                StopForeground(true);
            }
            catch (Exception ex) { ShowToast("Chyba " + this.GetType().Name + " UkonceniSluzebSluzby_PredKill!" + System.Environment.NewLine + ex.Message); ErrorLogZapisZaznam(1, "Chyba " + this.GetType().Name + " UkonceniSluzebSluzby_PredKill!" + System.Environment.NewLine + ex.Message); }
        }//internal void UkonceniSluzebSluzby_PredKill()


        #region HelperMethods - ShowToast, ErrorLogZapisZaznam, Setting

        /// <summary>
        /// Metoda pro zobrazení Toast zprávy v rámci služby
        /// </summary>
        internal static void ShowToast(string text, bool IsLengthShort = false)
        {
            try
            {
                // A toast has to be shown from a looper thread; posting to the main looper lets
                // timer and worker threads call this method. It returns at once, and the toast
                // appears when the main thread runs the runnable.
                Handler mainLooper = new Handler(Looper.MainLooper);
                Java.Lang.Runnable myRunnable = new Java.Lang.Runnable(() =>
                {
                    ToastLength toastLength = IsLengthShort ? ToastLength.Short : ToastLength.Long;
                    Toast.MakeText(Android.App.Application.Context, text, toastLength).Show();
                });
                mainLooper.Post(myRunnable);
            }
            catch (Exception ex) { ShowToast("CHYBA SLUŽBY SHOW TOAST: " + System.Environment.NewLine + ex.Message); ErrorLogZapisZaznam(1, "CHYBA SLUŽBY SHOW TOAST: " + System.Environment.NewLine + ex.Message); }
        }//internal void ShowToast(string text, bool IsLengthShort = false)

        /// <summary>
        /// Zápis záznamu do error logu v rámci služby
        /// </summary>
        internal static bool ErrorLogZapisZaznam(int typ, string popis)
        {
            bool result = false;
            try
            {
                // Each record gets the next lower id. For example, if the lowest id in the table
                // was -57, this record gets -58 and the next one -59.
                ErrorLog Zaznam = new ErrorLog
                {
                    Id = System.Threading.Interlocked.Decrement(ref minIdErrorLog),//ID zápisu do databáze pro errorlog - minIdErrorLog se s každým zápisem snižuje (výchozí hodnota viz NactiNastavMinIdErrorLogu)
                    Typ = typ,
                    Popis = popis,
                    Datum_p = DateTime.Now
                };
                if (GlobalVars.CollisionLock == null) { GlobalVars.CollisionLock = new object(); }
                // The insert takes the app-wide lock, so it does not overlap other database work
                // that locks GlobalVars.CollisionLock.
                lock (GlobalVars.CollisionLock) { Databaze.Insert(Zaznam); result = true; }
            }
            catch (Exception ex) { result = false; ShowToast("Chyba ukládání záznamu ze služby do logu!" + System.Environment.NewLine + ex.Message); }
            // Returns false on any failure. A failure is only toasted, not logged, so a broken
            // database does not make this method call itself.
            return result;
        }//internal static bool ErrorLogZapisZaznam(int typ, string popis)

        /// <summary>
        /// Reads a bool from the default shared preferences, using the application context when
        /// kontext is null; if the read throws, the result is false even when the default is true.
        /// </summary>
        internal static bool Shared_preferences_bool_nacist(string klic, bool defaulti_hodnota, Android.Content.Context kontext)
        {
            bool bool_value = false;
            try
            {
                ISharedPreferences mPrefs = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Android.App.Application.Context : kontext);
                bool_value = mPrefs.GetBoolean(klic, defaulti_hodnota);
            }
            catch (Exception ex) { ErrorLogZapisZaznam(1, "Chyba načtení shared preferences bool: " + ex.Message); }
            return bool_value;
        }

        /// <summary>
        /// Returns the stored string, or defaulti_hodnota when the key is not present.
        /// </summary>
        internal static string Shared_preferences_string_nacist(string klic, string defaulti_hodnota, Android.Content.Context kontext)
        {
            ISharedPreferences mPrefs = null;
            try
            {
                mPrefs = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Android.App.Application.Context : kontext);
            }
            catch (Exception ex) { ErrorLogZapisZaznam(1, "Chyba načtení shared preferences string: " + ex.Message); }
            return mPrefs.GetString(klic, defaulti_hodnota);
        }

        /// <summary>
        /// Apply writes to disk in the background, so the method returns before the value is on
        /// disk, although reads in this process see it at once.
        /// </summary>
        internal static void Shared_preferences_string_ulozit(string klic, string hodnota, Android.Content.Context kontext)
        {
            try
            {
                ISharedPreferences mPrefs = PreferenceManager.GetDefaultSharedPreferences(kontext == null ? Android.App.Application.Context : kontext);
                ISharedPreferencesEditor mEditor = mPrefs.Edit();
                mEditor.PutString(klic, hodnota);
                mEditor.Apply();
            }
            catch (Exception ex) { ErrorLogZapisZaznam(1, "Chyba uložení shared preferences string: " + klic + " / " + ex.Message); }
        }
        #endregion HelperMethods - ShowToast, ErrorLogZapisZaznam,

        #region GPS

        /// <summary>
        /// Metoda pro získání FusedLocationProviderClient
        /// Spuštění požadavku ve službe pro sledování polohy
        /// </summary>
        private void Gps_zapnout_fusedLocationProvider()//SLUžBA GPS
        {
            try
            {
                // Starts fused location updates at most once per registration, then warns if the
                // device's GPS provider is switched off. Without the permission flag in GlobalVars
                // it only logs and shows a dialog.
                if (GlobalVars.opravneni_gps_udeleno)
                {
                    IsGooglePlayServicesInstalled();
                    try
                    {
                        // Guards against a second registration; the client, request and callback
                        // are created only when missing, so a later start reuses them.
                        if (!isRequestingLocationUpdates)
                        {
                            if (fusedLocationProviderClient == null)
                            {
                                fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(this.ApplicationContext);
                            }

                            if (locationRequest == null)
                            {
                                // The wanted interval is twice the fastest one. With
                                // GPS_interval_ms = 5000, the provider aims for a position every
                                // 10 s but may deliver one as often as every 5 s.
                                locationRequest = new LocationRequest()
                                    .SetPriority(Android.Gms.Location.LocationRequest.PriorityHighAccuracy)
                                    .SetInterval(GlobalVars.GPS_interval_ms * 2)
                                    .SetFastestInterval(GlobalVars.GPS_interval_ms);
                            }


                            if (locationCallback == null)
                            {
                                // The callback is given this service as its argument, so incoming
                                // positions can reach it.
                                locationCallback = new FusedLocationProviderCallback(this);
                            }

                            // Async void: the call returns at its first await, so
                            // isRequestingLocationUpdates is not yet true when this method goes
                            // on.
                            GPSstartRequestingLocationUpdates();

                        }// if (!isRequestingLocationUpdates)
                    }
                    catch (Exception ex)
                    {
                        new AlertDialog.Builder(this)
                            .SetTitle("CHABA GPS")
                            .SetMessage("Nepodařilo se zapnout GPS automatické získávání polohy!" + System.Environment.NewLine + ex.Message)
                            .SetPositiveButton("OK", (senderAlert, args) => { })
                            .Show();
                        ErrorLogZapisZaznam(1, "CHABA GPS - nepodařilo se zapnout získávání polohy GPSstartRequestingLocationUpdates: " + ex.Message);
                    }

                    //Detekce, zda mam GPS zapnuto nebo ne
                    try
                    {
                        LocationManager locationManager = (LocationManager)this.GetSystemService(Context.LocationService);
                        if (locationManager != null)
                        {
                            // Only enabled providers are listed, so a missing GPS provider means
                            // location is switched off in the settings.
                            IList<string> providers = locationManager.GetProviders(true);
                            bool gps_provider = providers.Contains(LocationManager.GpsProvider);
                            if (!gps_provider)
                            {
                                ShowToast("GPS zařízení je vypnuto, prosím zapněte si sledování polohy!");
                                // Opens the system location settings screen so the user
                                // can turn GPS on.
                                Intent intent_gps_localitation_source = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                                intent_gps_localitation_source.AddFlags(ActivityFlags.NewTask);
                                this.StartActivity(intent_gps_localitation_source);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogZapisZaznam(1, "CHYBA GPS - nepovedla se detekce zaplého GPS zařízení: " + ex.Message);
                        ShowToast("CHYBA GPS - nepovedla se detekce zaplého GPS zařízení!" + System.Environment.NewLine + ex.Message);
                        new AlertDialog.Builder(this)
                            .SetTitle("CHABA GPS")
                            .SetMessage("Nepodařila se detekce a zapnutí GPS automatické získávání polohy!" + System.Environment.NewLine + ex.Message)
                            .SetPositiveButton("OK", (senderAlert, args) => { })
                            .Show();
                    }
                }
                else
                {
                    ErrorLogZapisZaznam(1, "Při spuštění MainAcitivity není povoleno GPS oprávnění!");
                    new AlertDialog.Builder(this)
                        .SetTitle("Chyba GPS")
                        .SetMessage("Nebylo uděleno orávnění GPS!")
                        .SetPositiveButton("OK", (senderAlert, args) => { })
                        .Show();
                }
            }
            catch (Exception ex)
            {
                ErrorLogZapisZaznam(1, "CHABA zapnutí GPS získávání polohy: " + ex.Message);
                ShowToast("CHABA zapnutí GPS získávání polohy!" + System.Environment.NewLine + ex.Message);
            }
        }//private void Gps_zapnout_fusedLocationProvider()//SLUžBA GPS

        /// <summary>
        /// Registers the stored request and callback, with callbacks delivered on the main looper,
        /// and sets the flag only after registration completes; if any of the three objects is
        /// null, nothing happens and the flag stays false.
        /// </summary>
        private async void GPSstartRequestingLocationUpdates()
        {
            try
            {
                if ((fusedLocationProviderClient != null) && (locationRequest != null) && (locationCallback != null))
                {
                    await fusedLocationProviderClient.RequestLocationUpdatesAsync(locationRequest, locationCallback, this.MainLooper);
                    isRequestingLocationUpdates = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLogZapisZaznam(1, "CHABA při startování GPS fusedLocationProviderClient získávání polohy: " + ex.Message);
                ShowToast("CHABA při startování GPS fusedLocationProviderClient získávání polohy!" + System.Environment.NewLine + ex.Message);
            }
        }//private void GPSstartRequestingLocationUpdates()

        /// <summary>
        /// Removes updates for the stored callback only when the flag says they are active; the
        /// flag is cleared after the removal completes.
        /// </summary>
        private async void GPSstopRequestionLocationUpdates()
        {
            try
            {
                if (isRequestingLocationUpdates)
                {
                    if (fusedLocationProviderClient != null)
                    {
                        await fusedLocationProviderClient.RemoveLocationUpdatesAsync(locationCallback);
                        isRequestingLocationUpdates = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogZapisZaznam(1, "CHABA při zastavování GPS fusedLocationProviderClient získávání polohy: " + ex.Message);
                ShowToast("CHABA při zastavování GPS fusedLocationProviderClient získávání polohy!" + System.Environment.NewLine + ex.Message);
            }
        }//private void GPSstopRequestionLocationUpdates()

        /// <summary>
        /// Stop followed by start, used by the tick's five-minute watchdog. Both are async void and
        /// return at their first await, and Gps_probiha_vypocet is true only while the two calls
        /// are being started.
        /// </summary>
        private void GPSrestartRequestLocationUpdates()
        {
            try
            {
                GlobalVars.Gps_probiha_vypocet = true;
                GPSstopRequestionLocationUpdates();
                GPSstartRequestingLocationUpdates();
                GlobalVars.Gps_probiha_vypocet = false;
            }
            catch (Exception ex) { ShowToast("Chyba " + this.GetType().Name + " GPSrestartRequestLocationUpdates!" + System.Environment.NewLine + ex.Message); ErrorLogZapisZaznam(1, "Chyba " + this.GetType().Name + " GPSrestartRequestLocationUpdates!" + System.Environment.NewLine + ex.Message); }
        }//private void GPSrestartRequestLocationUpdates()

        /// <summary>
        /// Získání poslední zaznamenané polohy zařízení
        /// </summary>
        internal async Task GPSgetLastLocationFromDevice()//SLUžBA GPS
        {
            try
            {
                // Fetches the provider's cached last position without waiting for a new one; a
                // null result is only logged, and GpsAkce runs only for a real location.
                if (fusedLocationProviderClient != null)
                {
                    GlobalVars.GpsCurrentLocation = await fusedLocationProviderClient.GetLastLocationAsync();//SLUžBA GPS
                    if (GlobalVars.GpsCurrentLocation != null)
                    {
                        ErrorLogZapisZaznam(0, "GPS jednorázová změna polohy - Latitude: " + GlobalVars.GpsCurrentLocation.Latitude + " Longitude: " + GlobalVars.GpsCurrentLocation.Longitude);
                        GpsAkce();
                    }
                    else
                    {
                        ErrorLogZapisZaznam(0, "GPS jednorázová změna polohy: NULL");
                    }
                }
            }
            catch (Exception ex) { ErrorLogZapisZaznam(1, "CHABA při jednorázovém získávání GPS polohy: " + ex.Message); ShowToast("CHABA při jednorázovém získávání GPS polohy!" + System.Environment.NewLine + ex.Message); }
        }

        /// <summary>
        /// Detekce, zda je Google Play Services na zařízení nainstalováno, bez toho bude ztížené získávání GPS lokací - DŮLEŽITÉ
        /// </summary>
        private bool IsGooglePlayServicesInstalled()
        {
            // Returns true only for ConnectionResult.Success. A user-resolvable error is logged
            // and shown in a dialog; any other error returns false without a message.
            try
            {
                // Check whether Google Play services is available.
                int queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
                if (queryResult == ConnectionResult.Success)
                {
                    ErrorLogZapisZaznam(0, "Google Play Services je nainstalováno");
                    return true;
                }
                else
                {
                    if (GoogleApiAvailability.Instance.IsUserResolvableError(queryResult))
                    {
                        string errorString = GoogleApiAvailability.Instance.GetErrorString(queryResult);
                        ErrorLogZapisZaznam(1, "GOOGLE PLAY SERVICES není nainstalováno! " + queryResult + ": " + errorString);

                        new AlertDialog.Builder(this)
                            .SetTitle("CHYBA GPS")
                            .SetMessage("GOOGLE PLAY SERVICES není na tomto zařízení nainstalován! Zajistěte instalaci z obchodu google play.")
                            .SetPositiveButton("OK", (senderAlert, args) => { })
                            .Show();
                    }
                }
            }
            catch (Exception ex) { ErrorLogZapisZaznam(1, "CHYBA testu nainstalovaných Google Play Services: " + ex.Message); }

            return false;
        }

        /// <summary>
        /// Metoda, která se spustí v případě detekce nově získané GPS polohy callble fusedLocationProviderClient
        /// </summary>
        internal void GpsAkce()
        {
            // Handles a new position stored in GlobalVars.GpsCurrentLocation: the clock check,
            // saving the last position, then distance accounting, which runs only when a driver is
            // logged in and the transport list data are all set.
            if (GlobalVars.GpsCurrentLocation != null)
            {
                try
                {
                    try
                    {
                        prubeh_kontroly_casu_pocitadlo++;
                        // Wraps the counter, so it cycles from 1 to 719 and never grows without
                        // bound.
                        if (prubeh_kontroly_casu_pocitadlo >= 720)
                        {
                            prubeh_kontroly_casu_pocitadlo = 1;
                        }
                        if (prubeh_kontroly_casu_pocitadlo == 36)
                        {
                            // Skipped while a clock warning is already on screen; the next check
                            // then comes a full cycle of 719 positions later.
                            if (!GlobalVars.AktualneZobrazenoHlaseni_kontrolaCasuGPS)
                            {
                                //Časové porovnání data GPS s datem zařízení
                                long epochMillis = GlobalVars.GpsCurrentLocation.Time;
                                // Location.Time is milliseconds since the Unix epoch in UTC;
                                // converting it to local time makes it comparable with
                                // DateTime.Now.
                                DateTime universalDateTime = DateTimeOffset.FromUnixTimeMilliseconds(epochMillis).UtcDateTime;
                                DateTime gps_datum_cas_DateTime = universalDateTime.ToLocalTime();

                                // Raises the event when the clocks differ by more than 10 minutes
                                // either way, or when GPS is more than 5 minutes ahead. For
                                // example, GPS 7 minutes ahead gives an absolute difference of 7,
                                // which is not over 10, but 7 > 5, so the event fires; GPS 7
                                // minutes behind passes and is logged as OK.
                                if ((Math.Abs((DateTime.Now - gps_datum_cas_DateTime).TotalMinutes) > 10) || ((gps_datum_cas_DateTime - DateTime.Now).TotalMinutes > 5))
                                {
                                    KontrolaCasuGPS kontrolaCasuGPS = new KontrolaCasuGPS { CasGPS = gps_datum_cas_DateTime, CasZarizeni = DateTime.Now };
                                    // The sender is the application context; subscribers get both
                                    // times in KontrolaCasuGPS.
                                    EventSluzbaKontrolaCasuGPS(Android.App.Application.Context, kontrolaCasuGPS);
                                }
                                else
                                {
                                    ErrorLogZapisZaznam(0, "Datum a čas serveru OK: " + gps_datum_cas_DateTime.ToString("G") + System.Environment.NewLine + "rozdíl minut: " + Math.Round((DateTime.Now - gps_datum_cas_DateTime).TotalMinutes).ToString());
                                }

                            }
                        }//prubeh_kontroly_casu_pocitadlo == 36
                    }
                    catch (Exception ex) { ErrorLogZapisZaznam(1, "Chyba porovnání času GPS s časem zařízení!" + System.Environment.NewLine + ex.Message); }


                    // This timestamp feeds the five-minute watchdog in the timer tick.
                    GlobalVars.GpsDatumCasPosledniAktualizace = DateTime.Now;
                    GlobalVars.GPS_location_posledni_longitude = GlobalVars.GpsCurrentLocation.Longitude;
                    GlobalVars.GPS_location_posledni_latitude = GlobalVars.GpsCurrentLocation.Latitude;
                    // Cast to float before saving, which keeps about seven significant digits of
                    // each coordinate.
                    Funkce.Shared_preferences_float_ulozit("GPS_location_posledni_longitude", (float)GlobalVars.GPS_location_posledni_longitude, this.ApplicationContext);
                    Funkce.Shared_preferences_float_ulozit("GPS_location_posledni_latitude", (float)GlobalVars.GPS_location_posledni_latitude, this.ApplicationContext);

                    if (LogovatTimery)
                    {
                        Funkce.ShowToast("GPS poloha: LNG " + GlobalVars.GpsCurrentLocation.Longitude + " LAT " + GlobalVars.GpsCurrentLocation.Latitude, true);
                    }

                    ErrorLogZapisZaznam(0, "GPS poloha: " + System.Environment.NewLine + "LNG: " + GlobalVars.GpsCurrentLocation.Longitude + System.Environment.NewLine + "LAT: " + GlobalVars.GpsCurrentLocation.Latitude);



                    //Kontrola pro komplet nastavení - aby se neukládali blbosti
                    if (GlobalVars.PrihlaseniRidiceOK &&
                        GlobalVars.RokAktualni > 0 &&
                        GlobalVars.PobockaAktualni > 0 &&
                        GlobalVars.Aktualni_soupiska_TransportID > 0 &&
                        GlobalVars.Aktualni_soupiska_PD != "" &&
                        GlobalVars.Aktualni_soupiska_mesic > 0 &&
                        GlobalVars.Aktualni_soupiska_cislo > 0 &&
                        GlobalVars.Stredisko_velralor != "")
                    {

                        // A centre saved earlier (both coordinates above zero) is used once: the
                        // distance from it is handled, then it is zeroed, so later positions use
                        // KruhStredLocation. Coordinates at or below zero count as no saved
                        // centre.
                        if (GlobalVars.KruhStredLocationPosledni_longitude > 0 && GlobalVars.KruhStredLocationPosledni_latitude > 0)
                        {
                            // Haversine result in km; the second call also updates the distance
                            // from the GpsPolohaStrediskaFofru point.
                            GlobalVars.DistanceKmOdStreduKruhu = GPS_vzdalenost_vypocet_haversine(GlobalVars.KruhStredLocationPosledni_latitude, GlobalVars.KruhStredLocationPosledni_longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsCurrentLocation.Longitude);
                            //Aktuální vzdálenost od střediska
                            GlobalVars.GpsVzdalenostKmAktualniOdStrediskaFofru = GPS_vzdalenost_vypocet_haversine(GlobalVars.GpsPolohaStrediskaFofru_sirka, GlobalVars.GpsPolohaStrediskaFofru_delka, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsCurrentLocation.Longitude);


                            if (GlobalVars.LogovatTimery)
                            {
                                gps_souradnice_zasebou = gps_souradnice_zasebou + "NAČTENÁ POSLEDNÍ GPS:" + System.Environment.NewLine + GlobalVars.KruhStredLocationPosledni_latitude.ToString() + "; " + GlobalVars.KruhStredLocationPosledni_longitude.ToString() + " - " + GlobalVars.GpsCurrentLocation.Latitude.ToString() + "; " + GlobalVars.GpsCurrentLocation.Longitude.ToString() + " = " + (GlobalVars.DistanceKmOdStreduKruhu * 1000).ToString();
                            }

                            //Přičtu a uložím novou vzdálenost k celkové, přičtu a uložím  ujetou vzdálenost pro jednotlivé soupisky, uložím stav do SQLite databáze
                            if (GlobalVars.DistanceKmOdStreduKruhu > 0)
                            {
                                // Adds the distance only if it exceeds the accuracy-based minimum;
                                // this branch applies no DistanceNesmyslna limit.
                                GpsAkce_PripoctiUlozVzdalenostOdStreduKruhu();
                            }
                            else
                            {
                                if (LogovatTimery) { Funkce.ShowToast("GPS neukládám vzdálenost 0 m.", false); }
                            }

                            //Střed kruhu vzhledem ke změně nastavím na nového
                            GlobalVars.KruhStredLocationPosledni_longitude = 0.0D;
                            // Zeroing makes the test above false for later positions;
                            // KruhStredLocation changes here only if the move was accepted.
                            GlobalVars.KruhStredLocationPosledni_latitude = 0.0D;

                        }
                        else
                        {
                            // The first position becomes the centre, so its distance is 0 and
                            // nothing is added.
                            if (GlobalVars.KruhStredLocation == null) { GlobalVars.KruhStredLocation = GlobalVars.GpsCurrentLocation; }
                            GlobalVars.DistanceKmOdStreduKruhu = GPS_vzdalenost_vypocet_haversine(GlobalVars.KruhStredLocation.Latitude, GlobalVars.KruhStredLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsCurrentLocation.Longitude);
                            //Aktuální vzdálenost od střediska
                            GlobalVars.GpsVzdalenostKmAktualniOdStrediskaFofru = GPS_vzdalenost_vypocet_haversine(GlobalVars.GpsPolohaStrediskaFofru_sirka, GlobalVars.GpsPolohaStrediskaFofru_delka, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsCurrentLocation.Longitude);

                            //Pokud je vzdálenost menší než limit nesmyslná vzdálenost - ukládám
                            if ((GlobalVars.DistanceKmOdStreduKruhu * 1000) < GlobalVars.DistanceNesmyslna)
                            {
                                //Vždy nastavím DistanceNesmyslna zpět na výchozí limit
                                GlobalVars.DistanceNesmyslna = 800;
                                // A plausible position resets the limit to 800 m and the count of
                                // implausible ones, so the count below only ever counts positions
                                // in a row.
                                GlobalVars.DistanceNesmyslnaCount = 0;

                                //Přičtu a uložím novou vzdálenost k celkové, přičtu a uložím  ujetou vzdálenost pro jednotlivé soupisky, uložím stav do SQLite databáze
                                if (GlobalVars.DistanceKmOdStreduKruhu > 0) { GpsAkce_PripoctiUlozVzdalenostOdStreduKruhu(); } else { if (LogovatTimery) { Funkce.ShowToast("GPS neukládám vzdálenost 0 m.", false); } }
                            }
                            else
                            {
                                //Načtu počet nesmyslných distancí
                                GlobalVars.DistanceNesmyslnaCount = GlobalVars.DistanceNesmyslnaCount + 1;
                                // After DistanceNesmyslnaLimit implausible positions in a row, the
                                // centre jumps to the current position and the threshold grows by
                                // 100 m, up to 3000. For example, with the centre 1.2 km away on
                                // every position, the 10th moves the centre, the threshold becomes
                                // 900 m and the next jump needs 11.
                                if (GlobalVars.DistanceNesmyslnaCount >= DistanceNesmyslnaLimit)
                                {
                                    DistanceNesmyslnaLimit++;
                                    ErrorLogZapisZaznam(0, "GPS NESMYSLNÁ VZDÁLENOST OD STŘEDU KRUHU " + GlobalVars.DistanceNesmyslnaCount + " KRÁT ZA SEBOU: " + (Math.Round(GlobalVars.DistanceKmOdStreduKruhu, 2) * 1000) + " m / limit " + GlobalVars.DistanceNesmyslna + " m" + System.Environment.NewLine + "STŘED KRUHU: LAT " + GlobalVars.KruhStredLocation.Latitude + " LONG " + GlobalVars.KruhStredLocation.Longitude + System.Environment.NewLine + "AKTUÁLNÍ POZICE: LAT " + GlobalVars.GpsCurrentLocation.Latitude + " LONG " + GlobalVars.GpsCurrentLocation.Longitude + System.Environment.NewLine + "NASTAVUJI NOVÝ STŘED KRUHU Z AKTUÁLNÍ POZICE...");
                                    GlobalVars.DistanceNesmyslnaCount = 0;
                                    GlobalVars.DistanceNesmyslna = GlobalVars.DistanceNesmyslna + 100;
                                    if (GlobalVars.DistanceNesmyslna > 3000)
                                    {
                                        GlobalVars.DistanceNesmyslna = 3000;
                                    }
                                    // The centre moves without adding the jump distance; the next
                                    // plausible position is measured from here.
                                    GlobalVars.KruhStredLocation = GlobalVars.GpsCurrentLocation;
                                }
                            }

                        }
                    }
                    else
                    {
                        // Logged only with verbose logging, and shows which setting blocked
                        // saving.
                        if (LogovatTimery) { ErrorLogZapisZaznam(0, "NEUKLÁDÁM GPS polohu - chybí údaje: přihlášení " + GlobalVars.PrihlaseniRidiceOK + " / středisko: " + GlobalVars.Stredisko_velralor + " / Soupiska: " + GlobalVars.RokAktualni + "-" + GlobalVars.PobockaAktualni + "-" + GlobalVars.Aktualni_soupiska_TransportID + "-" + GlobalVars.Aktualni_soupiska_PD + "-" + GlobalVars.Aktualni_soupiska_mesic + "-" + GlobalVars.Aktualni_soupiska_cislo); }
                    }


                }
                catch (Exception ex)
                {
                    ErrorLogZapisZaznam(1, "Chyba GPS akce: " + ex.Message);
                    ShowToast("Chyba GPS akce: " + ex.Message);
                }

            }//if (GlobalVars.GpsCurrentLocation != null)
            else
            {
                try
                {
                    ErrorLogZapisZaznam(1, "GPS poloha nenalezena - location NULL!");
                    ShowToast("GPS poloha nenalezena!");
                }
                catch (Exception ex)
                {
                    ShowToast("Chyba " + this.GetType().Name + " GPS akce:!" + System.Environment.NewLine + ex.Message);
                    ErrorLogZapisZaznam(1, "Chyba " + this.GetType().Name + " GPS akce:!" + System.Environment.NewLine + ex.Message);
                }
            }

            // Cleared on every path, including a null location and caught exceptions.
            GlobalVars.Gps_probiha_vypocet = false;
        }//internal void GpsAkce()//SLUžBA GPS

        /// <summary>
        /// Accepts a move only when it exceeds the larger of 50 m and twice the reported accuracy.
        /// For example, accuracy 40 m gives 80 m: a 120 m move is added, a 60 m one is not. A
        /// rejected move leaves the centre where it is, so slow movement adds up until it crosses
        /// the limit.
        /// </summary>
        internal static void GpsAkce_PripoctiUlozVzdalenostOdStreduKruhu()
        {
            try
            {
                if ((GlobalVars.DistanceKmOdStreduKruhu * 1000) > Math.Max(50f/*Minimální akceptovatelná vzdálenost od předchozího GPS bodu*/, GlobalVars.GpsCurrentLocation.Accuracy * 2))
                {
                    // The total, not the segment, is what gets stored for the current TransportID
                    // below.
                    GlobalVars.GpsVzdalenostKmCelkem = GlobalVars.GpsVzdalenostKmCelkem + GlobalVars.DistanceKmOdStreduKruhu;
                    // The total is saved with the point it was measured to, which becomes the new
                    // centre below; after a restart the distance goes on from there.
                    if (GlobalVars.LogovatTimery)
                    {
                        if (GlobalVars.KruhStredLocation != null) { gps_souradnice_zasebou = gps_souradnice_zasebou + System.Environment.NewLine + "GPS: " + GlobalVars.KruhStredLocation.Latitude + " " + GlobalVars.KruhStredLocation.Longitude + " > " + GlobalVars.GpsCurrentLocation.Latitude + " " + GlobalVars.GpsCurrentLocation.Longitude + " = " + (GlobalVars.DistanceKmOdStreduKruhu * 1000) + " / Celkem: " + (GlobalVars.GpsVzdalenostKmCelkem * 1000); ErrorLogZapisZaznam(0, gps_souradnice_zasebou); }
                    }

                    //Uložení vzdálenosti pro soupisku
                    GPSVzdalenostKmSoupiska_ulozit_DB(GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.GpsVzdalenostKmCelkem, GlobalVars.GpsCurrentLocation);
                    //Uložení aktuálního bodu jako nového středu kruhu
                    GlobalVars.KruhStredLocation = GlobalVars.GpsCurrentLocation;
                    if (GlobalVars.RokAktualni > 0)
                    {
                        if (GlobalVars.Aktualni_soupiska_text != null && GlobalVars.Aktualni_soupiska_text != "")
                        {
                            // A position record of type 1 is queued for upload only when a year
                            // and the transport list text are set; speed in m/s times 3.6 gives
                            // km/h, so 10 m/s becomes 36 km/h.
                            Funkce.Insert_neprovedene_akce(GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_velralor, 1, GlobalVars.Aktualni_soupiska_text, "", GlobalVars.RokAktualni, GlobalVars.PobockaAktualni, GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsVzdalenostKmCelkem, (int)GlobalVars.GpsCurrentLocation.Accuracy, (int)GlobalVars.GpsCurrentLocation.Altitude, (float)(GlobalVars.GpsCurrentLocation.Speed * 3.6), null, "");
                        }
                    }

                    if (LogovatTimery)
                    {
                        Funkce.ShowToast("GPS uložena nová poloha, přidáno + " + Math.Round(GlobalVars.DistanceKmOdStreduKruhu * 1000, 1).ToString() + " m s celkovou vzdáleností " + Math.Round(GlobalVars.GpsVzdalenostKmCelkem, 1).ToString() + " km", false);
                    }
                    ErrorLogZapisZaznam(0, "GPS uložena nová poloha, přidáno + " + Math.Round(GlobalVars.DistanceKmOdStreduKruhu * 1000, 1).ToString() + " m s celkovou vzdáleností " + Math.Round(GlobalVars.GpsVzdalenostKmCelkem, 1).ToString() + " km");

                }
                else
                {
                    //Malý rozdíl od předchozího středu kruhu - buď jsem stál na místě a GPS je nepřesná (nebo skákající) nebo jsem velmi pomalu jel
                    if (LogovatTimery)
                    {
                        Funkce.ShowToast("GPS neukládám malou vzdálenost: " + Math.Round(GlobalVars.DistanceKmOdStreduKruhu * 1000, 1).ToString() + " m / do limitu " + Math.Max(50f, GlobalVars.GpsCurrentLocation.Accuracy * 2) + " m", false);
                    }
                    // Rejected moves are always logged; the toast appears only with verbose
                    // logging.
                    ErrorLogZapisZaznam(0, "GPS neukládám malou distanci od středu kruhu: " + (GlobalVars.DistanceKmOdStreduKruhu * 1000) + " / do limitu " + Math.Max(50f, GlobalVars.GpsCurrentLocation.Accuracy * 2) + " m");
                }

            }
            catch (Exception ex) { ShowToast("Chyba SluzbaKontrolaSpedice GpsAkce_PripoctiUlozVzdalenostOdStreduKruhu!" + System.Environment.NewLine + ex.Message); ErrorLogZapisZaznam(1, "Chyba SluzbaKontrolaSpedice GpsAkce_PripoctiUlozVzdalenostOdStreduKruhu!" + System.Environment.NewLine + ex.Message); }
        }

        /// <summary>
        /// Aktualizace ujeté vzdálenosti soupisky v databázi SQLite
        /// </summary>
        internal static void GPSVzdalenostKmSoupiska_ulozit_DB(int transportID, double vzdalenost, Android.Locations.Location kruh_stred_location)
        {
            try
            {
                // Writes the total for one transport list: it counts existing rows for
                // transportID, then updates when there are any and inserts otherwise. Nothing is
                // written for a zero id, a distance of zero or less, or a null centre.
                if (transportID > 0 && vzdalenost > 0 && kruh_stred_location != null)
                {
                    int test_pocet = 0;
                    try
                    {
                        if (GlobalVars.CollisionLock == null) { GlobalVars.CollisionLock = new object(); }
                        // The count uses this class's connection, while the writes below go
                        // through GlobalVars.Databaze.
                        lock (GlobalVars.CollisionLock) { test_pocet = Databaze.ExecuteScalar<int>("Select count(*) From SoupiskyVzdalenosti where TransportID=?", transportID); }
                    }
                    catch (Exception ex) { ErrorLogZapisZaznam(2, "Chyba načtení ujeté vzdlenosti z databáze: " + ex.Message); }
                    // If the count failed, test_pocet stays 0 and an insert is tried.
                    if (test_pocet > 0)
                    {
                        try
                        {
                            if (GlobalVars.CollisionLock == null) { GlobalVars.CollisionLock = new object(); }
                            lock (GlobalVars.CollisionLock) { GlobalVars.Databaze.Update(new SoupiskyVzdalenosti { TransportID = transportID, VzdalenostCelkem = vzdalenost, KruhStredLocation_longitude = kruh_stred_location.Longitude, KruhStredLocation_latitude = kruh_stred_location.Latitude, Datum_p = DateTime.Now }); }
                        }
                        catch (Exception ex) { ErrorLogZapisZaznam(2, "Chyba aktualizace ujeté vzdlenosti z databáze: " + ex.Message); }
                    }
                    else
                    {
                        try
                        {
                            if (GlobalVars.CollisionLock == null) { GlobalVars.CollisionLock = new object(); }
                            lock (GlobalVars.CollisionLock) { GlobalVars.Databaze.Insert(new SoupiskyVzdalenosti { TransportID = transportID, VzdalenostCelkem = vzdalenost, KruhStredLocation_longitude = kruh_stred_location.Longitude, KruhStredLocation_latitude = kruh_stred_location.Latitude, Datum_p = DateTime.Now }); }
                        }
                        catch (Exception ex) { ErrorLogZapisZaznam(2, "Chyba uložení ujeté vzdlenosti z databáze: " + ex.Message); }
                    }
                }//if (transportID > 0 && vzdalenost > 0)
            }
            catch (Exception ex) { ShowToast("Chyba SluzbaKontrolaSpedice GPSVzdalenostKmSoupiska_ulozit_DB!" + System.Environment.NewLine + ex.Message); ErrorLogZapisZaznam(1, "Chyba SluzbaKontrolaSpedice GPSVzdalenostKmSoupiska_ulozit_DB!" + System.Environment.NewLine + ex.Message); }
        }//internal static void GPSVzdalenostKmSoupiska_ulozit_DB(int transportID, double vzdalenost, Android.Locations.Location kruh_stred_location)

        /// <summary>
        /// Výpočet vzdálenosti vzdušnou čarou mezi dvěma body pomocí Haversine formula
        /// </summary>
        /// <returns>Vzdálenost v km</returns>
        private static double GPS_vzdalenost_vypocet_haversine(double Lat1, double Long1, double Lat2, double Long2)
        {
            // Stays double.MinValue if the calculation throws, so the callers' greater-than-zero
            // tests skip it.
            double DistanceResult = double.MinValue;
            try
            {
                // Converts degrees to radians.
                double lat1Rad = Lat1 * (Math.PI / 180);
                double Long1Rad = Long1 * (Math.PI / 180);
                double lat2Rad = Lat2 * (Math.PI / 180);
                double Long2Rad = Long2 * (Math.PI / 180);

                //Haversine formule
                double DeltaLong = Long2Rad - Long1Rad;
                double DeltaLat = lat2Rad - lat1Rad;
                // a is the haversine of the central angle and c the angle itself in radians. For
                // example, two points 0.001° of latitude apart on the same longitude give c ≈
                // 1.745e-5 and about 0.111 km.
                double a = Math.Pow(Math.Sin(DeltaLat / 2), 2) + Math.Cos(lat1Rad) * Math.Cos(lat2Rad) * Math.Pow(Math.Sin(DeltaLong / 2), 2);
                // The Atan2 form keeps the result accurate for very short distances.
                double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
                //Výsledek je v km
                DistanceResult = 6378.137 * c;
            }
            catch (Exception ex)
            {
                ErrorLogZapisZaznam(1, "Chyba výpočtu Haversine formula: " + ex.Message);
                ShowToast("Chyba výpočtu Haversine formula: " + ex.Message);
            }
            return DistanceResult;
        }//private static double GPS_vzdalenost_vypocet_haversine(double Lat1, double Long1, double Lat2, double Long2)

        #endregion
        
        #region InternetovePripojeni

        /// <summary>
        /// Reports whether an active network exists and an HTTPS request to a fixed address gets a
        /// response; the timer tick ignores the result and relies on the logs and toasts it
        /// produces. WebRequest throws for HTTP error statuses, so only a successful response
        /// counts.
        /// </summary>
        private bool InternetovePripojeniTest(bool zobrazovat_alert = true)
        {
            bool takePripojen = false;
            try
            {
                ConnectivityManager cm = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
                NetworkInfo activeNetwork = cm.ActiveNetworkInfo;
                // Without an active connected network no request is made, and the result stays
                // false.
                if (activeNetwork != null && activeNetwork.IsConnected)
                {
                    string Internet_test_url = "https://www.google.cz";
                    try
                    {
                        System.Net.WebRequest request = System.Net.WebRequest.Create(Internet_test_url);
                        System.Net.HttpWebResponse response = request.GetResponse() as System.Net.HttpWebResponse;
                        // Closing the response releases the connection; the body is never read.
                        response.Close();
                        takePripojen = true;
                        ErrorLogZapisZaznam(0, "Test připojení k internetu OK (adresa " + Internet_test_url + ")");

                        // The connection type is worked out only to be shown in a toast.
                        if (ZobrazovatToasty)
                        {
                            string nazev_pripojeni = "";

                            if ((int)Android.OS.Build.VERSION.SdkInt >= Build.VERSION_CODES.M)//Marshmellow 23
                            {
                                // Android 6+ reads the transports of the active network; older
                                // versions use the NetworkInfo type instead.
                                if (cm.GetNetworkCapabilities(cm.ActiveNetwork).HasTransport(Android.Net.TransportType.Wifi))
                                {
                                    nazev_pripojeni = "WiFi";
                                }
                                else
                                if (cm.GetNetworkCapabilities(cm.ActiveNetwork).HasTransport(Android.Net.TransportType.Cellular))
                                {
                                    nazev_pripojeni = "mobilní síť";
                                }
                                else
                                {
                                    nazev_pripojeni = activeNetwork.ExtraInfo;
                                }
                            }
                            else
                            {
                                if (activeNetwork.Type == ConnectivityType.Wifi)
                                {
                                    nazev_pripojeni = "WiFi";
                                }
                                else
                                if (activeNetwork.Type == ConnectivityType.Mobile)
                                {
                                    nazev_pripojeni = "mobilní síť";
                                }
                                else
                                {
                                    nazev_pripojeni = activeNetwork.Type.ToString().Replace("Android.Net.ConnectivityType", "");
                                }
                            }

                            if (ZobrazovatToasty && LogovatTimery)
                            {
                                ShowToast("Jste připojeni k inernetu přes: " + nazev_pripojeni + ".");
                            }
                        }
                    }
                    catch (Exception ex) { takePripojen = false; ErrorLogZapisZaznam(1, "Chyba testu připojení k internetu: " + ex.Message); }
                }
                // Reached both when there is no network and when the request failed; this toast
                // ignores the toast switch.
                if (!takePripojen)
                {
                    ShowToast("Nejste připojeni na internet, nepovedlo se kontaktovat servery Google!!! Prosím zkontrolujte nastavení...");
                    if (LogovatTimery) { ErrorLogZapisZaznam(3, "Není připojení na internet, nepovedlo se kontaktovat servery Google!!!"); }
                }
            }
            catch (Exception ex)
            {
                ShowToast("Chyba detekce připojení k internetu!" + System.Environment.NewLine + ex.Message, true);
                ErrorLogZapisZaznam(1, "Chyba detekce připojení k internetu!" + ex.Message);
            }
            return takePripojen;
        }//private bool InternetovePripojeniTest(bool zobrazovat_alert = true)

        #endregion

        /// <summary>
        /// Lowest error-log id used so far; 0 means not yet loaded. ErrorLogZapisZaznam decrements
        /// it before use, so if the query yields 0 the ids run -1, -2 and so on.
        /// </summary>
        static int minIdErrorLog = 0;
        /// <summary>
        /// Loads the lowest ErrorLog id into minIdErrorLog, opening the static connection if
        /// needed. While the value is 0 it queries again on every call; on a query error it stays 0
        /// and a toast is shown.
        /// </summary>
        private void NactiNastavMinIdErrorLogu()
        {
            try
            {
                if (minIdErrorLog == 0)
                {
                    if (GlobalVars.CollisionLock == null) { GlobalVars.CollisionLock = new object(); }//Uzamykací objekt pro databázi v rámci celé aplikace - aktivita, fragmenty a všechny databázové akce z fragmnetů a aktitit
                    if (Databaze == null)
                    {
                        //Načtení databáze
                        Databaze = new SQLiteConnection(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "SpediceDB.sqlite"), true);
                    }
                    // The lock keeps this read from overlapping other database work on the shared
                    // lock.
                    try { lock (GlobalVars.CollisionLock) { minIdErrorLog = Databaze.ExecuteScalar<int>("Select min(Id) From ErrorLog order by Datum_p desc"); } } catch { minIdErrorLog = 0; ShowToast("POZOR! CHYBA při zjišťování min. ID ErrorLogu služby!!!"); }
                }
            }
            catch (Exception ex)
            {
                ShowToast("Chyba " + this.GetType().Name + " NactiNastavMinIdErrorLogu!" + System.Environment.NewLine + ex.Message);
                ErrorLogZapisZaznam(1, "Chyba " + this.GetType().Name + " NactiNastavMinIdErrorLogu!" + System.Environment.NewLine + ex.Message);
            }
        }//private void NactiNastavMinIdErrorLogu()
    }
}
