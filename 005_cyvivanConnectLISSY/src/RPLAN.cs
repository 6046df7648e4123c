/*
 * OrmLite mapping for dbo.RPLAN, keyed by RPLAN_ID through Id, with nullable counts and decimal
 * amounts.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class RPLAN
		: IHasId<Int32>
	{
		[Alias("RPLAN_ID")]
		[Required]
		public Int32 Id { get; set; }

		public String RPLAN_BEZ { get; set; }
		public Int32? RPLAN_ANZAHL { get; set; }
		public String RPLAN_RHYTHMUS { get; set; }
		/// <summary>
		/// This column is text, not DateTime, so OrmLite stores and returns it unparsed.
		/// </summary>
		public String RPLAN_START_DATUM { get; set; }
		public String RPLAN_START_REL { get; set; }
		public Int32? RPLAN_START_ANZ { get; set; }
		public Int32? RPLAN_NORM_ZUM { get; set; }
		public Decimal? RPLAN_BETRAG_START { get; set; }
		public Decimal? RPLAN_BETRAG_NORM { get; set; }
		public Decimal? RPLAN_BETRAG_ENDE { get; set; }
		public Decimal? RPLAN_BETRAG_MIN { get; set; }
		/// <summary>
		/// Stored as plain text; nothing in this class evaluates it.
		/// </summary>
		public String RPLAN_FORMEL { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
