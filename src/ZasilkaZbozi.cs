using System;
using SQLite;

namespace Spedice
{
    /// <summary>
    /// One goods line of a shipment, table ZasilkaZbozi in GlobalVars.Databaze.
    /// </summary>
    class ZasilkaZbozi
    {
        /// <summary>
        /// Must stay the first column: MainActivity drops the table when column 0 is not ZboziID.
        /// The key comes from GlobalVars.MaxIdZbozi.
        /// </summary>
        [PrimaryKey]
        public int ZboziID { get; set; }
        [Indexed]
        public int ZasilkaID { get; set; }
        [Indexed]
        public int TransportID { get; set; }
        public int Rank { get; set; }
        public int Kusy { get; set; }
        public string Baleni { get; set; }
        public string Nazev_zbozi { get; set; }
        public float Hmotnost { get; set; }
        public float Objem { get; set; }
        public float Delka { get; set; }
        public float Sirka { get; set; }
        public float Vyska { get; set; }
        [Indexed]
        public DateTime Datum_p { get; set; }
        public int Vynos_do_patra { get; set; }

        /// <summary>
        /// Only marks the row chosen in the goods list; not stored.
        /// </summary>
        [Ignore]
        public bool Aktivni_tento_radek_zbozi { get; set; }
    }
}
