/*
 * Shows the program's About screen, whose controls are laid out in one of two modes, and helps the
 * user start a remote-support session. In normal mode the screen shows version info and buttons
 * for the log, web help and remote support. In update mode it shows only a version-check button,
 * which raises a static event and closes the screen. The remote-support path checks that two
 * packages are installed. For each missing one it posts a dialog that leads either to the Play
 * Store or to a download-and-install flow for the add-on APK. That flow retries once on a second
 * domain if the download fails.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Support.V4.Content;

namespace Spedice
{
    /// <summary>
    /// SingleInstance launch mode puts this activity in its own task, which is why the close paths
    /// prefer FinishAndRemoveTask on API 21 and later.
    /// </summary>
    [Activity(Label = "O programu SPEDICE řidič", MainLauncher = false, LaunchMode = LaunchMode.SingleInstance, Icon = "@mipmap/ic_spedice_oble_ridic", Theme = "@style/ThemeSpedice", ScreenOrientation = (ScreenOrientation.Portrait))]
    public class O_Programu : Activity
    {
        /// <summary>
        /// Spinner shown while the add-on APK downloads and hidden on most exits from the download
        /// handler; it starts hidden in OnCreate.
        /// </summary>
        ProgressBar progressBar_oProgramu;

        /// <summary>
        /// Static event raised with Application.Context as sender and true when the version-check
        /// button is pressed, just before this screen finishes.
        /// </summary>
        internal static event EventHandler<bool> KonecAplikaceMainActivity;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                // A window feature must be requested before SetContentView adds content, so this
                // runs first. A failure is swallowed so the layout still loads.
                Window.RequestFeature(Android.Views.WindowFeatures.NoTitle); // odstranění titulku
            }
            catch { }

            // Any failure while wiring up the layout is logged at level 1 and shown as a toast
            // instead of crashing the activity.
            try
            {
                SetContentView(Resource.Layout.o_programu);

                ImageButton imageButton_zavrit = FindViewById<ImageButton>(Resource.Id.imageButton_zavrit);
                EditText editText_oProgramu_app_verze_info1 = FindViewById<EditText>(Resource.Id.editText_oProgramu_app_verze_info1);
                EditText editText_oProgramu_app_verze_info2 = FindViewById<EditText>(Resource.Id.editText_oProgramu_app_verze_info2);
                EditText editText_oProgramu_app_verze_info3 = FindViewById<EditText>(Resource.Id.editText_oProgramu_app_verze_info3);
                EditText editText_oProgramu_app_verze = FindViewById<EditText>(Resource.Id.editText_oProgramu_app_verze);
                // Builds one line from the global version name, build number and date, for example
                // "Verze: X v.3   Datum: D".
                editText_oProgramu_app_verze.Text = "Verze: " + GlobalVars.VerzeNazev + " v." + GlobalVars.BetaverzeCislo.ToString() + "   Datum: " + GlobalVars.VerzeDatum;
                Button button_oProgramu_log = FindViewById<Button>(Resource.Id.button_oProgramu_log);
                button_oProgramu_log.Click += Button_oProgramu_log_Click;
                Button button_oProgramu_napoveda = FindViewById<Button>(Resource.Id.button_oProgramu_napoveda);
                // Opens the web help page through an ActionView intent. If no activity can handle
                // it, the exception is logged and shown as a toast.
                button_oProgramu_napoveda.Click += delegate
                {
                    try
                    {
                        Android.Net.Uri uri = Android.Net.Uri.Parse("https://info.freight-backup.example/spedice-ridic-napoveda-programu/");
                        Intent intent = new Intent(Intent.ActionView, uri);
                        this.StartActivity(intent);
                    }
                    catch (System.Exception exc)
                    {
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA spuštění nápovědy na webu!" + System.Environment.NewLine + exc.Message);
                        Funkce.ShowToast("CHYBA spuštění aktivity nápovědy na webu!" + System.Environment.NewLine + exc.Message, false);
                    }
                };
                Button button_oProgramu_teamViewer = FindViewById<Button>(Resource.Id.button_oProgramu_teamViewer);
                button_oProgramu_teamViewer.Click += Button_oProgramu_teamViewer_Click;

                Button button_OverVerzi = FindViewById<Button>(Resource.Id.button_OverVerzi);
                progressBar_oProgramu = FindViewById<ProgressBar>(Resource.Id.progressBar_oProgramu);
                // Kept hidden until a download of the add-on starts.
                progressBar_oProgramu.Visibility = Android.Views.ViewStates.Gone;

                // Update mode hides every info field and action button, including the close
                // button. This leaves the version-check button as the only way out.
                if (GlobalVars.ZobrazitAktualizaceProgramu)
                {
                    editText_oProgramu_app_verze_info1.Visibility = Android.Views.ViewStates.Gone;
                    editText_oProgramu_app_verze_info2.Visibility = Android.Views.ViewStates.Gone;
                    editText_oProgramu_app_verze_info3.Visibility = Android.Views.ViewStates.Gone;
                    button_oProgramu_log.Visibility = Android.Views.ViewStates.Gone;
                    button_oProgramu_napoveda.Visibility = Android.Views.ViewStates.Gone;
                    button_oProgramu_teamViewer.Visibility = Android.Views.ViewStates.Gone;

                    // The flag is cleared and persisted at once, so the next time this screen
                    // opens it shows the normal layout.
                    GlobalVars.ZobrazitAktualizaceProgramu = false;
                    Funkce.Shared_preferences_bool_ulozit("ZobrazitAktualizaceProgramu", GlobalVars.ZobrazitAktualizaceProgramu, this);
                    button_OverVerzi.Visibility = Android.Views.ViewStates.Visible;
                    imageButton_zavrit.Visibility = Android.Views.ViewStates.Gone;
                }
                else
                {
                    editText_oProgramu_app_verze_info1.Visibility = Android.Views.ViewStates.Visible;
                    editText_oProgramu_app_verze_info2.Visibility = Android.Views.ViewStates.Visible;
                    editText_oProgramu_app_verze_info3.Visibility = Android.Views.ViewStates.Visible;
                    button_oProgramu_log.Visibility = Android.Views.ViewStates.Visible;
                    button_oProgramu_napoveda.Visibility = Android.Views.ViewStates.Visible;
                    button_oProgramu_teamViewer.Visibility = Android.Views.ViewStates.Visible;
                    button_OverVerzi.Visibility = Android.Views.ViewStates.Gone;
                    imageButton_zavrit.Visibility = Android.Views.ViewStates.Visible;
                }

                // FinishAndRemoveTask also drops this activity's own task from the recent-apps
                // list. Before API 21 only Finish is available.
                imageButton_zavrit.Click += delegate
                {
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        FinishAndRemoveTask();
                    }
                    else
                    {
                        Finish();
                    }
                };

                button_OverVerzi.Click += delegate
                {
                    // The event is raised before the activity finishes.
                    KonecAplikaceMainActivity(Application.Context, true);
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        FinishAndRemoveTask();
                    }
                    else
                    {
                        Finish();
                    }
                };
            }
            catch (System.Exception exc)
            {
                Funkce.ErrorLogZapisZaznam(1, "CHYBA spuštění aktivity O PROGRAMU!" + System.Environment.NewLine + exc.Message);
                Funkce.ShowToast("CHYBA spuštění aktivity O PROGRAMU!" + System.Environment.NewLine + exc.Message, false);
            }
        }

        /// <summary>
        /// Opens the program log screen. If the start fails, the user gets a toast and the failure
        /// is logged at level 1.
        /// </summary>
        private void Button_oProgramu_log_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.StartActivity(typeof(LogSpedice));
            }
            catch (Exception exc)
            {
                Funkce.ShowToast("Nepovedlo se spustit Log programu!" + System.Environment.NewLine + exc.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Nepovedlo se spustit Log programu:" + exc.Message);
            }
        }

        private void Button_oProgramu_teamViewer_Click(object sender, System.EventArgs e)
        {
            TeamViewer_Spusteni();
        }

        /// <summary>
        /// Runs the package checks and the launch on a background task, so the package-manager
        /// queries do not block the click handler.
        /// </summary>
        internal void TeamViewer_Spusteni()
        {
            bool team_je_nainstalovan = false;

            Task.Run(() =>
            {
                // False whenever at least one of the two packages is missing. In that case the
                // check has already queued dialogs for the user, and nothing is launched here.
                team_je_nainstalovan = TeamViewer_JeNainstalovan();

                if (team_je_nainstalovan)
                {
                    try
                    {
                        // Launch intent for the installed support app, started only when both
                        // packages are present.
                        Intent ti = PackageManager.GetLaunchIntentForPackage("com.teamviewer.quicksupport.market");
                        this.StartActivity(ti);
                    }
                    catch (Exception exTV)
                    {
                        Funkce.ShowToast("Nepovedlo se spustit TeamViewer!" + System.Environment.NewLine + exTV.Message, false);
                        Funkce.ErrorLogZapisZaznam(1, "Nepovedlo se spustit TeamViewer:" + exTV.Message);
                    }

                    // Once both packages are installed, the add-on installer left in the Downloads
                    // folder is deleted if it is still there.
                    string cesta_doplnek_smazat_lokal = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "TeamViewerQSAddon.apk");
                    if (System.IO.File.Exists(cesta_doplnek_smazat_lokal))
                    {
                        System.IO.File.Delete(cesta_doplnek_smazat_lokal);
                    }
                }
            });
        }

        /// <summary>
        /// Checks both packages independently, so when both are missing two dialogs are posted.
        /// Dialogs are queued through RunOnUiThread because this runs on a background task. The
        /// method returns without waiting for the user's answer.
        /// </summary>
        private bool TeamViewer_JeNainstalovan()
        {
            bool team_je_nainstalovan_QuickSupport = false;
            bool team_je_nainstalovan_Add_on = false;

            if (IsAppInstalled("com.teamviewer.quicksupport.market"))
            {
                team_je_nainstalovan_QuickSupport = true;
            }
            else
            {
                team_je_nainstalovan_QuickSupport = false;

                RunOnUiThread(() =>
                {
                    new Android.App.AlertDialog.Builder(this)
                        .SetTitle("CHYBĚJÍCÍ APLIKACE")
                        .SetMessage("TeamViewer Quicksupport není na zařízení nainstalován!" + System.Environment.NewLine + "Prosím proveďte nejprve instalaci z Obchodu Play tlačítkem OK...")
                        .SetPositiveButton("OK", (senderAlert, args) =>
                        {
                            // Sends the user to the store listing for the missing support app.
                            ObchodPlay_OtevritAplikaci("com.teamviewer.quicksupport.market");
                        })
                        .SetNegativeButton("Zrušit", (senderAlert, args) =>
                        {
                            // void
                        })
                        .Show();
                });
            }

            if (IsAppInstalled("com.teamviewer.quicksupport.addon.aosp"))
            {
                team_je_nainstalovan_Add_on = true;
            }
            else
            {
                team_je_nainstalovan_Add_on = false;

                RunOnUiThread(() =>
                {
                    new Android.App.AlertDialog.Builder(this)
                        .SetTitle("CHYBĚJÍCÍ APLIKACE")
                        .SetMessage("Doplněk TeamViewer není na zařízení nainstalován!" + System.Environment.NewLine + "Prosím proveďte nejprve instalaci doplňku po jeho stažení ...")
                        .SetPositiveButton("OK", (senderAlert, args) =>
                        {
                            // Starts downloading the add-on APK, which is then offered to the
                            // system installer.
                            TeamViewer_StazeniDoplnku_Spusteni();
                        })
                        .SetNegativeButton("Zrušit", (senderAlert, args) =>
                        {
                            // void
                        })
                        .Show();
                });
            }

            // True only if both packages were found.
            return team_je_nainstalovan_QuickSupport && team_je_nainstalovan_Add_on;
        }

        /// <summary>
        /// GetPackageInfo throws NameNotFoundException for an unknown package, so reaching the next
        /// line means it is installed. Both outcomes are logged at level 0.
        /// </summary>
        private bool IsAppInstalled(string jmeno_balicku)
        {
            PackageManager pm = this.PackageManager;
            bool app_installed = false;
            try
            {
                pm.GetPackageInfo(jmeno_balicku, PackageInfoFlags.Activities);
                app_installed = true;

                Funkce.ErrorLogZapisZaznam(0, "Test nainstalované aplikace '" + jmeno_balicku + "' - je nainstalováno!");
            }
            catch (PackageManager.NameNotFoundException e)
            {
                app_installed = false;

                Funkce.ErrorLogZapisZaznam(0, "Test nainstalované aplikace '" + jmeno_balicku + "' - NENÍ nainstalováno: " + e.Message);
            }
            return app_installed;
        }

        /// <summary>
        /// Downloads the add-on APK from the current global domain into the Downloads folder, then
        /// opens the system installer on it. If the download fails on the primary domain, the
        /// global domain is switched to the backup and the method calls itself once more.
        /// </summary>
        private void TeamViewer_StazeniDoplnku_Spusteni()
        {
            string cesta_doplnek_ulozit_lokal = "";
            try
            {
                progressBar_oProgramu.Visibility = Android.Views.ViewStates.Visible;

                WebClient webClient = new WebClient();

                var nazevSoubor = "TeamViewerQSAddon.apk";

                // The current tick count is appended as a query string, so each request gets a
                // distinct URL.
                string vyslednaURLdoplnek = GlobalVars.WWW_adresa_TRAFO_domena + "/software/spedice-android-ridic/" + nazevSoubor + "?" + DateTime.Now.Ticks.ToString();

                Uri URLdoplnek = null;

                UriBuilder URLdoplnekBuilder = new UriBuilder(vyslednaURLdoplnek);
                if (URLdoplnekBuilder.Scheme == Uri.UriSchemeHttp)
                {
                    URLdoplnekBuilder.Scheme = Uri.UriSchemeHttps;
                    if (URLdoplnekBuilder.Port == 80)
                    {
                        URLdoplnekBuilder.Port = -1;
                    }
                }

                URLdoplnek = URLdoplnekBuilder.Uri;

                cesta_doplnek_ulozit_lokal = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, nazevSoubor);

                // Any earlier copy is removed before the new download, so the file found later can
                // only come from this download.
                if (System.IO.File.Exists(cesta_doplnek_ulozit_lokal))
                {
                    System.IO.File.Delete(cesta_doplnek_ulozit_lokal);
                }

                Funkce.ErrorLogZapisZaznam(0, "Stahování doplňku '" + nazevSoubor + "'");

                // Runs when DownloadDataAsync finishes. The client is disposed first because each
                // call of this method creates its own client.
                webClient.DownloadDataCompleted += (s, e) =>
                {
                    webClient.Dispose();
                    if (e.Error != null)
                    {
                        // Errors are sorted by their message text: unreachable-network texts get a
                        // "no internet" toast, a certificate/authentication failure gets its own
                        // message, and anything else is reported as a general download error.
                        if (e.Error.Message.Contains("Network is unreachable") ||
                            e.Error.Message.Contains("NameResolutionFailure") ||
                            e.Error.Message.Contains("Connection refused") ||
                            e.Error.Message.Contains("Connection timed out") ||
                            e.Error.Message.Contains("The operation has timed out") ||
                            e.Error.Message.Contains("ReceiveFailure") ||
                            e.Error.Message.Contains("Network subsystem is down") ||
                            e.Error.Message.Contains("No route to host"))
                        {
                            Funkce.ErrorLogZapisZaznam(0, "CHYBA internetu při stažení doplňku '" + nazevSoubor + "': " + e.Error.Message);
                            Funkce.ShowToast("Není připojení na internet. Soubor doplňku '" + nazevSoubor + "' nebyl stažen.", false);
                        }
                        else if (e.Error.Message.Contains("TrustFailure") && e.Error.Message.Contains("Authentication failed"))
                        {
                            Funkce.ErrorLogZapisZaznam(1, "CHYBA certifikátu webu při stažení doplňku '" + nazevSoubor + "!" + System.Environment.NewLine + e.Error.Message);
                            Funkce.ShowToast("CHYBA certifikátu webu!" + System.Environment.NewLine + e.Error.Message, false);
                        }
                        else
                        {
                            Funkce.ErrorLogZapisZaznam(1, "CHYBA při stažení doplňku '" + nazevSoubor + "': " + e.Error.Message);
                            Funkce.ShowToast("CHYBA při stažení doplňku '" + nazevSoubor + "'!" + System.Environment.NewLine + e.Error.Message, false);
                        }

                        // Domain failover: after a failure on the primary domain, the global
                        // domain becomes the backup and a fresh download starts there. After a
                        // failure on the backup, the global domain goes back to the primary and no
                        // retry is made. The global value stays changed for later callers.
                        if (GlobalVars.WWW_adresa_TRAFO_domena == "https://www.freight-main.example")
                        {
                            GlobalVars.WWW_adresa_TRAFO_domena = "https://www.freight-backup.example";

                            TeamViewer_StazeniDoplnku_Spusteni();
                        }
                        else
                        {
                            GlobalVars.WWW_adresa_TRAFO_domena = "https://www.freight-main.example";
                        }

                        Funkce.ErrorLogZapisZaznam(0, "Nedostupnost serveru, nastavena doména " + GlobalVars.WWW_adresa_TRAFO_domena + " při provádění funkce TeamViewer_StazeniDoplnku_Spusteni.");
                        // Only the branch that started a retry returns here. After a backup
                        // failure the domain is now the primary, so control falls through to the
                        // final else, which reports the failure and hides the spinner.
                        if (GlobalVars.WWW_adresa_TRAFO_domena == "https://www.freight-backup.example")
                            return;
                    }
                    if (e.Error == null && e.Result != null)
                    {
                        byte[] fileBytes = e.Result;

                        // A payload under 1,000,000 bytes is treated as a missing add-on. For
                        // example, a 5,000-byte response produces the error toast and dialog, and
                        // nothing is written to disk.
                        if (fileBytes.Length < 1000000)
                        {
                            Funkce.ShowToast("Neexistuje doplněk '" + nazevSoubor + "' ke stažení...", false);
                            new AlertDialog.Builder(this)
                            .SetTitle("CHYBA")
                            .SetMessage("Neexistuje doplněk '" + nazevSoubor + "' ke stažení!")
                            .SetPositiveButton("OK", (senderAlert, args) =>
                            {
                                // void
                            })
                            .Show();
                            progressBar_oProgramu.Visibility = Android.Views.ViewStates.Gone;
                            return;
                        }

                        try
                        {
                            // A write failure is reported and ends the flow before any install is
                            // attempted.
                            File.WriteAllBytes(cesta_doplnek_ulozit_lokal, fileBytes);
                        }
                        catch (Exception exZapis)
                        {
                            Funkce.ShowToast("Chyba, instalátor se nebyl uložen do místního uložiště!" + System.Environment.NewLine + exZapis.Message, false);
                            Funkce.ErrorLogZapisZaznam(1, "Chyba, instalátor se nebyl uložen do místního uložiště: " + exZapis.Message);
                            progressBar_oProgramu.Visibility = Android.Views.ViewStates.Gone;
                            return;
                        }

                        Funkce.ShowToast("Doplněk '" + nazevSoubor + "' stažen, potvrďte a dokončete instalaci...", false);
                        Funkce.ErrorLogZapisZaznam(0, "Doplněk '" + nazevSoubor + "' stažen...");
                        progressBar_oProgramu.Visibility = Android.Views.ViewStates.Gone;

                        Java.IO.File file = new Java.IO.File(cesta_doplnek_ulozit_lokal);

                        // Checks again that the written file is really on disk before building an
                        // install intent for it.
                        if (System.IO.File.Exists(cesta_doplnek_ulozit_lokal))
                        {
                            Android.Net.Uri pathFile = null;

                            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                            {
                                try
                                {
                                    // If the FileProvider call fails, pathFile stays null and the
                                    // install intent is skipped after the dialog is shown.
                                    pathFile = FileProvider.GetUriForFile(this, "Spedice.Spedice.fileprovider", file);
                                }
                                catch (System.Exception exc)
                                {
                                    Funkce.ErrorLogZapisZaznam(1, "CHYBA získání URI adresy TeamViewr dopňku" + cesta_doplnek_ulozit_lokal.ToString() + " - chyba: " + exc.Message);
                                    new Android.App.AlertDialog.Builder(this)
                                    .SetTitle("CHYBA TeamViewr dopňku")
                                    .SetMessage("nelze získat URI z adresy TeamViewr dopňku: " + System.Environment.NewLine + cesta_doplnek_ulozit_lokal.ToString())
                                    .SetPositiveButton("OK", (senderAlert, args) =>
                                    {
                                        //void
                                    })
                                    .Show();
                                }
                            }
                            else
                            {
                                pathFile = Android.Net.Uri.FromFile(file);
                            }

                            if (pathFile != null)
                            {
                                Intent intent = new Intent(Intent.ActionView);

                                intent.SetDataAndType(pathFile, "application/vnd.android.package-archive");
                                // NewTask lets the installer start in its own task.
                                intent.SetFlags(ActivityFlags.NewTask);
                                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                                {
                                    // On API 24 and later, the URI is also placed in ClipData and
                                    // the grant flags are added, so the installer gets permission
                                    // to read the content URI.
                                    intent.ClipData = ClipData.NewRawUri("", pathFile);
                                    intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                                }

                                this.StartActivity(intent);
                            }
                        }
                        else
                        {
                            Funkce.ShowToast("Chyba, instalátor se nebyl uložen do místního uložiště!", false);
                            Funkce.ErrorLogZapisZaznam(1, "Chyba, instalátor se nebyl uložen do místního uložiště!");
                            return;
                        }
                    }
                    else
                    {
                        Funkce.ShowToast("Chyba, instalátor se nepodařilo stáhnout!", false);
                        Funkce.ErrorLogZapisZaznam(1, "Chyba, instalátor se nepodařilo stáhnout!");
                        progressBar_oProgramu.Visibility = Android.Views.ViewStates.Gone;
                    }
                };

                webClient.DownloadDataAsync(URLdoplnek);
            }
            catch (WebException exweb)
            {
                Funkce.ShowToast("Chyba kontaktování www serveru pro stažení doplňku 'TeamViewerQSAddon.apk'!" + exweb.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba kontaktování www serveru pro stažení doplňku 'TeamViewerQSAddon.apk': " + exweb.Message);
                progressBar_oProgramu.Visibility = Android.Views.ViewStates.Gone;
            }
        }

        /// <summary>
        /// Tries the store app's market scheme first. If no activity handles that scheme,
        /// ActivityNotFoundException switches to the store's web page for the same package id.
        /// </summary>
        private void ObchodPlay_OtevritAplikaci(string jmeno_balicku)
        {
            try
            {
                // Open the market, so we can download the latest version of the client:
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + jmeno_balicku));
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(intent);
                Funkce.ErrorLogZapisZaznam(0, "Obchod Play otevření aplikace '" + jmeno_balicku + "' v primárním marketu.");
            }
            catch (ActivityNotFoundException ex)
            {
                // this is for Amazon devices:
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + jmeno_balicku));
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(intent);
                Funkce.ErrorLogZapisZaznam(0, "Obchod Play otevření aplikace '" + jmeno_balicku + "' v google play: " + ex.Message);
            }
        }
    }
}
