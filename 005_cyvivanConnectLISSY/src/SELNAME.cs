/*
 * OrmLite mapping for dbo.SELNAME: a NAME with three nullable integer references and a required
 * ROWID, but no Id property and no IHasId.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class SELNAME
	{
		public Int32? SEL_ID { get; set; }
		public Int32? LOG_ID { get; set; }
		public Int32? REP_ID { get; set; }
		public String NAME { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
