/*
 * A dialog for writing a text message to the phone number held in GlobalVars.StringPredaniTextu.
 * The number field starts from that global and writes every edit back to it. Picking one of the
 * spinner's templates replaces the message text. The send button checks the global number, then
 * raises OnSmsHotovo with the message and closes. The message is only handed to the event handler;
 * nothing is sent from this class.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using static Android.Widget.AdapterView;

namespace Spedice
{
    /// <summary>
    /// Carries the final message text to the handler of OnSmsHotovo.
    /// </summary>
    public class OnSmsEventArgs : EventArgs
    {
        private string smsZprava;

        public string SmsZprava
        {
            get { return smsZprava; }
            set { smsZprava = value; }
        }

        public OnSmsEventArgs(string sms)
        {
            SmsZprava = sms;
        }
    }

    class FragmentSMS : Android.Support.V4.App.DialogFragment
    {
        EditText telefonniCislo;
        Spinner spinnerSmsPredlohy;
        EditText etxtSms;
        Button btnPoslatSms;
        
        public event EventHandler<OnSmsEventArgs> OnSmsHotovo;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.fragment_sms, container, false);
            // Touches outside the dialog do not dismiss it, so only the send button or back
            // navigation closes it.
            this.Dialog.SetCanceledOnTouchOutside(false);

            //Získání ovládacích prvků na FragmentSMS
            telefonniCislo = view.FindViewById<EditText>(Resource.Id.telefonniCislo);
            spinnerSmsPredlohy = view.FindViewById<Spinner>(Resource.Id.spinnerSmsPredlohy);
            etxtSms = view.FindViewById<EditText>(Resource.Id.etxtSms);
            btnPoslatSms = view.FindViewById<Button>(Resource.Id.btnPoslatSms);

            btnPoslatSms.Click += BtnPposlatSms_Click;

            // The global is both the starting value and, through TextChanged below, the place
            // where every edit is stored.
            telefonniCislo.Text = Spedice.GlobalVars.StringPredaniTextu;

            telefonniCislo.TextChanged += TelefonniCislo_TextChanged;

            long tel_cislo;
            // Spaces and plus signs are stripped before parsing. For example, "+420 123 456 789"
            // becomes 420123456789 and passes, while text with dashes or letters fails to parse,
            // leaves 0 and triggers the warning.
            long.TryParse(Spedice.GlobalVars.StringPredaniTextu.Trim().Replace(" ", "").Replace("+", ""), out tel_cislo);
            if(tel_cislo <= 0)
            {
                Toast.MakeText(Activity, "Zkontrolujte formát telefonu, je možné, že zprávu nebude možné odeslat...", ToastLength.Long).Show();
            }

            // This default text has diacritics, unlike the spinner templates below; picking a
            // template overwrites it.
            etxtSms.Text = "Dobrý den, doručuji Vám zásilku, budu u Vás za cca 30 minut. Za přepravní systém VELRALOR " + GlobalVars.PrijmeniRidic;

            List<string> ListSMS_predlohy = new List<string>();
            // The templates are plain ASCII, and each ends with GlobalVars.PrijmeniRidic.
            ListSMS_predlohy.Add("Dobry den, dorucuji Vam zasilku, budu u Vas za cca 30 minut. Za prepravni system VELRALOR " + GlobalVars.PrijmeniRidic);
            ListSMS_predlohy.Add("Dobry den, dorucuji Vam zasilku, nemohu se dovolat, prosim ozvete se zpet. Za prepravni system VELRALOR " + GlobalVars.PrijmeniRidic);
            ListSMS_predlohy.Add("Dobry den, svazim u Vas zasilku, budu u Vas za cca 30 minut. Za prepravni system VELRALOR " + GlobalVars.PrijmeniRidic);
            ListSMS_predlohy.Add("Dobry den, svazim u Vas zasilku, nemohu se dovolat, prosim ozvete se zpet. Za prepravni system VELRALOR " + GlobalVars.PrijmeniRidic);
            ListSMS_predlohy.Add("Dobry den, doruceni zasilky nebylo uspesne z duvodu nezastizeni na adrese, prosim ozvete se za ucelem dohody pristiho dodani. Za prepravni system VELRALOR " + GlobalVars.PrijmeniRidic);

            try
            {
                var adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerDropDownItem, ListSMS_predlohy);
                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spinnerSmsPredlohy.Adapter = adapter;
                spinnerSmsPredlohy.ItemSelected += SpinnerSMS_ItemSelected;
            }
            catch (Exception exc)
            {
                var alert = new Android.App.AlertDialog.Builder(this.Activity);
                alert.SetTitle("Chyba SMS spinneru!").SetMessage(exc.Message).SetPositiveButton("OK", (senderAlert, args) => {
                }).Show();
                Android.Widget.Toast.MakeText(Activity, "Chyba SMS spinneru! " + exc.Message, Android.Widget.ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba SMS spinneru: " + exc.Message);
            }
            return view;
        }

        private void TelefonniCislo_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            Spedice.GlobalVars.StringPredaniTextu = telefonniCislo.Text;
            // An empty or whitespace-only number only triggers a warning here; sending is blocked
            // later, in the click handler.
            if(Spedice.GlobalVars.StringPredaniTextu.Trim() == "")
            {
                Funkce.ShowToast("POZOR! Telefonní číslo je prázdné!", false);
            }
        }

        private void SpinnerSMS_ItemSelected(object sender, ItemSelectedEventArgs e)
        {
            try
            {
                Spinner spin = (Spinner)sender;
                // The chosen template replaces whatever was typed in the message field.
                etxtSms.Text = spin.GetItemAtPosition(e.Position).ToString();
            }
            catch (Exception exc)
            {
                var alert = new Android.App.AlertDialog.Builder(this.Activity);
                alert.SetTitle("Chyba volby hodnoty SMS spinneru!").SetMessage(exc.Message).SetPositiveButton("OK", (senderAlert, args) => {
                }).Show();
                Android.Widget.Toast.MakeText(Activity, "Chyba volby hodnoty SMS spinneru! " + exc.Message, Android.Widget.ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba volby hodnoty SMS spinneru: " + exc.Message);
            }
        }

        private void BtnPposlatSms_Click(object sender, EventArgs e)
        {
            long tel_cislo;
            // Parsed the same way as when the dialog opens, but from the current global, which
            // TextChanged keeps in step with the field.
            long.TryParse(Spedice.GlobalVars.StringPredaniTextu.Trim().Replace(" ", "").Replace("+", ""), out tel_cislo);

            if (Spedice.GlobalVars.StringPredaniTextu.Trim() == "")
            {
                var alert = new Android.App.AlertDialog.Builder(this.Activity);
                alert.SetTitle("PRÁZDNÉ TELEFONNÍ ČÍSLO").SetMessage("Zadejte telefonní číslo pro zaslání SMS").SetPositiveButton("OK", (senderAlert, args) => {
                }).Show();
                return;
            }
            else if (tel_cislo <= 0 && tel_cislo.ToString().Length < 14)
            {
                var alert = new Android.App.AlertDialog.Builder(this.Activity);
                alert.SetTitle("Chyba formátu telefonu").SetMessage("Zkontrolujte formát telefonu, SMS nelze odeslat...").SetPositiveButton("OK", (senderAlert, args) => {
                }).Show();
                Android.Widget.Toast.MakeText(Activity, "Zkontrolujte formát telefonu, SMS nelze odeslat...", ToastLength.Long).Show();
                return;
            }
            else
            {
                // Replace works in a single pass, so runs of spaces are only halved: four spaces
                // become two. The event has no null check, so a handler must be attached first.
                OnSmsHotovo(this, new OnSmsEventArgs(etxtSms.Text.Trim().Replace("  ", " ")));
                Dismiss();
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            try
            {
                // The no-title feature must be requested before base.OnActivityCreated sets the
                // dialog content.
                Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
                base.OnActivityCreated(savedInstanceState);
                Dialog.Window.Attributes.WindowAnimations = (Resource.Style.DialogAnimation);
            }
            catch (System.Exception exception)
            {
                var alert = new Android.App.AlertDialog.Builder(this.Activity);
                alert.SetTitle("Chyba Fragment SMS!").SetMessage(exception.Message).SetPositiveButton("OK", (senderAlert, args) => {
                }).Show();
                Android.Widget.Toast.MakeText(Activity, "Chyba Fragment SMS! " + exception.Message, Android.Widget.ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba Fragment SMS: " + exception.Message);
            }
        }
    }
}
