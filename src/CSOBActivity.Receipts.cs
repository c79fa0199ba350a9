/*
 * Saves card-payment receipts and terminal closing records as CSOB_uctenka_trida rows in the
 * shared local database, and runs the customer signature check through the bound terminal service.
 * Receipt and closing records both take their ID by incrementing GlobalVars.CSOB_MaxIdUctenka, and
 * they copy the current shipment and delivery-list context from GlobalVars and activity fields, so
 * that context must be set before either save method is called. Merchant copies and closings are
 * inserted at once. Customer copies wait in a non-cancelable dialog and are inserted only when one
 * of its send buttons is pressed. Every insert runs under GlobalVars.CollisionLock, and failures
 * are logged and shown, not rethrown.
 */
using System;
using Java.Util;
using Android.Widget;
using Android.OS;
using Android.Support.V7.App;
using Android.Content;
using SQLite;

namespace Spedice
{
    public partial class CSOBActivity : AppCompatActivity
    {
        /// <summary>
        /// Builds one receipt record from the terminal's last transaction values in GlobalVars,
        /// plus a shipment number and amount given as strings, then stores it according to the
        /// recipient type. The record is built and its ID consumed before the branch. For CUSTOMER
        /// the insert happens later, in a dialog button handler on the UI thread, so this method
        /// returns before anything is written. For MERCHANT the insert happens before it returns.
        /// </summary>
        internal void CSOB_uctenka_ulozit(string typ_prijemce, string uctenka_text, string varsy_ulozit, string castka_ulozit)
        {
            try
            {
                // Null and any string other than exactly "CUSTOMER" become "MERCHANT". The check
                // is case-sensitive, so "customer" also becomes MERCHANT. As a result, the
                // if/else-if below always takes one of its two branches.
                if ((typ_prijemce == null) || (typ_prijemce != "CUSTOMER")) typ_prijemce = "MERCHANT";

                // Contact details are copied from the shipment fields at call time. The customer
                // dialog pre-fills from these copies, not from the live fields.
                string telefon_odeslat = telefon_shipment;
                string email_odeslat = email_shipment;
                // A shipment number that does not parse leaves varsy_int at 0, so "ABC" or ""
                // store Shipment_num = 0. Calling Trim on a null argument throws, which lands in
                // the outer catch, and then no record is saved.
                long.TryParse(varsy_ulozit.Trim(), out long varsy_int);
                // The amount is trimmed before conversion. A null castka_ulozit throws here in the
                // same way as varsy_ulozit.
                double castka = Funkce.StringToDouble(castka_ulozit.Trim());

                // The ID is consumed even if the insert later fails, which leaves a gap: MaxID 41
                // becomes 42, and no row 42 is stored.
                GlobalVars.CSOB_MaxIdUctenka++;     // Zvýšit MaxID
                // The record starts as UloženoKOdeslani with OdeslanoWWW false. The CUSTOMER
                // handlers keep OdeslanoWWW false, and the MERCHANT branch overwrites both values.
                // Telefon has all spaces removed ("12 34 56" becomes "123456"), while Email is
                // only trimmed.
                var zaznam_uctenka = new CSOB_uctenka_trida()
                {
                    ID_zaznamu = GlobalVars.CSOB_MaxIdUctenka,
                    TransactionId = GlobalVars.Transaction_Id_CSOB_posledni,
                    Auth_code = GlobalVars.Auth_code_CSOB_posledni,
                    ID_soupisky_local = GlobalVars.Aktualni_soupiska_TransportID,
                    Rok_shipment = rok_shipment,
                    Pobocka_shipment = pobocka_shipment,
                    Stredisko_velralor = GlobalVars.Stredisko_fofr,
                    Shipment_num = varsy_int,
                    Castka_kc = castka,
                    Terminal_id = GlobalVars.Terminal_ID_CSOB_aktualni,
                    Telefon = telefon_odeslat.Trim().Replace(" ", ""),
                    Email = email_odeslat.Trim(),
                    ID_ridic = GlobalVars.IdGlobalRidice,
                    Soupiska_rok = GlobalVars.RokAktualni,
                    Soupiska_pobocka = GlobalVars.PobockaAktualni,
                    Soupiska_pd = GlobalVars.Aktualni_soupiska_PD,
                    Soupiska_mesic = GlobalVars.Aktualni_soupiska_mesic,
                    Soupiska_cislo = GlobalVars.Aktualni_soupiska_cislo,
                    Text_uctenka = uctenka_text,
                    Typ_prijemce_uctenky = typ_prijemce,
                    OdeslanoWWW = false,
                    Typ_transakce = (int)GlobalVars.CsobTransakce.UloženoKOdeslani,
                    Datum_p = DateTime.Now
                };

                // The customer path only schedules the dialog and returns. The lambdas capture
                // this record and insert it later, when a send button is pressed.
                if (typ_prijemce == "CUSTOMER")
                {   // Ukázat formulář pro odeslání zákazníkovi
                    // Views and dialogs must be created on the UI thread, so the whole dialog is
                    // built inside RunOnUiThread.
                    RunOnUiThread(() =>
                    {
                        Android.Support.V7.App.AlertDialog.Builder builderCSOB = new Android.Support.V7.App.AlertDialog.Builder(this);
                        Android.Support.V7.App.AlertDialog alertDialogCSOB;
                        Android.Views.LayoutInflater inflater_input = Android.Views.LayoutInflater.From(this);
                        // The layout is inflated without a parent and attached to the dialog
                        // through SetView below.
                        Android.Views.View view_input = inflater_input.Inflate(Resource.Layout.layout_csob_poslat_uctenku, null);       
                        
                        alertDialogCSOB = builderCSOB.Create();
                        alertDialogCSOB.SetView(view_input);
                        // Back presses and outside taps do not close the dialog. Only the two send
                        // handlers below call Dismiss, so the dialog stays open until one of them
                        // runs.
                        alertDialogCSOB.SetCancelable(false);

                        // Naplnit stávajícíma daty pokud jsou
                        view_input.FindViewById<EditText>(Resource.Id.editText_platebni_terminal_email).Text = telefon_odeslat;
                        // Each value goes into the field ID written on its line: the telephone
                        // into editText_platebni_terminal_email, the email into
                        // editText_platebni_terminal_telefon_email. The clear buttons and the
                        // second send handler use the same pairing, so any change here must be
                        // made in all three places.
                        view_input.FindViewById<EditText>(Resource.Id.editText_platebni_terminal_telefon_email).Text = email_odeslat;


                        // Tlačítko pro výmaz obsahu složky TELEFON
                        view_input.FindViewById<ImageButton>(Resource.Id.imageButton_platebni_terminal_telefon_email).Click += (senderAlert, args) =>
                        {
                            // Clears the field holding the telephone (by the pairing above). If
                            // the second send button is then used, the record gets an empty
                            // Telefon.
                            view_input.FindViewById<EditText>(Resource.Id.editText_platebni_terminal_email).Text = "";
                        };

                        // Tlačítko pro výmaz obsahu složky EMAIL
                        view_input.FindViewById<ImageButton>(Resource.Id.imageButton_platebni_terminal_save_email).Click += (senderAlert, args) =>
                        {
                            // Clears the field holding the email. If the second send button is
                            // then used, the record gets an empty Email.
                            view_input.FindViewById<EditText>(Resource.Id.editText_platebni_terminal_telefon_email).Text = "";                            
                        };

                        // Tlačítko zobrazit účtenku
                        view_input.FindViewById<Button>(Resource.Id.button_poslat_csob_zobrazit_uctenku).Click += (senderAlert, args) =>
                        {
                            // Shows the receipt text as a plain message. It neither saves nor
                            // dismisses, so it can be opened any number of times before a send
                            // button is chosen.
                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("ZOBRAZENÍ ÚČTENKY ČSOB");
                            alert.SetMessage(zaznam_uctenka.Text_uctenka ?? "");
                            alert.SetPositiveButton("OK", (senderAlert2, args2) => { return; });
                            alert.Show();
                        };

                        // Tlačíko pro potvrzení odeslání pouze dat o transakci
                        view_input.FindViewById<Button>(Resource.Id.button_poslat_csob_send_record).Click += (sender, e) =>
                        {                            
                            // Stores the transaction data with empty Telefon and Email, whatever
                            // was typed into the fields.
                            zaznam_uctenka.Telefon = "";
                            zaznam_uctenka.Email = "";
                            // The terminal, transaction and authorisation values are reread from
                            // GlobalVars at click time. If these globals changed while the dialog
                            // was open, the newer values replace those captured when the record
                            // was built.
                            zaznam_uctenka.Terminal_id = GlobalVars.Terminal_ID_CSOB_aktualni;
                            zaznam_uctenka.TransactionId = GlobalVars.Transaction_Id_CSOB_posledni;
                            zaznam_uctenka.Auth_code = GlobalVars.Auth_code_CSOB_posledni;
                            // Set explicitly here, although the second send handler leaves this
                            // value as it came from the initializer.
                            zaznam_uctenka.Typ_transakce = (int)GlobalVars.CsobTransakce.UloženoKOdeslani;

                            // Jak úspěšně, tak i neúspěšně, vše uložíme pro nás
                            try
                            {
                                // If the insert fails, the error is logged and toasted and the
                                // handler carries on. The timer interval is still set and the
                                // dialog still closes, so the record is lost but the flow goes on
                                // as if it were saved.
                                lock (GlobalVars.CollisionLock) { GlobalVars.Databaze.Insert(zaznam_uctenka); }
                            }
                            catch (Exception exUlozit)
                            {
                                // Failures in this file are logged with level 1. Only the
                                // signature check's start and success entries use level 0.
                                Funkce.ErrorLogZapisZaznam(1, "CHYBA! Nepodařilo se uložit záznam účtenky pro zákazníka do tabulky " +
                                                                   "CSOB_uctenka_trida v lokální databázi!" + System.Environment.NewLine + exUlozit.Message);
                                Funkce.ShowToast("CHYBA! Nepodařilo se uložit záznam účtenky pro zákazníka do tabulky " +
                                                 "CSOB_uctenka_trida v lokální databázi!" + System.Environment.NewLine + exUlozit.Message, false);
                            }

                            // Urích pro odeslání úctenky na WWW
                            GlobalVars.TimerCsob_UctenkaOdeslani.Interval = 200; //  0,2 s

                            // Pokud je uhrazeno tak ukončit platební formulář
                            if (platba_stav == PlatbaStav.Uhrazeno)
                            {
                                // Ukončit na hlavním threadu po kliknutí na OK
                                this.RunOnUiThread(() =>
                                {
                                    // This notice appears only when platba_stav is Uhrazeno. It
                                    // cannot be cancelled, and its OK calls Konec_CsobActivity, so
                                    // the payment form ends only after the user confirms.
                                    Android.Support.V7.App.AlertDialog.Builder an_CsobKonec;
                                    AlertDialog alert_CsobKonec;
                                    an_CsobKonec = new Android.Support.V7.App.AlertDialog.Builder(this);
                                    an_CsobKonec.SetTitle("UHRAZENO");
                                    an_CsobKonec.SetMessage("Částka byla kartou uhrazena, platební formulář bude ukončen...");                                    
                                    an_CsobKonec.SetPositiveButton("OK", (senderAlert, args) => Konec_CsobActivity());
                                    an_CsobKonec.SetCancelable(false);
                                    alert_CsobKonec = an_CsobKonec.Show();

                                    // The pay button is relabelled and re-enabled and the close
                                    // button is hidden, which leaves the pay button as the visible
                                    // control on the form.
                                    button_zaplatit.Text = "HOTOVO, ukončit...";
                                    button_zaplatit.Enabled = true;
                                    button_zavrit_csob.Visibility = Android.Views.ViewStates.Gone;
                                });
                            }

                            // Dismiss runs right after the notice is scheduled, so the input
                            // dialog closes whether or not the payment is marked paid.
                            alertDialogCSOB.Dismiss();      // Uzavřít tento formulář
                        };

                        // Tlačítko pro odeslání dat a seznamu účtenek k odeslání
                        view_input.FindViewById<Button>(Resource.Id.button_poslat_csob_send_record_and_addUctenka).Click += (sender, e) =>
                        {
                            // The trimmed field contents become the record's contact details.
                            // Empty fields give empty strings, the same values the first send
                            // button stores.
                            string tel = view_input.FindViewById<EditText>(Resource.Id.editText_platebni_terminal_email).Text.Trim();
                            string email = view_input.FindViewById<EditText>(Resource.Id.editText_platebni_terminal_telefon_email).Text.Trim();

                            zaznam_uctenka.Telefon = tel ?? "";
                            zaznam_uctenka.Email = email ?? "";
                            // Terminal data is refreshed at click time, as in the first send
                            // handler. Typ_transakce is not touched and keeps UloženoKOdeslani
                            // from the initializer, and OdeslanoWWW also stays false.
                            zaznam_uctenka.Terminal_id = GlobalVars.Terminal_ID_CSOB_aktualni;
                            zaznam_uctenka.TransactionId = GlobalVars.Transaction_Id_CSOB_posledni;
                            zaznam_uctenka.Auth_code = GlobalVars.Auth_code_CSOB_posledni;

                            // Jak úspěšně, tak i neúspěšně, vše uložíme pro nás
                            try
                            {
                                // Failure handling is the same as in the first send handler: the
                                // error is logged and toasted, and the timer, the paid notice and
                                // the dismiss still follow.
                                lock (GlobalVars.CollisionLock) { GlobalVars.Databaze.Insert(zaznam_uctenka); }
                            }
                            catch (Exception exUlozit)
                            {
                                Funkce.ErrorLogZapisZaznam(1, "CHYBA! Nepodařilo se uložit záznam účtenky pro zákazníka do tabulky " +
                                                                   "CSOB_uctenka_trida v lokální databázi!" + System.Environment.NewLine + exUlozit.Message);
                                Funkce.ShowToast("CHYBA! Nepodařilo se uložit záznam účtenky pro zákazníka do tabulky " +
                                                 "CSOB_uctenka_trida v lokální databázi!" + System.Environment.NewLine + exUlozit.Message, false);
                            }

                            // Urích pro odeslání úctenky na WWW
                            GlobalVars.TimerCsob_UctenkaOdeslani.Interval = 200; //  0,2 s

                            // Pokud je uhrazeno tak ukončit platební formulář
                            if (platba_stav == PlatbaStav.Uhrazeno)
                            {
                                // Ukončit na hlavním threadu po kliknutí na OK
                                this.RunOnUiThread(() =>
                                {
                                    // Builds the same paid notice as the first send handler, whose
                                    // OK ends the activity through Konec_CsobActivity.
                                    Android.Support.V7.App.AlertDialog.Builder an_CsobKonec;
                                    AlertDialog alert_CsobKonec;
                                    an_CsobKonec = new Android.Support.V7.App.AlertDialog.Builder(this);
                                    an_CsobKonec.SetTitle("UHRAZENO");
                                    an_CsobKonec.SetMessage("Částka byla kartou uhrazena, platební formulář bude ukončen...");
                                    an_CsobKonec.SetPositiveButton("OK", (senderAlert, args) => Konec_CsobActivity());
                                    an_CsobKonec.SetCancelable(false);
                                    alert_CsobKonec = an_CsobKonec.Show();

                                    // Makes the same button changes as the first send handler.
                                    button_zaplatit.Text = "HOTOVO, ukončit...";
                                    button_zaplatit.Enabled = true;
                                    button_zavrit_csob.Visibility = Android.Views.ViewStates.Gone;
                                });
                            }

                            // Closes the input dialog whether or not the payment is marked paid.
                            alertDialogCSOB.Dismiss();      // Uzavřít tento formulář
                        };

                        // The dialog is shown only after every handler is attached, so no button
                        // is live before its handler exists.
                        alertDialogCSOB.Show();     // ukázat formulář pro vstup
                    } );
                }
                else if (typ_prijemce == "MERCHANT")
                {   // Odeslat kopii do WWW okamžitě
                    // The merchant copy carries no contact data. It is flagged as already sent,
                    // typed UloženoObchodník, and inserted synchronously before the method
                    // returns.
                    zaznam_uctenka.Telefon = "";
                    zaznam_uctenka.Email = "";
                    zaznam_uctenka.OdeslanoWWW = true;  // Okamžitě odeslano
                    zaznam_uctenka.Typ_transakce = (int)GlobalVars.CsobTransakce.UloženoObchodník;

                    // Jak úspěšně, tak i neúspěšně, vše uložíme pro nás
                    try
                    {
                        // A failed insert is logged and toasted but not rethrown, so the caller
                        // cannot tell it failed, and the consumed ID stays unused.
                        lock (GlobalVars.CollisionLock) { GlobalVars.Databaze.Insert(zaznam_uctenka); }
                    }
                    catch (Exception exUlozit)
                    {
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA! Nepodařilo se uložit záznam účtenky pro obchodníka do tabulky " +
                                                           "CSOB_uctenka_trida v lokální databázi!" + System.Environment.NewLine + exUlozit.Message);
                        Funkce.ShowToast("CHYBA! Nepodařilo se uložit záznam účtenky pro obchodníka do tabulky " +
                                         "CSOB_uctenka_trida v lokální databázi!" + System.Environment.NewLine + exUlozit.Message, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for exceptions raised while building the record or scheduling the
                // dialog, such as a null argument. Exceptions inside the dialog's button handlers
                // happen later and are not caught here.
                RunOnUiThread(() =>
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Chyba uložení účtenky");
                    alert.SetMessage("CHYBA funkce uložení úženky pro její odeslání!" + System.Environment.NewLine + ex.Message);
                    alert.SetPositiveButton("OK", (senderAlert, args) => { return; });
                    alert.SetCancelable(false);
                    alert.Show();
                });
                // The log entry is written at once, without waiting for the alert that was queued
                // to the UI thread.
                Funkce.ErrorLogZapisZaznam(1, "CHYBA funkce uložení úženky pro její odeslání!" + System.Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Stores a terminal closing as a row in the same receipt table. The closing number fills
        /// TransactionId as text and, once parsed, Shipment_num. Auth_code is the literal
        /// "Uzávěrka", the recipient is always MERCHANT, and the type is Uzávěrka.
        /// nastavitJakoOdeslane sets OdeslanoWWW, so the caller decides whether the row counts as
        /// already sent.
        /// </summary>
        internal void CSOB_uzaverka_ulozit_do_seznamu_uctenek(string cislo_uzaverky, string uzaverka_text, double castka_celkem, bool nastavitJakoOdeslane)
        {
            try
            {
                // A non-numeric number such as "Z12" leaves cislo_vysledek at 0, while
                // TransactionId keeps "Z12". A null string also gives 0, because int.TryParse
                // returns false for null without throwing.
                int.TryParse(cislo_uzaverky, out int cislo_vysledek);            
                // Uses the same pre-increment as receipts, so closings and receipts draw IDs from
                // one sequence.
                GlobalVars.CSOB_MaxIdUctenka++;     // Zvýšit MaxID
                // Telefon here is not a phone number: it holds the local save time, formatted with
                // the "f" pattern (full date with short time in the current culture). Null closing
                // text is stored as an empty string.
                var zaznam_uctenka = new CSOB_uctenka_trida()
                {
                    ID_zaznamu = GlobalVars.CSOB_MaxIdUctenka,
                    TransactionId = cislo_uzaverky,
                    Auth_code = "Uzávěrka",
                    ID_soupisky_local = GlobalVars.Aktualni_soupiska_TransportID,
                    Rok_shipment = rok_shipment,
                    Pobocka_shipment = pobocka_shipment,
                    Stredisko_velralor = GlobalVars.Stredisko_fofr,
                    Shipment_num = cislo_vysledek,
                    Castka_kc = castka_celkem,
                    Terminal_id = GlobalVars.Terminal_ID_CSOB_aktualni,
                    Telefon = DateTime.Now.ToString("f"),
                    Email = "",
                    ID_ridic = GlobalVars.IdGlobalRidice,
                    Soupiska_rok = GlobalVars.RokAktualni,
                    Soupiska_pobocka = GlobalVars.PobockaAktualni,
                    Soupiska_pd = GlobalVars.Aktualni_soupiska_PD,
                    Soupiska_mesic = GlobalVars.Aktualni_soupiska_mesic,
                    Soupiska_cislo = GlobalVars.Aktualni_soupiska_cislo,
                    Text_uctenka = uzaverka_text ?? "",
                    Typ_prijemce_uctenky = "MERCHANT",
                    OdeslanoWWW = nastavitJakoOdeslane,
                    Typ_transakce = (int)GlobalVars.CsobTransakce.Uzávěrka,
                    Datum_p = DateTime.Now
                };

                // Jak úspěšně, tak i neúspěšně, vše uložíme pro nás
                try
                {
                    // A failed insert is logged and toasted, not rethrown. The method returns
                    // normally either way, so the caller cannot see the failure.
                    lock (GlobalVars.CollisionLock) { GlobalVars.Databaze.Insert(zaznam_uctenka); }
                }
                catch (Exception exUlozit)
                {
                    Funkce.ErrorLogZapisZaznam(1, "CHYBA CSOB! Nepodařilo se uložit záznam uzávěrky do tabulky " +
                                                       "CSOB_uctenka_trida v lokální databázi!" + System.Environment.NewLine + exUlozit.Message);
                    Funkce.ShowToast("CHYBA! Nepodařilo se uložit záznam uzávěrky do tabulky " +
                                     "CSOB_uctenka_trida v lokální databázi!" + System.Environment.NewLine + exUlozit.Message, false);
                }
            }
            catch (Exception ex)
            {
                // Catches failures while building the record, for example if a GlobalVars value
                // read in the initializer throws. The insert itself has its own catch above.
                RunOnUiThread(() =>
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Chyba uložení uzávěrky");
                    alert.SetMessage("CHYBA funkce uložení uzávěrky do lokální databáze!" + System.Environment.NewLine + ex.Message);
                    alert.SetPositiveButton("OK", (senderAlert, args) => { return; });
                    alert.SetCancelable(false);
                    alert.Show();
                });
                Funkce.ErrorLogZapisZaznam(1, "CHYBA CSOB funkce uložení úženky do lokální databáze!" + System.Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Shows a non-cancelable question asking the user to compare the customer's signature on
        /// the receipt with the card. Its two buttons call VerifySgn on the bound service with the
        /// package name, the transaction ID and true or false. The returned code picks the
        /// follow-up, and both buttons treat the codes the same way apart from wording: -1 offers a
        /// service login, then restarts the terminal if login fails; -4 only informs; -5 opens the
        /// mPOS app; 0 toasts success; anything else toasts the raw code.
        /// </summary>
        internal void CSOB_overeni_podpisu_zakaznika(int id_transakce)
        {
            try
            {
                // The transaction ID is logged before the dialog is scheduled, so it is recorded
                // even if showing the question fails.
                Funkce.ErrorLogZapisZaznam(0, "CSOB ověření podpisu zákazníka ID transakce: " + id_transakce.ToString());

                // VerifySgn and everything after it run in click handlers, outside the surrounding
                // try, so exceptions there are not caught by the catch below.
                RunOnUiThread(() =>
                {
                    AlertDialog.Builder o_overeni_podpisu;

                    o_overeni_podpisu = new Android.Support.V7.App.AlertDialog.Builder(this);
                    o_overeni_podpisu.SetTitle("OVĚŘENÍ PODPISU");
                    o_overeni_podpisu.SetMessage("Prosím ověřte, zda podpis zákazníka na účtence souhlasí s podpisem na platební kartě!");
                    o_overeni_podpisu.SetPositiveButton("ANO souhlasí", (senderAlert, args) =>
                    {
                        // This is a synchronous call inside the click handler.
                        // csobServiceConnection.SluzbaCSOB must already be bound when the button
                        // is pressed.
                        int vysledek = csobServiceConnection.SluzbaCSOB.VerifySgn(this.ApplicationContext.PackageName, id_transakce, true);

                        // -1: the service is not logged in. The verification is not retried here;
                        // OK only tries to recover the connection.
                        if (vysledek == -1)
                        {
                            this.RunOnUiThread(() =>
                            {
                                AlertDialog.Builder o_overeni_podpsu_chyba;
                                AlertDialog alert_overeni_podpsu_chyba;
                                o_overeni_podpsu_chyba = new Android.Support.V7.App.AlertDialog.Builder(this);
                                o_overeni_podpsu_chyba.SetTitle("Chyba ověření podpisu");
                                o_overeni_podpsu_chyba.SetMessage("Služba ČSOB není přihlášena, prosím zkontrolujte stav terminálu...");
                                o_overeni_podpsu_chyba.SetPositiveButton("OK", (s, e) =>
                                {
                                    // The login is tried only after OK is pressed. The terminal
                                    // restart runs only if that login returns false.
                                    if (!CSOB_Login_mPos_service()) CSOB_restart_terminalu_odpoj_pripoj();      // Restartovat terminál s okamžitým připojením
                                    return;
                                });
                                o_overeni_podpsu_chyba.SetCancelable(false);   // Nelze zrušit nekliknutím 
                                alert_overeni_podpsu_chyba = o_overeni_podpsu_chyba.Show();
                            });

                            // The log entry is written immediately, before the user has pressed OK
                            // on the error notice.
                            Funkce.ErrorLogZapisZaznam(1, "Chyba kladného ověření podpisu! Služba ČSOB není přihlášena. vysledek == -1");
                        }
                        else if (vysledek == -4)
                        {
                            // -4: the transaction is not in a state that needs verification. The
                            // user is informed and nothing else happens.
                            this.RunOnUiThread(() =>
                            {
                                AlertDialog.Builder o_overeni_podpsu_chyba;
                                AlertDialog alert_overeni_podpsu_chyba;
                                o_overeni_podpsu_chyba = new Android.Support.V7.App.AlertDialog.Builder(this);
                                o_overeni_podpsu_chyba.SetTitle("Není nutné ověření");
                                o_overeni_podpsu_chyba.SetMessage("Transakce není ve stavu vyžadující ověření...");
                                o_overeni_podpsu_chyba.SetPositiveButton("OK", (s, e) =>
                                {
                                    return;
                                });
                                o_overeni_podpsu_chyba.SetCancelable(false);   // Nelze zrušit nekliknutím 
                                alert_overeni_podpsu_chyba = o_overeni_podpsu_chyba.Show();
                            });

                            Funkce.ErrorLogZapisZaznam(1, "Chyba kladného ověření podpisu!Transakce není ve stavu vyžadující ověření... vysledek == -4");
                        }
                        else if (vysledek == -5)
                        {
                            // -5: an internal service error. OK opens the mPOS app so the problem
                            // can be handled there.
                            this.RunOnUiThread(() =>
                            {
                                AlertDialog.Builder o_overeni_podpsu_chyba;
                                AlertDialog alert_overeni_podpsu_chyba;
                                o_overeni_podpsu_chyba = new Android.Support.V7.App.AlertDialog.Builder(this);
                                o_overeni_podpsu_chyba.SetTitle("Interní chyba ověření");
                                o_overeni_podpsu_chyba.SetMessage("Interní chyba ověření podpisu, je nutné otevřít program ČSOB mPOS Service a opravit problém...");
                                o_overeni_podpsu_chyba.SetPositiveButton("OK", (s, e) =>
                                {
                                    CSOB_start_mPosApp();   // otevřít přímo servis na přihlášení
                                    return;
                                });
                                o_overeni_podpsu_chyba.SetCancelable(false);   // Nelze zrušit nekliknutím 
                                alert_overeni_podpsu_chyba = o_overeni_podpsu_chyba.Show();
                            });

                            Funkce.ErrorLogZapisZaznam(1,
                                "Interní chyba kladného ověření podpisu, je nutné otevřít program ČSOB mPOS Service a opravit problém... vysledek == -5");
                        }
                        else if (vysledek == 0)
                        {
                            // 0 is the only code treated as success, and it gets just a toast and
                            // an informational log entry.
                            Funkce.ShowToast("Ověření podpisu úspěšné...", false);
                            Funkce.ErrorLogZapisZaznam(0, "Ověření podpisu úspěšné... vysledek == 0");
                        }
                        else
                        {
                            // Any code not listed above is shown and logged with its number, with
                            // no recovery step.
                            Funkce.ShowToast("Neznámý výsledek kladného ověření podpisu! " + vysledek.ToString(), false);
                            Funkce.ErrorLogZapisZaznam(1, "Neznámý výsledek kladného ověření podpisu! " + vysledek.ToString());
                        }
                    });
                    o_overeni_podpisu.SetNegativeButton("NE nesouhlasí", (senderAlert, args) =>
                    {
                        // The rejection passes false to VerifySgn and handles the result codes
                        // exactly like the confirming button, only with rejection wording.
                        int vysledek = csobServiceConnection.SluzbaCSOB.VerifySgn(this.ApplicationContext.PackageName, id_transakce, false);

                        if (vysledek == -1)
                        {
                            this.RunOnUiThread(() =>
                            {
                                AlertDialog.Builder o_overeni_podpsu_chyba;
                                AlertDialog alert_overeni_podpsu_chyba;
                                o_overeni_podpsu_chyba = new Android.Support.V7.App.AlertDialog.Builder(this);
                                o_overeni_podpsu_chyba.SetTitle("Chyba zamítnutí podpisu");
                                o_overeni_podpsu_chyba.SetMessage("Služba ČSOB není přihlášena, prosím zkontrolujte stav terminálu...");
                                o_overeni_podpsu_chyba.SetPositiveButton("OK", (s, e) =>
                                {
                                    // As with confirmation, a failed login leads to a terminal
                                    // restart, and the rejection is not retried.
                                    if (!CSOB_Login_mPos_service()) CSOB_restart_terminalu_odpoj_pripoj();      // Restartovat terminál s okamžitým připojením
                                    return;
                                });
                                o_overeni_podpsu_chyba.SetCancelable(false);   // Nelze zrušit nekliknutím 
                                alert_overeni_podpsu_chyba = o_overeni_podpsu_chyba.Show();
                            });

                            // Logged immediately, before the notice is confirmed.
                            Funkce.ErrorLogZapisZaznam(1, "Chyba nesouhlasného ověření podpisu! Služba ČSOB není přihlášena. vysledek == -1");
                        }
                        else if (vysledek == -4)
                        {
                            // -4 on rejection: the transaction did not need verification, so the
                            // notice only informs.
                            this.RunOnUiThread(() =>
                            {
                                AlertDialog.Builder o_overeni_podpsu_chyba;
                                AlertDialog alert_overeni_podpsu_chyba;
                                o_overeni_podpsu_chyba = new Android.Support.V7.App.AlertDialog.Builder(this);
                                o_overeni_podpsu_chyba.SetTitle("Není nutné ověření");
                                o_overeni_podpsu_chyba.SetMessage("Transakce není ve stavu vyžadující ověření...");
                                o_overeni_podpsu_chyba.SetPositiveButton("OK", (s, e) =>
                                {
                                    return;
                                });
                                o_overeni_podpsu_chyba.SetCancelable(false);   // Nelze zrušit nekliknutím 
                                alert_overeni_podpsu_chyba = o_overeni_podpsu_chyba.Show();
                            });

                            Funkce.ErrorLogZapisZaznam(1, "Chyba nesouhlasného ověření podpisu!Transakce není ve stavu vyžadující ověření... vysledek == -4");
                        }
                        else if (vysledek == -5)
                        {
                            // -5 on rejection: OK opens the mPOS app.
                            this.RunOnUiThread(() =>
                            {
                                AlertDialog.Builder o_overeni_podpsu_chyba;
                                AlertDialog alert_overeni_podpsu_chyba;
                                o_overeni_podpsu_chyba = new Android.Support.V7.App.AlertDialog.Builder(this);
                                o_overeni_podpsu_chyba.SetTitle("Interní chyba ověření");
                                o_overeni_podpsu_chyba.SetMessage("Interní chyba ověření podpisu, je nutné otevřít program ČSOB mPOS Service a opravit problém...");
                                o_overeni_podpsu_chyba.SetPositiveButton("OK", (s, e) =>
                                {
                                    CSOB_start_mPosApp();   // otevřít přímo servis na přihlášení
                                    return;
                                });
                                o_overeni_podpsu_chyba.SetCancelable(false);   // Nelze zrušit nekliknutím 
                                alert_overeni_podpsu_chyba = o_overeni_podpsu_chyba.Show();
                            });

                            Funkce.ErrorLogZapisZaznam(1,
                                "Interní chyba nesouhlasného ověření podpisu, je nutné otevřít program ČSOB mPOS Service a opravit problém... vysledek == -5");
                        }
                        else if (vysledek == 0)
                        {
                            // 0 means the rejection was accepted by the service.
                            Funkce.ShowToast("Zamítnutí podpisu úspěšné...", false);
                            Funkce.ErrorLogZapisZaznam(0, "Zamítnutí podpisu úspěšné... vysledek == 0");
                        }
                        else
                        {
                            // An unknown code is reported with its number, and nothing further is
                            // attempted.
                            Funkce.ShowToast("Neznámý výsledek nesouhlasného ověření podpisu! " + vysledek.ToString(), false);
                            Funkce.ErrorLogZapisZaznam(1, "Neznámý výsledek nesouhlasného ověření podpisu! " + vysledek.ToString());
                        }
                    });
                    // The question cannot be dismissed without an answer, so every shown check
                    // ends in one of the two VerifySgn calls.
                    o_overeni_podpisu.SetCancelable(false);   // Nelze zrušit nekliknutím 
                    o_overeni_podpisu.Show();     // ukázat formulář pro vstup
                });
            }
            catch (Exception ex)
            {
                // Catches only failures in the first log call or in scheduling the dialog, and
                // reports them both in an alert and in the log.
                RunOnUiThread(() =>
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Chyba ověření podpisu");
                    alert.SetMessage("CHYBA funkce ověřování podpisu zákazníka!" + System.Environment.NewLine + ex.Message);
                    alert.SetPositiveButton("OK", (senderAlert, args) => { return; });
                    alert.SetCancelable(false);
                    alert.Show();
                });
                Funkce.ErrorLogZapisZaznam(1, "CHYBA funkce ověřování podpisu zákazníka!" + System.Environment.NewLine + ex.Message);
            }
        }
    }
}
