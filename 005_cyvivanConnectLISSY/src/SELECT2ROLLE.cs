/*
 * OrmLite mapping for dbo.SELECT2ROLLE, linking ROLLE and SEL text values with modification data.
 * It declares no Id property and does not implement IHasId.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class SELECT2ROLLE
	{
		public String ROLLE { get; set; }
		public String SEL { get; set; }
		public DateTime? MODIFICATION_DATE { get; set; }
		public String MODIFICATION_ID { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
