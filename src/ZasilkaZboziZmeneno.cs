using System;
using SQLite;

namespace Spedice
{
    class ZasilkaZboziZmeneno
    {      
        /// <summary>
        /// One row per ZboziID, so inserting a second record with the same ZboziID hits the primary
        /// key instead of adding a row.
        /// </summary>
        [PrimaryKey] // tady se rovna GlixID v tabulce ZasilkaZboziZmeneno, protoze to je neco podobneho, co ZasilkaZbozi, akorat muze byt vice zaznamu pro doklad v ruzne dobe
        public int ZboziID { get; set; }
        [Indexed]
        public int ZasilkaID { get; set; }
        [Indexed]
        public int TransportID { get; set; }
        public int Rank { get; set; }
        public int Kusy { get; set; }
        public string Baleni { get; set; }
        public float Hmotnost { get; set; }
        public float Objem { get; set; }
        public float Delka { get; set; }
        public float Sirka { get; set; }
        public float Vyska { get; set; }
        public int Rok { get; set; }
        public int Pobocka { get; set; }
        public int Zasilka_cislo { get; set; }
        public long Shipment_num { get; set; } // modra cilova posilka (Shipment_num je bigint - SQL) - mozna ji nebude treba, schovava svoji fci cislo zasilky v DB - vzhleme k tomu, ze to muze prijit internetem
        public string Centre_origin { get; set; } // modra pobocka (Centre_origin je nvarchar - SQL)- mozna ji nebude treba, schovava svoji fci pobocky v DB
        /// <summary>
        /// Indexed together with ZasilkaID and TransportID because records are looked up by these
        /// columns rather than by the key.
        /// </summary>
        [Indexed]
        public DateTime Datum_p { get; set; }

        public bool OdeslanoWWW { get; set; }
        public string StrediskoZmena { get; set; }
        public string SoupiskaPD { get; set; }
        public int SoupiskaMesic { get; set; }
        public int SoupiskaCislo { get; set; }
        public int IdGlobalRidice { get; set; }
    }
}
