/*
 * SQLite table row with an integer primary key, three indexed lookup columns and three plain
 * payload columns.
 */
using System;
using SQLite;

namespace Spedice
{
	class NeprovedeneAkce
	{
		/// <summary>
		/// No AutoIncrement is set, so each insert must supply its own distinct Id.
		/// </summary>
		[PrimaryKey]
		public int Id { get; set; }

		[Indexed] public DateTime Datum_p { get; set; }
		[Indexed] public int TransportID { get; set; }
		[Indexed] public string Stredisko_velralor { get; set; }

		public int TypAkce { get; set; }
		public string Hlavicka { get; set; }
		public string Parametry { get; set; }
	}
}
