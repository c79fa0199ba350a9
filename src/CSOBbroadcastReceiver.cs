/*
 * Receives the payment terminal's broadcasts and turns them into state on the shared CSOBActivity:
 * terminal state changes, transaction results, receipt texts and signature-check requests. Every
 * branch reaches the activity through the static field set by the constructor that takes it, and
 * when that field is null it only toasts and logs. An approved transaction is recorded in several
 * places: a flag on the shipment row in the local database, a pending action queued for upload,
 * the terminal id kept in preferences, and that id copied onto receipts that lack one. The outer
 * try turns any unexpected exception into a toast and an error-log entry.
 */
using Android.Content;
using System;

namespace Spedice
{
    /// <summary>
    /// Exported = false means broadcasts from other applications are not delivered to this
    /// receiver.
    /// </summary>
    [BroadcastReceiverAttribute(Enabled = true, Exported = false)]
    class CSOBbroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Static, so an instance created through the parameterless constructor still reaches the
        /// activity passed to the last instance built with the other constructor.
        /// </summary>
        static CSOBActivity activity_csob = null;

        public CSOBbroadcastReceiver()
        {            
        }

        /// <summary>
        /// Replaces any activity stored earlier. Every receiver instance then works with this one.
        /// </summary>
        public CSOBbroadcastReceiver(CSOBActivity input_activity)
        {
            try
            {
                activity_csob = input_activity;
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba CSOB broadcastReceiver!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba CSOB broadcastReceiver!" + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Checks the context, then the stored activity, then ResultCode, and dispatches on
        /// intent.Action by comparing it with action names held on the activity. A null Action
        /// throws at Equals and ends in the outer catch.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                if (context != null)
                {
                    if (activity_csob != null)
                    {
                        // Only the Ok case reads any extras. Canceled and any other code just
                        // toast and log.
                        switch (ResultCode)
                        {
                            case Android.App.Result.Ok:
                                // Stav OK - teprve zde se získávají výstupy!
                                if (intent.Action.Equals(activity_csob.EVENT_TERMINAL_STATE_CHANGED))
                                {
                                    // Změna stavu terminálu
                                    string stav_terminaluCSOB = intent.GetStringExtra("state");
                                    // Logged before the null check, so a missing state extra still
                                    // leaves a log entry.
                                    Funkce.ErrorLogZapisZaznam(0, "CSOB EVENT_TERMINAL_STATE_CHANGED: " + stav_terminaluCSOB);
                                    if (stav_terminaluCSOB != null)
                                    {
                                        // Unknown state strings fall through to the default case,
                                        // so the terminal is shown as UNAVAILABLE for them.
                                        activity_csob.status_terminalu_csob = GlobalVars.TerminalState.UNAVAILABLE; // defaultní stav terminálu csob

                                        switch (stav_terminaluCSOB)
                                        {
                                            case "AVAILABLE":
                                                activity_csob.status_terminalu_csob = GlobalVars.TerminalState.AVAILABLE;

                                                // This flag is armed when the terminal goes
                                                // UNAVAILABLE. The first AVAILABLE afterwards clears
                                                // it before retrying the last transaction, so the
                                                // retry runs once and skips the
                                                // unfinished-transaction check below.
                                                if (activity_csob.CSOB_dotazatSeNa_posledniPlatbu_poAvaillable)
                                                {
                                                    activity_csob.CSOB_dotazatSeNa_posledniPlatbu_poAvaillable = false;
                                                    activity_csob.CSOB_opakovat_posledni_transakci();
                                                }
                                                else
                                                {
                                                    // While a payment is being carried out, an AVAILABLE
                                                    // event neither queries old transactions nor starts
                                                    // a new payment.
                                                    if (activity_csob.platba_stav != CSOBActivity.PlatbaStav.Provádění)
                                                    {
                                                        //Pokud je status AVAILABLE a neprobíhá platba, dotáže se na existenci poslední transakce - pokud transakce existuje, zobrazí se stav platby, pokud neexistuje a je nastaven flag, zahájí se nová platba k zásilce.

                                                        activity_csob.CSOB_nactiUdaje_NedokonceneTransakce();

                                                        // The number is filled by the call above. A positive
                                                        // value means an unfinished transaction exists, and
                                                        // its status is queried with its shipment and amount
                                                        // instead of starting a new payment.
                                                        if (activity_csob.posledniTransakce_Cislo > 0)
                                                        {
                                                            activity_csob.CSOB_zobraz_stav_transakce_dotaz(activity_csob.posledniTransakce_Cislo, activity_csob.posledniTransakce_Shipment, activity_csob.posledniTransakce_Castka);
                                                        }
                                                        else
                                                        {
                                                            // A new payment starts on AVAILABLE only when the
                                                            // activity asked for it, and only when no unfinished
                                                            // transaction was found.
                                                            if (activity_csob.CSOB_zahajit_NovouPlatbu_poAvaillable)
                                                            {
                                                                activity_csob.CSOB_proved_platbu();
                                                            }
                                                        }
                                                    }
                                                }

                                                break;
                                            case "UNAVAILABLE":
                                                activity_csob.status_terminalu_csob = GlobalVars.TerminalState.UNAVAILABLE;
                                                // Arms the retry so that the next AVAILABLE event
                                                // repeats the last transaction.
                                                activity_csob.CSOB_dotazatSeNa_posledniPlatbu_poAvaillable = true;
                                                break;
                                            case "BUSY":
                                                activity_csob.status_terminalu_csob = GlobalVars.TerminalState.BUSY;
                                                break;
                                            case "FAILURE":
                                                activity_csob.status_terminalu_csob = GlobalVars.TerminalState.FAILURE;
                                                
                                                // On FAILURE, an unfinished transaction is looked up
                                                // first, as in the AVAILABLE path, but without the
                                                // payment-state check.
                                                activity_csob.CSOB_nactiUdaje_NedokonceneTransakce();

                                                if (activity_csob.posledniTransakce_Cislo > 0)
                                                {
                                                    // The pay button stays disabled while the status of
                                                    // the unfinished transaction is being queried.
                                                    activity_csob.button_zaplatit.Text = "Čekání na terminál";
                                                    activity_csob.button_zaplatit.Enabled = false;
                                                    activity_csob.CSOB_zobraz_stav_transakce_dotaz(activity_csob.posledniTransakce_Cislo, activity_csob.posledniTransakce_Shipment, activity_csob.posledniTransakce_Castka);
                                                }
                                                else
                                                {
                                                    // With no unfinished transaction on record, FAILURE
                                                    // goes straight to repeating the last transaction.
                                                    activity_csob.CSOB_opakovat_posledni_transakci();
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                        // Runs for every non-null state string, including
                                        // unrecognised ones.
                                        activity_csob.CSOB_stav_Terminalu_textview_zobrazit(activity_csob.status_terminalu_csob);
                                    }
                                }
                                else if (intent.Action.Equals(activity_csob.EVENT_TRANSACTION_END))
                                {
                                    // -1 marks a missing id. The approved branch accepts 0 and
                                    // above, the declined branch only ids above 0.
                                    int trxId = intent.GetIntExtra("trxId", -1); // Id vraceneho triger objektu nebo -1 pri neznamem Id
                                    string result = intent.GetStringExtra("result"); // Navratovy kod

                                    // Cleared before the result is inspected, so only an approved
                                    // result refills them. After a declined or failed result they
                                    // stay empty.
                                    GlobalVars.Transaction_Id_CSOB_posledni = "";
                                    GlobalVars.Auth_code_CSOB_posledni = "";

                                    Funkce.ErrorLogZapisZaznam(0, "CSOB EVENT_TRANSACTION_END result " + result + " ID " + trxId.ToString());

                                    try
                                    {
                                        // A null result throws at StartsWith and is handled by the
                                        // catch below. CSOB_vysledekPlatby still runs afterwards,
                                        // with an empty string.
                                        if ((trxId > -1) && (result.StartsWith("APPROVED")))
                                        {
                                            // Transakce zaúčtována uhrazeno

                                            activity_csob.platba_stav = CSOBActivity.PlatbaStav.Uhrazeno;
                                            activity_csob.RunOnUiThread(() =>
                                            {
                                                activity_csob.button_zaplatit.Text = "Uhrazeno - zavřít";
                                            });

                                            // zápis do lokální DB
                                            try
                                            {
                                                // Created here when missing, so the lock taken later
                                                // in this branch, when the terminal id is stored,
                                                // never sees a null object.
                                                if (GlobalVars.CollisionLock == null)
                                                    GlobalVars.CollisionLock = new object();

                                                lock (GlobalVars.CollisionLock)
                                                {
                                                    // Flags only the shipment row that matches both the
                                                    // activity's zasilka_id and the current transport
                                                    // id. The value true binds to Platba_kartou_csob.
                                                    GlobalVars.Databaze.Execute("Update Zasilka set Platba_kartou_csob=? where ZasilkaID=? and TransportID=?;", true, activity_csob.zasilka_id, GlobalVars.Aktualni_soupiska_TransportID);
                                                }
                                                Funkce.ErrorLogZapisZaznam(0, "K zásilce " + activity_csob.shipment_num_string + " do lokální DB uložena informace o úspěšné platbě kartou ČSOB (ikonka)...");
                                            }
                                            catch (Exception ex)
                                            {
                                                activity_csob.RunOnUiThread(() =>
                                                {
                                                    // Not cancelable, so the driver has to acknowledge
                                                    // the failed save with OK before going on.
                                                    new Android.Support.V7.App.AlertDialog.Builder(activity_csob).SetTitle("ZÁVAŽNÁ CHYBA ČSOB!").SetMessage("Chyba při ukládání informace o platbě kartou k zásilce! INFORMUJTE DISPEČINK O CHYBĚ - nebude sedět součet plateb kartou!" + Environment.NewLine + ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                                                    {
                                                    }).SetCancelable(false).Show();
                                                });
                                                Funkce.ErrorLogZapisZaznam(2, "Chyba při ukládání informace o platbě kartou k zásilce! INFORMUJTE DISPEČINK O CHYBĚ - nebude sedět součet plateb kartou!" + Environment.NewLine + ex.Message);
                                            }

                                            string batch = intent.GetStringExtra("batch"); // číslo dávky pokud je v nastavení resultCode povoleno
                                            string transId = intent.GetStringExtra("transId"); // ID transakce pokud je v nastavení resultCode povoleno
                                            // The extra may come as null, empty or the literal
                                            // text "null". All three become "", so the log and the
                                            // globals below get an empty value instead.
                                            if (transId == null || transId == string.Empty || transId == "null")
                                                transId = "";

                                            string authCode = intent.GetStringExtra("authCode"); // kód autorizace pokud je v nastavení resultCode povoleno
                                            if (authCode == null || authCode == string.Empty || authCode == "null")
                                                authCode = "";
                                            Funkce.ErrorLogZapisZaznam(0, "CSOB EVENT_TRANSACTION_END transId " + transId + " authCode " + authCode);
                                            GlobalVars.Transaction_Id_CSOB_posledni = transId;
                                            GlobalVars.Auth_code_CSOB_posledni = authCode;

                                            // These defaults are what the error log uses, and the
                                            // default car code is what the upload uses, if the
                                            // activity is null or an exception happens before they
                                            // are reassigned.
                                            string shipment_num = "";
                                            string car_code_string = "0";
                                            string shipment_num_duvod = "";

                                            try
                                            {
                                                // shipment_num_duvod records the last step reached,
                                                // so the error log names where an exception
                                                // occurred. For example, a failure inside the GPS
                                                // insert logs "7.řádek / activity_csob není null".
                                                shipment_num_duvod = "1.řádek";

                                                // 51 is replaced by 50 only when zasilka_svoz_rozvoz
                                                // trims to "S". For example, " S " becomes 50, while
                                                // null becomes "" and stays 51.
                                                int sluzba = 51;
                                                if (activity_csob == null)
                                                {
                                                    shipment_num_duvod = "2.řádek";
                                                    Funkce.ErrorLogZapisZaznam(1, "Chyba při ukládání akce platby kartou pro odeslání na WWW - activity CSOB je NULL!!!");
                                                }
                                                else
                                                {
                                                    shipment_num_duvod = "3.řádek";

                                                    if ((activity_csob.zasilka_svoz_rozvoz ?? "").Trim() == "S")
                                                        sluzba = 50;

                                                    shipment_num_duvod = "4.řádek";

                                                    shipment_num = activity_csob.shipment_num_string;

                                                    shipment_num_duvod = "5.řádek";

                                                    car_code_string = activity_csob.carovy_kod;
                                                }

                                                shipment_num_duvod = "6.řádek";

                                                // With a current GPS fix, its position, accuracy,
                                                // altitude and speed go into the queued action.
                                                // Without one, the last stored longitude and
                                                // latitude are used with zeros for distance,
                                                // accuracy, altitude and speed, and the log level is
                                                // raised.
                                                if (GlobalVars.GpsCurrentLocation != null)
                                                {
                                                    shipment_num_duvod = "7.řádek";

                                                    // Location speed is in metres per second, and the
                                                    // factor 3.6 turns it into km/h, so 10 m/s is stored
                                                    // as 36. Accuracy and altitude are truncated to
                                                    // whole numbers.
                                                    Funkce.Insert_neprovedene_akce(GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_velralor ?? "", sluzba, GlobalVars.Aktualni_soupiska_text ?? "", car_code_string ??"", GlobalVars.RokAktualni, GlobalVars.PobockaAktualni, GlobalVars.GpsCurrentLocation.Longitude, GlobalVars.GpsCurrentLocation.Latitude, GlobalVars.GpsVzdalenostKmCelkem, (int)GlobalVars.GpsCurrentLocation.Accuracy, (int)GlobalVars.GpsCurrentLocation.Altitude, (float)(GlobalVars.GpsCurrentLocation.Speed * 3.6), null, authCode ?? "");

                                                    shipment_num_duvod = "8.řádek";
                                                    Funkce.ErrorLogZapisZaznam(0, "K zásilce " + shipment_num + " uložena NEPROVEDENÁ AKCE o úspěšné platbě kartou ČSOB...");
                                                }
                                                else
                                                {
                                                    shipment_num_duvod = "9.řádek";
                                                    Funkce.Insert_neprovedene_akce(GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_velralor ?? "", sluzba, GlobalVars.Aktualni_soupiska_text ?? "", car_code_string ?? "", GlobalVars.RokAktualni, GlobalVars.PobockaAktualni, GlobalVars.GPS_location_posledni_longitude, GlobalVars.GPS_location_posledni_latitude, 0, 0, 0, 0.0f, null, authCode ?? "");

                                                    shipment_num_duvod = "10.řádek";
                                                    Funkce.ErrorLogZapisZaznam(3, "K zásilce " + shipment_num + " uložena NEPROVEDENÁ AKCE o úspěšné platbě kartou ČSOB - GPS ÚDAJE = NULL!");
                                                }

                                                shipment_num_duvod = "konec";
                                            }
                                            catch (Exception ex)
                                            {
                                                // A dialog needs the activity. If there is none,
                                                // only a toast can be shown.
                                                if (activity_csob != null)
                                                {
                                                    shipment_num_duvod = shipment_num_duvod + " / activity_csob není null";
                                                    activity_csob.RunOnUiThread(() =>
                                                    {
                                                        new Android.Support.V7.App.AlertDialog.Builder(activity_csob).SetTitle("ZÁVAŽNÁ CHYBA ČSOB!").SetMessage("Chyba při ukládání akce platby kartou pro odeslání na WWW! INFORMUJTE DISPEČINK O CHYBĚ - nedošlo k přenosu do Spedice a nebude sedět součet plateb kartou!" + Environment.NewLine + ex.Message).SetPositiveButton("OK", (senderAlert, args) =>
                                                        {
                                                        }).SetCancelable(false).Show();
                                                    });
                                                }
                                                else
                                                {
                                                    shipment_num_duvod = shipment_num_duvod + " / activity_csob JE NULL";
                                                    Funkce.ShowToast("ZÁVAŽNÁ CHYBA ČSOB!" + Environment.NewLine + "Chyba při ukládání akce platby kartou pro odeslání na WWW! INFORMUJTE DISPEČINK O CHYBĚ - nedošlo k přenosu do Spedice a nebude sedět součet plateb kartou!", false);
                                                }

                                                // Logged in every case, with the shipment number and
                                                // the breadcrumb of the step that failed.
                                                Funkce.ErrorLogZapisZaznam(1, "Chyba CSOB při ukládání akce platby kartou k zásilce " + shipment_num + " pro odeslání na WWW! ("+ shipment_num_duvod +") INFORMUJTE DISPEČINK O CHYBĚ - nedošlo k přenosu do Spedice a nebude sedět součet plateb kartou!" + Environment.NewLine + ex.Message);
                                            }

                                            // Uložení čísla terminálu k účtenkám, které Terminal ID nemají
                                            string termId = intent.GetStringExtra("termId"); // Id terminálu pokud je v nastavení resultCode povoleno

                                            // The terminal id is stored only when it is non-empty.
                                            // It is trimmed and then persisted in shared
                                            // preferences under "csob_terminal_id".
                                            if ((termId != null) && (termId != ""))
                                            {
                                                GlobalVars.Terminal_ID_CSOB_aktualni = termId.Trim();
                                                Funkce.Shared_preferences_string_ulozit("csob_terminal_id", GlobalVars.Terminal_ID_CSOB_aktualni, Android.App.Application.Context);                                                
                                                try
                                                {
                                                    lock (GlobalVars.CollisionLock)
                                                    {
                                                        // Fills in only receipts of the current transport
                                                        // whose Terminal_id is the empty string. Rows
                                                        // holding NULL do not match = '' and are left as
                                                        // they are.
                                                        GlobalVars.Databaze.Execute("update CSOB_uctenka_trida set Terminal_id=? where Terminal_id = '' and ID_soupisky_local=? ", GlobalVars.Terminal_ID_CSOB_aktualni, GlobalVars.Aktualni_soupiska_TransportID); // nejsou navazane udaje ulozeny a je toto id transportu
                                                    }
                                                }
                                                catch (Exception e4)
                                                {
                                                    Funkce.ErrorLogZapisZaznam(1, "Nepovedl se update Terminal_id účtenek v lokální databázi!" + Environment.NewLine + e4.Message);
                                                }


                                            }


                                        }
                                        else if ((trxId > 0) && (trxId == activity_csob.posledniTransakce_Cislo) && (result.StartsWith("DECLINED")))
                                        {
                                            // A declined result for the transaction being retried
                                            // starts a new payment, but only when the retry prompt
                                            // is not on screen.
                                            if (activity_csob.zobrazena_hlaska_opakovani_posledni_transakce == false)
                                            {
                                                activity_csob.CSOB_zahajit_novu_platbu_po_zrusenem_opakovani_transakce();
                                            }
                                        }


                                    }
                                    catch (Exception e3)
                                    {
                                        // Covers the whole result handling above, including a null
                                        // result and failures outside the inner catches.
                                        activity_csob.RunOnUiThread(() =>
                                        {
                                            new Android.Support.V7.App.AlertDialog.Builder(activity_csob).SetTitle("CHYBA VÝSLEDKU TRANAKCE ČSOB!").SetMessage("Chyba při zpracování výsledku platby kartou! INFORMUJTE DISPEČINK O CHYBĚ - nebude sedět součet plateb kartou!" + Environment.NewLine + e3.Message).SetPositiveButton("OK", (senderAlert, args) =>
                                            {
                                            }).SetCancelable(false).Show();
                                        });
                                        Funkce.ErrorLogZapisZaznam(2, "Chyba při zpracování výsledku platby kartou! INFORMUJTE DISPEČINK O CHYBĚ - nebude sedět součet plateb kartou!" + Environment.NewLine + e3.Message);
                                    }
                                    // Runs for every transaction-end broadcast, after the handling
                                    // above, whatever the result and even after an exception was
                                    // caught.
                                    activity_csob.CSOB_vysledekPlatby(trxId, result ?? "");
                                }
                                else if (intent.Action.Equals(activity_csob.EVENT_DO_PRINT_RCPT))
                                {
                                    // The receipt is saved only when both the recipient type and
                                    // the text are present. Otherwise the broadcast is only
                                    // logged.
                                    string type = intent.GetStringExtra("type"); // typ příjemce dokladu
                                    string content = intent.GetStringExtra("content"); // Obsah dokladu
                                    Funkce.ErrorLogZapisZaznam(0, "CSOB EVENT_DO_PRINT_RCPT type " + type + " content " + Environment.NewLine + content);
                                    if ((type != null) && (content != null))
                                    {
                                        // The empty-string check is needed because Contains("") is
                                        // true for any text, which would attach every receipt to
                                        // an unset shipment.
                                        if ((activity_csob.shipment_num_string.Trim() != "") && (content.Contains(activity_csob.shipment_num_string)))
                                        {
                                            // Kontrola v textu účtenky před uložením, jestli je to ta samá zásilka
                                            activity_csob.CSOB_uctenka_ulozit(type, content, activity_csob.shipment_num_string, activity_csob.castka_platby_kartou);
                                        }
                                        else if ((activity_csob.posledniTransakce_Shipment.Trim() != "") && (content.Contains(activity_csob.posledniTransakce_Shipment)))
                                        {
                                            // Falls back to the shipment and amount of the last
                                            // unfinished transaction when the receipt text names
                                            // that shipment instead of the current one.
                                            activity_csob.CSOB_uctenka_ulozit(type, content, activity_csob.posledniTransakce_Shipment, activity_csob.posledniTransakce_Castka);
                                        }
                                        else
                                        {
                                            // A receipt that matches neither shipment is still
                                            // saved, with placeholder shipment and amount texts.
                                            activity_csob.CSOB_uctenka_ulozit(type, content, "neznamy shipment", "neznama castka");
                                        }
                                    }
                                }
                                else if (intent.Action.Equals(activity_csob.EVENT_DO_VERIFY_SIGNATURE))
                                {
                                    // nutnost ověřit podpis transakce
                                    Funkce.ErrorLogZapisZaznam(0, "CSOB EVENT_DO_VERIFY_SIGNATURE");
                                    // The signature check runs only for a known transaction id, 0
                                    // or above. Otherwise the driver gets a toast.
                                    int trxid3 = intent.GetIntExtra("trxId", -1); // Id vraceneho triger objektu nebo -1 pri neznamem Id

                                    if (trxid3 > -1)
                                    {
                                        activity_csob.CSOB_overeni_podpisu_zakaznika(trxid3);
                                    }
                                    else
                                    {
                                        Funkce.ShowToast("Neexistuje transakce k ověření!", false);
                                    }
                                }
                                else
                                {
                                    // Any other action is reported both on screen and in the error
                                    // log.
                                    Funkce.ShowToast("CSOB neznámý stav stav: " + intent.Action, false);
                                    Funkce.ErrorLogZapisZaznam(1, "CSOB neznámý stav stav: " + intent.Action);
                                }
                                break;

                            // A canceled broadcast carries no outputs to read, so it is only
                            // reported.
                            case Android.App.Result.Canceled:
                                // Stav zruseno                            
                                Funkce.ShowToast("CSOB stav zrušeno!", false);
                                Funkce.ErrorLogZapisZaznam(0, "CSOB stav zrušeno!");
                                break;

                            // Any other result code is shown with its numeric value.
                            default:
                                // Neznámý stav    
                                Funkce.ShowToast("CSOB stav neznámý výsledek: " + ResultCode.ToString(), false);
                                Funkce.ErrorLogZapisZaznam(1, "CSOB stav neznámý výsledek: " + ResultCode.ToString());
                                break;
                        }
                    }
                    else
                    {
                        // Without an activity no state can be updated, so the broadcast is dropped
                        // after a toast and a log entry.
                        Funkce.ShowToast("CHYBA CSOBbroadcastReceiver, activity_main je null!", false);
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA CSOBbroadcastReceiver, activity_main je null!");
                    }
                }
                else
                {
                    // A null context drops the broadcast in the same way.
                    Funkce.ShowToast("CHYBA CSOBbroadcastReceiver, context je null!", false);
                    Funkce.ErrorLogZapisZaznam(1, "CHYBA CSOBbroadcastReceiver, context je null!");
                }                    
            }
            catch (Exception ex)
            {
                // Catches anything not handled deeper, such as a null Action, so that OnReceive
                // never throws.
                Funkce.ShowToast("CHYBA CSOB broatcastu!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA CSOB broatcastu!" + Environment.NewLine + ex.Message);
            }
        }
       
    }
}
