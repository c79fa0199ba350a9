using System;
using SQLite;

namespace Spedice
{
    /// <summary>
    /// One shipment of the driver's delivery list (soupiska), table Zasilka in GlobalVars.Databaze.
    /// </summary>
    class Zasilka
    {
        /// <summary>
        /// The key is set by the caller from GlobalVars.MaxIdZasilka, never generated automatically.
        /// </summary>
        [PrimaryKey]
        public int ZasilkaID { get; set; }
        public int Poradi { get; set; }
        [Indexed]
        public int TransportID { get; set; }
        [Indexed]
        public int Rok { get; set; }
        public int Pobocka { get; set; }
        public int Zasilka_cislo { get; set; }
        [Indexed]
        public long Shipment_num { get; set; }
        public string Externi_barcode { get; set; }
        public string Centre_origin { get; set; }
        public string Centre_from { get; set; }
        public string Centre_to { get; set; }
        public string Modul { get; set; }
        public int Total_colli { get; set; }
        public float Total_weight { get; set; }
        public float Total_volume { get; set; }
        public string Name { get; set; }
        public string Street { get; set; }
        public string Postcode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Contact_per { get; set; }
        public string Contact_tel { get; set; }
        public string Contact_email { get; set; }
        public string Poznamka_cas { get; set; }
        public bool Prijem_datum_dodrzet { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Opposite_Name { get; set; }
        public string Opposite_Street { get; set; }
        public string Opposite_Postcode { get; set; }
        public string Opposite_City { get; set; }
        public string Opposite_Country { get; set; }
        public string Opposite_Contact_per { get; set; }
        public string Opposite_Contact_tel { get; set; }
        public string Opposite_Contact_email { get; set; }
        public string Deliv_date { get; set; }
        public string Note { get; set; }
        public float Dobirka { get; set; }
        public float Prepravne { get; set; }
        public string Svoz_rozvoz { get; set; } // "R" rozvoz, jinak svoz
        public string Memo { get; set; }
        public string ZboziSumarne { get; set; }
        public string ZboziItemsy { get; set; }
        public int TypAkce { get; set; } // GlobalVars.TypAkceZasilkyEnum
        [Indexed]
        public DateTime Datum_p { get; set; }
        [Indexed]
        public string Stredisko_velralor { get; set; }
        /// <summary>
        /// The same depot code under the other name: its own column (SQL filters on both names),
        /// always holding the value of Stredisko_velralor.
        /// </summary>
        public string Stredisko_fofr { get => Stredisko_velralor; set => Stredisko_velralor = value; }
        [Indexed]
        public int Grupa_cislo { get; set; }
        public int Grupa_pocet_zasilek_celkem { get; set; }
        public int Pocet_fotografii { get; set; }
        public bool Zasilka_nove_pridana { get; set; }
        public string Text_firma_lower_bez_diakritiky { get; set; }
        public bool AdresaZmenenaPridana { get; set; }
        /// <summary>
        /// 1 = přišla v posledním stažení, 0 = před importem, -1 = odebraná / založená jen v mobilu.
        /// </summary>
        public int AdresaAktualneStazenaWWWtyp { get; set; }
        public bool Platba_kartou_csob { get; set; }
        public int Poskozena_zasilka { get; set; }
        public int Nedorucovat_poskozenou_zasilku { get; set; }
        public int Vynos_do_patra_podlazi { get; set; }
    }
}
