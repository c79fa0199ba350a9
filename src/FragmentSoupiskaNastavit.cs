/*
 * A dialog that collects three values: a letter (D, P or T) from a spinner, a month number
 * prefilled with the current month, and a number typed by the user. It then raises
 * OnSoupiskaNastaveniHotovo with the three values and closes. The chosen letter is kept in
 * spinnerPDvybrano between the spinner callback and the button click.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using static Android.Widget.AdapterView;
using System.Collections.Generic;

namespace Spedice
{
    /// <summary>
    /// Carries the letter, month and number from the dialog to the handler of
    /// OnSoupiskaNastaveniHotovo.
    /// </summary>
    public class OnSoupiskaNastaveniEventArgs : EventArgs
    {
        private string soupiskaPD;
        private int soupiskaMesic;
        private int soupiskaCislo;
        public string SoupiskaPD
        {
            get { return soupiskaPD; }
            set { soupiskaPD = value; }
        }
        public int SoupiskaMesic
        {
            get { return soupiskaMesic; }
            set { soupiskaMesic = value; }
        }
        public int SoupiskaCislo
        {
            get { return soupiskaCislo; }
            set { soupiskaCislo = value; }
        }

        public OnSoupiskaNastaveniEventArgs(string soupiska_PD, int soupiska_mesic, int soupiska_cislo)
        {
            SoupiskaPD = soupiska_PD;
            SoupiskaMesic = soupiska_mesic;
            SoupiskaCislo = soupiska_cislo;
        }
    }
    class FragmentSoupiskaNastavit : Android.Support.V4.App.DialogFragment
    {
        Spinner spinnerSoupiskaPD;
        EditText gTxtSoupiskaMesic;
        EditText gTxtSoupiskaCislo;
        Button gBtnSoupiskaNastaveni;

        public event EventHandler<OnSoupiskaNastaveniEventArgs> OnSoupiskaNastaveniHotovo;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.fragment_soupiska, container, false);
            // Outside touches are ignored, so only the button or back navigation closes the
            // dialog.
            this.Dialog.SetCanceledOnTouchOutside(false);

            spinnerSoupiskaPD = view.FindViewById<Spinner>(Resource.Id.spinnerSoupiskaPD);
            gTxtSoupiskaMesic = view.FindViewById<EditText>(Resource.Id.gTxtSoupiskaMesic);
            gTxtSoupiskaCislo = view.FindViewById<EditText>(Resource.Id.gTxtSoupiskaCislo);
            gBtnSoupiskaNastaveni = view.FindViewById<Button>(Resource.Id.btnSoupiskaNastaveni);

            gBtnSoupiskaNastaveni.Click += GBtnSoupiskaNastaveni_Click;

            // The order fixes the spinner positions: position 0 is "D", which matches the default
            // in spinnerPDvybrano.
            List<string> ListPD = new List<string>();
            ListPD.Add("D");
            ListPD.Add("P");
            ListPD.Add("T");

            try
            {
                var adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerDropDownItem, ListPD);
                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spinnerSoupiskaPD.Adapter = adapter;
                spinnerSoupiskaPD.ItemSelected += Spinner_ItemSelected;
            }
            catch (Exception exc)
            {
                var alert = new Android.App.AlertDialog.Builder(this.Activity);
                alert.SetTitle("Chyba PD spinneru!").SetMessage(exc.Message).SetPositiveButton("OK", (senderAlert, args) => {
                }).Show();
                Android.Widget.Toast.MakeText(Activity, "Chyba PD spinneru! " + exc.Message, Android.Widget.ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba PD spinneru: " + exc.Message);
            }

            // The month is prefilled as 1 to 12 with no leading zero, for example "3" in March.
            gTxtSoupiskaMesic.Text = DateTime.Now.Month.ToString();

            gTxtSoupiskaCislo.RequestFocus();

            return view;
        }


        /// <summary>
        /// Defaults to "D" so the event carries a valid letter even if the selection callback has
        /// not run.
        /// </summary>
        string spinnerPDvybrano = "D";
        private void Spinner_ItemSelected(object sender, ItemSelectedEventArgs e)
        {
            try
            {
                Spinner spin = (Spinner)sender;
                spinnerPDvybrano = spin.GetItemAtPosition(e.Position).ToString();
            }
            catch (Exception exc)
            {
                var alert = new Android.App.AlertDialog.Builder(this.Activity);
                alert.SetTitle("Chyba volby hodnoty PD spinneru!").SetMessage(exc.Message).SetPositiveButton("OK", (senderAlert, args) => {
                }).Show();
                Android.Widget.Toast.MakeText(Activity, "Chyba volby hodnoty PD spinneru! " + exc.Message, Android.Widget.ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba volby hodnoty PD spinneru: " + exc.Message);
            }
        }


        private void GBtnSoupiskaNastaveni_Click(object sender, EventArgs e)
        {
            // Empty fields are replaced with "0" in the view itself. Text that fails to parse,
            // such as "5a", also gives 0. No range check is applied, so "13" reaches the handler
            // as 13.
            if (gTxtSoupiskaMesic.Text == "") gTxtSoupiskaMesic.Text = "0";
            if (gTxtSoupiskaCislo.Text == "") gTxtSoupiskaCislo.Text = "0";

            int soupiska_mesic_cislo;
            int.TryParse(gTxtSoupiskaMesic.Text, out soupiska_mesic_cislo);

            int soupiska_cislo;
            int.TryParse(gTxtSoupiskaCislo.Text, out soupiska_cislo);

            // The event is raised without a null check, so a handler must be attached before the
            // button is tapped.
            OnSoupiskaNastaveniHotovo(this, new OnSoupiskaNastaveniEventArgs(spinnerPDvybrano, soupiska_mesic_cislo, soupiska_cislo));
            Dismiss();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // The no-title feature has to be requested before base.OnActivityCreated sets the
            // inflated view as the dialog content.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = (Resource.Style.DialogAnimation);
        }

    }
}
