/*
 * Partial MainActivity code that checks the device clock against a time passed in by an event and
 * against an NTP server, switches and dismisses the soft keyboard of the barcode/company entry
 * field, sets the toolbar subtitle from the program mode, and starts a form POST for list data.
 * Scroll and click handlers lead into ZrusFocusTxtCarovyKod, DismissKeyboard and
 * KlavesniceZmena_ABCD_1234, which share the etxtCarovyKod_Zasilka_JmenoFirmy field and the
 * klavesnice_typ_aktualni state. Most methods wrap their work in try/catch, reporting failures
 * through Funkce.ShowToast and Funkce.ErrorLogZapisZaznam, and hand view changes to RunOnUiThread.
 */
using Android;
using Android.App;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Text.Style;
using Android.Views;
using Android.Views.Animations;
using Android.Text;
using Android.Text.Method;
using Android.Views.InputMethods;
using Android.Support.V4.App;
using Android.Locations;
using Android.Gms.Maps;
using Android.Gms.Location;
using Android.Runtime;
using Xamarin.Essentials;
using ZXing.Mobile;
using System.Net;
using System.Net.Sockets;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZXing;
using System.Xml.Serialization;

namespace Spedice
{
    public partial class MainActivity : FragmentActivity
    {
        /// <summary>
        /// Compares the device time with the time carried by the event and either warns the user
        /// with a non-cancelable dialog or just logs that the times agree.
        /// </summary>
        private void SluzbaKontrolaSpedice_EventSluzbaKontrolaCasuGPS(object sender, KontrolaCasuGPS e)
        {
            try
            {
                // Both differences are kept because the tolerance is asymmetric: a device clock
                // ahead of the reference may be off by up to 10 minutes, one behind it by only 5.
                TimeSpan casovy_interval_1 = e.CasZarizeni - e.CasGPS;
                TimeSpan casovy_interval_2 = e.CasGPS - e.CasZarizeni;

                // Example: device 7 minutes behind gives interval_2 = 7 > 5, so the warning shows;
                // device 7 minutes ahead gives |interval_1| = 7 and interval_2 = -7, so it passes.
                if (Math.Abs(casovy_interval_1.TotalMinutes) > 10 || casovy_interval_2.TotalMinutes > 5)
                {
                    RunOnUiThread(() =>
                    {
                        // The dialog shows whole minutes, and its device-time line is DateTime.Now
                        // when the dialog is built, not e.CasZarizeni.
                        new AlertDialog.Builder(this).SetTitle("ROZDÍLNÝ ČAS SERVERU!").SetMessage("POZOR! Na zařízení je nastaven přiliš rozdílný čas od času serveru, komunikace bude chybná!" + Environment.NewLine + 
                                                                                                 "čas serveru: " + e.CasGPS.ToString("G") + Environment.NewLine + 
                                                                                                 "čas zařízení: " + DateTime.Now.ToString("G") + Environment.NewLine + 
                                                                                                 "rozdíl minut: " + Math.Round((e.CasZarizeni - e.CasGPS).TotalMinutes).ToString() + Environment.NewLine + Environment.NewLine + 
                           "Nastavte na telefonu správný datum a čas, jinak nebudou služby programu fungovat správně!").SetPositiveButton("OK", (senderAlert, args) =>
                        {
                            // Otevření nastavení systému, kde se dá nastavit čas a datum //
                            Intent intent = new Intent();
                            // The OK button opens the system date and time settings so the user
                            // can correct the clock.
                            intent.SetAction(Android.Provider.Settings.ActionDateSettings);
                            StartActivity(intent);
                            // Clearing the flag here pairs with setting it after Show(), so it
                            // stays true only while this dialog is open.
                            GlobalVars.AktualneZobrazenoHlaseni_kontrolaCasuGPS = false;
                        }).SetCancelable(false).Show();
                        GlobalVars.AktualneZobrazenoHlaseni_kontrolaCasuGPS = true;
                    });
                    // Logged on the calling thread, possibly before the posted dialog appears,
                    // with the difference rounded to one decimal place.
                    Funkce.ErrorLogZapisZaznam(0, "POZOR! Přiliš rozdílný datum a čas serveru!" + Environment.NewLine + e.CasGPS.ToString("G") + Environment.NewLine + "rozdíl minut: " + Math.Round((e.CasZarizeni - e.CasGPS).TotalMinutes, 1).ToString());
                }
                else
                {
                    Funkce.ErrorLogZapisZaznam(0, "Datum a čas serveru OK: " + e.CasGPS.ToString("G") + Environment.NewLine + "rozdíl minut: " + Math.Round((e.CasZarizeni - e.CasGPS).TotalMinutes).ToString());
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA porovnání aktuálního času s GPS časem!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA porovnání aktuálního času s GPS časem!" + Environment.NewLine + ex.Message);
            }
        }


        /// <summary>
        /// Asks an NTP server for the current time on a worker task and stores it, converted to
        /// local time, in GlobalVars.Cas_NetworkTimeNTP; the caller does not wait for the result.
        /// </summary>
        private void DatumCasNetworkTimeNTP_kontrolaLocaltime()
        {
            try
            {
                // The whole exchange runs on a worker task, so exceptions from DNS, the socket or
                // the receive timeout end up in that task and are reported by its continuation, and
                // GlobalVars.Cas_NetworkTimeNTP is simply left unchanged.
                Task.Run(() =>
                {
                    const string ntpServer = "2.cz.pool.ntp.org";
                    var ntpData = new byte[48];
                    // 0x1B in the first byte sets leap indicator 0, protocol version 3 and mode 3
                    // (client), as the NTP standard defines for a client request.
                    ntpData[0] = 0x1B;

                    var addresses = Dns.GetHostEntry(ntpServer).AddressList;

                    // Only the first resolved address is tried; port 123 is the NTP port. An empty
                    // address list throws inside the task.
                    var ipEndPoint = new IPEndPoint(addresses[0], 123);
                    using (var socket = new Socket(ipEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                    {
                        socket.Connect(ipEndPoint);
                        if (socket.Send(ntpData) == 48) // Odeslaný paket je korektní!
                        {
                            // If no reply arrives within 3000 ms, Receive throws and the fault
                            // reaches the continuation below.
                            socket.ReceiveTimeout = 3000;
                            if (socket.Receive(ntpData) >= 16) // Přijatý paket je korektní
                            {
                                Int64 intpart = 0, fractpart = 0;
                                // Bytes 40 to 43 of the reply are the big-endian seconds since
                                // 1900 of the transmit timestamp; bytes 44 to 47 are its 32-bit
                                // fraction of a second.
                                for (var i = 0; i <= 3; i++) intpart = (intpart << 8) | ntpData[40 + i];
                                for (var i = 4; i <= 7; i++) fractpart = (fractpart << 8) | ntpData[40 + i];

                                // Seconds become milliseconds, the fraction becomes milliseconds
                                // by dividing by 2^32, and 2208988800000 ms (1900 to 1970) is
                                // subtracted. Example: intpart 3900000000 and fractpart 0x80000000
                                // give 3900000000000 + 500 - 2208988800000 = 1691011200500 ms.
                                var milliseconds = ((ulong)intpart * 1000 + ((ulong)fractpart * 1000) / 0x100000000L) - 2208988800000;

                                var seconds = SwapEndianness(milliseconds);

                                // The base date here is 1970 because the offset to 1970 was
                                // already subtracted above, so the stored time depends on which
                                // base and offset are kept together; change them only as a pair.
                                DateTime datum_casNTP = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds((long)milliseconds).ToLocalTime();

                                GlobalVars.Cas_NetworkTimeNTP = datum_casNTP;
                            }
                        }
                    }
                }).ContinueWith(t =>
                {
                    // With OnlyOnFaulted, t.Exception is set here; GetBaseException unwraps the
                    // AggregateException to the socket or DNS error.
                    var chyba = t.Exception?.GetBaseException();
                    Funkce.ErrorLogZapisZaznam(1, "CHYBA zjištění aktuálního času NTP serveru z internetu!" + Environment.NewLine + chyba?.Message);
                    // The continuation runs on a pool thread, so the toast is posted to the UI
                    // thread.
                    RunOnUiThread(() => Funkce.ShowToast("CHYBA zjištění aktuálního času NTP serveru z internetu!" + Environment.NewLine + chyba?.Message, false));
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                // Reached only if starting the task fails; errors inside the task go to the
                // continuation instead.
                Funkce.ShowToast("CHYBA zjištění aktuálního času NTP serveru z internetu!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA zjištění aktuálního času NTP serveru z internetu!" + Environment.NewLine + ex.Message);
            }
        }


        /// <summary>
        /// Reverses the byte order of the low 32 bits of x and drops any higher bits; for example
        /// 0x11223344 becomes 0x44332211.
        /// </summary>
        static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }


        /// <summary>
        /// Hides the barcode field's focus and keyboard as soon as the user starts dragging the
        /// shipment list.
        /// </summary>
        private void ListViewZasilky_ScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            try
            {
                // Only a finger-driven scroll triggers this; fling and idle states do nothing.
                if (e != null && e.ScrollState == ScrollState.TouchScroll)
                {
                    if (etxtCarovyKod_Zasilka_JmenoFirmy.HasFocus == true)
                    {
                        ZrusFocusTxtCarovyKod();
                    }
                }
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "CHYBA! Nepovodlo se zrušit fokus textového pole pro čárový kód při doteku listviw: " + ex.Message);
                Funkce.ShowToast("CHYBA! Nepovodlo se schovat textového pole pro čárový kód při doteku listviw!" + Environment.NewLine + ex.Message, false);
            }
        }


        /// <summary>
        /// Toggles the keyboard type of the barcode field by passing 0 to
        /// KlavesniceZmena_ABCD_1234.
        /// </summary>
        private void ImageButton_klavesnice_Click(object sender, EventArgs e)
        {
            try
            {
                KlavesniceZmena_ABCD_1234(0);
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA přepnutí klávesnice!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA přepnutí klávesnice!" + Environment.NewLine + ex.Message);
            }
        }


        /// <summary>
        /// Sets the entry field's input type and the button icon for the requested keyboard type
        /// and records it in klavesnice_typ_aktualni.
        /// </summary>
        private void KlavesniceZmena_ABCD_1234(int typ_klavesnice = 0)
        {
            try
            {
                // typ_klavesnice: 1 = ABCD, 2 = 1234         |        pokud je typ 0, automaticky se prohodí          //
                if (typ_klavesnice == 0)
                {
                    // Toggling yields 2 only when the current type is 1; any other stored value,
                    // including an unset 0, yields 1.
                    if (this.klavesnice_typ_aktualni == 1)
                    {
                        typ_klavesnice = 2;
                    }
                    else
                    {
                        typ_klavesnice = 1;
                    }
                }

                RunOnUiThread(() =>
                {
                    if (typ_klavesnice == 2)
                    {
                        // Type 2 gives a plain text keyboard without suggestions and shows the
                        // keyboard_48px icon.
                        etxtCarovyKod_Zasilka_JmenoFirmy.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagNoSuggestions;
                        imageButton_klavesnice.SetImageIcon(Icon.CreateWithResource(Android.App.Application.Context, Resource.Drawable.keyboard_48px));
                    }
                    else
                    {
                        etxtCarovyKod_Zasilka_JmenoFirmy.InputType = Android.Text.InputTypes.ClassNumber;
                        // Set after InputType, because assigning InputType installs its own key
                        // listener; this one accepts digits, capital letters, comma, period, dash
                        // and space.
                        etxtCarovyKod_Zasilka_JmenoFirmy.KeyListener = DigitsKeyListener.GetInstance("0123456789,.ABCDEFGHIJKLMNOPQRSTUVWXYZ- ");
                        imageButton_klavesnice.SetImageIcon(Icon.CreateWithResource(Android.App.Application.Context, Resource.Drawable.dialpad_48px));
                    }
                    // The type is stored inside the UI-thread action; when called from the UI
                    // thread, as the click handler is, this happens before the method returns.
                    this.klavesnice_typ_aktualni = typ_klavesnice;

                    // Focus is requested again so the user can keep typing with the new keyboard.
                    etxtCarovyKod_Zasilka_JmenoFirmy.RequestFocus();
                });
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA nastavení klávesnice!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA nastavení klávesnice!" + Environment.NewLine + ex.Message);
            }
        }


        /// <summary>
        /// Removes focus from the barcode field and hides the soft keyboard, doing nothing when the
        /// field is not focused.
        /// </summary>
        internal void ZrusFocusTxtCarovyKod()
        {
            try
            {
                if (etxtCarovyKod_Zasilka_JmenoFirmy.HasFocus == true)
                {
                    etxtCarovyKod_Zasilka_JmenoFirmy.ClearFocus();
                    DismissKeyboard();
                }
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "CHYBA! Nepovodlo se zrušit fokus textového pole pro čárový kód: " + ex.Message);
                Funkce.ShowToast("CHYBA! Nepovodlo se schovat textového pole pro čárový kód!" + Environment.NewLine + ex.Message, false);
            }
        }


        internal void DismissKeyboard()
        {
            try
            {
                InputMethodManager inputMethodManager = (InputMethodManager)GetSystemService(Android.App.Activity.InputMethodService);
                // Uses the decor view's window token so the keyboard hides whichever view holds
                // it; NotAlways leaves a keyboard that was explicitly forced open.
                inputMethodManager.HideSoftInputFromWindow(this.Window.DecorView.WindowToken, HideSoftInputFlags.NotAlways);
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "CHYBA! Nepovodlo se schovat klávesnici: " + ex.Message);
                Funkce.ShowToast("CHYBA! Nepovodlo se schovat klávesnici!" + Environment.NewLine + ex.Message, false);
            }
        }


        /// <summary>
        /// Posts a toolbar subtitle chosen from the program mode; modes not listed leave the
        /// subtitle unchanged.
        /// </summary>
        private void ToolbarHlavniMenu_subtitle_nastavit(string text_vynutit = "")
        {
            try
            {
                RunOnUiThread(() =>
                {
                    if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.Spedice)
                    {
                        if (GlobalVars.Aktualni_soupiska_TransportID > 0)
                        {
                            // Example: distance 12.345 km shows as "12.3 km" after the list text,
                            // formatted with the current culture.
                            toolbarHlavniMenu.Subtitle = GlobalVars.Aktualni_soupiska_text_bez_strediska + " > " + Math.Round(GlobalVars.GpsVzdalenostKmCelkem, 1).ToString() + " km";
                        }
                        else
                        {
                            // A TransportID of 0 or less means no list is selected, so the user is
                            // prompted to set one.
                            toolbarHlavniMenu.Subtitle = "Nastavte soupisku...";
                        }
                    }
                    else if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.FotoBezSoupisky)
                    {
                        toolbarHlavniMenu.Subtitle = "Foto bez dat zásilky";
                    }
                    else if (GlobalVars.Mod_programu_spedice == GlobalVars.ModProgramu.ZmenaZbozi_BezDat)
                    {
                        toolbarHlavniMenu.Subtitle = "Změna zboží bez dat zásilky";
                    }
                });
            }
            catch (Exception ex)
            {
                // This catch covers only posting the action; an exception inside it is thrown
                // later on the UI thread.
                Funkce.ErrorLogZapisZaznam(1, "CHYBA! Nepovodlo se nastavit podtitulek to hlavní lišty: " + ex.Message);
                Funkce.ShowToast("CHYBA! Nepovodlo se nastavit podtitulek to hlavní lišty!" + Environment.NewLine + ex.Message, false);
            }
        }


        /// <summary>
        /// Starts an asynchronous form POST of the current list's year, branch, type, month and
        /// number; the response is handled by WwwClient_NahrajXmlDataSoupiskyCompleted.
        /// </summary>
        private void NahrajXmlDataSoupisky()
        {
            try
            {
                if (GlobalVars.ZobrazovatToasty == true) { Toast.MakeText(this, "Aktualizace dat soupisky...", ToastLength.Short).Show(); }

                string www_adresa = GlobalVars.WWW_adresa_VELRALOR_domena + "/procedure/pda_soupiska.php";

                // The Zebra scanner is shut down before the request, and the flag below marks that
                // it should be initialized again.
                if (GlobalVars.Zarizeni_je_zebra && GlobalVars.ZebraSkennerAktivni && zebra_sken_trida != null) { zebra_sken_trida.Zebra_DeinitScanner(); }

                GlobalVars.ZebraSkennerChciInicializovat = true;

                WebClient wwwClient = new WebClient();
                // NoCacheNoStore makes each call reach the server instead of reusing a cached
                // response.
                wwwClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                Uri nahravaciFormular = new Uri(www_adresa);
                System.Collections.Specialized.NameValueCollection combineParams = new System.Collections.Specialized.NameValueCollection
                {
                    { "rok", GlobalVars.RokAktualni.ToString() },
                    { "pobocka", GlobalVars.Stredisko_velralor },
                    { "typ_pd", GlobalVars.Aktualni_soupiska_PD },
                    { "mesic", GlobalVars.Aktualni_soupiska_mesic.ToString() },
                    { "cislo", GlobalVars.Aktualni_soupiska_cislo.ToString() }
                };

                // The handler is attached before the upload starts so its completion cannot be
                // missed.
                wwwClient.UploadValuesCompleted += new UploadValuesCompletedEventHandler(WwwClient_NahrajXmlDataSoupiskyCompleted);
                try
                {
                    // Only errors raised while starting the upload land in the catch below; errors
                    // during the transfer arrive through the completed event.
                    wwwClient.UploadValuesAsync(nahravaciFormular, combineParams);
                }
                catch (Exception ex)
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Chyba kontaktování www serveru!");
                    alert.SetMessage(ex.Message);
                    alert.Show();
                    Funkce.ErrorLogZapisZaznam(1, "Chyba kontaktování www serveru: " + ex.Message);
                }

                // Reset right after the upload starts, not when it completes.
                aktualne_jsem_skenoval_shipment_carovy_kod = false;
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba nahrávání XML dat soupisky!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba nahrávání XML dat soupisky!" + Environment.NewLine + ex.Message);
            }
        }
    }
}
