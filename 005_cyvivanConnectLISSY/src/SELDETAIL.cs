/*
 * OrmLite mapping for dbo.SELDETAIL, keyed by column ID. Each row holds FELD, OPERATOR and WERT
 * strings under a nullable SEL_ID.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class SELDETAIL
		: IHasId<Int32>
	{
		[Alias("ID")]
		[Required]
		public Int32 Id { get; set; }

		public Int32? SEL_ID { get; set; }
		public String FELD { get; set; }
		public String OPERATOR { get; set; }
		public String WERT { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
