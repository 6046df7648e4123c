/*
 * OrmLite mapping for dbo.RECHT: a caller-assigned key in column RECHT_ID, one text column and a
 * required ROWID.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class RECHT
		: IHasId<Int32>
	{
		[Alias("RECHT_ID")]
		[Required]
		public Int32 Id { get; set; }

		public String RECHT_BEZ { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
