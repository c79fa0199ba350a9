/*
 * Decides which toolbar menu items the driver sees and handles taps on a shipment in the list
 * through a status popup menu. Each time the options menu is prepared, the pending barcode entry
 * is cancelled, item visibility is set from the login, current-list and tachometer-photo flags in
 * GlobalVars, and the badge with the count of pending background actions is refreshed on a worker
 * thread. A tap on a shipment opens a popup whose choice becomes a numeric action code for the
 * tapped row of zasilkyListAktualni. Most codes are written at once through
 * Typ_akce_zasilky_listu_updateDTB. Two codes are written only after a date picker returns, and
 * the two photo codes start FotografujZasilku instead, but only when a GPS fix is known.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Media;
using Android.Graphics.Drawables;
using Android.Bluetooth;
using Android.Content.PM;
using ZXing.Net.Mobile.Android;
using ZXing.Common;
using ZXing.QrCode.Internal;
using ZXing;
using ZXing.Mobile;
using Android.Text;
using Android.Support.V4.App;
using Android.Gms.Common;
using Android.Support.V4.Content;
using Android.Hardware;
using Android.Views.Animations;
using Android.Provider;
using Android.Net.Wifi.Aware;
using Android.Views.InputMethods;
using Android.Content.Res;
using Android.Support.V7.App;
using static Android.Widget.AdapterView;
using Android.Support.V7.Widget;
using static Android.App.DatePickerDialog;
using Android.Locations;
using Android.Runtime;
using Android.Preferences;
using Org.Json;
using Newtonsoft.Json;
using static Android.Media.MediaPlayer;
using Android.Views;
using Android.Renderscripts;
using Android.Support.V4.Widget;
using SQLite;

namespace Spedice
{
    public partial class MainActivity : FragmentActivity
    {
        /// <summary>
        /// Runs every time the menu is about to be shown, so visibility and the pending-action
        /// badge are recalculated on each opening, not only once at creation.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            //kontrola, jestli ještě nezadal nějaký kód, proto explicitní zrušení předešlého zadávání kódu - kvůli textboxu "TxtCarovyKod_JmenoFirmy", tento fce se pouščí při otevření menu, abychom vyvolali i akci po ukončení zadávání kódu
            //viz https://forums.xamarin.com/discussion/34191/search-on-keyboard-touch-with-xamarin-android-searchview
            try
            {
                // Called first so that an unfinished barcode entry is closed before the menu is
                // rebuilt.
                ZrusFocusTxtCarovyKod();

                //položky - editovatelnost
                MenuPolozky_zobraz_skryj(menu);

                //počet neprovedených akcí v pozadí (takže mimo UI thread) - nastavení bubílku s počtem neprovedených akcí v toolbaru
                Task.Run(() =>
                {
                    GPS_pocetNeprovedenychAkci_ZapisDoToolbarMenu();
                });
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is reported to the user and written to the error
                // log at level 1, and the base implementation is still called below.
                Funkce.ShowToast("Chyba OnPrepareOptionsMenu!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba OnPrepareOptionsMenu!" + System.Environment.NewLine + ex.Message);
            }

            // The base result decides whether the menu is displayed, so the visibility changes
            // above only take effect if this is reached.
            return base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// Applies three levels of visibility. Working items need a logged-in driver and a selected
        /// list (TransportID &gt; 0). Settings items need only a logged-in driver. The tachometer
        /// photo item also needs Aktualni_soupiska_Fotit_tachometr. Example: logged in with
        /// TransportID 0 hides the first six items and shows the four settings items, and the
        /// tachometer item is shown only if its flag is true.
        /// </summary>
        private void MenuPolozky_zobraz_skryj(IMenu menu_upravit)
        {
            //u většiny položek se zobrazuje až po té, co je vybraná soupiska v přehledu (jinak nemá smysl)
            try
            {
                // A null menu does not throw here. It is logged and a toast is shown, and no items
                // change.
                if (menu_upravit != null)
                {
                    bool editovatelnost = true;
                    // Both conditions must hold: a driver who is logged in but has no list
                    // selected (TransportID 0 or negative) still gets false.
                    if (GlobalVars.PrihlaseniRidiceOK && GlobalVars.Aktualni_soupiska_TransportID > 0)
                    {
                        editovatelnost = true;
                    }
                    else
                    {
                        editovatelnost = false;
                    }

                    // FindItem returns null for an item that is not in this menu resource, so each
                    // item is checked first and a missing one is skipped instead of throwing.
                    if (menu_upravit.FindItem(Resource.Id.menu_vynulovat_vozidlo) != null)                        
                    {
                        menu_upravit.FindItem(Resource.Id.menu_vynulovat_vozidlo).SetVisible(editovatelnost);
                    }

                    if (menu_upravit.FindItem(Resource.Id.menu_kompletni_spusteni_soupisky) != null)
                    {
                        menu_upravit.FindItem(Resource.Id.menu_kompletni_spusteni_soupisky).SetVisible(editovatelnost);
                    }

                    if (menu_upravit.FindItem(Resource.Id.menu_soupiska_audio_zaznam_spustit_stop) != null)
                    {
                        menu_upravit.FindItem(Resource.Id.menu_soupiska_audio_zaznam_spustit_stop).SetVisible(editovatelnost);
                    }

                    if (menu_upravit.FindItem(Resource.Id.menu_soupiska_dalsi_udaje) != null)
                    {
                        menu_upravit.FindItem(Resource.Id.menu_soupiska_dalsi_udaje).SetVisible(editovatelnost);
                    }

                    if (menu_upravit.FindItem(Resource.Id.menu_vse_ostatni_zasilky) != null)
                    {
                        menu_upravit.FindItem(Resource.Id.menu_vse_ostatni_zasilky).SetVisible(editovatelnost);
                    }

                    if (menu_upravit.FindItem(Resource.Id.menu_vyskladnit_transport) != null)
                    {
                        menu_upravit.FindItem(Resource.Id.menu_vyskladnit_transport).SetVisible(editovatelnost);
                    }

                    //nastavení kopercentnosti při připojení na server je přípustné i bez vybrané soupisky v přehledu (K)
                    if (GlobalVars.PrihlaseniRidiceOK)
                    {
                        editovatelnost = true;
                    }
                    else
                    {
                        editovatelnost = false;
                    }

                    if (menu_upravit.FindItem(Resource.Id.menu_nastaveni_kompatibility) != null)
                    {
                        menu_upravit.FindItem(Resource.Id.menu_nastaveni_kompatibility).SetVisible(editovatelnost);
                    }

                    if (menu_upravit.FindItem(Resource.Id.menu_provedene_akce_v_pozadi) != null)
                    {
                        menu_upravit.FindItem(Resource.Id.menu_provedene_akce_v_pozadi).SetVisible(editovatelnost);
                    }

                    if (menu_upravit.FindItem(Resource.Id.menu_nastaveni_aktualizace) != null)
                    {
                        menu_upravit.FindItem(Resource.Id.menu_nastaveni_aktualizace).SetVisible(editovatelnost);
                    }

                    if (menu_upravit.FindItem(Resource.Id.menu_nastaveni_linky) != null)
                    {
                        menu_upravit.FindItem(Resource.Id.menu_nastaveni_linky).SetVisible(editovatelnost);
                    }

                    //FOCENÍ tachometru
                    if (GlobalVars.Aktualni_soupiska_Fotit_tachometr == false)
                    {
                        editovatelnost = false;
                    }

                    if (menu_upravit.FindItem(Resource.Id.menu_fotografovat_tachometr) != null)
                    {
                        menu_upravit.FindItem(Resource.Id.menu_fotografovat_tachometr).SetVisible(editovatelnost);
                    }
                }
                else
                {
                    Funkce.ErrorLogZapisZaznam(1, "CHYBA při aktualizaci položek - menu je NULL!!");
                    Funkce.ShowToast("CHYBA při aktualizaci položek - menu je NULL!", false);
                }
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při aktualizaci položek menu: " + ex.Message);
                Funkce.ShowToast("CHYBA při aktualizaci položek menu!" + System.Environment.NewLine + ex.Message, false);
            }
        }

        /// <summary>
        /// Tapping a row does not change its status directly. It opens a popup, and the tapped
        /// position e.Position is kept by the handler's closure and used later to index
        /// zasilkyListAktualni when an item is chosen.
        /// </summary>
        private void ListviewZasilka_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            //DALŠÍ zadávání informací
            try
            {
                //kontrola, jestli ještě nezadal nějaký kód, proto explicitní zrušení předešlého zadávání kódu - kvůli textboxu "TxtCarovyKod_JmenoFirmy", tento fce se pouščí při kliknutí na ListView, abychom vyvolali i akci po ukončení zadávání kódu
                //viz https://forums.xamarin.com/discussion/34191/search-on-keyboard-touch-with-xamarin-android-searchview
                ZrusFocusTxtCarovyKod();
                // Set before the popup opens, together with the focus cancellation above, so that
                // the pending barcode entry is not processed while the status is chosen.
                TxtCarovyKod_JmenoFirmy_nespoustet = true;

                // The popup is anchored to the main toolbar, not to the tapped row, and aligned to
                // the left.
                Android.Widget.PopupMenu popup = new Android.Widget.PopupMenu(this, toolbarHlavniMenu, GravityFlags.Left);
                popup.MenuInflater.Inflate(Resource.Menu.menu_section_status_popup, popup.Menu);

                // This handler runs later, when the user picks an item, so the catch block of this
                // method does not cover exceptions thrown inside it.
                popup.MenuItemClick += (s, Action) =>
                {
                    // Stays null for every code except 5 and 12, where the date picker callback
                    // fills it in.
                    DateTime? datum_dalsiho_dodani_zas = null;
                    // Zero means no recognised item. It fails the 1 to 99 check at the end, so
                    // nothing is written.
                    int typ_akce = 0;
                    string typ_akce_text = "";
                    switch (Action.Item.ItemId)
                    {
                        case Resource.Id.item_status_doruceni:
                            typ_akce = 2;
                            typ_akce_text = "Dodání zásilky ";
                            //kontrola, jestli to jsou svozy - pokud ANO, tak se provede jiný kód
                            if (zasilkyListAktualni[e.Position].Svoz_rozvoz == "S")
                            {
                                typ_akce = 11;
                                typ_akce_text = "Svoz zásilky ";
                            }
                            break;

                        case Resource.Id.item_status_zakaznik_nezastizen:
                            typ_akce = 3;
                            typ_akce_text = "Nedodání - zákazník NEZASTIŽEN ";
                            break;

                        case Resource.Id.item_status_nedostatek_hotovosti:
                            typ_akce = 4;
                            typ_akce_text = "Nedodání - není HOTOVOST ";
                            break;

                        case Resource.Id.item_status_dohoda_jiny_termin:
                            typ_akce = 5;
                            typ_akce_text = "Nedodání - dohoda na JINÝ TERMÍN ";

                            //datum a čas dohody na kontakt - nejdřív si výberu datum, odešle se objekt fragmentu a tam se potom vybere příslušný čas pomocí dat.pickeru
                            var date_picker = FragmentDatePicker.NewInstance(delegate (DateTime zvoleny_datum)
                            {
                                datum_dalsiho_dodani_zas = zvoleny_datum;
                                //aktualizace v databázi
                                Typ_akce_zasilky_listu_updateDTB(e.Position, typ_akce, typ_akce_text, datum_dalsiho_dodani_zas);
                            });
                            // Show returns at once, and the picker result arrives later through
                            // the delegate above.
                            date_picker.Show(SupportFragmentManager, FragmentDatePicker.TAG);
                            break;

                        case Resource.Id.item_status_dohoda_osobni_odber:
                            typ_akce = 12;
                            typ_akce_text = "Nedodání - dohoda OSOBNÍ ODBĚR ";

                            //datum a čas dohody na kontakt - nejdřív si výberu datum, odešle se objekt fragmentu a tam se potom vybere příslušný čas pomocí dat.pickeru
                            var date_picker_osobni_odber = FragmentDatePicker.NewInstance(delegate (DateTime zvoleny_datum_osobni_odber)
                            {
                                datum_dalsiho_dodani_zas = zvoleny_datum_osobni_odber;
                                //aktualizace v databázi
                                Typ_akce_zasilky_listu_updateDTB(e.Position, typ_akce, typ_akce_text, datum_dalsiho_dodani_zas);
                            });
                            date_picker_osobni_odber.Show(SupportFragmentManager, FragmentDatePicker.TAG);
                            break;

                        case Resource.Id.item_status_poskozena_zasilka:
                            typ_akce = 6;
                            typ_akce_text = "Nedodání - POŠKOZENÁ zásilka ";
                            break;

                        case Resource.Id.item_status_zakaznik_odmitl:
                            typ_akce = 7;
                            typ_akce_text = "Nedodání - ODMÍTNUTÍ zákazníkem ";
                            break;

                        case Resource.Id.item_status_adresa_new:
                            typ_akce = 8;
                            typ_akce_text = "Nedodání - chybná ADRESA ";
                            break;

                        case Resource.Id.item_status_nekompletni_zasilka:
                            typ_akce = 10;
                            typ_akce_text = "Nedodání - NEKOMPLETNÍ zásilka ";
                            break;

                        case Resource.Id.item_status_jiny_duvod:
                            typ_akce = 9;
                            typ_akce_text = "Nedodání - jiný NEOBJEKTIVNÍ důvod ";
                            break;

                        case Resource.Id.item_status_fotografovat_zasilku:
                            // Photo codes are 100 and above, so they are never written through
                            // Typ_akce_zasilky_listu_updateDTB by the check at the end of the
                            // handler.
                            typ_akce = 100;
                            typ_akce_text = "Fotografování zásilky";

                            //kontrola, jestli máme vůbec aktuální GPS
                            if (GlobalVars.GpsCurrentLocation == null)                        
                            {                            
                                new Android.App.AlertDialog.Builder(this)
                                    .SetTitle("CHYBA GPS")
                                    .SetMessage("Není známa GPS poloha zařízení, aby mohla být uložena fotografie... zkontrolujte nastavení získávání polohy GPS a zkuste to později.")
                                    .SetPositiveButton("OK", (senderAlert, args) =>
                                    {
                                        // The location request is awaited on a background task,
                                        // and it is skipped when the service is not bound.
                                        Task.Run(async () =>
                                        {
                                            if (sluzbaKontrolaSpedice_isBound == true)
                                            {
                                                await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                                            }
                                        });
                                    })
                                    .Show();
                            }
                            else
                            {
                                //dřív, než  začnu focení, tak se nejdřív uloží aktuální gps data
                                string aktualni_gpsData = Funkce.Gps_data_preved_na_string_jednotlive(GlobalVars.Aktualni_soupiska_text, zasilkyListAktualni[e.Position].Shipment_num.ToString(), DateTime.Now, zasilkyListAktualni[e.Position].Rok, zasilkyListAktualni[e.Position].Pobocka
                                                , GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsVzdalenostKmCelkem, GlobalVars.GpsCurrentLocation.Altitude, (int)(GlobalVars.GpsCurrentLocation.Speed * 3.6), null, GlobalVars.GpsCurrentLocation.Accuracy);

                                // The final 100 matches typ_akce and marks the photo as a shipment
                                // photo. The delivery note case passes 110 instead.
                                FotografujZasilku(zasilkyListAktualni[e.Position].ZasilkaID, zasilkyListAktualni[e.Position].Shipment_num, zasilkyListAktualni[e.Position].Rok, zasilkyListAktualni[e.Position].Pobocka, aktualni_gpsData, 100);
                            }
                            break;

                        case Resource.Id.item_status_fotografovat_dodaci_list:
                            typ_akce = 110;
                            typ_akce_text = "Dodací list fotografování";

                            //kontrola, jestli máme vůbec aktuální GPS
                            if (GlobalVars.GpsCurrentLocation == null)
                            {
                                // Same check and background location request as the shipment
                                // photo, with a message about the delivery note.
                                new Android.App.AlertDialog.Builder(this)
                                    .SetTitle("CHYBA GPS")
                                    .SetMessage("Není známa GPS poloha zařízení, aby mohla být uložena fotografie dodacího listu... zkontrolujte nastavení získávání polohy GPS a zkuste to později.")
                                    .SetPositiveButton("OK", (senderAlert, args) =>
                                    {
                                        Task.Run(async () =>
                                        {
                                            if (sluzbaKontrolaSpedice_isBound == true)
                                            {
                                                await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                                            }
                                        });
                                    })
                                    .Show();
                            }
                            else
                            {
                                //dřív, než  začnu focení, tak se nejdřív uloží aktuální gps data
                                string aktualni_gpsData = Funkce.Gps_data_preved_na_string_jednotlive(GlobalVars.Aktualni_soupiska_text, zasilkyListAktualni[e.Position].Shipment_num.ToString(), DateTime.Now, zasilkyListAktualni[e.Position].Rok, zasilkyListAktualni[e.Position].Pobocka
                                            , GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsVzdalenostKmCelkem, GlobalVars.GpsCurrentLocation.Altitude, (int)(GlobalVars.GpsCurrentLocation.Speed * 3.6), null, GlobalVars.GpsCurrentLocation.Accuracy);

                                // The final argument 110 marks the photo as a delivery note photo.
                                FotografujZasilku(zasilkyListAktualni[e.Position].ZasilkaID, zasilkyListAktualni[e.Position].Shipment_num, zasilkyListAktualni[e.Position].Rok, zasilkyListAktualni[e.Position].Pobocka, aktualni_gpsData, 110);
                            }
                            break;
                    }

                    // Codes 5 and 12 are skipped here because their date picker callback has
                    // already taken over the write. Otherwise a second write with a null date
                    // would be made.
                    if (typ_akce != 5 && typ_akce != 12)
                    {
                        //pokud se jednalo o dohodu na jiný termín, aktualizuje se to až v DatePickeru, abych měl najednou datum i poznámku
                        if (typ_akce > 0 && typ_akce < 100)
                        {
                            Typ_akce_zasilky_listu_updateDTB(e.Position, typ_akce, typ_akce_text, datum_dalsiho_dodani_zas);
                        }
                    }
                };

                // Show returns without waiting, so this method ends before any item is chosen.
                popup.Show();

            }
            catch (Exception ex)
            {
                // Failures while building or showing the popup are shown in a dialog that cannot
                // be cancelled, so the driver must confirm with Ok, and they are also logged at
                // level 1.
                new Android.App.AlertDialog.Builder(this)
                                .SetTitle("CHYBA!")
                                .SetMessage("ListviewZasilka_ItemClick" + System.Environment.NewLine + ex.Message)
                                .SetPositiveButton("Ok", (senderAlert, args) =>
                                {
                                })
                                .SetCancelable(false)
                                .Show();

                Funkce.ErrorLogZapisZaznam(1, "CHYBA ListviewZasilka_ItemClick" + System.Environment.NewLine + ex.Message);
            }
        }
    }
}
