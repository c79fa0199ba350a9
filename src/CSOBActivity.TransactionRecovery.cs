using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Spedice
{
	public partial class CSOBActivity : AppCompatActivity
	{
#if false // TypAkceCsob a PlatbaStav platí z CSOBActivity.MenuAndExit.cs
		enum TypAkceCsob
		{
			PlatbaKartou = 1,
			Uzávěrka = 2
		}

		public enum PlatbaStav
		{
			PlatbaKartou = 1,
			OpakovaniPlatby = 2,
			DotazStavuPoslednichPlateb = 3,
			Uspech = 4,
			Cekani = 5,
			Chyba = 0
		}
#endif

		internal void UlozNeprovedenouAkciCsob_PoDotazuStavuTransakceApproved(string vysledek_transakce, int cislo_transakce_dotaz, string shipment_transakce_dotaz, string castka_transakce_dotaz)
		{
			// Uložení informace do lokální DB o úspěšné platbě k zásilce po dotazu na stav poslední transakce - daný stav je APPROVED
			try
			{
				// Nothing is stored unless the result text contains both APPROVED and AUTHCODE;
				// any other result returns without logging or changing the parcel.
				if ((vysledek_transakce ?? "").Contains("APPROVED"))
				{
					if ((vysledek_transakce ?? "").Contains("AUTHCODE"))
					{
						// Získání AUTHCODE z výsledku transakce

						string AUTHCODE = "";

						Funkce.ErrorLogZapisZaznam(3, "CSOB po dotazu na stav poslední transakce č. " + cislo_transakce_dotaz + " zásilky " + shipment_transakce_dotaz + " částka " + castka_transakce_dotaz + " ukládání infa o úspěšné APPROVED platbě kartou CSOB do lokální DB...");

						// A blank parcel number only produces a log entry, because the payment
						// cannot be tied to any parcel record.
						if ((shipment_transakce_dotaz ?? "").Trim() != "")
						{
							// Z datového řetězce výsledku transakce přečti potřebné informace							
							string[] vraceneUdaje = vysledek_transakce.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

							// The result is a '|'-separated list of KEY=VALUE pairs, e.g.
							// "AUTHCODE=123456|TRANSID=42". Pairs without '=' or with an empty
							// side are ignored, and a later AUTHCODE overwrites an earlier one.
							foreach (var s in vraceneUdaje)
							{
								// Rozkóduj dvojici KLÍČ=HODNOTA
								string[] data = s.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

								// Split drops empty entries, so "KEY=" yields one element and is
								// skipped. A value that itself contains '=' keeps only its first
								// part.
								if (data.Count() >= 2)
								{
									if (data[0].Trim() == "AUTHCODE")
									{
										AUTHCODE = data[1].Trim();
									}
									else if (data[0].Trim() == "TRANSID")
									{
										string transid_transakce_vraceny = data[1].Trim();

										// Vraceny string prevest na int
										int transid_transakce_vraceny_cislo;
										int.TryParse(transid_transakce_vraceny, out transid_transakce_vraceny_cislo);
										// A TRANSID that differs from the queried number is only
										// logged; the approval is still stored. A TRANSID that is
										// missing, zero or not a number is not compared at all.
										if (transid_transakce_vraceny_cislo > 0 && transid_transakce_vraceny_cislo != cislo_transakce_dotaz)
										{
											Funkce.ErrorLogZapisZaznam(3, "CSOB PRŮSER!!! Po dotazu na stav poslední transakce č. " + cislo_transakce_dotaz + " zásilky " + shipment_transakce_dotaz + " částka " + castka_transakce_dotaz + " - není stejné číslo transakce s výsledkem dotazu č. " + transid_transakce_vraceny + "!!!");
										}
									}
								}
							}

							// Test že je známé AUTHCODE
							if ((AUTHCODE ?? "").Trim() != "")
							{
								// Provést uložení neprovedené akce pro server
								int shipment_num = 51;
								// The empty list keeps the Count check below valid if the query is
								// never run.
								List<Zasilka> zasilka_csob = new List<Zasilka>();
								Zasilka z = new Zasilka();

								// Failures in the parcel lookup or update are reported here, but
								// the queued action below is still inserted, so the server record
								// does not depend on the local flag.
								try
								{
									// Zkontroluj jestli jde o svoz - pak akce 50
									if (GlobalVars.CollisionLock == null)
									{
										// This lazy creation is not synchronized, so two threads
										// arriving together could each create a separate lock
										// object.
										GlobalVars.CollisionLock = new Object();
									}

									long shipment_num_pro_kontrolu_int64;
									// A parcel number that is not a whole number above zero skips
									// the lookup; the action is still queued as 51 with the raw
									// text as the parcel number.
									long.TryParse((shipment_transakce_dotaz ?? ""), out shipment_num_pro_kontrolu_int64);
									if (shipment_num_pro_kontrolu_int64 > 0)
									{
										lock (GlobalVars.CollisionLock)
										{
											// Only the first row of the current transport with
											// this parcel number is used.
											zasilka_csob = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where TransportID=? and Shipment_num=?", GlobalVars.Aktualni_soupiska_TransportID, shipment_num_pro_kontrolu_int64);
										}

										if (zasilka_csob.Count > 0)
										{
											// Action 50 is used for a parcel marked "S" (per the
											// comment above, a pickup); every other parcel, or no
											// matching row, keeps 51.
											if (zasilka_csob[0].Svoz_rozvoz.Trim() == "S")
											{
												shipment_num = 50;
											}

											try
											{
												// This flag drives the card-payment icon on the
												// parcel. If saving it fails, the driver is told to
												// contact dispatch because the card-payment total
												// will not match.
												zasilka_csob[0].Platba_kartou_csob = true;
												lock (GlobalVars.CollisionLock)
												{
													GlobalVars.Databaze.Update(zasilka_csob[0]);
												}
												Funkce.ErrorLogZapisZaznam(0, "K zásilce " + shipment_transakce_dotaz + " do lokální DB uložena informace o úspěšné platbě kartou ČSOB (ikonka) - po dotazu na stav poslední transakce...");
											}
											catch (Exception ex)
											{
												// The method can run off the UI thread, so dialogs
												// are shown through RunOnUiThread.
												this.RunOnUiThread(() =>
												{
													new AlertDialog.Builder(this).SetTitle("ZÁVAŽNÁ CHYBA ČSOB!").SetMessage("Chyba při ukládání informace o platbě kartou k zásilce po následném dotazu stavu platby! INFORMUJTE DISPEČINK O CHYBĚ - nebude sedět součet plateb kartou!" + Environment.NewLine + ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
													{
													}).SetCancelable(false).Show();
												});
												Funkce.ErrorLogZapisZaznam(2, "Chyba při ukládání informace o platbě kartou k zásilce - po dotazu stavu poslední transakce! INFORMUJTE DISPEČINK O CHYBĚ - nebude sedět součet plateb kartou!" + Environment.NewLine + ex.Message);
											}
										}
									}
									else
									{
										Funkce.ErrorLogZapisZaznam(1, "Chyba při ukládání informace o platbě kartou k zásilce - po dotazu stavu poslední transakce - shipment " + shipment_transakce_dotaz + " není číslo!");
									}
								}
								catch (Exception ex)
								{
									// Inside an instance method this is never null, so the toast
									// branch is not reached.
									if (this != null)
									{
										this.RunOnUiThread(() =>
										{
											new AlertDialog.Builder(this).SetTitle("ZÁVAŽNÁ CHYBA ČSOB!").SetMessage("Chyba při ukládání akce platby kartou zásilky po následném dotazu stavu poslední transakce pro odeslání na WWW! INFORMUJTE DISPEČINK O CHYBĚ - nedošlo k přenosu do Spedice a nebude sedět součet plateb kartou!" + Environment.NewLine + ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
											{
											}).SetCancelable(false).Show();
										});
									}
									else
									{
										Funkce.ShowToast("ZÁVAŽNÁ CHYBA ČSOB!" + Environment.NewLine + "Chyba při ukládání akce platby zásilky po následném dotazu stavu poslední transakce pro odeslání na WWW! INFORMUJTE DISPEČINK O CHYBĚ - nedošlo k přenosu do Spedice a nebude sedět součet plateb kartou!", false);
									}
									Funkce.ErrorLogZapisZaznam(1, "Chyba CSOB při ukládání akce platby kartou po následném dotazu stavu poslední transakce k zásilce " + shipment_transakce_dotaz + " pro odeslání na WWW! INFORMUJTE DISPEČINK O CHYBĚ - nedošlo k přenosu do Spedice a nebude sedět součet plateb kartou!" + Environment.NewLine + ex.Message);
								}

								// With a live fix, speed is converted from m/s to km/h, e.g. 10
								// m/s × 3.6 = 36 km/h. Without one, the last stored coordinates
								// are used and distance, accuracy, altitude and speed are sent as
								// 0.
								if (GlobalVars.GpsCurrentLocation != null)
								{
									Funkce.Insert_neprovedene_akce(
										GlobalVars.Aktualni_soupiska_TransportID,
										GlobalVars.Stredisko_velralor ?? "",
										shipment_num,
										GlobalVars.Aktualni_soupiska_text ?? "",
										shipment_transakce_dotaz ?? "",
										GlobalVars.RokAktualni,
										GlobalVars.PobockaAktualni,
										GlobalVars.GpsCurrentLocation.Longitude,
										GlobalVars.GpsCurrentLocation.Latitude,
										GlobalVars.GpsVzdalenostKmCelkem,
										(int)GlobalVars.GpsCurrentLocation.Accuracy,
										(int)GlobalVars.GpsCurrentLocation.Altitude,
										(float)((GlobalVars.GpsCurrentLocation.Speed) * 3.6), null, AUTHCODE ?? "");
									Funkce.ErrorLogZapisZaznam(0, "K zásilce " + shipment_transakce_dotaz + " uložena NEPROVEDENÁ AKCE o úspěšné platbě kartou ČSOB - po dotazu na stav poslední transakce...");
								}
								else
								{
									Funkce.Insert_neprovedene_akce(
										GlobalVars.Aktualni_soupiska_TransportID,
										GlobalVars.Stredisko_velralor ?? "",
										shipment_num,
										GlobalVars.Aktualni_soupiska_text ?? "",
										shipment_transakce_dotaz ?? "",
										GlobalVars.RokAktualni,
										GlobalVars.PobockaAktualni,
										GlobalVars.GPS_location_posledni_longitude,
										GlobalVars.GPS_location_posledni_latitude,
										0, 0, 0, 0, null, AUTHCODE ?? "");
									Funkce.ErrorLogZapisZaznam(3, "K zásilce " + shipment_transakce_dotaz + " uložena NEPROVEDENÁ AKCE o úspěšné platbě kartou ČSOB - po dotazu na stav poslední transakce - GPS ÚDAJE = NULL!");
								}
							}
							else
							{
								Funkce.ErrorLogZapisZaznam(3, "CHYBA CSOB - Není známo AUTHCODE k zásilce " + (shipment_transakce_dotaz ?? "") + " pro uložení infa do lokální DB o úspěšné platbě kartou ČSOB - po dotazu na stav poslední transakce...");
							}
						}
						else
						{
							Funkce.ErrorLogZapisZaznam(3, "CSOB po dotazu na stav poslední transakce není známo číslo zásilky pro ukládání infa o úspěšné platbě kartou!" + Environment.NewLine + "Stav: " + vysledek_transakce);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Besides showing the error, the pay button is enabled again so the driver can
				// retry.
				this.RunOnUiThread(() =>
				{
					new AlertDialog.Builder(this).SetTitle("Chyba uložení stavu poslední transakce!").SetMessage(ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
					{
					}).SetCancelable(false).Show();
				});
				Funkce.ErrorLogZapisZaznam(1, "CSOB chyba uložení stavu poslední transakce pro odeslání k zásilce " + shipment_transakce_dotaz + "!" + Environment.NewLine + ex.Message);
				this.RunOnUiThread(() =>
				{
					button_zaplatit.Enabled = true;
				});
			}
		}

		/// <summary>
		/// Moves the saved unfinished-transaction data into the posledniTransakce fields and clears
		/// the stored values, so each saved transaction is loaded only once. A stored number of 0
		/// or less leaves the fields unchanged.
		/// </summary>
		internal void CSOB_nactiUdaje_NedokonceneTransakce()
		{
			// načtení uložených parametrů
			try
			{
				int cislo_transakce_csob_int = Funkce.Shared_preferences_int_nacist("cislo_transakce_csob", 0, Android.App.Application.Context);

				if (cislo_transakce_csob_int > 0)
				{
					posledniTransakce_Cislo = cislo_transakce_csob_int;
					posledniTransakce_Shipment = Funkce.Shared_preferences_string_nacist("shipment_transakce_csob", "", Android.App.Application.Context);
					posledniTransakce_Castka = Funkce.Shared_preferences_string_nacist("castka_transakce_csob", "", Android.App.Application.Context);

					// Úklid uložených hodnot
					Funkce.Shared_preferences_int_ulozit("cislo_transakce_csob", 0, Android.App.Application.Context);
					Funkce.Shared_preferences_string_ulozit("shipment_transakce_csob", "", Android.App.Application.Context);
					Funkce.Shared_preferences_string_ulozit("castka_transakce_csob", "", Android.App.Application.Context);
				}
			}
			catch (Exception ex)
			{
				Funkce.ShowToast("Chyba načtení údajů o nedokončené transakci!" + Environment.NewLine + ex.Message, false);
				Funkce.ErrorLogZapisZaznam(1, "Chyba načtení údajů o nedokončené transakci!" + Environment.NewLine + ex.Message);
			}
		}

		/// <summary>
		/// Asks the terminal service to repeat the last transaction. When that succeeds, the driver
		/// is told to cancel it on the terminal, and the new payment starts after they confirm.
		/// </summary>
		internal void CSOB_opakovat_posledni_transakci()
		{
			try
			{
				// A call left over from an older instance of this screen is ignored, so it cannot
				// drive the terminal for the current one.
				if (idCSOBActivityRandom_local != GlobalVars.idCSOBActivityRandom_global)
				{
					Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - CSOB_opakovat_posledni_transakci");
					return;
				}

				// This stays true only when the terminal is not connected, so the last-payment
				// query can be retried once it becomes available.
				CSOB_dotazatSeNa_posledniPlatbu_poAvaillable = true;
				CSOB_zahajit_NovouPlatbu_poAvaillable = false;

				if (csobServiceConnection?.SluzbaCSOB != null && CSOB_status_terminalu_pripojeno())
				{
					CSOB_dotazatSeNa_posledniPlatbu_poAvaillable = false;

					// A closing cannot run while a transaction is unfinished. The action type is
					// switched to card payment and the driver is told to run the closing again
					// later.
					if (typ_akce_csob == TypAkceCsob.Uzávěrka)
					{
						typ_akce_csob = TypAkceCsob.PlatbaKartou;
						this.RunOnUiThread(() =>
						{
							new AlertDialog.Builder(this).SetTitle("NEDOKONČENÁ TRANAKCE").SetMessage("Není možné provést uzávěrku - v terminálu je nedokončená transakce, kterou je potřeba dokončit... poté uzavřete okno a vyvolejte uzávěrku znova.").SetPositiveButton("OK", (senderAlert, args) =>
							{
							}).SetCancelable(false).Show();
						});
					}

					// Loaded before CallRLM starts, so the background task's log entry and dialog
					// can show the previous parcel number.
					CSOB_nactiUdaje_NedokonceneTransakce();

					System.Threading.Tasks.Task task = Task.Run(() =>
					{
						// Result codes: 0 is success, -1 means the service is not logged in, -3
						// means the terminal is busy. Any other value is only logged.
						int opakovani_transakce = csobServiceConnection.SluzbaCSOB.CallRLM(Application.PackageName);

						Funkce.ErrorLogZapisZaznam(0, "CSOB opakování transakce zásilky " + posledniTransakce_Shipment + ": " + opakovani_transakce.ToString());

						if (opakovani_transakce == 0)
						{
							if (GlobalVars.ZobrazovatToasty)
							{
								Funkce.ShowToast("Opakování poslední transakce - úspěšné zjištění stavu...", false);
							}

							Funkce.ErrorLogZapisZaznam(0, "Opakování poslední transakce úspěšné - opakovani_transakce == 0");

							// The flag prevents duplicate dialogs when success is reported more
							// than once. The dialog appears only if a saved transaction number was
							// loaded.
							if (!zobrazena_hlaska_opakovani_posledni_transakce && posledniTransakce_Cislo > 0)
							{
								zobrazena_hlaska_opakovani_posledni_transakce = true;
								this.RunOnUiThread(() =>
								{
									progressBar_stahovani.Visibility = ViewStates.Gone;
									progressBar_csob.Visibility = ViewStates.Visible;
									textView_progressbar_info.Text = "NA TERMINÁLU ZRUŠ červeným tlačítkem poslední nedokončenou transakci vyžádanou terminálem!";
									textView_progressbar_info.SetTextColor(Android.Graphics.Color.Orange);
									textView_progressbar_info.Visibility = ViewStates.Visible;
									editText_varsy.Visibility = ViewStates.Gone;
									textView_varsy.Visibility = ViewStates.Gone;
									editText_castka.Visibility = ViewStates.Gone;
									textView_castka.Visibility = ViewStates.Gone;
									button_zaplatit.Text = "NA TERMINÁLU ZRUŠ ČERVENÝM TLAČÍTKEM!";

									string hlaska_postaveni_nove_platby = "JAKO PRVNÍ NA TERMINÁLU ZRUŠ červeným tlačítkem poslední NEDOKONČENOU TRANSAKCI, POKUD SI JI TERMINÁL VYŽÁDAL!";
									if (posledniTransakce_Shipment != "")
									{
										hlaska_postaveni_nove_platby = "JAKO PRVNÍ NA TERMINÁLU ZRUŠ červeným tlačítkem poslední NEDOKONČENOU TRANSAKCI zásilky " + posledniTransakce_Shipment + ", POKUD SI JI TERMINÁL VYŽÁDAL!" + Environment.NewLine + "JEDNÁ SE O PŘEDCHOZÍ PLATBU!";
									}

									if ((shipment_num_string ?? "") != "")
									{
										hlaska_postaveni_nove_platby = hlaska_postaveni_nove_platby + Environment.NewLine + "Poté bude provedena platba k aktuální zásilce " + shipment_num_string + ".";
									}

									new AlertDialog.Builder(this).SetTitle("ZRUŠ OPAKOVÁNÍ TRANSAKCE!").SetMessage(hlaska_postaveni_nove_platby).SetPositiveButton("OK", (senderAlert, args) =>
									{
										zobrazena_hlaska_opakovani_posledni_transakce = false;
										// The flag is reset before starting the new payment so a
										// later repeat can show the dialog again.
										CSOB_zahajit_novu_platbu_po_zrusenem_opakovani_transakce();
									}).SetCancelable(false).Show();
								});
							}
						}
						else if (opakovani_transakce == -1)
						{
							// služba není přihlášena
							platba_stav = PlatbaStav.Chyba;
							this.RunOnUiThread(() =>
							{
								new AlertDialog.Builder(this).SetTitle("Chyba opakování transakce").SetMessage("Služba ČSOB není přihlášena, prosím zkontrolujte stav terminálu..." + System.Environment.NewLine + "Bude proveden pokus o opětovné připojení k terminálu...").SetPositiveButton("OK", (senderAlert, args) =>
								{
									// On OK the whole method runs again, which retries the
									// connection. This can repeat for as long as the service stays
									// logged out.
									CSOB_opakovat_posledni_transakci();
								}).SetCancelable(false).Show();
							});

							Funkce.ErrorLogZapisZaznam(1, "Chyba opakování transakce! Služba ČSOB není přihlášena. opakovani_transakce == -1");
						}
						else if (opakovani_transakce == -3)
						{
							// Terminál je zaneprázdněn
							Funkce.ErrorLogZapisZaznam(3, "Opakování poslední transakce CSOB bez výsledku, terminál je zaneprázdněn... opakovani_transakce == -3");
						}
						else
						{
							Funkce.ErrorLogZapisZaznam(3, "Opakování poslední transakce CSOB s neznámým výsledkem - opakovani_transakce == " + opakovani_transakce);
						}
					});

					task.ContinueWith(t =>
					{
						string chyba_opakovani = t.Exception?.GetBaseException()?.Message ?? "";
						Funkce.ErrorLogZapisZaznam(1, "Chyba opakování poslední transakce!" + System.Environment.NewLine + chyba_opakovani);
						this.RunOnUiThread(() =>
						{
							new AlertDialog.Builder(this).SetTitle("Chyba opakování transakce").SetMessage("Chyba opakování poslední transakce!" + System.Environment.NewLine + chyba_opakovani).SetPositiveButton("OK", (senderAlert, args) =>
							{
							}).SetCancelable(false).Show();
						});
					}, TaskContinuationOptions.OnlyOnFaulted);

					// This runs right after Task.Run is queued, without waiting for CallRLM, so
					// the cancel prompt appears immediately.
					this.RunOnUiThread(() =>
					{
						progressBar_stahovani.Visibility = ViewStates.Gone;
						progressBar_csob.Visibility = ViewStates.Visible;
						textView_progressbar_info.Text = "NA TERMINÁLU ZRUŠ červeným tlačítkem poslední nedokončenou transakci vyžádanou terminálem!";
						textView_progressbar_info.SetTextColor(Android.Graphics.Color.Orange);
						textView_progressbar_info.Visibility = ViewStates.Visible;
						editText_varsy.Visibility = ViewStates.Gone;
						textView_varsy.Visibility = ViewStates.Gone;
						editText_castka.Visibility = ViewStates.Gone;
						textView_castka.Visibility = ViewStates.Gone;
						button_zaplatit.Text = "NA TERMINÁLU ZRUŠ ČERVENÝM TLAČÍTKEM!";
					});
				}
				else
				{
					Funkce.ErrorLogZapisZaznam(0, "CSOB opakování transakce - terminál není připojen!");

					this.RunOnUiThread(() =>
					{
						textView_status_terminal_csob.Text = "NENÍ PŘIPOJEN!";
						textView_status_terminal_csob.SetTextColor(Android.Graphics.Color.Red);
						button_zaplatit.Text = "Čekání na terminál";
						button_zaplatit.Enabled = false;
					});

					// The return value is not used. The call is kept because the timer check below
					// reads status_terminalu_csob.
					bool stav_CSOB = CSOB_status_terminalu_pripojeno();

					// Every 20 s the timer attempts a reconnect, but only when the terminal
					// reports not logged in or status 0.
					if (status_terminalu_csob == GlobalVars.TerminalState.NOT_LOGGED_IN || status_terminalu_csob == GlobalVars.TerminalState.UNAVAILABLE)
					{
						TimerCsob_TerminalPripojeni.Interval = 20000;
						TimerCsob_TerminalPripojeni.Enabled = true;
					}
				}
			}
			catch (Exception ex)
			{
				Funkce.ShowToast("Chyba opakování poslední transakce!" + System.Environment.NewLine + ex.Message, false);
				Funkce.ErrorLogZapisZaznam(1, "Chyba opakování poslední transakce!" + System.Environment.NewLine + ex.Message);
			}
		}

		/// <summary>
		/// Clears the previous transaction data and asks the driver to confirm the new payment. The
		/// one-way flag lets this run only once per instance, even if it is triggered repeatedly.
		/// </summary>
		internal void CSOB_zahajit_novu_platbu_po_zrusenem_opakovani_transakce()
		{
			try
			{
				if (idCSOBActivityRandom_local != GlobalVars.idCSOBActivityRandom_global)
				{
					Funkce.ErrorLogZapisZaznam(1, "ID aktivity ČSOB <> poslední spuštěné ID aktivity - CSOB_zahajit_novu_platbu_po_zrusenem_opakovani_transakce");
					return;
				}

				if (!zahajena_nova_platba_po_zrusenem_opakovani_transakce)
				{
					zahajena_nova_platba_po_zrusenem_opakovani_transakce = true;
					posledniTransakce_Cislo = 0;
					posledniTransakce_Shipment = "";
					posledniTransakce_Castka = "";

					// Nastartovat platbu znovu od začátku
					this.RunOnUiThread(() =>
					{
						new AlertDialog.Builder(this).SetTitle("ZAHÁJENÍ PLATBY").SetMessage("Bude zahájena platba k zásilce číslo " + shipment_num_string + " na částku " + castka_platby_kartou).SetPositiveButton("OK", (senderAlert, args) =>
						{
							CSOB_proved_platbu();
						}).SetNegativeButton("ZRUŠIT A ZAVŘÍT", (senderAlert, args) =>
						{
							// Declining the dialog goes to the close-screen prompt instead of
							// leaving the payment half started.
							Konec_CsobActivity_dotaz();
						}).SetCancelable(false).Show();
					});
				}
			}
			catch (Exception ex)
			{
				Funkce.ShowToast("Chyba zahájení platby po opakování poslední transakce!" + System.Environment.NewLine + ex.Message, false);
				Funkce.ErrorLogZapisZaznam(1, "Chyba zahájení platby po opakování poslední transakce!" + System.Environment.NewLine + ex.Message);
			}
		}
	}
}
