/*
 * Shows the receipts stored in the CSOB_uctenka_trida table and the full text of the selected one,
 * and lets the user mark a receipt for resending, delete it, or delete all receipts. OnCreate
 * wires the views, fills uctenky_list through NacistUctenky_doListu and only then builds the
 * adapter over that list. The checkbox handler reloads the list with or without the
 * current-transport filter. The long-click menu and the item click both index uctenky_list by the
 * clicked position, so the list and the adapter must keep the same order. Every database access
 * here takes GlobalVars.CollisionLock.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Spedice;
using Android.Support.V7.App;
using System.Collections.Generic;
using Environment = System.Environment;

namespace Spedice
{
    /// <summary>
    /// SingleInstance means a second launch reuses the running instance instead of creating a new
    /// one, so OnCreate does not run again and the list is not reloaded by that launch.
    /// </summary>
    [Activity(Label = "Spedice ČSOB seznam účtenek", Icon = "@mipmap/ic_spedice_oble_ridic", MainLauncher = false, Theme = "@style/ThemeSpediceAppCompat", LaunchMode = LaunchMode.SingleInstance, ScreenOrientation = ScreenOrientation.Portrait)]
    public class CSOB_uctenkySeznam : Activity
    {
        /// <summary>
        /// Visible only for the listed centre and drivers; when checked, the list shows the
        /// receipts of every transport instead of only the current one.
        /// </summary>
        private CheckedTextView checkedTextView_CSOBzobrazitVsechnyUctenky;

        //Activita Účtenky seznam
        private TextView textView_UctenkySeznam_soupiska;
        private ImageButton imageButton_UctenkySeznam_zavrit;
        private TextView textView_UctenkySeznam_obsahUctenky;
        private ListView listView_UctenkySeznam;
        private ListViewAdapterUctenka listViewAdapterUctenka;
        /// <summary>
        /// Receipts currently shown, ordered by ID_zaznamu. Each NacistUctenky_doListu call
        /// replaces this reference, and the click handlers index it by list position.
        /// </summary>
        private List<CSOB_uctenka_trida> uctenky_list;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.CSOB_uctenkySeznam); //celá obrazovka

                textView_UctenkySeznam_soupiska = FindViewById<TextView>(Resource.Id.textView_UctenkySeznam_soupiska);
                // The header shows the current transport text from global state and also serves as
                // the anchor of the long-click popup menu.
                textView_UctenkySeznam_soupiska.Text = GlobalVars.Aktualni_soupiska_text;

                imageButton_UctenkySeznam_zavrit = FindViewById<ImageButton>(Resource.Id.imageButton_UctenkySeznam_zavrit);
                imageButton_UctenkySeznam_zavrit.Click += delegate
                {
                    //zavřít okno formuláře
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        // On API 21 and later the task is also removed from the recent-apps list;
                        // with SingleInstance this activity is the only one in that task.
                        FinishAndRemoveTask();
                    }
                    else
                    {
                        Finish();
                    }
                    return; //konec
                };

                listView_UctenkySeznam = FindViewById<ListView>(Resource.Id.listView_UctenkySeznam);
                textView_UctenkySeznam_obsahUctenky = FindViewById<TextView>(Resource.Id.textView_UctenkySeznam_obsahUctenky);

                // Must run before the adapter is created, because the adapter is built over the
                // list this call fills. listViewAdapterUctenka is still null here, so the refresh
                // branch inside the call is skipped.
                NacistUctenky_doListu(false);

                listViewAdapterUctenka = new ListViewAdapterUctenka(this, uctenky_list);
                listView_UctenkySeznam.Adapter = listViewAdapterUctenka;
                listView_UctenkySeznam.ItemClick += ListView_UctenkySeznam_ItemClick;
                listView_UctenkySeznam.ItemLongClick += new EventHandler<AdapterView.ItemLongClickEventArgs>(ListView_UctenkySeznam_ItemLongClick);

                // Preselects the text of the first receipt (lowest ID_zaznamu) so the detail pane
                // is not blank; a missing or empty list leaves it empty.
                if (uctenky_list != null && uctenky_list.Count > 0)
                {
                    textView_UctenkySeznam_obsahUctenky.Text = uctenky_list[0].Text_uctenka ?? "";
                }
                else
                {
                    textView_UctenkySeznam_obsahUctenky.Text = "";
                }

                checkedTextView_CSOBzobrazitVsechnyUctenky = FindViewById<CheckedTextView>(Resource.Id.checkedTextView_CSOBzobrazitVsechnyUctenky);
                checkedTextView_CSOBzobrazitVsechnyUctenky.Checked = false;

                // The toggle is shown only when the centre code is CB and the logged-in driver is
                // one of four listed usernames. For everyone else it is Gone, so the list stays
                // limited to the current transport.
                if (GlobalVars.Stredisko_velralor == "CB" && (GlobalVars.UsernameRidic == "RIDIC01" || GlobalVars.UsernameRidic == "RIDIC02" || GlobalVars.UsernameRidic == "RIDIC03" || GlobalVars.UsernameRidic == "RIDIC04"))
                {
                    //střediska České Budějovice - zobrazit přepínač pro seznam 
                    checkedTextView_CSOBzobrazitVsechnyUctenky.Visibility = ViewStates.Visible;
                }
                else
                {
                    //jinak přepínač nezobrazit
                    checkedTextView_CSOBzobrazitVsechnyUctenky.Visibility = ViewStates.Gone;
                }

                checkedTextView_CSOBzobrazitVsechnyUctenky.Click += delegate (object sender, EventArgs e) 
                {
                    // A CheckedTextView does not flip its own state on click, so the handler
                    // toggles it and then reloads with the new state; true loads every stored
                    // receipt.
                    if (checkedTextView_CSOBzobrazitVsechnyUctenky.Checked) checkedTextView_CSOBzobrazitVsechnyUctenky.Checked = false; else checkedTextView_CSOBzobrazitVsechnyUctenky.Checked = true;
                    NacistUctenky_doListu(checkedTextView_CSOBzobrazitVsechnyUctenky.Checked);
                }; 
                

            }
            catch (Exception ex)
            {
                // A startup failure shows a dialog that can only be closed with OK and is then
                // logged at level 1. The activity stays open with whatever views were wired before
                // the exception.
                new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Chyba startu aktivity seznamu účtenek!").SetMessage(ex.Message)
                .SetPositiveButton("OK", delegate (object senderAlert, DialogClickEventArgs args) { }).SetCancelable(false).Show();
                Funkce.ErrorLogZapisZaznam(1, "Chyba startu aktivity seznamu účtenek!" + Environment.NewLine + ex.Message);
            }

        }


        /// <summary>
        /// Reloads uctenky_list from the database. With vsechny_uctenky false it loads only rows
        /// whose ID_soupisky_local equals the current transport ID; otherwise it loads every row.
        /// Both queries sort by ID_zaznamu. Errors are shown in a toast and logged but not
        /// rethrown.
        /// </summary>
        private void NacistUctenky_doListu(bool vsechny_uctenky = false)
        {
            //Načítání účtenek
            try
            {


                if (uctenky_list != null) uctenky_list.Clear();
                // The inner lock is on the same object, so it re-enters the monitor this thread
                // already holds, and the pair acts as one lock.
                lock (GlobalVars.CollisionLock)
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        if (vsechny_uctenky)
                        {
                            //zobrazit všechny uložené účtenky z databáze v seznamu
                            uctenky_list = GlobalVars.Databaze.Query<CSOB_uctenka_trida>("Select * From CSOB_uctenka_trida  order by ID_zaznamu");
                        }
                        else
                        {
                            //zobrazit účtenky aktuální soupisky z databáze v seznamu
                            uctenky_list = GlobalVars.Databaze.Query<CSOB_uctenka_trida>("Select * From CSOB_uctenka_trida where ID_soupisky_local=?  order by ID_zaznamu", GlobalVars.Aktualni_soupiska_TransportID);
                        }
                    }
                }

                // Skipped on the first call from OnCreate, where the adapter does not exist yet.
                // Later the refresh is posted to the UI thread. A new adapter over the freshly
                // queried list is created only when the current adapter reports no items; in both
                // cases the list view is told to redraw.
                if (listViewAdapterUctenka != null)
                {
                    //je naplněnný seznam adaptéru - aktualizovat položky
                    RunOnUiThread(() =>
                    {
                        if (listViewAdapterUctenka.IsEmpty)
                        {
                            //nová
                            listViewAdapterUctenka = new ListViewAdapterUctenka(this, uctenky_list);
                            listView_UctenkySeznam.Adapter = listViewAdapterUctenka;
                        }
                        //aktualizovat
                        listViewAdapterUctenka.NotifyDataSetChanged();
                    });

                }



                //oznámení již žádné účtenky
                if (uctenky_list != null && uctenky_list.Count == 0)
                {
                    // The message mentions the transport even when all receipts were requested.
                    Funkce.ShowToast("Neexistují žádné účtenky pro tuto soupisku...");
                }

            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba načtení seznamu účtenek!" + Environment.NewLine + ex.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba načtení seznamu účtenek!" + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Pokud chceme znovu odeslat účtenku - nastavím OdeslanoWWW = false v dabázi a uložím
        /// </summary>
        private void ListView_UctenkySeznam_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            //Používáme pro znovu odeslání účtenky
            try
            {
                // Opens a popup menu, anchored left on the header text view, with three actions:
                // reset the receipt for resending, delete it, or delete all receipts. Each action
                // asks for confirmation in a dialog that cannot be dismissed by tapping outside.
                // e.Position is captured from this long click and used later, when ANO is pressed.
                PopupMenu menu = new PopupMenu(this, textView_UctenkySeznam_soupiska, GravityFlags.Left);
                menu.MenuInflater.Inflate(Resource.Menu.menu_uctenkaSeznam, menu.Menu);
                menu.MenuItemClick += (s2, a2) =>
                {
                    switch (a2.Item.ItemId)
                    {
                        case Resource.Id.action_uctenkaSeznamodeslat:

                            new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("ODESLÁNÍ ÚČTENKY").SetMessage("Opravdu chcete nastavit účtenku pro znovu odeslání?")
                            .SetPositiveButton("ANO", delegate (object senderAlert, DialogClickEventArgs args)
                            {
                                //update odeslána účtenka 
                                List<CSOB_uctenka_trida> update_uctenka;
                                lock (GlobalVars.CollisionLock)
                                {
                                    lock (GlobalVars.CollisionLock)
                                    {
                                        // The row is read again by ID_zaznamu, so the update works
                                        // on the stored state rather than on the copy held in the
                                        // list.
                                        update_uctenka = GlobalVars.Databaze.Query<CSOB_uctenka_trida>("Select * From CSOB_uctenka_trida where ID_zaznamu=?", uctenky_list[e.Position].ID_zaznamu);
                                    }

                                }
                                // Zero rows means the receipt is no longer in the database; the
                                // user is told and nothing is written.
                                if (update_uctenka.Count > 0)
                                {
                                    //nastavit OdeslanoWWW = false pro zařazení do fronty pro odeslání
                                    update_uctenka[0].OdeslanoWWW = false;
                                    //uložit účtenku do databáze
                                    try
                                    {
                                        lock (GlobalVars.CollisionLock)
                                        {
                                            GlobalVars.Databaze.Update(update_uctenka[0]);
                                        }

                                        // After a successful save, the user sees a toast and a
                                        // level-0 log entry is written. The sending timer's
                                        // interval is then set to 200 so the send runs soon; if no
                                        // timer exists, that assignment is skipped.
                                        Funkce.ShowToast("Účtenka zásilky " + update_uctenka[0].Shipment_num.ToString() + " byla označena pro opětovné odeslání...");
                                        Funkce.ErrorLogZapisZaznam(0, "Účtenka zásilky " + update_uctenka[0].Shipment_num.ToString() + " byla označena pro opětovné odeslání...");
                                        //Aktivace odeslání účtenek, pokud jsou v lokální databázi
                                        GlobalVars.TimerCsob_UctenkaOdeslani?.Interval = 200;   // the timer lives only with a payment screen
                                    }
                                    catch (Exception ex)
                                    {
                                        Funkce.ErrorLogZapisZaznam(1, "CHYBA! Nepodařilo se uložit záznam účtenky do tabulky CSOB_uctenka_trida v lokální databázi!" + Environment.NewLine + ex.Message);
                                        Funkce.ShowToast("CHYBA! Nepodařilo se uložit záznam účtenky do tabulky CSOB_uctenka_trida v lokální databázi!" + Environment.NewLine + ex.Message);
                                    }
                                }
                                else
                                {
                                    //účtenka nenalezena v databázi
                                    Funkce.ShowToast("CHYBA účtenka '" + uctenky_list[e.Position].ID_zaznamu.ToString() + "' nenalezena v databázi!");
                                    Funkce.ErrorLogZapisZaznam(1, "CHYBA účtenka '" + uctenky_list[e.Position].ID_zaznamu.ToString() + "' nenalezena v databázi!");
                                }
                                return; //konec
                            })
                            .SetNegativeButton(" NE ", delegate (object senderAlert, DialogClickEventArgs args) { })
                            .SetCancelable(false)
                            .Show();


                            break;
                        case Resource.Id.action_uctenkaSeznamsmazat:
                            new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("SMAZÁNÍ ÚČTENKY").SetMessage("Opravdu chcete smazat vybranou účtenku?")
                            .SetPositiveButton("ANO", delegate (object senderAlert, DialogClickEventArgs args)
                            {
                                //smazat účtenku
                                try
                                {
                                    
                                    // The message is built before deleting, because the item is
                                    // removed from uctenky_list afterwards and e.Position would no
                                    // longer point to it.
                                    string s_smazat = "Smazána účtenka zásilky " + uctenky_list[e.Position].Shipment_num.ToString() + "...";

                                    //smazat Účtenky z databáze
                                    lock (GlobalVars.CollisionLock)
                                    {
                                        // The list's own object is deleted, so the database and
                                        // the list drop the same record. The entry is then removed
                                        // at that position, the adapter is refreshed and the
                                        // detail text is cleared.
                                        GlobalVars.Databaze.Delete(uctenky_list[e.Position]);
                                    }
                                    Funkce.ShowToast(s_smazat);
                                    Funkce.ErrorLogZapisZaznam(0, s_smazat);
                                    //smazat z listu a adapteru
                                    uctenky_list.RemoveAt(e.Position);
                                    listViewAdapterUctenka.NotifyDataSetChanged();
                                    //vymazat text
                                    textView_UctenkySeznam_obsahUctenky.Text = "";
                        }
                                catch (Exception ex)
                                {
                                    Funkce.ErrorLogZapisZaznam(1, "CHYBA! Nepodařilo se uložit záznam účtenky do tabulky CSOB_uctenka_trida v lokální databázi!" + Environment.NewLine + ex.Message);
                                    Funkce.ShowToast("CHYBA! Nepodařilo se uložit záznam účtenky do tabulky CSOB_uctenka_trida v lokální databázi!" + Environment.NewLine + ex.Message);
                                }
                                return; //konec
                            })
                            .SetNegativeButton(" NE ", delegate (object senderAlert, DialogClickEventArgs args) { })
                            .SetCancelable(false)
                            .Show();
                            break;
                        case Resource.Id.action_uctenkaSeznamsmazatvse:
                            new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("SMAZÁNÍ VŠECH ÚČTENEK").SetMessage("Opravdu chcete smazat VŠECHNY účtenky?")
                            .SetPositiveButton("ANO", delegate (object senderAlert, DialogClickEventArgs args)
                            {
                                try
                                {
                                    //smazat VŠECHNY účtenky
                                    //smazat Účtenky z databáze
                                    lock (GlobalVars.CollisionLock)
                                    {
                                        // Empties the whole table, including receipts of other
                                        // transports that the current filter does not show; the
                                        // in-memory list is then cleared to match.
                                        GlobalVars.Databaze.DeleteAll<CSOB_uctenka_trida>();
                                    }
                                    Funkce.ShowToast("Smazány všechny účtenky z databáze...");
                                    Funkce.ErrorLogZapisZaznam(0, "Smazány všechny účtenky z databáze...");
                                    //smazat z listu a adapteru
                                    uctenky_list.Clear();
                                    listViewAdapterUctenka.NotifyDataSetChanged();
                                    //vymazat text
                                    textView_UctenkySeznam_obsahUctenky.Text = "";
                                }
                                catch (Exception ex)
                                {
                                    Funkce.ErrorLogZapisZaznam(1, "CHYBA! Nepodařilo se uložit záznam účtenky do tabulky CSOB_uctenka_trida v lokální databázi!" + Environment.NewLine + ex.Message);
                                    Funkce.ShowToast("CHYBA! Nepodařilo se uložit záznam účtenky do tabulky CSOB_uctenka_trida v lokální databázi!" + Environment.NewLine + ex.Message);
                                }
                            return; //konec
                            })
                            .SetNegativeButton(" NE ", delegate (object senderAlert, DialogClickEventArgs args) { })
                            .SetCancelable(false)
                            .Show();
                            break;
                    }
                };


                // The popup appears only after this call; the handlers above run later, when the
                // user picks an item.
                menu.Show();
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba funkce LongClick účtenky!" + Environment.NewLine + ex.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba funkce LongClick účtenky!" + Environment.NewLine + ex.Message);
            }
        }

        private void ListView_UctenkySeznam_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            //Po kliknutí na položku soupisky -zobrazit text účtenky
            try
            {
                RunOnUiThread(() => {

                    // Shows the clicked receipt's text, or an empty string when it has none. The
                    // position indexes uctenky_list directly, so this relies on the list and the
                    // adapter keeping the same order.
                    textView_UctenkySeznam_obsahUctenky.Text = uctenky_list[e.Position].Text_uctenka ?? "";
                });
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba zobrazení účtenky!" + Environment.NewLine + ex.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba zobrazení účtenky!" + Environment.NewLine + ex.Message);
            }

        }

    }
}
