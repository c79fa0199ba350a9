/*
 * Keeps an external card-payment service app working on the device, and adds small device helpers.
 * CsobMPosService_JeNainstalovan uses IsAppInstalled to check the package in MPOS_APP_PACKAGE and
 * its version against GlobalVars.Csob_verze_mPos, and queues dialogs that lead to
 * CsobMPosService_Stazeni_Spusteni or CSOB_start_mPosApp. The download first needs storage
 * permissions; if they are missing, OpravneniZazadat requests them and OnRequestPermissionsResult
 * restarts the download once nothing is denied. The downloaded installer is saved to the public
 * Downloads folder and handed to the system package installer. The phone-number, battery and
 * alert-sound helpers share state with the rest of the activity only through GlobalVars.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime;
using System.Threading.Tasks;
using Android.Text.Util;
using Android.Provider;
using Android.Telephony;
using Android.Util;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Locations;
using Android.Speech;
using Xamarin.Essentials;
using Android.Media;
using Android.Content.Res;
using ZXing.Net.Mobile.Android;
 

namespace Spedice
{
    public partial class MainActivity : Android.Support.V4.App.FragmentActivity
    {
        int klavesnice_typ_aktualni = 1;         //  1=numeická , 2-normal, 3-datum, 4-time 
        bool testovat_internetove_pripojeni = true;      // testovat nebo ne testy internetu pro download, upload... true/false

        string fotografuji_zasilku_gps_parametry = "";

        /// <summary>
        /// One package name used in three places: the install and version lookup, the
        /// battery-optimization query, and the launch intent in CSOB_start_mPosApp.
        /// </summary>
        internal readonly string MPOS_APP_PACKAGE = "cz.ingenico.mposservice";


        /// <summary>
        /// Detekce a vraćení vlastního telefonního čísla
        /// </summary>
        /// <returns></returns>
        private string VlastniTelefonniCislo_Detekce()
        {
            // Holds the raw Line1Number for the return value, so the caller gets the untrimmed
            // string, which can be null, while the global copy below is trimmed.
            string telefonni_cislo = "";
            try
            {
                // Cleared first so a device without permission or a telephony service leaves an
                // empty string rather than an earlier number.
                GlobalVars.Telefonni_cislo_vlastni = "";

                // Smartphone dotaz na oprávnění k zjištění vlastního čísla
                bool opravneni_telefon_pritom = false;
                // From API 26 both READ_PHONE_STATE and READ_PHONE_NUMBERS must already be
                // granted; nothing is requested here, so if either is missing the number stays
                // empty. Below API 26 no runtime check is made and the lookup is tried directly.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(ApplicationContext, Android.Manifest.Permission.ReadPhoneState) == Permission.Granted && Android.Support.V4.Content.ContextCompat.CheckSelfPermission(ApplicationContext, Android.Manifest.Permission.ReadPhoneNumbers) == Permission.Granted)
                        opravneni_telefon_pritom = true;
                }
                else
                    opravneni_telefon_pritom = true;


                // pouze pokud se povedlo zjistit oprávnění :-)
                if (opravneni_telefon_pritom)
                {
                    // vlastní telefonní číslo
                    TelephonyManager telephonyManager = (TelephonyManager)GetSystemService(TelephonyService);
                    if (telephonyManager != null)
                    {
                        // Line1Number can be null or empty when the SIM or carrier does not supply
                        // it; the line below maps null to an empty string.
                        telefonni_cislo = telephonyManager.Line1Number;
                        GlobalVars.Telefonni_cislo_vlastni = ((telefonni_cislo ?? "").Trim());
                    }
                }
            }
            catch
            {
                // Any exception replaces the global with a fixed marker text, while the return
                // value keeps whatever was read before the failure.
                GlobalVars.Telefonni_cislo_vlastni = "chyba detekce";
            }

            // Guarantees callers of GlobalVars never see null, whichever path was taken above.
            if (GlobalVars.Telefonni_cislo_vlastni == null)
                GlobalVars.Telefonni_cislo_vlastni = "";

            return telefonni_cislo;
        }






        /// <summary>
        /// ZjištěníProcento nabití v tabletu nebo telefonu
        /// </summary>
        /// <returns>Vrací hodnotu 0-100 s nabitím baterie</returns>
        internal int Baterie_DejProcentoNabiti()
        {
            // Stays 0 if anything fails, so a caller cannot tell a reading failure from an empty
            // battery.
            int procento = 0;
            try
            {
                IntentFilter iFilter = new IntentFilter(Intent.ActionBatteryChanged);
                int battLevel;
                int battScale;

                // Registering with a null receiver only returns the last sticky
                // ACTION_BATTERY_CHANGED intent. No receiver stays registered, so nothing needs
                // unregistering later.
                Intent battStatus = RegisterReceiver(null, iFilter);
                battLevel = battStatus.GetIntExtra(BatteryManager.ExtraLevel, -1);
                battScale = battStatus.GetIntExtra(BatteryManager.ExtraScale, -1);

                // Level is scaled to a percentage and rounded down. Example: level 7 with scale 8
                // gives 87.5, floored to 87; level 45 with scale 100 gives 45.
                procento = (int)Math.Floor(battLevel * 100d / battScale);
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA detekce procenta úrovně nabití baterie!" + System.Environment.NewLine + ex.Message, false); 
                Funkce.ErrorLogZapisZaznam(1, "CHYBA detekce procenta úrovně nabití baterie!" + System.Environment.NewLine + ex.Message); //!!
            }
            return procento;
        }



        /// <summary>
        /// Test zda existuje v telefonu program pro CSOB platby mPos, ánba pokud neexistuje aktuální verze - pak nabídne update aktuální verze nebo stažení
        /// </summary>
        /// <returns></returns>
        bool CsobMPosService_JeNainstalovan()
        {
            // The result is true only when the app is installed and its version is not found to be
            // outdated by the check further down. The dialogs are queued with RunOnUiThread, so
            // this returns before the user answers any of them.
            bool csob_existuje = false;

            try
            {
                string verze_mpos = "";
                // verze_mpos gets the installed versionName, or an empty string when the package
                // is missing, and the version check below relies on that empty value.
                if (IsAppInstalled(MPOS_APP_PACKAGE, out verze_mpos))  //zjištění verze nainstalované mPos start aplikace 
                {
                    csob_existuje = true;
                    Funkce.ErrorLogZapisZaznam(0, "CSOB test nainstalované 'cz.ingenico.mposservice' - existuje"); 

                    //test zda neni zapnuta optimalizace baterie pro aplikaci ČSOB mPos
                    PowerManager pwm = (PowerManager)GetSystemService(Android.Content.Context.PowerService);
                    // When the system still applies battery optimization to the payment app, the
                    // user is sent to the system settings list. Nothing here checks whether the
                    // setting was changed afterwards.
                    if (pwm != null && pwm.IsIgnoringBatteryOptimizations(MPOS_APP_PACKAGE) == false)
                    {
                        // Counts how many times this prompt has been raised; the counter is only
                        // incremented here.
                        counter_zadosti_optimalizace_baterie += 1;
                        // The dialog may not be dismissed by tapping outside it; its only button
                        // opens the battery-optimization settings screen.
                        RunOnUiThread(() =>
                        {
                            new AlertDialog.Builder(this).SetTitle("NASTAVENÍ ÚSPORY ENERGIE ČSOB").SetMessage("V systémovém nastavení 'Baterie' nastavte ve 'Spouštění aplikací' ruční spravování programu 'mPOS Service' a umožněte spouštění na pozadí...").SetPositiveButton("OTEVŘÍT NASTAVENÍ", (senderAlert, args) => { 
                                Intent intent = new Intent();
                                intent.SetAction(Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
                                StartActivity(intent);
                            }).SetCancelable(false).Show();
                        });
                     }

    
                    // The periodic reminder can be turned off with this shared preference; when
                    // the key is absent, the default true enables it.
                    if (Funkce.Shared_preferences_bool_nacist("Csob_mPosPeriodickySpoustet", true, Android.App.Application.Context))  // default nastavení je true, pokud nepřenastaveno jinde !!!
                    {
                        // Prompts only when at least 18 hours have passed since CSOB_start_mPosApp
                        // last recorded a launch, and only on API 29 and higher. Example: last
                        // launch at 07:00, now 02:00 the next day gives 19 hours, so the prompt
                        // appears.
                        if ((DateTime.Now - GlobalVars.Csob_mPos_posledniSpusteni).TotalHours >= 18 && (int) Android.OS.Build.VERSION.SdkInt > 28)
                        {
                            // nepozaduje se již při smartphony s Android Go
                            // pokud se dlouho ČSOB mPOS neotevřela, vypíše dotaz na to pro zkontrolování pro spuštění a kontrolu a reaktivaci jeho funkčnosti (jinak se zase nespustí automaticky druhý den...
                            RunOnUiThread(() =>
                            {
                                new AlertDialog.Builder(this).SetTitle("Aktivovat ČSOB mPOS").SetMessage("Delší dobu nebyla spuštěna aplikace ČSOB mPOS, doporučujeme spustit a poté ručně zavřít, aby se reaktivovala její funkčnost...").SetPositiveButton("Otevřít ČSOB mPos", (senderAlert, args) =>
                                {
                                    CSOB_start_mPosApp();
                                }).SetNegativeButton("Neotevírat a doufat, že běží :-)", (senderAlert, args) =>
                                {
                                }).SetCancelable(false).Show();
                            });
                        }
                    }
                }
                else
                {
                    // nebyl nainstalovaná aplikace ČSOB mPos, nabídnout stažení a instalaci
                    csob_existuje = false;
                    Funkce.ErrorLogZapisZaznam(0, "CSOB test nainstalované 'cz.ingenico.mposservice' - chybí");
                    // Not installed: the user can start the download, which may first detour
                    // through the permission request in CsobMPosService_Stazeni_Spusteni.
                    RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(this).SetTitle("CHYBĚJÍCÍ APLIKACE").SetMessage("V zařízení není nainstalván program ČSOB mPOS pro platby kartami!" + System.Environment.NewLine +
                        "Aplikace bude stažena, prosím proveďte následnou instalaci a případně opakujte platbu...").SetPositiveButton("STÁHNOUT", (senderAlert, args) =>
                        {
                            CsobMPosService_Stazeni_Spusteni();
                        }).SetNegativeButton("Zrušit", (senderAlert, args) =>
                        {
                        }).SetCancelable(false).Show();
                    });
                }


                //test zda existuje verze aplikace mPOS a pokud je starší než se započala používat, je nutné jí stáhnout a aktualizovat
                if ((verze_mpos.Trim() ?? "") != (GlobalVars.Csob_verze_mPos ?? ""))
                {
                    // Runs only when the strings differ and an installed version exists. The app
                    // is outdated unless both strings parse as System.Version and installed >=
                    // expected. Example: installed 2.3.1 and expected 2.4.0 is outdated; installed
                    // 2.5 and expected 2.4.0 passes. If either string fails to parse, the app
                    // counts as outdated.
                    if ((verze_mpos ?? "") != "" && !(System.Version.TryParse(verze_mpos.Trim(), out System.Version verze_nainstalovana) && System.Version.TryParse((GlobalVars.Csob_verze_mPos ?? "").Trim(), out System.Version verze_ocekavana) && verze_nainstalovana >= verze_ocekavana))
                    {
                        // Overrides the earlier true, so the caller treats an outdated install the
                        // same as a missing one.
                        csob_existuje = false;
                        Funkce.ErrorLogZapisZaznam(0, "CSOB test nainstalované 'cz.ingenico.mposservice' - nainstalovaná stará verze č." + (verze_mpos));
                        RunOnUiThread(() =>
                        {
                            new AlertDialog.Builder(this).SetTitle("STARÁ APLIKACE ČSOB mPOS").SetMessage("V zařízení je nainstalvaná stará verze program ČSOB mPOS service č." + (verze_mpos) + " pro platby kartami!" + System.Environment.NewLine +
                               "Bude stažena nová verze aplikace č." + (GlobalVars.Csob_verze_mPos) + ", prosím proveďte následnou instalaci a případně opakujte platbu...").SetPositiveButton("STÁHNOUT", (senderAlert, args) =>
                               {
                                   CsobMPosService_Stazeni_Spusteni();
                               }).SetNegativeButton("Zrušit", (senderAlert, args) =>
                               {
                               }).SetCancelable(false).Show();
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA Main CsobMPosService_JeNainstalovan!" + System.Environment.NewLine + ex.Message, false); 
                Funkce.ErrorLogZapisZaznam(1, "CHYBA Main CsobMPosService_JeNainstalovan!" + System.Environment.NewLine + ex.Message); //!!
            }

            // Also false when an exception was caught, because the flag is only raised on the
            // success path.
            return csob_existuje;
        }




        /// <summary>
        /// Stažení a spuštění instalátoru CSOB mPos service
        /// </summary>
        void CsobMPosService_Stazeni_Spusteni()
        {
            // stažení a spuštění instalátoru 
            try
            {

                // Downloading needs read and write external storage. If either is missing, the
                // permissions are requested and the method returns; it runs again from
                // OnRequestPermissionsResult once nothing is denied.
                try
                {
                    // požádání o právo čtení a zápis na disk
                    if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(ApplicationContext, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted || Android.Support.V4.Content.ContextCompat.CheckSelfPermission(ApplicationContext, Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted)
                    {
                        // zadat globální
                        string[] permission_pole = new string[] { Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage };
                        // OpravneniZazadat requests only the permissions still missing, and calls
                        // back into this method directly when none are.
                        OpravneniZazadat(permission_pole.ToArray(), permissionCode_hromadne);        // poslat testy oprávnění pro všechny kategory
                        // !!!! ... více v OnRequestPermissionsResult - pokud získán přístup pak CsobMPosService_Stazeni_Spusteni();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // If the permission check itself throws, the error is shown but execution
                    // falls through and the download is attempted anyway.
                    RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(this).SetTitle("CHYBA OPRAVNĚNÍ").SetMessage("Nepodařilo se detekovat oprávnění čtení a zápisu na disk!" + System.Environment.NewLine + ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                        {
                        }).SetCancelable(false).Show();
                    });
                }


                Funkce.ErrorLogZapisZaznam(0, "Stahování CsobMposService.apk z internetu"); 
                // One WebClient per call; its completion handler disposes it.
                WebClient Client = new WebClient();
                // The current tick count is appended as a query string, so every request URL
                // differs. The domain comes from GlobalVars and can be changed by the error
                // handler below.
                string url = GlobalVars.WWW_adresa_TRAFO_domena + "/software/spedice-android-ridic/CsobMposService.apk" + "?" + DateTime.Now.Ticks.ToString();
                Uri uri = new Uri(url);


                string cesta_csob_ulozit_lokal;
                // zjištění místa pro stažení csob_mpos_service pro jeho spuštění na stažní a instalaci
                // uložení staženého mPos do internal storage nestačí, musí se do External storage (Android: /storage/emulated/0), jinak to Android z něj neumí strat jako instalátor
                cesta_csob_ulozit_lokal = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "CsobMposService.apk");     // veřejný adresář stažených souborů (public ExternalStorage  - tj. /storage/emulated/0)
                // An older copy is deleted before downloading, so the file-existence check after
                // saving cannot be satisfied by a stale file.
                if (System.IO.File.Exists(cesta_csob_ulozit_lokal))
                    System.IO.File.Delete(cesta_csob_ulozit_lokal); // maže starou verzi, pokud existuje

                // ZOBRAZENÍ PROGRESS BARU - průběh se aktualizuje jen při každém 31. hlášení
                progressBar_main.Visibility = Android.Views.ViewStates.Visible;
                // Both bars are hidden again on each completion path that reaches the UI code
                // below, except when the downloaded data is rejected for its size.
                progressBar_mainDownload.Visibility = Android.Views.ViewStates.Visible;
                Funkce.ShowToast("Stahování instalátoru programu ČSOB mPOS service", true);
                progressBar_mainDownload.Indeterminate = false;
                progressBar_mainDownload.Max = 100;
                progressBar_mainDownload.Progress = 0;
                // The counter starts at 1 and rises on each progress event until it passes 30. The
                // 31st event and every 31st after it reset it to 1 and update the bar, so the bar
                // first moves on event 31.
                int stahovaniProgressFullDisplayKroky = 1;
                Client.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs e) =>
                {
                    try
                    {
                        RunOnUiThread(() =>
                        {
                            // When the server sends no length, TotalBytesToReceive is not positive
                            // and an assumed size of 4,100,000 bytes is used instead. Example:
                            // 2,050,000 bytes received then show 50 %.
                            long downloadbytes = e.TotalBytesToReceive;
                            if (downloadbytes <= 0)
                                downloadbytes = 4100000;        // stažený soubor je cca 4.16MB

                            // zobrazit progres pro první 30 položek, ostatní už postupně nechat na konci
                            if (stahovaniProgressFullDisplayKroky <= 30)
                                stahovaniProgressFullDisplayKroky++;
                            else
                            {
                                stahovaniProgressFullDisplayKroky = 1;
                                if (downloadbytes > 0)
                                {
                                    // BytesReceived / total * 100, truncated toward zero. Example:
                                    // 1,234,567 of 4,162,602 bytes gives 29.66, shown as 29.
                                    var progress_procenta = (int)((double)e.BytesReceived / downloadbytes * 100);
                                    progressBar_mainDownload.Progress = progress_procenta;
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Funkce.ShowToast("Chyba při průběhu stahování nové verze programu (DownloadProgressChanged)!" + System.Environment.NewLine + ex.Message, false);
                        Funkce.ErrorLogZapisZaznam(1, "Chyba při průběhu stahování nové verze programu (DownloadProgressChanged)!" + System.Environment.NewLine + ex.Message); 
                    }
                };
                // ZOBRAZENÍ PROGRESS BARU 



                Funkce.ShowToast("Stahování programu ČSOB mPos", false); //!!
                Client.DownloadDataCompleted += (object sender, DownloadDataCompletedEventArgs e) =>
                {
                    // The client is disposed first; e.Result and e.Error stay readable because
                    // they belong to the event arguments.
                    Client.Dispose();
                    // kontrola chyby - internet
                    if (e.Error != null)
                    {
                        // These message fragments only pick the dialog wording, either no
                        // connection or a general download error. The domain switch below runs for
                        // every error.
                        if (e.Error.Message.Contains("Network is unreachable") || e.Error.Message.Contains("NameResolutionFailure") || e.Error.Message.Contains("Connection refused") || e.Error.Message.Contains("Connection timed out") || e.Error.Message.Contains("The operation has timed out") || e.Error.Message.Contains("ReceiveFailure") || e.Error.Message.Contains("Network subsystem is down") || e.Error.Message.Contains("No route to host"))
                        {
                            new AlertDialog.Builder(this).SetTitle("Chyba internetu").SetMessage("Není připojení na internet. Programu ČSOB mPos nebyl stažen." + System.Environment.NewLine + e.Error.Message).SetPositiveButton("OK", (senderAlert, args) =>
                            {
                            }).SetCancelable(false).Show();
                        }
                        else
                        {
                            new AlertDialog.Builder(this).SetTitle("Chyba stahování").SetMessage("CHYBA při stažení programu ČSOB mPos." + System.Environment.NewLine + e.Error.Message).SetPositiveButton("OK", (senderAlert, args) =>
                            {
                            }).SetCancelable(false).Show();
                        }

                        // nastavit záložní doménu pokud nedostupné www
                        if (GlobalVars.WWW_adresa_TRAFO_domena == "https://www.freight-portal.example")
                        {
                            // On an error from the first hard-coded domain, the global is switched
                            // to the second and the whole download, including the permission
                            // check, is run once more.
                            GlobalVars.WWW_adresa_TRAFO_domena = "https://www.freight-mirror.example";
                            CsobMPosService_Stazeni_Spusteni();  // nastavit the další možnou hodnotu na www
                        }
                        else
                        {
                            // An error from any other domain sets the first one back without
                            // retrying, so one failure chain makes at most one automatic retry.
                            GlobalVars.WWW_adresa_TRAFO_domena = "https://www.freight-portal.example"; // zpět
                        }

                        Funkce.ErrorLogZapisZaznam(0, "Nedostupnost serveru, nastavena doména " + GlobalVars.WWW_adresa_TRAFO_domena + " při provádění funkce CsobMPosService_Stazeni_Spusteni.");
                    }

                    // Runs after the error branch, so when a retry has been started this handler
                    // only ends, because e.Error is set.
                    if (e.Error == null && e.Result != null)
                    {
                        byte[] result = e.Result;
                        // Any payload under 1,000,000 bytes is rejected without saving, which
                        // catches empty or error-page responses. A real installer is expected to
                        // be about four times larger.
                        if (result.Length < 1000000)    // aplikace ČSOB mPos je asi 4,16MB (4 162 602 b), proto test na více jak 1MB je opodstatněný, pro spolehnutí void v reálu musí být větší než 4000000b...
                        {
                            new AlertDialog.Builder(this).SetTitle("CHYBA").SetMessage("Neexistuje programu ČSOB mPos po stažení!").SetPositiveButton("OK", (senderAlert, args) =>
                            {
                            }).Show();
                            Funkce.ErrorLogZapisZaznam(1, "CHYBA! Neexistuje program ČSOB mPos po stažení!");
                            return;
                        }

                        // Writes the whole byte array at once to the public Downloads path chosen
                        // earlier.
                        System.IO.File.WriteAllBytes(cesta_csob_ulozit_lokal, result);
                        Funkce.ErrorLogZapisZaznam(0, "Program ČSOB mPos stažen..."); 
                        // Two non-cancelable dialogs are queued: one to open battery-optimization
                        // settings, one that describes the first-run setup and can launch the app
                        // through CSOB_start_mPosApp.
                        RunOnUiThread(() =>
                        {
                            // schování PROGRESS BARU
                            progressBar_main.Visibility = Android.Views.ViewStates.Gone;
                            progressBar_mainDownload.Visibility = Android.Views.ViewStates.Gone;

                            // vypsaní informace, že je nutné dokončit instalaci
                            Funkce.ShowToast("Program ČSOB mPos stažen, potvrďte a dokončete instalaci...", true);
                            new AlertDialog.Builder(this).SetTitle("NASTAVENÍ ÚSPORY ENERGIE mPOS").SetMessage("V systémovém nastavení 'Baterie' nastavte ve 'Spouštění aplikací' ruční spravování programu 'mPOS Service' a umožněte SPOUŠTĚNÍ NA POZADÍ, jinak NEBUDE FUNGOVAT opětovné automatické PÁROVÁNÍ PLATEBNÍHO TERMINÁLU s telefonem...").SetPositiveButton("OK", (senderAlert, args) =>
                            {
                                Intent intent = new Intent();
                                intent.SetAction(Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
                                StartActivity(intent);
                            }).SetCancelable(false).Show();

                            // The login format and default password in this text are shown to the
                            // user only; the code never checks them.
                            new AlertDialog.Builder(this).SetTitle("Spustit ČSOB mPOS").SetMessage("Po instalaci ČSOB mPOS je nutné provést spuštění a konfiguraci!" + System.Environment.NewLine +
                                "Přihlášení do aplikace: 8 znaků bez mezer, ve formátu 'abcdCB01', výchozí heslo '1234'" + System.Environment.NewLine +
                                "Nastavení -> Výběr periferí -> 1.záložka TERMINÁL 'Vybrat terminál', 2.záložka TISKÁRNA 'Nepoužívat tiskárnu' -> OK + zavřít tlačítkem zpět").SetPositiveButton("Otevřít ČSOB mPos", (senderAlert, args) =>
                                {
                                    CSOB_start_mPosApp();
                                }).SetNegativeButton("Zrušit, již nakonfigurováno", (senderAlert, args) =>
                                {
                                }).SetCancelable(false).Show();
                        });


                        // spuštění instalátoru stažené aplikace
                        Java.IO.File cesta_pro_pouziti_csob_instalator = new Java.IO.File(cesta_csob_ulozit_lokal);
                        // Confirms the write succeeded before building a URI; otherwise the user
                        // is told and the progress bars are hidden.
                        if (System.IO.File.Exists(cesta_csob_ulozit_lokal))
                        {
                            Android.Net.Uri realni_uri_adresar = null;
                            if ((int)Android.OS.Build.VERSION.SdkInt >= 24) // Android 7 a víc
                            {
                                // file URI není povolen v Android 7 a více, nutno dodatečně použít jen realni URI s právy ReadOnly !!!!  
                                try
                                {
                                    // The authority comes from a string resource and must match
                                    // the provider the manifest declares. GetUriForFile throws if
                                    // the file lies outside that provider's configured paths;
                                    // realni_uri_adresar then stays null and no installer is
                                    // started.
                                    realni_uri_adresar = Android.Support.V4.Content.FileProvider.GetUriForFile(this, GetString(Resource.String.file_provider_authority), cesta_pro_pouziti_csob_instalator); // !!!
                                }
                                catch (Exception ep)
                                {
                                    new AlertDialog.Builder(this).SetTitle("CHYBA ČSOB mPos").SetMessage("nelze získat URI z adresy programu ČSOB mPos: " + System.Environment.NewLine + cesta_csob_ulozit_lokal + System.Environment.NewLine + ep.Message).SetPositiveButton("OK", (senderAlert, args) =>
                                    {
                                    }).Show();
                                    Funkce.ErrorLogZapisZaznam(1, "CHYBA ČSOB mPos! Belze získat URI z adresy programu ČSOB mPos!" + System.Environment.NewLine + cesta_csob_ulozit_lokal + System.Environment.NewLine + ep.Message);
                                }
                            }
                            else
                            {
                                // Android 6 a méně
                                realni_uri_adresar = Android.Net.Uri.FromFile(cesta_pro_pouziti_csob_instalator);
                            }

                            // A null URI, after the FileProvider error, skips the install with
                            // only the error dialog already shown.
                            if (realni_uri_adresar != null)
                            {
                                Funkce.ErrorLogZapisZaznam(0, "Spuštění instalátoru ČSOB mPOS"); 
                                Intent viewIntent = new Intent(Intent.ActionView);
                                // The package-archive MIME type is what routes the intent to the
                                // system package installer.
                                viewIntent.SetDataAndType(realni_uri_adresar, "application/vnd.android.package-archive");
                                // NewTask lets the installer start as its own task, separate from
                                // this activity's back stack.
                                viewIntent.SetFlags(ActivityFlags.NewTask);

                                if ((int)Android.OS.Build.VERSION.SdkInt >= 24) // Android 7 a víc
                                {
                                    // nově pro A7, A8, A8+ je nutné zde nově zadat explukčni nastavení a schválení pro URI adresar a tím soubor samotný - protože nejprve byl načten jako .ClipData a aplikován na  Intent
                                    viewIntent.ClipData = ClipData.NewRawUri("", realni_uri_adresar);
                                    // The ClipData set on the line above carries the same URI, so
                                    // the receiving installer is granted read and write access to
                                    // that content URI.
                                    viewIntent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                                }

                                // Only hands the file to the installer; whether the user completes
                                // installation is not tracked here, and the next
                                // CsobMPosService_JeNainstalovan call sees the result.
                                StartActivity(viewIntent);
                            }
                        }
                        else
                        {
                            RunOnUiThread(() =>
                            {
                                new AlertDialog.Builder(this).SetTitle("Chyba").SetMessage("Program ČSOB mPos nebyl uložen do místního uložiště!").SetPositiveButton("OK", (senderAlert, args) =>
                                {
                                }).SetCancelable(false).Show();
                                // schování PROGRESS BARU
                                progressBar_main.Visibility = Android.Views.ViewStates.Gone;
                                progressBar_mainDownload.Visibility = Android.Views.ViewStates.Gone;
                            });
                            Funkce.ErrorLogZapisZaznam(1, "Chyba, program ČSOB mPos nebyl uložen do místního uložiště!");
                        }
                    }
                    else
                    {
                        // Reached when there was an error, including after a retry was started, or
                        // when no data came back; it shows a generic failure dialog and hides the
                        // progress bars.
                        RunOnUiThread(() =>
                        {
                            new AlertDialog.Builder(this).SetTitle("Chyba").SetMessage("Program ČSOB mPos se nepodařilo stáhnout!").SetPositiveButton("OK", (senderAlert, args) =>
                            {
                            }).SetCancelable(false).Show();
                            // schování PROGRESS BARU
                            progressBar_main.Visibility = Android.Views.ViewStates.Gone;
                            progressBar_mainDownload.Visibility = Android.Views.ViewStates.Gone;
                        });
                    }
                };

                // Starts the asynchronous download and returns immediately; all further work
                // happens in the two handlers attached above.
                Client.DownloadDataAsync(uri);
            }
            catch (WebException exwww)
            {
                // Only WebException is handled here; any other exception type leaves the method to
                // the caller.
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this).SetTitle("Chyba").SetMessage("Chyba kontaktování www serveru pro stažení programu ČSOB mPos!" + System.Environment.NewLine + exwww.Message).SetPositiveButton("OK", (senderAlert, args) =>
                    {
                    }).SetCancelable(false).Show();
                });
                // schování PROGRESS BARU
                progressBar_main.Visibility = Android.Views.ViewStates.Gone;
                progressBar_mainDownload.Visibility = Android.Views.ViewStates.Gone;
            }
        }



        /// <summary>
        /// Tests app is installed
        /// </summary>
        /// <param name="jmeno_balicku"></param>
        /// <returns></returns>
        private bool IsAppInstalled(string jmeno_balicku, out string verze_cislo)
        {
            // A missing package is not an error: GetPackageInfo throws, and the inner catch turns
            // that into false with an empty version.
            Boolean app_found = false;
            verze_cislo = "";
            try
            {
                // The outer catch covers failures reaching the PackageManager and reports them in
                // a dialog; the result is still false.
                PackageManager pm = PackageManager;

                try
                {
                    // get info
                    PackageInfo info = pm.GetPackageInfo(jmeno_balicku, PackageInfoFlags.Activities);
                    // Available
                    app_found = true;
                    // versionName is a free-form string from the package, so callers must parse it
                    // before comparing versions.
                    verze_cislo = info.VersionName;
                }
                catch
                {
                    // Not Available
                    app_found = false;
                }
            }
            catch (Exception ex)
            {
                new AlertDialog.Builder(this).SetTitle("Chyba testu aplikace").SetMessage(ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                {
                }).SetCancelable(false).Show();
            }

            return app_found;
        }



        /// <summary>
        /// Dotaz na oprávnění v případě chybbějícího oprávnění...
        /// </summary>
        /// <param name="permission_pole_vstup"></param>
        void OpravneniZazadat(string[] permission_pole_vstup, int permission_kod)
        {
            // Also runs the post-approval action itself when nothing is missing, so callers can
            // use it as "ensure permissions, then continue".
            try
            {
                // zadat si pouze o ty co chybí nastavit oprávnění pro čtení a zapsaní do úložiště
                List<String> permissionList = new List<String>();
                // Filters the requested set to the permissions not granted yet, so the system
                // dialog never asks for one that is already held.
                foreach (String item in permission_pole_vstup)
                {
                    if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(ApplicationContext, item) != Permission.Granted)
                        permissionList.Add(item);
                }

                // The post-approval action is the installer download, whatever the permission set
                // or request code passed in.
                if (permissionList.Count() > 0)
                {
                    // The answer arrives later in OnRequestPermissionsResult under permission_kod.
                    RequestPermissions(permissionList.ToArray(), permission_kod);
                }
                else
                {
                    // provést akci po schválení oprávnění, pro CsobMPosService je to CsobMPosService_Stazeni_Spusteni();
                    CsobMPosService_Stazeni_Spusteni();
                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this).SetTitle("Chyba žádosti o oprávnění").SetMessage(ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                    {
                    }).SetCancelable(false).Show();
                });
            }
        }







        /// <summary>
        /// Result from Dotaz na oprávnění
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="permissions"></param>
        /// <param name="grantResults"></param>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            try
            {
                // Collects denied permissions as ", 'NAME'" pieces. The leading separator is
                // removed before display.
                string neudelene_opravneni = "";

                foreach (string permiss_name in permissions)
                {
                    // The current grant state is read again with CheckSelfPermission rather than
                    // from grantResults, so a permission granted outside this request also counts.
                    if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(ApplicationContext, permiss_name) == Permission.Granted)
                    {
                        Funkce.ErrorLogZapisZaznam(0, "POVOLENÍ UDĚLENO: " + (permiss_name)); 
                        Funkce.ShowToast("POVOLENÍ UDĚLENO: " + (permiss_name), false);
                    }
                    else
                    {
                        Funkce.ErrorLogZapisZaznam(3, "POVOLENÍ ZAMÍTNUTO: " + (permiss_name)); 
                        Funkce.ShowToast("POVOLENÍ ZAMÍTNUTO: " + (permiss_name), false);


                        // zkraceni zacatku prava o android.permission.
                        neudelene_opravneni += ", '" + (permiss_name.ToString().Replace("android.permission.", "")) + "'";
                    }
                }


                // informace pouze pokud je nějaké opravneni false
                if (neudelene_opravneni != "")
                {
                    // Drops the leading ", " of the first piece. Example: ",
                    // 'WRITE_EXTERNAL_STORAGE', 'READ_EXTERNAL_STORAGE'" becomes
                    // "'WRITE_EXTERNAL_STORAGE', 'READ_EXTERNAL_STORAGE'".
                    neudelene_opravneni = neudelene_opravneni.Substring(2, neudelene_opravneni.Length - 2);
                    RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(this).SetTitle("NEDOSTATEČNÉ OPRÁVNĚNÍ").SetMessage("Neudělili jste oprávnění pro " + neudelene_opravneni.Trim() + System.Environment.NewLine + "Není možné stáhnout program ČSOB mPos pro placení kartou...").SetPositiveButton("OK", (senderAlert, args) =>
                        {
                        }).SetCancelable(false).Show();
                    });
                }
                else
                {   // používá se pro CsobMPosService        // provést celý běh jsme měli - pokud schválené právo
                    // With no permission denied, the download restarts whatever the requestCode.
                    // An empty permissions array also reaches this branch, because nothing is
                    // collected as denied.
                    CsobMPosService_Stazeni_Spusteni();
                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this).SetTitle("Chyba výsledku žádosti o oprávnění").SetMessage(ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                    {
                    }).SetCancelable(false).Show();
                });
            }

            // Xamarin.Essentials is forwarded every result so its own permission requests can
            // complete; this runs even when the code above threw.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // The base call lets fragments and the support library receive the result after the
            // code here.
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }



        /// <summary>
        /// Start aplikace ČSOB mPos a uložení času spuštění pro pozdější kontrolu, zda byla spuštěna a reaktivována její funkčnost
        /// </summary>
        /// <returns></returns>
        public bool CSOB_start_mPosApp()
        {
            bool csob_mPos_spustena = false;

            try
            {
                // mPOS Service - je služba na pozadí umožňující elektronické platby kartou !!! https://play.google.com/store/apps/details?id=cz.ingenico.mposservice
                var packageManager = Android.App.Application.Context.PackageManager;
                Intent csobmpos_intent = packageManager.GetLaunchIntentForPackage(MPOS_APP_PACKAGE); // Package name of the target application "cz.ingenico.mposservice";
                // GetLaunchIntentForPackage returns null when the package is missing or has no
                // launchable activity; false is returned before any launch time is recorded.
                if (csobmpos_intent == null)
                {
                    return false;
                }//not installed 
                else
                {
                    // NewTask is added because the launch goes through the application context,
                    // not through this activity.
                    csobmpos_intent.AddFlags(ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(csobmpos_intent);

                    csob_mPos_spustena = true;
                    // This timestamp drives the 18-hour reminder in
                    // CsobMPosService_JeNainstalovan.
                    GlobalVars.Csob_mPos_posledniSpusteni = DateTime.Now;
                    // Stored as DateTime.ToString() in the current culture's format, so whatever
                    // reads this preference back must parse it the same way.
                    Funkce.Shared_preferences_string_ulozit("Csob_mPos_posledniSpusteni", DateTime.Now.ToString(), Android.App.Application.Context);      // uložit i v prefereces Android

                    Funkce.ErrorLogZapisZaznam(0, "Spouštění aplikac CSOB mPOS...");
                }
            }
            catch (Exception ex)
            {
                new AlertDialog.Builder(this).SetTitle("Chyba startu CSOB mPos!").SetMessage(ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                {
                }).SetCancelable(false).Show();
            }


            return csob_mPos_spustena;
        }




        /// <summary>
        /// Hraje wav soubor se zvukem upozornění 
        /// </summary>
        internal void HrajZvuk_Tachometr()
        {
            try
            {
                // One MediaPlayer is created lazily and kept in GlobalVars for later calls.
                if (GlobalVars.zvuk_tachometr == null)
                {
                    GlobalVars.zvuk_tachometr = MediaPlayer.Create(Application.Context, Resource.Raw.tachometr_zvuk_bip);
                    GlobalVars.zvuk_tachometr.Start();
                }
                else if (GlobalVars.zvuk_tachometr.IsPlaying == false)
                {
                    // A call made while the sound is still playing does nothing, so rapid calls
                    // never overlap. After playback ends, Start plays the clip again from the
                    // beginning.
                    GlobalVars.zvuk_tachometr.Start();
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba zvuku oznámení tachometru!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba zvuku oznámení tachometru!" + System.Environment.NewLine + ex.Message);
            }
        }







    } // end class
} // end namespace
