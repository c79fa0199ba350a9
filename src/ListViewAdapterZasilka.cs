/*
 * Binds a List<Zasilka> to an Android list view, one row per item. GetView fills a recycled or
 * freshly inflated row from the item at the given position: plain text fields, visibility of
 * optional fields, a formatted money line, a text label for the numeric TypAkce, and text and
 * background colours. Android hands back rows that showed other items, so every branch sets both
 * states of each view it touches, and nothing from a previous item is left behind. Two choices
 * read GlobalVars.Grupovat_zasilky_podle_adresy, so changing that flag changes how rows look at
 * the next bind.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Spedice
{
    /// <summary>
    /// Count, GetItemId, the indexer and GetView all read straight from zasilkaItems. No other
    /// state is kept apart from the Context used for inflating.
    /// </summary>
    class ListViewAdapterZasilka : BaseAdapter<Zasilka>
    {
        /// <summary>
        /// Holds the caller's list by reference, not a copy, so Count and every GetView call see
        /// the list as it is at that moment.
        /// </summary>
        List<Zasilka> zasilkaItems;
        readonly Context mContext;

        /// <summary>
        /// There is no null check here. A null list fails only later, at the first Count, indexer
        /// or GetView call.
        /// </summary>
        public ListViewAdapterZasilka(Context context, List<Zasilka> items)
        {
            zasilkaItems = items;
            mContext = context;
        }

        public override int Count
        {
            get
            {
                return zasilkaItems.Count;
            }
        }

        /// <summary>
        /// Returns the position itself, so an item's id changes whenever the list is reordered or
        /// an item is inserted before it.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override Zasilka this[int position]
        {
            get
            {
                return zasilkaItems[position];
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView;

            // convertView is either a row that already showed some item or null, and only the null
            // case inflates a new row. Inflating with a null parent means the layout_* attributes
            // on the row layout's root element are not applied.
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.LVZasilkyRowView, null, false);
            }

            TextView textCount = row.FindViewById<TextView>(Resource.Id.textViewCountZasilky);
            // Shows a count such as "3x " only when grouping is on and the item has a positive
            // group count. Otherwise the text is cleared so a recycled row does not keep an old
            // count.
            if (GlobalVars.Grupovat_zasilky_podle_adresy && zasilkaItems[position].Grupa_pocet_zasilek_celkem > 0)
            {
                textCount.Text = zasilkaItems[position].Grupa_pocet_zasilek_celkem.ToString() + "x ";
            }
            else
            {
                textCount.Text = "";
            }

            TextView textCount2 = row.FindViewById<TextView>(Resource.Id.textViewCountZasilky2);
            textCount2.Text = zasilkaItems[position].Name;

            TextView textFoto = row.FindViewById<TextView>(Resource.Id.Foto);
            textFoto.Text = "Foto:" + zasilkaItems[position].Pocet_fotografii.ToString();
            // The view is hidden at zero photos, so a row can show "Foto:2" but never "Foto:0".
            if (zasilkaItems[position].Pocet_fotografii == 0)
            {
                textFoto.Visibility = ViewStates.Gone;
            }
            else
            {
                textFoto.Visibility = ViewStates.Visible;
            }

            TextView textViewUzivatelskeHlaseni1 = row.FindViewById<TextView>(Resource.Id.textViewUzivatelskeHlaseni1);
            TextView textViewUzivatelskeHlaseni2 = row.FindViewById<TextView>(Resource.Id.textViewUzivatelskeHlaseni2);
            // Any non-zero floor value, negative ones included, shows both views. The second
            // view's text is not set here, so it comes from the layout.
            if (zasilkaItems[position].Vynos_do_patra_podlazi != 0)
            {
                textViewUzivatelskeHlaseni1.Visibility = ViewStates.Visible;
                textViewUzivatelskeHlaseni1.Text = "ASISTOVANÝ VÝNOS DO PATRA" +
                    System.Environment.NewLine +
                    " -> podlaží č." +  zasilkaItems[position].Vynos_do_patra_podlazi.ToString();
                textViewUzivatelskeHlaseni2.Visibility = ViewStates.Visible;
            }
            else
            {
                textViewUzivatelskeHlaseni1.Visibility = ViewStates.Gone;
                textViewUzivatelskeHlaseni2.Visibility = ViewStates.Gone;
            }

            TextView textViewPoskozenaZasilka = row.FindViewById<TextView>(Resource.Id.textViewPoskozenaZasilka);
            // Both conditions must hold: Poskozena_zasilka must be exactly 2 and
            // Nedorucovat_poskozenou_zasilku must be positive.
            if (zasilkaItems[position].Poskozena_zasilka == 2 && zasilkaItems[position].Nedorucovat_poskozenou_zasilku > 0)
            {
                textViewPoskozenaZasilka.Visibility = ViewStates.Visible;
            }
            else
            {
                textViewPoskozenaZasilka.Visibility = ViewStates.Gone;
            }

            TextView textViewDoruceniDatumCas = row.FindViewById<TextView>(Resource.Id.textViewDoruceniDatumCas);
            // Reads the visibility just set on textViewPoskozenaZasilka, so this block must stay
            // after that one. The date view appears only when Prijem_datum_dodrzet is true and the
            // damage notice is hidden, so the two never show together.
            if (zasilkaItems[position].Prijem_datum_dodrzet && textViewPoskozenaZasilka.Visibility== ViewStates.Gone)
            {
                textViewDoruceniDatumCas.Visibility = ViewStates.Visible;
            }
            else
            {
                textViewDoruceniDatumCas.Visibility = ViewStates.Gone;
            }

            TextView textViewPoznamkaCas = row.FindViewById<TextView>(Resource.Id.textViewPoznamkaCas);
            textViewPoznamkaCas.Text = zasilkaItems[position].Poznamka_cas;
            // An empty or whitespace-only Poznamka_cas hides the view.
            if (textViewPoznamkaCas.Text.Trim() == "")
            {
                textViewPoznamkaCas.Visibility = ViewStates.Gone;
            }
            else
            {
                textViewPoznamkaCas.Visibility = ViewStates.Visible;
            }

            TextView textAdress = row.FindViewById<TextView>(Resource.Id.textViewAdress);
            // Always shown and never trimmed, so missing parts keep their separators. For example,
            // an empty Street gives text that starts with ", " followed by Postcode and City.
            textAdress.Text = zasilkaItems[position].Street + ", " + zasilkaItems[position].Postcode + " " + zasilkaItems[position].City;

            TextView textKontakty = row.FindViewById<TextView>(Resource.Id.textViewKontakty);
            // Parts are joined with two spaces and trimmed only at the ends. With only Contact_tel
            // "123" the text is "123", but an empty middle part leaves four spaces between the
            // other two.
            textKontakty.Text = (zasilkaItems[position].Contact_per + "  " + zasilkaItems[position].Contact_tel + "  " + zasilkaItems[position].Contact_email).Trim();
            if (textKontakty.Text.Trim() == "")
            {
                textKontakty.Visibility = ViewStates.Gone;
            }
            else
            {
                textKontakty.Visibility = ViewStates.Visible;
            }

            TextView textViewZboziSumarne = row.FindViewById<TextView>(Resource.Id.textViewZboziSumarne);
            // Every "^" is replaced with "; ", so "A^B^C" is shown as "A; B; C".
            textViewZboziSumarne.Text = zasilkaItems[position].ZboziSumarne.Replace("^", "; ");
            TextView textCentre = row.FindViewById<TextView>(Resource.Id.textViewCentre);
            // -99 is tested as a special value. It replaces the whole origin / from number to line
            // with a fixed text.
            if (zasilkaItems[position].Shipment_num == -99)
            {
                textCentre.Text = " / sloučeno /  ";
            }
            else
            {
                textCentre.Text = zasilkaItems[position].Centre_origin + " / " + zasilkaItems[position].Centre_from + " " + zasilkaItems[position].Shipment_num + " " + zasilkaItems[position].Centre_to;
            }

            TextView textModul = row.FindViewById<TextView>(Resource.Id.textViewModul);
            textModul.Text = zasilkaItems[position].Modul;

            TextView textViewTotalColli = row.FindViewById<TextView>(Resource.Id.textViewTotalColli);
            textViewTotalColli.Text = zasilkaItems[position].Total_colli.ToString();
            TextView textViewTotalWeight = row.FindViewById<TextView>(Resource.Id.textViewTotalWeight);
            // ToString uses the current culture before "." is swapped for ",", so 12.5 shows as
            // "12,5" where that culture writes a dot. Only a value printing exactly "0" is padded
            // to "   0".
            textViewTotalWeight.Text = zasilkaItems[position].Total_weight.ToString().Replace(".", ",");
            if (textViewTotalWeight.Text == "0")
            {
                textViewTotalWeight.Text = "   0";
            }
            TextView textViewTotalVolume = row.FindViewById<TextView>(Resource.Id.textViewTotalVolume);
            // The volume is rounded to two decimals first, so 0.3333 shows as "0,33". A volume
            // that rounds to zero, such as 0.004, also becomes "   0".
            textViewTotalVolume.Text = Math.Round(zasilkaItems[position].Total_volume, 2).ToString().Replace(".", ",");
            if (textViewTotalVolume.Text == "0")
            {
                textViewTotalVolume.Text = "   0";
            }

            TextView textSvoz_rozvoz = row.FindViewById<TextView>(Resource.Id.textViewSvozRozvoz);
            textSvoz_rozvoz.Text = zasilkaItems[position].Svoz_rozvoz;

            TextView textViewExterniCislo1 = row.FindViewById<TextView>(Resource.Id.textViewExterniCislo1);
            // The prefix is always added. Trimming and comparing with "SK:" hides the view when
            // Externi_barcode is empty, null or only whitespace.
            textViewExterniCislo1.Text = "SK: " + zasilkaItems[position].Externi_barcode;
            if (textViewExterniCislo1.Text.Trim() == "SK:")
            {
                textViewExterniCislo1.Visibility = ViewStates.Gone;
            }
            else
            {
                textViewExterniCislo1.Visibility = ViewStates.Visible;
            }

            TextView textViewNote = row.FindViewById<TextView>(Resource.Id.textViewNote);
            // Note and Memo are joined with one space and trimmed, so either part alone shows
            // without a stray space. When both are empty, the view is hidden.
            textViewNote.Text = (zasilkaItems[position].Note + " " + zasilkaItems[position].Memo).Trim();
            if (textViewNote.Text == "")
            {
                textViewNote.Visibility = ViewStates.Gone;
            }
            else
            {
                textViewNote.Visibility = ViewStates.Visible;
            }

            TextView textViewDobirkaPrepravne = row.FindViewById<TextView>(Resource.Id.textViewDobirkaPrepravne);
            // Cleared first because a recycled row still holds the previous item's text, and the
            // blocks below append to it.
            textViewDobirkaPrepravne.Text = "";
            // Math.Round rounds halves to even (2.5 becomes 2), and "N0" adds the current
            // culture's group separators. With a space separator, Dobirka 1234.6 and Prepravne 150
            // give "Dobírka: 1 235 Přepravné: 150 Celkem: 1 385". The total adds the two already
            // rounded amounts.
            if (zasilkaItems[position].Dobirka > 0)
            {
                textViewDobirkaPrepravne.Text = "Dobírka: " + Math.Round(zasilkaItems[position].Dobirka).ToString("N0");
            }
            if (zasilkaItems[position].Prepravne > 0)
            {
                textViewDobirkaPrepravne.Text = textViewDobirkaPrepravne.Text + " Přepravné: " + Math.Round(zasilkaItems[position].Prepravne).ToString("N0");
            }
            if (zasilkaItems[position].Dobirka > 0 && zasilkaItems[position].Prepravne > 0)
            {
                textViewDobirkaPrepravne.Text = textViewDobirkaPrepravne.Text + " Celkem: " + (Math.Round(zasilkaItems[position].Dobirka) + Math.Round(zasilkaItems[position].Prepravne)).ToString("N0");
            }
            // Removes the leading space left when only Prepravne is positive, so " Přepravné: 150"
            // becomes "Přepravné: 150".
            textViewDobirkaPrepravne.Text = textViewDobirkaPrepravne.Text.Trim();

            ImageView imagePlatbaKartaCSOB = row.FindViewById<ImageView>(Resource.Id.imageViewCSOB);
            // The image is disabled on every bind before its visibility is decided.
            imagePlatbaKartaCSOB.Enabled = false;
            // The money line is hidden only when both amounts are exactly zero. Otherwise it stays
            // visible, and the image appears only if Platba_kartou_csob is true.
            if (zasilkaItems[position].Dobirka == 0 && zasilkaItems[position].Prepravne == 0)
            {
                textViewDobirkaPrepravne.Visibility = ViewStates.Gone;
                imagePlatbaKartaCSOB.Visibility = ViewStates.Gone;
            }
            else
            {
                textViewDobirkaPrepravne.Visibility = ViewStates.Visible;
                if (zasilkaItems[position].Platba_kartou_csob == true)
                {
                    imagePlatbaKartaCSOB.Visibility = ViewStates.Visible;
                }
                else
                {
                    imagePlatbaKartaCSOB.Visibility = ViewStates.Gone;
                }
            }

            TextView textViewTypAkce = row.FindViewById<TextView>(Resource.Id.textViewTypAkce);
            // This text never reaches the screen by itself: a TypAkce of 0 or below hides the
            // view, and a positive one has its text replaced below.
            textViewTypAkce.Text = "Typ akce: " + zasilkaItems[position].TypAkce.ToString();
            if (zasilkaItems[position].TypAkce > 0)
            {
                // Starts as the number itself, so a value with no match, such as 13, shows as "Typ
                // akce: 13". The checks that follow compare against literal numbers, not enum
                // members.
                string nazev_typu_akce = zasilkaItems[position].TypAkce.ToString();
                if (zasilkaItems[position].TypAkce == 0)
                {
                    nazev_typu_akce = "Žádná akce";
                }
                if (zasilkaItems[position].TypAkce == 1)
                {
                    nazev_typu_akce = "samostatná GPS data";
                }
                if (zasilkaItems[position].TypAkce == 2)
                {
                    nazev_typu_akce = "DODÁNÍ ZÁSILKY OK";
                }
                if (zasilkaItems[position].TypAkce == 3)
                {
                    nazev_typu_akce = "NEDODÁNÍ - NEZASTIŽEN ZÁKAZNÍK";
                }
                if (zasilkaItems[position].TypAkce == 4)
                {
                    nazev_typu_akce = "NEDODÁNÍ - NENÍ HOTOVOST";
                }
                if (zasilkaItems[position].TypAkce == 5)
                {
                    nazev_typu_akce = "NEDODÁNÍ - DOHODA JINÝ TERMÍN";
                }
                if (zasilkaItems[position].TypAkce == 6)
                {
                    nazev_typu_akce = "NEDODÁNÍ - POŠKOZENÁ ZÁSILKA";
                }
                if (zasilkaItems[position].TypAkce == 7)
                {
                    nazev_typu_akce = "NEDODÁNÍ - ODMÍTNUTÍ ZÁKAZNÍKEM";
                }
                if (zasilkaItems[position].TypAkce == 8)
                {
                    nazev_typu_akce = "NEDODÁNÍ - CHYBNÁ ADRESA";
                }
                if (zasilkaItems[position].TypAkce == 9)
                {
                    nazev_typu_akce = "NEDODÁNÍ - JINÝ NEOBJEKT.DŮVOD";
                }
                if (zasilkaItems[position].TypAkce == 10)
                {
                    nazev_typu_akce = "NEDODÁNÍ - NEKOMPLETNÍ ADRESA";
                }
                if (zasilkaItems[position].TypAkce == 11)
                {
                    nazev_typu_akce = "SVOZ ZÁSILKY OK";
                }
                if (zasilkaItems[position].TypAkce == 12)
                {
                    nazev_typu_akce = "NEDODÁNÍ - OSOBNÍ ODBĚR";
                }
                textViewTypAkce.Text = "Typ akce: " + nazev_typu_akce;
                textViewTypAkce.Visibility = ViewStates.Visible;
            }
            else
            {
                textViewTypAkce.Visibility = ViewStates.Gone;
            }

            /* obarveni barev zaslaviku */
            if (zasilkaItems[position].Svoz_rozvoz == "S")
            {
                // Only an exact, case-sensitive "S" takes the first pair of colours. Any other
                // value, null included, takes the second pair.
                textCount2.SetTextColor(Color.ParseColor("#99ccff"));
                textSvoz_rozvoz.SetTextColor(Android.Graphics.Color.Red);
            }
            else
            {
                textCount2.SetTextColor(Color.ParseColor("#53e675"));
                textSvoz_rozvoz.SetTextColor(Color.ParseColor("#B2B2B2"));
            }
            // The background depends first on whether Centre_from equals Centre_to, then on
            // Svoz_rozvoz. When the centres differ, it also depends on the same grouping test used
            // for the count. Each of the six paths sets a colour, so a recycled row never keeps
            // the previous background.
            if (zasilkaItems[position].Centre_from == zasilkaItems[position].Centre_to)
            {
                //vnitrostrediskova přeprava
                if (zasilkaItems[position].Svoz_rozvoz == "S")
                {
                    row.SetBackgroundColor(Color.ParseColor("#382222"));
                }
                else
                {
                    row.SetBackgroundColor(Color.Black);
                }
            }
            else
            {
                //mezistrediskova přeprava
                if (GlobalVars.Grupovat_zasilky_podle_adresy && zasilkaItems[position].Grupa_pocet_zasilek_celkem > 0)
                {
                    if (zasilkaItems[position].Svoz_rozvoz == "S")
                    {
                        row.SetBackgroundColor(Color.ParseColor("#44293f"));
                    }
                    else
                    {
                        row.SetBackgroundColor(Color.ParseColor("#2d1b4b"));
                    }
                }
                else
                {
                    if (zasilkaItems[position].Svoz_rozvoz == "S")
                    {
                        row.SetBackgroundColor(Color.ParseColor("#4d0000"));
                    }
                    else
                    {
                        row.SetBackgroundColor(Color.ParseColor("#404040"));
                    }
                }
            }
            return row;
        }
    }
}
