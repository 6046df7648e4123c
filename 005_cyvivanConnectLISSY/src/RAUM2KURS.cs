/*
 * OrmLite mapping for dbo.RAUM2KURS, keyed by RAUM2KURS_ID through Id. Each row needs a KURS_ID
 * and a ROWID, while every other column may be null.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class RAUM2KURS
		: IHasId<Int32>
	{
		[Alias("RAUM2KURS_ID")]
		[Required]
		public Int32 Id { get; set; }

		[Required]
		public Int32 KURS_ID { get; set; }
		public Int32? VERRAUM_ID { get; set; }
		public DateTime? DATUM { get; set; }
		public String STATUS { get; set; }
		public String INFO { get; set; }
		/// <summary>
		/// FELD1 to FELD20 are typed by number range: 1–10 and 19–20 are strings, 11–14 dates,
		/// 15–16 decimals and 17–18 short integers. HAUPT is declared between FELD18 and FELD19.
		/// </summary>
		public String FELD1 { get; set; }
		public String FELD2 { get; set; }
		public String FELD3 { get; set; }
		public String FELD4 { get; set; }
		public String FELD5 { get; set; }
		public String FELD6 { get; set; }
		public String FELD7 { get; set; }
		public String FELD8 { get; set; }
		public String FELD9 { get; set; }
		public String FELD10 { get; set; }
		public DateTime? FELD11 { get; set; }
		public DateTime? FELD12 { get; set; }
		public DateTime? FELD13 { get; set; }
		public DateTime? FELD14 { get; set; }
		public Decimal? FELD15 { get; set; }
		public Decimal? FELD16 { get; set; }
		public Int16? FELD17 { get; set; }
		public Int16? FELD18 { get; set; }
		public String HAUPT { get; set; }
		public String FELD19 { get; set; }
		public String FELD20 { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
