using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
	/// <summary>A user group of LISSY (BGRP_BEZ is its name).</summary>
	[Schema("dbo")]
	public class BGRP : IHasId<int>
	{
		[Alias("BGRP_ID")]
		[Required]
		public int Id { get; set; }

		public string BGRP_BEZ { get; set; }
		public Guid ROWID { get; set; }
	}

	/// <summary>Membership of a login (LOG) in a group.</summary>
	[Schema("dbo")]
	public class BGRP_LOG
	{
		public int BGRP_ID { get; set; }
		public int LOG_ID { get; set; }
		public Guid ROWID { get; set; }
	}

	/// <summary>A right (RECHT_ID) of a group on a report (REP).</summary>
	[Schema("dbo")]
	public class BGRP_REP_RECHT
	{
		public int REP_ID { get; set; }
		public int RECHT_ID { get; set; }
		public int BGRP_ID { get; set; }
		public Guid ROWID { get; set; }
	}
}
