/*
 * Shows the shipments of the current transport list and lets the driver reorder them by their
 * Poradi value. OnCreate loads the rows from the local database into a list that an adapter
 * displays. A tap moves a row one place up or down, depending on the direction chosen with the two
 * arrow buttons. A long press offers moving the row to the start or the end. Each handler rewrites
 * the affected Poradi values, saves each changed row under the shared database lock, sorts the
 * list in place and notifies the adapter. While the screen is open, the global flag
 * Aktualne_menim_zbozi_neodesilat stays true, and every exit path clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Spedice
{
    /// <summary>
    /// SingleInstance keeps this activity alone in its own task, and the screen is fixed to
    /// portrait.
    /// </summary>
    [Activity(Label = "Seřadit zásilky - SPEDICE řidič", MainLauncher = false, LaunchMode = LaunchMode.SingleInstance, Icon = "@mipmap/ic_spedice_oble_ridic", Theme = "@style/ThemeSpedice", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SeraditShipmenty : Activity
    {
        private ImageButton btnZavrit; // back button

        private ImageButton imageView_radekZasilka_Seradit_nahoru;
        private ImageButton imageView_radekZasilka_Seradit_dolu;
        /// <summary>
        /// Holds the loaded shipments in display order, where list index order must match ascending
        /// Poradi. Every move handler changes Poradi values here, sorts this same list in place and
        /// then notifies the adapter.
        /// </summary>
        private List<Zasilka> list_seraditShipmenty;
        private ListView listView_seraditShipmenty;
        private ListViewAdapterSeraditZasilky adapter_seraditShipmenty;

        private bool radim_nahoru_dolu = true; // true = nahoru, false = dolu

        /// <summary>
        /// Order matters here: the title feature is requested before the layout is set, the flag is
        /// raised before any handler can run, and the list is loaded before the adapter is created.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // RequestFeature has to run before SetContentView, and any failure is swallowed so the
            // layout still loads, just with a title.
            try
            {
                Window.RequestFeature(WindowFeatures.NoTitle);
            }

            catch { }
           
            SetContentView(Resource.Layout.SeraditZasilky_Layout);
            // The flag stays true until the back button, the error dialog's OK or OnDestroy resets
            // it.
            GlobalVars.Aktualne_menim_zbozi_neodesilat = true; // v teto aktivite se ridim stejnymi pravidly, jako u menu zbozi

            listView_seraditShipmenty = FindViewById<ListView>(Resource.Id.listView_SeraditZasilky);

            btnZavrit = FindViewById<ImageButton>(Resource.Id.button_back);
            btnZavrit.Click += (sender, e) =>
            {
                GlobalVars.Aktualne_menim_zbozi_neodesilat = false; // zde dovoluji uzamknout menu zbozi
                Finish();
            };

            imageView_radekZasilka_Seradit_nahoru = FindViewById<ImageButton>(Resource.Id.imageView_radekZasilka_Seradit_nahoru);
            imageView_radekZasilka_Seradit_nahoru.Click += ImageView_radekZasilka_Seradit_Click;

            imageView_radekZasilka_Seradit_dolu = FindViewById<ImageButton>(Resource.Id.imageView_radekZasilka_Seradit_dolu);
            imageView_radekZasilka_Seradit_dolu.Click += ImageView_radekZasilka_Seradit_Click;

            // The screen always opens in "up" mode; an icon with suffix _1 marks the active
            // direction and _0 the inactive one.
            radim_nahoru_dolu = true;
            imageView_radekZasilka_Seradit_nahoru.SetImageResource(Resource.Mipmap.ic_sipkaNahoru_1);
            imageView_radekZasilka_Seradit_dolu.SetImageResource(Resource.Mipmap.ic_sipkaDolu_0);

            #region Načtení zásilek soupisky z databáze:

            // Starting with an empty list gives the adapter something to bind when the transport
            // ID is unknown or the query throws.
            list_seraditShipmenty = new List<Zasilka>();
            list_seraditShipmenty.Clear();

            // A transport ID of 0 or less counts as unknown.
            if (GlobalVars.Aktualni_soupiska_TransportID > 0)
            {
                try
                {
                    // CollisionLock serialises database access with other code that takes the same
                    // lock.
                    lock (GlobalVars.CollisionLock)
                    {
                        // Loads the rows for the current transport and centre, skips rows whose
                        // AdresaAktualneStazenaWWWtyp is negative, and orders them by Poradi; the
                        // values are bound to the ? placeholders in that order.
                        list_seraditShipmenty = GlobalVars.Databaze.Query<Zasilka>("Select * From Zasilka where TransportID=? and Stredisko_fofr=? and AdresaAktualneStazenaWWWtyp>=0  order by Poradi asc", GlobalVars.Aktualni_soupiska_TransportID, GlobalVars.Stredisko_fofr);
                    }
                }
                catch (Exception ex)
                {
                    // After a failure the list stays empty, so the screen shows no rows.
                    Funkce.ShowToast("Nepodařilo se načíst seznam zásilek!", false);
                    Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se načíst seznam zásilek pro řazení soupisky " + GlobalVars.Aktualni_soupiska_text + ": " + ex.Message);
                }
            }

            else
            {
                // Show does not block, so OnCreate goes on and binds an empty list behind the
                // dialog; only OK clears the flag and closes the screen.
                new AlertDialog.Builder(this)
                        .SetTitle("CHYBA")
                        .SetMessage("Není možné pokražovat, není známé ID aktuální soupisky!")
                        .SetPositiveButton("OK", (senderAlert, args) =>
                        {
                            GlobalVars.Aktualne_menim_zbozi_neodesilat = false; // zde dovoluji uzamknout menu zbozi
                            Finish();
                        })
                        .Show();
            }

            #endregion Načtení zásilek soupisky z databáze:

            // Adapter pro pole:
            adapter_seraditShipmenty = new ListViewAdapterSeraditZasilky(this, list_seraditShipmenty);
            this.listView_seraditShipmenty.Adapter = adapter_seraditShipmenty;
            this.listView_seraditShipmenty.ItemClick += ListView_seraditShipmenty_ItemClick;
            this.listView_seraditShipmenty.ItemLongClick += ListView_seraditShipmenty_ItemLongClick;
            // Repeats the query's ordering, because the move handlers treat the row above or below
            // in the list as the neighbour in Poradi order.
            list_seraditShipmenty.Sort((x, y) => x.Poradi.CompareTo(y.Poradi)); // setrideni podle pole Poradi


        }

        /// <summary>
        /// Builds a popup menu on each long press; the chosen item moves the pressed row to the end
        /// or the start and renumbers the rows in between.
        /// </summary>
        private void ListView_seraditShipmenty_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            try
            {
                // The popup is anchored to the first visible row of the list, not to the row that
                // was pressed.
                PopupMenu popupMenu = new PopupMenu(this, listView_seraditShipmenty.GetChildAt(0), GravityFlags.Right);

                popupMenu.Inflate(Resource.Menu.SeraditShipmenty_PopUpMenu);
                // The lambda captures e, so e.Position refers to the long-pressed row when the
                // menu item is picked.
                popupMenu.MenuItemClick += (object s, PopupMenu.MenuItemClickEventArgs a) =>
                {

                    switch (a.Item.ItemId)
                    {

                        case Resource.Id.menu_shipmenty_na_konec:

                            if (e.Position < list_seraditShipmenty.Count() - 1) // nejde posouvat na pozici posledniho pole - uz je tam
                            {
                                // posun aktualniho shipmentu na posledni pozici:
                                int pozice_puvodni = list_seraditShipmenty[e.Position].Poradi;
                                // The moved row takes the last row's Poradi. Example: Poradi 1..5
                                // and moving position 1 (Poradi 2) gives it 5; the loop below
                                // turns 3, 4, 5 into 2, 3, 4.
                                list_seraditShipmenty[e.Position].Poradi = list_seraditShipmenty[list_seraditShipmenty.Count() - 1].Poradi;
                                try
                                {
                                    lock (GlobalVars.CollisionLock)
                                    {
                                        // A failed save is only reported and logged; the in-memory
                                        // change stays, so the screen and the database can then
                                        // disagree.
                                        GlobalVars.Databaze.Update(list_seraditShipmenty[e.Position]);
                                    }
                                }
                                catch (Exception ex_db)
                                {
                                    Funkce.ShowToast("Nepodařilo se uložit nové pořadí zásilek do databáze!" + System.Environment.NewLine + ex_db.Message.ToString(), false);
                                    Funkce.ErrorLogZapisZaznam(2, "Nepodařilo se uložit nové pořadí zásilek do databáze - posun na konec: " + ex_db.Message);
                                }

                                // zbytek posunu nahoru:
                                foreach (Zasilka nas in list_seraditShipmenty)
                                {
                                    // The list is not sorted until after this loop, so
                                    // list_seraditShipmenty[e.Position] is still the moved row,
                                    // and this reference check excludes it. Every other row at or
                                    // after its old Poradi closes the gap.
                                    if (nas.Poradi >= pozice_puvodni && nas != list_seraditShipmenty[e.Position])
                                    {
                                        nas.Poradi -= 1;
                                        try
                                        {
                                            lock (GlobalVars.CollisionLock)
                                            {
                                                // Each shifted row is saved on its own, so one
                                                // failed update does not stop the rest.
                                                GlobalVars.Databaze.Update(nas);
                                            }
                                        }
                                        catch (Exception ex_db)
                                        {
                                            Funkce.ShowToast("Nepodařilo se uložit nové pořadí zásilek do databáze!" + System.Environment.NewLine + ex_db.Message.ToString(), false);
                                            Funkce.ErrorLogZapisZaznam(2, "Nepodařilo se uložit nové pořadí zásilek do databáze - posun nahoru: " + ex_db.Message);
                                        }
                                    }

                                }
                                // setrideni podle pole Poradi:
                                list_seraditShipmenty.Sort((x, y) => x.Poradi.CompareTo(y.Poradi));

                                // vyvolam Adapter.NotifyDataSetChanged();:
                                adapter_seraditShipmenty.NotifyDataSetChanged();

                            }
                            break;

                        case Resource.Id.menu_shipmenty_na_zacatek:

                            if (e.Position > 0) // nejde posouvat na prvni pozici - uz je tam
                            {
                                // posun aktualniho shipmentu na prvni pozici:
                                int pozice_puvodni = list_seraditShipmenty[e.Position].Poradi;
                                // Taking 1 keeps the numbering gapless only if Poradi runs from 1.
                                // Example: 1..5 and moving position 3 (Poradi 4) gives it 1; the
                                // loop turns 1, 2, 3 into 2, 3, 4 and leaves 5.
                                list_seraditShipmenty[e.Position].Poradi = 1;
                                try
                                {
                                    lock (GlobalVars.CollisionLock)
                                    {
                                        GlobalVars.Databaze.Update(list_seraditShipmenty[e.Position]);
                                    }
                                }
                                catch (Exception ex_db)
                                {
                                    Funkce.ShowToast("Nepodařilo se uložit nové pořadí zásilek do databáze!" + System.Environment.NewLine + ex_db.Message.ToString(), false);
                                    Funkce.ErrorLogZapisZaznam(2, "Nepodařilo se uložit nové pořadí zásilek do databáze - posun nahoru: " + ex_db.Message);
                                }

                                // zbytek posunu dolu:
                                foreach (Zasilka nas in list_seraditShipmenty)
                                {
                                    // Rows at or before the old Poradi move one place down to free
                                    // slot 1; the moved row itself is excluded by reference.
                                    if (nas.Poradi <= pozice_puvodni && nas != list_seraditShipmenty[e.Position])
                                    {
                                        nas.Poradi += 1;
                                        try
                                        {
                                            lock (GlobalVars.CollisionLock)
                                            {
                                                GlobalVars.Databaze.Update(nas);
                                            }
                                        }
                                        catch (Exception ex_db)
                                        {
                                            Funkce.ShowToast("Nepodařilo se uložit nové pořadí zásilek do databáze!" + System.Environment.NewLine + ex_db.Message.ToString(), false);
                                            Funkce.ErrorLogZapisZaznam(2, "Nepodařilo se uložit nové pořadí zásilek do databáze - posun na začátek: " + ex_db.Message);
                                        }
                                    }

                                }
                                // setrideni podle pole Poradi:
                                list_seraditShipmenty.Sort((x, y) => x.Poradi.CompareTo(y.Poradi));

                                // vyvolam Adapter.NotifyDataSetChanged();:
                                adapter_seraditShipmenty.NotifyDataSetChanged();

                            }
                            break;
                    }
                };
                popupMenu.Show();
            }

            catch (Exception ex)
            {
                Funkce.ShowToast("Nepodařilo se vytvořit menu long klik!" + System.Environment.NewLine + ex.Message.ToString(), false);
                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se vytvořit menu long klik: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Swaps the tapped row's Poradi with its neighbour above (up mode) or below (down mode),
        /// saves both rows and re-sorts. Example in up mode: positions 2 and 3 with Poradi 3 and 4;
        /// tapping position 3 gives it 3 and the row above 4, and the sort swaps them.
        /// </summary>
        private void ListView_seraditShipmenty_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    // A tap on the first row in up mode, or on the last row in down mode, changes
                    // nothing.
                    if (radim_nahoru_dolu)
                    {
                        // nahoru:
                        if (e.Position > 0) // kontrola, zda nejsem na prvnim zaznamu
                        {
                            // posun aktualniho poradi o 1 nahoru:
                            list_seraditShipmenty[e.Position].Poradi -= 1;
                            // posun zaznamu nad aktualnim o 1 dolu: 
                            list_seraditShipmenty[e.Position - 1].Poradi += 1;

                            // update DB, pokud je to potreba:
                            try
                            {
                                // Both updates share one try block, so if the first throws, the
                                // second row is not saved.
                                lock (GlobalVars.CollisionLock)
                                {
                                    GlobalVars.Databaze.Update(list_seraditShipmenty[e.Position]);
                                    GlobalVars.Databaze.Update(list_seraditShipmenty[e.Position - 1]);
                                }
                            }
                            catch (Exception ex_db)
                            {
                                Funkce.ShowToast("Nepodařilo se uložit nové pořadí zásilek do databáze!" + System.Environment.NewLine + ex_db.Message.ToString(), false);
                                Funkce.ErrorLogZapisZaznam(2, "Nepodařilo se uložit nové pořadí zásilek do databáze - posun nahoru: " + ex_db.Message);
                            }
                            // setrideni podle pole Poradi:
                            list_seraditShipmenty.Sort((x, y) => x.Poradi.CompareTo(y.Poradi));

                            // vyvolam Adapter.NotifyDataSetChanged();:
                            adapter_seraditShipmenty.NotifyDataSetChanged();
                        }
                    }
                    else
                    {
                        // dolu:
                        if (e.Position < list_seraditShipmenty.Count() - 1) // kontrola, zda nejsem na poslednim zaznamu
                        {
                            // posun aktualniho poradi o 1 dolu:
                            list_seraditShipmenty[e.Position].Poradi += 1;
                            // posun zaznamu nad aktualnim o 1 nahoru: 
                            list_seraditShipmenty[e.Position + 1].Poradi -= 1;

                            // update DB, pokud je to potreba:
                            try
                            {
                                lock (GlobalVars.CollisionLock)
                                {
                                    GlobalVars.Databaze.Update(list_seraditShipmenty[e.Position]);
                                    GlobalVars.Databaze.Update(list_seraditShipmenty[e.Position + 1]);
                                }
                            }
                            catch (Exception ex_db)
                            {
                                Funkce.ShowToast("Nepodařilo se uložit nové pořadí zásilek do databáze!" + System.Environment.NewLine + ex_db.Message.ToString(), false);
                                Funkce.ErrorLogZapisZaznam(2, "Nepodařilo se uložit nové pořadí zásilek do databáze - posun nahoru: " + ex_db.Message);
                            }
                            // setrideni podle pole Poradi:
                            list_seraditShipmenty.Sort((x, y) => x.Poradi.CompareTo(y.Poradi));

                            // vyvolam Adapter.NotifyDataSetChanged();:
                            adapter_seraditShipmenty.NotifyDataSetChanged();
                        }
                    }

                    // udelam scroll oznaceneho prvku nahoru nebo dolu:
                    if (radim_nahoru_dolu)
                    {
                        // Scrolls by one row height, upwards with a negative value, so the list
                        // follows the moved row. This also runs when the row was at the edge and
                        // did not move.
                        listView_seraditShipmenty.SmoothScrollBy((e.View.Height) * -1, 100);
                    }
                    else
                    {
                        listView_seraditShipmenty.SmoothScrollBy(e.View.Height, 100);
                    }
                }

            }

            catch (Exception ex)
            {
                Funkce.ShowToast("Nepodařilo se změnit pořadí zásilek!" + System.Environment.NewLine + ex.Message.ToString(), false);
                Funkce.ErrorLogZapisZaznam(1, "Nepodařilo se změnit pořadí zásilek: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Both arrow buttons share this handler, so tapping either one switches the direction,
        /// whichever arrow was hit.
        /// </summary>
        private void ImageView_radekZasilka_Seradit_Click(object sender, EventArgs e)
        {
            try
            {
                if (radim_nahoru_dolu)
                {
                    // nyni jsem dal jako nahoru, zmenim na dolu:
                    radim_nahoru_dolu = false;
                    imageView_radekZasilka_Seradit_nahoru.SetImageResource(Resource.Mipmap.ic_sipkaNahoru_0);
                    imageView_radekZasilka_Seradit_dolu.SetImageResource(Resource.Mipmap.ic_sipkaDolu_1);
                }
                else
                {
                    // nyni jsem dal jako dolu, zmenim na nahoru:
                    radim_nahoru_dolu = true;
                    imageView_radekZasilka_Seradit_nahoru.SetImageResource(Resource.Mipmap.ic_sipkaNahoru_1);
                    imageView_radekZasilka_Seradit_dolu.SetImageResource(Resource.Mipmap.ic_sipkaDolu_0);
                }
            }

            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba při změně způsobu řazení zásilek nahoru/dolu!" + System.Environment.NewLine + ex.Message.ToString(), false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba při změně způsobu řazení zásilek nahoru/dolu: " + ex.Message);
            }

        }

        /// <summary>
        /// Clears the flag however the activity ends, including exits that bypass the back button
        /// and the error dialog.
        /// </summary>
        protected override void OnDestroy()
        {
            // zde teprve dovoluji uzamknout menu zbozi:
            GlobalVars.Aktualne_menim_zbozi_neodesilat = false;

            base.OnDestroy();
        }

    }
}
