/*
 * OrmLite mapping for dbo.REPSC. Its key column is named REP_ID, the same name REP uses, and it
 * holds two text columns plus ROWID.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class REPSC
		: IHasId<Int32>
	{
		[Alias("REP_ID")]
		[Required]
		public Int32 Id { get; set; }

		public String REPSC_PRE { get; set; }
		public String REPSC_POST { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
