/*
 * Handles odometer photos for the current transport and adds a home-screen shortcut for the app.
 * FotografovatTachometr_Spustit_Kontrola counts stored photos of action types 131 (start) and 132
 * (end) for the current TransportID on a background thread. Back on the UI thread it shows or
 * hides the button, shows a dialog and plays a sound, or starts the capture directly.
 * FotografovatTachometr_spustitFoceni builds a GPS data string from the current or last stored
 * location, sets aktualnie_fotografuji_tachometr and passes both to FotografujZasilku. AddShortcut
 * tries the ShortcutManager API and then the legacy broadcast, and logs each failure separately.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Database.Sqlite;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V4.Content.Res;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;

using Java.IO;
using Java.Net;

using Newtonsoft.Json;

using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using static Android.Manifest;

namespace Spedice
{
	public partial class MainActivity : Android.Support.V4.App.FragmentActivity
	{
		#region FotografovatTachometr

		private void FotografovatTachometr_spustitFoceni(int typ_akce_foto)
		{
			try{
				// With no current fix, the bound service is asked to refresh the location, but the
				// task is not awaited, so this photo still uses the fallback values below.
				if (GlobalVars.GpsCurrentLocation == null) {
					Task.Run(async () =>
					{
						if (sluzbaKontrolaSpedice_isBound)
							await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
						return;
					});
				}

				// Zero defaults mean that without a fix only longitude and latitude are filled,
				// from the last stored position; distance, altitude, speed and accuracy are sent
				// as zero.
				double longitude = 0;
				double latitude = 0;
				double vzdalenost_celkem = 0;
				double altitude = 0;
				int speed = 0;
				float accuracy = 0;
				if (GlobalVars.GpsCurrentLocation != null)
				{
					longitude = GlobalVars.GpsCurrentLocation.Longitude;
					latitude = GlobalVars.GpsCurrentLocation.Latitude;
					vzdalenost_celkem = GlobalVars.GpsVzdalenostKmCelkem;
					altitude = GlobalVars.GpsCurrentLocation.Altitude;
					// Location speed is in m/s, so it is converted to km/h and truncated: 10 m/s ×
					// 3.6 = 36.
					speed = (int)(GlobalVars.GpsCurrentLocation.Speed * 3.6);
					accuracy = GlobalVars.GpsCurrentLocation.Accuracy;
				}
				else
				{
					longitude = GlobalVars.GPS_location_posledni_longitude;
					latitude = GlobalVars.GPS_location_posledni_latitude;
				}

				// The resulting string carries the roster, current time, year, branch and
				// position, and travels with the photo as its GPS record.
				string GPSdata = Funkce.Gps_data_preved_na_string_jednotlive
					(GlobalVars.Aktualni_soupiska_text, "", DateTime.Now, GlobalVars.RokAktualni, GlobalVars.PobockaAktualni, longitude, latitude,
											vzdalenost_celkem, altitude, speed,
											null, accuracy);
				// Set before capture starts so that the check method's condition skips all work
				// while this photo is in progress.
				aktualnie_fotografuji_tachometr = true;
				// typ_akce_foto is passed through as the photo's action type; the check below uses
				// 131 for the start photo and 132 for the end photo.
				FotografujZasilku(0, 0, GlobalVars.RokAktualni, GlobalVars.PobockaAktualni, GPSdata, typ_akce_foto);
			}
			catch (Exception ex)
			{
				Funkce.ShowToast("Chyba při fotografování tachometru!" + System.Environment.NewLine + ex.Message, false);
				Funkce.ErrorLogZapisZaznam(1, "Chyba při fotografování tachometru!" + System.Environment.NewLine + ex.Message);
			}


		}


		/// <summary>
		/// When the flag is true, capture of whichever photo is missing starts at once; when false,
		/// only the button, dialog and sound are updated.
		/// </summary>
		private void FotografovatTachometr_Spustit_Kontrola(bool vyvolat_fotografovani_Jen_kontrola_bez_foceni)
		{
			try
			{
				// Database counts run off the UI thread; every view change is marshalled back
				// through RunOnUiThread.
				Task.Run(() =>
				{
					try
					{
						// Nothing happens unless no capture is running, the current roster
						// requires odometer photos and it has a positive TransportID.
						if (!aktualnie_fotografuji_tachometr && GlobalVars.Aktualni_soupiska_Fotit_tachometr && GlobalVars.Aktualni_soupiska_TransportID > 0)
						{
							try
							{
								// CollisionLock serializes access to the shared photo database; a
								// failed count is swallowed and leaves the previous global count
								// in place.
								lock (GlobalVars.CollisionLock)
									GlobalVars.Pocet_fotografii_tachometrStart = GlobalVars.DatabazeFoto.ExecuteScalar<int>("Select count(*) From ZasilkaFoto where TransportID=? and TypAkce=?", GlobalVars.Aktualni_soupiska_TransportID, 131);
							}
							catch{ }
								
							try
							{
								lock (GlobalVars.CollisionLock)
									GlobalVars.Pocet_fotografii_tachometrKonec = GlobalVars.DatabazeFoto.ExecuteScalar<int>("Select count(*) From ZasilkaFoto where TransportID=? and TypAkce=?", GlobalVars.Aktualni_soupiska_TransportID, 132);
							}
							catch{}

							RunOnUiThread(() =>
							{

								// No start photo yet, so the start photo is requested before
								// anything else.
								if (GlobalVars.Pocet_fotografii_tachometrStart == 0)
								{//nefotil
									btn_main_fotoTachometr.Visibility = ViewStates.Visible;
									btn_main_fotoTachometr.Text = "FOTOGRAFOFAT TACHOMETR!\npřed započetím jízdy";
									if (vyvolat_fotografovani_Jen_kontrola_bez_foceni)
									{
										FotografovatTachometr_spustitFoceni(131);
									}
									else
									{
										//zapnuty GPS po delsi dobu
										if (GlobalVars.GpsVzdalenostKmCelkem > 0.300)
										{
											// This flag keeps repeated checks from stacking
											// dialogs, but the sound below still plays on every
											// check once more than 0.3 km (300 m) has been driven.
											if (!zobrazuji_oznameni_TachometrFotit)
											{
												zobrazuji_oznameni_TachometrFotit = true;
												new Android.App.AlertDialog.Builder(this).SetTitle("FOTO TACHOMETR").SetMessage("Prosím vyfotografujte stav tachometru před započetím jízdy!!!").SetPositiveButton("FOTOGRAFOVAT", (senderAlert, args) =>
												{
													FotografovatTachometr_spustitFoceni(131);
												}).SetCancelable(false).Show();
											}
											HrajZvuk_Tachometr();
										}
									}
								}
								else
								{//už je nafocen start
									// The start photo exists, so the remaining question is whether
									// the end photo is still missing.
									if (GlobalVars.Pocet_fotografii_tachometrKonec == 0)
									{//nefotil
										btn_main_fotoTachometr.Text = "FOTOGRAFOFAT TACHOMETR!\npo ukončení jízdy";
										if (vyvolat_fotografovani_Jen_kontrola_bez_foceni)
										{
											FotografovatTachometr_spustitFoceni(132);
										}
										else
										{
											// With an empty shipment list the button is shown and
											// the method returns, so no prompt about finished
											// deliveries can appear.
											if (listViewZasilky.Count == 0 )
											{
												btn_main_fotoTachometr.Visibility = ViewStates.Visible;
												return;
											}

											//je na startu
											if (GlobalVars.GpsVzdalenostKmAktualniOdStrediskaFofru < 1 && !zobrazuji_oznameni_TachometrFotit)
											{
												//nactu nazbierane zásilky a zjistim kolik je akcnich k celkovemu poctu
												int pocet_akcnich_zasilek = zasilkyListAktualni.Where(i => i.TypAkce > 0).Count<Zasilka>();
												// Reached only within 1 km of the centre with no
												// dialog showing; more than half of the shipments
												// must have an action, with integer division: 10
												// items need 6, and 7 items need 4 (7/2 = 3).
												if (pocet_akcnich_zasilek > (zasilkyListAktualni.Count / 2))
												{
													//udelal u poloviny zasilek akci
													btn_main_fotoTachometr.Visibility = ViewStates.Visible;
													if (!zobrazuji_oznameni_TachometrFotit)
													{
														zobrazuji_oznameni_TachometrFotit = true;
														new Android.App.AlertDialog.Builder(this).SetTitle("FOTO TACHOMETR").SetMessage("Prosím vyfotografujte stav tachometru po ukončení jízdy!!!").SetPositiveButton("FOTOGRAFOVAT", (senderAlert, args) =>
														{
															FotografovatTachometr_spustitFoceni(132);
														}).SetCancelable(false).Show();
													}
													HrajZvuk_Tachometr();
												}
												else
												{//ještě nezačal jezdit
													btn_main_fotoTachometr.Visibility = ViewStates.Gone;
												}
											}
											else
											{
												// Once the end prompt has been shown, the button
												// stays visible even after leaving the centre.
												if(zobrazuji_oznameni_TachometrFotit)
												{
													btn_main_fotoTachometr.Visibility = ViewStates.Visible;
												}
												else
												{
													btn_main_fotoTachometr.Visibility = ViewStates.Gone;
												}
											}
										}
									}
									else 
									{
										// Both photos are stored, so the button is hidden.
										btn_main_fotoTachometr.Visibility = ViewStates.Gone;
									}

								}


							});
						}
					}
					catch (Exception ex)
					{
						// The task is not awaited, so errors raised inside it can only be caught
						// here; the outer catch covers only scheduling the task.
						Funkce.ShowToast("Chyba vlákna funkce fotografování tachometru!" + System.Environment.NewLine + ex.Message, false);
						Funkce.ErrorLogZapisZaznam(1, "Chyba vlákna funkce fotografování tachometru!" + System.Environment.NewLine + ex.Message);
					}
				});
			}
			catch (Exception ex)
			{
				Funkce.ShowToast("Chyba funkce fotografování tachometru!" + System.Environment.NewLine + ex.Message, false);
				Funkce.ErrorLogZapisZaznam(1, "Chyba funkce fotografování tachometru!" + System.Environment.NewLine + ex.Message);
			}

		}
		#endregion

		void AddShortcut()
		{
			try
			{
				// ShortcutManager exists from API 25 (NMr1); older devices skip straight to the
				// legacy broadcast below.
				if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.NMr1)
				{
                    Funkce.ShowToast("Vytvářím ikonu na domovské obrazovce (nový způsob).", false);
                    Android.Content.PM.ShortcutManager shortcutManager = (Android.Content.PM.ShortcutManager)this.GetSystemService(Android.Content.Context.ShortcutService);
					if (shortcutManager != null)
					{
						Intent shortcutIntent = new Intent(Android.App.Application.Context, typeof(MainActivity));
						shortcutIntent.SetAction(Android.Content.Intent.ActionView);
						shortcutIntent.AddCategory("android.intent.category.LAUNCHER");
																									
						// The fixed id "spedice-ridic" makes repeated calls refer to the same
						// shortcut rather than create new ones.
						ShortcutInfo shortcut1 = new ShortcutInfo.Builder(Android.App.Application.Context, "spedice-ridic").SetShortLabel("Spedice řidič").
						SetLongLabel("Spedice řidič").
					   SetIcon(Icon.CreateWithResource(Android.App.Application.Context, Resource.Drawable.spedice_oble_ridic)).
					  SetIntent(shortcutIntent).Build();							

						ShortcutManager shortcutManager2 = (ShortcutManager)this.GetSystemService(Context.ShortcutService);
						if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.O)
						{
							// Pinning needs API 26 and launcher support; otherwise the shortcut is
							// only registered as a dynamic shortcut of the app.
							if (shortcutManager2.IsRequestPinShortcutSupported)
							{
								shortcutManager2.RequestPinShortcut(shortcut1, null);
							}
							else
							{
								// Create a list of existing shortcuts.
								var dynamicShortcuts = new List<ShortcutInfo> { shortcut1 };
								// Assign shortcut(s) to the app.
								shortcutManager2.SetDynamicShortcuts(dynamicShortcuts);
							}
						}
						else
						{
							// Create a list of existing shortcuts.
							var dynamicShortcuts = new List<ShortcutInfo> { shortcut1 };
							// Assign shortcut(s) to the app.
							shortcutManager2.SetDynamicShortcuts(dynamicShortcuts);
						}							

					}
				}
			}
			catch (Exception ex)
			{
				// The error toast appears only when ZobrazovatToasty is set, while the log entry
				// is always written.
				if(GlobalVars.ZobrazovatToasty) Funkce.ShowToast("Chyba vytvoření zástupce programu na domovské obrazovce (nový způsob)!" + System.Environment.NewLine + ex.Message, false);
				Funkce.ErrorLogZapisZaznam(1, "Chyba vytvoření zástupce programu na domovské obrazovce (nový způsob)!" + System.Environment.NewLine + ex.Message);
			}


			// This block runs even when the first one succeeded, so on newer devices both requests
			// may be made.
			try
			{
				Funkce.ShowToast("Vytvářím ikonu na domovské obrazovce (starý způsob).", false);

				// Unlike the first block, this shortcut launches SplashScreen with ActionMain.
				Intent shortcutIntent = new Intent(Android.App.Application.Context, typeof(SplashScreen));
				shortcutIntent.SetAction(Android.Content.Intent.ActionMain);

				Android.Content.Intent.ShortcutIconResource icon = Android.Content.Intent.ShortcutIconResource.FromContext(this, Resource.Drawable.spedice_oble_ridic);

				Intent addIntent = new Intent();// in short, create an Intent
				addIntent.PutExtra(Intent.ExtraShortcutIntent, shortcutIntent); // next, put the Intent on the Intent :)
				addIntent.PutExtra(Intent.ExtraShortcutName, "Spedice řidič"); // attach the shortcut name
				addIntent.PutExtra(Intent.ExtraShortcutIconResource, icon); // attach the shortcut icon
				// Launchers that accept the legacy install broadcast read the nested intent, name
				// and icon extras set above.
				addIntent.SetAction("com.android.launcher.action.INSTALL_SHORTCUT");

				Android.App.Application.Context.SendBroadcast(addIntent);
			}
			catch (Exception ex)
			{
				if (GlobalVars.ZobrazovatToasty)Funkce.ShowToast("Chyba vytvoření zástupce programu na domovské obrazovce (starý způsob)!" + System.Environment.NewLine + ex.Message, false);
				Funkce.ErrorLogZapisZaznam(1, "Chyba vytvoření zástupce programu na domovské obrazovce (starý způsob)!" + System.Environment.NewLine + ex.Message);
			}

		}
	}
}
