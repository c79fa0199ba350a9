/*
 * Binds a List<ZasilkaZbozi> to an Android list view. Each recycled or newly inflated row is
 * filled with Kusy, Baleni, Nazev_zbozi, Hmotnost and Objem, and rows whose
 * Aktivni_tento_radek_zbozi is true get a highlight colour.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Spedice
{
    class ListViewAdapterZbozi : BaseAdapter<ZasilkaZbozi>
    {
        List<ZasilkaZbozi> zasilkaZboziItems;
        readonly Context mContext;
        /// <summary>
        /// Shared by every adapter instance and independent of the device culture. With it, 1234.5
        /// formats as "1 234,50".
        /// </summary>
        static readonly NumberFormatInfo formatCisla = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = " " };

        public ListViewAdapterZbozi(Context context, List<ZasilkaZbozi> items)
        {
            zasilkaZboziItems = items;
            mContext = context;
        }

        public override int Count
        {
            get
            {
                return zasilkaZboziItems.Count;
            }
        }

        /// <summary>
        /// The position doubles as the id, so ids follow list order, not item identity.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override ZasilkaZbozi this[int position]
        {
            get
            {
                return zasilkaZboziItems[position];
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView;

            if (row == null)
            {
                // A new row is inflated only when no row is offered for reuse.
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.LVZbozkRowView, null, false);
            }
            TextView textKusy = row.FindViewById<TextView>(Resource.Id.textViewKusy);
            textKusy.Text = zasilkaZboziItems[position].Kusy.ToString();

            TextView textViewObal = row.FindViewById<TextView>(Resource.Id.textViewObaly);
            textViewObal.Text = zasilkaZboziItems[position].Baleni;

            TextView textCount2 = row.FindViewById<TextView>(Resource.Id.textViewNazevRuc);
            textCount2.Text = zasilkaZboziItems[position].Nazev_zbozi;

            TextView textHmotnost = row.FindViewById<TextView>(Resource.Id.textViewHmotnost);
            // "N" with two decimals, a "," decimal separator and a space between thousands groups.
            textHmotnost.Text = zasilkaZboziItems[position].Hmotnost.ToString("N", formatCisla);

            TextView textObjem = row.FindViewById<TextView>(Resource.Id.textViewObjem);
            textObjem.Text = zasilkaZboziItems[position].Objem.ToString("N", formatCisla);


            // Reset to the default colour first because a recycled row may come from a highlighted
            // item. Only rows with Aktivni_tento_radek_zbozi true are then repainted.
            row.SetBackgroundColor(Color.ParseColor("#404040"));
            if (zasilkaZboziItems[position].Aktivni_tento_radek_zbozi)
            {
                row.SetBackgroundColor(Color.ParseColor("#d19113"));
            }
            return row;
        }
    }
}
