/*
 * Holds the texts and type strings for one alert dialog: a header, a body and optional cancel
 * settings, which default to empty strings.
 */
namespace Spedice
{
    class TAlertDialog
    {
        public string Hlavicka { get; set; }
        public string Text { get; set; }
        public string Typ_ok { get; set; }
        public string Typ_zrus { get; set; }
        public string Nazev_zrus { get; set; }

        public TAlertDialog(string hlavicka, string text, string typ_ok = "", string typ_zrus = "", string nazev_zrus = "")
        {
            Hlavicka = hlavicka;
            Text = text;
            Typ_ok = typ_ok;
            Typ_zrus = typ_zrus;
            Nazev_zrus = nazev_zrus;
        }
    }
}
