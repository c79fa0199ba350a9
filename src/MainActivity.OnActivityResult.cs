/*
 * Handles results that come back to the activity and checks whether the internet can be reached.
 * OnActivityResult either re-prompts once about battery optimization or turns a camera or gallery
 * result into a JPEG-compressed ZasilkaFoto row, guided by the request code and by the
 * fotografuji_* and nova_fotka_* fields that describe the current photo. After a gallery save, a
 * cancel or an error it clears those fields so that a later photo cannot attach to the wrong
 * shipment. InternetovePripojeniTest pings first when it gets its default URL, then falls back to
 * an HTTP request over an active network. It records the time of the last good connection and
 * warns the user through a single guarded dialog when both tests fail.
 */
using Android.Support.V4.App;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Spedice
{
    public partial class MainActivity : FragmentActivity
    {
        /// <summary>
        /// Dispatches on requestCode: the battery-optimization settings code is handled on its own,
        /// and every other code goes through photo processing. Both paths sit inside one try, so
        /// any failed decode or database call ends in the outer catch, which reports it and resets
        /// the photo state.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // Handles the return from the battery settings screen opened with this code; photo
                // handling is skipped entirely for it.
                if (requestCode == NOTIFICATION_ID_BATTERY_OPTIMIZATION)
                {
                    try
                    {
                        // Battery optimization exemptions exist from API 23, and
                        // counter_zadosti_optimalizace_baterie limits the re-prompt to one.
                        // Example: with the counter at 0 and the app still restricted, the dialog
                        // appears and the counter becomes 1; the next return with the same code
                        // sees 1 and does nothing.
                        if ((int)Build.VERSION.SdkInt >= 23 && counter_zadosti_optimalizace_baterie < 1)
                        {
                            if (power_manager != null && !power_manager.IsIgnoringBatteryOptimizations(PackageName))
                            {
                                // The counter is raised before the dialog is shown. The settings
                                // screen reopened from the button returns here with the same
                                // request code, and the raised counter keeps that return from
                                // starting another round of prompts.
                                counter_zadosti_optimalizace_baterie += 1;
                                // The dialog is built on the UI thread; SetCancelable(false)
                                // leaves the button as the only way to close it.
                                RunOnUiThread(() =>
                                {
                                    new Android.App.AlertDialog
                                        .Builder(this)
                                        .SetTitle("NASTAVENÍ ÚSPORY ENERGIE")
                                        .SetMessage("V systémovém nastavení 'Baterie' nastavte ve 'Spouštění aplikací' ruční spravování programu Spedice řidič a umožněte spouštění na pozadí...")
                                        .SetPositiveButton("OTEVŘÍT NASTAVENÍ", (senderAlert, args) =>
                                        {
                                            Intent intent = new Intent();
                                            intent.SetAction(Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
                                            // Opens the system list of battery-optimization
                                            // exemptions with the same request code, so leaving
                                            // that screen re-enters this branch, where the counter
                                            // check stops a second prompt.
                                            StartActivityForResult(intent, NOTIFICATION_ID_BATTERY_OPTIMIZATION);
                                        }).SetCancelable(false)
                                       .Show();
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures in this branch are shown and logged at level 1 but never reach
                        // the outer catch, so the photo fields are not reset for this code.
                        Funkce.ShowToast("Chyba otevření nastavení optimaizace baterie aplikací OnActivityResult!" + System.Environment.NewLine + ex.Message, false);
                        Funkce.ErrorLogZapisZaznam(1, "Chyba otevření nastavení optimaizace baterie aplikací OnActivityResult!" + System.Environment.NewLine + ex.Message);
                    }
                }
                else
                {
                    // Decides whether a photo result is processed. A non-Ok result is still
                    // accepted, with a level-3 warning, when a content URI came back or when the
                    // file at nova_fotka_cesta exists; only when neither holds does the result go
                    // to the cancel branch.
                    bool fotka_existuje = false;
                    if (resultCode == Result.Ok)
                    {
                        fotka_existuje = true;
                    }
                    else
                    {
                        // The returned URI is checked first, so a result that carries both a URI
                        // and an existing file logs only the URI warning.
                        if (data != null && data.Data != null)
                        {
                            Funkce.ErrorLogZapisZaznam(3, "POZOR výsledek fotografování je '" + resultCode.ToString() + "' ale Data existují! Zkouším tedy zpracovat...");
                            fotka_existuje = true;
                        }
                        else
                        if (nova_fotka_cesta != null && System.IO.File.Exists(nova_fotka_cesta.ToString()))
                        {
                            // nova_fotka_cesta is a Java.IO.File whose ToString gives its path,
                            // which is what File.Exists checks above.
                            Funkce.ErrorLogZapisZaznam(3, "POZOR výsledek fotografování je '" + resultCode.ToString() + "' ale soubor fotografie existuje! Zkouším tedy zpracovat...");
                            fotka_existuje = true;
                        }
                    }
                    /// Dej k zpracování pouze požadované typy fotografování
                    /// 10001 - kopie z galerie
                    /// 10002 - doplnění fotografie chybějící documents.pdf atp.
                    if (fotka_existuje && (requestCode == 100
                    || requestCode == 110
                    || requestCode == 120
                    || requestCode == 131
                    || requestCode == 132
                    || requestCode == 10001
                    || requestCode == 10002))
                    {
                        // bitmap is filled by the first source below that matches: a gallery URI,
                        // the camera file, any other URI, or the bitmap under the "data" extra. If
                        // none of them yields an image, bitmap stays null and the method shows the
                        // dialog about missing camera data instead of inserting a row.
                        Bitmap bitmap = null;
                        // For the gallery request codes with any Intent, the picked image is
                        // decoded at full size from the content URI. Its file path is resolved
                        // with GetPathToImage so that CestaFotoLokal can hold it. Unlike the later
                        // URI branch, no resize is applied here.
                        if ((requestCode == 10001 || requestCode == 10002) && data != null)
                        {
                            // This local hides the nova_fotka_uri field, so the field itself is
                            // not changed in this branch.
                            Android.Net.Uri nova_fotka_uri = data.Data;
                            // The using block closes the content stream as soon as decoding
                            // finishes.
                            using (Stream st = ContentResolver.OpenInputStream(data.Data))
                            {
                                bitmap = BitmapFactory.DecodeStream(st);
                            }

                            nova_fotka_cesta = new Java.IO.File(GetPathToImage(nova_fotka_uri));

                            /// pro fotografování bez soupisky se doplní GPS souřadnice
                            if (etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim().Length >= 10)
                            {
                                // The entry text is parsed only when it has at least 10 characters
                                // after trimming. Parsing sets fotografuji_shipment_num and,
                                // through out parameters, the shipment's year and branch fields;
                                // the other out values are discarded. With shorter text those
                                // fields keep whatever they held before.
                                fotografuji_shipment_num = Funkce.DejShipmentNumZeStringu(etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim(),
                                                    out int pos_ostrov,
                                                    out fotografuji_shipment_num_rok_zasilky,
                                                    out fotografuji_shipment_num_pobocka_zasilky,
                                                    out Zasilka zasilkaZapis,
                                                    out int reseni_problemu_int_rok,
                                                    out string reseni_problemu_text,
                                                    out string reseni_problemu_opravil,
                                                    out string reseni_problemu_datum);
                            }
                        }
                        else if (nova_fotka_cesta != null && System.IO.File.Exists(nova_fotka_cesta.ToString()))
                        {
                            /// vyfotilo kamerou
                            var mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE");
                            // Announces the new camera file to the media scanner using the
                            // nova_fotka_uri field. From API 24 the URI is also attached as
                            // ClipData with read and write grant flags, so the grants travel with
                            // the broadcast intent.
                            mediaScanIntent.SetData(nova_fotka_uri);

                            if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
                            {
                                mediaScanIntent.ClipData = ClipData.NewRawUri("", nova_fotka_uri);
                                mediaScanIntent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                            }
                            
                            this.SendBroadcast(mediaScanIntent);

                            // The camera file is loaded through Funkce.LoadAndResizeBitmap with
                            // 1920 as its size argument, and the result feeds the JPEG compression
                            // below.
                            bitmap = Funkce.LoadAndResizeBitmap(nova_fotka_cesta.ToString(), 1920);
                            // The success message depends on the request code. Each entry is
                            // placed before the existing text of editText_foceni_log with a blank
                            // line between, so the newest entry sits at the top. Toasts appear
                            // only when GlobalVars.ZobrazovatToasty is set.
                            if (bitmap.ByteCount > 0)
                            {
                                // Code 110 is reported as a delivery note, 120 as a photo without
                                // data, and every other accepted code as a shipment photo.
                                if (requestCode == 110)
                                {
                                    /// DL
                                    if (GlobalVars.ZobrazovatToasty) { Funkce.ShowToast("Dodací list vytvořen: " + System.Environment.NewLine + nova_fotka_cesta.ToString(), false); }
                                    editText_foceni_log.Text = "Dodací list vytvořen: " + System.Environment.NewLine + nova_fotka_cesta.ToString()
                                                                + System.Environment.NewLine + System.Environment.NewLine
                                                                + editText_foceni_log.Text;
                                }
                                else if (requestCode == 120)
                                {
                                    /// Redo
                                    if (GlobalVars.ZobrazovatToasty) { Funkce.ShowToast("Fotografie bez dat vytvořena: " + System.Environment.NewLine + nova_fotka_cesta.ToString(), false); }
                                    editText_foceni_log.Text = "Fotografie bez dat vytvořena: " + System.Environment.NewLine + nova_fotka_cesta.ToString()
                                                                + System.Environment.NewLine + System.Environment.NewLine
                                                                + editText_foceni_log.Text;
                                }
                                else
                                {
                                    /// Zasilka
                                    if (GlobalVars.ZobrazovatToasty) { Funkce.ShowToast("Fotografie vytvořena: " + System.Environment.NewLine + nova_fotka_cesta.ToString(), false); }
                                    editText_foceni_log.Text = "Fotografie vytvořena: " + System.Environment.NewLine + nova_fotka_cesta.ToString()
                                                                + System.Environment.NewLine + System.Environment.NewLine
                                                                + editText_foceni_log.Text;
                                }
                            }
                        }
                        else if (data != null && data.Data != null)
                        {
                            /// vybralo z galerie k doplnění chybějící - DL
                            Android.Net.Uri nova_fotka_uri = data.Data;
                            // Reached by non-gallery codes that return a content URI while no file
                            // exists at nova_fotka_cesta. The full image is decoded here and then
                            // passed through Funkce.ResizeBitmap with 1920.
                            using (Stream st = ContentResolver.OpenInputStream(data.Data))
                            {
                                bitmap = BitmapFactory.DecodeStream(st);
                            }

                            bitmap = Funkce.ResizeBitmap(bitmap, 1920);
                        }
                        else if (data != null && data.Extras != null)
                        {
                            /// foceno nahrubo
                            bitmap = (Android.Graphics.Bitmap)data.Extras.Get("data");
                        }
                        else if (data == null)
                        {
                            // Reached when there is no Intent and no file at nova_fotka_cesta. The
                            // missing photo is logged at level 0 with the current shipment number.
                            // bitmap stays null, so the dialog about missing camera data follows.
                            // An Intent with neither a URI nor extras matches no branch and ends
                            // the same way, but without this message.
                            Funkce.ShowToast("Neexistuje fotografie zásilky " + fotografuji_shipment_num.ToString() + " !", false);
                            Funkce.ErrorLogZapisZaznam(0, "Neexistuje fotografie zásilky " + fotografuji_shipment_num.ToString() + " !");
                            editText_foceni_log.Text = "Neexistuje fotografie zásilky " + fotografuji_shipment_num.ToString() + " !" + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                        }

                        // Everything below needs a decoded image. It is stored as JPEG bytes at
                        // quality 90 on the 0–100 scale that Bitmap.Compress takes.
                        if (bitmap != null)
                        {
                            MemoryStream stream = new MemoryStream();
                            bitmap.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                            // ToArray returns the compressed bytes as a new array, and that array
                            // becomes Foto_byte of the stored row.
                            byte[] bitmapData = stream.ToArray();

                            // An empty path is stored when no file path is known.
                            string cesta_fotka = "";
                            if (nova_fotka_cesta != null)
                            {
                                cesta_fotka = nova_fotka_cesta.ToString();
                            }
                                       
                            /// AndroidMySql_20210503 doplněno 20210928
                            if (fotografuji_shipment_num_rok_zasilky == 0)
                            {
                                // A year of 0 means none was set, so the current global year is
                                // used instead. For example, a shipment with year 0 is stored
                                // under GlobalVars.RokAktualni.
                                fotografuji_shipment_num_rok_zasilky = GlobalVars.RokAktualni;
                            }

                            /// AndroidMySql_20210503 doplněno 20210928
                            if (fotografuji_shipment_num_pobocka_zasilky == 0)
                            {
                                // The same fallback applies to the branch: a branch of 0 is
                                // replaced by GlobalVars.PobockaAktualni.
                                fotografuji_shipment_num_pobocka_zasilky = GlobalVars.PobockaAktualni;
                            }

                            if (requestCode == 10001 || requestCode == 10002)
                            {
                                /// Zásilka zadaná ručně, nemá vyplněné gps souřadnice
                                if (fotografuji_zasilku_gps_parametry == "" && GlobalVars.GpsCurrentLocation != null)
                                {
                                    // A GPS string is built only when none was supplied and a
                                    // current location exists. The speed is multiplied by 3.6 to
                                    // turn the location's metres per second into km/h, and the int
                                    // cast truncates it, so 10.4 m/s is passed as 37.
                                    fotografuji_zasilku_gps_parametry = Funkce.Gps_data_preved_na_string_jednotlive("FotoBezSoupisky",
                                                fotografuji_shipment_num.ToString(),
                                                DateTime.Now,
                                                fotografuji_shipment_num_rok_zasilky,
                                                fotografuji_shipment_num_pobocka_zasilky,
                                                GlobalVars.GpsCurrentLocation.Longitude,
                                                GlobalVars.GpsCurrentLocation.Latitude,
                                                GlobalVars.GpsVzdalenostKmCelkem,
                                                GlobalVars.GpsCurrentLocation.Altitude,
                                                (int)(GlobalVars.GpsCurrentLocation.Speed * 3.6),
                                                null,
                                                GlobalVars.GpsCurrentLocation.Accuracy);
                                }
                            }

                            // The id comes from a pre-increment of GlobalVars.MaxIdZasilkaFoto, so
                            // the counter holds the last id handed out: with 41 stored, this row
                            // gets 42 and the counter becomes 42. TypAkce keeps the request code,
                            // so the kind of photo stays with the row, and FotoOdeslanoWWW_status
                            // starts at 0.
                            ZasilkaFoto zasilkaFotoZapis = new ZasilkaFoto
                            {
                                Id = ++GlobalVars.MaxIdZasilkaFoto,
                                ZasilkaID = fotografuji_id_zasilky,
                                Rok = fotografuji_shipment_num_rok_zasilky,
                                Pobocka = fotografuji_shipment_num_pobocka_zasilky,
                                Shipment_num = fotografuji_shipment_num,
                                TransportID = GlobalVars.Aktualni_soupiska_TransportID,
                                GpsParametryString = fotografuji_zasilku_gps_parametry,
                                Foto_byte = bitmapData,
                                FotoOdeslanoWWW_status = 0,
                                Stredisko_velralor = GlobalVars.Stredisko_fofr,
                                Datum_p = DateTime.Now,
                                CestaFotoLokal = cesta_fotka,
                                TypAkce = requestCode
                            };

                            // The photo is written to the photo database before any message or
                            // count update. A later exception in this method does not undo the
                            // insert.
                            GlobalVars.DatabazeFoto.Insert(zasilkaFotoZapis);
                            
                            // Photos without data, gallery photos, and any photo taken while the
                            // program runs in FotoBezSoupisky mode shorten the bound service's
                            // timer to 1000 ms. Nothing changes when the service is not bound.
                            if ((requestCode == 120) 
                                || ((requestCode == 10001 || requestCode == 10002) || GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.FotoBezSoupisky))
                            {
                                /// Pokud služba běží, zkrat její interval pro doruční zprávy o update knihovny
                                if (sluzbaKontrolaSpedice_isBound)
                                {
                                    /// Změň na na vteřinu místo výchozí minuty
                                    sluzbaKontrolaSpediceBinder.Service.timerSluzbaSpedice.Interval = 1 * 1000;
                                }
                            }

                            // Gallery saves show the shipment number whenever it is not negative,
                            // so a number of 0 is shown too. Code 120 below needs a positive
                            // number instead.
                            if (requestCode == 10001 || requestCode == 10002)
                            {
                                if (fotografuji_shipment_num >= 0)
                                {
                                    Funkce.ErrorLogZapisZaznam(0, "Fotografie z galerie uložena do databáze k zásilce číslo " + fotografuji_shipment_num.ToString() + ".");
                                    Funkce.ShowToast("Fotografie z galerie uložena do databáze k zásilce číslo " + fotografuji_shipment_num.ToString() + ".", false);
                                    editText_foceni_log.Text = "Fotografie z galerie uložena do databáze k zásilce číslo " + fotografuji_shipment_num.ToString() + "." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                                }
                                else
                                {
                                    Funkce.ErrorLogZapisZaznam(0, "Fotografie z galerie uložena do databáze.");
                                    Funkce.ShowToast("Fotografie z galerie uložena do databáze.", false);
                                    editText_foceni_log.Text = "Fotografie z galerie uložena do databáze." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                                }
                                /// vyčistí se předchozí výsledek, aby nedošlo k uložení na takto naposledy vyfocenou
                                etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
                                // The shipment fields and the entry text are cleared right after a
                                // gallery save, so the next gallery pick starts without a
                                // shipment.
                                fotografuji_id_zasilky = 0;
                                fotografuji_shipment_num = 0;
                                fotografuji_shipment_num_rok_zasilky = 0;
                                fotografuji_shipment_num_pobocka_zasilky = 0;
                                fotografuji_zasilku_gps_parametry = "";
                                nova_fotka_cesta = null;
                                nova_fotka_uri = null;
                            }
                            else if (requestCode == 110)
                            {
                                // The delivery-note message always includes the shipment number,
                                // even when it is 0.
                                Funkce.ErrorLogZapisZaznam(0, "Dodací list uložen do databáze k zásilce číslo " + fotografuji_shipment_num.ToString() + ".");
                                Funkce.ShowToast("Dodací list uložen do databáze.", false);
                                editText_foceni_log.Text = "Dodací list uložen do databáze k zásilce číslo " + fotografuji_shipment_num.ToString() + "." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                            }
                            else if (requestCode == 120)
                            {
                                // Without a positive shipment number, the message for code 120
                                // leaves the number out.
                                if (fotografuji_shipment_num > 0)
                                {
                                    Funkce.ErrorLogZapisZaznam(0, "Fotografie bez dat uložena do databáze k zásilce číslo " + fotografuji_shipment_num.ToString() + ".");
                                    Funkce.ShowToast("Fotografie bez dat uložena do databáze k zásilce číslo " + fotografuji_shipment_num.ToString() + ".", false);
                                    editText_foceni_log.Text = "Fotografie bez dat uložena do databáze k zásilce číslo " + fotografuji_shipment_num.ToString() + "." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                                }
                                else
                                {
                                    Funkce.ErrorLogZapisZaznam(0, "Fotografie bez dat uložena do databáze.");
                                    Funkce.ShowToast("Fotografie bez dat uložena do databáze.", false);
                                    editText_foceni_log.Text = "Fotografie bez dat uložena do databáze." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                                }
                            }
                            else if (requestCode == 130 || requestCode == 131 || requestCode == 132)
                            {
                                // Odometer photos also record an action row, but only when a year,
                                // transport id, manifest text and GPS location all exist. Otherwise only a
                                // level-1 log entry is written. In that branch the photo log text
                                // replaces the earlier log instead of being prepended.
                                if (GlobalVars.RokAktualni > 0 && GlobalVars.Aktualni_soupiska_TransportID > 0 && (GlobalVars.Aktualni_soupiska_text ?? "") != "" && GlobalVars.GpsCurrentLocation != null)
                                {
                                    // Records the odometer photo as an action row with the request
                                    // code as its type, plus the current manifest, year, branch
                                    // and GPS data. Accuracy and altitude are truncated to int,
                                    // and speed is converted to km/h as a float, so 10.4 m/s
                                    // becomes 37.44.
                                    Funkce.Insert_neprovedene_akce(GlobalVars.Aktualni_soupiska_TransportID,
                                        GlobalVars.Stredisko_fofr,
                                        requestCode,
                                        GlobalVars.Aktualni_soupiska_text,
                                        "",
                                        GlobalVars.RokAktualni,
                                        GlobalVars.PobockaAktualni,
                                        GlobalVars.GpsCurrentLocation.Longitude,
                                        GlobalVars.GpsCurrentLocation.Latitude,
                                        GlobalVars.GpsVzdalenostKmCelkem,
                                        (int)(GlobalVars.GpsCurrentLocation.Accuracy),
                                        (int)(GlobalVars.GpsCurrentLocation.Altitude),
                                        (float)(GlobalVars.GpsCurrentLocation.Speed * 3.6), null, "");

                                    // The logged distance is
                                    // GlobalVars.GpsVzdalenostKmAktualniOdStrediskaFofru, not the
                                    // total GpsVzdalenostKmCelkem passed to the action row.
                                    Funkce.ErrorLogZapisZaznam(0, "Fotografie tachometru (typ " + requestCode.ToString() + ") uložena do databáze. Vzdálenost od střediska je "
                                        + GlobalVars.GpsVzdalenostKmAktualniOdStrediskaFofru.ToString() + " km.");
                                    Funkce.ShowToast("Fotografie tachometru uložena do databáze.", false);
                                    editText_foceni_log.Text = "Fotografie tachometru (typ " + requestCode.ToString() + ") uložena do databáze. Vzdálenost od střediska je "
                                        + GlobalVars.GpsVzdalenostKmAktualniOdStrediskaFofru.ToString() + " km." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                                }
                                else
                                {
                                    Funkce.ErrorLogZapisZaznam(1, "PROBLÉM uložení informace o fotografie tachometru (typ " + requestCode.ToString() + ") - chybí informace o soupisce! Vzdálenost od střediska je "
                                        + GlobalVars.GpsVzdalenostKmAktualniOdStrediskaFofru.ToString() + " km.");
                                    // The toast is the same as in the success case, since the
                                    // photo row was inserted above on both paths; only the log and
                                    // editText_foceni_log show the missing data.
                                    Funkce.ShowToast("Fotografie tachometru uložena do databáze.", false);
                                    editText_foceni_log.Text = "PROBLÉM uložení informace o fotografie tachometru (typ " + requestCode.ToString() + ") - chybí informace o soupisce! Vzdálenost od střediska je "
                                        + GlobalVars.GpsVzdalenostKmAktualniOdStrediskaFofru.ToString() + " km.";
                                }
                            }
                            else
                            {
                                // Of the request codes let through by the filter, only 100 reaches
                                // this branch.
                                Funkce.ErrorLogZapisZaznam(0, "Fotografie uložena do databáze k zásilce číslo " + fotografuji_shipment_num.ToString() + ".");
                                Funkce.ShowToast("Fotografie uložena do databáze.", false);
                                editText_foceni_log.Text = "Fotografie uložena do databáze k zásilce číslo " + fotografuji_shipment_num.ToString() + "." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                            }

                            if (bitmap != null)
                            {
                                // Recycle frees the bitmap's pixel memory at once. The reference
                                // is then disposed and set to null so it cannot be used again
                                // further down.
                                bitmap.Recycle();
                                bitmap?.Dispose();
                                bitmap = null;
                            }

                            /// Právě odfocena zásilka se tímto vyčistí a bude připravena na další focení bez ovlivnění
                            /// kazždé další fotky jen změnou objektu, aniž by se zvyšoval počet fotek v SQLite lokální databázi
                            nova_fotka_cesta = null;
                            // The field is cleared here, since the local URIs of the branches
                            // above are out of scope.
                            nova_fotka_uri = null;

                            /// Uloží počet fotografií k zásilce
                            List<Zasilka> zasilkaNemaPlatnouFotografiiList = new List<Zasilka>();
                            Zasilka zasilkaZapis = new Zasilka();

                            try
                            {
                                /// Pokus se najít zásilku v databázi 
                                lock (GlobalVars.CollisionLock)
                                {
                                    // Looks up the shipment row under GlobalVars.CollisionLock,
                                    // the same lock held for the update below. The row must match
                                    // the transport id, shipment id, shipment number and centre;
                                    // if several rows match, the first in the result is used.
                                    zasilkaNemaPlatnouFotografiiList = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka  where TransportID=? and ZasilkaID=? and Shipment_num=? and Stredisko_fofr=? order by TransportID asc",
                                                GlobalVars.Aktualni_soupiska_TransportID,
                                                fotografuji_id_zasilky,
                                                fotografuji_shipment_num,
                                                GlobalVars.Stredisko_fofr);
                                }

                                // With no match, zasilkaZapis stays the new Zasilka created above,
                                // and it is updated only if its ZasilkaID is above 0.
                                if (zasilkaNemaPlatnouFotografiiList.Count > 0)
                                {
                                    zasilkaZapis = zasilkaNemaPlatnouFotografiiList[0];
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed query is reported but not rethrown, so the dialogs and
                                // the next-photo step below still run.
                                Funkce.ErrorLogZapisZaznam(1, "CHYBA - po fotogravování se nepodařil select zásilky pro uložení počtu fotogrfií: " + ex.Message);
                                Funkce.ShowToast("CHYBA - po fotogravování se nepodařil select zásilky pro uložení počtu fotogrfií!" + System.Environment.NewLine + ex.Message, false);
                                editText_foceni_log.Text = "CHYBA - po fotogravování se nepodařil select zásilky pro uložení počtu fotogrfií: " + ex.Message + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                            }

                            if (zasilkaZapis != null && zasilkaZapis.ZasilkaID > 0)
                            {
                                // Raises the stored photo count by one for each saved photo, for
                                // example from 2 to 3, and then writes the whole row back.
                                zasilkaZapis.Pocet_fotografii = zasilkaZapis.Pocet_fotografii + 1;
                                try
                                {
                                    lock (GlobalVars.CollisionLock)
                                    {
                                        GlobalVars.Databaze.Update(zasilkaZapis);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The shipment number is taken from the row that was being
                                    // updated.
                                    Funkce.ShowToast("Chyba aktualizace počtu fotografií zásilky " + zasilkaZapis.Shipment_num.ToString() + " v místní databázi: " + ex.Message, false);
                                    // Update failures are logged at level 2 and, like query
                                    // failures, do not stop the method.
                                    Funkce.ErrorLogZapisZaznam(2, "Chyba aktualizace počtu fotografií zásilky " + zasilkaZapis.Shipment_num.ToString() + " v místní databázi: " + ex.Message);
                                    editText_foceni_log.Text = "Chyba aktualizace počtu fotografií zásilky " + zasilkaZapis.Shipment_num.ToString() + " v místní databázi: " + ex.Message + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                                }
                            }

                            // Without a known GPS position the user is warned after the photo has
                            // already been stored. Pressing OK adds the warning to the photo log
                            // and, if the service is bound, asks it on a background task to fetch
                            // the device's last location. No next photo is started on this path.
                            if (GlobalVars.GpsCurrentLocation == null)
                            {
                                new AlertDialog.Builder(this)
                                .SetTitle("CHYBA GPS")
                                .SetMessage("Není známa GPS poloha zařízení, aby mohla být uložena fotografie... zkontrolujte nastavení získávání polohy GPS a zkuste to později.")
                                .SetPositiveButton("OK", (senderAlert, args) =>
                                {
                                    editText_foceni_log.Text = "Není známa GPS poloha zařízení, aby mohla být uložena fotografie... zkontrolujte nastavení získávání polohy GPS a zkuste to později." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;

                                    /// v novém vlákně zkus restart GPS
                                    Task.Run(async () =>
                                    {
                                        if (sluzbaKontrolaSpedice_isBound)
                                        {
                                            await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                                        }
                                    });
                                }).Show();
                            }
                            else if (requestCode == 10001 || requestCode == 10002)
                            {
                                // For gallery codes with a known position, only a confirmation
                                // dialog is shown.
                                new AlertDialog.Builder(this)
                                .SetTitle("FOTO ULOŽENO")
                                .SetMessage("Vybraná fotografie byla uložena k odeslání.")
                                .SetPositiveButton("OK", (senderAlert, args) => { })
                                .Show();
                            }
                            else
                            {
                                // For camera codes with a known position, the same shipment
                                // fields, GPS string and request code are handed to
                                // FotografujZasilku. For camera codes these fields were not
                                // cleared; only the file path and URI were.
                                FotografujZasilku(fotografuji_id_zasilky,
                                    fotografuji_shipment_num,
                                    fotografuji_shipment_num_rok_zasilky,
                                    fotografuji_shipment_num_pobocka_zasilky,
                                    fotografuji_zasilku_gps_parametry,
                                    requestCode);
                            }
                        }
                        else
                        {
                            // No image was decoded from any source, so nothing was stored, and the
                            // shipment fields are kept.
                            new AlertDialog.Builder(this)
                            .SetTitle("CHYBA FOTOGRAFOVÁNÍ")
                            .SetMessage("Fotoaparát nevrátil žádná data!")
                            .SetPositiveButton("OK", (senderAlert, args) => { })
                            .Show();
                        }
                    }
                    else
                    {
                        // Reached when the result was rejected or the request code is not one of
                        // the photo codes. It is logged at level 0 with both codes.
                        Funkce.ErrorLogZapisZaznam(0, "Zrušený výsledek fotografování - resultCode: '" + resultCode.ToString() + "', requestCode: '" + requestCode.ToString() + "'");
                        // Gallery codes get the same message whatever the result code. For other
                        // codes, Canceled and any other result get different messages.
                        if (requestCode == 10001 || requestCode == 10002)
                        {
                            /// Zrušen výběr fotografi z galerie
                            Funkce.ShowToast("Výběr fotografie byl ukončen.", false);
                            editText_foceni_log.Text = "Výběr fotografie byl ukončen." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                        }     
                        else if (resultCode == Result.Canceled)
                        {
                            Funkce.ShowToast("Fotografování bylo ukončeno.", false);
                            editText_foceni_log.Text = "Fotografování bylo ukončeno." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                        }
                        else
                        {
                            Funkce.ShowToast("Fotografování bylo skončeno s výsledkem '" + resultCode.ToString() + "'.", false);
                            editText_foceni_log.Text = "Fotografování bylo skončeno s výsledkem '" + resultCode.ToString() + "'..." + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                        }
                        /// vyčistí se předchozí výsledek, aby nedošlo k uložení na takto naposledy vyfocenou
                        etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
                        // As after a gallery save, the shipment, GPS and file fields are cleared
                        // so that the next photo does not attach to this shipment.
                        fotografuji_id_zasilky = 0;
                        fotografuji_shipment_num = 0;
                        fotografuji_shipment_num_rok_zasilky = 0;
                        fotografuji_shipment_num_pobocka_zasilky = 0;
                        fotografuji_zasilku_gps_parametry = "";
                        nova_fotka_cesta = null;
                        nova_fotka_uri = null;

                        // Refreshes the shipment list with an empty argument and clears both
                        // odometer-photo flags, which the successful photo paths leave untouched.
                        Zaktualizovat_zasilky_listview("");
                        aktualnie_fotografuji_tachometr = false;
                        zobrazuji_oznameni_TachometrFotit = false;
                    }
                }
                // Requests a full garbage collection after either branch, so that managed wrappers
                // of the large bitmaps from this result can be collected right away.
                GC.Collect();

            }
            catch (Exception ex)
            {
                // Any exception from the photo path lands here. It is shown, logged at level 1 and
                // added to the photo log, and then the same reset as in the cancel path follows.
                Funkce.ShowToast("Chyba pořízení fotografie zásilky!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba pořízení fotografie zásilky!" + ex.Message);
                editText_foceni_log.Text = "Chyba pořízení fotografie zásilky!" + System.Environment.NewLine + ex.Message + System.Environment.NewLine + System.Environment.NewLine + editText_foceni_log.Text;
                /// vyčistí se předchozí výsledek, aby nedošlo k uložení na takto naposledy vyfocenou
                etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
                fotografuji_id_zasilky = 0;
                fotografuji_shipment_num = 0;
                fotografuji_shipment_num_rok_zasilky = 0;
                fotografuji_shipment_num_pobocka_zasilky = 0;
                fotografuji_zasilku_gps_parametry = "";
                nova_fotka_cesta = null;
                nova_fotka_uri = null;

                Zaktualizovat_zasilky_listview("");

                aktualnie_fotografuji_tachometr = false;
                zobrazuji_oznameni_TachometrFotit = false;
            }
        }
        /// <summary>
        /// Returns true when the network is reachable. With the default CheckUrl a ping is tried
        /// first; if that fails, or for any other URL, an HTTP request to CheckUrl is made over an
        /// active connected network. Either success stamps DatumCas_posledniho_pripojeni_internetu.
        /// When both fail, the user gets a toast and, if zobrazovat_alert is true, a dialog.
        /// </summary>
        private bool InternetovePripojeniTest(bool zobrazovat_alert = true, string CheckUrl = "https://www.google.cz")
        {
            bool platna_konektivita = false;

            try
            {
                // Only the exact default string triggers the ping; any other CheckUrl goes
                // straight to the HTTP test.
                if (CheckUrl == "https://www.google.cz")
                {
                    /// Adesa je Google, zjisti PING přes 8.8.8.8
                    System.Net.NetworkInformation.PingReply pingReply;
                    long pingVzdalenostMs;
                    // Funkce.PingServer reports the round-trip time through pingVzdalenostMs,
                    // which appears in the success log.
                    platna_konektivita = Funkce.PingServer("8.8.8.8", out pingReply, out pingVzdalenostMs);

                    if (platna_konektivita == true)
                    {
                        platna_konektivita = true;
                        DatumCas_posledniho_pripojeni_internetu = DateTime.Now;
                        Funkce.ErrorLogZapisZaznam(0, "Test připojení k internetu OK (" + pingVzdalenostMs.ToString() + " ms ping 8.8.8.8)");
                    }
                }

                // The HTTP test runs only when the ping did not already succeed and an active
                // network reports a connection, so with no active network a failed ping leaves the
                // result false.
                var connectivityManager = (ConnectivityManager)GetSystemService(ConnectivityService);
                var activeConnection = connectivityManager.ActiveNetworkInfo;
                if (activeConnection != null && platna_konektivita == false && activeConnection.IsConnected)
                {
                    try
                    {
                        // Any exception from creating the request or reading the response is
                        // caught below and counts as no connection. GetResponse throws
                        // WebException for HTTP error statuses, so those count as failures too.
                        System.Net.WebRequest myRequest = System.Net.WebRequest.Create(CheckUrl);
                        System.Net.WebResponse myResponse = myRequest.GetResponse() as System.Net.HttpWebResponse;
                        myResponse.Close();
                        platna_konektivita = true;
                        DatumCas_posledniho_pripojeni_internetu = DateTime.Now;
                        Funkce.ErrorLogZapisZaznam(0, "Test připojení k internetu OK (adresa " + CheckUrl + ")");

                        // The transport name is worked out only when toasts are enabled, and the
                        // toast itself also requires GlobalVars.LogovatTimery.
                        if (GlobalVars.ZobrazovatToasty)
                        {
                            string pripojeno_pres = "";
                            // From API 23 the transport comes from the capabilities of
                            // ActiveNetwork, and older versions use the network type. Anything
                            // other than WiFi or cellular falls back to ExtraInfo or to the type
                            // name.
                            if ((int)Build.VERSION.SdkInt >= 23)
                            {
                                if (connectivityManager.GetNetworkCapabilities(connectivityManager.ActiveNetwork).HasTransport(TransportType.Wifi))
                                {
                                    pripojeno_pres = "WiFi";
                                }
                                else if (connectivityManager.GetNetworkCapabilities(connectivityManager.ActiveNetwork).HasTransport(TransportType.Cellular))
                                {
                                    pripojeno_pres = "mobilní síť";
                                }
                                else
                                {
                                    pripojeno_pres = activeConnection.ExtraInfo;
                                }
                            }
                            else
                            {
                                if (activeConnection.Type == ConnectivityType.Wifi)
                                {
                                    pripojeno_pres = "WiFi";
                                }
                                else if (activeConnection.Type == ConnectivityType.Mobile)
                                {
                                    pripojeno_pres = "mobilní síť";
                                }
                                else
                                {
                                    pripojeno_pres = activeConnection.Type.ToString().Replace("Android.Net.ConnectivityType", "");
                                }
                            }

                            if (GlobalVars.ZobrazovatToasty && GlobalVars.LogovatTimery)
                            {
                                // Posted with RunOnUiThread, like every UI call in this method, so
                                // the toast can be shown whichever thread runs the check.
                                RunOnUiThread(() =>
                                {
                                    Funkce.ShowToast("Jste připojeni k inernetu přes: " + pripojeno_pres + ".", false);
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        platna_konektivita = false;
                        Funkce.ErrorLogZapisZaznam(0, "Chyba testu připojení k internetu: " + ex.Message);
                    }
                }
                // On failure the user always gets a toast. A level-3 log entry is written only
                // when timer logging is on, and a dialog appears only when zobrazovat_alert is
                // true and no such dialog is already open.
                if (platna_konektivita == false)
                {
                    /// Není k dispozici připojení k internetu!
                    RunOnUiThread(() =>
                    {
                        Funkce.ShowToast("Nejste připojeni na internet, nepovedlo se kontaktovat servery Google!!! Prosím zkontrolujte nastavení...", false);
                        if (GlobalVars.LogovatTimery)
                        {
                            Funkce.ErrorLogZapisZaznam(3, "Není připojení na internet, nepovedlo se kontaktovat servery Google!!!");
                        }

                        if (zobrazovat_alert && hlaseni_otevreno == false)
                        {
                            // hlaseni_otevreno is set before the dialog and cleared only in the OK
                            // handler, after system settings are opened. Because the dialog cannot
                            // be cancelled, this keeps repeated failed checks from stacking
                            // dialogs.
                            hlaseni_otevreno = true;
                            new AlertDialog.Builder(this)
                                .SetTitle("CHYBA INTERNETU")
                                .SetMessage("Nejste připojeni k internetu!!!" + System.Environment.NewLine + "Prosím zkontrolujte nastavení dat...")
                                .SetPositiveButton("OK", (senderAlert, args) =>
                                {
                                    StartActivity(new Intent(Android.Provider.Settings.ActionSettings));
                                    hlaseni_otevreno = false;
                                }).SetCancelable(false)
                                .Show();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Unexpected failures are shown with a direct Toast and logged at level 1. The
                // method then returns whatever platna_konektivita held, so a successful ping
                // followed by an exception still returns true.
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Chyba detekce připojení k internetu!" + System.Environment.NewLine + ex.Message, ToastLength.Long).Show();
                    Funkce.ErrorLogZapisZaznam(1, "Chyba detekce připojení k internetu!" + ex.Message);
                });
            }
            return platna_konektivita;
        }
    }
}
