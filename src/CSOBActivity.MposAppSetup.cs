/*
 * Downloads the payment-terminal service app package, hands it to the system installer, and
 * handles this activity's permission, Bluetooth, back-button and resume logic around that app and
 * its terminal. Downloading starts in CsobMPosService_Stazeni_Spusteni, which first checks the
 * storage read and write permissions. When they are missing, OpravneniZazadat requests them, and
 * OnRequestPermissionsResult restarts the download once all are granted. The finished download is
 * size-checked, written to the Downloads folder and opened with an install intent, after which
 * dialogs guide the user to configure and launch the app. Several paths set
 * CSOB_vynutit_pripojeni_terminalu_onresume, which OnResume consumes to force a terminal
 * connection after a delay, while OnBackPressed and OnResume read the shared terminal state and
 * the ukoncuji_csob_activity flag to decide whether the activity may close or should reconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Views.InputMethods;

using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Spedice
{
    public partial class CSOBActivity : Android.Support.V7.App.AppCompatActivity
    {
        /// <summary>
        /// Starts the download-and-install sequence. It returns early after asking for permissions
        /// and is called again from OpravneniZazadat or OnRequestPermissionsResult once they are
        /// held. The transfer itself is asynchronous, so this method returns while the download
        /// runs, and all later work happens in the WebClient event handlers.
        /// </summary>
        private void CsobMPosService_Stazeni_Spusteni()
        {
            try
            {
                // If the permission check itself throws, the dialog below is shown and execution
                // falls through to the download without requesting anything.
                try
                {
                    // Both permissions are checked together because the package is written to
                    // external storage and then read back for installation; missing either one
                    // leads to a request covering the pair.
                    if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this.ApplicationContext, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted
                        || Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this.ApplicationContext, Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted)
                    {
                        string[] pole_povoleni_stahovani_instalace = {
                        Android.Manifest.Permission.WriteExternalStorage,
                        Android.Manifest.Permission.ReadExternalStorage,
                    };
                        // OpravneniZazadat narrows this list to the permissions still missing, so
                        // only those are requested. The return ends this pass, and the download is
                        // started again from the permission result callback.
                        OpravneniZazadat(pole_povoleni_stahovani_instalace.ToArray(), permissionCode_hromadne);
                        return;
                    }
                }
                catch (Exception exc)
                {
                    RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(this).SetTitle("CHYBA OPRAVNĚNÍ")
                        .SetMessage("Nepodařilo se detekovat oprávnění čtení a zápisu na disk!" + Environment.NewLine + exc.Message)
                        .SetPositiveButton("OK", (senderAlert, args) =>
                        { }).SetCancelable(false).Show();
                    });
                }

                Funkce.ErrorLogZapisZaznam(0, "Stahování CsobMposService.apk z internetu");

                using (WebClient webClient = new WebClient())
                {
                    // The current tick count is appended as a query string, so every request uses
                    // a different URL and no cache can answer with an older copy. The host part
                    // comes from a shared global that the failure handler switches between a
                    // primary and a backup value.
                    string adresa = GlobalVars.WWW_adresa_TRAFO_domena + "/software/spedice-android-ridic/CsobMposService.apk?" + DateTime.Now.Ticks.ToString();
                    Uri uri = new Uri(adresa);
                    // The target is the Downloads folder on external storage. Any earlier copy is
                    // deleted first, so the existence check after writing reflects only this
                    // download.
                    string cesta_csob_ulozit_lokal = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "CsobMposService.apk");
                    if (System.IO.File.Exists(cesta_csob_ulozit_lokal))
                    {
                        System.IO.File.Delete(cesta_csob_ulozit_lokal);
                    }


                    // The bar is switched to determinate mode with a 0 to 100 range, so the
                    // percentage computed in the progress handler maps directly onto it.
                    progressBar_stahovani.Visibility = ViewStates.Visible;
                    textView_progressbar_info.Text = "Stahování instalátoru programu ČSOB mPOS service";
                    textView_progressbar_info.SetTextColor(Color.Orange);
                    progressBar_stahovani.Indeterminate = false;
                    progressBar_stahovani.Max = 100;
                    progressBar_stahovani.Progress = 0;

                    // This counter is shared by all progress events and throttles UI updates to
                    // every 31st event. Starting at 1, events 1 to 30 only raise it to 31; the
                    // 31st event finds it above 30, resets it to 1 and updates the bar.
                    int pomocna_progress_bar_stahovani = 1;
                    //-------------stahování--------------
                    webClient.DownloadProgressChanged += (sender, e) =>
                    {
                        try
                        {
                            Task.Run(() =>
                            {
                                // When the server sends no length, TotalBytesToReceive is not
                                // positive and a fixed fallback divisor is used instead. For
                                // example, 2,050,000 bytes received against the 4,100,000 fallback
                                // sets the bar to 50, and 2,000,000 received of a known 8,000,000
                                // sets it to 25.
                                long nejvetsi_mozna_bytu_ke_stazeni = e.TotalBytesToReceive;
                                if (nejvetsi_mozna_bytu_ke_stazeni <= 0)
                                { nejvetsi_mozna_bytu_ke_stazeni = 4100000; }

                                if (pomocna_progress_bar_stahovani <= 30)
                                {
                                    pomocna_progress_bar_stahovani += 1;
                                    return;
                                }
                                pomocna_progress_bar_stahovani = 1;

                                if (nejvetsi_mozna_bytu_ke_stazeni > 0)
                                {
                                    // Both operands are cast to double before dividing, because
                                    // long division would truncate to 0 until the whole file had
                                    // arrived.
                                    int percentageDone = (int)(((double)e.BytesReceived / (double)nejvetsi_mozna_bytu_ke_stazeni) * 100);
                                    progressBar_stahovani.Progress = percentageDone;
                                }
                            });
                        }
                        catch (Exception exc)
                        {
                            // Only exceptions raised while scheduling the background task reach
                            // this handler; anything thrown inside the Task.Run body stays inside
                            // that task.
                            Funkce.ShowToast("Chyba při průběhu stahování nové verze programu (DownloadProgressChanged)!" + Environment.NewLine + exc.Message, false);
                            Funkce.ErrorLogZapisZaznam(1, "Chyba při průběhu stahování nové verze programu (DownloadProgressChanged)!" + Environment.NewLine + exc.Message);
                        }
                    };
                    //------------stahování------------------		

                    Funkce.ShowToast("Stahování programu ČSOB mPos", false);
                    // Runs once the transfer ends, with either e.Error set or e.Result holding the
                    // whole file in memory. Error handling, the size check, saving, the
                    // configuration dialogs and the install intent then follow in that order.
                    webClient.DownloadDataCompleted += (sender, e) =>
                    {

                        if (e.Error != null)
                        {
                            // Error messages are matched as substrings to separate connectivity
                            // problems from other failures. Only the dialog wording differs, and
                            // both branches go on to the host switch below.
                            if (e.Error.Message.Contains("Network is unreachable") ||
                                e.Error.Message.Contains("NameResolutionFailure") ||
                                e.Error.Message.Contains("Connection refused") ||
                                e.Error.Message.Contains("Connection timed out") ||
                                e.Error.Message.Contains("The operation has timed out") ||
                                e.Error.Message.Contains("ReceiveFailure") ||
                                e.Error.Message.Contains("Network subsystem is down") ||
                                e.Error.Message.Contains("No route to host")
                                )
                            {
                                new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba internetu")
                                    .SetMessage("Není připojení na internet. Programu ČSOB mPos nebyl stažen." + System.Environment.NewLine + e.Error.Message)
                                    .SetPositiveButton("OK", (senderAlert, args) =>
                                    { }).SetCancelable(false).Show();
                            }
                            else
                            {
                                new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba stahování")
                                    .SetMessage("CHYBA při stažení programu ČSOB mPos." + System.Environment.NewLine + e.Error.Message)
                                    .SetPositiveButton("OK", (senderAlert, args) =>
                                    { }).SetCancelable(false).Show();
                            }

                            // Host failover. A failure on the primary host switches the shared
                            // address to the backup and reruns the whole method once. A failure on
                            // the backup, or on any other address, sets the primary without
                            // retrying, so each call makes at most two attempts and the next call
                            // starts from the primary.
                            if (GlobalVars.WWW_adresa_TRAFO_domena == "https://www.primary-host.example")
                            {
                                GlobalVars.WWW_adresa_TRAFO_domena = "https://www.backup-host.example";
                                CsobMPosService_Stazeni_Spusteni();
                            }
                            else
                            {
                                GlobalVars.WWW_adresa_TRAFO_domena = "https://www.primary-host.example";
                            }

                            // The logged domain is the one now in effect after the switch, not the
                            // one that just failed.
                            Funkce.ErrorLogZapisZaznam(0, "Nedostupnost serveru, nastavena doména " + GlobalVars.WWW_adresa_TRAFO_domena + " při provádění funkce CsobMPosService_Stazeni_Spusteni.");

                            return;
                        }

                        if ((e.Result != null))
                        {
                            byte[] newBytes = e.Result;
                            // A body under 1,000,000 bytes is not accepted as the package. The
                            // user is told it is missing, nothing is written and the installer is
                            // not started.
                            if (newBytes.Length < 1000000)
                            {   //chyba stažení souboru
                                new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("CHYBA")
                                    .SetMessage("Neexistuje programu ČSOB mPos po stažení!")
                                    .SetPositiveButton("OK", (senderAlert, args) => { }).Show();

                                Funkce.ErrorLogZapisZaznam(1, "CHYBA! Neexistuje program ČSOB mPos po stažení!");
                                return;
                            }
                            // WriteAllBytes creates the file or overwrites it; the earlier delete
                            // has already removed any old copy.
                            System.IO.File.WriteAllBytes(cesta_csob_ulozit_lokal, newBytes);
                            Funkce.ErrorLogZapisZaznam(0, "Program ČSOB mPos stažen...");

                            // Both dialogs are shown one after the other without waiting, so the
                            // second appears above the first. The user sees the start dialog first
                            // and the battery-settings dialog after dismissing it, and the install
                            // intent below is started independently of either.
                            RunOnUiThread(() =>
                            {
                                progressBar_stahovani.Visibility = ViewStates.Gone;
                                textView_progressbar_info.Text = "Program ČSOB mPos stažen, potvrďte a dokončete instalaci...";

                                new AlertDialog.Builder(this).SetTitle("NASTAVENÍ ÚSPORY ENERGIE")
                                    .SetMessage("V systémovém nastavení 'Baterie' nastavte ve 'Spouštění aplikací' ruční spravování programu 'mPOS Service' a umožněte SPOUŠTĚNÍ NA POZADÍ, jinak NEBUDE FUNGOVAT opětovné automatické PÁROVÁNÍ PLATEBNÍHO TERMINÁLU s telefonem...")
                                    .SetPositiveButton("OK", (senderAlert, args) =>
                                    {
                                        // Opens the general system settings screen, where the user
                                        // is asked to let the service app run in the background.
                                        Intent intent = new Intent();
                                        intent.SetAction(Android.Provider.Settings.ActionSettings);
                                        StartActivity(intent);
                                    })
                                    .SetCancelable(false).Show();

                                new AlertDialog.Builder(this).SetTitle("Spustit ČSOB mPOS")
                                    .SetMessage("Po instalaci ČSOB mPOS je nutné provést spuštění a konfiguraci!" + System.Environment.NewLine +
                                    "Přihlášení do aplikace: 8 znaků bez mezer, ve formátu 'firmCB01', výchozí heslo '1234'" + System.Environment.NewLine +
                                    "Nastavení -> Výběr periferí -> 1.záložka TERMINÁL 'Vybrat terminál', 2.záložka TISKÁRNA 'Nepoužívat tiskárnu' -> OK + zavřít tlačítkem zpět")
                                    .SetPositiveButton("Otevřít ČSOB mPos", (senderAlert, args) =>
                                    {
                                        // Both buttons set the forced-connection flag, so the next
                                        // OnResume waits five seconds and then connects the
                                        // terminal. CSOB_start_mPosApp sets the same flag itself
                                        // only when the launch succeeds, so setting it here also
                                        // covers a failed launch.
                                        CSOB_start_mPosApp();
                                        CSOB_vynutit_pripojeni_terminalu_onresume = true;
                                    })
                                    .SetNegativeButton("Zrušit, již nakonfigurováno", (senderAlert, args) =>
                                    {
                                        this.CSOB_vynutit_pripojeni_terminalu_onresume = true;
                                    })
                                    .SetCancelable(false).Show();
                            });



                            // The Java file object is needed by FileProvider and Uri.FromFile. The
                            // existence check confirms that the write really produced the file
                            // before an install is attempted.
                            using (var filecsob = new Java.IO.File(cesta_csob_ulozit_lokal))
                            {
                                if (System.IO.File.Exists(cesta_csob_ulozit_lokal))
                                {
                                    Android.Net.Uri uri_csob = null;
                                    // From API 24 a plain file URI may not be handed to another
                                    // app. A content URI is therefore obtained from the
                                    // FileProvider registered under the authority in the
                                    // package_name string resource, while older versions use the
                                    // file URI directly.
                                    if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
                                    {
                                        //získání uri pro nová API 24 a vyšší
                                        try
                                        {
                                            // If this throws, uri_csob stays null, so after the
                                            // error dialog the installer is simply not started.
                                            uri_csob = FileProvider.GetUriForFile(this, this.GetString(Resource.String.package_name), filecsob);
                                        }
                                        catch (System.Exception ex)
                                        {
                                            new AlertDialog.Builder(this).SetTitle("CHYBA ČSOB mPos")
                                            .SetMessage("nelze získat URI z adresy programu ČSOB mPos: " + System.Environment.NewLine + cesta_csob_ulozit_lokal + System.Environment.NewLine + ex.Message)
                                            .SetPositiveButton("OK", (senderAlert, args) =>
                                            { }).Show();
                                            Funkce.ErrorLogZapisZaznam(1, "CHYBA ČSOB mPos! Belze získat URI z adresy programu ČSOB mPos!" + System.Environment.NewLine + cesta_csob_ulozit_lokal + System.Environment.NewLine + ex.Message);
                                        }
                                    }
                                    else
                                    {
                                        //získání uri pro staré API do 24
                                        uri_csob = Android.Net.Uri.FromFile(filecsob);
                                    }

                                    if (uri_csob != null)
                                    {
                                        Funkce.ErrorLogZapisZaznam(0, "Spuštění instalátoru ČSOB mPOS");
                                        // ActionView with the package-archive MIME type opens the
                                        // system installer. NewTask is set while the intent is
                                        // built.
                                        Intent promptInstall = new Intent(Intent.ActionView).SetDataAndType(uri_csob, "application/vnd.android.package-archive").SetFlags(ActivityFlags.NewTask);
                                        if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
                                        {   //nová API 24
                                            // On API 24 and above, the content URI is also placed
                                            // in ClipData and read and write URI grants are added,
                                            // so the installer activity may open the file through
                                            // the provider.
                                            promptInstall.ClipData = ClipData.NewRawUri("", uri_csob);       //kvůli api=>24
                                            promptInstall.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);    //kvůli api=>24
                                        }
                                        this.StartActivity(promptInstall);
                                    }
                                }
                                else
                                {
                                    this.RunOnUiThread(() =>
                                    {
                                        new AlertDialog.Builder(this).SetTitle("Chyba")
                                            .SetMessage("Program ČSOB mPos nebyl uložen do místního uložiště!")
                                            .SetPositiveButton("OK", (senderAlert, args) =>
                                            { }).SetCancelable(false).Show();

                                        progressBar_stahovani.Visibility = ViewStates.Gone;
                                        textView_progressbar_info.Text = "Chyba program ČSOB mPos nebyl uložen do místního uložiště!";
                                    });
                                    Funkce.ErrorLogZapisZaznam(1, "Chyba, program ČSOB mPos nebyl uložen do místního uložiště!");
                                }
                            }
                        }
                        else
                        {
                            // A completed transfer with no error but a null result is reported as
                            // a failed download, and the progress bar is hidden.
                            this.RunOnUiThread(() =>
                            {
                                new AlertDialog.Builder(this).SetTitle("Chyba")
                                    .SetMessage("Program ČSOB mPos se nepodařilo stáhnout!")
                                    .SetPositiveButton("OK", (senderAlert, args) =>
                                    { }).SetCancelable(false).Show();

                                progressBar_stahovani.Visibility = ViewStates.Gone;
                                textView_progressbar_info.Text = "Program ČSOB mPos se nepodařilo stáhnout!";
                            });
                        }
                    };

                    // Starts the asynchronous transfer. Both handlers are attached before this
                    // call, so no progress or completion event can be raised without them.
                    webClient.DownloadDataAsync(uri);
                }
            }
            catch (System.Net.WebException webexc)
            {
                // Only WebException is caught here, covering failures thrown synchronously while
                // the request is set up. Errors during the transfer arrive in e.Error instead, and
                // other exception types propagate to the caller.
                this.RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this).SetTitle("Chyba")
                        .SetMessage("Chyba kontaktování www serveru pro stažení programu ČSOB mPos!" + System.Environment.NewLine + webexc.Message)
                        .SetPositiveButton("OK", (senderAlert, args) =>
                        { }).SetCancelable(false).Show();
                });
                progressBar_stahovani.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Returns true when the package manager knows the given package name. GetPackageInfo
        /// throws when the package is not installed, and the inner catch turns any such exception
        /// into false. The outer handler only shows a dialog, and the result stays false.
        /// </summary>
        private bool IsAppInstalled(string jmeno_balicku)
        {
            bool rozhodnuti = false;
            try
            {
                //Check if the app for the passed uri is installed and can perform 
                //the action
                PackageManager pm = this.PackageManager;
                try
                {
                    pm.GetPackageInfo(jmeno_balicku, PackageInfoFlags.Activities);
                    rozhodnuti = true;
                }
                catch
                {
                    rozhodnuti = false;
                }
            }
            catch (System.Exception ex)
            { new AlertDialog.Builder(this).SetTitle("Chyba testu aplikace").SetMessage(ex.Message).SetPositiveButton("OK", (senderAlert, args) => { }).SetCancelable(false).Show(); }
            return rozhodnuti;
        }

        /// <summary>
        /// Requests only the given permissions that are not yet granted, under permission_kod. When
        /// every one is already granted, it starts the download directly instead. An empty input
        /// array leaves nothing to request and also goes straight to the download.
        /// </summary>
        private void OpravneniZazadat(string[] permission_pole_vstup, int permission_kod)
        {
            try
            {
                //zkontroluji zda je povolení
                List<string> permission_pole = new List<string>();
                foreach (string permission_polozka in permission_pole_vstup)
                {
                    if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this.ApplicationContext, permission_polozka) != Android.Content.PM.Permission.Granted)
                    {
                        permission_pole.Add(permission_polozka);
                    }
                }

                //pokud oprávnění je, zkontroluji aplikaci bancovní apky
                if (permission_pole.Count() > 0)
                {
                    // RequestPermissions returns at once, and the user's answer is delivered later
                    // to OnRequestPermissionsResult.
                    this.RequestPermissions(permission_pole.ToArray(), permission_kod);
                }
                else
                {
                    CsobMPosService_Stazeni_Spusteni();
                }
            }
            catch (System.Exception e)
            {
                this.RunOnUiThread(() => { new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba žádosti o oprávnění").SetMessage(e.Message).SetPositiveButton("OK", (senderAlert, args) => { }).SetCancelable(false).Show(); });
            }
        }


        /// <summary>
        /// Re-checks each permission in the result with CheckSelfPermission instead of reading
        /// grantResults, and logs and toasts the outcome for each one. The download starts only
        /// when none is missing. requestCode is not inspected, so any result whose permissions are
        /// all granted, including one with an empty permissions array, leads to the download.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                string neudelene_opravneni = "";
                foreach (var permission in permissions)
                {
                    if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this.ApplicationContext, permission) == Android.Content.PM.Permission.Granted)
                    {
                        Funkce.ErrorLogZapisZaznam(0, "POVOLENÍ UDĚLENO: " + permission);
                        Funkce.ShowToast("POVOLENÍ UDĚLENO: " + permission, false);
                    }
                    else
                    {
                        Funkce.ErrorLogZapisZaznam(3, "POVOLENÍ ZAMÍTNUTO: " + permission);
                        Funkce.ShowToast("POVOLENÍ ZAMÍTNUTO: " + permission, false);
                        //v poli neudeleneo opravneni následovně odeberu text android.permission (je dlouhý a zbytečný) 
                        neudelene_opravneni = neudelene_opravneni + ", '" + permission.Replace("android.permission.", "") + "'";
                    }
                }
                if (neudelene_opravneni != "")
                {
                    // Each denied permission was appended as a comma, a space and the quoted name,
                    // so the first two characters are a leading separator to drop. For example, ",
                    // 'WRITE_EXTERNAL_STORAGE', 'READ_EXTERNAL_STORAGE'" becomes
                    // "'WRITE_EXTERNAL_STORAGE', 'READ_EXTERNAL_STORAGE'".
                    neudelene_opravneni = neudelene_opravneni.Substring(2, neudelene_opravneni.Length - 2);
                    RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(this).SetTitle("NEDOSTATEČNÉ OPRÁVNĚNÍ")
                            .SetMessage("Neudělili jste oprávnění pro " + neudelene_opravneni.Trim() + Environment.NewLine + "Není možné stáhnout program ČSOB mPos pro placení kartou...")
                            .SetPositiveButton("OK", (senderAlert, args) =>
                            { }).SetCancelable(false).Show();
                    });
                }
                else
                {
                    CsobMPosService_Stazeni_Spusteni();
                }

            }
            catch (System.Exception e)
            {
                this.RunOnUiThread(() => { new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba výsledku žádosti o oprávnění").SetMessage(e.Message).SetPositiveButton("OK", (senderAlert, args) => { }).SetCancelable(false).Show(); });
            }
            // Xamarin.Essentials and the base class are notified after the handling above and
            // outside its try block, so they receive the result even when that handling threw.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }


        /// <summary>
        /// No request code is handled here; the method only forwards to the base class.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }



        /// <summary>
        /// Returns true only when the device has a Bluetooth adapter and it is enabled. The manager
        /// is fetched once and cached in bluetoothManager, while the adapter is read from it on
        /// every call. Exceptions are shown in a dialog and leave the result false.
        /// </summary>
        internal bool BluetoothZapnutyTest()
        {
            bool vysledek = false;
            try
            {
                if (bluetoothManager == null)
                {
                    bluetoothManager = (BluetoothManager)Application.Context.GetSystemService(global::Android.Content.Context.BluetoothService);
                }
                if (bluetoothManager != null)
                {
                    bluetoothAdapter = bluetoothManager.Adapter;
                }

                if (bluetoothManager == null || bluetoothAdapter == null)
                {
                    Funkce.ErrorLogZapisZaznam(1, "CHYBA! Zařízení nemá BLUETOOTH!");
                    this.RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(this).SetTitle("CHYBA BLUETOOTH")
                            .SetMessage("Zařízení nemá Bluetooth, není možné připojovat platební terminál!" + System.Environment.NewLine + "Placení bude ukončeno.")
                            .SetPositiveButton("OK", (senderAlert, args) =>
                            {
                                // OK ends the activity. The other button only clears the
                                // forced-connection flag, so OnResume does not try to connect a
                                // terminal without Bluetooth.
                                Konec_CsobActivity();
                            })
                            .SetNegativeButton("zrušit", (senderAlert, args) =>
                            {
                                CSOB_vynutit_pripojeni_terminalu_onresume = false;
                            })
                            .SetCancelable(false).Show();
                    });
                }
                else if (!bluetoothAdapter.IsEnabled)
                {
                    vysledek = false;
                    // The result stays false on this branch whether or not the dialog is shown.
                    if (!ukoncuji_csob_activity)
                    {   //pornevadž na pozadí OnResume se nevolá, jen když je neaktivní activita
                        Funkce.ErrorLogZapisZaznam(0, "BLUETOOTH vypnuté - žádost o zapnutí...");
                        this.RunOnUiThread(() =>
                        {
                            new AlertDialog.Builder(this).SetTitle("VYPNUTÉ BLUETOOTH")
                            .SetMessage("Zapněte Bluetooth v nastavení, aby bylo možné připojit platební terminál ČSOB!" + System.Environment.NewLine + "Poté OPAKUJTE platbu...")
                            .SetPositiveButton("OK", (senderAlert, args) =>
                            {
                                // SetAction replaces ActionRequestEnable, so the intent opens the
                                // Bluetooth settings screen rather than the enable prompt. NewTask
                                // is required because the start goes through the application
                                // context, not through this activity.
                                Intent intent = new Intent(Android.Bluetooth.BluetoothAdapter.ActionRequestEnable);
                                intent.SetAction(Android.Provider.Settings.ActionBluetoothSettings);
                                intent.SetFlags(ActivityFlags.NewTask);
                                this.ApplicationContext.StartActivity(intent);

                                // Set when the user goes to settings, so the resume that follows
                                // their return connects the terminal after the five-second delay.
                                this.CSOB_vynutit_pripojeni_terminalu_onresume = true;
                            })
                            .SetCancelable(false).Show();
                        });
                    }
                }
                else
                {
                    vysledek = true;
                    Funkce.ErrorLogZapisZaznam(0, "BLUETOOTH OK zapnuto");
                }
            }
            catch (System.Exception ex)
            { new AlertDialog.Builder(this).SetTitle("Chyba testu aplikace").SetMessage(ex.Message).SetPositiveButton("OK", (senderAlert, args) => { }).SetCancelable(false).Show(); }
            return vysledek;
        }

        

        /// <summary>
        /// Launches the installed service app through its launcher intent and returns true on
        /// success. GetLaunchIntentForPackage yields null when the package is missing or has no
        /// launch activity, and the method then returns false without changing any state. On
        /// success the launch time is stored in GlobalVars and in shared preferences under
        /// Csob_mPos_posledniSpusteni, and the forced-connection flag is set for the next OnResume.
        /// </summary>
        public bool CSOB_start_mPosApp()
        {
            bool vysledek = false;
            try
            {
                Intent appStartIntent = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(MPOS_APP_PACKAGE);
                if (appStartIntent == null) { return false; }
                // NewTask is required because the activity is started through the application
                // context rather than this activity.
                appStartIntent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(appStartIntent);
                vysledek = true;
                GlobalVars.Csob_mPos_posledniSpusteni = DateTime.Now;
                Funkce.Shared_preferences_string_ulozit("Csob_mPos_posledniSpusteni", DateTime.Now.ToString(), Android.App.Application.Context);

                CSOB_vynutit_pripojeni_terminalu_onresume = true;
                Funkce.ErrorLogZapisZaznam(0, "Spouštění aplikac CSOB mPOS...");
            }
            catch (System.Exception ex)
            {
                new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba startu CSOB mPos!").SetMessage(ex.Message)
                .SetPositiveButton("OK", (senderAlert, args) => { }).SetCancelable(false).Show();
            }
            return vysledek;
        }

        /// <summary>
        /// Decides whether back may close the activity. With no bound service, or a terminal not
        /// yet connected, the user is asked through Konec_CsobActivity_dotaz. The states
        /// NOT_LOGGED_IN, INITIALIZED and NEINICIALIZOVANO give a warning and then close, while a
        /// pay-button caption showing a payment or closing in progress blocks closing. Anything
        /// else asks again. Changing those button captions changes this logic.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                // The null-conditional treats a missing service connection the same as a
                // connection without a bound service.
                if (csobServiceConnection?.SluzbaCSOB == null)
                {
                    Konec_CsobActivity_dotaz();
                }
                else
                {
                    // The connection check runs first, so the state comparisons below apply only
                    // while it reports a connected terminal.
                    if (!CSOB_status_terminalu_pripojeno())
                    {   //když ještě není terminál připojen
                        Konec_CsobActivity_dotaz();
                    }
                    else if (status_terminalu_csob == GlobalVars.TerminalState.NOT_LOGGED_IN || status_terminalu_csob == GlobalVars.TerminalState.INITIALIZED || status_terminalu_csob == GlobalVars.TerminalState.NEINICIALIZOVANO)
                    {   //když již je terminál připojen
                        new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("TERMINÁL ODPOJEN").SetMessage("OKNO ČSOB BUDE UKONČENO." + Environment.NewLine + "PŘI PŘÍŠTÍM SPOJENÍ S TERMINÁLEM BUDE NEJSPÍŠE VYŽÁDANO OPAKOVÁNÍ PŘEDCHOZÍ PLATBY!")
                        .SetPositiveButton("ZAVŘÍT", (senderAlert, args) =>
                            {
                                // The base back handling and Konec_CsobActivity run only after the
                                // user confirms the dialog, in that order.
                                base.OnBackPressed();
                                Konec_CsobActivity();
                            }).SetCancelable(false).Show();
                    }
                    else if (button_zaplatit.Text.Contains("PLATBA NA TERMINÁLU"))
                    {
                        new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("PLATBA NA TERMINÁLU").SetMessage("POZOR!!!" + Environment.NewLine + "PROBÍHÁ PLATBA NA TERMINÁLU!!!" + Environment.NewLine + "NENÍ MOŽNÉ UZAVŘÍT OKNO ČSOB! DOKONČETE AKCI NA TERMINÁLU.")
                        .SetPositiveButton("OK", (senderAlert, args) => { }).SetCancelable(false).Show();
                    }
                    else if (button_zaplatit.Text.ToUpper() == "PROVÉST UZÁVĚRKU" || button_zaplatit.Text.ToUpper() == "UZÁVĚRKA NA TERMINÁLU")
                    {
                        new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("UZÁVĚRKA NA TERMINÁLU").SetMessage("POZOR!!!" + Environment.NewLine + "PROBÍHÁ UZÁVĚRKA NA TERMINÁLU!!!" + Environment.NewLine + "NENÍ MOŽNÉ UZAVŘÍT OKNO ČSOB! DOKONČETE AKCI NA TERMINÁLU.")
                        .SetPositiveButton("OK", (senderAlert, args) => { }).SetCancelable(false).Show();
                    }
                    else
                    {
                        Konec_CsobActivity_dotaz();
                    }
                }

            }
            catch (System.Exception ex)
            {
                Funkce.ShowToast("Chyba CSOB OnBackPressed!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba CSOB OnBackPressed!" + Environment.NewLine + ex.Message);
            }
        }


        /// <summary>
        /// Ignores the call when this instance is not the most recently started one. Otherwise it
        /// validates payment data, then on a background task either performs a forced terminal
        /// connection or checks the terminal and arms the reconnect timer. When the activity is
        /// closing and chci_ukoncit_csob_activity_onresume is set, it finishes the activity
        /// instead.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            try
            {
                // idCSOBActivityRandom_local is compared with the global id of the latest started
                // instance. An older instance that resumes returns here without touching the
                // terminal.
                if (idCSOBActivityRandom_local != GlobalVars.idCSOBActivityRandom_global)
                {   //když respektive když aktivita OnResume, která nepatří mezi poslední spuštění aktivity
                    Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - OnResume");
                    return;
                }

                if (!this.ukoncuji_csob_activity)
                {   //když se formulář má otevřít normálně - tudíž se nechystá se zavřít
                    try
                    {   //kontrola příjmu dat
                        if (typ_akce_csob == TypAkceCsob.platba)
                        {
                            // For a payment, a zero id, year or branch, or any shipment string
                            // equal to the empty string, means the payment data is incomplete. The
                            // activity is then closed once the user confirms.
                            if (zasilka_id == 0 || rok_shipment == 0 || pobocka_shipment == 0 || shipment_num_string == "" || zasilka_svoz_rozvoz == "" || carovy_kod == "")
                            {
                                this.RunOnUiThread(() =>
                                {
                                    new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba obnovy ČSOB activity!").SetMessage("Data CSOB jsou neúplná, formulář bude ukončen...")
                                   .SetPositiveButton("OK", (senderAlert, args) =>
                                   {
                                       Konec_CsobActivity();
                                   }).SetCancelable(false).Show();
                                });
                                return;
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA obnovení activity CSOB!" + Environment.NewLine + ex.Message);
                        Funkce.ShowToast("CHYBA obnovení activity CSOB!" + Environment.NewLine + ex.Message, false);
                    }
                    // Runs off the UI thread because it may sleep for five seconds. The closing
                    // flag is checked again inside because it can change after the task is queued.
                    Task.Run(() =>
                    {
                        if (!ukoncuji_csob_activity)
                        {   //když se stihne okno ukončit 
                            if (this.CSOB_vynutit_pripojeni_terminalu_onresume)
                            {   //když je to vyžádané při startu csob
                                Funkce.ErrorLogZapisZaznam(0, "CSOB vyžádané připojení terminálu po OnResume");
                                // The five-second pause comes before connecting. The flag is
                                // cleared right after it, so a later resume does not repeat the
                                // forced connection.
                                Thread.Sleep(5000);
                                CSOB_vynutit_pripojeni_terminalu_onresume = false;
                                CSOB_pripoj_terminal();
                            }
                            else if (status_terminalu_csob != GlobalVars.TerminalState.NEINICIALIZOVANO)
                            {
                                Funkce.ErrorLogZapisZaznam(0, "CSOB test připojení terminálu po OnResume - poslední stav terminálu: " + status_terminalu_csob.ToString());
                                CSOB_status_terminalu_pripojeno();
                                // Only NOT_LOGGED_IN and INITIALIZED start the reconnect timer,
                                // with a 10,000 ms interval; other states start nothing here.
                                if (status_terminalu_csob == GlobalVars.TerminalState.NOT_LOGGED_IN || status_terminalu_csob == GlobalVars.TerminalState.INITIALIZED)
                                {
                                    TimerCsob_TerminalPripojeni.Interval = 10000;
                                    TimerCsob_TerminalPripojeni.Enabled = true;
                                    Funkce.ErrorLogZapisZaznam(0, "Aktivování timer restartu připojení CSOB terminálu...");
                                }
                            }
                        }
                    });
                }
                else if (chci_ukoncit_csob_activity_onresume)
                {
                    // On the closing path the activity is ended only when
                    // chci_ukoncit_csob_activity_onresume asks for it; otherwise this resume only
                    // sets the orientation.
                    Konec_CsobActivity();
                }
            }
            catch (System.Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba CSOB onresume test terminálu!" + Environment.NewLine + ex.Message);
            }

            //vždy na závěr vyvoláno
            try
            {
                // The returns above for a stale instance or incomplete payment data leave the
                // method before this point, so the portrait lock is applied only on the other
                // paths. Failures to set it are ignored.
                this.RequestedOrientation = ScreenOrientation.Portrait;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Hides the soft keyboard through the window token of this activity's decor view.
        /// HideSoftInputFlags.NotAlways leaves in place a keyboard that was shown with the forced
        /// flag.
        /// </summary>
        internal void DismissKeyboard()
        {
            try
            {
                InputMethodManager imm = (InputMethodManager)GetSystemService(InputMethodService);
                imm.HideSoftInputFromWindow(this.Window.DecorView.WindowToken, HideSoftInputFlags.NotAlways);
            }
            catch (System.Exception ex)
            {
                this.RunOnUiThread(() => { new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba schování klávesnice!").SetMessage(ex.Message).SetPositiveButton("OK", (senderAlert, args) => { }).SetCancelable(false).Show(); });
                Funkce.ErrorLogZapisZaznam(1, "Chyba schování klávesnice!" + Environment.NewLine + ex.Message);
            }
        }
    }
}
