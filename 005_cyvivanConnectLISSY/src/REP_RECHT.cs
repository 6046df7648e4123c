/*
 * OrmLite mapping for dbo.REP_RECHT, pairing a required REP_ID with a required RECHT_ID, the key
 * column names used by REP and RECHT.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class REP_RECHT
	{
		[Required]
		public Int32 REP_ID { get; set; }
		[Required]
		public Int32 RECHT_ID { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
