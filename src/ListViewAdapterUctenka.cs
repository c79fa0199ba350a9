/*
 * Shows a list of receipt records as rows in an Android list view. The adapter keeps the caller's
 * list and a context. Count, the indexer and GetView all read that list directly. GetView fills
 * one row from the record at the given position. That includes a send status whose text and colour
 * depend on the recipient type and on the OdeslanoWWW flag.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Java.Lang;
using System;
using Android.Support.V4.Content;
using Android;
using System.Xml.Serialization;


namespace Spedice
{
    class ListViewAdapterUctenka : BaseAdapter<CSOB_uctenka_trida>
    {
        /// <summary>
        /// This holds the caller's own list object, so later changes the caller makes to it are
        /// seen by later Count and GetView calls.
        /// </summary>
        List<CSOB_uctenka_trida> uctenkaCsobItems;
        readonly Context mContext;


        public ListViewAdapterUctenka(Context context, List<CSOB_uctenka_trida> items)
        {
            uctenkaCsobItems = items;
            mContext = context;
        }

        public override int Count
        {
            get
            {
                return uctenkaCsobItems.Count;
            }
        }




        /// <summary>
        /// The position doubles as the id, so an item's id changes if the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override CSOB_uctenka_trida this[int position]
        {
            get
            {
                return uctenkaCsobItems[position];
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            // A recycled row is reused as is, and a new one is inflated only when none is passed
            // in. Every text, the status colour and the background are set below on each call, so
            // no values from a previous item are left behind.
            if (row == null)
            {       
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.modul_csob_uctenky_listView_radek_v5, null, false);
            }

            TextView statusTextView = row.FindViewById<TextView>(Resource.Id.list_uctenky_text_status);
            statusTextView.Text = uctenkaCsobItems[position].ID_zaznamu.ToString() +" / "+ uctenkaCsobItems[position].Auth_code;

            TextView auth_codeTextView = row.FindViewById<TextView>(Resource.Id.list_uctenky_text_auth_code);
            auth_codeTextView.Text = uctenkaCsobItems[position].Shipment_num.ToString();
           
            TextView statusOdeslaniTextView = row.FindViewById<TextView>(Resource.Id.list_uctenky_text_odeslano);


            // MERCHANT is checked first, so such rows show gray whatever OdeslanoWWW says. A null
            // recipient type counts as not MERCHANT and falls through to the sent flag.
            if ((uctenkaCsobItems[position].Typ_prijemce_uctenky ?? "") == "MERCHANT")
            {              
                statusOdeslaniTextView.Text = "neodeslílá se";
                int gray = ContextCompat.GetColor(global::Android.App.Application.Context, Resource.Color.gray);               
                Android.Graphics.Color barva = new Android.Graphics.Color(gray);
                statusOdeslaniTextView.SetTextColor(barva);
            }
            else if (uctenkaCsobItems[position].OdeslanoWWW)
            {
                statusOdeslaniTextView.Text = "odesláno";
                int green = ContextCompat.GetColor(global::Android.App.Application.Context, global::Android.Resource.Color.HoloGreenLight);
                Android.Graphics.Color barva = new Android.Graphics.Color(green);
                statusOdeslaniTextView.SetTextColor(barva);
            }
            else
            {
                statusOdeslaniTextView.Text = "NEODESLÁNO";
                int red = ContextCompat.GetColor(global::Android.App.Application.Context, global::Android.Resource.Color.HoloRedDark);
                Android.Graphics.Color barva = new Android.Graphics.Color(red);                
                statusOdeslaniTextView.SetTextColor(barva);
            }

            TextView castkaTextView = row.FindViewById<TextView>(Resource.Id.list_uctenky_text_castka);
            // The amount uses the current culture's "N" format, then every dot in the result
            // becomes a comma.
            castkaTextView.Text = uctenkaCsobItems[position].Castka_kc.ToString("N").Replace(".", ",");

            TextView typPrijemceTextView = row.FindViewById<TextView>(Resource.Id.list_uctenky_text_typ_prijemce);
            typPrijemceTextView.Text = uctenkaCsobItems[position].Typ_prijemce_uctenky;

            TextView emailTextView = row.FindViewById<TextView>(Resource.Id.list_uctenky_text_email);
            emailTextView.Text = uctenkaCsobItems[position].Email;

            TextView telTextView = row.FindViewById<TextView>(Resource.Id.list_uctenky_text_tel);
            telTextView.Text = uctenkaCsobItems[position].Telefon;


            // The background is set on every call, including for recycled rows.
            row.SetBackgroundColor(Android.Graphics.Color.ParseColor("#404040"));
            return row;
        }
    }



}
