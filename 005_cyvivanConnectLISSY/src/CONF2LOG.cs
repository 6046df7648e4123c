using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	/// <summary>A configuration value (CONFID) for a login (LOGID) and/or mask (MSK).</summary>
	[Schema("dbo")]
	public class CONF2LOG
	{
		public int? CONFID { get; set; }
		public int? LOGID { get; set; }
		public int? MSK { get; set; }
		public string VALUE { get; set; }
	}
}
