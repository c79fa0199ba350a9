/*
 * Shows the detail of one shipment from a list of strings passed in the Intent extra
 * "zasilka_detail_klic", where each field is read by its fixed position in that list. Its only
 * method, OnCreate, fills the labels, swaps which party appears in which block, and hides labels
 * that would be empty. A long press on the card-payment icon lets the user clear the
 * Platba_kartou_csob flag on that shipment's row in the local database, under
 * GlobalVars.CollisionLock. The back button closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace Spedice
{
    /// <summary>
    /// Portrait only, and SingleInstance launch mode; the extras are read only in OnCreate, so what
    /// is shown is fixed when the instance is created.
    /// </summary>
    [Activity(Label = "Detail zásilky - SPEDICE řidič", Icon = "@mipmap/ic_spedice_oble_ridic", Theme = "@style/ThemeSpedice", ScreenOrientation = ScreenOrientation.Portrait, MainLauncher = false, LaunchMode = LaunchMode.SingleInstance)]
    public class DetailZasilky : Activity
    {
        /// <summary>
        /// Runs the whole setup in one pass: it finds the views, attaches the long-press handler,
        /// parses the extras into the views, sets visibility for each optional label, and attaches
        /// the back handler.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // RequestFeature only takes effect before SetContentView, so it comes first; any
            // exception it throws is swallowed and the screen keeps its default window.
            try
            {
                Window.RequestFeature(WindowFeatures.NoTitle);
            }
            catch { }

            SetContentView(Resource.Layout.Layout_DetailZasilky);

            // Captured by the long-press lambda below and assigned later from klic[0]; the lambda
            // reads the value when it runs, so it sees the parsed ID. The value stays 0 when
            // parsing fails, and the handler checks for that.
            int id_zasilky = 0;

            ImageButton imageButton_back = FindViewById<ImageButton>(Resource.Id.imageButton_back);
            TextView textView_DetailZasilky_CisloZakazky = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_CisloZakazky);
            TextView textView_DetailZasilky_RadaUdaj = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_RadaUdaj);
            TextView textView_DetailZasilky_Status = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Status);
            TextView textView_DetailZasilky_Sertovani = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Sertovani);
            TextView textView_DetailZasilky_Jmeno_nazev = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Jmeno_nazev);
            TextView textView_DetailZasilky_Stat = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Stat);
            TextView textView_DetailZasilky_Adresa = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Adresa);
            TextView textView_DetailZasilky_Mesto = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Mesto);
            TextView textView_DetailZasilky_Jmeno_kontakt = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Jmeno_kontakt);
            TextView textView_DetailZasilky_IC = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_IC);
            TextView textView_DetailZasilky_Jmeno_nazev_odesilatel = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Jmeno_nazev_odesilatel);
            TextView textView_DetailZasilky_Stat_odesilatel = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Stat_odesilatel);
            TextView textView_DetailZasilky_Adresa_odesilatel = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Adresa_odesilatel);
            TextView textView_DetailZasilky_Mesto_odesilatel = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Mesto_odesilatel);
            TextView textView_DetailZasilky_Jmeno_kontakt_odesilatel = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Jmeno_kontakt_odesilatel);
            TextView textView_DetailZasilky_IC_odesilatel = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_IC_odesilatel);
            TextView textView_DetailZasilky_EPD = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_EPD);
            TextView textView_DetailZasilky_Ucel = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Ucel);
            TextView textView_DetailZasilky_Pojist_celkem = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_Pojist_celkem);
            ImageView imageView_DetailZasilky_bankCardOk = FindViewById<ImageView>(Resource.Id.imageView_DetailZasilky_bankCardOk);
            // A long press asks for confirmation before clearing the card-payment mark; only the
            // "ANO" branch touches the database.
            imageView_DetailZasilky_bankCardOk.LongClick += delegate
            {
                new AlertDialog.Builder(this)
                    .SetTitle("UHRAZENO KARTOU!")
                    .SetMessage("Chcete dočasně ZRUŠIT označení úhrady kartou?" + System.Environment.NewLine + "POZOR PŘI DALŠÍ PLATBĚ MŮŽE VZNIKNOUT DUPLICITNÍ ÚHRADA!" + System.Environment.NewLine + "MUSÍ BÝT ODSOUHLASENO S DISPEČINKEM STŘEDISKA!")
                    .SetPositiveButton("ANO", (senderAlert, args) =>
                    {
                        try
                        {
                            // An ID of 0 means klic[0] did not parse, so there is no row to update
                            // and only a toast is shown.
                            if (id_zasilky > 0)
                            {
                                //nastav úhraze kartou neplatnu hodnotu (nezobrazovat informaci)
                                imageView_DetailZasilky_bankCardOk.Visibility = ViewStates.Gone;

                                //nacist data o záisilce z db
                                List<Zasilka> zasilky = new List<Zasilka>();
                                // Every access to GlobalVars.Databaze here is wrapped in
                                // GlobalVars.CollisionLock; the ID is bound as a query parameter
                                // rather than spliced into the SQL.
                                lock (GlobalVars.CollisionLock)
                                {
                                    zasilky = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka  where ZasilkaID=?", id_zasilky);
                                }
                                // The icon is already hidden at this point, so it stays hidden
                                // even when no row matches; when rows match, only the first one is
                                // changed.
                                if (zasilky.Count() > 0)
                                {
                                    // The flag is changed on the loaded object and then written
                                    // back with Update, so the rest of the row is saved as it was
                                    // read.
                                    zasilky[0].Platba_kartou_csob = false;
                                    lock (GlobalVars.CollisionLock)
                                    {
                                        GlobalVars.Databaze.Update(zasilky[0]); //vložit do db úhrada kartou je neplatná
                                    }
                                    Funkce.ShowToast("Označení úhrady kartou dočasně zrušeno!", false);
                                }
                                else
                                {
                                    Funkce.ShowToast("Zásilka s ID " + id_zasilky.ToString() + " nebylo nalezeno!", false);
                                }
                            }
                            else
                            {
                                Funkce.ShowToast("Není známo ID zásilky!", false);
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any exception from the query or update is shown to the user in a
                            // toast and also written to the error log.
                            Funkce.ShowToast("Chyba! Nepovedlo se načíst číslo verze!" + System.Environment.NewLine + ex.Message, false);
                            Funkce.ErrorLogZapisZaznam(1, "Chyba! Nepovedlo se načíst číslo verze: " + ex.Message);
                        }
                    }).SetNegativeButton("NE (zachovat)", (senderAlert, args) =>
                    {
                        // Declining leaves the flag and the icon unchanged; the dialog just
                        // closes.
                        return;
                    })
                    .SetCancelable(true)
                    .Show();
            };
            TextView textView_DetailZasilky_CisloZasilky = FindViewById<TextView>(Resource.Id.textView_DetailZasilky_CisloZasilky);
            EditText tb_DetailZasilky_Addinfo = FindViewById<EditText>(Resource.Id.tb_DetailZasilky_Addinfo);

            // Every field below is read by its fixed index, up to klic[43], so the list must have
            // at least 44 entries.
            IList<string> klic = Intent.Extras.GetStringArrayList("zasilka_detail_klic") ?? (new string[] { });
            // TryParse leaves id_zasilky at 0 when klic[0] is not an integer.
            int.TryParse(klic[0], out id_zasilky);

            textView_DetailZasilky_CisloZakazky.Text = klic[6];
            textView_DetailZasilky_CisloZasilky.Text = klic[7];
            textView_DetailZasilky_RadaUdaj.Text = klic[5];
            textView_DetailZasilky_Status.Text = klic[8];
            // For the value "sloučené" the order number, shipment number and status are hidden;
            // any other value shows them.
            if (textView_DetailZasilky_RadaUdaj.Text == "sloučené")
            {
                textView_DetailZasilky_CisloZakazky.Visibility = ViewStates.Gone;
                textView_DetailZasilky_CisloZasilky.Visibility = ViewStates.Gone;
                textView_DetailZasilky_Status.Visibility = ViewStates.Gone;
            }
            else
            {
                textView_DetailZasilky_CisloZakazky.Visibility = ViewStates.Visible;
                textView_DetailZasilky_CisloZasilky.Visibility = ViewStates.Visible;
                textView_DetailZasilky_Status.Visibility = ViewStates.Visible;
            }
            // When klic[32] is "S", entries 13–20 fill the upper party block and 21–28 the lower
            // one. Any other value swaps the two blocks, so the same indexes feed the opposite
            // labels.
            if (klic[32] == "S")
            {
                textView_DetailZasilky_Jmeno_nazev.Text = klic[13]; //jmeno
                textView_DetailZasilky_Stat.Text = klic[14];
                textView_DetailZasilky_Adresa.Text = klic[15] + " " + klic[16];
                textView_DetailZasilky_Mesto.Text = klic[17];
                textView_DetailZasilky_Jmeno_kontakt.Text = klic[18] + " " + klic[19];
                textView_DetailZasilky_IC.Text = klic[20];
                textView_DetailZasilky_Jmeno_nazev_odesilatel.Text = klic[21];
                textView_DetailZasilky_Stat_odesilatel.Text = klic[22];
                textView_DetailZasilky_Adresa_odesilatel.Text = klic[23] + " " + klic[24];
                textView_DetailZasilky_Mesto_odesilatel.Text = klic[25];
                textView_DetailZasilky_Jmeno_kontakt_odesilatel.Text = klic[26] + " " + klic[27];
                textView_DetailZasilky_IC_odesilatel.Text = klic[28];
            }
            else
            {
                textView_DetailZasilky_Jmeno_nazev.Text = klic[21]; //odesilatel -> jmeno
                textView_DetailZasilky_Stat.Text = klic[22];
                textView_DetailZasilky_Adresa.Text = klic[23] + " " + klic[24];
                textView_DetailZasilky_Mesto.Text = klic[25];
                textView_DetailZasilky_Jmeno_kontakt.Text = klic[26] + " " + klic[27];
                textView_DetailZasilky_IC.Text = klic[28];
                textView_DetailZasilky_Jmeno_nazev_odesilatel.Text = klic[13]; //prijemce -> jmeno
                textView_DetailZasilky_Stat_odesilatel.Text = klic[14];
                textView_DetailZasilky_Adresa_odesilatel.Text = klic[15] + " " + klic[16];
                textView_DetailZasilky_Mesto_odesilatel.Text = klic[17];
                textView_DetailZasilky_Jmeno_kontakt_odesilatel.Text = klic[18] + " " + klic[19];
                textView_DetailZasilky_IC_odesilatel.Text = klic[20];
            }
            // The cash-on-delivery and freight texts are joined into one label, and a part is
            // added only when its field is not exactly "0" after trimming. For example, 31="500",
            // 40="0" gives "Dobírka: 500"; 31="0", 40="120" gives " Přepravné: 120", which the
            // Trim below turns into "Přepravné: 120".
            textView_DetailZasilky_EPD.Text = "";
            if (klic[31].Trim() != "0")
            {
                textView_DetailZasilky_EPD.Text = "Dobírka: " + klic[31];
            }
            if (klic[40].Trim() != "0")
            {
                textView_DetailZasilky_EPD.Text = textView_DetailZasilky_EPD.Text + " Přepravné: " + klic[40];
            }
            textView_DetailZasilky_EPD.Text = textView_DetailZasilky_EPD.Text.Trim();
            // Visibility of this total is set further down and depends on both amounts.
            textView_DetailZasilky_Pojist_celkem.Text = "Celkem: " + klic[41];
            // Joins klic[30] and klic[33]; the Trim removes the separating space when either part
            // is empty.
            textView_DetailZasilky_Ucel.Text = (klic[30] + " " + klic[33]).Trim();
            tb_DetailZasilky_Addinfo.Text = klic[39]; //poznamka - additional info address
            // The city line is hidden when it is blank or when it equals "Česká republika"
            // exactly; this second test is made on the untrimmed text.
            if (textView_DetailZasilky_Mesto.Text.Trim() == "" || textView_DetailZasilky_Mesto.Text == "Česká republika")
            {
                textView_DetailZasilky_Mesto.Visibility = ViewStates.Gone;
            }
            else
            {
                textView_DetailZasilky_Mesto.Visibility = ViewStates.Visible;
            }
            // Contact and IČ lines are hidden when blank after trimming; the same rules repeat for
            // the second party block below.
            if (textView_DetailZasilky_Jmeno_kontakt.Text.Trim() == "")
            {
                textView_DetailZasilky_Jmeno_kontakt.Visibility = ViewStates.Gone;
            }
            else
            {
                textView_DetailZasilky_Jmeno_kontakt.Visibility = ViewStates.Visible;
            }
            if (textView_DetailZasilky_IC.Text.Trim() == "")
            {
                textView_DetailZasilky_IC.Visibility = ViewStates.Gone;
            }
            else
            {
                textView_DetailZasilky_IC.Visibility = ViewStates.Visible;
            }
            if (textView_DetailZasilky_Mesto_odesilatel.Text.Trim() == "" || textView_DetailZasilky_Mesto_odesilatel.Text == "Česká republika")
            {
                textView_DetailZasilky_Mesto_odesilatel.Visibility = ViewStates.Gone;
            }
            else
            {
                textView_DetailZasilky_Mesto_odesilatel.Visibility = ViewStates.Visible;
            }
            if (textView_DetailZasilky_Jmeno_kontakt_odesilatel.Text.Trim() == "")
            {
                textView_DetailZasilky_Jmeno_kontakt_odesilatel.Visibility = ViewStates.Gone;
            }
            else
            {
                textView_DetailZasilky_Jmeno_kontakt_odesilatel.Visibility = ViewStates.Visible;
            }
            if (textView_DetailZasilky_IC_odesilatel.Text.Trim() == "")
            {
                textView_DetailZasilky_IC_odesilatel.Visibility = ViewStates.Gone;
            }
            else
            {
                textView_DetailZasilky_IC_odesilatel.Visibility = ViewStates.Visible;
            }
            // EPD is hidden only when both amounts are exactly "0"; a value such as "0.00" counts
            // as non-zero and is shown.
            if (klic[31].Trim() == "0" && klic[40].Trim() == "0")
            {
                textView_DetailZasilky_EPD.Visibility = ViewStates.Gone;
            }
            else
            {
                textView_DetailZasilky_EPD.Visibility = ViewStates.Visible;
            }
            // The insurance total is shown only when both klic[31] and klic[40] are non-zero, so a
            // single non-zero amount is not enough.
            if (klic[31].Trim() == "0" || klic[40].Trim() == "0")
            {
                textView_DetailZasilky_Pojist_celkem.Visibility = ViewStates.Gone;
            }
            else
            {
                textView_DetailZasilky_Pojist_celkem.Visibility = ViewStates.Visible;
            }
            // After Trim the text can only be empty or non-empty, so in practice this hides the
            // purpose line when both of its parts are blank.
            if (textView_DetailZasilky_Ucel.Text.Trim() == "" || textView_DetailZasilky_Ucel.Text.Trim() == " ")
            {
                textView_DetailZasilky_Ucel.Visibility = ViewStates.Gone;
            }
            else
            {
                textView_DetailZasilky_Ucel.Visibility = ViewStates.Visible;
            }
            // The ?? makes a null klic[42] read as empty; "SK: " with nothing after it trims to
            // "SK:", which the next check uses to hide the label.
            textView_DetailZasilky_Sertovani.Text = "SK: " + (klic[42] ?? "").Trim();
            if (textView_DetailZasilky_Sertovani.Text.Trim() == "SK:")
            {
                textView_DetailZasilky_Sertovani.Visibility = ViewStates.Gone;
            }
            else
            {
                textView_DetailZasilky_Sertovani.Text = textView_DetailZasilky_Sertovani.Text;
                textView_DetailZasilky_Sertovani.Visibility = ViewStates.Visible;
            }

            // A case-sensitive match against "True" shows the card-payment icon; any other value,
            // including "true", hides it.
            if (klic[43] == "True")
            {
                imageView_DetailZasilky_bankCardOk.Visibility = ViewStates.Visible;
            }
            else
            {
                imageView_DetailZasilky_bankCardOk.Visibility = ViewStates.Gone;
            }


            //click event for button - zpět
            imageButton_back.Click += delegate
            {
                Finish();
            };
        }
    }
}
