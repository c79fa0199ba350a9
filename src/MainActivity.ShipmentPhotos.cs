/*
 * Handles three jobs for the main activity. First, it finishes a program update: once the download
 * dialog reports a saved installer file, it opens the system package installer and then closes the
 * app. Second, it restores or sets the current soupiska (transport ID, PD, month, number) in
 * GlobalVars and mirrors it to shared preferences. Third, it checks that the phone can take photos
 * and then opens an external camera app. Before that app starts, the fotografuji_* fields and
 * nova_fotka_cesta/nova_fotka_uri are filled, and typ_akce_foto is passed as the request code.
 */
using System;
using System.Collections.Generic;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;
using static Android.Provider.MediaStore.Images;
using static Android.Manifest;

namespace Spedice
{
    public partial class MainActivity : FragmentActivity
    {
        /// <summary>
        /// Called when the download progress dialog finishes. e.Vysledek1 carries the status and
        /// e.Vysledek2 the installer path. If the installer launched without an exception, the app
        /// closes at once. If launching failed, an alert shows the path and its OK button closes
        /// the app. If the download failed or the file is missing, the service binding and timers
        /// are restarted instead. The outer catch only logs and shows a toast.
        /// </summary>
        private void FragmentDialog_Proressbar_Hotovo(object sender, OnFragmenProgressbarEventArgs e)
        {
            try
            {
                // This wakelock timer is switched off before any branch runs, and this method
                // never sets it back to true itself.
                GlobalVars.TimerWakelockMainActivity.Enabled = false;

                // Both conditions must hold, because an empty Vysledek2 means there is no path to
                // install from even when the status is "STAHOVANI_OK".
                if (e.Vysledek1 == "STAHOVANI_OK" && e.Vysledek2 != "")
                {
                    if (System.IO.File.Exists(e.Vysledek2))
                    {
                        // Set to true by any of the three catch blocks below. It decides whether
                        // the app closes right away or waits for the user to dismiss the error
                        // alert.
                        bool chyba_stahovani_install_intent = false;
                        Funkce.ShowToast("Nová verze programu stažena, potvrďte a dokončete instalaci...", false);
                        Funkce.ErrorLogZapisZaznam(0, "Nová verze programu stažena - spuštění instalátoru");
                        // The flag is saved before the installer starts, so it is already stored
                        // when the app closes.
                        Funkce.Shared_preferences_bool_ulozit("ZobrazitAktualizaceProgramu", true, this);


                        if ((int)Build.VERSION.SdkInt >= 24)
                        {

                            Java.IO.File nova_aktualizace_Android_SDK24_file = new Java.IO.File(e.Vysledek2);
                            GrantUriPermission(PackageName, Android.Net.Uri.FromFile(new Java.IO.File(e.Vysledek2)), ActivityFlags.GrantReadUriPermission);


                            // The URI stays null if GetUriForFile throws, so the install block
                            // below is skipped and only the error alert remains.
                            Android.Net.Uri nova_aktualizace_Android_SDK24_uri = null;

                            try
                            {
                                // GetUriForFile throws when the file lies outside the paths
                                // configured for the provider, which leads to the manual-install
                                // alert below.
                                nova_aktualizace_Android_SDK24_uri = Android.Support.V4.Content.FileProvider.GetUriForFile(this, "Spedice.Spedice.fileprovider", nova_aktualizace_Android_SDK24_file);
                            }
                            catch (Exception ex)
                            {
                                chyba_stahovani_install_intent = true;
                                Funkce.ErrorLogZapisZaznam(1, "CHYBA získání URI z adresy instalátoru " + e.Vysledek2 + " - chyba: " + ex.Message);
                                // The user sees the installer path so they can start it by hand.
                                // Pressing OK calls Konec_aplikace, so the app closes in this case
                                // too, but only after the message has been acknowledged.
                                new Android.App.AlertDialog.Builder(this).SetTitle("CHYBA SPUŠTĚNÍ INSTALÁTORU").SetMessage("Spusťte instalátor ručně v umístění: " + System.Environment.NewLine + e.Vysledek2).SetPositiveButton("OK", (senderAlert, args) =>
                                {
                                    Konec_aplikace();
                                }).Show();
                            }

                            if (nova_aktualizace_Android_SDK24_uri != null)
                            {
                                try
                                {

                                    Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionInstallPackage);
                                    intent.SetData(nova_aktualizace_Android_SDK24_uri);
                                    // On API 24 and later, the ClipData together with the grant
                                    // flags lets the read permission on the content URI travel
                                    // with the intent to the installer.
                                    intent.ClipData = ClipData.NewRawUri("", nova_aktualizace_Android_SDK24_uri);
                                    // SetFlags replaces all existing flags, so it must come before
                                    // AddFlags, or the grant flags would be wiped out.
                                    intent.SetFlags(ActivityFlags.NewTask);
                                    intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                                    StartActivity(intent);
                                    // This log entry is written only when StartActivity returned
                                    // without throwing.
                                    Funkce.ErrorLogZapisZaznam(0, "Instalátor spuštěn... SDK " + Android.OS.Build.VERSION.SdkInt.ToString() + " " + Android.OS.Build.VERSION.Codename);
                                }

                                catch (Exception ex)
                                {
                                    chyba_stahovani_install_intent = true;
                                    Funkce.ErrorLogZapisZaznam(1, "CHYBA SPUŠTĚNÍ INSTALÁTORU " + e.Vysledek2 + " - chyba: " + ex.Message);
                                    new Android.App.AlertDialog.Builder(this).SetTitle("CHYBA SPUŠTĚNÍ INSTALÁTORU").SetMessage("Spusťte instalátor ručně v umístění: " + System.Environment.NewLine + e.Vysledek2).SetPositiveButton("OK", (senderAlert, args) =>
                                    {
                                        Konec_aplikace();
                                    }).Show();
                                }
                            }
                        }

                        else
                        {
                            try
                            {
                                Funkce.ErrorLogZapisZaznam(0, "Spouštím intent starý");
                                Funkce.ShowToast("Spouštím intent starý...", false);
                                Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                                intent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(e.Vysledek2)), "application/vnd.android.package-archive");
                                intent.SetFlags(ActivityFlags.NewTask);
                                StartActivity(intent);
                                Funkce.ShowToast("Instalátor spuštěn...", false);
                            }

                            catch (Exception ex)
                            {
                                chyba_stahovani_install_intent = true;
                                Funkce.ErrorLogZapisZaznam(1, "CHYBA SPUŠTĚNÍ INSTALÁTORU " + e.Vysledek2 + " - chyba: " + ex.Message);
                                new Android.App.AlertDialog.Builder(this).SetTitle("CHYBA SPUŠTĚNÍ INSTALÁTORU").SetMessage("Spusťte instalátor ručně v umístění: " + System.Environment.NewLine + e.Vysledek2).SetPositiveButton("OK", (senderAlert, args) =>
                                {
                                    Konec_aplikace();
                                }).Show();
                            }

                        }

                        // Closes the app only after a clean launch. In every error path the
                        // alert's OK handler closes it instead.
                        if (chyba_stahovani_install_intent == false) { Konec_aplikace(); }
                    }
                    else
                    {
                        // No installer file exists at the reported path, so the service is
                        // re-bound and the timers restarted, and the app carries on as it was
                        // before the download.
                        Funkce.ShowToast("Chyba, instalátor se nebyl uložen do místního uložiště!", false);
                        Funkce.ErrorLogZapisZaznam(1, "Chyba, instalátor se nebyl uložen do místního uložiště!");
                        SluzbaStartBind();
                        Funkce.TimeryMainActivity_StartAll();
                    }
                }
                else
                {
                    // The download did not report success or gave no path, so the normal service
                    // and timer operation is resumed.
                    Funkce.ShowToast("Nová verze programu nebyla stažena!", false);
                    Funkce.ErrorLogZapisZaznam(1, "Nová verze programu nebyla stažena!");
                    SluzbaStartBind();
                    Funkce.TimeryMainActivity_StartAll();
                }
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "CHYBA aktualizace nové verze programu po stažení: " + ex.Message);
                Funkce.ShowToast("CHYBA aktualizace nové verze programu po stažení!" + System.Environment.NewLine + ex.Message, false);
            }
        }

        /// <summary>
        /// Rebuilds the current soupiska from shared preferences. It reads the stored transportID,
        /// looks up that transport's Fotit_tachometr in the database and passes everything to
        /// Soupiska_nastav_do_promennych, which writes the same keys back. XML data is loaded only
        /// when the driver is logged in and every part of the soupiska is filled.
        /// </summary>
        private void Ponechat_dosavadni_soupisku_z_sharedPreferences()
        {
            try
            {
                // Stays false when the database query below fails, because its exception is
                // swallowed by the empty catch.
                bool fotit_tachometr = false;
                try
                {

                    // Access to GlobalVars.Databaze is serialized through CollisionLock, so this
                    // query cannot overlap others that use the same lock.
                    lock (GlobalVars.CollisionLock)
                    {
                        // The "?" placeholder is bound to the stored transportID. That ID defaults
                        // to 0 when the key has never been saved.
                        fotit_tachometr = GlobalVars.Databaze.ExecuteScalar<bool>("Select Fotit_tachometr From Transport where TransportID=?", new object[] { Funkce.Shared_preferences_int_nacist("transportID", 0, this) });
                    }
                }
                catch { }

                // Missing keys fall back to 0 or "". Those defaults fail the check below, so
                // nothing is loaded for a soupiska that was never set.
                Soupiska_nastav_do_promennych(Funkce.Shared_preferences_int_nacist("transportID", 0, this), Funkce.Shared_preferences_string_nacist("aktualni_soupiska_PD", "", this), Funkce.Shared_preferences_int_nacist("aktualni_soupiska_mesic", 0, this), Funkce.Shared_preferences_int_nacist("aktualni_soupiska_cislo", 0, this), fotit_tachometr);

                // Every condition must hold. For example, a stored month of 0, an empty PD or an
                // empty Stredisko_fofr skips loading entirely, and then no scanner initialization
                // happens either.
                if (GlobalVars.PrihlaseniRidiceOK == true && GlobalVars.RokAktualni > 0 && GlobalVars.Aktualni_soupiska_TransportID > 0 && GlobalVars.Aktualni_soupiska_PD != "" && GlobalVars.Aktualni_soupiska_mesic > 0 && GlobalVars.Aktualni_soupiska_cislo > 0 && GlobalVars.Stredisko_fofr != "")
                {

                    try
                    {
                        NahrajXmlDataSoupisky();
                    }

                    catch (Exception ex)
                    {
                        // The alert is shown before the failure is logged. The finally block still
                        // runs afterwards.
                        new Android.App.AlertDialog.Builder(this).SetTitle("CHYBA").SetMessage("Nepodařilo se nahrát data soupisky!!!" + ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                        {
                            return;
                        }).Show();
                        Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se nahrát data soupisky: " + ex.Message);
                    }

                    finally
                    {
                        // Runs whether NahrajXmlDataSoupisky succeeded or threw, so the toolbar
                        // subtitle and the scanner flag are refreshed in both cases.
                        ToolbarHlavniMenu_subtitle_nastavit("");

                        // The scanner is initialized only on a device flagged by
                        // Zarizeni_je_zebra, when it is not yet active and the zebra_sken_trida
                        // instance exists. ZebraSkennerChciInicializovat is set to true in every
                        // case.
                        if (GlobalVars.Zarizeni_je_zebra == true && GlobalVars.ZebraSkennerAktivni == false && zebra_sken_trida != null)
                        {
                            zebra_sken_trida.Zebra_InitScanner();
                        }
                        GlobalVars.ZebraSkennerChciInicializovat = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba Ponechat_dosavadni_soupisku_z_sharedPreferences!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba Ponechat_dosavadni_soupisku_z_sharedPreferences!" + System.Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Makes the given soupiska the current one. It loads or resets the GPS distance, fills the
        /// GlobalVars fields and display texts, persists the identifying values to shared
        /// preferences, and refreshes the toolbar subtitle. A transport_id of 0 or less clears the
        /// distance and de-initializes the scanner.
        /// </summary>
        public void Soupiska_nastav_do_promennych(int transport_id, string soupiska_pd, int soupiska_mesic, int soupiska_cislo, bool fotit_tachometr)
        {

            try
            {

                if (transport_id > 0)
                {
                    // The total GPS distance driven so far on the list being set.
                    GlobalVars.GpsVzdalenostKmCelkem = Funkce.GPSVzdalenostKmSoupiska_nacist(transport_id);
                }

                else
                {
                    // A non-positive transport_id means no soupiska is set, so no stored distance
                    // is loaded and the counter starts from 0.
                    GlobalVars.GpsVzdalenostKmCelkem = 0;

                    // The scanner is only de-initialized if it is currently active and its
                    // instance exists. The wish flag below is raised regardless, so a later
                    // soupiska can bring the scanner back.
                    if (GlobalVars.Zarizeni_je_zebra == true && GlobalVars.ZebraSkennerAktivni == true && zebra_sken_trida != null)
                    {
                        zebra_sken_trida.Zebra_DeinitScanner();
                    }
                    GlobalVars.ZebraSkennerChciInicializovat = true;
                }

                GlobalVars.Aktualni_soupiska_TransportID = transport_id;
                GlobalVars.Aktualni_soupiska_PD = soupiska_pd;
                GlobalVars.Aktualni_soupiska_mesic = soupiska_mesic;
                GlobalVars.Aktualni_soupiska_cislo = soupiska_cislo;
                // Example: with Stredisko_fofr "ABC", soupiska_pd "X", month 5 and number 12, the
                // text is "ABC/X/5/12" and the version without the center below is "X/5/12".
                GlobalVars.Aktualni_soupiska_text = GlobalVars.Stredisko_fofr + "/" + soupiska_pd + "/" + soupiska_mesic.ToString() + "/" + soupiska_cislo.ToString();
                GlobalVars.Aktualni_soupiska_text_bez_strediska = soupiska_pd + "/" + soupiska_mesic.ToString() + "/" + soupiska_cislo.ToString();
                // The time of day kept here in memory is not persisted. Shared preferences receive
                // only ToLongDateString, a culture-dependent date without a time.
                GlobalVars.Aktualni_soupiska_datum_posledniho_nastaveni = DateTime.Now;
                GlobalVars.Aktualni_soupiska_Fotit_tachometr = fotit_tachometr;

                // These keys are the same ones Ponechat_dosavadni_soupisku_z_sharedPreferences
                // reads back. fotit_tachometr is not stored and is fetched from the Transport
                // table on restore.
                Funkce.Shared_preferences_int_ulozit("transportID", GlobalVars.Aktualni_soupiska_TransportID, this);
                Funkce.Shared_preferences_string_ulozit("aktualni_soupiska_PD", GlobalVars.Aktualni_soupiska_PD, this);
                Funkce.Shared_preferences_int_ulozit("aktualni_soupiska_mesic", GlobalVars.Aktualni_soupiska_mesic, this);
                Funkce.Shared_preferences_int_ulozit("aktualni_soupiska_cislo", GlobalVars.Aktualni_soupiska_cislo, this);
                Funkce.Shared_preferences_string_ulozit("aktualni_soupiska_datum_posledniho_nastaveni", GlobalVars.Aktualni_soupiska_datum_posledniho_nastaveni.ToLongDateString(), this);

                ToolbarHlavniMenu_subtitle_nastavit("");
                Funkce.ErrorLogZapisZaznam(0, "Nastavena současná soupiska " + GlobalVars.Aktualni_soupiska_text);
            }

            catch (Exception ex)
            {
                // If an exception occurs part-way, the fields assigned before it keep their new
                // values and the later ones keep their old values. The error is only logged and
                // shown.
                Funkce.ErrorLogZapisZaznam(1, "CHYBA nastavení současné soupisky do proměnných: " + ex.Message);
                Funkce.ShowToast("CHYBA nastavení současné soupisky do proměnných!" + System.Environment.NewLine + ex.Message, false);
            }
        }

        /// <summary>
        /// Otestuje možnost focení
        /// </summary>


        private bool FotoTestJeAplikaceFoceni()
        {
            // Asks the package manager for activities that answer ActionImageCapture with
            // MatchDefaultOnly. The result is true when at least one is found and false on a null
            // list, an empty list or an exception.
            bool je_aplikace_poradu = false;
            try
            {
                Android.Content.Intent intent = new Android.Content.Intent(Android.Provider.MediaStore.ActionImageCapture);
                var list = this.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                je_aplikace_poradu = list != null && list.Count > 0;
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "CHYBA testu možnoti fotografování: " + ex.Message);
                Funkce.ShowToast("CHYBA testu možnoti fotografování!" + System.Environment.NewLine + ex.Message, false);
            }
            return je_aplikace_poradu;
        }

        /// <summary>
        /// Static and stateless. It reports only whether the package manager passed in declares
        /// FeatureCamera.
        /// </summary>
        public static bool FotoTestExistenceFotoaparatu(Android.Content.PM.PackageManager manager)
        {
            return manager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCamera);
        }

        /// <summary>
        /// Converts a gallery content URI into a file-system path in two queries. The first reads
        /// column 0 of the first row as a document id and keeps the part after the last colon, so
        /// "image:1234" becomes "1234". The second looks up that id in the external media table and
        /// reads its Data column. Returns null on any failure.
        /// </summary>
        private string GetPathToImage(Android.Net.Uri uri)
        {
            string doc_path = null;
            try
            {
                string doc_id = "";
                using (var c1 = ContentResolver.Query(uri, null, null, null, null))
                {
                    c1.MoveToFirst();
                    string document_id = c1.GetString(0);
                    // If there is no colon, LastIndexOf returns -1, and adding 1 gives 0, so the
                    // whole string is kept as the id.
                    doc_id = document_id.Substring(document_id.LastIndexOf(":") + 1);
                }

                string path = null;
                // The id is bound as a parameter to the "?" placeholder rather than written into
                // the selection text.
                string selection = Media.InterfaceConsts.Id + " =? ";
                using (var cursor = ContentResolver.Query(Media.ExternalContentUri, null, selection, new string[] { doc_id }, null))
                {
                    // A null cursor returns null, because doc_path has not been assigned yet at
                    // this point.
                    if (cursor == null) return doc_path;
                    var column_index = cursor.GetColumnIndexOrThrow(Media.InterfaceConsts.Data);
                    // If no media row matches, MoveToFirst returns false and GetString throws. The
                    // catch below then shows a toast and null is returned.
                    cursor.MoveToFirst();
                    path = cursor.GetString(column_index);
                }
                doc_path = path;

            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba vrácení cesty obrázku z galerie!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba vrácení cesty obrázku z galerie!" + System.Environment.NewLine + ex.Message);
            }
            return doc_path;
        }

        /// <summary>
        /// Starts an external camera app for one photo. It first checks the camera feature and that
        /// a capture app exists, then stores the shipment context in fields and logs the action.
        /// Next it builds a timestamped file in the public Pictures/Spedice folder, gets a URI the
        /// camera may write to, makes sure the folder is writable, grants permissions and launches
        /// capture with typ_akce_foto as the request code.
        /// </summary>
        void FotografujZasilku(int id_zasilky, long shipment, int rok_zasilky, int pobocka_zasilky, string gps_parametry, int typ_akce_foto)
        {
            try
            {
                // Failing this check or the capture-app check below stops the method before any
                // field is changed, and also before the file or URI is created.
                if (FotoTestExistenceFotoaparatu(Android.App.Application.Context.PackageManager) == false)
                {
                    new Android.App.AlertDialog.Builder(this).SetTitle("CHYBA FOTOAPARÁTU").SetMessage("Váš mobilní telefon neumožňuje fotografování!").SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        return;
                    }).Show();

                    // The on-screen log puts each message above the earlier text, so the newest
                    // entry is always at the top.
                    editText_foceni_log.Text = "CHYBA! Váš mobilní telefon neumožňuje fotografování!" + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                    return;
                }

                if (FotoTestJeAplikaceFoceni() == false)
                {
                    new Android.App.AlertDialog.Builder(this).SetTitle("CHYBA FOTOGRAFOVÁNÍ").SetMessage("V telefonu neexistuje žádná aplikace umožňující fotografování!").SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        return;
                    }).Show();

                    editText_foceni_log.Text = "CHYBA! V telefonu neexistuje žádná aplikace umožňující fotografování!" + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                    return;
                }

                // These fields hold the shipment that is being photographed, because the photo
                // arrives later in a separate activity-result callback. Nothing here clears them.
                fotografuji_id_zasilky = id_zasilky;
                fotografuji_shipment_num = shipment;
                fotografuji_shipment_num_rok_zasilky = rok_zasilky;
                fotografuji_shipment_num_pobocka_zasilky = pobocka_zasilky;
                fotografuji_zasilku_gps_parametry = gps_parametry;

                // The action code chooses both the log text and the file name prefix. 110 is the
                // delivery note, 120 a photo without soupiska data, 131 and 132 the odometer at
                // the start and end of the journey, and any other value an ordinary shipment
                // photo.
                if (typ_akce_foto == 110)
                {
                    Funkce.ErrorLogZapisZaznam(0, "Fotografování dodacího listu zásilky č. " + shipment.ToString() + ".");
                    editText_foceni_log.Text = "Fotografování dodacího listu zásilky č. " + shipment.ToString() + "." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                }

                else if (typ_akce_foto == 120)
                {
                    // A shipment number of 0 or less is treated as having no number, so the number
                    // is left out of the log text and, further down, out of the file name.
                    if (shipment > 0)
                    {
                        Funkce.ErrorLogZapisZaznam(0, "Fotografování bez dat soupisky zásilky č." + shipment.ToString() + ".");
                        editText_foceni_log.Text = "Fotografování bez dat soupisky zásilky č." + shipment.ToString() + "." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                    }
                    else
                    {
                        Funkce.ErrorLogZapisZaznam(0, "Fotografování zásilky bez dat.");
                        editText_foceni_log.Text = "Fotografování zásilky bez dat.." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                    }
                }

                else if (typ_akce_foto == 131)
                {
                    Funkce.ErrorLogZapisZaznam(0, "Fotografování tachometru při ZAPOČETÍ JÍZDY na soupisce " + GlobalVars.Aktualni_soupiska_text_bez_strediska + ".");
                    editText_foceni_log.Text = "Fotografování tachometru při ZAPOČETÍ JÍZDY na soupisce " + GlobalVars.Aktualni_soupiska_text_bez_strediska + "." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                }

                else if (typ_akce_foto == 132)
                {
                    Funkce.ErrorLogZapisZaznam(0, "Fotografování tachometru při UKONČENÍ JÍZDY na soupisce " + GlobalVars.Aktualni_soupiska_text_bez_strediska + ".");
                    editText_foceni_log.Text = "Fotografování tachometru při UKONČENÍ JÍZDY na soupisce " + GlobalVars.Aktualni_soupiska_text_bez_strediska + "." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;

                }

                else
                {
                    Funkce.ErrorLogZapisZaznam(0, "Fotografování zásilky č. " + shipment.ToString() + ".");
                    editText_foceni_log.Text = "Fotografování zásilky č. " + shipment.ToString() + "." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                }


                Java.IO.File storage_dir;
                // All photos go into a "Spedice" subfolder of the shared public Pictures
                // directory.
                storage_dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Spedice");

                // Example: code 110 for shipment 123 produces "DodaciList_123-" followed by the
                // timestamp and ".jpg". The timestamp pattern has one-second resolution.
                if (typ_akce_foto == 110)
                {
                    nova_fotka_cesta = new Java.IO.File(storage_dir, "DodaciList_" + shipment.ToString() + "-" + DateTime.Now.ToString("yyy_MM_dd-HH_mm_ss") + ".jpg");
                }

                else if (typ_akce_foto == 120)
                {
                    if (shipment > 0)
                    {
                        nova_fotka_cesta = new Java.IO.File(storage_dir, "Spedice_BezDat_" + shipment.ToString() + "-" + DateTime.Now.ToString("yyy_MM_dd-HH_mm_ss") + ".jpg");
                    }

                    else
                    {
                        nova_fotka_cesta = new Java.IO.File(storage_dir, "Spedice_BezDat-" + DateTime.Now.ToString("yyy_MM_dd-HH_mm_ss") + ".jpg");
                    }
                }

                else if (typ_akce_foto == 131)
                {
                    nova_fotka_cesta = new Java.IO.File(storage_dir, "Soupiska_Tachometr_Start-" + DateTime.Now.ToString("yyy_MM_dd-HH_mm_ss") + ".jpg");
                }

                else if (typ_akce_foto == 132)
                {
                    nova_fotka_cesta = new Java.IO.File(storage_dir, "Soupiska_Tachometr_Konec-" + DateTime.Now.ToString("yyy_MM_dd-HH_mm_ss") + ".jpg");
                }

                else
                {
                    nova_fotka_cesta = new Java.IO.File(storage_dir, "Spedice_" + shipment.ToString() + "-" + DateTime.Now.ToString("yyy_MM_dd-HH_mm_ss") + ".jpg");
                }

                if ((int)Build.VERSION.SdkInt >= 24)
                {
                    try
                    {
                        nova_fotka_uri = Android.Support.V4.Content.FileProvider.GetUriForFile(this, "Spedice.Spedice.fileprovider", nova_fotka_cesta);
                    }
                    catch (Exception ex)
                    {
                        // A failure here is logged, written to the on-screen log and shown in an
                        // alert. Execution then continues with the checks below.
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA získání URI adresy FOTOGRAFIE " + nova_fotka_cesta + " - chyba: " + ex.Message);
                        editText_foceni_log.Text = "CHYBA získání URI adresy FOTOGRAFIE " + nova_fotka_cesta + "." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;

                        new Android.App.AlertDialog.Builder(this).SetTitle("CHYBA FOTOGRAFOVÁNÍ").SetMessage("nelze získat URI z adresy fotografie: " + System.Environment.NewLine + nova_fotka_cesta).SetPositiveButton("OK", (senderAlert, args) =>
                        {
                            return;
                        }).Show();
                    }
                }

                else
                {
                    nova_fotka_uri = Android.Net.Uri.FromFile(nova_fotka_cesta);
                }


                // Mkdirs also creates missing parent folders. Its result is not checked, but
                // CanWrite below returns false for a folder that still does not exist, so that
                // case ends in the write-error branch.
                if (!storage_dir.Exists())
                {
                    storage_dir.Mkdirs();
                }

                if (!storage_dir.CanWrite())
                {
                    Funkce.ErrorLogZapisZaznam(1, "CHYBA ZÁPISU DAT! Není možné zapisovat do složky '" + storage_dir + "'.");
                    editText_foceni_log.Text = "CHYBA ZÁPISU DAT! Není možné zapisovat do složky '" + storage_dir + "'." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;

                    new Android.App.AlertDialog.Builder(this).SetTitle("CHYBA ZÁPISU DAT").SetMessage("Není možné zapisovat do složky '" + storage_dir + "'.").SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        return;
                    }).Show();
                    return;
                }

                // The capture intent is built only when a URI is available.
                if (nova_fotka_uri != null)
                {


                    Android.Content.Intent intent = new Android.Content.Intent(Android.Provider.MediaStore.ActionImageCapture);
                    // ExtraOutput tells the camera app to save the full-size image to this URI
                    // instead of returning only a thumbnail.
                    intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, nova_fotka_uri);
                    intent.PutExtra("return-data", true);

                    if ((int)Build.VERSION.SdkInt >= 24)
                    {
                        // Besides the ClipData and the intent flags, write and read access is
                        // granted explicitly to every package that can handle the intent.
                        // Whichever camera app the user picks therefore already holds access to
                        // the URI.
                        intent.ClipData = ClipData.NewRawUri("", nova_fotka_uri);
                        intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                        try
                        {
                            IList<Android.Content.PM.ResolveInfo> resInfoList = Android.App.Application.Context.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
                            foreach (Android.Content.PM.ResolveInfo resolveInfo in resInfoList)
                            {
                                string packageName = resolveInfo.ActivityInfo.PackageName;

                                GrantUriPermission(packageName, nova_fotka_uri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure to grant permissions is only reported. The capture intent
                            // is still started below.
                            Funkce.ErrorLogZapisZaznam(1, "CHYBA při udělení oprávnění externí aplikaci fotografování: " + e.Message);
                            editText_foceni_log.Text = "CHYBA při udělení oprávnění externí aplikaci fotografování: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                            Funkce.ShowToast("CHYBA při udělení oprávnění externí aplikaci fotografování!" + System.Environment.NewLine + e.Message, false);
                        }
                    }

                    // When no activity resolves the intent, nothing is launched and no message is
                    // shown.
                    if (intent.ResolveActivity(Android.App.Application.Context.PackageManager) != null)
                    {
                        // Android returns this request code (110, 120, 131, 132 or another value)
                        // with the result, so the result handler can tell which kind of photo was
                        // taken.
                        StartActivityForResult(intent, typ_akce_foto);
                    }


                }

            }
            catch (Exception ex)
            {
                // Any unexpected exception is logged, put at the top of the on-screen log and
                // shown in a toast. The fields assigned before the failure keep their new values.
                Funkce.ErrorLogZapisZaznam(1, "CHYBA fotografování zásilky: " + ex.Message);
                editText_foceni_log.Text = "CHYBA fotografování zásilky: " + ex.Message + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                Funkce.ShowToast("CHYBA fotografování zásilky!" + System.Environment.NewLine + ex.Message, false);
            }
        }
    }
}
