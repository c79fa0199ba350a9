using System;
using SQLite;

namespace Spedice
{
    /// <summary>
    /// Distance driven on one delivery list, table SoupiskyVzdalenosti in GlobalVars.Databaze.
    /// </summary>
    class SoupiskyVzdalenosti
    {
        [PrimaryKey]
        public int TransportID { get; set; }
        public double VzdalenostCelkem { get; set; } // km
        public double KruhStredLocation_longitude { get; set; }
        public double KruhStredLocation_latitude { get; set; }
        [Indexed]
        public DateTime Datum_p { get; set; }
    }
}
