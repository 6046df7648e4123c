/*
 * OrmLite mapping for dbo.RATEN, keyed by the RATEN_ID column through Id; Id has no AutoIncrement,
 * so the caller must supply its value on insert.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class RATEN
		: IHasId<Int32>
	{
		[Alias("RATEN_ID")]
		[Required]
		public Int32 Id { get; set; }

		public String RATEN_TYP { get; set; }
		public Int32? RATEN_KOSTEN_ID { get; set; }
		public Int32? RATEN_ERTRAG_ID { get; set; }
		public Int32? RATEN_ANZAHL { get; set; }
		public String RATEN_RHYTHMUS { get; set; }
		public DateTime? RATEN_BEGINN { get; set; }
		/// <summary>
		/// Amounts are nullable decimals, so an unset amount is stored as null rather than 0.
		/// </summary>
		public Decimal? RATEN_BEG_BETRAG { get; set; }
		public Decimal? RATEN_NORM_BETRAG { get; set; }
		public Decimal? RATEN_SUMME { get; set; }
		public Int32? RATEN_ZUM { get; set; }
		public Decimal? RATEN_MIN { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
