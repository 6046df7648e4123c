/*
 * OrmLite mapping for dbo.REP, keyed by REP_ID through Id. Nearly all columns are free-form
 * strings; REP_ANZBLOB and SEL_QUERY_ID are the only numeric ones besides the key.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class REP
		: IHasId<Int32>
	{
		[Alias("REP_ID")]
		[Required]
		public Int32 Id { get; set; }

		public String REP_FLABEL { get; set; }
		public String REP_DATEI { get; set; }
		public String REP_STYP { get; set; }
		public String REP_ORDER { get; set; }
		public String REP_SELECT { get; set; }
		/// <summary>
		/// Int16 maps to a small integer, so values above 32767 cannot be held here.
		/// </summary>
		public Int16? REP_ANZBLOB { get; set; }
		public String REP_REFTABLE { get; set; }
		public String REP_SELVAR { get; set; }
		public String REP_FORTYP { get; set; }
		public String REP_LISTLABEL { get; set; }
		public String REP_SCRIPAUSWAHL { get; set; }
		public String REP_FAVORIT { get; set; }
		public String REP_WEBFREIGABE { get; set; }
		public String REP_STDDRUCK { get; set; }
		public String REP_STD { get; set; }
		public String REP_AKTIV { get; set; }
		[Required]
		public Guid ROWID { get; set; }
		public String REP_BEMERKUNG { get; set; }
		public String REP_SCHNELL { get; set; }
		public String REP_MANDAT { get; set; }
		public String REP_MANDAT_EINMALIG { get; set; }
		public String REP_NOTRANSLATOR { get; set; }
		/// <summary>
		/// Nullable, so a row can exist without a SEL_QUERY_ID.
		/// </summary>
		public Int32? SEL_QUERY_ID { get; set; }

	}
}
