/*
 * Handles the main screen's toolbar options menu. OnCreateOptionsMenu inflates the menu and sets
 * its sort icon, check marks and login title from GlobalVars, and OnOptionsItemSelected acts on
 * the tapped item. Most items first require a logged-in driver, and the list actions also require
 * a fully set current soupiska; otherwise a dialog offers the login or soupiska-selection dialog
 * instead. Toggle items flip both the menu check mark and a GlobalVars flag, some persist it to
 * shared preferences, and then rebuild the shipment list. Many cases end by emptying the
 * barcode/company text box and clearing aktualne_jsem_skenoval_shipment_carovy_kod.
 */
using Android;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using SQLite;
using AndroidResult = Android.App.Result;
using Android.Locations;
using Android.Util;
using Android.Content;
using Android.Views;
using Android.Provider;
using Xamarin.Essentials;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;
using Symbol.XamarinEMDK;
using Android.Support.V4.App;
using Android.Preferences;

namespace Spedice
{
	public partial class MainActivity : FragmentActivity
    {
		/// <summary>
		/// Dispatches on item.ItemId. Each handled case returns true to mark the selection as
		/// consumed. An unknown ID, or any exception caught below, falls through to the base
		/// implementation, whose result is returned instead.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			try
			{
				// Set before the switch, so it is raised for every menu selection, including IDs
				// that no case matches. This method never sets it back to false.
				TxtCarovyKod_JmenoFirmy_nespoustet = true;

				// Each case repeats its own login check and text-box clearing rather than sharing
				// them. When changing one case, compare it with its neighbours, because the cases
				// differ in which of these steps they perform.
				switch (item.ItemId)
				{
					case Resource.Id.menu_subtitle_soupiska:
						// Focus is dropped from the barcode text box before any dialog can appear.
						ZrusFocusTxtCarovyKod();

						// When no driver is logged in, nothing is loaded. The OK button goes
						// straight to the login dialog, so the user is not left with a dead end.
						if (!GlobalVars.PrihlaseniRidiceOK)
						{
							new Android.App.AlertDialog.Builder(this).SetTitle("Nejste přihlášeni!").SetMessage("Prosím nejprve se přihlaste do systému SPEDICE!").SetPositiveButton("Ok", (senderAlert, args) =>
							{
								this.PrihlaseniRidice_dialogFragment();
							}).Show();
						}
						else
						{
							// A soupiska counts as set only when all six values are present: year,
							// transport ID, month and number above zero, and both the PD and
							// středisko strings non-empty. For example, a transport ID of 5 with
							// month 0 still fails and shows the 'set a soupiska' dialog. The same
							// six-part test guards the sort and map cases.
							if (GlobalVars.RokAktualni > 0 && GlobalVars.Aktualni_soupiska_TransportID > 0 && GlobalVars.Aktualni_soupiska_PD != "" && GlobalVars.Aktualni_soupiska_mesic > 0 && GlobalVars.Aktualni_soupiska_cislo > 0 && GlobalVars.Stredisko_fofr != "")
							{
								try
								{
									// A load failure is reported both to the user in a dialog and
									// to the error log, and is not rethrown. Because of the
									// finally block, the subtitle is reset whether or not the load
									// succeeds.
									this.NahrajXmlDataSoupisky();
								}
								catch (Exception e)
								{
									new Android.App.AlertDialog.Builder(this).SetTitle("CHYBA").SetMessage("Nepodařilo se nahrát data soupisky!!!" + e.Message).SetPositiveButton("OK", (senderAlert, args) =>
									{
									}).Show();

									Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se nahrát data soupisky: " + e.Message);
								}
								finally
								{
									// smazat z nadpisu aktualni soupisku a nastavit popisek placeholder "TAP to select soupiska"
									ToolbarHlavniMenu_subtitle_nastavit("");
								}
							}
							else
							{
								new Android.App.AlertDialog.Builder(this).SetTitle("Není nastavena žádná soupiska").SetMessage("Nejprve nastavte soupisku!").SetPositiveButton("Ok", (senderAlert, args) =>
								{
									this.SoupiskaNastavitAktualni_dialogFragment();
								}).Show();
							}
						}

						// The comparison avoids assigning an identical empty text, which would
						// still fire the text box's change events.
						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}

						aktualne_jsem_skenoval_shipment_carovy_kod = false;

						return true;

					case Resource.Id.menu_zasilky_ikona_mapy_adresa:
						if (!GlobalVars.PrihlaseniRidiceOK)
						{
							new Android.App.AlertDialog.Builder(this).SetTitle("Nejste přihlášeni!").SetMessage("Prosím nejprve se přihlaste do systému SPEDICE!").SetPositiveButton("Ok", (senderAlert, args) =>
							{
								this.PrihlaseniRidice_dialogFragment();
							}).Show();
						}
						else
						{
							// IsChecked still holds the state from before the tap, so each branch
							// writes the opposite value to the item, to GlobalVars and to shared
							// preferences. This keeps all three in step.
							if (item.IsChecked)
							{
								item.SetChecked(false);
								GlobalVars.MapyNavigaceZobrazAdresu = false;

								// When Context_main_activity is null, the application context is
								// used instead, so the preference is saved in both situations.
								Funkce.Shared_preferences_bool_ulozit("MapyNavigaceZobrazAdresu", false, GlobalVars.Context_main_activity ?? Android.App.Application.Context);
							}
							else
							{
								item.SetChecked(true);
								GlobalVars.MapyNavigaceZobrazAdresu = true;

								Funkce.Shared_preferences_bool_ulozit("MapyNavigaceZobrazAdresu", true, GlobalVars.Context_main_activity ?? Android.App.Application.Context);
							}
							// The list is rebuilt with an empty-string argument so that rows pick
							// up the new map/address setting.
							this.Zaktualizovat_zasilky_listview("");
						}

						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}

						aktualne_jsem_skenoval_shipment_carovy_kod = false;

						return true;

					case Resource.Id.menu_zasilky_serad_podle_abecedy:
						ZrusFocusTxtCarovyKod();

						if (!GlobalVars.PrihlaseniRidiceOK)
						{
							new Android.App.AlertDialog.Builder(this).SetTitle("Nejste přihlášeni!").SetMessage("Prosím nejprve se přihlaste do systému SPEDICE!").SetPositiveButton("Ok", (senderAlert, args) =>
							{
								this.PrihlaseniRidice_dialogFragment();
							}).Show();
						}
						else
						{
							if (GlobalVars.RokAktualni > 0 && GlobalVars.Aktualni_soupiska_TransportID > 0 && GlobalVars.Aktualni_soupiska_PD != "" && GlobalVars.Aktualni_soupiska_mesic > 0 && GlobalVars.Aktualni_soupiska_cislo > 0 && GlobalVars.Stredisko_fofr != "")
							{
								// The flag holds the order currently shown, so the branches switch
								// it. Example: true means alphabetical; tapping sets false and
								// re-sorts by Poradi, so positions 3, 1, 2 become 1, 2, 3, and the
								// icon changes to the 'by order' drawable.
								if (GlobalVars.Radit_zasilky_podle_abecedy == true)  // nectene z nebo ulozene do SharedPreferences
								{
									GlobalVars.Radit_zasilky_podle_abecedy = false;

									zasilkyListAktualni.Sort(delegate (Zasilka x, Zasilka y)
									{
										return x.Poradi.CompareTo(y.Poradi);
									});

									item.SetIcon(Resource.Drawable.ic_zasilky_serad_pridelu);
								}
								else
								{
									GlobalVars.Radit_zasilky_podle_abecedy = true;

									// Uses the default string CompareTo on Name, so the
									// alphabetical order follows the current culture's rules.
									zasilkyListAktualni.Sort(delegate (Zasilka x, Zasilka y)
									{
										return x.Name.CompareTo(y.Name);
									});

									item.SetIcon(Resource.Drawable.ic_zasilky_serad_abecedne);
								}

								zasilkaAdapter.NotifyDataSetChanged();

								// Saves the new order under its own key so that
								// OnCreateOptionsMenu can pick the matching icon the next time the
								// menu is built.
								Funkce.Shared_preferences_bool_ulozit("radit_zasilky_podle_abecedy", GlobalVars.Radit_zasilky_podle_abecedy, this);

								// zavolani toastu
								string oznameni = "Zásilky byly seřazeny podle ";
								if (GlobalVars.Radit_zasilky_podle_abecedy)
								{
									oznameni = oznameni + "abecedy.";
								}
								else
								{
									oznameni = oznameni + "pořadí na soupisce.";
								}
								// Example message: after switching to alphabetical with 12 rows,
								// the toast reads the 'abecedy.' sentence followed by a line with
								// 'Počet řádků zásilek v listu: 12'.
								oznameni = oznameni + System.Environment.NewLine + "Počet řádků zásilek v listu: " + zasilkyListAktualni.Count().ToString();
								Android.Widget.Toast.MakeText(this, oznameni, ToastLength.Long).Show();
							}
							else
							{
								new Android.App.AlertDialog.Builder(this).SetTitle("Není nastavena žádná soupiska").SetMessage("Nejprve nastavte soupisku!").SetPositiveButton("Ok", (senderAlert, args) =>
								{
									this.SoupiskaNastavitAktualni_dialogFragment();
								}).Show();
							}

							// Unlike the other cases, the text-box clearing and the flag reset sit
							// inside the logged-in branch, so a logged-out tap leaves both
							// untouched.
							if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
							{
								etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
							}

							aktualne_jsem_skenoval_shipment_carovy_kod = false;
						}

						return true;

					case Resource.Id.menu_zasilky_spravuj_radit:
						if (!GlobalVars.PrihlaseniRidiceOK)
						{
							new Android.App.AlertDialog.Builder(this).SetTitle("Nejste přihlášeni!").SetMessage("Prosím nejprve se přihlaste do systému SPEDICE!").SetPositiveButton("Ok", (senderAlert, args) =>
							{
								this.PrihlaseniRidice_dialogFragment();
							}).Show();
						}
						else
						{
							// Opening the reordering screen only requires a transport ID, not the
							// full six-part soupiska test used elsewhere.
							if (GlobalVars.Aktualni_soupiska_TransportID > 0)
							{
								StartActivity(typeof(SeraditShipmenty));
							}
							else
							{
								new Android.App.AlertDialog.Builder(this).SetTitle("Není nastavena žádná soupiska").SetMessage("Nejprve nastavte soupisku!").SetPositiveButton("Ok", (senderAlert, args) =>
								{
									this.SoupiskaNastavitAktualni_dialogFragment();
								}).Show();
							}
						}

						return true;


					case Resource.Id.menu_zasilky_zobrazit_vsechny_i_prazdne:
						if (!GlobalVars.PrihlaseniRidiceOK)
						{
							new Android.App.AlertDialog.Builder(this).SetTitle("Nejste přihlášeni!").SetMessage("Prosím nejprve se přihlaste do systému SPEDICE!").SetPositiveButton("Ok", (senderAlert, args) =>
							{
								this.PrihlaseniRidice_dialogFragment();
							}).Show();
						}
						else
						{
							// Only the GlobalVars flag changes here; unlike the grouping and
							// map-address toggles, it is not written to shared preferences. Toasts
							// appear only when GlobalVars.ZobrazovatToasty is on.
							if (item.IsChecked)
							{
								item.SetChecked(false);
								GlobalVars.Zobrazovat_vsechny_i_dorucene_zasilky = false;

								if (GlobalVars.ZobrazovatToasty)
								{
									Android.Widget.Toast.MakeText(this, "Aktualizace seznamu zásilek:" + System.Environment.NewLine + "  jen nedoručené zásilky.", ToastLength.Long).Show();
								}
							}
							else
							{
								item.SetChecked(true);
								GlobalVars.Zobrazovat_vsechny_i_dorucene_zasilky = true;

								if (GlobalVars.ZobrazovatToasty)
								{
									Android.Widget.Toast.MakeText(this, "Aktualizace seznamu zásilek:" + System.Environment.NewLine + "  všechny zásilky.", ToastLength.Long).Show();
								}
							}
							this.Zaktualizovat_zasilky_listview("");
						}

						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}

						aktualne_jsem_skenoval_shipment_carovy_kod = false;

						return true;

					case Resource.Id.menu_zasilky_grupovat_podle_adresy:
						if (!GlobalVars.PrihlaseniRidiceOK)
						{
							new Android.App.AlertDialog.Builder(this).SetTitle("Nejste přihlášeni!").SetMessage("Prosím nejprve se přihlaste do systému SPEDICE!").SetPositiveButton("Ok", (senderAlert, args) =>
							{
								this.PrihlaseniRidice_dialogFragment();
							}).Show();
						}
						else
						{
							if (item.IsChecked)
							{
								item.SetChecked(false);
								GlobalVars.Grupovat_zasilky_podle_adresy = false;

								if (GlobalVars.ZobrazovatToasty)
								{
									Android.Widget.Toast.MakeText(this, "Neslučovat zásilky podle adresy.", ToastLength.Long).Show();
								}
										
							}
							else
							{
								item.SetChecked(true);
								GlobalVars.Grupovat_zasilky_podle_adresy = true;

								if (GlobalVars.ZobrazovatToasty)
								{
									Android.Widget.Toast.MakeText(this, "Slučovat zásilky podle adresy.", ToastLength.Long).Show();
								}
							}

							// Saved after either branch, so the stored value always equals the
							// flag that was just set.
							Funkce.Shared_preferences_bool_ulozit("grupovat_zasilky_podle_adresy", GlobalVars.Grupovat_zasilky_podle_adresy, this);
							this.Zaktualizovat_zasilky_listview("");
						}

						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}

						aktualne_jsem_skenoval_shipment_carovy_kod = false;

						return true;

					case Resource.Id.menu_zasilky_mapa:
						if (!GlobalVars.PrihlaseniRidiceOK)
						{
							new Android.App.AlertDialog.Builder(this).SetTitle("Nejste přihlášeni!").SetMessage("Prosím nejprve se přihlaste do systému SPEDICE!").SetPositiveButton("Ok", (senderAlert, args) =>
							{
								this.PrihlaseniRidice_dialogFragment();
							}).Show();
						}
						else
						{
							if (GlobalVars.RokAktualni > 0 && GlobalVars.Aktualni_soupiska_TransportID > 0 && GlobalVars.Aktualni_soupiska_PD != "" && GlobalVars.Aktualni_soupiska_mesic > 0 && GlobalVars.Aktualni_soupiska_cislo > 0 && GlobalVars.Stredisko_fofr != "")
							{
								// The toast and progress bar are shown on the UI thread before the
								// background work starts; the continuation hides the bar again.
								Funkce.ShowToast("Nahrávají se GPS údaje zásilek...", false);
								this.progressBar_main.BringToFront();
								this.progressBar_main.Visibility = ViewStates.Visible;
								// These locals are captured by both lambdas. The background task
								// fills them through the out parameters, and the continuation
								// reads them only after that task has finished.
								int pocet_chybne_dekodovanych_zasilek = 0;
								string seznam_chybne_dekodovanych_zasilek = "";
								string error_message_hlaseni = "";

								// Geocoding runs off the UI thread. Because the outer try/catch
								// has already returned by the time this work runs, it cannot catch
								// exceptions from the task or its continuation.
								Task.Factory.StartNew(() =>
								{
									// pridal jsem novou proměnnou zmena_souradnic_pokud_neni_okolnost = 0 ... doplní jen chybejici dekodované GPS pozice u zásilek; = 1 zmeni souřadnice pokud změní heslo; = 2 vždy dekoduje GPS souřadnice, i když již existují
									Funkce.GPSgoogle_souradnice_ulozit_do_zasilek_soupisky(GlobalVars.Aktualni_soupiska_TransportID, out error_message_hlaseni, out pocet_chybne_dekodovanych_zasilek, out seznam_chybne_dekodovanych_zasilek, 0);

								}).ContinueWith(task =>
								{
									// Runs on the UI thread, because it was scheduled with
									// TaskScheduler.FromCurrentSynchronizationContext(), which is
									// needed to touch the progress bar, show dialogs and start the
									// map activity.
									this.progressBar_main.Visibility = ViewStates.Gone;

									if (pocet_chybne_dekodovanych_zasilek > 0)
									{
										// Example: 2 failures out of
										// pocet_zasilek_celkem_za_soupisku = 10 gives '…u 2
										// zásilek z celkových 10 zásilek…', followed by the
										// returned error text and the list of failed shipments.
										// The total is a field that this method reads but does not
										// set.
										error_message_hlaseni = "Nepodařilo se dekódovat GPS souřadnice u " + pocet_chybne_dekodovanych_zasilek.ToString() + " zásilek z celkových " + pocet_zasilek_celkem_za_soupisku.ToString() + " zásilek na souipsce!" + System.Environment.NewLine + System.Environment.NewLine + error_message_hlaseni + System.Environment.NewLine + seznam_chybne_dekodovanych_zasilek;

										Funkce.ErrorLogZapisZaznam(1, error_message_hlaseni                          );

										// The map still opens when some addresses failed, but only
										// after the user confirms this dialog. With no failures,
										// it opens at once.
										new Android.App.AlertDialog.Builder(this).SetTitle("CHYBA GEOLOKACE").SetMessage(error_message_hlaseni).SetPositiveButton("OK", (senderAlert, args) =>
										{
											this.StartActivity(typeof(GoogleMapa));
										}).Show();
									}
									else
									{
										this.StartActivity(typeof(GoogleMapa));
									}
								}, TaskScheduler.FromCurrentSynchronizationContext());
							}
							else
							{
								new Android.App.AlertDialog.Builder(this).SetTitle("Není nastavena žádná soupiska").SetMessage("Nejprve nastavte soupisku!").SetPositiveButton("Ok", (senderAlert, args) =>
								{
									this.SoupiskaNastavitAktualni_dialogFragment();
								}).Show();
							}
						}

						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}

						aktualne_jsem_skenoval_shipment_carovy_kod = false;

						return true;

					case Resource.Id.menu_soupiska_do_jine_epod:
						if (!GlobalVars.PrihlaseniRidiceOK)
						{
							new Android.App.AlertDialog.Builder(this).SetTitle("Nejste přihlášeni!").SetMessage("Prosím nejprve se přihlaste do systému SPEDICE!").SetPositiveButton("Ok", (senderAlert, args) =>
							{
								this.PrihlaseniRidice_dialogFragment();
							}).Show();
						}
						else
						{
							// Only the login is checked here, because this item itself opens the
							// soupiska selection.
							SoupiskaNastavitAktualni_dialogFragment();
						}

						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}

						aktualne_jsem_skenoval_shipment_carovy_kod = false;

						return true;

					case Resource.Id.menu_foceni_bez_soupisky:
						// Called with zeros and empty values, and the list refreshed, before the
						// login check. Both therefore run even when the driver is not logged in
						// and the mode switch below is skipped.
						Soupiska_nastav_do_promennych(0, "", 0, 0, false);
						this.Zaktualizovat_zasilky_listview("");
						
						if (!GlobalVars.PrihlaseniRidiceOK)
						{
							new Android.App.AlertDialog.Builder(this).SetTitle("Nejste přihlášeni!").SetMessage("Prosím nejprve se přihlaste do systému SPEDICE!").SetPositiveButton("Ok", (senderAlert, args) =>
							{
								this.PrihlaseniRidice_dialogFragment();
							}).Show();
						}
						else
						{ 
							// Switches the screen into photo-without-soupiska mode. The photo
							// buttons and the log are shown, the goods-change buttons and the two
							// buttons for the second target are hidden, and the shipment header
							// and list are hidden.
							GlobalVars.Mod_programu_spedice = GlobalVars.ModProgramu.FotoBezSoupisky;

							layout_buttony_historie.Visibility = ViewStates.Visible;
							layout_buttony_zmena_zbozi_bez_soupisky.Visibility = ViewStates.Gone;
							layout_buttony_foceni_bez_soupisky.Visibility = ViewStates.Visible;
							button_foceni_bez_soupisky_odeslat_strediska_fofru.Visibility = ViewStates.Gone;
							button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru.Visibility = ViewStates.Gone;
							editText_foceni_log.Visibility = ViewStates.Visible;
							this.layout_main_hlavicka_shipmentu.Visibility = ViewStates.Gone;
							this.listViewZasilky.Visibility = ViewStates.Gone;

							
							// Button captions embed the current středisko name, so they are
							// rebuilt on every entry into this mode.
							this.button_foceni_bez_soupisky_odeslat_vlastni_stredisko.Text = "Fotografovat" + System.Environment.NewLine + "+ odeslat středisku '" + GlobalVars.Stredisko_fofr + "'";
							this.button_foceni_bez_soupisky_odeslat_strediska_fofru.Text = "Fotografovat" + System.Environment.NewLine + "+ odeslat FOFR";
							this.button_foceni_bez_soupisky_nahrat_z_galerie_vlastni_stredisko.Text = "Foto z galerie" + System.Environment.NewLine + "+ odeslat středisku '" + GlobalVars.Stredisko_fofr + "'";
							this.button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru.Text = "Foto z galerie" + System.Environment.NewLine + "+ odeslat FOFR";



							this.ToolbarHlavniMenu_subtitle_nastavit("");
							this.etxtCarovyKod_Zasilka_JmenoFirmy.Hint = "ČÍSLO ZÁSILKY + mezerník  ";

							if (GlobalVars.Zarizeni_je_zebra && GlobalVars.ZebraSkennerAktivni == false && this.zebra_sken_trida != null)
							{
								this.zebra_sken_trida.Zebra_InitScanner();
							}

							GlobalVars.ZebraSkennerChciInicializovat = true;
						}

						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}

						aktualne_jsem_skenoval_shipment_carovy_kod = false;

						return true;

					case Resource.Id.menu_zmena_zbozi_bez_soupisky:
						// Same reset-and-refresh sequence as the photo mode, again before the
						// login check.
						Soupiska_nastav_do_promennych(0, "", 0, 0, false);
						this.Zaktualizovat_zasilky_listview("");

						if (!GlobalVars.PrihlaseniRidiceOK)
						{
							new Android.App.AlertDialog.Builder(this).SetTitle("Nejste přihlášeni!").SetMessage("Prosím nejprve se přihlaste do systému SPEDICE!").SetPositiveButton("Ok", (senderAlert, args) =>
							{
								this.PrihlaseniRidice_dialogFragment();
							}).Show();
						}
						else
						{
							// Mirrors the photo mode, except that the goods-change button layout
							// is shown while the photo layout and the photo log are hidden.
							GlobalVars.Mod_programu_spedice = GlobalVars.ModProgramu.ZmenaZbozi_BezDat;

							layout_buttony_historie.Visibility = ViewStates.Visible;
							layout_buttony_zmena_zbozi_bez_soupisky.Visibility = ViewStates.Visible;
							layout_buttony_foceni_bez_soupisky.Visibility = ViewStates.Gone;
							button_foceni_bez_soupisky_odeslat_strediska_fofru.Visibility = ViewStates.Gone;
							button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru.Visibility = ViewStates.Gone;
							editText_foceni_log.Visibility = ViewStates.Gone;
							this.layout_main_hlavicka_shipmentu.Visibility = ViewStates.Gone;
							this.listViewZasilky.Visibility = ViewStates.Gone;

							this.ToolbarHlavniMenu_subtitle_nastavit("");
							this.etxtCarovyKod_Zasilka_JmenoFirmy.Hint = "ČÍSLO ZÁSILKY + mezerník  ";

							if (GlobalVars.Zarizeni_je_zebra && GlobalVars.ZebraSkennerAktivni == false && this.zebra_sken_trida != null)
							{
								this.zebra_sken_trida.Zebra_InitScanner();
							}

							GlobalVars.ZebraSkennerChciInicializovat = true;
						}
							
						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}
						
						aktualne_jsem_skenoval_shipment_carovy_kod = false;

						return true;


					case Resource.Id.menu_fotografovat_tachometr:
						if (!GlobalVars.PrihlaseniRidiceOK)
						{
							new Android.App.AlertDialog.Builder(this).SetTitle("Nejste přihlášeni!").SetMessage("Prosím nejprve se přihlaste do systému SPEDICE!").SetPositiveButton("Ok", (senderAlert, args) =>
							{
								this.PrihlaseniRidice_dialogFragment();
							}).SetCancelable(false).Show();
						}
						else
						{
							// The tachometer photo needs only a non-zero transport ID. This case
							// neither empties the text box nor clears the scan flag.
							if (GlobalVars.Aktualni_soupiska_TransportID == 0) 
							{
								new Android.App.AlertDialog.Builder(this).SetTitle("Není zvolena soupiska!").SetMessage("Prosím nejprve nastavte soupisku!").SetPositiveButton("Ok", (senderAlert, args) =>
								{
									this.SoupiskaNastavitAktualni_dialogFragment();
								}).SetCancelable(false).Show();
							}
							else
							{
								// The dialog cannot be cancelled by tapping outside it, so the
								// user must pick start (passes 131), end (passes 132) or Zrušit
								// (does nothing).
								new Android.App.AlertDialog.Builder(this).SetTitle("FOTO TACHOMETRU").SetMessage("Prosím zvolte, zda fotografujete tachometr při zahájení či ukončení jízdy!").SetPositiveButton("FOTO START JÍZDY", (senderAlert, args) =>
								{
									this.FotografovatTachometr_spustitFoceni(131);
								}).SetNeutralButton("FOTO KONEC JÍZDY", (senderAlert, args) =>
								{
									this.FotografovatTachometr_spustitFoceni(132);
								}).SetNegativeButton("Zrušit", (senderAlert, args) =>
								{
								}).SetCancelable(false).Show();
							}
						}

						return true;

					case Resource.Id.menu_log_odhlaseni_ridice:
						item.SetTitle("Přihlášení řidiče"); // je to takový lehký blud ... v případě přihlášeného uživatele se nadpis topmenu (zlisty) přepne na přihlašovací string. Špatné ale je, že se ignorují stingy v menu_top_hlavni.xml a tak je pro cizojazyčné uživatele nutné mít přihlašovací string stejný v napevno přepsaný zde a v menu_top_hlavni.xml. Chmm jen sem jeste nevymyslel, jak to udelat hezci.

						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}

						aktualne_jsem_skenoval_shipment_carovy_kod = false;

						// No login check here: the login dialog opens whether a driver is logged
						// in or not, after the item title has been switched back to the login
						// text.
						this.PrihlaseniRidice_dialogFragment();

						return true;

					case Resource.Id.menu_intent_tisk_uctenky_startje:
						{
							// ClearTop means that if this activity is already in the back stack,
							// the activities above it are finished and it is brought forward. All
							// extras are passed as strings, with zero or empty values for the
							// shipment-specific fields, and the year and branch taken from
							// GlobalVars.
							Intent intent_print = new Android.Content.Intent(this, typeof(CSOBActivity));
							intent_print.AddFlags(ActivityFlags.ClearTop);
							intent_print.PutExtra("vyvolat_uzaverku", "T");
							intent_print.PutExtra("zasilka_id", "0"); 
							intent_print.PutExtra("rok_shipment", GlobalVars.RokAktualni.ToString()); 
							intent_print.PutExtra("pobocka_shipment", GlobalVars.PobockaAktualni.ToString());
							intent_print.PutExtra("shipment_num", "0");
							intent_print.PutExtra("svoz_rozvoz", "");
							intent_print.PutExtra("castka_platby_kartou", "0");
							intent_print.PutExtra("telefon_shipment", "");
							intent_print.PutExtra("email_shipment", "");
							StartActivity(intent_print);
						}
						return true;

					case Resource.Id.menu_intent_tisk_uctenky_fine_paye:
						// Opens the receipt list directly, with no login or soupiska check.
						StartActivity(typeof(CSOB_uctenkySeznam));
						return true;


					case Resource.Id.menu_sluzba_kontrola_spedice_zrychlit:
						// When the service is not bound, nothing happens, yet the selection is
						// still reported as handled.
						if (sluzbaKontrolaSpedice_isBound)
                        {
							sluzbaKontrolaSpediceBinder.Service.timerSluzbaSpedice.Interval = 10.0; // nastav na 10 ms, aby se uzavirka spustila hned v service v OnStartCommand
						}

						return true;

					case Resource.Id.menu_nastaveni_programu:
						// The settings, log and about screens are started without any login check,
						// and these cases leave aktualne_jsem_skenoval_shipment_carovy_kod
						// unchanged.
						StartActivity(typeof(NastaveniProgramu));

						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}

						return true;

					case Resource.Id.menu_log_spedice:
						StartActivity(typeof(LogSpedice));

						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}

						return true;

					case Resource.Id.menu_o_programu_spedice:
						StartActivity(typeof(O_Programu));

						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}
						return true;

					case Resource.Id.menu_aktualizace_programu_spedice:
						this.NovaVerzeProgramuDetekce(true); // true pokud chceme hlasit i, ze nova aktualizace neni k dispozici

						if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
						{
							etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
						}

						aktualne_jsem_skenoval_shipment_carovy_kod = false;

						return true;

					case Resource.Id.menu_info_napoveda_online:
						{
							if (etxtCarovyKod_Zasilka_JmenoFirmy.Text != "")
							{
								etxtCarovyKod_Zasilka_JmenoFirmy.Text = "";
							}

							aktualne_jsem_skenoval_shipment_carovy_kod = false;

							var uri = Android.Net.Uri.Parse("https://napoveda.example/spedice-ridic-napoveda-programu/");
							// ActionView hands the URI to whatever app handles web links. The text
							// box and scan flag are cleared before leaving the app.
							Intent intent = new Intent(Intent.ActionView, uri);
							StartActivity(intent);	
						}
						return true;

					case Resource.Id.menu_info_konec_aplikace_spedice:
						// Exit handling, including any confirmation, is left entirely to
						// Konec_aplikace_dotaz.
						Konec_aplikace_dotaz();

						return true;

					case Resource.Id.toolbar_hlavni_menu:
						{
							// The toolbar's own item only drops focus from the barcode box and
							// shows a short toast.
							ZrusFocusTxtCarovyKod();

							Funkce.ShowToast("Hlavní menu", false);
							
							return true;
						}
				}
			}
			catch (Exception e)
			{
				// Any exception thrown synchronously by a case is shown briefly and logged at
				// level 1. The method then continues to the base call instead of returning true.
				Funkce.ShowToast("Chyba OnOptionsItemSelected!" + System.Environment.NewLine + e.Message, false);
				Funkce.ErrorLogZapisZaznam(1, "Chyba OnOptionsItemSelected!" + System.Environment.NewLine + e.Message);
			}

			return base.OnOptionsItemSelected(item);
		}



		/// <summary>
		/// Runs when the menu is built. It inflates the XML and then overrides the sort icon, the
		/// login item title and two check marks from GlobalVars, so the menu matches the saved
		/// settings. The check mark for showing all shipments is not set here.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			try
			{
				MenuInflater.Inflate(Resource.Menu.menu_top_hlavni, menu);

				IMenuItem item_radit_zasilky = menu.FindItem(Resource.Id.menu_zasilky_serad_podle_abecedy);
				// Picks the icon for the order currently in effect, matching the icon choice made
				// when the order is toggled.
				if (GlobalVars.Radit_zasilky_podle_abecedy)
				{
					item_radit_zasilky.SetIcon(Resource.Drawable.ic_zasilky_serad_abecedne);
				}
				else
				{
					item_radit_zasilky.SetIcon(Resource.Drawable.ic_zasilky_serad_pridelu);
				}


				IMenuItem item_prihlasit_odhlasit = menu.FindItem(Resource.Id.menu_log_odhlaseni_ridice);
				// Trim means a surname made only of spaces counts as absent. Example: a logged-in
				// driver with surname S gets the title 'Odhlásit (S)'; otherwise the login text is
				// shown.
				if (GlobalVars.PrihlaseniRidiceOK && GlobalVars.PrijmeniRidic.Trim() != "" && item_prihlasit_odhlasit != null)
				{
					item_prihlasit_odhlasit.SetTitle("Odhlásit (" + GlobalVars.PrijmeniRidic + ")"); // je to takový lehký blud ... v případě přihlášeného uživatele se nadpis topmenu (zlisty) přepne na přihlašovací string. Špatné ale je, že se ignorují stingy v menu_top_hlavni.xml a tak je pro cizojazyčné uživatele nutné mít přihlašovací string stejný v napevno přepsaný zde a v menu_top_hlavni.xml. Chmm jen sem jeste nevymyslel, jak to udelat hezci.
				}
				else
				{
					item_prihlasit_odhlasit.SetTitle("Přihlášení řidiče"); // je to takový blud ... v případě nepřihlášeného uživatele se nadpis topmenu (zlisty) přepne na přihlašovací string. Špatné ale je, že se ignorují stingy v menu_top_hlavni.xml a tak je pro cizojazyčné uživatele nutné mít přihlašovací string stejný v napevno přepsaný zde a v menu_top_hlavni.xml. Chmm jen sem jeste nevymyslel jak to udelat hezci.
				}


				IMenuItem item_zasilky_grupovat_podle_adresy = menu.FindItem(Resource.Id.menu_zasilky_grupovat_podle_adresy);
				// Check marks are taken from GlobalVars, which the toggle cases keep equal to the
				// values saved in shared preferences.
				item_zasilky_grupovat_podle_adresy.SetChecked(GlobalVars.Grupovat_zasilky_podle_adresy);

				IMenuItem item_zasilky_ikona_mapy_adresa = menu.FindItem(Resource.Id.menu_zasilky_ikona_mapy_adresa);
				item_zasilky_ikona_mapy_adresa.SetChecked(GlobalVars.MapyNavigaceZobrazAdresu);
			}
			catch (Exception e)
			{
				// An exception here is shown and logged, and the menu is still passed to the base
				// method with whatever was inflated before the failure.
				Funkce.ShowToast("Chyba OnCreateOptionsMenu!" + System.Environment.NewLine + e.Message, false);
				Funkce.ErrorLogZapisZaznam(1, "Chyba OnCreateOptionsMenu!" + System.Environment.NewLine + e.Message);
			}

			return base.OnCreateOptionsMenu(menu);
		}
	}
}
