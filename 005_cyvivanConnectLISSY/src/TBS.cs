/*
 * OrmLite mapping for dbo.TBS: NAME and VALUE string pairs under a caller-assigned ID column and a
 * required ROWID.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class TBS
		: IHasId<Int32>
	{
		[Alias("ID")]
		[Required]
		public Int32 Id { get; set; }

		public String NAME { get; set; }
		public String VALUE { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
