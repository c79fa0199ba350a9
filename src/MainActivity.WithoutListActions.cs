/*
 * Checks whether the device's active network is Wi-Fi or cellular, and handles the main screen's
 * buttons for photographing a shipment and changing its goods without a loaded manifest. Every
 * photo and goods-change path reads the number typed or scanned into
 * etxtCarovyKod_Zasilka_JmenoFirmy; only the ten-character number and the three-digit goods rank
 * that follows it are used. For photos, a number whose first ten characters parse to at least
 * 1000000000 is kept, and anything else becomes the placeholder 9999999999 before
 * FotografovaniZasilkyBezSoupisky or a gallery chooser (request 10001 or 10002) runs. For goods
 * changes, the shipment is found or created in the local SQLite database under
 * GlobalVars.CollisionLock, and the ZmenaZbozi activity is then started with a positional string
 * array. Accepted numbers are pushed into three history buttons that can copy them back into the
 * field.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Android.Widget;
using Android.OS;
using static Android.Views.View;
using System.Collections.Generic;
using Android.Locations;
using Android.Runtime;
using Android.Support.V4.App;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Android.Net;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Android;
using ZXing;
using ZXing.Mobile;
using ZXing.Common;
using Android.Provider;
using Android.Graphics;
using Android.Content.PM;
using Android.Net.Wifi;
using Android.Text.Method;

namespace Spedice
{
    /// <summary>
    /// HlavniActivity
    /// </summary>
    public partial class MainActivity : FragmentActivity
    {
        /// <summary>
        /// Returns true only when the active network is connected and carries Wi-Fi transport. Each
        /// outcome is written to the error log at level 0 and may also show a toast; it never
        /// throws to the caller.
        /// </summary>
        private bool IsWifiConnected()
        {
            // Stays false on every path except a connected Wi-Fi network, including when an
            // exception is caught.
            bool wifiOn = false;

            try
            {
                ConnectivityManager connectivityManager = (ConnectivityManager)GetSystemService(Android.Content.Context.ConnectivityService);

                NetworkInfo networkInformace = null;

                // With no ConnectivityManager, networkInformace stays null, so the flow falls into
                // the "not connected" branch further down.
                if (connectivityManager != null)
                {
                    networkInformace = connectivityManager.ActiveNetworkInfo;
                }
                else
                {
                    Funkce.ErrorLogZapisZaznam(3, "Test WiFi - networkInformace = null!");
                }


                // A null ActiveNetworkInfo means there is no default network at all, which is
                // reported the same as a disconnected one.
                if (networkInformace != null)
                {
                    if (networkInformace.IsConnected)
                    {
                        // From API 23 the transport is read from the NetworkCapabilities of
                        // ActiveNetwork; older versions compare the legacy NetworkInfo.Type. Any
                        // exception from either lookup is caught below, leaving the result false.
                        if ((int)Build.VERSION.SdkInt >= 23)
                        {
                            wifiOn = connectivityManager.GetNetworkCapabilities(connectivityManager.ActiveNetwork).HasTransport(TransportType.Wifi);
                        }
                        else
                        {
                            wifiOn = networkInformace.Type == ConnectivityType.Wifi;
                        }

                        if (wifiOn)
                        {
                            // Status toasts appear only when both ZobrazovatToasty and
                            // LogovatTimery are set, while the log line below is written
                            // regardless. RunOnUiThread lets the toast run on the UI thread
                            // whichever thread made the check.
                            RunOnUiThread(() => { if (GlobalVars.ZobrazovatToasty && GlobalVars.LogovatTimery) { Funkce.ShowToast("Zařízení je připojeno k WiFi!", false); } });
                            Funkce.ErrorLogZapisZaznam(0, "Zařízení je připojeno k WiFi!");
                        }
                        else
                        {
                            RunOnUiThread(() => { if (GlobalVars.ZobrazovatToasty && GlobalVars.LogovatTimery) { Funkce.ShowToast("Zařízení není připojeno k WiFi!", false); } });
                            Funkce.ErrorLogZapisZaznam(0, "Zařízení neni připojeno k WiFi!");
                        }
                    }
                    else
                    {
                        // The network exists but is not connected; the result stays false.
                        RunOnUiThread(() => { if (GlobalVars.ZobrazovatToasty && GlobalVars.LogovatTimery) { Funkce.ShowToast("Zařízení není připojeno k internetu! Zkontrolujte nastavení!", false); } });
                        Funkce.ErrorLogZapisZaznam(0, "Test WiFi - Zařízení není připojeno k internetu!");
                    }

                }
                else
                {
                    RunOnUiThread(() => { if (GlobalVars.ZobrazovatToasty && GlobalVars.LogovatTimery) { Funkce.ShowToast("Zařízení není připojeno k internetu! Zkontrolujte nastavení!", false); } });
                    Funkce.ErrorLogZapisZaznam(0, "Test WiFi - Zařízení není připojeno k internetu - networkInformace je null!");
                }
            }
            catch (Exception ex)
            {
                // In the catch path only ZobrazovatToasty controls the toast, so errors show even
                // when LogovatTimery is off.
                RunOnUiThread(() => { if (GlobalVars.ZobrazovatToasty) { Funkce.ShowToast("Chyba detekce připojení k WiFi! " + ex.Message, false); } });
                Funkce.ErrorLogZapisZaznam(0, "Chyba detekce připojení k WiFi:" + ex.Message);
            }

            // The result depends only on the transport; the toasts and log lines have no effect on
            // it.
            return wifiOn;

        }

        /// <summary>
        /// Same decision flow as IsWifiConnected, but it tests for cellular transport (or
        /// ConnectivityType.Mobile before API 23). Unlike the Wi-Fi check, every negative or error
        /// outcome is logged at level 3, and only when LogovatTimery is set.
        /// </summary>
        private bool IsLTEconnected()
        {
            bool mobileDataOn = false;

            try
            {
                ConnectivityManager connectivityManager = (ConnectivityManager)GetSystemService(Android.Content.Context.ConnectivityService);

                NetworkInfo networkInformace = null;

                if (connectivityManager != null)
                {
                    networkInformace = connectivityManager.ActiveNetworkInfo;
                }
                else
                {
                    Funkce.ErrorLogZapisZaznam(3, "Test LTE - networkInformace = null!");
                }


                if (networkInformace != null)
                {
                    if (networkInformace.IsConnected)
                    {
                        if ((int)Build.VERSION.SdkInt >= 23)
                        {
                            // A network that has both Wi-Fi and cellular transports would make
                            // both checks return true.
                            mobileDataOn = connectivityManager.GetNetworkCapabilities(connectivityManager.ActiveNetwork).HasTransport(TransportType.Cellular);
                        }
                        else
                        {
                            mobileDataOn = networkInformace.Type == ConnectivityType.Mobile;
                        }

                        if (mobileDataOn)
                        {
                            RunOnUiThread(() => { if (GlobalVars.ZobrazovatToasty && GlobalVars.LogovatTimery) { Funkce.ShowToast("Zařízení je připojeno k mobilní síti!", false); } });
                            // A positive result is always logged at level 0, whatever
                            // LogovatTimery says.
                            Funkce.ErrorLogZapisZaznam(0, "Zařízení je připojeno k mobilní síti!");
                        }
                        else
                        {
                            RunOnUiThread(() => { if (GlobalVars.ZobrazovatToasty && GlobalVars.LogovatTimery) { Funkce.ShowToast("Zařízení není připojeno k mobilní síti!", false); } });
                            // Negative outcomes are logged only with LogovatTimery on, so with it
                            // off a missing mobile connection leaves no log entry.
                            if (GlobalVars.LogovatTimery) { Funkce.ErrorLogZapisZaznam(3, "Zařízení neni připojeno k mobilní síti!"); }

                        }

                    }
                    else
                    {
                        RunOnUiThread(() => { if (GlobalVars.ZobrazovatToasty && GlobalVars.LogovatTimery) { Funkce.ShowToast("Zařízení není připojeno k internetu! Zkontrolujte nastavení!", false); } });
                        if (GlobalVars.LogovatTimery) { Funkce.ErrorLogZapisZaznam(3, "Test LTE - Zařízení není připojeno k internetu!"); }
                    }

                }
                else
                {
                    RunOnUiThread(() => { if (GlobalVars.ZobrazovatToasty && GlobalVars.LogovatTimery) { Funkce.ShowToast("Zařízení není připojeno k internetu! Zkontrolujte nastavení!", false); } });
                    if (GlobalVars.LogovatTimery) { Funkce.ErrorLogZapisZaznam(3, "Test LTE - Zařízení není připojeno k internetu - networkInformace je null!"); }
                }
            }
            catch (Exception ex)
            {
                // Catching here means a failing lookup reports "not connected" instead of throwing
                // into the caller.
                RunOnUiThread(() => { if (GlobalVars.ZobrazovatToasty) { Funkce.ShowToast("Chyba detekce připojení k internetu! " + ex.Message, false); } });
                if (GlobalVars.LogovatTimery) { Funkce.ErrorLogZapisZaznam(3, "Chyba detekce připojení k LTE:" + ex.Message); }
            }

            // False for Wi-Fi-only, disconnected, null-info and exception cases alike.
            return mobileDataOn;
        }



        /// <summary>
        /// Opens the ZXing scanner only for a logged-in driver. Otherwise it shows a dialog whose
        /// OK button opens the driver login dialog, and the scan has to be started again after
        /// logging in.
        /// </summary>
        private void BtnSkenuj_Click(object sender, EventArgs e)
        {
            try
            {
                // GlobalVars.PrihlaseniRidiceOK is the only gate; nothing about the current
                // program mode is checked here.
                if (!GlobalVars.PrihlaseniRidiceOK) //řidič není přihlášený
                {
                    new AlertDialog.Builder(this)
                    .SetTitle("Nejste přihlášeni!")
                    .SetMessage("Prosím nejprve se přihlaste do systému SPEDICE!")
                    .SetPositiveButton("Ok", (senderAlert, args) =>
                    {
                        PrihlaseniRidice_dialogFragment();

                    }).Show();
                }
                else //řidič přihlášený
                {
                    //výběr skenování pomocí ZXing
                    Skenuj_carovy_kod_ZxingScanner();
                }
            }
            catch (Exception exBtnSkenuj_Click)
            {
                // Any exception from building the dialog or starting the scanner is shown as a
                // toast and logged at level 1.
                Funkce.ShowToast("Chyba BtnSkenuj_Click!" + System.Environment.NewLine + exBtnSkenuj_Click.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba BtnSkenuj_Click!" + System.Environment.NewLine + exBtnSkenuj_Click.Message);
            }
        }

        /// <summary>
        /// Requires at least ten characters and then hands the trimmed number and the centre flag
        /// to FotografovaniZasilkyBezSoupisky. A shorter entry gets both a toast and a modal
        /// dialog, and nothing is photographed.
        /// </summary>
        private void Foceni_bez_soupisky_potvrdit_cislo_zasilky(string cislo_zasilky_textove, bool odeslat_strediska_fofru)
        {
            try
            {
                // The number is trimmed before it is passed on, so a scanned value with
                // surrounding spaces reaches the photo step without them.
                cislo_zasilky_textove = cislo_zasilky_textove.Trim() ?? "";

                // The length is read from the text field rather than from the parameter. Both
                // callers here pass that field's text, so the two agree.
                if (etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim().Length >= 10)
                {
                    FotografovaniZasilkyBezSoupisky(cislo_zasilky_textove, odeslat_strediska_fofru);
                }
                else
                {
                    Funkce.ShowToast("Zadejte číslo zásilky o minimálně 10 znacích!");
                    new AlertDialog.Builder(this)
                    .SetTitle("CHYBNĚ ZADANÉ ČÍSLO ZÁSILKY")
                    .SetMessage("Zadejte číslo zásilky o minimálně 10 znacích!")
                    .SetPositiveButton("OK", (senderAlert, args) => { return; }).Show();
                }
            }
            catch (Exception exFotobezsoupisky)
            {
                Funkce.ShowToast("CHYBA při potvrzení čísla zásilky '" + cislo_zasilky_textove + "' ručního fotografování!" + System.Environment.NewLine + exFotobezsoupisky.Message);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při potvrzení čísla zásilky '" + cislo_zasilky_textove + "' ručního fotografování: " + exFotobezsoupisky.Message);
            }
        }
        /// <summary>
        /// Photo button for the user's own centre. The typed number decides between a real shipment
        /// and the placeholder 9999999999, and the user is asked before the placeholder is used for
        /// a non-empty but unrecognised entry.
        /// </summary>
        private void Button_foceni_bez_soupisky_odeslat_vlastni_stredisko_Click(object sender, EventArgs e)
        {
            try
            {
                // The click does nothing at all outside FotoBezSoupisky mode.
                if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.FotoBezSoupisky)
                {
                    long shipment_vstup = 0;

                    if (etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim().Length >= 10)
                    {
                        // Only the first ten characters are parsed, so a scanned "1234567890101"
                        // gives 1234567890. When parsing fails, TryParse leaves 0.
                        long.TryParse(etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim().Substring(0, 10), out shipment_vstup);
                    }

                    // The 1000000000 bound accepts only a ten-digit number with no leading zero.
                    // "0123456789" parses to 123456789, fails this test, and is treated as
                    // unknown.
                    if (shipment_vstup >= 1000000000)
                    {
                        Foceni_bez_soupisky_potvrdit_cislo_zasilky(etxtCarovyKod_Zasilka_JmenoFirmy.Text, false);
                    }
                    else if (etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim().Length > 0)
                    {
                        // Non-empty input that is not a valid number needs confirmation. OK
                        // photographs it under 9999999999, and Zruš cancels without any photo.
                        new AlertDialog.Builder(this)
                    .SetTitle("NEZNÁMÁ ZÁSILKA")
                    .SetMessage("Zadané číslo '" + etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim() + "' není číslo zásilky systému VELRALOR." + System.Environment.NewLine +
                                "Bude pořízena fotografie neznámé zásilky!")
                    .SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        // The typed text is dropped here; only the placeholder number reaches the
                        // photo step.
                        FotografovaniZasilkyBezSoupisky("9999999999", false);
                        return;
                    })
                    .SetNegativeButton("Zruš", (senderAlert, args) => { return; })
                    .Show();
                    }
                    else
                    {
                        // An empty field skips the dialog and goes straight to a placeholder
                        // photo.
                        FotografovaniZasilkyBezSoupisky("9999999999", false);
                    }
                }
            }
            catch (Exception exFotobezsoupisky)
            {
                Funkce.ShowToast("Chyba Button_foceni_bez_soupisky_odeslat_vlastni_stredisko_Click!" + System.Environment.NewLine + exFotobezsoupisky.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba Button_foceni_bez_soupisky_odeslat_vlastni_stredisko_Click!" + System.Environment.NewLine + exFotobezsoupisky.Message);
            }
        }

        /// <summary>
        /// Photo button for the other centres. Unlike the own-centre button it does no numeric
        /// check, so any entry of ten or more characters, digits or not, is passed on with the flag
        /// set to true.
        /// </summary>
        private void Button_foceni_bez_soupisky_odeslat_strediska_fofru_Click(object sender, EventArgs e)
        {
            try
            {
                if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.FotoBezSoupisky)
                {
                    Foceni_bez_soupisky_potvrdit_cislo_zasilky(etxtCarovyKod_Zasilka_JmenoFirmy.Text, true);
                }
            }
            catch (Exception exFotobezsoupisky)
            {
                Funkce.ShowToast("Chyba Button_foceni_bez_soupisky_odeslat_strediska_fofru_Click!" + System.Environment.NewLine + exFotobezsoupisky.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba Button_foceni_bez_soupisky_odeslat_strediska_fofru_Click!" + System.Environment.NewLine + exFotobezsoupisky.Message);
            }
        }

        /// <summary>
        /// Gallery import for the own centre. It sets fotografuji_shipment_num from the field and
        /// then opens a system chooser for an image; the choice comes back as an activity result
        /// with request code 10001.
        /// </summary>
        private void Button_foceni_bez_soupisky_nahrat_z_galerie_vlastni_stredisko_Click(object sender, EventArgs e)
        {
            /* vybrání obrázku z galerie pomocí intentu */
            //https://stackoverflow.com/questions/52317982/how-to-open-image-file-explorer-using-intent-in-xamarin-android
            try
            {
                if (etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim().Length >= 10)
                {
                    // The parse uses the first ten characters of the trimmed text, as the photo
                    // buttons do.
                    long.TryParse(etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim().Substring(0, 10), out long shipment_num_foceni);

                    if (shipment_num_foceni >= 1000000000)
                    {
                        // Only a valid number is pushed into the scan history; placeholder imports
                        // leave the history unchanged.
                        HistorieSkenovani_ButtonyNaplnit(etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim());
                        // The number lives in a field instead of travelling with the intent, so it
                        // has to be set before StartActivityForResult, while this activity is
                        // still in the foreground.
                        fotografuji_shipment_num = shipment_num_foceni;
                    }
                    else
                    {
                        // A ten-character entry that parses below 1000000000 (or not at all) is
                        // marked as the unknown shipment 9999999999.
                        fotografuji_shipment_num = 9999999999;
                    }
                }
                else
                {
                    // Fewer than ten characters, including an empty field, also means the unknown
                    // shipment.
                    fotografuji_shipment_num = 9999999999;
                }

                Intent = new Intent();
                Intent.SetType("image/*");
                Intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(Intent, "FOTO BEZ SOUPISKY VYBRAT OBRAZEK"), 10001);
            }
            catch (Exception exFotobezsoupisky)
            {
                Funkce.ShowToast("Chyba Button_foceni_bez_soupisky_nahrat_z_galerie_vlastni_stredisko_Click!" + System.Environment.NewLine + exFotobezsoupisky.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba Button_foceni_bez_soupisky_nahrat_z_galerie_vlastni_stredisko_Click!" + System.Environment.NewLine + exFotobezsoupisky.Message);
            }
        }

        /// <summary>
        /// Same gallery pick with request code 10002. An invalid or short number is replaced with
        /// 9999999999, as for the own centre.
        /// </summary>
        private void Button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru_Click(object sender, EventArgs e)
        {
            /* vybrání obrázku z galerie pomocí intentu */
            //https://stackoverflow.com/questions/52317982/how-to-open-image-file-explorer-using-intent-in-xamarin-android
            try
            {
                if (etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim().Length >= 10)
                {
                    long.TryParse(etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim().Substring(0, 10), out long shipment_num_foceni);
                    if (shipment_num_foceni >= 1000000000)
                    {
                        HistorieSkenovani_ButtonyNaplnit(etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim());
                        fotografuji_shipment_num = shipment_num_foceni;
                    }
                    else
                    {
                        fotografuji_shipment_num = 9999999999;
                    }
                }
                else
                {
                    fotografuji_shipment_num = 9999999999;
                }

                Intent = new Intent();
                Intent.SetType("image/*");
                Intent.SetAction(Intent.ActionGetContent);
                // Request code 10002 is the only thing that tells this result apart from the
                // own-centre import's 10001.
                StartActivityForResult(Intent.CreateChooser(Intent, "FOTO BEZ SOUPISKY VYBRAT OBRAZEK"), 10002);
            }
            catch (Exception exFotobezsoupisky)
            {
                Funkce.ShowToast("Chyba Button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru_Click!" + System.Environment.NewLine + exFotobezsoupisky.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba Button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru_Click!" + System.Environment.NewLine + exFotobezsoupisky.Message);
            }
        }

        /// <summary>
        /// Forwards the raw field text; ZmenaZboziBezSoupisky does all trimming and validation.
        /// </summary>
        private void Button_zmena_zbozi_bez_soupisky_potvrdit_cislo_zasilky_Click(object sender, EventArgs e)
        {
            try
            {
                ZmenaZboziBezSoupisky(etxtCarovyKod_Zasilka_JmenoFirmy.Text);
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba Button_zmena_zbozi_bez_soupisky_potvrdit_cislo_zasilky_Click!" + System.Environment.NewLine + ex.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba Button_zmena_zbozi_bez_soupisky_potvrdit_cislo_zasilky_Click!" + System.Environment.NewLine + ex.Message);
            }
        }


        /// <summary>
        /// Opens the ZmenaZbozi editor for a shipment identified by its ten-digit number plus a
        /// three-digit goods rank. If the shipment is unknown locally, a placeholder shipment row
        /// and a goods row are inserted first, so the editor has something to work on. Every
        /// rejected input ends in a modal dialog, and no database write or activity start takes
        /// place before DejShipmentNumZeStringu has found a shipment number.
        /// </summary>
        private void ZmenaZboziBezSoupisky(string text_vstup_zasilka)
        {
            try
            {
                // Trimming happens before the length checks, so "  1234567890101 " counts as 13
                // characters.
                text_vstup_zasilka = text_vstup_zasilka.Trim() ?? "";

                // Any other mode leads to the error toast, log entry and dialog at the end of the
                // method.
                if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.ZmenaZbozi_BezDat)
                {
                    if (text_vstup_zasilka.Length == 0)
                    {
                        new AlertDialog.Builder(this)
                    .SetTitle("CHYBA!")
                    .SetMessage("Bylo zadáno prázdné číslo zásilky!")
                    .SetPositiveButton("OK", (senderAlert, args) => { return; }).Show();
                    }
                    else
                    {
                        // Thirteen is the minimum: ten characters for the shipment number and
                        // three for the goods rank, as in "1234567890201".
                        if (text_vstup_zasilka.Length >= 13)
                        {
                            // With no known GPS location, a background task asks the bound service
                            // for the device's last location. The task is not awaited, so the
                            // goods change below goes ahead without waiting for it, and nothing
                            // happens if the service is not bound.
                            if (GlobalVars.GpsCurrentLocation == null)
                            {
                                //Kooperativní multitasking:
                                //Async - Await: https://msdn.microsoft.com/en-us/library/mt674882.aspx
                                //https://www.itnetwork.cz/csharp/async-a-await
                                //TAP Task - asynchronní programování: https://cs.wikipedia.org/wiki/Task_(multithreading)
                                //https://docs.microsoft.com/cs-cz/dotnet/standard/parallel-programming/task-asynchronous-programming-model

                                //https://stackoverflow.com/questions/13320818/no-cancellationtoken-when-using-task-run-method
                                //https://stackoverflow.com/questions/23398052/what-is-the-difference-between-await-and-task-run
                                _ = Task.Run(async () =>
                                {
                                    if (sluzbaKontrolaSpedice_isBound)
                                    {
                                        await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                                    }
                                });
                            }

                            // The damage flags default to 0 and are overwritten only when a
                            // shipment row comes back from the parser.
                            int Poskozena_zasilka = 0;
                            int Nedorucovat_poskozenou_zasilku = 0;

                            // Parses the text into the shipment number, its ID, year, branch,
                            // goods rank and centre strings. The method may also return a matching
                            // shipment row; a returned shipment number of 0 means none was found
                            // in the text.
                            long shipment_num = Funkce.DejShipmentNumZeStringu(text_vstup_zasilka, out int Zasilka_ID, out int Rok, out int Pobocka, out Zasilka tabulka_zasilka, out int Zbozi_rank, out string tabulka_zasilka_centre_origin, out string tabulka_zasilka_centre_from, out string tabulka_zasilka_centre_to);

                            // Nothing has been written or added to the history when this rejection
                            // happens.
                            if (shipment_num == 0)
                            {
                                new AlertDialog.Builder(this)
                                .SetTitle("CHYBA!")
                                .SetMessage("V zadaném textu '" + text_vstup_zasilka + "' nebylo detekováno číslo zásilky o 10 znacích, napište číslo správně!")
                                .SetPositiveButton("OK", (senderAlert, args) => { return; }).Show();
                            }
                            else
                            {
                                // The damage flags come only from the row returned by the parser.
                                // A row found later by the local query does not supply them.
                                if (tabulka_zasilka != null)
                                {
                                    Poskozena_zasilka = tabulka_zasilka.Poskozena_zasilka;
                                    Nedorucovat_poskozenou_zasilku = tabulka_zasilka.Nedorucovat_poskozenou_zasilku;
                                }

                                // The history is updated before the rank check, so input that is
                                // rejected for its rank still appears in the history buttons.
                                HistorieSkenovani_ButtonyNaplnit(text_vstup_zasilka);

                                if (Zasilka_ID == 0)
                                {
                                    // A new ID is taken from the running maximum and stored back
                                    // at once. It is used even if the rank check below then
                                    // rejects the input.
                                    Zasilka_ID = GlobalVars.MaxIdZasilka + 1; GlobalVars.MaxIdZasilka = Zasilka_ID;
                                }
                                // Only ranks 101 to 999 pass: 101 and 201 are accepted, while 100,
                                // 0 and 1000 are rejected.
                                if (Zbozi_rank <= 100 || Zbozi_rank >= 1000)
                                {
                                    new AlertDialog.Builder(this)
                                    .SetTitle("CHYBA!")
                                    .SetMessage("Detekované číslo zboží '" + Zbozi_rank.ToString() + "' v zadaném textu '" + text_vstup_zasilka + "' je chybné! (musí být např. 101, 102, 201)")
                                    .SetPositiveButton("OK", (senderAlert, args) => { return; }).Show();
                                }
                                else
                                {
                                    // Remains 0 unless the parser supplied a shipment row; a row
                                    // found by the local query below does not change it.
                                    int Zasilka_cislo = 0;

                                    if (tabulka_zasilka != null)
                                    {
                                        Zasilka_cislo = tabulka_zasilka.Zasilka_cislo;
                                        // Centre strings that the parser left blank are filled
                                        // from the known row. Non-blank parsed values take
                                        // priority over the row.
                                        if (tabulka_zasilka_centre_origin.Trim() == "")
                                        {
                                            tabulka_zasilka_centre_origin = tabulka_zasilka.Centre_origin;
                                        }
                                        if (tabulka_zasilka_centre_from.Trim() == "")
                                        {
                                            tabulka_zasilka_centre_from = tabulka_zasilka.Centre_from;
                                        }
                                        if (tabulka_zasilka_centre_to.Trim() == "")
                                        {
                                            tabulka_zasilka_centre_to = tabulka_zasilka.Centre_to;
                                        }
                                    }
                                    else
                                    {
                                        // This repeats the outer mode check and is always true
                                        // here. tabulka_zasilka is null on this path, so a fresh
                                        // local query is made, scoped to year, branch, shipment
                                        // number and the current Stredisko_velralor.
                                        if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.ZmenaZbozi_BezDat)
                                        {
                                            //zjistit, jestli tato zásilka je v SQlite zásilce, případně ji doplnit

                                            List<Zasilka> stazena_tabulka_zasilky = new List<Zasilka>();

                                            try
                                            {
                                                lock (GlobalVars.CollisionLock)
                                                {
                                                    // The query is filtered by the current
                                                    // Stredisko_velralor, so a copy of the same shipment
                                                    // stored under another centre is not found and a new
                                                    // row is created instead.
                                                    stazena_tabulka_zasilky = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where Rok=? and Pobocka=? and Shipment_num=? and Stredisko_velralor=?;", Rok, Pobocka, shipment_num, GlobalVars.Stredisko_velralor);
                                                }
                                            }
                                            catch (Exception exSelect)
                                            {
                                                // After a failed query the list stays empty, so the
                                                // code goes on as if the shipment were absent and
                                                // inserts a new row.
                                                Funkce.ShowToast("Chyba selectu zásilek pro změnu zboží z místní databáze!!!" + System.Environment.NewLine + exSelect.Message);
                                                Funkce.ErrorLogZapisZaznam(2, "Chyba selectu zásilek pro změnu zboží z místní databáze: " + exSelect.Message);
                                            }

                                             
                                            // When a row is found, only the reference is kept.
                                            // Zasilka_ID, Zasilka_cislo and the centre strings
                                            // sent to the editor still come from the parser, and
                                            // no goods row is added.
                                            if (stazena_tabulka_zasilky.Count > 0)
                                            {
                                                tabulka_zasilka = stazena_tabulka_zasilky[0];
                                            }
                                            else
                                            {
                                                // The placeholder shipment carries only its identity
                                                // (ID, year, branch, shipment number and centres)
                                                // plus the current centre and time. All address and
                                                // total fields are empty or zero, and
                                                // AdresaAktualneStazenaWWWtyp is -1.
                                                tabulka_zasilka = new Zasilka()
                                                {
                                                    ZasilkaID = Zasilka_ID,
                                                    Poradi = 0,
                                                    TransportID = 0,
                                                    Rok = Rok,
                                                    Pobocka = Pobocka,
                                                    Zasilka_cislo = 0,
                                                    Shipment_num = shipment_num,
                                                    Centre_origin = tabulka_zasilka_centre_origin,
                                                    Centre_from = tabulka_zasilka_centre_from,
                                                    Centre_to = tabulka_zasilka_centre_to,
                                                    Modul = "",
                                                    Total_colli = 0,
                                                    Total_weight = 0,
                                                    Total_volume = 0,
                                                    Name = "",
                                                    Street = "",
                                                    Postcode = "",
                                                    City = "",
                                                    Country = "",
                                                    Contact_per = "",
                                                    Contact_tel = "",
                                                    Contact_email = "",
                                                    Opposite_Name = "",
                                                    Opposite_Street = "",
                                                    Opposite_Postcode = "",
                                                    Opposite_City = "",
                                                    Opposite_Country = "",
                                                    Opposite_Contact_per = "",
                                                    Opposite_Contact_tel = "",
                                                    Opposite_Contact_email = "",
                                                    Deliv_date = "",
                                                    Note = "",
                                                    Dobirka = 0,
                                                    Prepravne = 0,
                                                    Svoz_rozvoz = "",
                                                    Memo = "",
                                                    ZboziSumarne = "",
                                                    ZboziItemsy = "",
                                                    TypAkce = 0,
                                                    Datum_p = DateTime.Now,
                                                    Stredisko_velralor = GlobalVars.Stredisko_velralor,
                                                    Grupa_cislo = 0,
                                                    Grupa_pocet_zasilek_celkem = 0,
                                                    Pocet_fotografii = 0,
                                                    Longitude = 0,
                                                    Latitude = 0,
                                                    Zasilka_nove_pridana = false,
                                                    Text_firma_lower_bez_diakritiky = "",
                                                    AdresaZmenenaPridana = false,
                                                    AdresaAktualneStazenaWWWtyp = -1,
                                                    Poskozena_zasilka = 0,
                                                    Nedorucovat_poskozenou_zasilku = 0
                                                };
                                                
                                                // If this insert fails, the error is shown and
                                                // logged but the method goes on to insert the goods
                                                // row and open the editor anyway.
                                                try
                                                {
                                                    lock (GlobalVars.CollisionLock)
                                                    {
                                                        //INSERT (Insert / save operation)
                                                        GlobalVars.Databaze.Insert(tabulka_zasilka);
                                                    } 
                                                }
                                                catch (Exception exceptioninsert)
                                                {
                                                    Funkce.ShowToast("Chyba uložení nové prázdné zásilky pro změnu zboží do místní databáze!" + System.Environment.NewLine + exceptioninsert.Message);
                                                    Funkce.ErrorLogZapisZaznam(2, "Chyba uložení nové prázdné zásilky pro změnu zbožído místní databáze: " + exceptioninsert.Message);
                                                }


                                                // The goods row's Rank is the first digit of the
                                                // three-digit rank, with 1 as the fallback.
                                                int Zbozi_rank_vlozit_ulozit = 1;

                                                if (Zbozi_rank > 0)
                                                {
                                                    try
                                                    {
                                                        // Worked example: rank 201 gives "201", then "2",
                                                        // then 2. Because the rank is already limited to
                                                        // 101–999, the result is between 1 and 9.
                                                        int.TryParse(Zbozi_rank.ToString().Substring(0, 1), out Zbozi_rank_vlozit_ulozit);
                                                    }
                                                    catch
                                                    {
                                                        Zbozi_rank_vlozit_ulozit = 1;
                                                    }
                                                }
                                                // Guards the zero case in case parsing yields 0, so
                                                // a goods row never gets rank 0.
                                                if (Zbozi_rank_vlozit_ulozit == 0)
                                                {
                                                    Zbozi_rank_vlozit_ulozit = 1;
                                                }

                                                // The goods ID comes from the running maximum in the
                                                // same way as the shipment ID, and the maximum is
                                                // raised before the insert.
                                                int ZboziID_nove = GlobalVars.MaxIdZbozi + 1;
                                                GlobalVars.MaxIdZbozi = ZboziID_nove;

                                                // The new goods row points at the placeholder
                                                // shipment through Zasilka_ID and starts with zero
                                                // pieces, weight and dimensions, so the editor shows
                                                // an empty item.
                                                ZasilkaZbozi tabulka_zasilka_zbozi_nove = new ZasilkaZbozi
                                                {
                                                    ZboziID = ZboziID_nove,
                                                    ZasilkaID = Zasilka_ID,
                                                    TransportID = 0,
                                                    Rank = Zbozi_rank_vlozit_ulozit,
                                                    Kusy = 0,
                                                    Baleni = "-",
                                                    Nazev_zbozi = "změna zboží bez soupisky",
                                                    Hmotnost = 0,
                                                    Objem = 0,
                                                    Delka = 0,
                                                    Sirka = 0,
                                                    Vyska = 0,
                                                    Datum_p = DateTime.Now
                                                };

                                                try
                                                {
                                                    lock (GlobalVars.CollisionLock)
                                                    {
                                                        //INSERT (Insert / save operation)
                                                        GlobalVars.Databaze.Insert(tabulka_zasilka_zbozi_nove);
                                                    }
                                                }
                                                catch (Exception exceptioninsert)
                                                {
                                                    Funkce.ShowToast("Chyba uložení nového prázdného zboží zásilky pro změnu zboží do místní databáze!" + System.Environment.NewLine + exceptioninsert.Message);
                                                    Funkce.ErrorLogZapisZaznam(2, "Chyba uložení nového prázdného zboží zásilky pro změnu zboží do místní databáze: " + exceptioninsert.Message);
                                                }

                                            }
                                        }
                                    }

                                    //nastartování udalosti na plný mód pro změnu zboží v nové aktivitě
                                    var newZascanActivity = new Intent(this, typeof(ZmenaZbozi));
                                    // The editor reads these eleven strings by position, so their
                                    // order is a contract with ZmenaZbozi. Zbozi_rank is passed
                                    // whole (for example 201), not as the single digit stored in
                                    // the goods row.
                                    string[] parametry = { Zasilka_ID.ToString(), Rok.ToString(), Pobocka.ToString(), Zasilka_cislo.ToString(), shipment_num.ToString(), tabulka_zasilka_centre_origin, tabulka_zasilka_centre_from, tabulka_zasilka_centre_to, Zbozi_rank.ToString(), Poskozena_zasilka.ToString(), Nedorucovat_poskozenou_zasilku.ToString() };
                                    // The array is sent under the key "zbozi_zmena_klic", which
                                    // the receiving activity must use to read it back.
                                    newZascanActivity.PutStringArrayListExtra("zbozi_zmena_klic", parametry); //předání parametrů do další aktivity
                                    StartActivity(newZascanActivity);

                                    // The field is cleared only after the editor has started, so a
                                    // rejected entry stays in the field for correction.
                                    etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
                                }

                            }
                        }
                        else
                        {
                            // Shorter input gets a toast plus a dialog explaining the 10 + 3
                            // character format.
                            Funkce.ShowToast("Zadejte číslo zásilky o minimálně 13 znacích!");
                            new AlertDialog.Builder(this)
                            .SetTitle("CHYBNĚ ZADANÉ ČÍSLO ZÁSILKY")
                            .SetMessage("Zadejte číslo zásilky o minimálně 13 číselných znacích:" + System.Environment.NewLine + "10 znaků číslo zásilky + 3 znaky číslo zboží (např. 101, 102, 201...)")
                            .SetPositiveButton("OK", (senderAlert, args) => { return; }).Show();
                        }
                    }
                }
                else
                {
                    // This wrong-mode message goes to a toast, the log at level 0, and a modal
                    // dialog.
                    Funkce.ShowToast("CHYBNÝ mód programu '" + GlobalVars.Mod_programu_spedice.ToString() + "' pro ruční změnu zboží zásilky!!");
                    Funkce.ErrorLogZapisZaznam(0, "CHYBNÝ mód programu '" + GlobalVars.Mod_programu_spedice.ToString() + "' pro ruční změnu zboží zásilky!!");
                    new AlertDialog.Builder(this)
                    .SetTitle("CHYBA!")
                    .SetMessage("CHYBNÝ mód programu '" + GlobalVars.Mod_programu_spedice.ToString() + "' pro ruční změnu zboží zásilky!!")
                    .SetPositiveButton("OK", (senderAlert, args) => { return; }).Show();
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the method, including one from the parser, ends here with a
                // toast and a level 1 log entry.
                Funkce.ShowToast("CHYBA při ruční změně zboží zadané zásilky č.: " + text_vstup_zasilka + System.Environment.NewLine + ex.Message);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při ruční změně zboží zadané zásilky č.: " + text_vstup_zasilka + ex.Message);
            }
        }

        /// <summary>
        /// Copies the most recent history entry back into the input field so it can be used again.
        /// This works only in the two manual modes, and an empty history button does nothing.
        /// </summary>
        private void Button_historie_skenovani_1_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty button is ignored whatever the mode, so no error is reported for it.
                if (button_historie_skenovani_1.Text.Trim() != "")
                {
                    // The two accepted modes do the same thing; only the mode check differs.
                    if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.FotoBezSoupisky)
                    {
                        etxtCarovyKod_Zasilka_JmenoFirmy.Text = button_historie_skenovani_1.Text;
                    }
                    else if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.ZmenaZbozi_BezDat)
                    {
                        etxtCarovyKod_Zasilka_JmenoFirmy.Text = button_historie_skenovani_1.Text;
                    }
                    else
                    {
                        // In any other mode the field is left as it is, and the mode is logged at
                        // level 1 and shown in a toast.
                        Funkce.ErrorLogZapisZaznam(1, "CHYBNÝ MÓD PROGRAMU - 1 BUTTON HISTORIE SKENOVÁNÍ: " + GlobalVars.Mod_programu_spedice.ToString());
                        Funkce.ShowToast("CHYBNÝ MÓD PROGRAMU - 1 BUTTON HISTORIE SKENOVÁNÍ: " + GlobalVars.Mod_programu_spedice.ToString());
                    }
                }
            }
            catch (Exception exceptionHistorieSkenovani1)
            {
                Funkce.ShowToast("CHYBA při provádění 1.buttonu historie skenování zásilek." + System.Environment.NewLine + exceptionHistorieSkenovani1.Message);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při provádění 1.buttonu historie skenování zásilek: " + exceptionHistorieSkenovani1.Message);
            }
        }

        /// <summary>
        /// Same as the first history button, but for the second-newest entry.
        /// </summary>
        private void Button_historie_skenovani_2_Click(object sender, EventArgs e)
        {
            try
            {
                if (button_historie_skenovani_2.Text.Trim() != "")
                {
                    if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.FotoBezSoupisky)
                    {
                        etxtCarovyKod_Zasilka_JmenoFirmy.Text = button_historie_skenovani_2.Text;
                    }
                    else if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.ZmenaZbozi_BezDat)
                    {
                        etxtCarovyKod_Zasilka_JmenoFirmy.Text = button_historie_skenovani_2.Text;
                    }
                    else
                    {
                        Funkce.ErrorLogZapisZaznam(1, "CHYBNÝ MÓD PROGRAMU - 2 BUTTON HISTORIE SKENOVÁNÍ: " + GlobalVars.Mod_programu_spedice.ToString());
                        Funkce.ShowToast("CHYBNÝ MÓD PROGRAMU - 2 BUTTON HISTORIE SKENOVÁNÍ: " + GlobalVars.Mod_programu_spedice.ToString());
                    }
                }
            }
            catch (Exception exceptionHistorieSkenovani1)
            {
                Funkce.ShowToast("CHYBA při provádění 2.buttonu historie skenování zásilek." + System.Environment.NewLine + exceptionHistorieSkenovani1.Message);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při provádění 2.buttonu historie skenování zásilek: " + exceptionHistorieSkenovani1.Message);
            }
        }

        /// <summary>
        /// Same as the first history button, but for the oldest of the three entries.
        /// </summary>
        private void Button_historie_skenovani_3_Click(object sender, EventArgs e)
        {
            try
            {
                if (button_historie_skenovani_3.Text.Trim() != "")
                {
                    if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.FotoBezSoupisky)
                    {
                        etxtCarovyKod_Zasilka_JmenoFirmy.Text = button_historie_skenovani_3.Text;
                    }
                    else if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.ZmenaZbozi_BezDat)
                    {
                        etxtCarovyKod_Zasilka_JmenoFirmy.Text = button_historie_skenovani_3.Text;
                    }
                    else
                    {
                        Funkce.ErrorLogZapisZaznam(1, "CHYBNÝ MÓD PROGRAMU - 3 BUTTON HISTORIE SKENOVÁNÍ: " + GlobalVars.Mod_programu_spedice.ToString());
                        Funkce.ShowToast("CHYBNÝ MÓD PROGRAMU - 3 BUTTON HISTORIE SKENOVÁNÍ: " + GlobalVars.Mod_programu_spedice.ToString());
                    }
                }
            }
            catch (Exception exceptionHistorieSkenovani1)
            {
                Funkce.ShowToast("CHYBA při provádění 3.buttonu historie skenování zásilek." + System.Environment.NewLine + exceptionHistorieSkenovani1.Message);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při provádění 3.buttonu historie skenování zásilek: " + exceptionHistorieSkenovani1.Message);
            }
        }

        /// <summary>
        /// Keeps the three history buttons in newest-first order: the new value goes into button 1,
        /// the others move down one place, and the old button 3 text is discarded.
        /// </summary>
        private void HistorieSkenovani_ButtonyNaplnit(string txt_carovy_kod)
        {
            try
            {
                //rotace zásilek
                if ((txt_carovy_kod.Trim() != "") && (txt_carovy_kod.Trim() != button_historie_skenovani_1.Text))
                {
                    // Example: with buttons A, B, C, adding D gives D, A, B. Adding D again
                    // changes nothing because it already matches button 1. Adding A then gives A,
                    // D, A, since only button 1 is checked for duplicates.
                    button_historie_skenovani_3.Text = button_historie_skenovani_2.Text;
                    button_historie_skenovani_2.Text = button_historie_skenovani_1.Text;
                    // The argument is stored as given, while the duplicate test above compares its
                    // trimmed form. Callers here pass already trimmed text.
                    button_historie_skenovani_1.Text = txt_carovy_kod;
                }
            }
            catch (Exception exceptionHistorieSkenovani1)
            {
                // Rotation errors are reported but never stop the photo or goods-change step that
                // called this method.
                Funkce.ShowToast("CHYBA při rotaci zásilek v historii skenování." + System.Environment.NewLine + exceptionHistorieSkenovani1.Message);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při rotaci zásilek v historii skenování: " + exceptionHistorieSkenovani1.Message);
            }
        }

    }
}
