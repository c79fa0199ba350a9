/*
 * Row type for one card-payment receipt, stored in the local SQLite database through the SQLite
 * attributes. The receiver in this program updates its Terminal_id column with raw SQL that uses
 * the class name as the table name, so renaming the class breaks that statement.
 */
using SQLite;
using System;

namespace Spedice
{
    class CSOB_uctenka_trida
    {
        /// <summary>
        /// No AutoIncrement is set, so the caller must supply a unique ID_zaznamu, and inserting a
        /// duplicate key fails.
        /// </summary>
        [PrimaryKey]
        public int ID_zaznamu { get; set; }
        public string TransactionId { get; set; }
        public string Auth_code { get; set; }
        public int ID_soupisky_local { get; set; }
        public int Rok_shipment { get; set; }
        public int Pobocka_shipment { get; set; }
        public string Stredisko_velralor { get; set; }
        public Int64 Shipment_num { get; set; }
        public double Castka_kc { get; set; }
        /// <summary>
        /// May be saved as an empty string and filled in later by the receiver, which matches rows
        /// on Terminal_id = '' and ID_soupisky_local.
        /// </summary>
        public string Terminal_id { get; set; }
        public string Telefon { get; set; }
        public string Email { get; set; }
        public int ID_ridic { get; set; }
        public int Soupiska_rok { get; set; }
        public int Soupiska_pobocka { get; set; }
        public string Soupiska_pd { get; set; }
        public int Soupiska_mesic { get; set; }
        public int Soupiska_cislo { get; set; }
        public string Text_uctenka { get; set; }
        public string Typ_prijemce_uctenky { get; set; }
        public bool OdeslanoWWW { get; set; }
        public int Typ_transakce { get; set; }
        /// <summary>
        /// Indexed, so queries and ordering by this timestamp do not scan the whole table.
        /// </summary>
        [Indexed]
        public DateTime Datum_p { get; set; } //datum aktualizace
    }
}
