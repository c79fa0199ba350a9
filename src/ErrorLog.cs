/*
 * One row of an SQLite log table, with Id as the primary key and Typ and Datum_p indexed for
 * filtering by kind and time.
 */
using SQLite;
using System;

namespace Spedice
{
    class ErrorLog
    {
        /// <summary>
        /// Without AutoIncrement, whoever builds the row must give Id a distinct value.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Typy: 0-Info, 1-Chyba, 2-Databáze, 3-Licence, 4-Timeout
        /// </summary>
        [Indexed]
        public int Typ { get; set; }
        public string Popis { get; set; }
        [Indexed]
        public DateTime Datum_p { get; set; }
        public int VerzeCislo { get; set; }
        public int IdGlobalRidice { get; set; }
        public string Stredisko_velralor { get; set; }
        public bool OdeslanoWWW { get; set; }
    }
}
