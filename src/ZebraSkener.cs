/*
 * Drives a Zebra barcode scanner through the EMDK library for MainActivity and hands each decoded
 * barcode to activity.SkenujCarovyKod. The constructor asks EMDK for a manager, and OnOpened later
 * stores that manager on the activity. Zebra_InitScanner then uses it to get the default scanner
 * and attach the Data and Status handlers. Zebra_scanner_Status applies the scanner configuration
 * once on the first Idle state and re-issues Read on later Idle states. Zebra_DeinitScanner and
 * OnClosed tear the objects down in reverse order. The shared state is kept in GlobalVars flags
 * and in the activity's zebra_* fields, and every step reports its outcome in the activity's
 * footer status text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Symbol.XamarinEMDK;
using Environment = System.Environment;

namespace Spedice
{
    /// <summary>
    /// Implements the EMDK listener so that EMDK can call OnOpened and OnClosed on it. In Xamarin,
    /// a managed class that implements a Java interface has to derive from Java.Lang.Object, which
    /// is why it inherits that class.
    /// </summary>
    class ZebraSkener : Java.Lang.Object, EMDKManager.IEMDKListener
    {
        /// <summary>
        /// The EMDK objects (zebra_emdkManager, zebra_barcodeManager, zebra_scanner) and the status
        /// TextViews live on this activity, not in this class. Each method reads and writes them
        /// there, so other code using the same activity fields sees the same objects.
        /// </summary>
        private readonly MainActivity activity;
        /// <summary>
        /// Makes Zebra_SetConfig run its body once per scanner session. Zebra_DeinitScanner sets it
        /// back to false, so the next session configures the scanner again on its first Idle
        /// status.
        /// </summary>
        private bool ConfigZebra_IsSet;

        /// <summary>
        /// Does nothing beyond storing the activity unless Build.Brand or Build.Manufacturer
        /// contains ZEBRA. On other devices GlobalVars.Zarizeni_je_zebra is not touched here, and
        /// every handler below checks that flag before acting.
        /// </summary>
        public ZebraSkener(MainActivity main_activity)
        {
            activity = main_activity;
            ConfigZebra_IsSet = false;

            // ToUpper on both strings makes the match case-insensitive, so "Zebra" and "zebra"
            // also pass.
            if (Build.Brand.ToUpper().Contains("ZEBRA") || Build.Manufacturer.ToUpper().Contains("ZEBRA"))
            {
                try
                {
                    // Passing this registers the object as the listener. The result only reports
                    // whether the request succeeded, and the manager itself is delivered later
                    // through OnOpened.
                    EMDKResults emdk_res_init = EMDKManager.GetEMDKManager(Android.App.Application.Context, this);

                    // When the status is not Success, Zarizeni_je_zebra is not set here.
                    // Zebra_InitScanner, OnOpened and the event handlers then stay inactive unless
                    // the flag was set elsewhere.
                    if (emdk_res_init.StatusCode != EMDKResults.STATUS_CODE.Success)
                    {   //neco selhalo
                        Funkce.ShowToast("CHYBA vytvoření objektu Zebra EMDK manageru", false);
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA vytvoření objektu Zebra EMDK manageru");
                        activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA vytvoření objektu Zebra EMDK manageru!");
                    }
                    else
                    {   //OK
                        // Setting this flag enables the rest of the class: OnOpened will store the
                        // manager, and Zebra_InitScanner can proceed.
                        GlobalVars.Zarizeni_je_zebra = true;

                        //zobraz Zebra UI...
                        activity.textViewListZasilka_footer_zebra_status_nadpis.Visibility = Android.Views.ViewStates.Visible;
                        activity.textViewListZasilka_footer_zebra_status_text.Visibility = Android.Views.ViewStates.Visible;

                        Funkce.ErrorLogZapisZaznam(0, "Zebra EMDK manager úspěšně vytvořen.");
                        activity.RunOnUiThread(() => {
                            activity.textViewListZasilka_footer_zebra_status_text.Text = "Zebra EMDK manager úspěšně vytvořen";
                        });
                    }
                }
                catch (System.Exception ex_zebra)
                {
                    // Any exception thrown by the EMDK call is reported through a toast,
                    // Funkce.ErrorLogZapisZaznam and the status text. If it is thrown after the
                    // success branch has set Zarizeni_je_zebra, that flag stays true.
                    Funkce.ShowToast("CHYBA EMDK Zebra!" + Environment.NewLine + ex_zebra.Message, false);
                    Funkce.ErrorLogZapisZaznam(1, "CHYBA EMDK Zebra!" + Environment.NewLine + ex_zebra.Message);
                    activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA EMDK Zebra: " + ex_zebra.Message);
                }
            }
        }

        /// <summary>
        /// obsluha eventu - přijetí kódu ze skeneru
        /// </summary>
        void Zebra_DataScanner(object sender, Symbol.XamarinEMDK.Barcode.Scanner.DataEventArgs e)
        {
            // Walks down the event arguments one level at a time: e, then e.P0, then the result,
            // then the scan list. Each missing level gets its own toast, log entry and status
            // text, so the message shows where the chain stopped.
            try
            {
                // When the device is not flagged as a Zebra, the event is ignored without any
                // message.
                if (GlobalVars.Zarizeni_je_zebra)
                {
                    if (e != null)
                    {
                        if (e.P0 != null)
                        {
                            Symbol.XamarinEMDK.Barcode.ScanDataCollection scanDataCollection = e.P0;

                            // The ScanDataCollection object gives you a collection of ScanData.
                            // Each ScanData object gives you the ScanData type and the  ScanData.

                            if ((scanDataCollection != null) && (scanDataCollection.Result != null) && (scanDataCollection.Result == Symbol.XamarinEMDK.Barcode.ScannerResults.Success))
                            {
                                // Reached only when the collection reports Success. A successful
                                // result can still carry several ScanData items or none at all.
                                IList<Symbol.XamarinEMDK.Barcode.ScanDataCollection.ScanData> scanData = scanDataCollection.GetScanData();
                                // A successful result with an empty list is treated as an error
                                // case of its own ("no data") and is not passed to
                                // SkenujCarovyKod.
                                if (scanData.Count() > 0)
                                {
                                    // Each barcode in the collection is forwarded separately. Two
                                    // codes in one result produce two SkenujCarovyKod calls, in
                                    // list order.
                                    foreach (Symbol.XamarinEMDK.Barcode.ScanDataCollection.ScanData data in scanData)
                                    {
                                        // Both the log call and SkenujCarovyKod are posted to the
                                        // activity's UI thread, so the activity processes barcodes
                                        // on the UI thread wherever this event is raised.
                                        activity.RunOnUiThread(() => {
                                            Funkce.ErrorLogZapisZaznam(0, "Zebra sken: " + data.Data + Environment.NewLine + "Typ: " + data.LabelType.ToString());
                                            // A null Data value is turned into an empty string, so
                                            // SkenujCarovyKod never receives null from this
                                            // handler.
                                            activity.SkenujCarovyKod(data.Data ?? "");
                                        });
                                    }
                                }
                                else
                                {
                                    Funkce.ShowToast("Skener Zebra nevrátil žádná data!", false);
                                    Funkce.ErrorLogZapisZaznam(3, "Skener Zebra nevrátil žádná data!");
                                    activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "Skener Zebra nevrátil žádná data!");
                                }
                            }
                            else if ((scanDataCollection != null) && (scanDataCollection.Result != null) && (scanDataCollection.Result != Symbol.XamarinEMDK.Barcode.ScannerResults.Success))
                            {
                                // A non-Success result is shown as a toast with its name and
                                // description. It is logged with level 0, unlike the other error
                                // branches, and it does not change the status text.
                                Funkce.ShowToast("Výsledek skeneru Zebra: " + scanDataCollection.Result.ToString() + Environment.NewLine + scanDataCollection.Result.Description, false);
                                Funkce.ErrorLogZapisZaznam(0, "Výsledek skeneru Zebra: " + scanDataCollection.Result.ToString() + Environment.NewLine + scanDataCollection.Result.Description);
                            }
                            else
                            {
                                // e.P0 has already been checked to be non-null, so this branch is
                                // reached only when Result is null.
                                Funkce.ShowToast("Výsledek skeneru Zebra je prázdný!", false);
                                Funkce.ErrorLogZapisZaznam(3, "Výsledek skeneru Zebra je prázdný!");
                                activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "Výsledek skeneru Zebra je prázdný!");
                            }
                        }
                        else
                        {
                            // EMDK raised the event with arguments whose P0 is null, so there is
                            // no scan collection to read.
                            Funkce.ShowToast("Výsledek 'e.P0' skeneru Zebra je prázdný!", false);
                            Funkce.ErrorLogZapisZaznam(3, "Výsledek 'e.P0' skeneru Zebra je prázdný!");
                            activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "Výsledek 'e.P0' skeneru Zebra je prázdný!");
                        }
                    }
                    else
                    {
                        // The event arrived with null arguments.
                        Funkce.ShowToast("Výsledek 'e' skeneru Zebra je prázdný!", false);
                        Funkce.ErrorLogZapisZaznam(3, "Výsledek 'e' skeneru Zebra je prázdný!");
                        activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "Výsledek 'e' skeneru Zebra je prázdný!");
                    }
                }
            }
            catch (System.Exception c_ex)
            {
                // Any exception while handling a scan, including one thrown by the UI-thread
                // posting, is reported here and not passed on to EMDK.
                Funkce.ShowToast("CHYBA skenování EMDK Zebra Scanner Data!" + Environment.NewLine + c_ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA skenování EMDK Zebra Scanner Data!" + Environment.NewLine + c_ex.Message);
                activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA skenování EMDK Zebra Scanner Data: " + c_ex.Message);
            }
        }

        /// <summary>
        /// inicializace skeneru Zebra
        /// </summary>
        internal void Zebra_InitScanner()
        {
            // Safe to call repeatedly: each guard below either returns quietly or only reports why
            // nothing was done. This lets callers invoke it without first checking the current
            // state.
            try
            {
                // All three conditions must hold: the device is a Zebra,
                // ZebraSkennerChciInicializovat is set, and the scanner is not already active. If
                // any fails, the method returns without any message.
                if (GlobalVars.Zarizeni_je_zebra && GlobalVars.ZebraSkennerChciInicializovat && !GlobalVars.ZebraSkennerAktivni)
                {
                    // zebra_emdkManager stays null until OnOpened has run. A call before that only
                    // writes a status message, so a caller has to call this method again after the
                    // manager has opened.
                    if (activity.zebra_emdkManager != null)
                    {
                        // A non-null barcode manager counts as "already initialized", even when
                        // ZebraSkennerAktivni is false. Zebra_ReleaseAfterFailedInit and
                        // Zebra_DeinitScanner clear this field so that a later call can retry.
                        if (activity.zebra_barcodeManager == null)
                        {
                            try
                            {
                                // GetInstance returns the Barcode feature object as a general Java
                                // object, which is cast here to BarcodeManager.
                                activity.zebra_barcodeManager = (Symbol.XamarinEMDK.Barcode.BarcodeManager)activity.zebra_emdkManager.GetInstance(EMDKManager.FEATURE_TYPE.Barcode);
                                // Asks for the default scanning device. A null result is handled
                                // below by releasing what was acquired so far.
                                activity.zebra_scanner = activity.zebra_barcodeManager.GetDevice(Symbol.XamarinEMDK.Barcode.BarcodeManager.DeviceIdentifier.Default);
                                if (activity.zebra_scanner != null)
                                {
                                    // The handlers are attached before Enable. Status changes
                                    // raised by enabling then reach Zebra_scanner_Status, whose
                                    // Idle branch applies the configuration and starts the first
                                    // Read.
                                    activity.zebra_scanner.Data += Zebra_DataScanner;
                                    activity.zebra_scanner.Status += Zebra_scanner_Status;
                                    if (!activity.zebra_scanner.IsEnabled)
                                    {
                                        activity.zebra_scanner.Enable();
                                    }
                                    // Marked active before the friendly name is read. A failure
                                    // while reading the name is swallowed by the empty catch below
                                    // and does not undo the activation.
                                    GlobalVars.ZebraSkennerAktivni = true;
                                    try
                                    {
                                        // Reading ScannerInfo.FriendlyName is wrapped in its own
                                        // try, so only the status message is lost if it throws.
                                        string skener_nazev = "Inicializovan Zebra skener: " + activity.zebra_scanner.ScannerInfo.FriendlyName;
                                        Funkce.ErrorLogZapisZaznam(0, skener_nazev);
                                        activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = skener_nazev);
                                    }
                                    catch { }
                                }
                                else
                                {
                                    Funkce.ShowToast("CHYBA povolení skeneru EMDK Zebra, scanner je null!", false);
                                    Funkce.ErrorLogZapisZaznam(1, "CHYBA povolení skeneru EMDK Zebra, scanner je null!");
                                    activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA povolení skeneru EMDK Zebra, scanner je null!");
                                    // Undoes the partly finished setup so that
                                    // zebra_barcodeManager is null again and the check at the top
                                    // of this block lets the next call retry.
                                    Zebra_ReleaseAfterFailedInit();
                                }
                            }
                            catch (Symbol.XamarinEMDK.Barcode.ScannerException sc_ex)
                            {
                                // Scanner exceptions from GetInstance, GetDevice or Enable end
                                // here, and the partial setup is released.
                                Funkce.ShowToast("CHYBA skeneru EMDK Zebra:" + Environment.NewLine + sc_ex.Message, false);
                                Funkce.ErrorLogZapisZaznam(1, "CHYBA skeneru EMDK Zebra:" + Environment.NewLine + sc_ex.Message);
                                activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA skeneru EMDK Zebra: " + sc_ex.Message);
                                // Called after the messages so the error is reported even if the
                                // release itself fails; that method swallows its own exceptions.
                                Zebra_ReleaseAfterFailedInit();
                            }
                            catch (Exception z_ex)
                            {
                                // Any other exception gets the same cleanup, but the status text
                                // omits the exception message.
                                Funkce.ShowToast("CHYBA skeneru EMDK Zebra:" + Environment.NewLine + z_ex.Message, false);
                                Funkce.ErrorLogZapisZaznam(1, "CHYBA skeneru EMDK Zebra:" + Environment.NewLine + z_ex.Message);
                                activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA skeneru EMDK Zebra!");
                                // Releases the partial setup, as in the branch above.
                                Zebra_ReleaseAfterFailedInit();
                            }
                        }
                        else
                        {
                            // Reached when the barcode manager is already present. Nothing is
                            // reattached, so the Data and Status handlers are not subscribed
                            // twice.
                            Funkce.ErrorLogZapisZaznam(0, "Skenner EMDK Zebra je již inicializován.");
                            activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "Skenner EMDK Zebra je již inicializován.");
                        }
                    }
                    else
                    {
                        // Reports that OnOpened has not yet supplied a manager (or OnClosed has
                        // cleared it).
                        Funkce.ErrorLogZapisZaznam(0, "EMDK Zebra manažer je null.");
                        activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "EMDK Zebra manažer je null.");
                    }
                }
            }
            catch (System.Exception c_ex)
            {
                // Catches failures outside the inner block, such as an exception from the guard
                // expressions or from the messages themselves.
                Funkce.ShowToast("CHYBA inicializace skenneru EMDK Zebra!" + Environment.NewLine + c_ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA inicializace skenneru EMDK Zebra!" + Environment.NewLine + c_ex.Message);
                activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA inicializace skenneru EMDK Zebra!");
            }
        }

        /// <summary>
        /// uvolnění objektů po neúspěšné inicializaci skeneru Zebra
        /// </summary>
        private void Zebra_ReleaseAfterFailedInit()
        {
            // Each release step has its own try with an empty catch. A failure while releasing the
            // scanner therefore does not skip releasing the Barcode feature or clearing the
            // fields.
            try
            {
                // Detaches both handlers before Release so the released scanner object no longer
                // calls into this class.
                if (activity.zebra_scanner != null)
                {
                    activity.zebra_scanner.Data -= Zebra_DataScanner;
                    activity.zebra_scanner.Status -= Zebra_scanner_Status;
                    activity.zebra_scanner.Release();
                }
            }
            catch { }
            try
            {
                // The Barcode feature is released through the manager only if GetInstance had
                // returned a barcode manager.
                if (activity.zebra_barcodeManager != null && activity.zebra_emdkManager != null)
                {
                    activity.zebra_emdkManager.Release(EMDKManager.FEATURE_TYPE.Barcode);
                }
            }
            catch { }
            // Clearing both fields lets the next Zebra_InitScanner pass its barcode-manager check
            // and start over. ZebraSkennerAktivni is not touched here.
            activity.zebra_barcodeManager = null;
            activity.zebra_scanner = null;
        }

        /// <summary>
        /// deinicializace skeneru Zebra
        /// </summary>
        internal void Zebra_DeinitScanner()
        {
            // Steps run in a fixed order: cancel the pending read, detach the handlers, disable,
            // release the scanner, release the Barcode feature, then clear the fields and the
            // config flag.
            try
            {
                // Skipped when the scanner is not active or the manager is gone. The
                // ZebraSkennerAktivni reset after the try still runs in that case.
                if (GlobalVars.Zarizeni_je_zebra && GlobalVars.ZebraSkennerAktivni && activity.zebra_emdkManager != null)
                {
                    if (activity.zebra_scanner != null)
                    {
                        try
                        {
                            try
                            {
                                // Cancels the Read issued by the Idle status handler. A failure is
                                // reported but does not stop the rest of the teardown.
                                activity.zebra_scanner.CancelRead();
                            }
                            catch (Symbol.XamarinEMDK.Barcode.ScannerException c_ex)
                            {
                                Funkce.ShowToast("CHYBA zrušení čtení skeneru EMDK Zebra!" + Environment.NewLine + c_ex.Message, false);
                                Funkce.ErrorLogZapisZaznam(1, "CHYBA zrušení čtení skeneru EMDK Zebra!" + Environment.NewLine + c_ex.Message);
                                activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA zrušení čtení skeneru!");
                            }
                            // The handlers are detached before Disable. Otherwise an Idle status
                            // raised while disabling could reach Zebra_scanner_Status, which would
                            // issue Read again because ZebraSkennerAktivni is still true at this
                            // point.
                            activity.zebra_scanner.Data -= Zebra_DataScanner;
                            activity.zebra_scanner.Status -= Zebra_scanner_Status;
                            try
                            {
                                // Disable is called only on an enabled scanner. Release runs in
                                // either case, unless Disable throws.
                                if (activity.zebra_scanner.IsEnabled)
                                {
                                    activity.zebra_scanner.Disable();
                                }
                                // A ScannerException from Disable or Release is reported. The
                                // Barcode feature is still released below.
                                activity.zebra_scanner.Release();
                            }
                            catch (Symbol.XamarinEMDK.Barcode.ScannerException sc_ex)
                            {
                                Funkce.ShowToast("CHYBA uvolnění skeneru EMDK Zebra z paměti!" + Environment.NewLine + sc_ex.Message, false);
                                Funkce.ErrorLogZapisZaznam(1, "CHYBA uvolnění skeneru EMDK Zebra z paměti!" + Environment.NewLine + sc_ex.Message);
                                activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA uvolnění skeneru z paměti!");
                            }
                        }
                        catch (Symbol.XamarinEMDK.Barcode.ScannerException z_ex)
                        {
                            // Catches scanner exceptions raised outside the two inner blocks, for
                            // example while detaching the handlers.
                            Funkce.ShowToast("CHYBA zavírání EMDK Zebra!" + Environment.NewLine + z_ex.Message, false);
                            Funkce.ErrorLogZapisZaznam(1, "CHYBA zavírání EMDK Zebra!" + Environment.NewLine + z_ex.Message);
                            activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA zavírání EMDK Zebra!");
                        }
                    }
                    // Uses zebra_emdkManager, which OnClosed therefore clears only after calling
                    // this method.
                    if (activity.zebra_barcodeManager != null)
                    {
                        activity.zebra_emdkManager.Release(EMDKManager.FEATURE_TYPE.Barcode);
                    }
                    activity.zebra_barcodeManager = null;
                    activity.zebra_scanner = null;
                    // The next session configures the scanner again on its first Idle status.
                    ConfigZebra_IsSet = false;
                }
            }
            catch (System.Exception c_ex)
            {
                Funkce.ShowToast("CHYBA ukončení EMDK Zebra!" + Environment.NewLine + c_ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA ukončení EMDK Zebra!" + Environment.NewLine + c_ex.Message);
                activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA ukončení EMDK Zebra!");
            }

            // Placed outside the try, so the active flag is cleared even when the teardown threw
            // or its conditions were not met. A later Zebra_InitScanner can then pass its
            // active-flag check.
            GlobalVars.ZebraSkennerAktivni = false;
        }

        /// <summary>
        /// nastavení konfigurace Zebra skeneru - volá se z Zebra_scanner_Status (v ňom se nastaví příznak ConfigZebra_IsSet)
        /// </summary>
        private void Zebra_SetConfig()
        {
            // Reads the scanner's current configuration, changes it and writes it back with
            // SetConfig. It is called from the Idle branch of Zebra_scanner_Status and relies on
            // activity.zebra_scanner being non-null.
            try
            {
                if (!ConfigZebra_IsSet)
                {
                    // The flag is set before any setting is applied. If applying the configuration
                    // throws, it is not retried on every Idle status but stays marked as done
                    // until Zebra_DeinitScanner resets it.
                    ConfigZebra_IsSet = true;
                    Symbol.XamarinEMDK.Barcode.ScannerConfig config = activity.zebra_scanner.GetConfig();
                    // With All, parameters the scanner does not support are skipped instead of
                    // making SetConfig fail, so one config object can be used on different Zebra
                    // models.
                    config.SkipOnUnsupported = Symbol.XamarinEMDK.Barcode.ScannerConfig.SkipOnUnSupported.All;
                    config.ScanParams.DecodeLEDFeedback = true;
                    config.ScanParams.DecodeLEDFeedbackMode = Symbol.XamarinEMDK.Barcode.ScannerConfig.DecodeLEDFeedbackMode.Local;
                    config.ScanParams.DecodeLEDTime = 200;
                    config.ScanParams.DecodeHapticFeedback = false;
                    config.ReaderParams.ReaderSpecific.ImagerSpecific.LcdMode = Symbol.XamarinEMDK.Barcode.ScannerConfig.LcdMode.Enabled;
                    config.ReaderParams.ReaderSpecific.ImagerSpecific.IlluminationMode = Symbol.XamarinEMDK.Barcode.ScannerConfig.IlluminationMode.On;
                    config.ReaderParams.ReaderSpecific.ImagerSpecific.IlluminationBrightness = 4;
                    config.ReaderParams.ReaderSpecific.ImagerSpecific.AimingPattern = Symbol.XamarinEMDK.Barcode.ScannerConfig.AimingPattern.On;
                    // Symbologies set to true here are the only ones this method enables: CodaBar,
                    // Code39, Code128, DataMatrix, Ean8, Ean13, Gs1Databar, Gs1DatabarExp,
                    // MaxiCode, Pdf417, QrCode, Upca and Upce0. To accept another barcode type,
                    // change its Enabled value in this list.
                    config.DecoderParams.AustralianPostal.Enabled = false;
                    config.DecoderParams.Aztec.Enabled = false;
                    config.DecoderParams.CanadianPostal.Enabled = false;
                    config.DecoderParams.Chinese2of5.Enabled = false;
                    config.DecoderParams.CodaBar.Enabled = true;
                    config.DecoderParams.Code11.Enabled = false;
                    config.DecoderParams.Code39.Enabled = true;
                    config.DecoderParams.Code93.Enabled = false;
                    config.DecoderParams.Code128.Enabled = true;
                    config.DecoderParams.CompositeAB.Enabled = false;
                    config.DecoderParams.CompositeC.Enabled = false;
                    config.DecoderParams.DataMatrix.Enabled = true;
                    config.DecoderParams.D2of5.Enabled = false;
                    config.DecoderParams.DutchPostal.Enabled = false;
                    config.DecoderParams.Ean8.Enabled = true;
                    config.DecoderParams.Ean13.Enabled = true;
                    config.DecoderParams.Gs1Databar.Enabled = true;
                    config.DecoderParams.Gs1DatabarExp.Enabled = true;
                    config.DecoderParams.Gs1DatabarLim.Enabled = false;
                    config.DecoderParams.HanXin.Enabled = false;
                    config.DecoderParams.JapanesePostal.Enabled = false;
                    config.DecoderParams.Korean3of5.Enabled = false;
                    config.DecoderParams.I2of5.Enabled = false;
                    config.DecoderParams.Matrix2of5.Enabled = false;
                    config.DecoderParams.MaxiCode.Enabled = true;
                    config.DecoderParams.MailMark.Enabled = false;
                    config.DecoderParams.MicroPDF.Enabled = false;
                    config.DecoderParams.MicroQR.Enabled = false;
                    config.DecoderParams.Msi.Enabled = false;
                    config.DecoderParams.Pdf417.Enabled = true;
                    config.DecoderParams.QrCode.Enabled = true;
                    config.DecoderParams.Signature.Enabled = false;
                    config.DecoderParams.Tlc39.Enabled = false;
                    config.DecoderParams.TriOptic39.Enabled = false;
                    config.DecoderParams.UkPostal.Enabled = false;
                    config.DecoderParams.Upca.Enabled = true;
                    config.DecoderParams.Upce0.Enabled = true;
                    config.DecoderParams.Upce1.Enabled = false;
                    config.DecoderParams.Us4State.Enabled = false;
                    config.DecoderParams.Us4StateFics.Enabled = false;
                    config.DecoderParams.UsPostNet.Enabled = false;
                    config.DecoderParams.UsPlanet.Enabled = false;

                    config.DecoderParams.I2of5.Length1 = 7;
                    config.DecoderParams.I2of5.Length2 = 8;
                    config.DecoderParams.I2of5.VerifyCheckDigit = Symbol.XamarinEMDK.Barcode.ScannerConfig.CheckDigitType.No;
                    config.DecoderParams.I2of5.ReportCheckDigit = false;
                    config.DecoderParams.I2of5.Redundancy = true;
                    config.DecoderParams.I2of5.SecurityLevel = Symbol.XamarinEMDK.Barcode.ScannerConfig.SecurityLevel.Level1;
                    config.DecoderParams.I2of5.ConvertToEan13 = false;
                    config.DecoderParams.I2of5.ReducedQuietZone = false;

                    config.DecoderParams.Upca.Preamble = Symbol.XamarinEMDK.Barcode.ScannerConfig.Preamble.CountryAndSysChar;

                    // Nothing changes on the scanner until this call, so an exception in any
                    // assignment above leaves the previous configuration in place.
                    activity.zebra_scanner.SetConfig(config);
                    // Set after SetConfig. The Idle handler issues Read only when TriggerType is
                    // Hard, so reads start only after this line has run.
                    activity.zebra_scanner.TriggerType = Symbol.XamarinEMDK.Barcode.Scanner.TriggerTypes.Hard;
                }
            }
            catch (System.Exception c_ex)
            {
                Funkce.ShowToast("CHYBA nastavení konfigurace EMDK Zebra!" + Environment.NewLine + c_ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA nastavení konfigurace EMDK Zebra!" + Environment.NewLine + c_ex.Message);
                activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA nastavení konfigurace EMDK Zebra!");
            }
        }

        /// <summary>
        /// eventový handler pro status skeneru Zebra
        /// </summary>
        void Zebra_scanner_Status(object sender, Symbol.XamarinEMDK.Barcode.Scanner.StatusEventArgs e)
        {
            // Turns scanner states into status text. The Idle state also triggers one-time
            // configuration and re-issues Read.
            try
            {
                if (GlobalVars.Zarizeni_je_zebra)
                {
                    if (e != null)
                    {
                        if (e.P0 != null)
                        {
                            string statusStr = "";
                            // With a null State, only "Status je null!!!" is shown, and no
                            // configuration or Read happens.
                            if (e.P0.State != null)
                            {
                                Symbol.XamarinEMDK.Barcode.StatusData.ScannerStates state = e.P0.State;
                                // The scanner reports Idle both after it is enabled and when a
                                // read cycle has finished, so this branch is where configuration
                                // is applied and reads are restarted.
                                if (state == Symbol.XamarinEMDK.Barcode.StatusData.ScannerStates.Idle)
                                {
                                    statusStr = "scanner připraven";
                                    // Zebra_SetConfig checks the same flag again, so this check
                                    // only avoids the call.
                                    if (!ConfigZebra_IsSet)
                                    {
                                        //nastavení konfigurace
                                        Zebra_SetConfig();
                                    }
                                    // Read is issued only if the scanner is active, present,
                                    // enabled, has no read pending and uses the hard trigger. An
                                    // Idle status while a read is still pending therefore does not
                                    // start a second one.
                                    try
                                    {
                                        //opětovné zapnutí čtení data
                                        if (GlobalVars.ZebraSkennerAktivni && activity.zebra_scanner != null && activity.zebra_scanner.IsEnabled && !activity.zebra_scanner.IsReadPending && activity.zebra_scanner.TriggerType == Symbol.XamarinEMDK.Barcode.Scanner.TriggerTypes.Hard)
                                        {
                                            // Arms the scanner for the next trigger press. The
                                            // scan itself arrives later through Zebra_DataScanner.
                                            activity.zebra_scanner.Read();
                                        }
                                    }
                                    catch (Symbol.XamarinEMDK.Barcode.ScannerException t_ex)
                                    {
                                        // The exception text replaces the status string and is
                                        // still shown in the status text below. The one listed
                                        // message is kept out of the toast and the log, while
                                        // every other message goes to both.
                                        statusStr = t_ex.LocalizedMessage;
                                        //and hide "scan is read issued without adding data listener"
                                        if (statusStr != "Scan read is issued without adding the data listener.")
                                        {
                                            Funkce.ShowToast("CHYBA EMDK Zebra status čtení!" + Environment.NewLine + t_ex.Message, false);
                                            Funkce.ErrorLogZapisZaznam(1, "CHYBA EMDK Zebra status čtení!" + Environment.NewLine + t_ex.Message);
                                        }
                                    }
                                }
                                else if (state == Symbol.XamarinEMDK.Barcode.StatusData.ScannerStates.Waiting)
                                {
                                    // The other states only pick the text for the status line and
                                    // do not touch the scanner.
                                    statusStr = "čekání na skenování";
                                }
                                else if (state == Symbol.XamarinEMDK.Barcode.StatusData.ScannerStates.Scanning)
                                {
                                    statusStr = "skenování probíhá...";
                                }
                                else if (state == Symbol.XamarinEMDK.Barcode.StatusData.ScannerStates.Disabled)
                                {
                                    statusStr = "skenován zakázáno";
                                }
                                else if (state == Symbol.XamarinEMDK.Barcode.StatusData.ScannerStates.Error)
                                {
                                    statusStr = "chyba během skenování";
                                }
                                else
                                {
                                    // Covers any state not named above.
                                    statusStr = "neznámý status skeneru Zebra";
                                }

                                // Every state branch sets non-empty text. Only the Read exception
                                // path can leave statusStr empty or null (a null
                                // LocalizedMessage); then ?? turns it into "" and the status text
                                // is left as it was.
                                if ((statusStr ?? "") != "")
                                {
                                    // Trim removes surrounding whitespace, which matters mainly
                                    // for the exception message assigned above.
                                    activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = statusStr.Trim());
                                }
                            }
                            else
                            {
                                // When P0 or e is null, nothing is shown; only a null State gets
                                // this message.
                                activity.RunOnUiThread(() => { activity.textViewListZasilka_footer_zebra_status_text.Text = "Status je null!!!"; });
                            }
                        }
                    }
                }
            }
            catch (System.Exception c_ex)
            {
                Funkce.ShowToast("CHYBA EMDK Zebra status!" + Environment.NewLine + c_ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA EMDK Zebra status!" + Environment.NewLine + c_ex.Message);
                activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA EMDK Zebra status!");
            }
        }

        /// <summary>
        /// eventový handler pro otevření Zebra EDMK managera
        /// </summary>
        public void OnOpened(EMDKManager emdkManager)
        {
            try
            {
                if (GlobalVars.Zarizeni_je_zebra)
                {
                    // Stores the manager that GetEMDKManager asked for in the constructor. It does
                    // not start the scanner; Zebra_InitScanner must be called after this to create
                    // it.
                    activity.zebra_emdkManager = emdkManager;
                    activity.RunOnUiThread(() => {
                        activity.textViewListZasilka_footer_zebra_status_text.Text = "EMDK Zebra úspěšně otevřen...";
                    });
                }
            }
            catch (System.Exception c_ex)
            {
                Funkce.ShowToast("CHYBA otevření EMDK Zebra!" + Environment.NewLine + c_ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA otevření EMDK Zebra!" + Environment.NewLine + c_ex.Message);
                activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA otevření EMDK Zebra!");
            }
        }

        /// <summary>
        /// eventový handler pro zavření Zebra EDMK managera
        /// </summary>
        public void OnClosed()
        {
            try
            {
                // Runs only if a manager was stored by OnOpened. A second OnClosed finds it null
                // and does nothing.
                if (GlobalVars.Zarizeni_je_zebra && activity.zebra_emdkManager != null)
                {
                    //nejdříve deinicializace
                    Zebra_DeinitScanner();

                    //uvolnění Zebra EMDK manageru
                    activity.zebra_emdkManager.Release();
                    // The scanner is deinitialized first because Zebra_DeinitScanner releases the
                    // Barcode feature through this manager. Only then is the manager released and
                    // cleared, and later Zebra_InitScanner calls report a null manager until
                    // OnOpened runs again.
                    activity.zebra_emdkManager = null;
                    activity.RunOnUiThread(() => {
                        activity.textViewListZasilka_footer_zebra_status_text.Text = "EMDK Zebra uzavřen...";
                    });
                }
            }
            catch (System.Exception c_ex)
            {
                Funkce.ShowToast("CHYBA uzavření EMDK Zebra!" + Environment.NewLine + c_ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA uzavření EMDK Zebra!" + Environment.NewLine + c_ex.Message);
                activity.RunOnUiThread(() => activity.textViewListZasilka_footer_zebra_status_text.Text = "CHYBA uzavření EMDK Zebra!");
            }
        }
    }
}
