using System;
using SQLite;

namespace Spedice
{
    /// <summary>
    /// The header of a delivery list (soupiska), table Transport in GlobalVars.Databaze.
    /// </summary>
    class Transport
    {
        /// <summary>
        /// The key comes from GlobalVars.MaxIdTransport.
        /// </summary>
        [PrimaryKey]
        public int TransportID { get; set; }
        public int Rok { get; set; }
        public string Stredisko { get; set; }
        public string Pd { get; set; }
        public int Mesic { get; set; }
        public int Cislo { get; set; }
        [Indexed]
        public DateTime Datum_p { get; set; }
        public string NazevDopravce { get; set; }
        public string RidicJmeno { get; set; }
        public string RidicTelefon { get; set; }
        public string Spz { get; set; }
        public string TransportNum { get; set; }
        public bool Fotit_tachometr { get; set; }
    }
}
