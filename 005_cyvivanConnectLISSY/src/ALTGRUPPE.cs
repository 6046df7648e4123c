using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	/// <summary>The age group ALT_GRP for ages from ALT_VON to ALT_BIS.</summary>
	[Schema("dbo")]
	public class ALTGRUPPE
	{
		public short? ALT_VON { get; set; }
		public short? ALT_BIS { get; set; }
		public short? ALT_GRP { get; set; }
	}
}
