/*
 * Adapter that shows shipments (Zasilka) in a ListView, one row per item in the order of the
 * supplied list. GetView fills in the route, order number, name, address and goods summary. It
 * colours each row by whether the source and target centres match or, failing that, by the S flag.
 * The list is held by reference and Count reads it live, so changes to it appear after
 * NotifyDataSetChanged.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Graphics;
using Android.Net;
using Android.Provider;
using Android.Runtime;
using System;

using Android.OS;

namespace Spedice
{
    internal class ListViewAdapterSeraditZasilky : BaseAdapter<Zasilka>
    {
        readonly Context mContext;
        List<Zasilka> zasilkaItems;

        public ListViewAdapterSeraditZasilky(Context context, List<Zasilka> items)
        {
            zasilkaItems = items;
            mContext = context;

        }



        public override int Count
        {
            get
            { return zasilkaItems.Count; }

        }
        /// <summary>
        /// The row position serves as the item id, so ids do not follow an item when the list is
        /// reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override Zasilka this[int position]
        {
            get { return zasilkaItems[position]; }
        }

       

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            View row = convertView;
            // convertView is a recycled row. A new row is inflated only when none is supplied, and
            // every text and the background are set again so no values from the previous item
            // remain.
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.listview_item_item_seraditzasilky, null, false);
            }
            TextView poradi = row.FindViewById<TextView>(Resource.Id.listview_zasilka_poradi_cislo);
            // The route text joins the origin centre, the source centre, the shipment number and
            // the target centre.
            poradi.Text = zasilkaItems[position].Centre_origin + " / " + zasilkaItems[position].Centre_from + " " + zasilkaItems[position].Shipment_num.ToString() + " " + zasilkaItems[position].Centre_to;
            TextView poradi_nazev_timer = row.FindViewById<TextView>(Resource.Id.listview_zasilka_pocetminut_cislo);
            poradi_nazev_timer.Text = zasilkaItems[position].Poradi.ToString();
            TextView uzivatel = row.FindViewById<TextView>(Resource.Id.listview_zasilka_uzivatel_text);
            uzivatel.Text = zasilkaItems[position].Name;
            TextView cas = row.FindViewById<TextView>(Resource.Id.listview_zasilka_cas_text);
            cas.Text = zasilkaItems[position].Street + ", " + zasilkaItems[position].Postcode + " " + zasilkaItems[position].City;
            TextView gpspoloha = row.FindViewById<TextView>(Resource.Id.listview_zasilka_gpspoloha_text);
            // The goods summary uses ^ as a separator, which is shown as a space.
            gpspoloha.Text = zasilkaItems[position].ZboziSumarne.Replace("^", " ");

            // Matching source and target centres take precedence over the S check: such rows are
            // black whatever the flag. Otherwise, S rows get one fixed colour and all other rows
            // another.
            if (zasilkaItems[position].Centre_from == zasilkaItems[position].Centre_to)
            {
                row.SetBackgroundColor(Android.Graphics.Color.Black);
            }
            else if (zasilkaItems[position].Svoz_rozvoz == "S")
            {
                //svoz
                row.SetBackgroundColor(Android.Graphics.Color.ParseColor("#4b3c30"));
               
            }
            else
            {
                //rozvoz
                row.SetBackgroundColor(Android.Graphics.Color.ParseColor("#404040"));
                
            }

            return row;
        }
    }
}
