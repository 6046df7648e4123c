/*
 * OrmLite mapping for dbo.TEILN2TEILN, keyed by TEILN2TEILN_ID through Id. TEILN_ID is required,
 * while PARTNER_ID, DATUM, INFO and STATUS may be null.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class TEILN2TEILN
		: IHasId<Int32>
	{
		[Alias("TEILN2TEILN_ID")]
		[Required]
		public Int32 Id { get; set; }

		[Required]
		public Int32 TEILN_ID { get; set; }
		public Int32? PARTNER_ID { get; set; }
		public DateTime? DATUM { get; set; }
		public String INFO { get; set; }
		public String STATUS { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
