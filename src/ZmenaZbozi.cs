/*
 * Lets the driver edit the quantity, packaging, weight, volume and dimensions of each goods line
 * of one shipment, and stores each edit as a change record beside the unchanged original. OnCreate
 * reads the shipment keys from the intent and loads the original lines and any stored changes. It
 * then builds zboziListZmeneno with one entry per line, where -1 or an empty string marks a field
 * as unchanged. Field handlers write into the entry at the static cislo_radku_zbozi_vybrano, and
 * the static *_nacteno markers tell a programmatic load apart from a user edit. Confirm saves the
 * selected row and raises FoceniZmenyZbozi. Revert restores the originals and deletes the stored
 * change unless it is already marked as sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Environment = System.Environment;

namespace Spedice
{
    /// <summary>
    /// Portrait-only, single-instance screen. The selected row index and the load markers are
    /// static, so they outlive an instance. OnCreate resets the row index, and each row fill
    /// overwrites the markers.
    /// </summary>
    [Activity(Label = "Změna zboží zásilky - SPEDICE řidič", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, Icon = "@mipmap/ic_spedice_oble_ridic", Theme = "@style/ThemeSpedice", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ZmenaZbozi : Activity
    {
        /// <summary>
        /// Raised after a change has been saved, with Application.Context as sender and the saved
        /// change entry as data. The event is static, so subscribers attach without a reference to
        /// this activity. Invoke at confirm needs at least one subscriber to be attached.
        /// </summary>
        internal static event EventHandler<ZasilkaZboziZmeneno> FoceniZmenyZbozi;

        ListView listView_ZmenaZbozi;
        /// <summary>
        /// Built over zboziList itself, so the active-row flags that AktivniRadekZbozi_nastavit
        /// sets are on the same items the list shows.
        /// </summary>
        ListViewAdapterZbozi zboziAdapter;
        /// <summary>
        /// Original goods lines as read from ZasilkaZbozi. Every handler compares user input
        /// against these values, and nothing here writes to them apart from the active-row flag.
        /// </summary>
        List<ZasilkaZbozi> zboziList;
        /// <summary>
        /// Change entries kept parallel to zboziList by index, so entry i belongs to line i. A
        /// field at -1 (Baleni at the empty string) means unchanged. The handlers store only values
        /// above zero, so a 0 never comes from user input.
        /// </summary>
        List<ZasilkaZboziZmeneno> zboziListZmeneno;
        /// <summary>
        /// Spinner items: a fixed set of packaging names, plus any name appended at runtime by
        /// SpinnerBaleni_PridatDruhObalu. Every item is upper case, and a position in this list is
        /// the same position in the spinner.
        /// </summary>
        List<string> baleni_druhy_list;
        /// <summary>
        /// Shipment keys read from the intent extras. All of them are reset to zero or empty if any
        /// extra is missing or cannot be read.
        /// </summary>
        int zasilka_ZasilkaID_zMainActivity;
        int zasilka_Rok_zMainActivity;
        int zasilka_Pobocka_zMainActivity;
        int zasilka_ZasilkaCislo_zMainActivity;
        long zasilka_ShipmentNum_zMainActivity;
        string zasilka_CentreOrigin_zMainActivity;
        string zasilka_CentreFrom_zMainActivity;
        string zasilka_CentreTo_zMainActivity;
        int zasilka_Rank_item_zMainActivity;
        /// <summary>
        /// Index of the row being edited, read by every handler. It is static, so OnCreate resets
        /// it to 0 and a list click sets it to the tapped position.
        /// </summary>
        static int cislo_radku_zbozi_vybrano = 0;
        /// <summary>
        /// Read from extra 9. Together with nedorucovat_poskozenou_zasilku it decides whether the
        /// do-not-deliver warning appears.
        /// </summary>
        int poskozena_zasilka;
        int nedorucovat_poskozenou_zasilku;

        ImageButton btnZavrit;
        TextView textView_ZmenaZbozi_radek_cislo;
        EditText editText_ZmenaZbozi_kusy_pocet;
        Spinner spinner_ZmenaZbozi_baleni_obal;
        TextView textView_ZmenaZbozi_nazevZbozi_text;
        EditText editText_ZmenaZbozi_hmotnost_kg;
        EditText editText_ZmenaZbozi_objem_m3;
        EditText editText_ZmenaZbozi_delka_metry;
        EditText editText_ZmenaZbozi_sirka_metry;
        EditText editText_ZmenaZbozi_vyska_metry;
        Button btn_ZmenaZbozi_PotvrditZmeny;
        Button btn_ZmenaZbozi_VratitZmeny;
        TextView textView_ZmenaZbozi_info_rozmery_za_ks;
        
        /// <summary>
        /// Load markers, one per field. Before a field is filled in code, its marker takes the
        /// value being loaded, so the TextChanged event that the fill raises can tell a load from
        /// an edit. Every handler run then sets the marker to -2 ("-2" for packaging), a value the
        /// numeric handlers never store, so later user input is compared normally.
        /// </summary>
        static int kusy_nacteno = 0;
        static string baleni_nacteno = "";
        static float hmotnost_nacteno = 0;
        static float objem_nacteno = 0;
        static float delka_metry_nacteno = 0;
        static float sirka_metry_nacteno = 0;
        static float vyska_metry_nacteno = 0;

        /// <summary>
        /// Set by the volume handler just before it writes a back-computed height. The height
        /// handler then stores that height without recomputing the volume from the dimensions, and
        /// it clears the flag on every run.
        /// </summary>
        bool neprepocitavat_objem_po_change_vysky;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Any exception from the feature request is swallowed, so the screen still opens and
            // keeps its title bar.
            try
            {
                // do not display the title bar for this Activity (has to be before setting the content view)
                Window.RequestFeature(WindowFeatures.NoTitle);
            }
            catch { }
            
            // Set our view from the "ZmenaZbozi" layout resource
            SetContentView(Resource.Layout.ZmenaZbozi);

            // True for as long as this screen is open. It is cleared by the close button, by the
            // dialog for missing keys and by OnDestroy.
            GlobalVars.Aktualne_menim_zbozi_neodesilat = true;

            // The static index survives from a previous instance, so it is reset here and editing
            // always starts on the first line.
            cislo_radku_zbozi_vybrano = 0;

            var textView_ZmenaZbozi_ZasilkaCO = FindViewById<TextView>(Resource.Id.textView_ZmenaZbozi_ZasilkaCO);
            var textView_ZmenaZbozi_ZasilkaCF = FindViewById<TextView>(Resource.Id.textView_ZmenaZbozi_ZasilkaCF);
            var textView_ZmenaZbozi_ZasilkaShipNum = FindViewById<TextView>(Resource.Id.textView_ZmenaZbozi_ZasilkaShipNum);
            var textView_ZmenaZbozi_ZasilkaCT = FindViewById<TextView>(Resource.Id.textView_ZmenaZbozi_ZasilkaCT);

            btn_ZmenaZbozi_PotvrditZmeny = FindViewById<Button>(Resource.Id.btn_ZmenaZbozi_PotvrditZmeny);
            // Both confirm and revert act only on the row at cislo_radku_zbozi_vybrano at the
            // moment of the click.
            btn_ZmenaZbozi_PotvrditZmeny.Click += Btn_ZmenaZbozi_PotvrditZmeny_Click;

            btn_ZmenaZbozi_VratitZmeny = FindViewById<Button>(Resource.Id.btn_ZmenaZbozi_VratitZmeny);
            btn_ZmenaZbozi_VratitZmeny.Click += Btn_ZmenaZbozi_VratitZmeny_Click;

            listView_ZmenaZbozi = FindViewById<ListView>(Resource.Id.listView_ZmenaZbozi);

            /**Událost pro zavření aktivity pomocí knofliku btnZavrit*/
            btnZavrit = FindViewById<ImageButton>(Resource.Id.btnZavrit);
            // Closing here saves nothing. Any in-memory edits in zboziListZmeneno are lost with
            // the activity.
            btnZavrit.Click += (sender, e) =>
            {
                GlobalVars.Aktualne_menim_zbozi_neodesilat = false;
                Finish();
            };

            textView_ZmenaZbozi_radek_cislo = FindViewById<TextView>(Resource.Id.textView_ZmenaZbozi_radek_cislo);
            editText_ZmenaZbozi_kusy_pocet = FindViewById<EditText>(Resource.Id.editText_ZmenaZbozi_kusy_pocet);
            textView_ZmenaZbozi_nazevZbozi_text = FindViewById<TextView>(Resource.Id.textView_ZmenaZbozi_nazevZbozi_text);
            editText_ZmenaZbozi_hmotnost_kg = FindViewById<EditText>(Resource.Id.editText_ZmenaZbozi_hmotnost_kg);
            editText_ZmenaZbozi_objem_m3 = FindViewById<EditText>(Resource.Id.editText_ZmenaZbozi_objem_m3);
            editText_ZmenaZbozi_delka_metry = FindViewById<EditText>(Resource.Id.editText_ZmenaZbozi_delka_metry);
            editText_ZmenaZbozi_sirka_metry = FindViewById<EditText>(Resource.Id.editText_ZmenaZbozi_sirka_metry);
            editText_ZmenaZbozi_vyska_metry = FindViewById<EditText>(Resource.Id.editText_ZmenaZbozi_vyska_metry);
            spinner_ZmenaZbozi_baleni_obal = FindViewById<Spinner>(Resource.Id.spinner_ZmenaZbozi_baleni_obal);

            // The handlers are attached before any field is filled, so each Text assignment
            // further down runs its handler at once. The *_nacteno values set alongside those
            // assignments stop the loads from being recorded as edits.
            editText_ZmenaZbozi_kusy_pocet.TextChanged += EditText_ZmenaZbozi_kusy_pocet_TextChanged;
            editText_ZmenaZbozi_hmotnost_kg.TextChanged += EditText_ZmenaZbozi_hmotnost_kg_TextChanged;
            editText_ZmenaZbozi_objem_m3.TextChanged += EditText_ZmenaZbozi_objem_m3_TextChanged;
            editText_ZmenaZbozi_delka_metry.TextChanged += EditText_ZmenaZbozi_delka_metry_TextChanged;
            editText_ZmenaZbozi_sirka_metry.TextChanged += EditText_ZmenaZbozi_sirka_metry_TextChanged;
            editText_ZmenaZbozi_vyska_metry.TextChanged += EditText_ZmenaZbozi_vyska_metry_TextChanged;
            textView_ZmenaZbozi_info_rozmery_za_ks = FindViewById<TextView>(Resource.Id.textView_ZmenaZbozi_info_rozmery_za_ks);

            ///Vyplnit Spinner Balení/Obal
            baleni_druhy_list = new List<string>() { "PALETA", "V-EUR", "P-EUR", "P-PAL", "KARTON", "COLLI", "BALÍK", "BEDNA", "BOX", "ROLE",
                                                     "KANYST", "OBÁLKA", "PYTEL", "SUD", "SVAZEK", "KBELÍK", "VRATDL" };
            try
            {
                // The adapter is bound to baleni_druhy_list, so spinner position n is list index
                // n. SpinnerBaleni_PridatDruhObalu builds a fresh adapter after each append.
                var dataAdapterSpinnerBaleni_ZmenaZbozi = new ArrayAdapter<String>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, baleni_druhy_list);
                dataAdapterSpinnerBaleni_ZmenaZbozi.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spinner_ZmenaZbozi_baleni_obal.Adapter = dataAdapterSpinnerBaleni_ZmenaZbozi;
                spinner_ZmenaZbozi_baleni_obal.ItemSelected += SpinnerBaleni_ItemSelected;
            }
            catch (Exception ex)
            {
                // A failure is reported as a dialog, as a toast and in the log at level 1, and
                // OnCreate then carries on with the remaining setup.
                new AlertDialog.Builder(this).SetTitle("Chyba spinneru BALENÍ!")
                   .SetMessage(ex.Message)
                   .SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        return;
                    })
                .Show();
                Funkce.ShowToast("Chyba spinneru BALENÍ! " + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba spinneru BALENÍ: " + ex.Message);
            }

            ///Předání dat z MainActivity - klíč : "zbozi_zmena_klic"
            try
            {
                // Eleven extras come in a fixed order: 0 ZasilkaID, 1 Rok, 2 Pobocka, 3
                // ZasilkaCislo, 4 ShipmentNum as a long, 5 to 7 CentreOrigin, CentreFrom and
                // CentreTo, 8 Rank_item, 9 poskozena_zasilka and 10
                // nedorucovat_poskozenou_zasilku. A null list becomes an empty array, whose first
                // index throws and sends control to the catch.
                IList<string> zasilka_zbozi = Intent.Extras.GetStringArrayList("zbozi_zmena_klic") ?? new string[0];

                // TryParse leaves 0 for unreadable text, and the key check further down treats 0
                // as a missing key.
                Int32.TryParse(zasilka_zbozi[0], out zasilka_ZasilkaID_zMainActivity);
                Int32.TryParse(zasilka_zbozi[1], out zasilka_Rok_zMainActivity);
                Int32.TryParse(zasilka_zbozi[2], out zasilka_Pobocka_zMainActivity);
                Int32.TryParse(zasilka_zbozi[3], out zasilka_ZasilkaCislo_zMainActivity);
                Int64.TryParse(zasilka_zbozi[4], out zasilka_ShipmentNum_zMainActivity);
                zasilka_CentreOrigin_zMainActivity = zasilka_zbozi[5];
                zasilka_CentreFrom_zMainActivity = zasilka_zbozi[6];
                zasilka_CentreTo_zMainActivity = zasilka_zbozi[7];
                zasilka_Rank_item_zMainActivity = Funkce.StringToInt(zasilka_zbozi[8]);
                poskozena_zasilka = Funkce.StringToInt(zasilka_zbozi[9]);
                nedorucovat_poskozenou_zasilku = Funkce.StringToInt(zasilka_zbozi[10]);
            }
            catch
            {
                // Any failure resets every key, including a list shorter than eleven items or a
                // null Extras. Keys parsed before the failure are reset too, so a partly read
                // intent counts the same as no intent.
                zasilka_ZasilkaID_zMainActivity = 0;
                zasilka_Rok_zMainActivity = 0;
                zasilka_Pobocka_zMainActivity = 0;
                zasilka_ZasilkaCislo_zMainActivity = 0;
                zasilka_ShipmentNum_zMainActivity = 0;
                zasilka_CentreOrigin_zMainActivity = "";
                zasilka_CentreFrom_zMainActivity = "";
                zasilka_CentreTo_zMainActivity = "";
                zasilka_Rank_item_zMainActivity = 0;
                poskozena_zasilka = 0;
                nedorucovat_poskozenou_zasilku = 0;
            }

            // Shown even after a reset, in which case the centre labels are empty and the shipment
            // number reads 0.
            textView_ZmenaZbozi_ZasilkaCO.Text = zasilka_CentreOrigin_zMainActivity;
            textView_ZmenaZbozi_ZasilkaCF.Text = zasilka_CentreFrom_zMainActivity;
            textView_ZmenaZbozi_ZasilkaShipNum.Text = zasilka_ShipmentNum_zMainActivity.ToString();
            textView_ZmenaZbozi_ZasilkaCT.Text = zasilka_CentreTo_zMainActivity;

            // Both lists start empty. If loading fails or is skipped, the count checks in every
            // handler see no rows and do nothing.
            zboziList = new List<ZasilkaZbozi>();
            zboziList.Clear();
            zboziListZmeneno = new List<ZasilkaZboziZmeneno>();
            zboziListZmeneno.Clear();

            // Holds the stored change records for this shipment. It is used only to fill
            // zboziListZmeneno below.
            List<ZasilkaZboziZmeneno> zboziZmeneno;
            zboziZmeneno = new List<ZasilkaZboziZmeneno>();
            zboziZmeneno.Clear();

            // ZasilkaCislo is not tested here, although the change-record query below filters on
            // it.
            if (zasilka_ZasilkaID_zMainActivity > 0 && zasilka_Rok_zMainActivity > 0 && zasilka_Pobocka_zMainActivity > 0 && zasilka_ShipmentNum_zMainActivity > 0)
            {
                //Načtení zboží pro zásilku z databáze
                try
                {
                    // Every database call in this activity takes GlobalVars.CollisionLock around
                    // the shared GlobalVars.Databaze connection.
                    lock (GlobalVars.CollisionLock)
                    {
                        // Original lines are matched on ZasilkaID alone. On failure zboziList
                        // stays empty, and the empty-goods dialog further down follows.
                        zboziList = GlobalVars.Databaze.Query<ZasilkaZbozi>("Select * From ZasilkaZbozi where ZasilkaID=?", zasilka_ZasilkaID_zMainActivity);
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ShowToast("Nepodařilo se načíst seznam zboží zásilky!", false);
                    Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se načíst seznam zboží zásilky ID" + zasilka_ZasilkaID_zMainActivity.ToString() + ": " + ex.Message);
                }

                //Načtení změněného zboží pro zásilku z databáze
                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        // Change records must match all six shipment keys, not just ZasilkaID as
                        // the original lines do.
                        zboziZmeneno = GlobalVars.Databaze.Query<ZasilkaZboziZmeneno>("Select * From ZasilkaZboziZmeneno where ZasilkaID=? and Rok=? and Pobocka=? and Zasilka_cislo=? and Shipment_num=? and Centre_origin=?",
                            zasilka_ZasilkaID_zMainActivity, zasilka_Rok_zMainActivity, zasilka_Pobocka_zMainActivity, zasilka_ZasilkaCislo_zMainActivity, zasilka_ShipmentNum_zMainActivity, zasilka_CentreOrigin_zMainActivity);
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ShowToast("Nepodařilo se načíst seznam změněného zboží zásilky!", false);
                    Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se načíst seznam změněného zboží zásilky ID" + zasilka_ZasilkaID_zMainActivity.ToString() + ": " + ex.Message);
                }
            }
            else
            {
                // Show does not block, so OnCreate continues after this dialog. zboziList is still
                // empty at that point, so the empty-goods dialog appears as well.
                new AlertDialog.Builder(this).SetTitle("CHYBA")
                   .SetMessage("Nebylo možné předat číslo zásilky, nelze provést načtení zboží...")
                   .SetPositiveButton("OK", (senderAlert, args) =>
                   {
                       GlobalVars.Aktualne_menim_zbozi_neodesilat = false;
                       Finish();

                   })
                .Show();
            }

            // Builds one change entry per original line with every value field at its unchanged
            // sentinel. Only the first line is flagged active, which matches the index reset to 0
            // above.
            if (zboziList.Count > 0)
            {
                int z = 0;
                foreach (ZasilkaZbozi zz in zboziList)
                {
                    if (z == 0)
                    {
                        zboziList[z].Aktivni_tento_radek_zbozi = true;
                    }
                    else
                    {
                        zboziList[z].Aktivni_tento_radek_zbozi = false;
                    }
                    z++;
                    // The bookkeeping fields come from the current globals and the current time,
                    // not from any stored record. The overlay below does not replace them, so a
                    // later save writes these values.
                    ZasilkaZboziZmeneno zbN = new ZasilkaZboziZmeneno
                    {
                        ZboziID = zz.ZboziID,
                        ZasilkaID = zz.ZasilkaID,
                        TransportID = zz.TransportID,
                        Rank = zz.Rank,
                        Kusy = -1,
                        Baleni = "",
                        Hmotnost = -1,
                        Objem = -1,
                        Delka = -1,
                        Sirka = -1,
                        Vyska = -1,
                        Rok = zasilka_Rok_zMainActivity,
                        Pobocka = zasilka_Pobocka_zMainActivity,
                        Zasilka_cislo = zasilka_ZasilkaCislo_zMainActivity,
                        Shipment_num = zasilka_ShipmentNum_zMainActivity,
                        Centre_origin = zasilka_CentreOrigin_zMainActivity,
                        OdeslanoWWW = false,
                        StrediskoZmena = GlobalVars.Stredisko_velralor,
                        SoupiskaPD = GlobalVars.Aktualni_soupiska_PD,
                        SoupiskaMesic = GlobalVars.Aktualni_soupiska_mesic,
                        SoupiskaCislo = GlobalVars.Aktualni_soupiska_cislo,
                        IdGlobalRidice = GlobalVars.IdGlobalRidice,
                        Datum_p = DateTime.Now
                    };
                    // Entries are added in zboziList order, which keeps the two lists aligned by
                    // index.
                    zboziListZmeneno.Add(zbN);
                }                
                //Předání hodnot do objektu pro uložení
                foreach (ZasilkaZboziZmeneno zboziZmenena in zboziZmeneno)
                {
                    // Overlays the stored changes onto the fresh entries. Matching uses ZasilkaID,
                    // TransportID and Rank, and ZboziID is taken from the stored record. Quantity
                    // and weight are taken only above 0, packaging only if non-empty, and volume
                    // and dimensions from 0 up; anything else keeps its sentinel. Example: a
                    // stored record with Kusy 0 and Objem 0 leaves Kusy at -1 and sets Objem to 0.
                    foreach (ZasilkaZboziZmeneno zboziZmenenaVyplnit in zboziListZmeneno)
                    {
                        if (zboziZmenenaVyplnit.ZasilkaID == zboziZmenena.ZasilkaID && zboziZmenenaVyplnit.TransportID == zboziZmenena.TransportID && zboziZmenenaVyplnit.Rank == zboziZmenena.Rank)
                        {
                            zboziZmenenaVyplnit.ZboziID = zboziZmenena.ZboziID;
                            // OdeslanoWWW is carried over here, but Ulozit_zmenene_zbozi sets it
                            // back to false on every save.
                            zboziZmenenaVyplnit.OdeslanoWWW = zboziZmenena.OdeslanoWWW;

                            if (zboziZmenena.Kusy > 0)
                            {
                                zboziZmenenaVyplnit.Kusy = zboziZmenena.Kusy;
                            }

                            if (zboziZmenena.Baleni != "")
                            {
                                zboziZmenenaVyplnit.Baleni = zboziZmenena.Baleni;
                            }

                            if (zboziZmenena.Hmotnost > 0)
                            {
                                zboziZmenenaVyplnit.Hmotnost = zboziZmenena.Hmotnost;
                            }

                            // Volume and dimensions accept 0, unlike quantity and weight, so a
                            // stored zero survives the overlay.
                            if (zboziZmenena.Objem >= 0)
                            {
                                zboziZmenenaVyplnit.Objem = zboziZmenena.Objem;
                            }
                            
                            if (zboziZmenena.Delka >= 0)
                            {
                                zboziZmenenaVyplnit.Delka = zboziZmenena.Delka;
                            }

                            if (zboziZmenena.Sirka >= 0)
                            {
                                zboziZmenenaVyplnit.Sirka = zboziZmenena.Sirka;
                            }

                            if (zboziZmenena.Vyska >= 0)
                            {
                                zboziZmenenaVyplnit.Vyska = zboziZmenena.Vyska;
                            }
                        }
                    }
                }
                // The adapter gets the same list object, so the active flag set on the first item
                // above is already in place.
                zboziAdapter = new ListViewAdapterZbozi(this, zboziList);

                listView_ZmenaZbozi.Adapter = zboziAdapter;
                listView_ZmenaZbozi.ItemClick += ListView_ZmenaZbozi_ItemClick;
                
                //Vyplnit první řádek
                textView_ZmenaZbozi_radek_cislo.Text = zboziList[0].Rank.ToString();
                textView_ZmenaZbozi_nazevZbozi_text.Text = zboziList[0].Nazev_zbozi.ToString();

                // Quantity counts as changed only above 0, the same threshold the quantity handler
                // uses when it stores a value.
                if (zboziListZmeneno[0].Kusy > 0)
                {
                    kusy_nacteno = zboziListZmeneno[0].Kusy;
                    editText_ZmenaZbozi_kusy_pocet.Text = zboziListZmeneno[0].Kusy.ToString();
                }
                else
                {
                    kusy_nacteno = zboziList[0].Kusy;
                    editText_ZmenaZbozi_kusy_pocet.Text = zboziList[0].Kusy.ToString();
                }

                // Each field shows the change value if one exists and the original otherwise. The
                // marker takes that same value before Text is assigned. Example: original weight
                // 100, stored change 120. The marker is 120 and the text "120"; the handler sees
                // 120 ≠ 100, but the marker equals the entry, so nothing new is stored and the
                // marker becomes -2.
                if (zboziListZmeneno[0].Hmotnost >= 0)
                {
                    hmotnost_nacteno = zboziListZmeneno[0].Hmotnost;
                    editText_ZmenaZbozi_hmotnost_kg.Text = zboziListZmeneno[0].Hmotnost.ToString();
                }
                else
                {
                    hmotnost_nacteno = zboziList[0].Hmotnost;
                    editText_ZmenaZbozi_hmotnost_kg.Text = zboziList[0].Hmotnost.ToString();
                }

                if (zboziListZmeneno[0].Objem >= 0)
                {
                    objem_nacteno = zboziListZmeneno[0].Objem;
                    editText_ZmenaZbozi_objem_m3.Text = zboziListZmeneno[0].Objem.ToString();
                }
                else
                {
                    objem_nacteno = zboziListZmeneno[0].Objem;
                    editText_ZmenaZbozi_objem_m3.Text = zboziList[0].Objem.ToString();
                }

                // Dimensions follow the weight rule: the change value from 0 up, otherwise the
                // original.
                if (zboziListZmeneno[0].Delka >= 0)
                {
                    delka_metry_nacteno = zboziListZmeneno[0].Delka;
                    editText_ZmenaZbozi_delka_metry.Text = zboziListZmeneno[0].Delka.ToString();
                }
                else
                {
                    delka_metry_nacteno = zboziList[0].Delka;
                    editText_ZmenaZbozi_delka_metry.Text = zboziList[0].Delka.ToString();
                }

                if (zboziListZmeneno[0].Sirka >= 0)
                {
                    sirka_metry_nacteno = zboziListZmeneno[0].Sirka;
                    editText_ZmenaZbozi_sirka_metry.Text = zboziListZmeneno[0].Sirka.ToString();
                }
                else
                {
                    sirka_metry_nacteno = zboziList[0].Sirka;
                    editText_ZmenaZbozi_sirka_metry.Text = zboziList[0].Sirka.ToString();
                }

                if (zboziListZmeneno[0].Vyska >= 0)
                {
                    vyska_metry_nacteno = zboziListZmeneno[0].Vyska;
                    editText_ZmenaZbozi_vyska_metry.Text = zboziListZmeneno[0].Vyska.ToString();
                }
                else
                {
                    vyska_metry_nacteno = zboziList[0].Vyska;
                    editText_ZmenaZbozi_vyska_metry.Text = zboziList[0].Vyska.ToString();
                }

                // Packaging is looked up in upper case, first from the change and, if that is
                // empty, from the original line.
                int vybrano_baleni = -1;
                if (zboziListZmeneno[0].Baleni.Trim() != "")
                {
                    baleni_nacteno = zboziListZmeneno[0].Baleni.ToUpper();
                    vybrano_baleni = baleni_druhy_list.IndexOf(zboziListZmeneno[0].Baleni.ToUpper());
                }
                else
                {
                    baleni_nacteno = zboziList[0].Baleni.ToUpper();
                    vybrano_baleni = baleni_druhy_list.IndexOf(zboziList[0].Baleni.ToUpper());
                }

                // When neither name is in the list, the original name is appended, the marker is
                // set to it and it is looked up again. After the append, IndexOf returns the new
                // position, so SetSelection gets a valid index.
                if (vybrano_baleni == -1)
                {
                    baleni_nacteno = zboziList[0].Baleni.ToUpper();
                    SpinnerBaleni_PridatDruhObalu(zboziList[0].Baleni.ToUpper());
                    vybrano_baleni = baleni_druhy_list.IndexOf(zboziList[0].Baleni.ToUpper());
                }

                // The resulting ItemSelected event compares the spinner text with baleni_nacteno
                // to decide whether this counts as an edit.
                spinner_ZmenaZbozi_baleni_obal.SetSelection(vybrano_baleni);

                // Shown only when poskozena_zasilka is 2 and nedorucovat_poskozenou_zasilku is
                // positive. The message is logged at level 0, the dialog cannot be cancelled by
                // back or an outside touch, and the screen stays open behind it.
                if (poskozena_zasilka == 2 && nedorucovat_poskozenou_zasilku > 0)
                {
                    Funkce.ErrorLogZapisZaznam(0, "Zákazník si nepřeje dodat zásilku, která je poškozená - NEROZVÁŽET!\nProsím prověřte její stav a dohodněte se s odesílacím střediskem.");

                    new AlertDialog.Builder(this).SetTitle("NEDORUČOVAT POŠKOZENOU ZÁSILKU")
                                                .SetMessage("Zákazník si nepřeje dodat zásilku, která je poškozená - NEROZVÁŽET!\nProsím prověřte její stav a dohodněte se s odesílacím střediskem.")
                                                .SetPositiveButton("OK nerozvážet zásilku", (senderAlert, args) =>
                                                {
                                                    return;
                                                })
                                        .SetCancelable(false).Show();
                }
            }
            else
            {
                // Reached when no lines were loaded. Finish here does not clear
                // Aktualne_menim_zbozi_neodesilat itself; OnDestroy does.
                new AlertDialog.Builder(this).SetTitle("CHYBA")
                   .SetMessage("Zboží je prázdné! Není možné provést změnu...")
                   .SetPositiveButton("OK", (senderAlert, args) =>
                   {
                       Finish();
                   })
                .Show();
            }
        }

        /// <summary>
        /// Height handler, which follows the same scheme as the other numeric fields and adds
        /// volume recomputation. Typing the original height back clears a stored change to -1. A
        /// positive value different from the original is stored unless it equals the load marker.
        /// Any other input stores nothing. Both storing branches recompute the volume from the
        /// fields unless the volume handler set neprepocitavat_objem_po_change_vysky.
        /// </summary>
        private void EditText_ZmenaZbozi_vyska_metry_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // The index check makes every handler do nothing while the lists are empty: Count 0
            // gives -1 >= 0, which is false.
            if (zboziList.Count - 1 >= cislo_radku_zbozi_vybrano && zboziListZmeneno.Count - 1 >= cislo_radku_zbozi_vybrano)
            {
                // An empty field changes nothing, and whatever value the entry already holds stays
                // stored.
                if (editText_ZmenaZbozi_vyska_metry.Text.Trim() != "")
                {
                    //vytaženi nove hodnoty
                    float zmeneno_nova = Funkce.StringToFloat(editText_ZmenaZbozi_vyska_metry.Text.Trim());
                    //porovnat, zda byla zmena
                    if (zmeneno_nova == zboziList[cislo_radku_zbozi_vybrano].Vyska && zboziListZmeneno[cislo_radku_zbozi_vybrano].Vyska != -1)
                    {
                        // Typing the original back counts as reverting. The entry returns to -1
                        // only if it held a change, so repeating the original value leaves it at
                        // -1 without recomputing.
                        vyska_metry_nacteno = -2;
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Vyska = -1;

                        if (!neprepocitavat_objem_po_change_vysky)
                        {
                            ObjemVypocetPodleRozmeru();
                        }
                    }
                    else if (zmeneno_nova > 0 && zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Vyska && vyska_metry_nacteno != zboziListZmeneno[cislo_radku_zbozi_vybrano].Vyska)
                    {
                        // The marker check skips the event raised by loading an existing change
                        // into the field. TextChanged fires on every keystroke, so typing a value
                        // stores each intermediate value in turn and recomputes the volume each
                        // time.
                        vyska_metry_nacteno = -2;
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Vyska = zmeneno_nova;

                        if (!neprepocitavat_objem_po_change_vysky)
                        {
                            ObjemVypocetPodleRozmeru();
                        }
                    }
                    else
                    {
                        // Reached by load events and by zero or negative input. Clearing the
                        // marker here means the next keystroke is judged as a user edit.
                        vyska_metry_nacteno = -2;
                    }

                    // Above 2.1 the handler only warns; the value has already been stored.
                    if (zmeneno_nova > 2.1)
                    {
                        Funkce.ShowToast("POZOR výška v m je příliš veliká!", false);
                    }

                    ObarvitPozadiPolicek("vyska");
                }
            }

            // Cleared on every run, even when the field is empty or the index is out of range, so
            // the skip covers exactly one event.
            neprepocitavat_objem_po_change_vysky = false;
        }

        /// <summary>
        /// Width handler with the height handler's scheme. It recomputes the volume whenever it
        /// stores or clears a change, because no flag suppresses it here.
        /// </summary>
        private void EditText_ZmenaZbozi_sirka_metry_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (zboziList.Count - 1 >= cislo_radku_zbozi_vybrano && zboziListZmeneno.Count - 1 >= cislo_radku_zbozi_vybrano)
            {
                if (editText_ZmenaZbozi_sirka_metry.Text.Trim() != "")
                {
                    //vytaženi nove hodnoty
                    float zmeneno_nova = Funkce.StringToFloat(editText_ZmenaZbozi_sirka_metry.Text.Trim());
                    //porovnat, zda byla zmena
                    if (zmeneno_nova == zboziList[cislo_radku_zbozi_vybrano].Sirka && zboziListZmeneno[cislo_radku_zbozi_vybrano].Sirka != -1)
                    {
                        sirka_metry_nacteno = -2;
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Sirka = -1;

                        // The recomputed volume is written into the volume field, whose handler
                        // stores it if it differs from the original.
                        ObjemVypocetPodleRozmeru();
                    }
                    else if (zmeneno_nova > 0 && zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Sirka && sirka_metry_nacteno != zboziListZmeneno[cislo_radku_zbozi_vybrano].Sirka)
                    {
                        sirka_metry_nacteno = -2;
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Sirka = zmeneno_nova;

                        ObjemVypocetPodleRozmeru();
                    }
                    else
                    {
                        sirka_metry_nacteno = -2;
                    }

                    // Above 6 the handler only warns; the value is still stored.
                    if (zmeneno_nova > 6)
                    {
                        Funkce.ShowToast("POZOR šířka v m je příliš veliká!", false);
                    }

                    ObarvitPozadiPolicek("sirka");

                }
            }
        }

        /// <summary>
        /// Length handler, the same as the width handler field for field, including the warning
        /// limit.
        /// </summary>
        private void EditText_ZmenaZbozi_delka_metry_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (zboziList.Count - 1 >= cislo_radku_zbozi_vybrano && zboziListZmeneno.Count - 1 >= cislo_radku_zbozi_vybrano)
            {
                if (editText_ZmenaZbozi_delka_metry.Text.Trim() != "")
                {
                    //vytaženi nove hodnoty
                    float zmeneno_nova = Funkce.StringToFloat(editText_ZmenaZbozi_delka_metry.Text.Trim());
                    //porovnat, zda byla zmena
                    if (zmeneno_nova == zboziList[cislo_radku_zbozi_vybrano].Delka && zboziListZmeneno[cislo_radku_zbozi_vybrano].Delka != -1)
                    {
                        delka_metry_nacteno = -2;
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Delka = -1;

                        ObjemVypocetPodleRozmeru();
                    }
                    else if (zmeneno_nova > 0 && zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Delka && delka_metry_nacteno != zboziListZmeneno[cislo_radku_zbozi_vybrano].Delka)
                    {
                        delka_metry_nacteno = -2;
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Delka = zmeneno_nova;

                        ObjemVypocetPodleRozmeru();
                    }
                    else
                    {
                        delka_metry_nacteno = -2;
                    }

                    if (zmeneno_nova > 6)
                    {
                        Funkce.ShowToast("POZOR délka v m je příliš veliká!", false);
                    }

                    ObarvitPozadiPolicek("delka");

                }
            }
        }

        /// <summary>
        /// Volume handler. Besides storing a change, when it stores a volume that disagrees with
        /// length × width × height × pieces at three decimals, it rewrites the height to match.
        /// Reverting to the original volume adjusts nothing.
        /// </summary>
        private void EditText_ZmenaZbozi_objem_m3_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (zboziList.Count - 1 >= cislo_radku_zbozi_vybrano && zboziListZmeneno.Count - 1 >= cislo_radku_zbozi_vybrano)
            {
                if (editText_ZmenaZbozi_objem_m3.Text.Trim() != "")
                {
                    //vytaženi nove hodnoty
                    float zmeneno_nova = Funkce.StringToFloat(editText_ZmenaZbozi_objem_m3.Text.Trim());
                    //porovnat, zda byla zmena
                    if (zmeneno_nova == zboziList[cislo_radku_zbozi_vybrano].Objem && zboziListZmeneno[cislo_radku_zbozi_vybrano].Objem != -1)
                    {
                        // Reverting the volume leaves the dimensions as they are, even if their
                        // product no longer equals the original volume.
                        objem_nacteno = -2;
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Objem = -1;
                    }
                    else if (zmeneno_nova > 0 && zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Objem && objem_nacteno != zboziListZmeneno[cislo_radku_zbozi_vybrano].Objem)
                    {
                        objem_nacteno = -2;
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Objem = zmeneno_nova;

                        // Each factor is the change value when one exists and the original
                        // otherwise. Pieces count as changed only above 0, and dimensions from 0
                        // up.
                        int kusy_pocitat = zboziList[cislo_radku_zbozi_vybrano].Kusy;
                        if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy > 0)
                        {
                            kusy_pocitat = zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy;
                        }
                        float delka_pocitat = zboziList[cislo_radku_zbozi_vybrano].Delka;
                        if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Delka >= 0)
                        {
                            delka_pocitat = zboziListZmeneno[cislo_radku_zbozi_vybrano].Delka;
                        }
                        float sirka_pocitat = zboziList[cislo_radku_zbozi_vybrano].Sirka;
                        if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Sirka >= 0)
                        {
                            sirka_pocitat = zboziListZmeneno[cislo_radku_zbozi_vybrano].Sirka;
                        }
                        float vyska_pocitat = zboziList[cislo_radku_zbozi_vybrano].Vyska;
                        if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Vyska >= 0)
                        {
                            vyska_pocitat = zboziListZmeneno[cislo_radku_zbozi_vybrano].Vyska;
                        }

                        // All four factors must be positive, otherwise the height is left as it
                        // is.
                        if (delka_pocitat > 0 && sirka_pocitat > 0 && vyska_pocitat > 0 && kusy_pocitat > 0)
                        {
                            float objem_pocitat = delka_pocitat * sirka_pocitat * vyska_pocitat * kusy_pocitat;

                            // Rounding both sides to three decimals stops a loop. A volume written
                            // by ObjemVypocetPodleRozmeru already equals the rounded product, so
                            // it does not rewrite the height again. Example: 1.2 × 0.8 × 1.0 × 2 =
                            // 1.92; typing 2.4 instead gives a height of 2.4 / 1.2 / 0.8 / 2 =
                            // 1.25.
                            if (Math.Round(objem_pocitat, 3) != Math.Round(zmeneno_nova, 3))
                            {
                                // Pieces are the divisor here. kusy_pocitat is taken from the list
                                // data, and the guard above checks it with the three dimensions.
                                float vyska_pocitat_pres_objem = zmeneno_nova / delka_pocitat / sirka_pocitat / kusy_pocitat;
                                // Set before the assignment because setting Text runs the height
                                // handler immediately. The height is stored there without the
                                // volume being recomputed and overwriting the value just typed.
                                neprepocitavat_objem_po_change_vysky = true;
                                // The height is rounded to three decimals, so the product of the
                                // new dimensions can differ slightly from the typed volume.
                                editText_ZmenaZbozi_vyska_metry.Text = Math.Round(vyska_pocitat_pres_objem, 3).ToString();

                                Funkce.ShowToast("PŘEPOČÍTÁNA VÝŠKA podle objemu!", false);
                            }
                        }
                    }
                    else
                    {
                        objem_nacteno = -2;
                    }

                    // Above 10 the handler only warns; the value is kept.
                    if (zmeneno_nova > 10)
                    {
                        Funkce.ShowToast("POZOR objem v m3 je příliš veliký!", false);
                    }
                    
                    ObarvitPozadiPolicek("objem");

                }
            }
        }

        /// <summary>
        /// Weight handler. It stores a positive weight that differs from the original, clears the
        /// change to -1 when the original is typed back, and ignores the event that loading a value
        /// raises. Example: original 100 and the user types 130. 130 ≠ 100 and the marker -2 ≠ the
        /// stored -1, so 130 is stored.
        /// </summary>
        private void EditText_ZmenaZbozi_hmotnost_kg_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (zboziList.Count - 1 >= cislo_radku_zbozi_vybrano && zboziListZmeneno.Count - 1 >= cislo_radku_zbozi_vybrano)
            {
                if (editText_ZmenaZbozi_hmotnost_kg.Text.Trim() != "")
                {
                    //vytaženi nove hodnoty
                    float zmeneno_nova = Funkce.StringToFloat(editText_ZmenaZbozi_hmotnost_kg.Text.Trim());
                    //porovnat, zda byla zmena
                    if (zmeneno_nova == zboziList[cislo_radku_zbozi_vybrano].Hmotnost && zboziListZmeneno[cislo_radku_zbozi_vybrano].Hmotnost != -1)
                    {
                        hmotnost_nacteno = -2;
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Hmotnost = -1;
                    }
                    else if (zmeneno_nova > 0 && zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Hmotnost && hmotnost_nacteno != zboziListZmeneno[cislo_radku_zbozi_vybrano].Hmotnost)
                    {
                        hmotnost_nacteno = -2;
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Hmotnost = zmeneno_nova;
                    }
                    else
                    {
                        hmotnost_nacteno = -2;
                    }

                    // Above 2000 the handler only warns; the weight stays stored.
                    if (zmeneno_nova > 2000)
                    {
                        Funkce.ShowToast("POZOR hmotnost v kg je příliš vysoká!", false);
                    }

                    ObarvitPozadiPolicek("hmotnost");

                }
            }
        }

        /// <summary>
        /// Quantity handler. It does not recompute the volume; ObjemVypocetPodleRozmeru reads the
        /// quantity field the next time a dimension changes.
        /// </summary>
        private void EditText_ZmenaZbozi_kusy_pocet_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (zboziList.Count - 1 >= cislo_radku_zbozi_vybrano && zboziListZmeneno.Count - 1 >= cislo_radku_zbozi_vybrano)
            {
                if (editText_ZmenaZbozi_kusy_pocet.Text.Trim() != "")
                {
                    // Text that fails to parse gives 0. That is not positive, and it is not the
                    // original unless the original is 0, so nothing is stored.
                    Int32.TryParse(editText_ZmenaZbozi_kusy_pocet.Text.Trim(), out Int32 zmeneno_nova);
                    //porovnat, zda byla zmena
                    if (zmeneno_nova == zboziList[cislo_radku_zbozi_vybrano].Kusy && zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy != -1)
                    {
                        kusy_nacteno = -2;
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy = -1;
                    }
                    else if (zmeneno_nova > 0 && zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Kusy && kusy_nacteno != zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy)
                    {
                        kusy_nacteno = -2;
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy = zmeneno_nova;
                    }
                    else
                    {
                        kusy_nacteno = -2;
                    }

                    ObarvitPozadiPolicek("kusy");

                }
            }
        }

        /// <summary>
        /// Packaging handler. The sentinel for "unchanged" is "" and the load marker is the string
        /// "-2". Comparison with the original is done in upper case, as the lists are matched
        /// elsewhere.
        /// </summary>
        private void SpinnerBaleni_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Stays empty if reading the item fails. In that case no change is recorded, but the
            // background is still recoloured below.
            string text_spinneru = "";
            try
            {
                Spinner spinner = (Spinner)sender;
                text_spinneru = spinner.GetItemAtPosition(e.Position).ToString();
            }
            catch (Exception ex)
            {
                new AlertDialog.Builder(this).SetTitle("Chyba volby hodnoty spinneru BALENÍ!")
                   .SetMessage(ex.Message)
                   .SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        return;
                    })
                .Show();
                Android.Widget.Toast.MakeText(this, "Chyba volby hodnoty spinneru BALENÍ! " + ex.Message, Android.Widget.ToastLength.Long).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba volby hodnoty spinneru BALENÍ: " + ex.Message);
            }

            if (zboziList.Count - 1 >= cislo_radku_zbozi_vybrano && zboziListZmeneno.Count - 1 >= cislo_radku_zbozi_vybrano)
            {
                if (text_spinneru != "")
                {
                    //vytaženi nove hodnoty
                    string zmeneno_nova = text_spinneru;
                    //porovnat, zda byla zmena
                    if (zmeneno_nova == zboziList[cislo_radku_zbozi_vybrano].Baleni.ToUpper() && zboziListZmeneno[cislo_radku_zbozi_vybrano].Baleni != "")
                    {
                        // Picking the original packaging again clears a stored change back to the
                        // empty string.
                        baleni_nacteno = "-2";
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Baleni = "";
                    }
                    else if (text_spinneru != "" && zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Baleni.ToUpper() && baleni_nacteno != zboziListZmeneno[cislo_radku_zbozi_vybrano].Baleni)
                    {
                        // The stored value is the spinner text, which is always an upper-case list
                        // item.
                        baleni_nacteno = "-2";
                        zboziListZmeneno[cislo_radku_zbozi_vybrano].Baleni = zmeneno_nova;
                    }
                    else
                    {
                        baleni_nacteno = "-2";
                    }
                }

                // Runs for every selection within range, including one where no text could be
                // read.
                ObarvitPozadiPolicek("spinner");
            }
        }

        /// <summary>
        /// Gives each field whose current content differs from the original line a highlight
        /// colour, and the default look otherwise. An empty argument checks all seven fields; a
        /// name checks one. The comparison is against zboziList only, so a field showing a stored
        /// change stays highlighted when the row is reopened.
        /// </summary>
        private void ObarvitPozadiPolicek(string policko = "")
        {
            if (policko == "kusy" || policko == "")
            {
                // Quantity text that fails to parse gives 0, which is highlighted unless the
                // original is 0.
                Int32.TryParse(editText_ZmenaZbozi_kusy_pocet.Text.Trim(), out Int32 zmeneno_nova);
                if (zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Kusy)
                {
                    editText_ZmenaZbozi_kusy_pocet.SetBackgroundColor(Color.ParseColor("#f2a715"));
                }
                else
                {
                    editText_ZmenaZbozi_kusy_pocet.SetBackgroundColor(Color.ParseColor("#404040"));
                }
            }

            if (policko == "hmotnost" || policko == "")
            {
                float zmeneno_nova = Funkce.StringToFloat(editText_ZmenaZbozi_hmotnost_kg.Text.Trim());
                if (zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Hmotnost)
                {
                    editText_ZmenaZbozi_hmotnost_kg.SetBackgroundColor(Color.ParseColor("#f2a715"));
                }
                else
                {
                    editText_ZmenaZbozi_hmotnost_kg.SetBackgroundColor(Color.ParseColor("#404040"));
                }
            }

            if (policko == "objem" || policko == "")
            {
                float zmeneno_nova = Funkce.StringToFloat(editText_ZmenaZbozi_objem_m3.Text.Trim());
                if (zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Objem)
                {
                    editText_ZmenaZbozi_objem_m3.SetBackgroundColor(Color.ParseColor("#f2a715"));
                }
                else
                {
                    editText_ZmenaZbozi_objem_m3.SetBackgroundColor(Color.ParseColor("#404040"));
                }
            }

            if (policko == "delka" || policko == "")
            {
                float zmeneno_nova = Funkce.StringToFloat(editText_ZmenaZbozi_delka_metry.Text.Trim());
                if (zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Delka)
                {
                    editText_ZmenaZbozi_delka_metry.SetBackgroundColor(Color.ParseColor("#f2a715"));
                }
                else
                {
                    editText_ZmenaZbozi_delka_metry.SetBackgroundColor(Color.ParseColor("#404040"));
                }
            }

            if (policko == "sirka" || policko == "")
            {
                float zmeneno_nova = Funkce.StringToFloat(editText_ZmenaZbozi_sirka_metry.Text.Trim());
                if (zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Sirka)
                {
                    editText_ZmenaZbozi_sirka_metry.SetBackgroundColor(Color.ParseColor("#f2a715"));
                }
                else
                {
                    editText_ZmenaZbozi_sirka_metry.SetBackgroundColor(Color.ParseColor("#404040"));
                }
            }

            if (policko == "vyska" || policko == "")
            {
                float zmeneno_nova = Funkce.StringToFloat(editText_ZmenaZbozi_vyska_metry.Text.Trim());
                if (zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Vyska)
                {
                    editText_ZmenaZbozi_vyska_metry.SetBackgroundColor(Color.ParseColor("#f2a715"));
                }
                else
                {
                    editText_ZmenaZbozi_vyska_metry.SetBackgroundColor(Color.ParseColor("#404040"));
                }
            }

            if (policko == "spinner" || policko == "")
            {
                // The selected text is compared with the upper-cased original. When they are
                // equal, the spinner gets back its border drawable rather than a plain colour.
                string zmeneno_nova = spinner_ZmenaZbozi_baleni_obal.SelectedItem.ToString();
                if (zmeneno_nova != zboziList[cislo_radku_zbozi_vybrano].Baleni.ToUpper())
                {
                    spinner_ZmenaZbozi_baleni_obal.SetBackgroundColor(Color.ParseColor("#f2a715"));
                }
                else
                {
                    spinner_ZmenaZbozi_baleni_obal.SetBackgroundResource(Resource.Drawable.border);
                }
            }
        }

        /// <summary>
        /// Recomputes volume as length × width × height × pieces from the current field texts, not
        /// from the lists. The result is written, rounded to three decimals, into the volume field,
        /// which runs the volume handler. Empty fields count as 0, so any empty or non-positive
        /// factor leaves the volume untouched. Example: 1.2, 0.8, 1.0 and 2 pieces give 1.92.
        /// </summary>
        private void ObjemVypocetPodleRozmeru()
        {
            if (zboziList.Count - 1 >= cislo_radku_zbozi_vybrano && zboziListZmeneno.Count - 1 >= cislo_radku_zbozi_vybrano)
            {
                float delka = 0;
                float sirka = 0;
                float vyska = 0;
                float kusy = 0;

                if (editText_ZmenaZbozi_delka_metry.Text.Trim() != "")
                {
                    delka = Funkce.StringToFloat(editText_ZmenaZbozi_delka_metry.Text.Trim());
                }
                if (editText_ZmenaZbozi_sirka_metry.Text.Trim() != "")
                {
                    sirka = Funkce.StringToFloat(editText_ZmenaZbozi_sirka_metry.Text.Trim());
                }
                if (editText_ZmenaZbozi_vyska_metry.Text.Trim() != "")
                {
                    vyska = Funkce.StringToFloat(editText_ZmenaZbozi_vyska_metry.Text.Trim());
                }
                if (editText_ZmenaZbozi_kusy_pocet.Text.Trim() != "")
                {
                    kusy = Funkce.StringToFloat(editText_ZmenaZbozi_kusy_pocet.Text.Trim());
                }

                if (delka > 0 && sirka > 0 && vyska > 0 && kusy > 0)
                {
                    float objem = delka * sirka * vyska * kusy;
                    editText_ZmenaZbozi_objem_m3.Text = Math.Round(objem, 3).ToString();
                }
            }
        }

        /// <summary>
        /// Stores the tapped position before filling the fields. The fill's Text assignments run
        /// the handlers, and they read this index.
        /// </summary>
        private void ListView_ZmenaZbozi_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            cislo_radku_zbozi_vybrano = e.Position;
            NastavRadekZboziDoPoli_SeZmenami(cislo_radku_zbozi_vybrano);
        }

        /// <summary>
        /// Sets the active flag on the chosen row and clears it on every other row. The flags sit
        /// on the items of zboziList, the list the adapter was given.
        /// </summary>
        private void AktivniRadekZbozi_nastavit(int cislo_radku_vybrano)
        {
            try
            {
                int i = 0;
                foreach (ZasilkaZbozi zz in zboziList)
                {
                    if (cislo_radku_vybrano == i)
                    {
                        //pokud je to vybrany radek
                        zboziList[i].Aktivni_tento_radek_zbozi = true;
                    }
                    else
                    {
                        zboziList[i].Aktivni_tento_radek_zbozi = false;
                    }

                    i++;
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba nastavení aktivního řádku zboží!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba nastavení aktivního řádku zboží!" + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Fills the fields with the original line values only. Each Text assignment runs its
        /// handler, which finds the original value against a stored change and resets that field of
        /// the entry to -1. This is how revert undoes in-memory edits. Example: weight changed to
        /// 120, original 100; the text becomes "100", which equals the original while the entry is
        /// not -1, so the entry goes back to -1.
        /// </summary>
        private void NastavRadekZboziDoPoli_PuvodniBezeZmen(int cislo_radku_zbozi_vybrano)
        {
            AktivniRadekZbozi_nastavit(cislo_radku_zbozi_vybrano);

            //Vyplnit vybraný řádek
            textView_ZmenaZbozi_radek_cislo.Text = zboziList[cislo_radku_zbozi_vybrano].Rank.ToString();
            textView_ZmenaZbozi_nazevZbozi_text.Text = zboziList[cislo_radku_zbozi_vybrano].Nazev_zbozi.ToString();

            //doplnit kusy
            kusy_nacteno = zboziList[cislo_radku_zbozi_vybrano].Kusy;
            editText_ZmenaZbozi_kusy_pocet.Text = zboziList[cislo_radku_zbozi_vybrano].Kusy.ToString();
            // Read after the quantity Text has already run its handler, so a quantity change
            // reverted just above is already -1 and the original count decides.
            int kusy_pro_rozmery = zboziList[cislo_radku_zbozi_vybrano].Kusy;
            if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy > 0)
            {
                kusy_pro_rozmery = zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy;
            }
            // With more than one piece, the extra label is shown and the count gets a different
            // text colour. Dimensions are multiplied by pieces in both volume formulas, so they
            // are per piece.
            if (kusy_pro_rozmery > 1)
            {
                textView_ZmenaZbozi_info_rozmery_za_ks.Visibility = ViewStates.Visible;
                editText_ZmenaZbozi_kusy_pocet.SetTextColor(Color.ParseColor("#07b1bc"));
            }
            else
            {
                textView_ZmenaZbozi_info_rozmery_za_ks.Visibility = ViewStates.Gone;
                editText_ZmenaZbozi_kusy_pocet.SetTextColor(Color.ParseColor("#ff9e9e9e"));
            }

            //doplnit hmotnost
            hmotnost_nacteno = zboziList[cislo_radku_zbozi_vybrano].Hmotnost;
            editText_ZmenaZbozi_hmotnost_kg.Text = zboziList[cislo_radku_zbozi_vybrano].Hmotnost.ToString();

            //doplnit objem
            objem_nacteno = zboziList[cislo_radku_zbozi_vybrano].Objem;
            editText_ZmenaZbozi_objem_m3.Text = zboziList[cislo_radku_zbozi_vybrano].Objem.ToString();

            //doplnit delku
            delka_metry_nacteno = zboziList[cislo_radku_zbozi_vybrano].Delka;
            editText_ZmenaZbozi_delka_metry.Text = zboziList[cislo_radku_zbozi_vybrano].Delka.ToString();

            //doplnit sirku
            sirka_metry_nacteno = zboziList[cislo_radku_zbozi_vybrano].Sirka;
            editText_ZmenaZbozi_sirka_metry.Text = zboziList[cislo_radku_zbozi_vybrano].Sirka.ToString();

            //doplnit vysku
            vyska_metry_nacteno = zboziList[cislo_radku_zbozi_vybrano].Vyska;
            editText_ZmenaZbozi_vyska_metry.Text = zboziList[cislo_radku_zbozi_vybrano].Vyska.ToString();

            //Balení/Obal
            int vybrano_baleni = -1;
            baleni_nacteno = zboziList[cislo_radku_zbozi_vybrano].Baleni;
            vybrano_baleni = baleni_druhy_list.IndexOf(zboziList[cislo_radku_zbozi_vybrano].Baleni.ToUpper());
            // An original name missing from the list is appended before selection, and the marker
            // is set to -2 so that selection is judged normally.
            if (vybrano_baleni == -1)
            {
                baleni_nacteno = "-2";
                SpinnerBaleni_PridatDruhObalu(zboziList[cislo_radku_zbozi_vybrano].Baleni.ToUpper());
                vybrano_baleni = baleni_druhy_list.IndexOf(zboziList[cislo_radku_zbozi_vybrano].Baleni.ToUpper());
            }
            // Selecting the position that is already selected raises no ItemSelected event. The
            // marker, which would otherwise wait for that event, is therefore cleared here.
            if (spinner_ZmenaZbozi_baleni_obal.SelectedItemId == vybrano_baleni)
            {
                baleni_nacteno = "-2";
            }
            spinner_ZmenaZbozi_baleni_obal.SetSelection(vybrano_baleni);

            // Recolours all fields once every value is in place.
            ObarvitPozadiPolicek();
        }

        /// <summary>
        /// Fills the fields for a row, preferring each stored change over the original. Markers are
        /// set as in OnCreate, so the TextChanged events these assignments raise store nothing new
        /// in the numeric fields and recompute no volume.
        /// </summary>
        private void NastavRadekZboziDoPoli_SeZmenami(int cislo_radku_zbozi_vybrano)
        {
            AktivniRadekZbozi_nastavit(cislo_radku_zbozi_vybrano);

            //Vyplnit vybraný řádek
            textView_ZmenaZbozi_radek_cislo.Text = zboziList[cislo_radku_zbozi_vybrano].Rank.ToString();
            textView_ZmenaZbozi_nazevZbozi_text.Text = zboziList[cislo_radku_zbozi_vybrano].Nazev_zbozi.ToString();

            //doplnit kusy
            if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy > 0)
            {
                kusy_nacteno = zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy;
                editText_ZmenaZbozi_kusy_pocet.Text = zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy.ToString();
            }
            else
            {
                kusy_nacteno = zboziList[cislo_radku_zbozi_vybrano].Kusy;
                editText_ZmenaZbozi_kusy_pocet.Text = zboziList[cislo_radku_zbozi_vybrano].Kusy.ToString();
            }
            int kusy_pro_rozmery = zboziList[cislo_radku_zbozi_vybrano].Kusy;
            if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy > 0)
            {
                kusy_pro_rozmery = zboziListZmeneno[cislo_radku_zbozi_vybrano].Kusy;
            }
            if (kusy_pro_rozmery > 1)
            {
                textView_ZmenaZbozi_info_rozmery_za_ks.Visibility = ViewStates.Visible;
                editText_ZmenaZbozi_kusy_pocet.SetTextColor(Color.ParseColor("#07b1bc"));
            }
            else
            {
                textView_ZmenaZbozi_info_rozmery_za_ks.Visibility = ViewStates.Gone;
                editText_ZmenaZbozi_kusy_pocet.SetTextColor(Color.ParseColor("#ff9e9e9e"));
            }

            //doplnit hmotnost
            if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Hmotnost >= 0)
            {
                hmotnost_nacteno = zboziListZmeneno[cislo_radku_zbozi_vybrano].Hmotnost;
                editText_ZmenaZbozi_hmotnost_kg.Text = zboziListZmeneno[cislo_radku_zbozi_vybrano].Hmotnost.ToString();
            }
            else
            {
                hmotnost_nacteno = zboziList[cislo_radku_zbozi_vybrano].Hmotnost;
                editText_ZmenaZbozi_hmotnost_kg.Text = zboziList[cislo_radku_zbozi_vybrano].Hmotnost.ToString();
            }

            //doplnit objem
            if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Objem >= 0)
            {
                objem_nacteno = zboziListZmeneno[cislo_radku_zbozi_vybrano].Objem;
                editText_ZmenaZbozi_objem_m3.Text = zboziListZmeneno[cislo_radku_zbozi_vybrano].Objem.ToString();
            }
            else
            {
                objem_nacteno = zboziList[cislo_radku_zbozi_vybrano].Objem;
                editText_ZmenaZbozi_objem_m3.Text = zboziList[cislo_radku_zbozi_vybrano].Objem.ToString();
            }

            //doplnit delku
            if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Delka >= 0)
            {
                delka_metry_nacteno = zboziListZmeneno[cislo_radku_zbozi_vybrano].Delka;
                editText_ZmenaZbozi_delka_metry.Text = zboziListZmeneno[cislo_radku_zbozi_vybrano].Delka.ToString();
            }
            else
            {
                delka_metry_nacteno = zboziList[cislo_radku_zbozi_vybrano].Delka;
                editText_ZmenaZbozi_delka_metry.Text = zboziList[cislo_radku_zbozi_vybrano].Delka.ToString();
            }

            //doplnit sirku
            if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Sirka >= 0)
            {
                sirka_metry_nacteno = zboziListZmeneno[cislo_radku_zbozi_vybrano].Sirka;
                editText_ZmenaZbozi_sirka_metry.Text = zboziListZmeneno[cislo_radku_zbozi_vybrano].Sirka.ToString();
            }
            else
            {
                sirka_metry_nacteno = zboziList[cislo_radku_zbozi_vybrano].Sirka;
                editText_ZmenaZbozi_sirka_metry.Text = zboziList[cislo_radku_zbozi_vybrano].Sirka.ToString();
            }

            //doplnit vysku
            if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Vyska >= 0)
            {
                vyska_metry_nacteno = zboziListZmeneno[cislo_radku_zbozi_vybrano].Vyska;
                editText_ZmenaZbozi_vyska_metry.Text = zboziListZmeneno[cislo_radku_zbozi_vybrano].Vyska.ToString();
            }
            else
            {
                vyska_metry_nacteno = zboziList[cislo_radku_zbozi_vybrano].Vyska;
                editText_ZmenaZbozi_vyska_metry.Text = zboziList[cislo_radku_zbozi_vybrano].Vyska.ToString();
            }

            //Balení/Obal
            int vybrano_baleni = -1;
            // A non-empty changed packaging is looked up as stored; values saved from the spinner
            // are already upper case.
            if (zboziListZmeneno[cislo_radku_zbozi_vybrano].Baleni.Trim() != "")
            {
                baleni_nacteno = zboziListZmeneno[cislo_radku_zbozi_vybrano].Baleni;
                vybrano_baleni = baleni_druhy_list.IndexOf(zboziListZmeneno[cislo_radku_zbozi_vybrano].Baleni);
            }
            else
            {
                baleni_nacteno = zboziList[cislo_radku_zbozi_vybrano].Baleni;
                vybrano_baleni = baleni_druhy_list.IndexOf(zboziList[cislo_radku_zbozi_vybrano].Baleni.ToUpper());
            }
            // An original packaging type not in the fixed list is appended in upper case, so the
            // spinner can show it; the upper-case lookup above finds it when the row is picked
            // again.
            if (vybrano_baleni == -1)
            {
                baleni_nacteno = "-2";
                SpinnerBaleni_PridatDruhObalu(zboziList[cislo_radku_zbozi_vybrano].Baleni.ToUpper());
                vybrano_baleni = baleni_druhy_list.IndexOf(zboziList[cislo_radku_zbozi_vybrano].Baleni.ToUpper());
            }
            // For the same reason as in the original-values fill, re-selecting the current
            // position raises no event, so the marker is cleared here.
            if (spinner_ZmenaZbozi_baleni_obal.SelectedItemId == vybrano_baleni)
            {
                baleni_nacteno = "-2";
            }
            spinner_ZmenaZbozi_baleni_obal.SetSelection(vybrano_baleni);

            ObarvitPozadiPolicek();
        }

        /// <summary>
        /// Appends a packaging name and builds a new adapter over the enlarged list. Both callers
        /// call SetSelection straight after, because the new adapter replaces the old selection
        /// state. A failure is reported as a dialog, a toast and a level-1 log entry.
        /// </summary>
        private void SpinnerBaleni_PridatDruhObalu(string baleni_nazev)
        {
            try
            {
                //vypln spinneru Balení/Obal
                baleni_druhy_list.Add(baleni_nazev);

                var dataAdapterSpinnerBaleni_ZmenaZbozi = new ArrayAdapter<String>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, baleni_druhy_list);
                dataAdapterSpinnerBaleni_ZmenaZbozi.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spinner_ZmenaZbozi_baleni_obal.Adapter = dataAdapterSpinnerBaleni_ZmenaZbozi;
            }
            catch (Exception ex)
            {
                new AlertDialog.Builder(this).SetTitle("Chyba spinneru BALENÍ!")
                   .SetMessage(ex.Message)
                   .SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        return;
                    })
                .Show();
                Funkce.ShowToast("Chyba spinneru BALENÍ! " + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba spinneru BALENÍ: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one change entry to ZasilkaZboziZmeneno and returns true if a row was updated or
        /// inserted. It first marks the passed object unsent and stamps it with the current time.
        /// An existing row is updated even when every field is back at its sentinel. Without an
        /// existing row, a row is inserted only if some field differs from its sentinel. Null input
        /// returns false.
        /// </summary>
        private bool Ulozit_zmenene_zbozi(ZasilkaZboziZmeneno zbozi_zmeneno)
        {
            bool ulozeno_zbozi = false;
            if (zbozi_zmeneno != null)
            {
                zbozi_zmeneno.OdeslanoWWW = false;
                zbozi_zmeneno.Datum_p = DateTime.Now;

                int pocet_zmeneno_zbozi_v_databazi = 0;
                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        // Existence is checked on the four line keys, not on the shipment keys
                        // used when loading. If this query fails it counts as no row, so an insert
                        // is tried.
                        pocet_zmeneno_zbozi_v_databazi = GlobalVars.Databaze.ExecuteScalar<int>("Select count(*) From ZasilkaZboziZmeneno where ZboziID=? and ZasilkaID=? and TransportID=? and Rank=?",
                                                                                zbozi_zmeneno.ZboziID, zbozi_zmeneno.ZasilkaID, zbozi_zmeneno.TransportID, zbozi_zmeneno.Rank);
                    }
                }
                catch (Exception ex)
                {
                    pocet_zmeneno_zbozi_v_databazi = 0;
                    Funkce.ShowToast("Chyba testu existence načtení změněného zboží z databáze! " + ex.Message, false);
                    Funkce.ErrorLogZapisZaznam(2, "Chyba testu existence načtení změněného zboží z databáze: " + ex.Message);
                }

                if (pocet_zmeneno_zbozi_v_databazi > 0)//POVĚDOMÍ O ZÁSILCE JIŽ JE V DATABÁZI - UPDATE
                {
                    try
                    {
                        lock (GlobalVars.CollisionLock)
                        {
                            GlobalVars.Databaze.Update(zbozi_zmeneno);
                        }

                        ulozeno_zbozi = true;
                    }
                    catch (Exception ex)
                    {
                        Funkce.ShowToast("Chyba aktualizace změněného zboží v databázi! " + ex.Message, false);
                        Funkce.ErrorLogZapisZaznam(2, "Chyba aktualizace změněného zboží v databázi: " + ex.Message);
                    }
                }
                else//POVĚDOMÍ O ZÁSILCE V DATABÁZI NEBYLO - INSERT
                {
                    try
                    {
                        // Example: an entry with only Hmotnost 130 set passes and is inserted. An
                        // entry with every number at -1 and an empty Baleni is not inserted, and
                        // the method returns false.
                        if (zbozi_zmeneno.Baleni != "" || zbozi_zmeneno.Hmotnost > -1 || zbozi_zmeneno.Objem > -1 || zbozi_zmeneno.Kusy > -1 || zbozi_zmeneno.Delka > -1 || zbozi_zmeneno.Sirka > -1 || zbozi_zmeneno.Vyska > -1)
                        {
                            lock (GlobalVars.CollisionLock)
                            {
                                GlobalVars.Databaze.Insert(zbozi_zmeneno);
                            }

                            ulozeno_zbozi = true;
                        }
                        else
                        {
                            ulozeno_zbozi = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Funkce.ShowToast("Chyba vložení změněného zboží do databáze! " + ex.Message, false);
                        Funkce.ErrorLogZapisZaznam(2, "Chyba vložení změněného zboží do databáze: " + ex.Message);
                    }
                }
            }
            return ulozeno_zbozi;
        }

        /// <summary>
        /// Saves only the selected row; edits left on other rows exist only in zboziListZmeneno and
        /// end with the activity. The screen closes whether or not anything was saved.
        /// </summary>
        private void Btn_ZmenaZbozi_PotvrditZmeny_Click(object sender, EventArgs e)
        {
            ///POVRZENÍ ZMĚNY
            bool ulozeno_zbozi = Ulozit_zmenene_zbozi(zboziListZmeneno[cislo_radku_zbozi_vybrano]);
            if (ulozeno_zbozi)
            {
                // Only a successful save raises FoceniZmenyZbozi. It passes the application
                // context and the saved entry, which now carries OdeslanoWWW false and a fresh
                // Datum_p.
                Funkce.ShowToast("Změny zboží byly uloženy..." + Environment.NewLine + "Pořiďte fotodokumentaci...", false);
                /**
                 * nastartování Focením pokud se mění zboží - aby bylo focení již dostupné před odesláním, jelikož by to uživatel mohl
                 * zapomenout a nemusel již focenou fotodokumentaci změn zbožív v budoucnu více získat
                 */
                //foceni zbozi s daty 
                FoceniZmenyZbozi.Invoke(Android.App.Application.Context, zboziListZmeneno[cislo_radku_zbozi_vybrano]);
            }
            else
            {
                Funkce.ShowToast("Nebyly uloženy žádné změny...", false);
            }
            Finish();
        }

        /// <summary>
        /// Reverts the selected row unless the stored change is already marked as sent. A failed
        /// read of that mark counts as not sent, and revert goes ahead.
        /// </summary>
        private void Btn_ZmenaZbozi_VratitZmeny_Click(object sender, EventArgs e)
        {
            ///VRÁCENÍ ZMĚNY
            ///Možné pokud ještě není vytvořena fotodokumentace!
            ///Zjistit zda ještě fotodokumentace není existující!!!
            bool jiz_odpovedel = false;
            try
            {
                lock (GlobalVars.CollisionLock)
                {
                    // Reads only the first column of the first matching row, the stored
                    // OdeslanoWWW value.
                    jiz_odpovedel = GlobalVars.Databaze.ExecuteScalar<bool>("Select OdeslanoWWW From ZasilkaZboziZmeneno where ZboziID=? and ZasilkaID=? and TransportID=? and Rank=?",
                                                                                zboziListZmeneno[cislo_radku_zbozi_vybrano].ZboziID, zboziListZmeneno[cislo_radku_zbozi_vybrano].ZasilkaID,
                                                                                zboziListZmeneno[cislo_radku_zbozi_vybrano].TransportID, zboziListZmeneno[cislo_radku_zbozi_vybrano].Rank);
                }
            }
            catch (Exception ex)
            {
                jiz_odpovedel = false;
                Funkce.ShowToast("Chyba zjišění z databáze, zda bylo změněné zboží již odeslané! " + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(2, "Chyba zjišění z databáze, zda bylo změněné zboží již odeslané! " + ex.Message);
            }

            if (jiz_odpovedel)
            {
                /**
                 * FOTODOKUMENTACE JIZ EXISTUJE + REQUEST BYL ODESLÁN, ZMĚNU ZBOŽÍ NELZE VRÁTIT...
                 */
                new AlertDialog.Builder(this).SetTitle("ZMĚNA ZBOŽÍ JIŽ ODESLÁNA!")
                                            .SetMessage("Není tedy možné vrátit změny zboží..." + Environment.NewLine + "Nastavte ručně skutečné hodnoty a potvrďe novou změnu.")
                                            .SetPositiveButton("OK", (senderAlert, args) =>
                                            {
                                                return;
                                            })
                                        .SetCancelable(false).Show();
            }
            else
            {
                // Refills the fields first. The handlers then reset the numeric fields of the
                // in-memory entry to -1 one by one, and after that the stored record is deleted
                // through the same entry object.
                NastavRadekZboziDoPoli_PuvodniBezeZmen(cislo_radku_zbozi_vybrano);

                ///Odstranit řádek z databáze
                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        // If the delete fails, the fields already show the originals while the
                        // stored change remains in the database.
                        GlobalVars.Databaze.Delete(zboziListZmeneno[cislo_radku_zbozi_vybrano]);
                    }
                }
                catch (Exception ex)
                {
                    Funkce.ShowToast("Chyba odstranění změněného zboží v databázi! " + ex.Message, false);
                    Funkce.ErrorLogZapisZaznam(2, "Chyba odstranění změněného zboží v databázi: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Clears the flag set in OnCreate on every way out of the screen, including Finish calls
        /// that do not clear it themselves.
        /// </summary>
        protected override void OnDestroy()
        {
            GlobalVars.Aktualne_menim_zbozi_neodesilat = false;
            base.OnDestroy();
        }
    }
}
