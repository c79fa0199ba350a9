using System;
using SQLite;

namespace Spedice
{
    /// <summary>
    /// A photo waiting for upload, table ZasilkaFoto in GlobalVars.DatabazeFoto.
    /// </summary>
    class ZasilkaFoto
    {
        /// <summary>
        /// The key comes from GlobalVars.MaxIdZasilkaFoto.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        [Indexed]
        public int ZasilkaID { get; set; }
        public int Rok { get; set; }
        public int Pobocka { get; set; }
        public long Shipment_num { get; set; }
        [Indexed]
        public int TransportID { get; set; }
        public string GpsParametryString { get; set; }
        public byte[] Foto_byte { get; set; }
        /// <summary>
        /// 0 čeká na odeslání, 2 odesílá se, 1 odesláno.
        /// </summary>
        [Indexed]
        public int FotoOdeslanoWWW_status { get; set; }
        public bool FotoOdeslanoWWW_stav { get; set; }
        public string Stredisko_velralor { get; set; }
        [Indexed]
        public DateTime Datum_p { get; set; }
        public string CestaFotoLokal { get; set; }
        public int TypAkce { get; set; } // GlobalVars.Foto_TypAkce nebo requestCode
    }
}
