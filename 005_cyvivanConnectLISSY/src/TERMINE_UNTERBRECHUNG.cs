/*
 * OrmLite mapping for dbo.TERMINE_UNTERBRECHUNG, keyed by ID. Each row needs a KURS_ID, while VON,
 * BIS and GRUND are optional.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class TERMINE_UNTERBRECHUNG
		: IHasId<Int32>
	{
		[Alias("ID")]
		[Required]
		public Int32 Id { get; set; }

		[Required]
		public Int32 KURS_ID { get; set; }
		public DateTime? VON { get; set; }
		public DateTime? BIS { get; set; }
		public String GRUND { get; set; }

	}
}
