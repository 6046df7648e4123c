using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	/// <summary>A configuration value (CONFID) for a login (LOGID) and/or mask (MSK).</summary>
	[Schema("dbo")]
	public class CONF2LOG
	{
		[Alias("CONF2LOG_ID")]
		[AutoIncrement]
		public int Id { get; set; }

		public int? CONFID { get; set; }
		public int? LOGID { get; set; }
		public int? MSK { get; set; }
		public string VALUE { get; set; }
	}
}
