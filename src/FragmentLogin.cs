/*
 * Shows a driver sign-in dialog, sends the entered name and password to a web endpoint, and turns
 * the JSON reply into global session state and saved shared preferences. The click handler checks
 * the two fields, disables the sign-in button and starts an asynchronous form upload. The
 * completion callback sorts out network errors, plain-text server refusals, version and credential
 * errors, clock drift and missing fields, in that order. Only a reply that passes every check sets
 * GlobalVars.PrihlaseniRidiceOK to true, persists the session, raises OnPrihlaseniHotovo and
 * closes the dialog. Every failure path re-enables the button so the driver can try again.
 */
using System;
using System.Net;
using System.Collections.Specialized;
using Android.App;
using Android.Views.InputMethods;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Net;
using Android.Text;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Content;
using ZXing.Mobile;
using ZXing.Common;
using Android.Graphics;
using System.Collections.Generic;
using Newtonsoft.Json;
using ZXing;
using System.Globalization;
using Android.Support.V7.Widget;
using static Android.Views.View;
using Android.Support.V7.Widget.Helper;
using Android.Appwidget;
using static Android.Widget.Switch;
using Android.App.Admin;
using Android.Bluetooth;
using Android.Content.PM;
using System.Linq;

namespace Spedice
{
    /// <summary>
    /// A support-library DialogFragment, so the hosting activity shows it through a fragment
    /// manager and listens to OnPrihlaseniHotovo to learn how sign-in ended.
    /// </summary>
    class FragmentLogin : Android.Support.V4.App.DialogFragment
    {
        /// <summary>
        /// Label that shows the program name, build number and date. It is filled once when the
        /// view is created.
        /// </summary>
        TextView gTxtVerzeProgramu;
        /// <summary>
        /// Username input. It is kept as a field because the completion callback reads it again to
        /// store the trimmed username after a successful sign-in.
        /// </summary>
        EditText gTxtUsername;
        EditText gTxtPassword;
        /// <summary>
        /// Kept as a field so the request and callback code can disable it while a request is
        /// pending and enable it again afterwards.
        /// </summary>
        Button gBtnPrihlasit;

        /// <summary>
        /// Raised with the driver's first and last name on success, or with the marker text
        /// "STAHNOUT VERZI PROGRAMU" in both arguments when the server rejects the app version.
        /// Subscribers must tell these two cases apart by the argument values.
        /// </summary>
        public event EventHandler<OnPrihlaseniEventArgs> OnPrihlaseniHotovo;

        /// <summary>
        /// Inflates the sign-in layout, wires the help and sign-in buttons, and gives focus to the
        /// username field.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = inflater.Inflate(Resource.Layout.popuploginridic, container, false);
            // Stops a tap outside the dialog from closing it, so the driver cannot skip sign-in by
            // tapping past it.
            this.Dialog.SetCanceledOnTouchOutside(false);

            gTxtVerzeProgramu = view.FindViewById<TextView>(Resource.Id.txtVerzeProgramu);
            // Builds a label such as "verze programu X v.N, datum D" from three GlobalVars values.
            // The beta number is turned into a string explicitly before it is joined.
            gTxtVerzeProgramu.Text = "verze programu " + GlobalVars.VerzeNazev + " v." + GlobalVars.BetaverzeCislo.ToString() + ", datum " + GlobalVars.VerzeDatum;

            Button gBtnNapoveda = view.FindViewById<Button>(Resource.Id.nap_btnNapoveda);
            // Opens the help web page in whatever app handles ACTION_VIEW for the URI. If no such
            // app exists, StartActivity throws; the catch logs the error and shows a toast so the
            // dialog stays usable.
            gBtnNapoveda.Click += (sender, e) =>
            {
                try
                {
                    Android.Net.Uri uri = Android.Net.Uri.Parse("https://napoveda.example/spedice-ridic-napoveda-programu/");

                    Intent intent = new Intent(Intent.ActionView, uri);
                    StartActivity(intent);
                }
                catch (Exception ex)
                {
                    Funkce.ErrorLogZapisZaznam(1, "CHYBA spuštění nápovědy na webu!" + System.Environment.NewLine + ex.Message);
                    Funkce.ShowToast("CHYBA spuštění aktivity nápovědy na webu!" + System.Environment.NewLine + ex.Message, false);
                }
            };

            gTxtUsername = view.FindViewById<EditText>(Resource.Id.txtUsernameRidic);
            gTxtPassword = view.FindViewById<EditText>(Resource.Id.txtHesloRidic);
            gBtnPrihlasit = view.FindViewById<Button>(Resource.Id.loginridic_btnPrihlasit);
            // The handler is attached once per created view, so each click starts exactly one
            // request.
            gBtnPrihlasit.Click += GBtnPrihlasit_Click;
            // Upper-cases letters as they are typed, so the username is always sent in capitals.
            gTxtUsername.SetFilters(new IInputFilter[] { new InputFilterAllCaps() });

            // 05.05.2021 - Nastaveni focus fieldu - za předpokladu, že je "aktivní focus"
            if (gTxtUsername.Focusable)
            {
                // Takes focus only when the field can take it, so the driver can type the username
                // at once.
                gTxtUsername.RequestFocus();                
            }

            return view;
        }

        /// <summary>
        /// Sets up the dialog window. DismissKeyboard then hides the soft keyboard so it does not
        /// cover the dialog when it first opens.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            try
            {
                // Menu tohoto Dialog Fragmentu nemá být po stisknutí OK manipluovatelné
                this.Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

                // Vložíme animaci fragmentu...
                base.OnActivityCreated(savedInstanceState);
                // The animation style has to be set after base.OnActivityCreated, once the dialog
                // window is fully set up.
                this.Dialog.Window.Attributes.WindowAnimations = Resource.Style.ActivityDialogAnimation;

                // Runs last, after the window is configured, so the view and its window token
                // exist when the keyboard is hidden.
                DismissKeyboard();
            }
            catch (Exception ex)
            {
                // Any setup failure is shown three ways: in a dialog, in a toast and in the error
                // log. The sign-in dialog itself stays open.
                new Android.App.AlertDialog.Builder(base.Activity)
                    .SetTitle("Chyba FragmentPrihlaseni!")
                    .SetMessage(ex.Message)
                    .SetPositiveButton("OK", (senderAlert, args) => { })
                    .Show();
                Toast.MakeText(base.Activity, "Chyba FragmentPrihlaseni! " + ex.Message, ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba FragmentPrihlaseni: " + ex.Message);
            }
        }

        // Button: Přihlášení
        void GBtnPrihlasit_Click(object sender, EventArgs e)
        {
            // Whitespace-only input counts as empty. The button stays enabled on these early
            // returns because it has not been disabled yet.
            if (gTxtUsername.Text.Trim() == "")
            {
                new Android.App.AlertDialog.Builder(base.Activity)
                    .SetTitle("Přihlášení řidiče")
                    .SetMessage("Zadejte uživatelské jméno!")
                    .SetPositiveButton("OK", (senderAlert, args) => { })
                    .Show();
                Toast.MakeText(base.Activity, "Zadejte uživatelské jméno!", ToastLength.Long).Show();

                return;
            }
            if (gTxtPassword.Text.Trim() == "")
            {
                new Android.App.AlertDialog.Builder(base.Activity)
                    .SetTitle("Přihlášení řidiče")
                    .SetMessage("Zadejte heslo!")
                    .SetPositiveButton("OK", (senderAlert, args) => { })
                    .Show();
                Toast.MakeText(base.Activity, "Zadejte heslo!", ToastLength.Long).Show();

                return;
            }

            try
            {
                // Clears the signed-in flag before the request, so a failed or abandoned attempt
                // never leaves a stale success from an earlier sign-in.
                GlobalVars.PrihlaseniRidiceOK = false;

                // 07.11.2022 Častý problém s nejednoznačným přihlašováním (chybně nastavený čas). Enabled control jen v případě, že 
                // proběhla komunikace se serverem -> zpřístupnění ovládacích prvků pro opětovnou akci
                gBtnPrihlasit.Enabled = false;

                // Sends the trimmed values. If the request cannot even start, LoginRidicePHP
                // handles that itself and enables the button again.
                LoginRidicePHP(gTxtUsername.Text.Trim(), gTxtPassword.Text.Trim());
            }
            catch (Exception ex)
            {
                new Android.App.AlertDialog.Builder(base.Activity)
                    .SetTitle("Chyba řihlášení řidiče")
                    .SetMessage(ex.Message)
                    .SetPositiveButton("OK", (senderAlert, args) => { })
                    .Show();
                Toast.MakeText(base.Activity, "Chyba řihlášení řidiče! " + ex.Message, ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba řihlášení řidiče: " + ex.Message);
            }
        }

        // Přihlášení uživatele
        void LoginRidicePHP(string jmeno, string heslo)
        {
            string url = "https://objednavky.example/procedure/app_login.php";

            WebClient webClient = new WebClient();
            // Caching is turned off so every sign-in reaches the server and its reply is never
            // served from a cache.
            webClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

            var _url = new System.Uri(url);
            var requestParameters = new NameValueCollection();
            requestParameters.Add("user", Funkce.Zasifrovat_Desifrovat_Heslo(jmeno, true));
            requestParameters.Add("pwd", Funkce.Zasifrovat_Desifrovat_Heslo(heslo, true));
            requestParameters.Add("ver", GlobalVars.VerzeCislo.ToString());
            // Sends the branch code currently held in GlobalVars. On a first sign-in this may
            // still be the default value, and a successful reply replaces it.
            requestParameters.Add("kod_pobocky", GlobalVars.Stredisko_velralor);
            requestParameters.Add("typ_spojeni", "remote");                             // předávám identifikaci pro logování v databázi

            // Přidáváme event handler
            webClient.UploadValuesCompleted += LoginRidicPHP_UploadValuesCompleted;

            try
            {                
                // Odesíláme asynchroně
                webClient.UploadValuesAsync(_url, requestParameters);
            }
            catch (Exception ex)
            {
                // Only errors thrown while starting the upload land here. Errors during the
                // transfer arrive later in e.Error, so the button is enabled again here to allow a
                // retry.
                gBtnPrihlasit.Enabled = true;
                new Android.App.AlertDialog.Builder(base.Activity)
                .SetTitle("Chyba www")
                .SetMessage("Chyba kontaktování www serveru při přihlášení!" + System.Environment.NewLine + ex.Message)
                .SetPositiveButton("OK", (senderAlert, args) => { })
                .Show();
                Toast.MakeText(base.Activity, "Chyba kontaktování www serveru při přihlášení!" + ex.Message, ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba kontaktování www serveru při přihlášení: " + System.Environment.NewLine + url + System.Environment.NewLine + ex.Message);
            }
        }

        // Callback
        void LoginRidicPHP_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            // Enabled again first so every outcome below, success or failure, leaves the button
            // usable.
            gBtnPrihlasit.Enabled = true;

            // Kontrola chyby
            if (e.Error != null)
            {
                // Connectivity problems are recognised by substrings of the exception message. A
                // match is logged with level 0 and reported as "no internet" rather than as a
                // server fault.
                if (
                    e.Error.Message.Contains("Network is unreachable") ||
                    e.Error.Message.Contains("NameResolutionFailure") ||
                    e.Error.Message.Contains("Connection refused") ||
                    e.Error.Message.Contains("Connection timed out") ||
                    e.Error.Message.Contains("The operation has timed out") ||
                    e.Error.Message.Contains("ReceiveFailure") ||
                    e.Error.Message.Contains("Network subsystem is down") ||
                    e.Error.Message.Contains("No route to host")
                    )
                {
                    // Nemáme signál
                    Funkce.ErrorLogZapisZaznam(0, "CHYBA internetu při stažení údajů o uživateli: " + e.Error.Message);
                    Funkce.ShowToast("Není připojení na internet. Údaje o uživateli nebyly staženy.", false);
                    new Android.App.AlertDialog.Builder(this.Context)
                        .SetTitle("Chyba internetu")
                        .SetMessage("Údaje o uživateli nebyly staženy!" + System.Environment.NewLine + e.Error.Message)
                        .SetPositiveButton("OK", (senderAlert, args) => { })
                        .Show();
                }
                else
                {
                    // konkrétní problém s odesíláním dat na https server -> zkusíme přepnout na záložní server, také přes https
                    if (
                        e.Error.Message.Contains("TrustFailure") &&
                        e.Error.Message.Contains("Authentication failed")
                        )
                    {
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA certifikátu webu!" + System.Environment.NewLine + e.Error.Message);
                        Funkce.ShowToast("CHYBA certifikátu webu!" + System.Environment.NewLine + e.Error.Message, false);
                        new Android.App.AlertDialog.Builder(this.Context)
                            .SetTitle("CHYBA certifikátu webu!")
                            .SetMessage("Bude proveden pokus o přepnutí na záložní doménu, opakujte akci..." + System.Environment.NewLine + e.Error.Message)
                            .SetPositiveButton("OK", (senderAlert, args) => { })
                            .Show();

                        // Nastavení HTTP / HTTPS adresy
                        Funkce.WWW_adresa_VELRALOR_https_http_otestujNastav();
                    }
                    else
                    {
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA při stažení údajů o uživateli: " + e.Error.Message);
                        Funkce.ShowToast("CHYBA při stažení údajů o uživateli!" + System.Environment.NewLine + e.Error.Message, false);
                        new Android.App.AlertDialog.Builder(this.Context)
                            .SetTitle("CHYBA")
                            .SetMessage("při stažení údajů o uživateli!" + System.Environment.NewLine + e.Error.Message)
                            .SetPositiveButton("OK", (senderAlert, args) => { })
                            .Show();
                    }
                }
                // Every transport error ends here, so e.Result is never read when e.Error is set.
                return;
            }

            // Konverze dat
            string result = "";
            try
            {
                // If decoding throws, result stays an empty string and the checks below run on
                // that empty text.
                result = System.Text.Encoding.UTF8.GetString(e.Result);
            }
            catch (Exception ex)
            {
                new Android.App.AlertDialog.Builder(base.Activity)
                .SetTitle("Chyba")
                .SetMessage("Chyba získání dat ze serveru při přihlášení!" + System.Environment.NewLine + ex.Message)
                .SetPositiveButton("OK", (senderAlert, args) => { })
                .Show();
                Toast.MakeText(base.Activity, "Chyba získání dat ze serveru při přihlášení!" + ex.Message, ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba získání dat ze serveru při přihlášení: " + ex.Message);
            }

            // Kontrola chyby DB serveru
            if (result.ToUpper().Contains("SLUZBA JE DOCASNE NEDOSTUPNA"))
            {
                Funkce.ShowToast("Přihlášení se nezdařilo - webová služba je dočasně nedostupná.", false);
                Funkce.ErrorLogZapisZaznam(0, "Přihlášení se nezdařilo - webová služba je dočasně nedostupná.");
                return;
            }

            // Kontrola IP adresy
            if (result.ToUpper().Contains("SPATNA IP ADRESA"))
            {
                Funkce.ShowToast("Přihlášení se nezdařilo - špatná IP adresa, kontaktujte IT podporu!", false);
                Funkce.ErrorLogZapisZaznam(0, "Přihlášení se nezdařilo - špatná IP adresa, kontaktujte IT podporu!");
                return;
            }

            // Kontrola CHYBA limit
            if (result.ToUpper().Contains("PREKROCEN LIMIT"))
            {
                Funkce.ShowToast("Přihlášení se nezdařilo - překročen limit komunikace, kontaktujte IT podporu!" + System.Environment.NewLine + result, false);
                Funkce.ErrorLogZapisZaznam(0, "Přihlášení se nezdařilo - překročen limit komunikace, kontaktujte IT podporu!" + System.Environment.NewLine + result);
                return;
            }

            // Přiřazujeme data do objektu
            List<PrihlaseniPHPJson> JsonKomplet = null;
            try
            {
                JsonKomplet = JsonConvert.DeserializeObject<List<PrihlaseniPHPJson>>(result);
            }
            catch (Exception ex)
            {
                // A reply that cannot be parsed also clears any saved sign-in, so a previous
                // session is not left active. The raw reply is written to the log.
                Funkce.OdhlasitUzivatele_VymazatSharedPreferences();
                new Android.App.AlertDialog.Builder(base.Activity)
                    .SetTitle("Chyba přihlášení Spedice!")
                    .SetMessage("Nepodařilo se dekódovat vrácená data pro přihlášení, není možné pokračovat! Kontaktujte IT podporu." + System.Environment.NewLine + ex.Message)
                    .SetPositiveButton("OK", (senderAlert, args) => { })
                    .Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba přihlášení Spedice! Nepodařilo se dekódovat vrácená data pro přihlášení, není možné pokračovat!" + System.Environment.NewLine + ex.Message + System.Environment.NewLine + "Stažená Data: " + result);
            }

            // A null or empty list falls through to the final else branch, which clears the saved
            // session and reports that no data came back.
            if (JsonKomplet != null && JsonKomplet.Count > 0)
            {
                // V hlášce je chyba
                if (JsonKomplet[0].Chyba != null)
                {
                    // The error number arrives as a string. A value of 2 or more means the
                    // installed version is no longer supported.
                    Int32 i_version_type = Funkce.StringToInt(JsonKomplet[0].Chyba_cislo ?? "") ;

                    // 1.) verze programu - kontrola verze, typ 2 znamená, že se jedná o starou verzi nepodporovanou -> nutno stáhnout novou
                    if (i_version_type >= 2)
                    {
                        Funkce.OdhlasitUzivatele_VymazatSharedPreferences();

                        // Dialogy
                        new Android.App.AlertDialog.Builder(base.Activity)
                            .SetTitle("PROBLÉM VERZE PROGRAMU!")
                            .SetMessage(
                                "Máte nainstalovanou starou verzi programu, která již není podporována!" + System.Environment.NewLine +
                                "Prosím stáhněte a nainstalujte si aktuální verzi programu..." + System.Environment.NewLine +
                                JsonKomplet[0].Chyba)
                            .SetPositiveButton("OK stáhnout", (senderAlert, args) =>
                            {
                                // Raised only when the driver presses the button. The dialog
                                // cannot be cancelled, so this is the only way out, and the
                                // sign-in dialog is not dismissed here.
                                OnPrihlaseniHotovo(this, new OnPrihlaseniEventArgs("STAHNOUT VERZI PROGRAMU", "STAHNOUT VERZI PROGRAMU"));
                            })
                            .SetCancelable(false)
                            .Show();

                        return;
                    }
                }

                // 2.) Běžná chyba
                if (JsonKomplet[0].Chyba != null)
                {
                    string SadaMsg = "Chyba přihlášení!";
                    string TextMsg = "Přihlášení nebylo úspěšné!" + System.Environment.NewLine + JsonKomplet[0].Chyba;


                    // Kontrola chyby login - jiná hláška
                    if (JsonKomplet[0].Chyba.ToUpper().Contains("CHYBA LOGIN"))
                    {                        
                        SadaMsg = "Chybné přihlášení!";
                        TextMsg = "Zkontolujte správné zadání jména a hesla!";
                    }


                    // Odhlášení uživatele odstraněním sharedpreferences
                    Funkce.OdhlasitUzivatele_VymazatSharedPreferences();

                    // Dialogy
                    new Android.App.AlertDialog.Builder(base.Activity)
                        .SetTitle(SadaMsg)
                        .SetMessage(TextMsg)
                        .SetPositiveButton("OK", (senderAlert, args) => { })
                        .Show();
                    // Logs the server's error text for every credential or general failure,
                    // including the "CHYBA LOGIN" case.
                    Funkce.ErrorLogZapisZaznam(1, "Chybné přihlášení jméno nebo heslo: " + JsonKomplet[0].Chyba);
                    return;
                }

                // Načítáme potřebné údaje
                GlobalVars.UsernameRidic = gTxtUsername.Text.Trim();
                GlobalVars.JmenoRidic = Funkce.Zasifrovat_Desifrovat_Heslo(JsonKomplet[0].Jmeno ?? "", false);
                GlobalVars.PrijmeniRidic = Funkce.Zasifrovat_Desifrovat_Heslo(JsonKomplet[0].Prijmeni ?? "", false);
                // The globals are overwritten here, before the clock and field checks. A later
                // failure therefore leaves them changed while PrihlaseniRidiceOK stays false.
                GlobalVars.PobockaAktualni = Funkce.StringToInt(JsonKomplet[0].Id_pobocka ?? "");
                GlobalVars.Stredisko_velralor = JsonKomplet[0].Velralor_kod_pobocky ?? "";
                string pozadovane_stredisko_velralor = JsonKomplet[0].Velralor_kod_pobocky_pozadovany ?? "";
                GlobalVars.IdGlobalRidice = Funkce.StringToInt(JsonKomplet[0].Globalni_id_uzivatel ?? "");

                double geocode_lat = Funkce.StringToDouble(JsonKomplet[0].Geocode_lat ?? "");
                double geocode_lng = Funkce.StringToDouble(JsonKomplet[0].Geocode_lng ?? "");

                // Coordinates are stored only when both are greater than zero. Zero, missing,
                // southern or western values keep the previous branch position.
                if (geocode_lng > 0 && geocode_lat > 0)
                {
                    GlobalVars.GpsPolohaStrediskaFofru_sirka = geocode_lat;
                    GlobalVars.GpsPolohaStrediskaFofru_delka = geocode_lng;

                    // Shared preferences store float rather than double, so each value is turned
                    // into a string and then parsed as a float before it is saved.
                    float geocode_lat_f = Funkce.StringToFloat(geocode_lat.ToString());
                    float geocode_lng_f = Funkce.StringToFloat(geocode_lng.ToString());
                    Funkce.Shared_preferences_float_ulozit("GpsPolohaStrediskaFofru_sirka", geocode_lat_f, this.Context);
                    Funkce.Shared_preferences_float_ulozit("GpsPolohaStrediskaFofru_delka", geocode_lng_f, this.Context);
                }

                // Kontrola času - vzdálenost času zařízení vůči času serveru < 10 minut
                DateTime datecaszarizeni_datecas_serveru = DateTime.Now;
                // The server time is parsed with the cs-CZ culture, so day-month order and
                // separators follow Czech formatting.
                CultureInfo MyCultureInfo = CultureInfo.CreateSpecificCulture("cs-CZ");
                DateTimeStyles MyDateTimeStyles = DateTimeStyles.None;
                DateTime.TryParse(JsonKomplet[0].Datum_cas_serveru ?? "", MyCultureInfo, MyDateTimeStyles, out datecaszarizeni_datecas_serveru);
                // Math.Abs catches drift in both directions. For example, with a device time of
                // 10:12 and a server time of 10:00 the difference is 12 minutes, which is over 10
                // and triggers the warning. An unparseable server time gives MinValue, so the
                // difference is huge and the warning is always shown.
                if (Math.Abs((DateTime.Now - datecaszarizeni_datecas_serveru).TotalMinutes) > 10)
                {
                    new Android.App.AlertDialog.Builder(base.Activity)
                        .SetTitle("ROZDÍLNÝ ČAS SERVERU!")
                        .SetMessage(
                            "POZOR! Na telefonu je nastaven přiliš rozdílný čas od času serveru, komunikace v systému VELRALOR bude chybná!" + System.Environment.NewLine +
                            "Čas serveru: " + datecaszarizeni_datecas_serveru.ToString("g") + System.Environment.NewLine +
                            "rozdíl minut: " + Math.Round((DateTime.Now - datecaszarizeni_datecas_serveru).TotalMinutes).ToString() + System.Environment.NewLine +
                            System.Environment.NewLine +
                            "Nastavte na telefonu správný datum a čas a proveďte opětnovné přihlášení!")
                        .SetPositiveButton("OK", (senderAlert, args) =>
                        {
                            // Opens the system date and time settings when OK is pressed. The
                            // dialog cannot be cancelled, so the driver always sees this choice.
                            Intent intentNastaveni = new Intent();
                            intentNastaveni.SetAction(Android.Provider.Settings.ActionDateSettings);
                            StartActivity(intentNastaveni);
                        })
                        .SetCancelable(false)
                        .Show();

                    Funkce.ErrorLogZapisZaznam(0, "POZOR! Přiliš rozdílný datum a čas serveru!" + System.Environment.NewLine + JsonKomplet[0].Datum_cas_serveru + System.Environment.NewLine + datecaszarizeni_datecas_serveru.ToString("g") + System.Environment.NewLine + "rozdíl minut: " + Math.Round((DateTime.Now - datecaszarizeni_datecas_serveru).TotalMinutes).ToString());

                    // Stops before the session is saved, so the driver has to sign in again after
                    // correcting the clock.
                    return;
                }
                else
                {
                    // Clock checks that pass are logged too, with the raw and parsed server time
                    // and the rounded minute difference.
                    Funkce.ErrorLogZapisZaznam(0, "Datum a čas serveru OK: " + JsonKomplet[0].Datum_cas_serveru + System.Environment.NewLine + datecaszarizeni_datecas_serveru.ToString("g") + System.Environment.NewLine + "rozdíl minut: " + Math.Round((DateTime.Now - datecaszarizeni_datecas_serveru).TotalMinutes).ToString());
                }


                // Kontroly
                if (GlobalVars.PrijmeniRidic.Trim() == "")
                {
                    GlobalVars.PrihlaseniRidiceOK = false;
                    new Android.App.AlertDialog.Builder(base.Activity)
                        .SetTitle("Chybí příjmení řidiče!")
                        .SetMessage("Systém vrátil prázdné příjmení řidiče. Nebude možné pokračovat!")
                        .SetPositiveButton("OK", (senderAlert, args) => { })
                        .Show();
                    Toast.MakeText(base.Activity, "Chybí příjmení řidiče, nebude možné pokračovat!" + System.Environment.NewLine + JsonKomplet[0].Prijmeni, ToastLength.Long).Show();
                    Funkce.ErrorLogZapisZaznam(1, "Chybí příjmení řidiče: " + GlobalVars.UsernameRidic);

                    return;
                }
                else if (GlobalVars.PobockaAktualni <= 0)
                {
                    GlobalVars.PrihlaseniRidiceOK = false;
                    new Android.App.AlertDialog.Builder(base.Activity)
                        .SetTitle("Chybí číslo pobočky!")
                        .SetMessage("Systém nevrátil číslo pobočky Spedice. Nebude možné pokračovat!")
                        .SetPositiveButton("OK", (senderAlert, args) => { })
                        .Show();
                    Toast.MakeText(base.Activity, "Chybí číslo pobočky, nebude možné pokračovat!" + System.Environment.NewLine + JsonKomplet[0].Id_pobocka, ToastLength.Long).Show();
                    Funkce.ErrorLogZapisZaznam(1, "Chybí číslo pobočky: " + GlobalVars.UsernameRidic);
                    return;
                }
                else if (GlobalVars.Stredisko_velralor.Trim() == "")
                {
                    GlobalVars.PrihlaseniRidiceOK = false;
                    new Android.App.AlertDialog.Builder(base.Activity)
                        .SetTitle("Chybí středisko!")
                        .SetMessage("Systém vrátil prázdné středisko systému VELRALOR. Nebude možné pokračovat!")
                        .SetPositiveButton("OK", (senderAlert, args) => { })
                        .Show();
                    Toast.MakeText(base.Activity, "Chybí středisko systému VELRALOR, nebude možné pokračovat!" + System.Environment.NewLine + JsonKomplet[0].Velralor_kod_pobocky, ToastLength.Long).Show();
                    Funkce.ErrorLogZapisZaznam(1, "Chybí středisko systémá VELRALOR: " + GlobalVars.UsernameRidic);

                    return;
                }
                else if (GlobalVars.IdGlobalRidice <= 0)
                {
                    GlobalVars.PrihlaseniRidiceOK = false;
                    new Android.App.AlertDialog.Builder(base.Activity)
                        .SetTitle("Chybí ID uživatele!")
                        .SetMessage("Systém nevrátil ID uživatele Spedice. Nebude možné pokračovat!")
                        .SetPositiveButton("OK", (senderAlert, args) => { })
                        .Show();
                    Toast.MakeText(base.Activity, "Chybí ID uživatele Spedice, nebude možné pokračovat!" + System.Environment.NewLine + JsonKomplet[0].Globalni_id_uzivatel, ToastLength.Long).Show();
                    Funkce.ErrorLogZapisZaznam(1, "Chybí ID uživatele Spedice: " + GlobalVars.UsernameRidic);

                    return;
                }
                else
                {
                    // This is the only place the flag becomes true. The sign-in time is recorded
                    // here and saved below.
                    GlobalVars.PrihlaseniRidiceOK = true;
                    GlobalVars.PosledniPrihlaseniRidiceDatum = DateTime.Now;
                }

                // Uložení Shared Preferences zde. Při logoutu, musí být smazány
                Funkce.Shared_preferences_int_ulozit("pobocka", GlobalVars.PobockaAktualni, base.Activity);
                Funkce.Shared_preferences_string_ulozit("stredisko_velralor", GlobalVars.Stredisko_velralor, base.Activity);
                Funkce.Shared_preferences_bool_ulozit("prihlaseni_ridice_ok", GlobalVars.PrihlaseniRidiceOK, base.Activity);
                Funkce.Shared_preferences_string_ulozit("ridic_username", GlobalVars.UsernameRidic, base.Activity);
                Funkce.Shared_preferences_string_ulozit("ridic_jmeno", GlobalVars.JmenoRidic, base.Activity);
                Funkce.Shared_preferences_string_ulozit("ridic_prijmeni", GlobalVars.PrijmeniRidic, base.Activity);
                Funkce.Shared_preferences_int_ulozit("ridic_id_global", GlobalVars.IdGlobalRidice, base.Activity);
                // The "R" format gives an RFC1123 string, which round-trips without depending on
                // the device culture.
                Funkce.Shared_preferences_string_ulozit("ridic_datum_posledni_login", GlobalVars.PosledniPrihlaseniRidiceDatum.ToString("R"), base.Activity);

                // Volání eventu - FragmentPrihlaseni je zavřen
                // Končíme zde
                OnPrihlaseniHotovo(this, new OnPrihlaseniEventArgs(GlobalVars.JmenoRidic, GlobalVars.PrijmeniRidic));
                Dismiss();
            }
            else
            {
                // Clears the saved session so the app does not carry on with an earlier driver's
                // data.
                Funkce.OdhlasitUzivatele_VymazatSharedPreferences();
                new Android.App.AlertDialog.Builder(base.Activity)
                    .SetTitle("Chyba přihlášení Spedice!")
                    .SetMessage("Nebyly vráceny data pro přihlášení, není možné pokračovat! Kontaktujte IT podporu.")
                    .SetPositiveButton("OK", (senderAlert, args) => { })
                    .Show();

                Funkce.ErrorLogZapisZaznam(1, "Nebyly vráceny data pro přihlášení, není možné pokračovat! Kontaktujte IT podporu." + System.Environment.NewLine + "Stažená Data: " + result);
            }
        }

        // Malá komprimovaná třída pouze na přihlášení
        internal class PrihlaseniPHPJson
        {
            [JsonProperty("CHYBA_CISLO")]
            internal string Chyba_cislo { get; set; }

            [JsonProperty("CHYBA")]
            internal string Chyba { get; set; }

            [JsonProperty("JMENO")]
            internal string Jmeno { get; set; }

            [JsonProperty("PRIJMENI")]
            internal string Prijmeni { get; set; }

            [JsonProperty("ID_POBOCKA")]
            internal string Id_pobocka { get; set; }

            [JsonProperty("GLOBALNI_ID_UZIVATEL")]
            internal string Globalni_id_uzivatel { get; set; }

            [JsonProperty("VELRALOR_KOD_POBOCKY")]
            internal string Velralor_kod_pobocky { get; set; }

            [JsonProperty("VELRALOR_KOD_POBOCKY_POZADOVANY")]
            internal string Velralor_kod_pobocky_pozadovany { get; set; }

            [JsonProperty("GEOCODE_LAT")]
            internal string Geocode_lat { get; set; }

            [JsonProperty("GEOCODE_LNG")]
            internal string Geocode_lng { get; set; }

            [JsonProperty("SERVER_DATETIME")]
            internal string Datum_cas_serveru { get; set; }

            [JsonProperty("DB_HOST")]
            internal string DB_host { get; set; }

            [JsonProperty("DB_PORT")]
            internal string DB_port { get; set; }

            [JsonProperty("DB_PATH_ALIAS")]
            internal string DB_path_alias { get; set; }

            [JsonProperty("DB_USER")]
            internal string DB_user { get; set; }

            [JsonProperty("DB_PWD")]
            internal string DB_pwd { get; set; }
        }

        /// <summary>
        /// Hides the soft keyboard on the UI thread. It does nothing when the fragment has no view
        /// yet, because without a view there is no window token to pass.
        /// </summary>
        internal void DismissKeyboard()
        {
            try
            {
                Activity.RunOnUiThread(() =>
                {
                    // Skrytí klávesnice
                    if (View != null)
                    {
                        InputMethodManager imm = InputMethodManager.FromContext(Android.App.Application.Context);
                        // NotAlways leaves a keyboard open if the user opened it explicitly, and
                        // hides it only if it was shown implicitly.
                        imm.HideSoftInputFromWindow(View.WindowToken, HideSoftInputFlags.NotAlways);
                    }
                });
            }
            catch (Exception ex)
            {
                // Errors from scheduling the work on the UI thread are logged and shown as a
                // toast, and are not thrown further.
                Funkce.ErrorLogZapisZaznam(1, "CHYBA! Nepovodlo se schovat klávesnici: " + ex.Message);
                Funkce.ShowToast("CHYBA! Nepovodlo se schovat klávesnici!" + System.Environment.NewLine + ex.Message, false);
            }
        }
    }
}
