/*
 * OrmLite mapping for dbo.TAGESZEITEN. ZEIT_ID is nullable and the class implements no IHasId, so
 * only ROWID is required.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class TAGESZEITEN
	{
		public Int32? ZEIT_ID { get; set; }
		public DateTime? ZEIT_VON { get; set; }
		public DateTime? ZEIT_BIS { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
