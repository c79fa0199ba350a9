/*
 * Handles the driver side of MainActivity: the login result, choosing the current soupiska, the
 * exit dialog, starting and stopping the SluzbaKontrolaSpedice service, and the Android lifecycle
 * callbacks. State moves through GlobalVars (program mode, soupiska fields, centre, Zebra flags,
 * AplikaceJeVPozadi, Context_main_activity) and through activity fields such as ukoncuji_program,
 * the SMS receivers and the wake locks. The Zebra scanner is stopped in OnPause and restarted in
 * OnResume only while GlobalVars.ZebraSkennerChciInicializovat is true. A successful login clears
 * that flag, and only a soupiska chosen in FragmentSoupiskaNastavit sets it again. OnDestroy sets
 * ukoncuji_program, after which OnRestart, OnStart and OnResume skip all their work.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Symbol.XamarinEMDK;
using Symbol.XamarinEMDK.Barcode;
using ZXing.Mobile;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Xamarin.Essentials;


namespace Spedice
{
    public partial class MainActivity : FragmentActivity
    {
        /// <summary>
        /// Handles the result of the login dialog in three branches. The success test reads
        /// GlobalVars.PrihlaseniRidiceOK, not the event arguments; e is used only to spot the
        /// special credential pair. Any other result clears the soupiska and the shipment lists.
        /// The outer catch logs at level 1 and shows a toast, so no exception reaches the dialog
        /// that raised the event.
        /// </summary>
        private void FragmentDialog_PrihlaseniRidicSpedice_Hotovo(object sender, OnPrihlaseniEventArgs e)
        {
            try
            {
                if (GlobalVars.PrihlaseniRidiceOK)
                {
                    // Switches the screen to driver mode by hiding the history, goods-change and
                    // photo controls and showing the shipment header and list. The same block is
                    // repeated in FragmentDialog_SoupiskaNastaveni_Hotovo, so a change to the
                    // driver layout must be made in both places.
                    GlobalVars.Mod_programu_spedice = GlobalVars.ModProgramu.Ridic;
                    layout_buttony_historie.Visibility = ViewStates.Gone;
                    layout_buttony_zmena_zbozi_bez_soupisky.Visibility = ViewStates.Gone;
                    layout_buttony_foceni_bez_soupisky.Visibility = ViewStates.Gone;
                    button_foceni_bez_soupisky_odeslat_strediska_fofru.Visibility = ViewStates.Gone;
                    button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru.Visibility = ViewStates.Gone;
                    editText_foceni_log.Visibility = ViewStates.Gone;
                    layout_main_hlavicka_shipmentu.Visibility = ViewStates.Visible;
                    listViewZasilky.Visibility = ViewStates.Visible;
                    etxtCarovyKod_Zasilka_JmenoFirmy.Hint = "filtruj číslo zásilky / firmu     ";

                    // The toast and the level 3 log entry on the next line carry the same name,
                    // surname and Stredisko_fofr text.
                    Toast.MakeText(this, "Přihlášení úspěšné: " + GlobalVars.JmenoRidic + " " + GlobalVars.PrijmeniRidic + System.Environment.NewLine + " Středisko " + GlobalVars.Stredisko_fofr, ToastLength.Long).Show();
                    Funkce.ErrorLogZapisZaznam(3, "Přihlášení řidiče: " + GlobalVars.JmenoRidic + " " + GlobalVars.PrijmeniRidic + System.Environment.NewLine + " Středisko " + GlobalVars.Stredisko_fofr + ".");

                    // The toolbar title is changed only when a centre is known; with an empty
                    // Stredisko_fofr it keeps its previous title.
                    if (GlobalVars.Stredisko_fofr != "")
                    {
                        toolbarHlavniMenu.Title = "Spedice řidič " + GlobalVars.Stredisko_fofr;
                    }

                    // Backfills ErrorLog rows written during the last hour that have
                    // IdGlobalRidice 0. Each row gets the driver id, but Stredisko_velralor and
                    // VerzeCislo are filled only when empty or zero. For example, a row logged 40
                    // minutes ago with VerzeCislo 0 receives both the driver id and
                    // GlobalVars.VerzeCislo, while a row from two hours ago is left as it is.
                    try
                    {
                        List<ErrorLog> listErLg = new List<ErrorLog>();
                        // GlobalVars.CollisionLock guards the shared GlobalVars.Databaze
                        // connection. The query and each Update take the lock separately, so other
                        // threads may write between two row updates.
                        lock (GlobalVars.CollisionLock)
                        {
                            listErLg = GlobalVars.Databaze.Query<ErrorLog>("Select * From ErrorLog where  Datum_p>=? and IdGlobalRidice=0", DateTime.Now.AddHours(-1));
                        }

                        foreach (var item in listErLg)
                        {
                            item.IdGlobalRidice = GlobalVars.IdGlobalRidice;
                            // Null and empty are treated alike, so a null centre is also filled
                            // in.
                            if ((item.Stredisko_velralor == null ? "":item.Stredisko_velralor) == "")
                            {
                                item.Stredisko_velralor = GlobalVars.Stredisko_fofr;
                            }
                            if (item.VerzeCislo == 0)
                            {
                                item.VerzeCislo = GlobalVars.VerzeCislo;
                            }
                            lock (GlobalVars.CollisionLock)
                            {
                                GlobalVars.Databaze.Update(item);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed backfill is only logged; the rest of the login still runs.
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA update ID řidiče global a střediska fofru u neyvplněných záznamů v ErrorLog po přihlášení řidiče!" + System.Environment.NewLine + ex.Message);
                    }
                    // The logout menu item shows the driver's surname when one is set, and
                    // otherwise offers login. Because of Trim, a surname made only of spaces
                    // counts as empty.
                    var menu = toolbarHlavniMenu.Menu;
                    var menuItem = menu.FindItem(Resource.Id.menu_log_odhlaseni_ridice);
                    if (GlobalVars.PrijmeniRidic.Trim() != "")
                    {
                        menuItem.SetTitle("Odhlásit (" + GlobalVars.PrijmeniRidic + ")");
                    }
                    else
                    {
                        menuItem.SetTitle("Přihlášení řidiče");
                    }

                    //request soupisky
                    if (GlobalVars.RokAktualni > 0 && GlobalVars.Aktualni_soupiska_TransportID > 0 && GlobalVars.Aktualni_soupiska_PD != "" && GlobalVars.Aktualni_soupiska_mesic > 0 && GlobalVars.Aktualni_soupiska_cislo > 0 && GlobalVars.Stredisko_fofr != "")
                    {
                        // The stored soupiska is loaded only when year, TransportID, PD, month,
                        // number and centre are all set. If any of them is zero or empty, the
                        // picker dialog opens instead.
                        try
                        {
                            NahrajXmlDataSoupisky();
                        }
                        catch (Exception ex)
                        {
                            // A load failure is shown in a dialog with a single OK button that
                            // does nothing more, and is logged at level 1. The finally block below
                            // still runs.
                            new Android.App.AlertDialog.Builder(this)
                                        .SetTitle("CHYBA")
                                        .SetMessage("Nepodařilo se nahrát data soupisky!!!" + ex.Message)
                                        .SetPositiveButton("OK", (senderAlert, args) => {

                                        })
                                        .Show();

                            Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se nahrát data soupisky: " + ex.Message);
                        }
                        finally
                        {
                            // Runs with an empty string whether the load succeeded or threw.
                            ToolbarHlavniMenu_subtitle_nastavit("");
                        }

                    }
                    else
                    {
                        SoupiskaNastavitAktualni_dialogFragment();
                    }

                    // Runs after either soupiska branch. The argument false here contrasts with
                    // true in the special-credential branch below.
                    NovaVerzeProgramuDetekce(false); //jen vyvolání stáhnutí zpráv o programu včetně detekce nové verze programu

                    //ukončit zebra skener pro případnou změnu aktuální soupisky
                    if (GlobalVars.Zarizeni_je_zebra && GlobalVars.ZebraSkennerAktivni && zebra_sken_trida != null)
                    {
                        // The scanner is stopped and the flag cleared so that OnResume will not
                        // restart it. Only FragmentDialog_SoupiskaNastaveni_Hotovo sets the flag
                        // back to true.
                        zebra_sken_trida.Zebra_DeinitScanner();
                    }
                    GlobalVars.ZebraSkennerChciInicializovat = false;
                }
                else if (e.UserName == "STAHNOUT VERZI PROGRAMU" && e.Password == "STAHNOUT VERZI PROGRAMU")
                {
                    // Both fields must match the literal text exactly, including case, and this
                    // branch runs only when the login flag is false. No driver mode is entered and
                    // nothing is cleared.
                    NovaVerzeProgramuDetekce(true);
                }
                else
                {
                    Toast.MakeText(this, "Přihlášení nebylo úspěšné!", ToastLength.Long).Show();

                    // Failed login: zeroes the soupiska variables, calls
                    // Funkce.OdhlasitUzivatele_VymazatSharedPreferences, then empties both
                    // shipment lists.
                    Soupiska_nastav_do_promennych(0, "", 0, 0, false);

                    Funkce.OdhlasitUzivatele_VymazatSharedPreferences();

                    zasilkyListAktualni.Clear();
                    zasilkyZboziListAktualni.Clear();
                    // Tells the list view attached to zasilkaAdapter to redraw after the clear, so
                    // rows already on screen are not left showing.
                    zasilkaAdapter.NotifyDataSetChanged();
                }

            }
            catch (Exception ex)
            {
                // Catches anything thrown in the three branches, including the menu update and the
                // version check.
                Funkce.ErrorLogZapisZaznam(1, "CHYBA přihlášení řidiče dialog fragment hotovo: " + ex.Message);
                Funkce.ShowToast("CHYBA přihlášení řidiče dialog fragment hotovo!" + System.Environment.NewLine + ex.Message, false);
            }

        }


        /// <summary>
        /// Shows FragmentSoupiskaNastavit as a dialog through a support fragment transaction and
        /// subscribes FragmentDialog_SoupiskaNastaveni_Hotovo to its OnSoupiskaNastaveniHotovo
        /// event. Show only commits the transaction, so subscribing right after it still comes
        /// before any choice the user can make.
        /// </summary>
        private void SoupiskaNastavitAktualni_dialogFragment()
        {
            try
            {
                Android.Support.V4.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                FragmentSoupiskaNastavit fragment = new FragmentSoupiskaNastavit();
                fragment.Show(transaction, "Volba aktuální soupisky");
                fragment.OnSoupiskaNastaveniHotovo += FragmentDialog_SoupiskaNastaveni_Hotovo;

                //ukončit zebra skener pro případnou změnu aktuální soupisky
                if (GlobalVars.Zarizeni_je_zebra && GlobalVars.ZebraSkennerAktivni && zebra_sken_trida != null)
                {
                    // Same stop as after login: the scanner stays off while the picker is open,
                    // and OnResume will not restart it until a soupiska is chosen.
                    zebra_sken_trida.Zebra_DeinitScanner();
                }
                GlobalVars.ZebraSkennerChciInicializovat = false;
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba SoupiskaNastavitAktualni_dialogFragment!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba SoupiskaNastavitAktualni_dialogFragment!" + System.Environment.NewLine + ex.Message);
            }
        }



        /// <summary>
        /// Applies the soupiska chosen in the picker. It restores the driver layout, resets the
        /// soupiska variables and then copies PD, month and number from e. TransportID is not
        /// copied from e, and unlike the login path the load condition below does not test it.
        /// </summary>
        private void FragmentDialog_SoupiskaNastaveni_Hotovo(object sender, OnSoupiskaNastaveniEventArgs e)
        {
            try
            {
                GlobalVars.Mod_programu_spedice = GlobalVars.ModProgramu.Ridic;
                layout_buttony_historie.Visibility = ViewStates.Gone;
                layout_buttony_zmena_zbozi_bez_soupisky.Visibility = ViewStates.Gone;
                layout_buttony_foceni_bez_soupisky.Visibility = ViewStates.Gone;
                button_foceni_bez_soupisky_odeslat_strediska_fofru.Visibility = ViewStates.Gone;
                button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru.Visibility = ViewStates.Gone;
                editText_foceni_log.Visibility = ViewStates.Gone;
                layout_main_hlavicka_shipmentu.Visibility = ViewStates.Visible;
                listViewZasilky.Visibility = ViewStates.Visible;
                etxtCarovyKod_Zasilka_JmenoFirmy.Hint = "filtruj číslo zásilky / firmu     ";

                // The reset runs before the three assignments, so whatever
                // Soupiska_nastav_do_promennych clears cannot overwrite the chosen values.
                Soupiska_nastav_do_promennych(0, "", 0, 0, false);
                GlobalVars.Aktualni_soupiska_PD = e.SoupiskaPD;
                GlobalVars.Aktualni_soupiska_mesic = e.SoupiskaMesic;
                GlobalVars.Aktualni_soupiska_cislo = e.SoupiskaCislo;

                //request soupisky
                if (GlobalVars.RokAktualni > 0 && GlobalVars.Aktualni_soupiska_PD != "" && GlobalVars.Aktualni_soupiska_mesic > 0 && GlobalVars.Aktualni_soupiska_cislo > 0 && GlobalVars.Stredisko_fofr != "")
                {
                    // Runs only when year, PD, month, number and centre are all set. Otherwise the
                    // chosen values stay in GlobalVars, but nothing is loaded and no message is
                    // shown.
                    NahrajXmlDataSoupisky();
                }

                //při přenastavení soupisky obnovím zebra sken pokud zbemždím opominul znova inicializovat
                if (GlobalVars.Zarizeni_je_zebra && !GlobalVars.ZebraSkennerAktivni && zebra_sken_trida != null)
                {
                    // Unlike OnResume, this starts an inactive scanner without checking
                    // ZebraSkennerChciInicializovat, then sets the flag so later pause and resume
                    // cycles restart it. Example: login clears the flag, the user picks a
                    // soupiska, the scanner starts and the flag becomes true, OnPause stops it,
                    // and OnResume starts it again.
                    zebra_sken_trida.Zebra_InitScanner();
                }
                GlobalVars.ZebraSkennerChciInicializovat = true;

            }
            catch (Exception ex)
            {
                // The try also covers the scanner restart. If NahrajXmlDataSoupisky throws, the
                // restart and the flag assignment are skipped, the flag stays false and OnResume
                // will not start the scanner.
                new Android.App.AlertDialog.Builder(this)
                            .SetTitle("CHYBA")
                            .SetMessage("Nepodařilo se nahrát data soupisky!!!" + ex.Message)
                            .SetPositiveButton("OK", (senderAlert, args) => {

                            })
                            .Show();
                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se nahrát data soupisky: " + ex.Message);
            }
            finally
            {
                // Runs whether the load succeeded or not.
                ToolbarHlavniMenu_subtitle_nastavit("");
            }
        }


        /// <summary>
        /// Exit confirmation with three buttons. Ukončit finishes the app. Zrušit only shows a
        /// toast when GlobalVars.ZobrazovatToasty is true. Odhlaš+Konec also resets the soupiska
        /// variables and calls Funkce.OdhlasitUzivatele_VymazatSharedPreferences before finishing.
        /// </summary>
        protected void Konec_aplikace_dotaz()
        {
            try
            {
                var builder = new Android.App.AlertDialog.Builder(this);

                builder.SetTitle("Ukončit aplikaci?");
                builder.SetMessage("Opravdu chcete ukončit aplikaci?");
                builder.SetPositiveButton("Ukončit", (senderAlert, args) => {
                    // Calls the base implementation, because this class's OnBackPressed override
                    // would only open this dialog again.
                    base.OnBackPressed();
                    Konec_aplikace();
                });
                builder.SetNegativeButton("Zrušit", (senderAlert, args) => {
                    if (GlobalVars.ZobrazovatToasty) { Toast.MakeText(this, "Zrušeno", ToastLength.Short).Show(); }
                });
                builder.SetNeutralButton("Odhlaš+Konec", (senderAlert, args) => {
                    // Same order as Ukončit: base back handling first, then the logout steps, then
                    // Konec_aplikace.
                    base.OnBackPressed();
                    Soupiska_nastav_do_promennych(0, "", 0, 0, false);
                    Funkce.OdhlasitUzivatele_VymazatSharedPreferences();
                    Konec_aplikace();
                });


                // The dialog is not kept in a field, so no code can dismiss it later.
                Dialog dialog = builder.Create();
                dialog.Show();
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba Konec_aplikace_dotaz!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba Konec_aplikace_dotaz!" + System.Environment.NewLine + ex.Message);
            }
        }


        protected void Konec_aplikace()
        {
            try
            {
                // FinishAffinity finishes this activity and the activities below it in the task
                // that share its affinity. The cleanup runs in OnDestroy when the activity is
                // destroyed.
                this.FinishAffinity();
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA UKONČENÍ PROGRAMU SPEDICE!" + System.Environment.NewLine + ex.Message, false);
            }
        }


        /// <summary>
        /// Event handler whose bool argument is ignored, so every raise ends the application.
        /// </summary>
        private void O_Programu_KonecAplikaceMainActivity(object sender, bool e)
        {
            try
            {
                Konec_aplikace();
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba O_Programu_KonecAplikaceMainActivity!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba O_Programu_KonecAplikaceMainActivity!" + System.Environment.NewLine + ex.Message);
            }
        }


        /// <summary>
        /// Starts SluzbaKontrolaSpedice and then binds to it. The Intent and the connection object
        /// are created on the first call and reused later.
        /// </summary>
        private void SluzbaStartBind()
        {
            try
            {
                if (sluzbaKontrolaSpedice == null)
                {
                    sluzbaKontrolaSpedice = new Intent(this, typeof(SluzbaKontrolaSpedice));
                }


                if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    // From API 26 a service started this way must call StartForeground soon after
                    // it starts, or Android stops it. On older versions a plain StartService is
                    // used.
                    Android.App.Application.Context.StartForegroundService(sluzbaKontrolaSpedice);
                }
                else
                {
                    Android.App.Application.Context.StartService(sluzbaKontrolaSpedice);
                }

                // Binding has its own try, so a bind failure is reported separately and the
                // already started service keeps running.
                try
                {
                    if (sluzbaKontrolaSpediceConnection == null)
                    {
                        sluzbaKontrolaSpediceConnection = new SluzbaKontrolaSpediceConnection(this);
                    }
                    // WaivePriority keeps this binding from raising the priority of the service's
                    // hosting process.
                    BindService(sluzbaKontrolaSpedice, sluzbaKontrolaSpediceConnection, Android.Content.Bind.WaivePriority);

                    // BindService returns before the connection callback runs. This line copies
                    // whatever sluzbaKontrolaSpediceConnection.Binder holds at that moment, which
                    // on a first call may not yet be the service's binder.
                    sluzbaKontrolaSpediceBinder = sluzbaKontrolaSpediceConnection.Binder;
                }
                catch (Exception ex)
                {
                    Funkce.ShowToast("Chyba navázání služby!" + System.Environment.NewLine + ex.Message, false);
                    Funkce.ErrorLogZapisZaznam(1, "Chyba navázání služby: " + ex.Message);
                }

            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA SPUŠTĚNÍ SLUŽBY SPEDICE!!! tvorby hlavního formuláře programu!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA SPUŠTĚNÍ SLUŽBY SPEDICE!!! tvorby hlavního formuláře programu!" + System.Environment.NewLine + ex.Message);
            }
        }




        /// <summary>
        /// Unbinds only while sluzbaKontrolaSpedice_isBound is true, then stops the service in a
        /// separate try so a failed unbind does not prevent the stop. OnDestroy calls this only
        /// when stahovani_nove_verze is false.
        /// </summary>
        private void KonecOdpojeniSluzby()
        {
            try
            {
                //Pokud je propojení otevřeno, je nezbytné jej ukončit a odpojit tak aplikaci od služby, ke které je připojena.
                if (sluzbaKontrolaSpedice_isBound)
                {
                    UnbindService(sluzbaKontrolaSpediceConnection);
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Nebylo možné odpojit službu kontroly Spedice!" + System.Environment.NewLine + ex.Message, false);
            }

            try
            {

                //stop service
                Android.App.Application.Context.StopService(sluzbaKontrolaSpedice);


            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Nebylo možné ukončit službu kontroly Spedice!" + System.Environment.NewLine + ex.Message, false);
            }

        }

        /// <summary>
        /// Shows a TAlertDialog raised by Funkce, posted with RunOnUiThread so the event can come
        /// from any thread. An OK button is added only when Typ_ok is empty; otherwise the dialog
        /// has no button.
        /// </summary>
        private void Funkce_AlertDialogMainActivity(object sender, TAlertDialog e)
        {
            try
            {
                RunOnUiThread(() =>
                {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle(e.Hlavicka)
                           .SetMessage(e.Text);
                    if (e.Typ_ok == "")
                    {
                        builder.SetPositiveButton("OK", (senderAlert, args) => {

                        });
                    }
                    builder.Show();
                });
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "CHYBA Funkce_AlertDialogMainActivity: " + ex.Message);
                // When called from a background thread, the try only covers posting the lambda. An
                // exception while building the dialog then happens later on the UI thread and is
                // not caught here.
                RunOnUiThread(() =>
                {
                    Funkce.ShowToast("CHYBA Funkce_AlertDialogMainActivity!" + System.Environment.NewLine + ex.Message, false);
                });
            }
        }


        /// <summary>
        /// The back button never navigates directly; it always opens the exit confirmation.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                Konec_aplikace_dotaz();
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba OnBackPressed!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba OnBackPressed!" + System.Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Does nothing once OnDestroy has set ukoncuji_program. Otherwise it marks the app as in
        /// the foreground and stores this activity in GlobalVars.Context_main_activity only when
        /// that is null, so an activity stored earlier is kept. base.OnRestart sits outside the
        /// try, so it runs even after an error, as Android requires.
        /// </summary>
        protected override void OnRestart()
        {
            try
            {
                if (ukoncuji_program == false)
                {
                    Funkce.ErrorLogZapisZaznam(0, ">> ON RESTART << ");

                    GlobalVars.AplikaceJeVPozadi = false;
                    

                    try
                    {
                        if (GlobalVars.Context_main_activity == null)
                        {
                            GlobalVars.Context_main_activity = this;
                        }
                    }
                    catch (Exception ex)
                    {
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA nastavování kontextu z OnRestart: " + ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba OnRestart!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba OnRestart!" + System.Environment.NewLine + ex.Message);
            }

            base.OnRestart();
        }

        /// <summary>
        /// Same guard, foreground flag and context handling as OnRestart. base.OnStart likewise
        /// runs outside the try.
        /// </summary>
        protected override void OnStart()
        {
            try
            {
                if (ukoncuji_program == false)
                {
                    Funkce.ErrorLogZapisZaznam(0, ">> ON START << ");

                    GlobalVars.AplikaceJeVPozadi = false;

                    

                    try
                    {
                        if (GlobalVars.Context_main_activity == null)
                        {
                            GlobalVars.Context_main_activity = this;
                        }
                    }
                    catch (Exception ex)
                    {
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA nastavování kontextu z OnStart: " + ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba OnStart!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba OnStart!" + System.Environment.NewLine + ex.Message);
            }

            base.OnStart();
        }

        /// <summary>
        /// The main refresh point when the activity becomes visible. Once ukoncuji_program is true
        /// it only calls the base method.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                if (ukoncuji_program == false)
                {
                    Funkce.ErrorLogZapisZaznam(0, ">> ON RESUME << ");

                    GlobalVars.AplikaceJeVPozadi = false;

                    

                    try
                    {
                        if (GlobalVars.Context_main_activity == null)
                        {
                            GlobalVars.Context_main_activity = this;
                        }
                    }
                    catch (Exception ex)
                    {
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA nastavování kontextu z OnResume: " + ex.Message);
                    }

                    //set screen sleaup
                    wakeLock_dim.Acquire();
                    // Both wake locks are acquired on every resume. They are released only in
                    // OnDestroy, after an IsHeld check.
                    wakeLock_partial.Acquire();

                    // Reports user activity to the power manager, which resets the screen-off
                    // timeout.
                    power_manager.UserActivity(SystemClock.UptimeMillis(), true);

                    // Forces portrait orientation again on every resume.
                    RequestedOrientation = ScreenOrientation.Portrait;

                    if (GlobalVars.Filtrovat_shipment_z_google_mapy > 0)
                    {
                        // A shipment filter number greater than zero goes into the filter box.
                        // TxtCarovyKod_JmenoFirmy_nespoustet is set before Text is assigned, so
                        // any text-change handling already sees false.
                        TxtCarovyKod_JmenoFirmy_nespoustet = false;
                        etxtCarovyKod_Zasilka_JmenoFirmy.Text = GlobalVars.Filtrovat_shipment_z_google_mapy.ToString();
                    }

                    try
                    {
                        // Fresh receiver instances are registered for the "SMS_SENT" and
                        // "SMS_DELIVERED" actions on each resume. OnPause unregisters them, so
                        // each registration is paired with one pause.
                        smsSentBroadcastReceiver = new SMSSentReceiver();
                        smsDeliveredBroadcastReceiver = new SMSDeliveredReceiver();

                        RegisterReceiver(smsSentBroadcastReceiver, new IntentFilter("SMS_SENT"));
                        RegisterReceiver(smsDeliveredBroadcastReceiver, new IntentFilter("SMS_DELIVERED"));
                    }
                    catch (Exception ex)
                    {
                        Toast.MakeText(this, "Chyba registrace nastavení SMS!" + System.Environment.NewLine + ex.Message, ToastLength.Long).Show();
                        Funkce.ErrorLogZapisZaznam(1, "Chyba registrace nastavení SMS: " + ex.Message);
                    }

                    // StatusTeckaNastavit runs on a thread-pool task that is not awaited, so the
                    // resume continues at once.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        StatusTeckaNastavit();
                    });

                    //vždycky vyžádat data pokud máme aktualní soupisku (nechat i kolem onrestart)
                    if (GlobalVars.Aktualni_soupiska_TransportID > 0 && GlobalVars.Stredisko_fofr != "" && aktualne_jsem_skenoval_shipment_carovy_kod == false)
                    {

                        // Runs only when TransportID is greater than zero, a centre is set and
                        // aktualne_jsem_skenoval_shipment_carovy_kod is false. Non-empty filter
                        // text is applied again; otherwise the full list is loaded.
                        RunOnUiThread(() =>
                        {
                            if(etxtCarovyKod_Zasilka_JmenoFirmy.Text.Trim()!="")
                            {
                                Zaktualizovat_zasilky_listview(etxtCarovyKod_Zasilka_JmenoFirmy.Text);
                            }
                            else
                            {
                                Zaktualizovat_zasilky_listview();
                            }
                            
                        });
                    }
                    // Cleared on every resume, so a true value skips exactly one refresh. Example:
                    // the flag is true, this resume skips the reload and clears the flag, and the
                    // next resume reloads.
                    aktualne_jsem_skenoval_shipment_carovy_kod = false;

                    //spuštění načítání ze zebra skeneru pokud bylo vypnuto v onpause
                    if (GlobalVars.Zarizeni_je_zebra && !GlobalVars.ZebraSkennerAktivni && GlobalVars.ZebraSkennerChciInicializovat && zebra_sken_trida != null)
                    {
                        // Restarts the scanner stopped in OnPause, but only while
                        // ZebraSkennerChciInicializovat is true.
                        zebra_sken_trida.Zebra_InitScanner();
                    }

                    if (GlobalVars.CSOB_ActivitySpustena)
                    {
                        Intent odbavovaniCSOBActivity = new Intent(this, typeof(CSOBActivity));
                        odbavovaniCSOBActivity.SetFlags(ActivityFlags.ReorderToFront);
                        // ReorderToFront moves an existing CSOBActivity instance in the task to
                        // the top instead of stacking a new copy.
                        StartActivity(odbavovaniCSOBActivity);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown as a toast; base.OnResume still runs after the
                // catch.
                Funkce.ErrorLogZapisZaznam(1, "CHYBA obnovení hlavního okna programu: " + ex.Message);
                Funkce.ShowToast("CHYBA obnovení hlavního okna programu!" + System.Environment.NewLine + ex.Message, false);
            }
            base.OnResume();
        }

        /// <summary>
        /// Not gated by ukoncuji_program. Marks the app as in the background, unregisters both SMS
        /// receivers when they are not null, and stops an active scanner without clearing
        /// ZebraSkennerChciInicializovat, so OnResume can restart it.
        /// </summary>
        protected override void OnPause()
        {
            try
            {
                Funkce.ErrorLogZapisZaznam(0, ">> ON PAUSE << ");

                GlobalVars.AplikaceJeVPozadi = true;


                try
                {
                    if (smsSentBroadcastReceiver != null)
                    {
                        UnregisterReceiver(smsSentBroadcastReceiver);
                    }
                    if (smsDeliveredBroadcastReceiver != null)
                    {
                        UnregisterReceiver(smsDeliveredBroadcastReceiver);
                    }
                }
                catch (Exception ex)
                {
                    Toast.MakeText(this, "Chyba odregistrace nastavení SMS: " + ex.Message, ToastLength.Long).Show();
                    Funkce.ErrorLogZapisZaznam(1, "Chyba odregistrace nastavení SMS: " + ex.Message);
                }

                //ukončit načítání ze zebra skeneru
                if (GlobalVars.Zarizeni_je_zebra && GlobalVars.ZebraSkennerAktivni && zebra_sken_trida != null)
                {
                    zebra_sken_trida.Zebra_DeinitScanner();
                }

            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba OnPause!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba OnPause!" + System.Environment.NewLine + ex.Message);
            }
            base.OnPause();
        }

        /// <summary>
        /// Only logs and marks the app as in the background; base.OnStop runs outside the try.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                Funkce.ErrorLogZapisZaznam(0, ">> ON STOP << ");

                GlobalVars.AplikaceJeVPozadi = true;
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba OnStop!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba OnStop!" + System.Environment.NewLine + ex.Message);
            }

            base.OnStop();
        }


        /// <summary>
        /// Calls base.OnDestroy first, then runs each cleanup step in its own try so one failure
        /// does not skip the rest. Setting ukoncuji_program makes later start callbacks do nothing.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            try
            {
                //vymazání notifikací
                try
                {
                    var notificationManager = (Android.App.NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
                    // CancelAll removes every notification posted by this app.
                    notificationManager.CancelAll();
                }
                catch { }
            }
            catch { }

            try
            {
                ukoncuji_program = true;
                Funkce.ShowToast("Program Spedice řidič ukončen...", false);

                Funkce.ErrorLogZapisZaznam(0, ">>>>>>>> ON DESTROY <<<<<<<<<<<<<<< ");

                Funkce.ErrorLogZapisZaznam(0, "=========UKONČENÍ PROGRAMU=========");
                Funkce.ErrorLogZapisZaznam(0, "===================================");
                Funkce.ErrorLogZapisZaznam(0, "<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<");

                Funkce.TimeryMainActivity_StopAll();
            }
            catch
            {
            }

            try
            {
                // Saves true under "ProgramSpediceRidicUkoncen" in shared preferences, using this
                // activity as the context.
                Funkce.Shared_preferences_bool_ulozit("ProgramSpediceRidicUkoncen", true, this);
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba ukládání ProgramSpediceRidicUkoncen do Shared Preferences!" + System.Environment.NewLine + ex.Message, false);
            }

            //unregistrace broadcast receiverů
            try
            {
                if (smsSentBroadcastReceiver != null)
                {
                    // OnPause has usually unregistered these already. Each call has its own empty
                    // catch, so a receiver that is no longer registered does not stop the rest of
                    // the cleanup.
                    UnregisterReceiver(smsSentBroadcastReceiver);
                }
            }
            catch { }
            try
            {
                if (smsDeliveredBroadcastReceiver != null)
                {
                    UnregisterReceiver(smsDeliveredBroadcastReceiver);
                }
            }
            catch { }

            try
            {
                //odregistrace pro předešení pád při opětovném registrování
                smsSentBroadcastReceiver?.Dispose();
                // Nulled after Dispose, so the null checks in OnPause and above skip them from
                // then on.
                smsSentBroadcastReceiver = null;
                smsDeliveredBroadcastReceiver?.Dispose();
                smsDeliveredBroadcastReceiver = null;
            }
            catch { }

            try
            {
                if (stahovani_nove_verze == false)
                {
                    // The service is neither unbound nor stopped while stahovani_nove_verze is
                    // true.
                    KonecOdpojeniSluzby();
                }
            }
            catch { }

            try
            {
                if(GlobalVars.Zarizeni_je_zebra && zebra_emdkManager != null)
                {
                    //Clean up the objects created by EMDK manager
                    zebra_emdkManager?.Release();
                    zebra_emdkManager?.Dispose();
                    // The EMDK manager is released before it is disposed, and the field is nulled
                    // so later Zebra checks see no manager.
                    this.zebra_emdkManager = null;
                }
      

                if (GlobalVars.Zarizeni_je_zebra && GlobalVars.ZebraSkennerAktivni && zebra_sken_trida != null)
                {
                    zebra_sken_trida.Zebra_DeinitScanner();
                }
                // The scanner object is stopped first if it is active, then disposed and dropped
                // whether it was active or not.
                zebra_sken_trida?.Dispose();
                this.zebra_sken_trida = null;
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA ukončení Zebra onDestroy!" + System.Environment.NewLine + ex.Message, false);
            }

            try
            {
                //clear screen sleaup object
                if (wakeLock_dim.IsHeld)
                {
                    // Each release is guarded by IsHeld, because releasing a wake lock that is not
                    // held throws.
                    wakeLock_dim.Release();
                }

                if (wakeLock_partial.IsHeld)
                {
                    wakeLock_partial.Release();
                }

                power_manager?.Dispose();
                this.power_manager = null;

                wakeLock_dim?.Dispose();
                this.wakeLock_dim = null;

                wakeLock_partial?.Dispose();
                this.wakeLock_partial = null;

                // Timers are stopped again before the GlobalVars timer objects are disposed and
                // set to null. They are globals, so any later code reading them gets null.
                Funkce.TimeryMainActivity_StopAll();

                GlobalVars.TimerMainActivity?.Dispose();
                GlobalVars.TimerMainActivity = null;

                GlobalVars.timerKontrolaFungovani?.Dispose();
                GlobalVars.timerKontrolaFungovani = null;

                GlobalVars.TimerWakelockMainActivity?.Dispose();
                GlobalVars.TimerWakelockMainActivity = null;

                GlobalVars.timerTachometrFoto?.Dispose();
                GlobalVars.timerTachometrFoto = null;

                // The connection, binder and Intent are disposed only after KonecOdpojeniSluzby
                // has used them above.
                this.sluzbaKontrolaSpediceConnection?.Dispose();
                this.sluzbaKontrolaSpediceConnection = null;

                this.sluzbaKontrolaSpediceBinder?.Dispose();
                this.sluzbaKontrolaSpediceBinder = null;

                this.sluzbaKontrolaSpedice?.Dispose();
                this.sluzbaKontrolaSpedice = null;


                ZXingScanner = null;

                // The adapter is disposed last, after the other cleanup steps.
                this.zasilkaAdapter?.Dispose();
                this.zasilkaAdapter = null;
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA OnDestroy!" + System.Environment.NewLine + ex.Message, false);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            try
            {
                // Only writes a level 0 log entry; nothing is put into outState, and the base
                // method saves the default state.
                Funkce.ErrorLogZapisZaznam(0, ">> OnSaveInstanceState << ");
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba OnSaveInstanceState!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba OnSaveInstanceState!" + System.Environment.NewLine + ex.Message);
            }

            base.OnSaveInstanceState(outState);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            try
            {
                // Only logs; state restoration is left to the base method.
                Funkce.ErrorLogZapisZaznam(0, ">> OnRestoreInstanceState << ");
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba OnRestoreInstanceState!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba OnRestoreInstanceState!" + System.Environment.NewLine + ex.Message);
            }

            base.OnRestoreInstanceState(savedInstanceState);
        }

        protected override void OnUserLeaveHint()
        {
            try
            {
                // Only logs when the user leaves the activity; the work for leaving happens in
                // OnPause and OnStop.
                Funkce.ErrorLogZapisZaznam(0, ">> OnUserLeaveHint << ");
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba OnUserLeaveHint!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba OnUserLeaveHint!" + System.Environment.NewLine + ex.Message);
            }

            base.OnUserLeaveHint();
        }

        public override void OnUserInteraction()
        {
            try
            {
                // Android calls this for every key, touch or trackball event sent to the activity,
                // so each interaction writes one log entry.
                Funkce.ErrorLogZapisZaznam(0, ">> OnUserInteraction << ");
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba OnUserInteraction!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba OnUserInteraction!" + System.Environment.NewLine + ex.Message);
            }

            base.OnUserInteraction();
        }

    }
}
