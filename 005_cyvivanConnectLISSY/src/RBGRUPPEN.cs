/*
 * OrmLite mapping for dbo.RBGRUPPEN, keyed by RBGRUPPEN_ID through Id, holding two text fields and
 * a nullable decimal SATZ.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class RBGRUPPEN
		: IHasId<Int32>
	{
		[Alias("RBGRUPPEN_ID")]
		[Required]
		public Int32 Id { get; set; }

		public String BEZ { get; set; }
		public String BEM { get; set; }
		public Decimal? SATZ { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
