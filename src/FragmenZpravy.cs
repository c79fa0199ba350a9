/*
 * A dialog fragment that shows the fixed heading "Seznam zásilek" above an editable text prefilled
 * from GlobalVars.FragmentZprava_vstup1. When its button is tapped, it reports back through
 * OnFragmentZpravaHotovo and closes. The result travels in OnFragmentZpravaEventArgs as two
 * strings.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Android.Graphics;
using Android.Content;
using Newtonsoft.Json.Linq;
using Android.Runtime;
using Android.Locations;
using Android.Telephony;
using Android.Hardware.Fingerprints;
using Plugin.CurrentActivity;
using ZXing.Mobile;
using static Android.Provider.ContactsContract.CommonDataKinds;
using Android.Views.InputMethods;
using Android.OS.Strictmode;
using static Spedice.FragmentSoupiskaNastavit;

namespace Spedice
{
    /// <summary>
    /// Carries two result strings from the dialog to the handler of OnFragmentZpravaHotovo.
    /// </summary>
    public class OnFragmentZpravaEventArgs : EventArgs
    {
        private string vysledek1;
        private string vysledek2;

        public string Vysledek1
        {
            get { return vysledek1; }
            set { vysledek1 = value; }
        }
        public string Vysledek2
        {
            get { return vysledek2; }
            set { vysledek2 = value; }
        }
        public OnFragmentZpravaEventArgs(string vysledek_1, string vysledek_2)
        {
            Vysledek1 = vysledek_1;
            Vysledek2 = vysledek_2;
        }
    }

    class FragmentZprava : Android.Support.V4.App.DialogFragment
    {
        TextView textView_zprava_nadpis;
        EditText textView_zprava_info;
        ImageButton btnZprava;
        public event EventHandler<OnFragmentZpravaEventArgs> OnFragmentZpravaHotovo;


        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.fragment_zprava, container, false);

            textView_zprava_nadpis = view.FindViewById<TextView>(Resource.Id.textView_zprava_nadpis);
            textView_zprava_nadpis.Text = "Seznam zásilek";
            textView_zprava_info = view.FindViewById<EditText>(Resource.Id.textView_zprava_info);
            // The text is read from the global once, when the view is built; edits made in the
            // field are not passed back.
            textView_zprava_info.Text = GlobalVars.FragmentZprava_vstup1;
            btnZprava = view.FindViewById<ImageButton>(Resource.Id.btnZprava);
            btnZprava.Click += BtnZprava_Click;

            return view;
        }

        void BtnZprava_Click(object sender, EventArgs e)
        {
            // The event is invoked without a null check, so a handler must be attached before the
            // button is tapped. The result is always "ZPRAVA_OK" with an empty second value.
            OnFragmentZpravaHotovo(this, new OnFragmentZpravaEventArgs("ZPRAVA_OK", ""));
            Dismiss();
        }


        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            try
            {
                // RequestFeature must come before base.OnActivityCreated, which sets the inflated
                // view as the dialog's content; after that, the feature can no longer be
                // requested.
                Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
                base.OnActivityCreated(savedInstanceState);
                Dialog.Window.Attributes.WindowAnimations = (Resource.Style.DialogAnimation);
            }
            catch (System.Exception exception)
            {
                // Any failure in the window setup is shown as an alert and a toast and logged with
                // type 1, and the dialog stays open.
                var alert = new Android.App.AlertDialog.Builder(this.Activity);
                alert.SetTitle("Chyba Fragment Zpráva!").SetMessage(exception.Message).SetPositiveButton("OK", (senderAlert, args) => {
                }).Show();
                Android.Widget.Toast.MakeText(Activity, "Chyba Fragment Zpráva! " + exception.Message, Android.Widget.ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba Fragment Zpráva: " + exception.Message);
            }
        }
    }
}
