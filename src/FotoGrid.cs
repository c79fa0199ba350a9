/*
 * Shows the photos stored for one shipment in a grid and opens a tapped photo in an external image
 * viewer. OnCreate reads a shipment id and a transport id from the starting intent and queries the
 * matching ZasilkaFoto rows under GlobalVars.CollisionLock. It then hands that same list to
 * FotoGridAdapter and to the item-click handler, so a grid position is also a list index. The
 * adapter draws each cell from the row's stored bytes, but the click handler opens the file at
 * CestaFotoLokal instead, so a cell can still show a photo whose file is gone.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using Java.IO;
using Android.Runtime;
using Android.Graphics.Drawables;
using System.Drawing.Drawing2D;
using Android.Support.V4.Content;
using Environment = System.Environment;

namespace Spedice
{
    [Activity(Label = "Fotografování Zásilky", MainLauncher = false, Icon = "@mipmap/ic_spedice_oble_ridic", Theme = "@style/ThemeSpedice", ScreenOrientation = ScreenOrientation.Portrait)]
    public class FotoGrid : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                // RequestFeature has to run before SetContentView below; if it fails, the failure
                // is ignored and the screen keeps its title bar.
                Window.RequestFeature(WindowFeatures.NoTitle);
            }
            catch { }

            // The extra must hold the shipment id at index 0 and the transport id at index 1, both
            // as text.
            var zasilka_klic = Intent.Extras.GetStringArrayList("zasilka_klic") ?? new string[0];

            int zasilkaID;
            // TryParse leaves 0 when the text is not a number, so the query then looks for rows
            // with id 0.
            int.TryParse(zasilka_klic[0], out zasilkaID);
            int transportID;
            int.TryParse(zasilka_klic[1], out transportID);

            List<ZasilkaFoto> foto_list_v_databazi = new List<Spedice.ZasilkaFoto>();
            try
            {
                lock (GlobalVars.CollisionLock)
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        // Values are bound to the ? placeholders in order, ZasilkaID first and
                        // then TransportID.
                        foto_list_v_databazi = GlobalVars.DatabazeFoto.Query<ZasilkaFoto>("Select * From ZasilkaFoto where ZasilkaID=? and TransportID=?", zasilkaID, transportID);
                    }
                }
                // An empty result still opens the grid; the toast appears only when
                // GlobalVars.ZobrazovatToasty is set.
                if (foto_list_v_databazi.Count == 0 && GlobalVars.ZobrazovatToasty) Funkce.ShowToast("Nejsou uloženy žádné fotografie u zásilky...", false);
            }
            catch (Exception exc)
            {
                // When the query fails, the list stays empty, so the screen opens with no cells
                // instead of closing.
                Funkce.ShowToast("Chyba načtení fotografií zásilky z databáze!" + Environment.NewLine + exc.Message, false);
                Funkce.ErrorLogZapisZaznam(2, "Chyba načtení fotografií zásilky z databáze: " + exc.Message);
            }  

            SetContentView(Resource.Layout.fotka_grid_activity);
            var btnBack = FindViewById<ImageButton>(Resource.Id.btnBackFotoGrid);
            btnBack.Click += (sender, e) =>
            {
                Finish();
            };

            var fotoGridView = FindViewById<GridView>(Resource.Id.gridView1);
            // The adapter keeps this same list instance, which is why args.Position below indexes
            // it directly.
            fotoGridView.Adapter = new FotoGridAdapter(this, foto_list_v_databazi);
            fotoGridView.ItemClick += (sender, args) =>
            {
                // There are three outcomes: an empty path, a path with no file behind it, or an
                // existing file. The first two are logged with type 0 and shown as a toast.
                if (foto_list_v_databazi[args.Position].CestaFotoLokal != null && foto_list_v_databazi[args.Position].CestaFotoLokal != "")
                {
                    if (System.IO.File.Exists(foto_list_v_databazi[args.Position].CestaFotoLokal))
                    {
                        try
                        {
                            File soubor_foto = new Java.IO.File(foto_list_v_databazi[args.Position].CestaFotoLokal);
                            Android.Net.Uri photoUri = null;


                            if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
                            {
                                try
                                {
                                    photoUri = Android.Support.V4.Content.FileProvider.GetUriForFile(this, "Spedice.Spedice.fileprovider", soubor_foto);
                                }
                                catch (Exception exc)
                                {
                                    // photoUri stays null after this, so the check below skips
                                    // launching a viewer.
                                    Funkce.ErrorLogZapisZaznam(1, "CHYBA získání URI adresy FOTOGRAFIE zásilky " + soubor_foto.ToString() + " - chyba: " + exc.Message);
                                    new Android.App.AlertDialog.Builder(this)
                                        .SetTitle("CHYBA NAČTENÍ FOTOGRAFIE")
                                        .SetMessage("nelze získat URI z adresy fotografie zásilky: " + System.Environment.NewLine + soubor_foto.ToString())
                                        .SetPositiveButton("OK", (senderAlert1, args1) => { })
                                        .Show();
                                }
                            }
                            else
                            {
                                // Below API 24, a plain file URI can be handed to other apps.
                                photoUri = Android.Net.Uri.FromFile(soubor_foto);
                            }

                            if (photoUri != null)
                            {
                                Intent _intent = new Intent();
                                _intent.SetAction(Android.Content.Intent.ActionView);
                                _intent.SetDataAndType(photoUri, "image/*");
                                if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
                                {
                                    // The grant flags let the receiving viewer open the content
                                    // URI, and the ClipData carries that URI so the grant covers
                                    // it.
                                    _intent.ClipData = Android.Content.ClipData.NewRawUri("", photoUri);
                                    _intent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission | Android.Content.ActivityFlags.GrantWriteUriPermission);
                                }
                                // If no app can view images, StartActivity throws, and the catch
                                // below logs the error and shows a toast.
                                StartActivity(_intent);
                            }
                        }
                        catch (Exception exc)
                        {
                            Funkce.ErrorLogZapisZaznam(1, "Chyba otevírání fotografie zásilky " + foto_list_v_databazi[args.Position].Shipment_num.ToString() + " s ID " + foto_list_v_databazi[args.Position].Id.ToString() + " v defaultní aplikaci: " + exc.Message);
                            Funkce.ShowToast("Chyba otevírání fotografie zásilky " + foto_list_v_databazi[args.Position].Shipment_num.ToString() + " s ID " + foto_list_v_databazi[args.Position].Id.ToString() + " v defaultní aplikaci!" + Environment.NewLine + exc.Message, false);
                        }
                    }
                    else
                    {
                        Funkce.ErrorLogZapisZaznam(0, "Fotografie zásilky " + foto_list_v_databazi[args.Position].Shipment_num.ToString() + " s ID " + foto_list_v_databazi[args.Position].Id.ToString() + " nebyla nalezena na disku!");
                        Funkce.ShowToast("Fotografie zásilky " + foto_list_v_databazi[args.Position].Shipment_num.ToString() + " s ID " + foto_list_v_databazi[args.Position].Id.ToString() + " nebyla nalezena na disku!", false);
                    }
                }
                else
                {
                    Funkce.ErrorLogZapisZaznam(0, "Cesta k ftografii zásilky " + foto_list_v_databazi[args.Position].Shipment_num.ToString() + " s ID " + foto_list_v_databazi[args.Position].Id.ToString() + " je prázdná a nebyla uložena!");
                    Funkce.ShowToast("Cesta k fotografii zásilky " + foto_list_v_databazi[args.Position].Shipment_num.ToString() + " s ID " + foto_list_v_databazi[args.Position].Id.ToString() + " je prázdná a nebyla uložena!", false);
                }
            };
        }
    }

    /// <summary>
    /// Feeds ZasilkaFoto rows to a GridView as image cells; an item's id is simply its position.
    /// </summary>
    class FotoGridAdapter : BaseAdapter<ZasilkaFoto>
    {
        List<ZasilkaFoto> zasilkaFotoItems;
        Context mContext;

        public FotoGridAdapter(Context context, List<ZasilkaFoto> items)
        {
            zasilkaFotoItems = items;
            mContext = context;
        }

        public override int Count
        {
            get { return zasilkaFotoItems.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override ZasilkaFoto this[int position]
        {
            get { return zasilkaFotoItems[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ImageView imageView;
            View view = convertView;

            if (view == null)
            {
                imageView = new ImageView(mContext);
                // Each new cell is sized to the GlobalVars screen values divided by 2.04; for
                // example, 1080 x 1920 gives a 529 x 941 pixel cell.
                imageView.LayoutParameters = new AbsListView.LayoutParams((int)(GlobalVars.SirkaObrazovky / 2.04), (int)(GlobalVars.VyskaObrazovky / 2.04));
                imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                imageView.SetPadding(4, 4, 4, 4);
            }
            else
            {
                // A recycled view was created by the branch above, so the cast to ImageView holds
                // and the view keeps its size and padding.
                imageView = (ImageView)convertView;
            }

            // The bitmap is decoded from the stored bytes on every call, including for recycled
            // cells. Bytes that are not an image make DecodeByteArray return null, which leaves
            // the cell empty.
            byte[] foto_data = zasilkaFotoItems[position].Foto_byte;
            Bitmap fotka = BitmapFactory.DecodeByteArray(foto_data, 0, foto_data.Length);
            imageView.SetImageBitmap(fotka);
            return imageView;
        }
    }
}
