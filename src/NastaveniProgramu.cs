/*
 * Runs the app's settings screen: a portrait activity whose checkboxes mirror flags kept in
 * GlobalVars or shared preferences and write each change back at once. Its buttons open system
 * settings, resend pending GPS, photo and error-log data on background threads, copy the main
 * SQLite file to Downloads, and delete tables or whole database files after confirmation. OnCreate
 * wires every control and raises a global flag that OnDestroy lowers again, so the flag stays set
 * for the life of the screen. OnResume keeps asking the system to exempt the app from battery
 * optimization until it is granted or five requests have been made; the battery dialogs reset that
 * count. Every table deletion runs under GlobalVars.CollisionLock, and most also reset a cached
 * maximum id in GlobalVars.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Environment = System.Environment;

namespace Spedice
{
    /// <summary>
    /// SingleTop makes an intent aimed at this screen reuse the running instance when it is already
    /// on top, instead of stacking a second copy. The portrait lock means turning the device does
    /// not recreate it.
    /// </summary>
    [Activity(Label = "Nastavení programu Spedice",
        MainLauncher = false,
        LaunchMode = LaunchMode.SingleTop,
        Icon = "@mipmap/ic_spedice_oble_ridic",
        Theme = "@style/ThemeSpedice",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class NastaveniProgramu : Activity
    {
        /// <summary>
        /// Looked up once in OnCreate and read again in their Click handlers. A checkbox toggles
        /// its state before Click fires, so each handler reads and saves the new value.
        /// </summary>
        private CheckBox? checkBox_ZobrazovatToasty, checkBox_odesilat_vse, checkBox_stahovat_betaverze, checkBox_Csob_mPosPeriodickySpoustet, checkBox_logovat_timery;
        /// <summary>
        /// Kept as fields because OnResume and the battery dialog change the battery button's
        /// background after OnCreate has returned.
        /// </summary>
        private Button? button_nastaveni_optimalizace_baterie, button_nastaveni_aplikace, button_nastaveni_SporicBaterie;
        /// <summary>
        /// Original background of the battery button, captured in OnCreate before OnResume can
        /// paint it DarkRed. SetBackgroundColor can replace the drawable, so this saved copy is
        /// what the battery dialog's OK handler uses to bring the normal look back.
        /// </summary>
        private Drawable? background_button_battery_optimizations;
        /// <summary>
        /// Raised by one each time OnResume launches the exemption request. When it reaches 5,
        /// OnResume stops asking. Both battery dialogs set it back to 0. Example: the user declines
        /// five times, the count is 5, and the sixth resume shows nothing until a dialog resets it.
        /// </summary>
        private int onresume_count = 0;  // Otevření žádosti o ignorování optimalizace baterie je povoleno max 5x

        /// <summary>
        /// Raises the log flag, hides the title bar, inflates the layout, and fills each checkbox
        /// from its stored value before attaching its Click handler, so the initial assignment
        /// fires no handler. It then wires the buttons. Any failure is logged and toasted, and the
        /// screen stays open with whatever was wired up to that point.
        /// </summary>
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set before anything that can fail and cleared only in OnDestroy, so it is true for
            // as long as this activity exists, even when the rest of OnCreate throws.
            GlobalVars.Aktualne_mam_otevreny_log_neodesilat = true;

            // RequestFeature must run before SetContentView, because Android rejects feature
            // requests once content has been added. Any exception here is swallowed and the screen
            // loads with its default window decoration.
            try
            {
                Window!.RequestFeature(WindowFeatures.NoTitle);
            }
            catch { };

            // One try covers all the wiring. If a view lookup returns null, the next member access
            // throws and none of the handlers after it get attached.
            try
            {
                // Create your application here
                SetContentView(Resource.Layout.nastaveni_programu);

                var textViewOAplikaci = FindViewById<TextView>(Resource.Id.textView_nastaveni);
                // The heading shows the version name taken from GlobalVars.
                textViewOAplikaci!.Text = $"Nastavení programu v. {GlobalVars.VerzeNazev}";

                var tlac_zpet = FindViewById<ImageButton>(Resource.Id.imageButton_nastaveni_zpet);
                var btn_odeslat_data = FindViewById<Button>(Resource.Id.button_GpsAFoto_OdesliData);
                var btn_nastaveni_gps_foto = FindViewById<Button>(Resource.Id.button_Nastaveni_GPS);
                var btn_vymazat_data = FindViewById<Button>(Resource.Id.btnSqlVymazat);
                var btn_dtb_kopie = FindViewById<Button>(Resource.Id.button_dtb_kopie);

                checkBox_ZobrazovatToasty = FindViewById<CheckBox>(Resource.Id.checkBox_ZobrazovatToasty);
                // Copies GlobalVars.ZobrazovatToasty onto the box. The if/else has the same effect
                // as assigning the flag directly.
                if (GlobalVars.ZobrazovatToasty)
                    checkBox_ZobrazovatToasty.Checked = true;
                else
                    checkBox_ZobrazovatToasty.Checked = false;
                // The handler changes the global flag and also stores it under the key
                // zobrazovat_toasty.
                checkBox_ZobrazovatToasty.Click += CheckZobrazovatToasty_Click;

                checkBox_odesilat_vse = FindViewById<CheckBox>(Resource.Id.checkBox_errorlog_odesilat_vse);
                // Taken from the global value, not from preferences. The handler keeps the global
                // and the stored value in step.
                checkBox_odesilat_vse.Checked = GlobalVars.ErrorLog_odesilatVse;
                checkBox_odesilat_vse.Click += CheckBox_errorlog_odesilat_vse_Click;

                checkBox_stahovat_betaverze = FindViewById<CheckBox>(Resource.Id.checkBox_stahovat_betaverze);
                // Read directly from shared preferences with default false, so beta downloads show
                // as off until the user ticks the box. This screen keeps no GlobalVars copy of the
                // setting.
                checkBox_stahovat_betaverze.Checked = Funkce.Shared_preferences_bool_nacist("stahovat_betaverze", false, Application.Context);
                checkBox_stahovat_betaverze.Click += CheckBox_stahovat_betaverze_Click;

                checkBox_Csob_mPosPeriodickySpoustet = FindViewById<CheckBox>(Resource.Id.checkBox_Csob_mPosPeriodickySpoustet);
                // Default true: with no stored value, periodic mPos start shows as enabled.
                checkBox_Csob_mPosPeriodickySpoustet.Checked = Funkce.Shared_preferences_bool_nacist("Csob_mPosPeriodickySpoustet", true, Application.Context);
                checkBox_Csob_mPosPeriodickySpoustet.Click += checkBox_Csob_mPosPeriodickySpoustet_Click;

                checkBox_logovat_timery = FindViewById<CheckBox>(Resource.Id.checkBox_logovat_timery);
                // Mirrors GlobalVars.LogovatTimery. The handler writes the global and the
                // preference together.
                checkBox_logovat_timery.Checked = GlobalVars.LogovatTimery;
                checkBox_logovat_timery.Click += CheckBox_errorlog_logovat_timery_Click;

                button_nastaveni_optimalizace_baterie = FindViewById<Button>(Resource.Id.button_nastaveni_battery_optimizations);
                // Opens the battery-optimization dialog. OnResume may paint this button dark red
                // in the meantime.
                button_nastaveni_optimalizace_baterie.Click += Button_nastaveni_battery_optimizations_Click;
                // Save! Background for change button to red...
                background_button_battery_optimizations = button_nastaveni_optimalizace_baterie.Background;

                button_nastaveni_aplikace = FindViewById<Button>(Resource.Id.button_errorlog_nastaveni_aplikace);
                // Opens the system page with this app's details.
                button_nastaveni_aplikace.Click += Button_errorlog_nastaveni_aplikace_Click;

                button_nastaveni_SporicBaterie = FindViewById<Button>(Resource.Id.button_nastaveni_SporicBaterie);
                // Opens a dialog leading to the battery saver screen.
                button_nastaveni_SporicBaterie.Click += Button_nastaveni_SporicBaterie_Click;

                // tlačítko mazání uložených dat a databáze
                btn_vymazat_data.LongClick += BtnSqlVymazat_LongClick;
                // A short click clears table contents through a chain of dialogs. A long click
                // deletes whole database files. Both first check that the file at
                // GlobalVars.CestaDbSqlite exists.
                btn_vymazat_data.Click += BtnSqlVymazat_Click;
                

                // tlačítko nastavení GPS a fotoaparátu
                btn_nastaveni_gps_foto.Click += (send, e) =>
                {
                    // Starts the GPS and camera settings screen on top of this one. This screen
                    // stays in the back stack underneath.
                    StartActivity(typeof(GPSHaversine));
                };

                tlac_zpet!.Click += (sender, e) =>
                {
                    // Finish closes the screen. OnDestroy then clears the flag raised at the top
                    // of OnCreate.
                    Finish();
                };

                // pokusí se odeslat data k nezaslanému transportu
                btn_odeslat_data.Click += BtnGpsOdesliData_Click;

                // Tlačítko kopírování databáze do downloads
                btn_dtb_kopie.Click += BtnDtbKopie_Click;
            }
            catch (Exception ex)
            {
                // The log entry is written before the toast, so the record exists even if showing
                // the toast fails.
                Funkce.ErrorLogZapisZaznam(1, $"Chyba startu NastaveníProgramu aktivity!{Environment.NewLine}{ex.Message}");
                Funkce.ShowToast($"Chyba startu NastaveníProgramu aktivity!{Environment.NewLine}{ex.Message}", false);
            }
        }

        /// <summary>
        /// Opens the system app-details page for this package, where the user can review
        /// permissions and battery use. Failures are toasted and logged at level 1.
        /// </summary>
        private void Button_errorlog_nastaveni_aplikace_Click(object? sender, EventArgs e)
        {
            try
            {
                // Open setting information for app
                Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                // Starting an activity from the application context, not from an activity,
                // requires the NEW_TASK flag, otherwise Android refuses the start.
                intent.AddFlags(ActivityFlags.NewTask);
                // A package URI with this app's name picks this app's own page. The null fragment
                // leaves the URI as just package:<name>.
                Android.Net.Uri? uri = Android.Net.Uri.FromParts("package", Application.Context.PackageName, null);
                intent.SetData(uri);
                Application.Context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                Funkce.ShowToast($"Chyba otevření nastavení aplikace!{Environment.NewLine}{ex.Message}", false);
                Funkce.ErrorLogZapisZaznam(1, $"Chyba otevření nastavení aplikace!{Environment.NewLine}{ex.Message}");
            }
        }

        /// <summary>
        /// Shows an explanatory dialog. OK opens the system list of battery-optimized apps,
        /// restores the button's normal background and resets the OnResume counter. After the
        /// dialog is shown, the vendor package scan is logged.
        /// </summary>
        private void Button_nastaveni_battery_optimizations_Click(object? sender, EventArgs e)
        {
            try
            {
                // Ručně spravovat opimalizace spotřeby baterie pro program Spedice pro nepřerušené načítání GPS na pozadí
                if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
                {
                    // The try covers only building and showing the dialog. The OK lambda runs
                    // later, when the user taps it, outside this try.
                    new AlertDialog.Builder(this)
                        .SetTitle("NASTAVTE SPOUŠTĚNÍ PROGRAMU NA POZADÍ")
                        .SetMessage("V systémovém nastavení 'Baterie' nastavte ve 'Spouštění aplikací' ruční spravování programu Spedice řidič (neoptimalizováno) - umožněte spouštění programu na pozadí...")
                    .SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        var intent = new Intent();
                        // This action opens the full list of apps and their optimization state,
                        // not the single-app request that OnResume uses, so the user changes the
                        // setting by hand.
                        intent.SetAction(Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
                        StartActivity(intent);
                        // Puts back the drawable saved in OnCreate, which undoes the DarkRed set
                        // by OnResume.
                        button_nastaveni_optimalizace_baterie!.Background = background_button_battery_optimizations;
                        // With the count at 0, OnResume can launch the exemption request again, up
                        // to five more times, when the user returns from settings.
                        onresume_count = 0;
                    })
                    .Show();
                }
                else
                {
                    new AlertDialog.Builder(this)
                        .SetTitle("NÍZKÁ VERZE ANDROIDU")
                        .SetMessage("Verze androidu zařízení nedokáže nastavovat optimalizaci úspory baterie...")
                    .SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        // Nothing...
                    })
                    .Show();
                };
            }
            catch (Exception ex)
            {
                Funkce.ShowToast($"Chyba otevření žádosti o ingorování úspory baterie!{Environment.NewLine}{ex.Message}", false);
                Funkce.ErrorLogZapisZaznam(1, $"Chyba otevření žádosti o ingorování úspory baterie!{Environment.NewLine}{ex.Message}");
            }
            // Called directly on the UI thread as soon as the dialog is shown, not when the user
            // answers. The installed-package scan therefore runs on every click, on every Android
            // version, whether or not settings get opened.
            LogDeviceBrandActivities(this.ApplicationContext);
        }

        /// <summary>
        /// Same dialog pattern as the battery-optimization button, but OK opens the battery saver
        /// screen and leaves the button background alone.
        /// </summary>
        private void Button_nastaveni_SporicBaterie_Click(object? sender, EventArgs e)
        {
            try
            {
                // Spořič baterie může mít vliv na periodicky prováděné akce programu... 
                if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
                {
                    new AlertDialog.Builder(this)
                        .SetTitle("SPOŘIČ BATERIE")
                        .SetMessage("V systémovém nastavení vypněte spořič baterie.")
                    .SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        // The battery saver screen is reached by its plain action string, with no
                        // extra data.
                        var intent = new Intent("android.settings.BATTERY_SAVER_SETTINGS");
                        StartActivity(intent);
                        // Lets OnResume request the exemption again after the user comes back from
                        // the saver screen.
                        onresume_count = 0;
                    })
                    .Show();
                }
                else
                {
                    new AlertDialog.Builder(this)
                        .SetTitle("NÍZKÁ VERZE ANDROIDU")
                        .SetMessage("Verze androidu zařízení nedokáže nastavovat optimalizaci úspory baterie...")
                    .SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        // Nothing...
                    })
                    .Show();
                };
            }
            catch (Exception ex)
            {
                Funkce.ShowToast($"Chyba otevření žádosti o ingorování úspory baterie!{Environment.NewLine}{ex.Message}", false);
                Funkce.ErrorLogZapisZaznam(1, $"Chyba otevření žádosti o ingorování úspory baterie!{Environment.NewLine}{ex.Message}");
            }
        }

        /// <summary>
        /// Shows both toasts at once and starts three separate threads: GPS, photos and the error
        /// log. They are never joined, so the toasts only announce the start, and the uploads may
        /// overlap and finish in any order.
        /// </summary>
        private void BtnGpsOdesliData_Click(object? sender, EventArgs e)
        {
            Toast.MakeText(this, "Odesílání GPS dat...", ToastLength.Short).Show();
            new Thread(() =>
            {
                // Reads pending GPS actions and tries to send them. The work runs off the UI
                // thread, so it cannot touch views directly.
                Funkce.NeprovedeneAkceGPS_NactiOdesli();
            }).Start();

            Toast.MakeText(this, "Odesílání Fotografií...", ToastLength.Short).Show();
            new Thread(() =>
            {
                Funkce.NeprovedeneAkceFOTO_NactiOdesli();
            }).Start();

            new Thread(() =>
            {
                // Odesílá NeproveddeneAkce ErrorLog
                Funkce.Proved_webovou_akci_ErrorLog();
            }).Start();
        }

        /// <summary>
        /// Keeps GlobalVars.LogovatTimery and its stored preference equal. The main activity's
        /// context is used when GlobalVars holds one, otherwise the application context.
        /// </summary>
        private void CheckBox_errorlog_logovat_timery_Click(object? sender, EventArgs e)
        {
            if (checkBox_logovat_timery!.Checked)
            {
                GlobalVars.LogovatTimery = true;
                Funkce.Shared_preferences_bool_ulozit("LogovatTimery", true, (GlobalVars.Context_main_activity ?? Application.Context));
            }
            else
            {
                GlobalVars.LogovatTimery = false;
                Funkce.Shared_preferences_bool_ulozit("LogovatTimery", false, (GlobalVars.Context_main_activity ?? Application.Context));
            }
        }

        /// <summary>
        /// Only the preference stripped of any global copy is written. Exceptions from the
        /// preference write are toasted and logged at level 1.
        /// </summary>
        private void CheckBox_stahovat_betaverze_Click(object? sender, EventArgs e)
        {
            try
            {
                // Saves the box's new state under the key stahovat_betaverze in
                // application-context preferences.
                if (checkBox_stahovat_betaverze!.Checked)
                {
                    // Je zaškrtnuto
                    Funkce.Shared_preferences_bool_ulozit("stahovat_betaverze", true, Application.Context);
                }
                else
                {
                    // Není zaškrtlé
                    Funkce.Shared_preferences_bool_ulozit("stahovat_betaverze", false, Application.Context);
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, $"Chyba nastavení stahování betaverze!{Environment.NewLine}{ex.Message}", ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, $"Chyba nastavení stahování betaverze: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores the mPos periodic-start choice under Csob_mPosPeriodickySpoustet. Nothing in
        /// GlobalVars changes here, so the choice applies wherever the preference is read next.
        /// </summary>
        private void checkBox_Csob_mPosPeriodickySpoustet_Click(object? sender, EventArgs e)
        {
            try
            {
                if (checkBox_Csob_mPosPeriodickySpoustet!.Checked)
                {
                    // Je zaškrtnuto
                    Funkce.Shared_preferences_bool_ulozit("Csob_mPosPeriodickySpoustet", true, Application.Context);
                }
                else
                {
                    // Není zaškrtlé
                    Funkce.Shared_preferences_bool_ulozit("Csob_mPosPeriodickySpoustet", false, Application.Context);
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, $"Chyba nastavení periodického spouštění CSOB mPos!{Environment.NewLine}{ex.Message}", ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, $"Chyba nastavení periodického spouštění CSOB mPos: {ex.Message}");
            }
        }

        /// <summary>
        /// Updates GlobalVars.ErrorLog_odesilatVse first, then stores it. There is no try here, so
        /// a failing preference write throws out of the Click handler.
        /// </summary>
        private void CheckBox_errorlog_odesilat_vse_Click(object? sender, EventArgs e)
        {
            if (checkBox_odesilat_vse!.Checked)
            {
                GlobalVars.ErrorLog_odesilatVse = true;
                Funkce.Shared_preferences_bool_ulozit("ErrorLog_odesilatVse", true, (GlobalVars.Context_main_activity ?? Application.Context));
            }
            else
            {
                GlobalVars.ErrorLog_odesilatVse = false;
                Funkce.Shared_preferences_bool_ulozit("ErrorLog_odesilatVse", false, (GlobalVars.Context_main_activity ?? Application.Context));
            }
        }

        /// <summary>
        /// Changes the global toast flag, then stores it using this activity as the context, unlike
        /// the other handlers, which use the application or main-activity context.
        /// </summary>
        private void CheckZobrazovatToasty_Click(object? sender, EventArgs e)
        {
            try
            {
                if (checkBox_ZobrazovatToasty!.Checked)
                {
                    // Je zaškrtnuto
                    GlobalVars.ZobrazovatToasty = true;
                    // Ukládá do trvalé paměti telefonu
                    Funkce.Shared_preferences_bool_ulozit("zobrazovat_toasty", true, this);
                }
                else
                {
                    // Není zaškrtlé
                    GlobalVars.ZobrazovatToasty = false;
                    // Ukládá do trvalé paměti telefonu
                    Funkce.Shared_preferences_bool_ulozit("zobrazovat_toasty", false, this);
                }                
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, $"Chyba změny stavu zobrazování provozních hlášení!{Environment.NewLine}{ex.Message}", ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, $"Chyba změny stavu zobrazování provozních hlášení: {ex.Message}");
            }
        }

        /// <summary>
        /// Copies the main SQLite file into the Downloads folder on external storage, under the
        /// fixed name SpediceDB.sqlite. Errors appear in a dialog and are logged at level 2.
        /// </summary>
        private void BtnDtbKopie_Click(object? sender, EventArgs e)
        {
            try
            {
                // kopírování databáze do downloads... pro ladění
                if (File.Exists(GlobalVars.CestaDbSqlite))
                {
                    // Joins the external storage root with the standard Downloads folder name.
                    var dlDir = Path.Combine(Android.OS.Environment.ExternalStorageDirectory!.AbsolutePath, Android.OS.Environment.DirectoryDownloads);
                    var dlPath = Path.Combine(dlDir, "SpediceDB.sqlite");
                    // Overwrite is true, so each copy replaces the previous one. Only the main
                    // file is copied; any -journal file next to it is left out.
                    File.Copy(GlobalVars.CestaDbSqlite, dlPath, true);

                    Toast.MakeText(this, "Databáze zkopírována do souboru:" + Environment.NewLine + dlPath, ToastLength.Long).Show();
                }
                else
                {
                    Toast.MakeText(this, "Databáze neexistuje...", ToastLength.Long).Show();
                }
            }
            catch (Exception ex)
            {
                // A dialog, not a toast, so the full exception message stays on screen until
                // dismissed.
                new AlertDialog.Builder(this)
                    .SetTitle("Chyba kopírování databáze do downloads! ")
                    .SetMessage($"{ex.Message}")
                    .SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        // nic se neprovádí
                    })
                    .Show();
                Funkce.ErrorLogZapisZaznam(1, $"Chyba kopírování databáze do downloads: {ex.Message}");
            }
        }

        /// <summary>
        /// Long click: only when the main database file exists, it shows two confirmation dialogs
        /// at once. One deletes the main file and its journal, the other deletes the photo database
        /// file and its journal.
        /// </summary>
        private void BtnSqlVymazat_LongClick(object? sender, View.LongClickEventArgs e)
        {
            // tlačítko long click smazání souborů databáze
            if (File.Exists(GlobalVars.CestaDbSqlite))
            {
                // Both dialogs are shown straight away without waiting for each other, so the user
                // confirms or refuses each file separately.
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("SqLite databáze");
                alert.SetMessage("Vymazat soubor dtabáze?");
                alert.SetPositiveButton("Vymazat!!!", (senderAlert, args) =>
                {
                    try
                    {
                        // Deletes the file while GlobalVars.Databaze may still hold a connection
                        // to it. No lock is taken here, unlike the table deletions on a short
                        // click.
                        File.Delete(GlobalVars.CestaDbSqlite);
                        Toast.MakeText(this, "Databáze vymazaná z cesty:" + Environment.NewLine + GlobalVars.CestaDbSqlite, ToastLength.Long).Show();
                    }
                    catch (Exception ex)
                    {
                        new AlertDialog.Builder(this)
                            .SetTitle("Chyba mazání databáze! ")
                            .SetMessage($"{ex.Message}")
                            .SetPositiveButton("OK", (senderAlert1, args1) =>
                            {
                                // nic se neprovádí
                            })
                            .Show();
                        Funkce.ErrorLogZapisZaznam(1, $"Chyba mazání databáze: {ex.Message}");
                    }

                    // Smaž i journal pro sql databázi
                    if (File.Exists(GlobalVars.CestaDbSqlite + "-journal"))
                    {
                        try
                        {
                            File.Delete(GlobalVars.CestaDbSqlite + "-journal");
                            Toast.MakeText(this, "Journal databáze vymazán z cesty:" + Environment.NewLine + GlobalVars.CestaDbSqlite + "-journal", ToastLength.Long).Show();
                            // vloží se do sqlite znovu na začátek práce
                        }
                        catch (Exception ex)
                        {
                            new AlertDialog.Builder(this)
                                .SetTitle("Chyba mazání journal databáze! ")
                                .SetMessage($"{ex.Message}")
                                .SetPositiveButton("OK", (senderAlert2, args2) =>
                                {
                                    // nic se neprovádí
                                })
                                .Show();
                            Funkce.ErrorLogZapisZaznam(1, $"Chyba mazání journal databáze: {ex.Message}");
                        }
                    }
                });
                alert.SetNegativeButton("NEmazat", (senderAlert, args) =>
                {
                    Toast.MakeText(this, "Neprovedeno promazání zabulky ZASILKA...", ToastLength.Short).Show();
                });
                Dialog dialog = alert.Create();
                dialog.Show();

                // Dialog pro mazání foto srátě
                AlertDialog.Builder alert_foto = new AlertDialog.Builder(this);
                alert_foto.SetTitle("SqLite databáze FOTO");
                alert_foto.SetMessage("Vymazat soubor dtabáze FOTO?");
                alert_foto.SetPositiveButton("Vymazat!!!", (senderAlert, args) =>
                {
                    try
                    {
                        // Removes the photo database file at GlobalVars.CestaDbSqliteFoto,
                        // separate from the main file deleted by the first dialog.
                        File.Delete(GlobalVars.CestaDbSqliteFoto);
                        Toast.MakeText(this, "Databáze FOTO byla vymazaná z cesty:" + Environment.NewLine + GlobalVars.CestaDbSqliteFoto, ToastLength.Long).Show();
                    }
                    catch (Exception ex)
                    {
                        // The error dialog has no button; it closes with Back or by tapping
                        // outside it.
                        new AlertDialog.Builder(this)
                            .SetTitle("Chyba mazání databáze FOTO! ")
                            .SetMessage($"{ex.Message}")
                            .Show();
                        Funkce.ErrorLogZapisZaznam(1, $"Chyba mazání databáze FOTO: {ex.Message}");
                    }

                    // Smaž i journal pro sql databázi
                    if (File.Exists(GlobalVars.CestaDbSqliteFoto + "-journal"))
                    {
                        try
                        {
                            File.Delete(GlobalVars.CestaDbSqliteFoto + "-journal");
                            Toast.MakeText(this, "Journal databáze FOTO byl vymazán z cesty:" + Environment.NewLine + GlobalVars.CestaDbSqliteFoto + "-journal", ToastLength.Long).Show();
                            // vloží se do sqlite znovu na začátek práce
                        }
                        catch (Exception ex)
                        {
                            new AlertDialog.Builder(this)
                                .SetTitle("Chyba mazání journal databáze FOTO! ")
                                .SetMessage($"{ex.Message}")
                                .Show();
                            Funkce.ErrorLogZapisZaznam(1, $"Chyba mazání journal databáze FOTO: {ex.Message}");
                        }
                    }
                });
                alert_foto.SetNegativeButton("NEmazat", (senderAlert, args) =>
                {
                    Toast.MakeText(this, "Neprovedeno promazání zabulky ZASILKA...", ToastLength.Short).Show();
                });
                Dialog dialog_foto = alert_foto.Create();
                dialog_foto.Show();
            }
            else
            {
                Toast.MakeText(this, "Databáze neexistuje...", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Short click: when the main database exists, it creates and shows one confirmation dialog
        /// per table in a single pass, without waiting for answers. Each OK clears only its own
        /// table, so any subset can be cleared. Failures are shown in a dialog and logged at level
        /// 2.
        /// </summary>
        private void BtnSqlVymazat_Click(object? sender, EventArgs e)
        {
            // tlačítko kliknutí smaže všechna uložená data ZASILKA
            if (File.Exists(GlobalVars.CestaDbSqlite))
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("SqLite");
                alert.SetMessage("Vymazat obsah tabulky ZASILKA?");
                alert.SetPositiveButton("Vymazat!!!", (senderAlert, args) =>
                {
                    try
                    {
                        // DeleteAll runs under GlobalVars.CollisionLock, so it does not interleave
                        // with other code that uses the shared connection under the same lock.
                        lock (GlobalVars.CollisionLock)
                        { 
                            GlobalVars.Databaze!.DeleteAll<Zasilka>(); 
                        }                      
                        // Resets the cached highest id to match the now-empty table. The reset
                        // runs only after DeleteAll has succeeded.
                        GlobalVars.MaxIdZasilka = 0;
                        Toast.MakeText(this, "Tabulka ZASILKA promazána...", ToastLength.Short).Show();
                    }
                    catch (Exception ex)
                    {
                        new AlertDialog.Builder(this)
                            .SetTitle("Chyba výmazu sql dat tabulky ZASILKA!")
                            .SetMessage($"{ex.Message}")
                            .Show();
                        Funkce.ErrorLogZapisZaznam(2, $"Chyba výmazu sql dat tabulky ZASILKA: {ex.Message}");
                    }
                });
                alert.SetNegativeButton("NEmazat", (senderAlert, args) =>
                {
                    Toast.MakeText(this, "Neprovedeno promazání zabulky ZASILKA...", ToastLength.Short).Show();
                });
                Dialog dialog = alert.Create();
                dialog.Show();


                // dialog pro mazání ZASÍLKY ZBOŽÍ
                AlertDialog.Builder alert1 = new AlertDialog.Builder(this);
                alert1.SetTitle("SqLite");
                alert1.SetMessage("Vymazat obsah tabulky ZBOŽÍ?");
                // OK here clears two tables in two separate tries, ZasilkaZbozi then
                // ZasilkaZboziZmeneno. A failure in the first does not stop the second.
                alert1.SetPositiveButton("Vymazat!!!", (senderAlert, args) =>
                {
                    try
                    {
                        lock (GlobalVars.CollisionLock)
                        {
                            GlobalVars.Databaze!.DeleteAll<ZasilkaZbozi>();
                        }
                        GlobalVars.MaxIdZbozi = 0;
                        Toast.MakeText(this, "Tabulka ZBOŽÍ promazána...", ToastLength.Short).Show();
                    }
                    catch (Exception ex)
                    {
                        new AlertDialog.Builder(this)
                            .SetTitle("Chyba výmazu sql dat tabulky ZBOŽÍ!")
                            .SetMessage($"{ex.Message}")
                            .Show();
                        Funkce.ErrorLogZapisZaznam(2, $"Chyba výmazu sql dat tabulky ZBOŽÍ: {ex.Message}");
                    }

                    try
                    {
                        lock (GlobalVars.CollisionLock)
                        {
                            GlobalVars.Databaze!.DeleteAll<ZasilkaZboziZmeneno>();
                        }
                        // Resets the counter for the change table as well, because the same OK has
                        // just emptied it.
                        GlobalVars.MaxIdZboziZmeneno = 0;
                        Toast.MakeText(this, "Tabulka ZBOŽÍ ZMĚNA promazána...", ToastLength.Short).Show();
                    }
                    catch (Exception ex)
                    {
                        new AlertDialog.Builder(this)
                            .SetTitle("Chyba výmazu sql dat tabulky ZBOŽÍ ZMĚNA!")
                            .SetMessage($"{ex.Message}")
                            .Show();
                        Funkce.ErrorLogZapisZaznam(2, $"Chyba výmazu sql dat tabulky ZBOŽÍ ZMĚNA: {ex.Message}");
                    }
                });
                alert1.SetNegativeButton("NEmazat", (senderAlert, args) =>
                {
                    Toast.MakeText(this, "Neprovedeno promazání zabulky ZBOŽÍ...", ToastLength.Short).Show();
                });
                Dialog dialog1 = alert1.Create();
                dialog1.Show();



                // dialog pro mazání TRANSPORT
                AlertDialog.Builder alert2 = new AlertDialog.Builder(this);
                alert2.SetTitle("SqLite");
                alert2.SetMessage("Vymazat obsah tabulky TRANSPORT?");
                alert2.SetPositiveButton("Vymazat!!!", (senderAlert, args) =>
                {
                    try
                    {
                        lock (GlobalVars.CollisionLock)
                        {
                            GlobalVars.Databaze!.DeleteAll<Transport>();
                        }
                        GlobalVars.MaxIdTransport = 0;
                        Toast.MakeText(this, "Tabulka TRANSPORT promazána...", ToastLength.Short).Show();
                    }
                    catch (Exception ex)
                    {
                        new AlertDialog.Builder(this)
                            .SetTitle("Chyba výmazu sql dat TRANSPORT!")
                            .SetMessage($"{ex.Message}")
                            .Show();
                        Funkce.ErrorLogZapisZaznam(2, $"Chyba výmazu sql dat TRANSPORT: {ex.Message}");
                    }
                });
                alert2.SetNegativeButton("NEmazat", (senderAlert, args) =>
                {
                    Toast.MakeText(this, "Neprovedeno promazání zabulky TRANSPORT...", ToastLength.Short).Show();
                });
                Dialog dialog2 = alert2.Create();
                dialog2.Show();



                // dialog pro mazání SoupiskyVzdalenosti
                AlertDialog.Builder alert3 = new AlertDialog.Builder(this);
                alert3.SetTitle("SqLite");
                alert3.SetMessage("Vymazat obsah tabulky SoupiskyVzdalenosti?");
                // Distance lists have no cached maximum id here, so only the table is cleared.
                alert3.SetPositiveButton("Vymazat!!!", (senderAlert, args) =>
                {
                    try
                    {
                        lock (GlobalVars.CollisionLock)
                        {
                            GlobalVars.Databaze!.DeleteAll<SoupiskyVzdalenosti>();
                        }
                        Toast.MakeText(this, "Tabulka SoupiskyVzdalenosti promazána...", ToastLength.Short).Show();
                    }
                    catch (Exception ex)
                    {
                        new AlertDialog.Builder(this)
                            .SetTitle("Chyba výmazu sql dat SoupiskyVzdalenosti!")
                            .SetMessage($"{ex.Message}")
                            .Show();
                        Funkce.ErrorLogZapisZaznam(2, $"Chyba výmazu sql dat SoupiskyVzdalenosti: {ex.Message}");
                    }
                });
                alert3.SetNegativeButton("NEmazat", (senderAlert, args) =>
                {
                    Toast.MakeText(this, "Neprovedeno promazání zabulky SoupiskyVzdalenosti...", ToastLength.Short).Show();
                });
                Dialog dialog3 = alert3.Create();
                dialog3.Show();



                // dialog pro mazání ZASÍLKY ZBOŽÍ ZMĚNA
                AlertDialog.Builder alert_change = new AlertDialog.Builder(this);
                alert_change.SetTitle("SqLite");
                alert_change.SetMessage("Vymazat obsah tabulky změn zboží ZasilkaZboziZmeneno?");
                // Clears the same ZasilkaZboziZmeneno table that the ZBOŽÍ dialog also clears.
                // This path leaves GlobalVars.MaxIdZboziZmeneno unchanged.
                alert_change.SetPositiveButton("Vymazat!!!", (senderAlert, args) =>
                {
                    try
                    {
                        lock (GlobalVars.CollisionLock)
                        {
                            GlobalVars.Databaze!.DeleteAll<ZasilkaZboziZmeneno>();
                        }
                        Toast.MakeText(this, "Tabulka ZasilkaZboziZmeneno promazána...", ToastLength.Short).Show();
                    }
                    catch (Exception ex)
                    {
                        new AlertDialog.Builder(this)
                            .SetTitle("Chyba výmazu sql dat ZasilkaZboziZmeneno!")
                            .SetMessage($"{ex.Message}")
                            .Show();
                        Funkce.ErrorLogZapisZaznam(2, $"Chyba výmazu sql dat ZasilkaZboziZmeneno: {ex.Message}");
                    }
                });
                alert_change.SetNegativeButton("NEmazat", (senderAlert, args) =>
                {
                    Toast.MakeText(this, "Neprovedeno promazání zabulky ZasilkaZboziZmeneno...", ToastLength.Short).Show();
                });
                Dialog dialog_change = alert_change.Create();
                dialog_change.Show();
                                

                // SQLITE FOTO mazání všech dat
                if (File.Exists(GlobalVars.CestaDbSqliteFoto))
                {
                    // dialog pro mazání ZasilkaFoto
                    AlertDialog.Builder alertFoto = new AlertDialog.Builder(this);
                    alertFoto.SetTitle("SqLite");
                    alertFoto.SetMessage("Vymazat obsah tabulky ZasilkaFoto?");
                    alertFoto.SetPositiveButton("Vymazat!!!", (senderAlert, args) =>
                    {
                        try
                        {
                            // Uses the separate GlobalVars.DatabazeFoto connection but the same
                            // CollisionLock as the main database.
                            lock (GlobalVars.CollisionLock)
                            {
                                GlobalVars.DatabazeFoto!.DeleteAll<ZasilkaFoto>();
                            }
                            GlobalVars.MaxIdZasilkaFoto = 0;
                            Toast.MakeText(this, "Tabulka ZASILKAFOTO foto promazána...", ToastLength.Short).Show();
                        }
                        catch (Exception ex)
                        {
                            new AlertDialog.Builder(this)
                                .SetTitle("Chyba výmazu sql ZasilkaFoto!")
                                .SetMessage($"{ex.Message}")
                                .Show();
                            Funkce.ErrorLogZapisZaznam(2, $"Chyba výmazu sql ZasilkaFoto: {ex.Message}");
                        }
                    });
                    alertFoto.SetNegativeButton("NEmazat", (senderAlert, args) =>
                    {
                        Toast.MakeText(this, "Neprovedeno promazání zabulky ZasilkaFoto...", ToastLength.Short).Show();
                    });
                    Dialog dialogFoto = alertFoto.Create();
                    dialogFoto.Show();
                }
                else
                {
                    Toast.MakeText(this, "Databáze FOTO neexistuje...", ToastLength.Long).Show();
                }


                // dialog pro mazání ErrorLog
                AlertDialog.Builder alert4 = new AlertDialog.Builder(this);
                alert4.SetTitle("SqLite");
                alert4.SetMessage("Vymazat obsah tabulky ErrorLog?");
                // Clears the error-log table. If that fails, the failure is itself written through
                // ErrorLogZapisZaznam.
                alert4.SetPositiveButton("Vymazat!!!", (senderAlert, args) =>
                {
                    try
                    {
                        lock (GlobalVars.CollisionLock)
                        {
                            GlobalVars.Databaze!.DeleteAll<ErrorLog>();
                        }
                        Toast.MakeText(this, "Tabulka ErrorLog promazána...", ToastLength.Short).Show();
                    }
                    catch (Exception ex)
                    {
                        new AlertDialog.Builder(this)
                            .SetTitle("Chyba výmazu sql dat ErrorLog!")
                            .SetMessage($"{ex.Message}")
                            .Show();
                        Funkce.ErrorLogZapisZaznam(2, $"Chyba výmazu sql dat ErrorLog: {ex.Message}");
                    }
                });
                alert4.SetNegativeButton("NEmazat", (senderAlert, args) =>
                {
                    Toast.MakeText(this, "Neprovedeno promazání zabulky ErrorLog...", ToastLength.Short).Show();
                });
                Dialog dialog4 = alert4.Create();
                dialog4.Show();

                // dialog pro mazání CSOB_uctenka_trida
                AlertDialog.Builder alert5 = new AlertDialog.Builder(this);
                alert5.SetTitle("SqLite");
                alert5.SetMessage("Vymazat obsah tabulky CSOB_uctenka_trida?");
                alert5.SetPositiveButton("Vymazat!!!", (senderAlert, args) =>
                {
                    try
                    {
                        lock (GlobalVars.CollisionLock)
                        {
                            GlobalVars.Databaze!.DeleteAll<CSOB_uctenka_trida>();
                        }
                        // CSOB receipts keep their own cached maximum id, reset together with the
                        // table.
                        GlobalVars.CSOB_MaxIdUctenka = 0;
                        Toast.MakeText(this, "Tabulka CSOB_uctenka_trida promazána...", ToastLength.Short).Show();
                    }
                    catch (Exception ex)
                    {
                        new AlertDialog.Builder(this)
                            .SetTitle("Chyba výmazu sql dat CSOB účtenka!")
                            .SetMessage($"{ex.Message}")
                            .Show();
                        Funkce.ErrorLogZapisZaznam(2, $"Chyba výmazu sql dat CSOB účtenka: {ex.Message}");
                    }
                });
                alert5.SetNegativeButton("NEmazat", (senderAlert, args) =>
                {
                    Toast.MakeText(this, "Neprovedeno promazání zabulky CSOB_uctenka_trida...", ToastLength.Short).Show();
                });
                Dialog dialog5 = alert5.Create();
                dialog5.Show();


                // dialog pro mazání NeprovedeneAkce
                AlertDialog.Builder alert6 = new AlertDialog.Builder(this);
                alert6.SetTitle("SqLite");
                alert6.SetMessage("Vymazat obsah tabulky NeprovedeneAkce?");
                alert6.SetPositiveButton("Vymazat!!!", (senderAlert, args) =>
                {
                    try
                    {
                        lock (GlobalVars.CollisionLock)
                        {
                            GlobalVars.Databaze!.DeleteAll<NeprovedeneAkce>();
                        }
                        // Clearing pending actions discards anything not yet sent, and the cached
                        // maximum id starts again from 0.
                        GlobalVars.MaxIdNeprovedeneAkce = 0;
                        Toast.MakeText(this, "Tabulka NeprovedeneAkce promazána...", ToastLength.Short).Show();
                    }
                    catch (Exception ex)
                    {
                        new AlertDialog.Builder(this)
                            .SetTitle("Chyba výmazu sql dat neprovedené akce!")
                            .SetMessage($"{ex.Message}")
                            .Show();
                        Funkce.ErrorLogZapisZaznam(2, $"Chyba výmazu sql dat neprovedené akce: {ex.Message}");
                    }
                });
                alert6.SetNegativeButton("NEmazat", (senderAlert, args) =>
                {
                    Toast.MakeText(this, "Neprovedeno promazání zabulky NeprovedeneAkce...", ToastLength.Short).Show();
                });
                Dialog dialog6 = alert6.Create();
                dialog6.Show();
            }
            else
            {
                Toast.MakeText(this, "Databáze neexistuje...", ToastLength.Long).Show();
            }   
        }


        /// <summary>
        /// Zaloguje balíčky a aktivity výrobce zařízení související s baterií
        /// </summary>
        public static void LogDeviceBrandActivities(Context context)
        {
            try
            {
                // Get the device brand and manufacturer
                string brand = Build.Brand?.ToLower()?.Trim() ?? "";
                string manufacturer = Build.Manufacturer?.ToLower()?.Trim() ?? "";

                // Get all installed apps
                var packages = context.PackageManager!.GetInstalledPackages(PackageInfoFlags.Activities);

                // Iterate through all packages
                foreach (var package in packages.OrderBy(n => n.PackageName))
                {
                    // Check if the package matches the brand or contains "battery" or "energ"
                    if (package.PackageName!.ToLower().Contains(brand) || package.PackageName.ToLower().Contains(manufacturer) ||
                        package.PackageName.ToLower().Contains("battery") || package.PackageName.ToLower().Contains("baterie") ||
                        package.PackageName.ToLower().Contains("energ"))
                    {
                        // Reset for each package, so the text and the flag describe only the
                        // current package.
                        bool existuje_aktivita = false;
                        string texts_info_packages_aktivity = "";

                        // Log the package name
                        if (package.Activities != null)
                        {
                            // Log all activities of the package
                            foreach (var activity in package.Activities.OrderBy(n => n.Name))
                            {
                                // Example: under com.xyz.powerkeeper, an activity named
                                // com.xyz.powerkeeper.MainActivity matches on the brand, so it is
                                // added even without battery in its name.
                                if (activity.Name!.ToLower().Contains(brand) || activity.Name!.ToLower().Contains(manufacturer) ||
                                    activity.Name!.ToLower().Contains("battery") || activity.Name!.ToLower().Contains("baterie") ||
                                    activity.Name!.ToLower().Contains("energ"))
                                {
                                    // One indented line per matching activity, with the required
                                    // permission appended when it is set, e.g. Activity: a.B -
                                    // Permission: p.
                                    texts_info_packages_aktivity += $"  Activity: {activity.Name}{(string.IsNullOrEmpty(activity.Permission) ? "" : $" - Permission: {activity.Permission}")}\n";
                                    existuje_aktivita = true;
                                }
                            }
                        }

                        // Writes the package name and its activity list as two separate records,
                        // only when at least one activity matched.
                        if (existuje_aktivita)
                        {
                            Funkce.ErrorLogZapisZaznam(0, $"PackageName výrobce: {package.PackageName}");
                            Funkce.ErrorLogZapisZaznam(0, $"Aktivity výrobce: {texts_info_packages_aktivity}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast($"Chyba logování aplikací výrobce zařízení!{Environment.NewLine}{ex.Message}", false);
                Funkce.ErrorLogZapisZaznam(1, $"Chyba logování aplikací výrobce zařízení!{Environment.NewLine}{ex.Message}");
            }
        }

        /// <summary>
        /// Every time the screen comes back to the front, and at most five times until a battery
        /// dialog resets the count, it checks whether the app is exempt from battery optimization.
        /// If not, it marks the battery button dark red and opens the system request for this
        /// package. Closing that request resumes the screen again, which is why the count bounds
        /// the loop.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            try
            {
                // Ochrana, aby se neotevírala patálie při otevírání aktivity... Dáno na maximum pokusů (5)
                if (onresume_count < 5)
                {
                    // IsIgnoringBatteryOptimizations exists only from API 23, so older devices
                    // skip the whole check.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        PowerManager pm = (PowerManager)(GetSystemService(Context.PowerService)!);
                        bool isIgnoringBatteryOptimizations = pm.IsIgnoringBatteryOptimizations(PackageName!);
                        if (!isIgnoringBatteryOptimizations)
                        {
                            // The count is raised inside the lambda, together with the button
                            // change and the intent, so these three steps happen as one unit.
                            RunOnUiThread(() =>
                            {
                                // zvýší se o 1...
                                onresume_count++;
                                // The red color signals that the exemption is missing. The battery
                                // dialog's OK restores the saved drawable.
                                button_nastaveni_optimalizace_baterie!.SetBackgroundColor(Color.DarkRed);
                                Intent intent = new Intent();
                                intent.SetAction(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
                                // The request action needs a package URI naming the app to exempt.
                                // The system then shows a single allow or deny prompt for it.
                                intent.SetData(Android.Net.Uri.Parse("package:" + PackageName));
                                StartActivity(intent);
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast($"Chyba OnResume NastaveniProgramu!{Environment.NewLine}{ex.Message}", false);
                Funkce.ErrorLogZapisZaznam(1, $"Chyba OnResume NastaveniProgramu!{Environment.NewLine}{ex.Message}");
            }
        }
        /// <summary>
        /// Lowers the flag raised at the start of OnCreate, so it is false once the screen is gone.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            GlobalVars.Aktualne_mam_otevreny_log_neodesilat = false;
        }
    }
}
