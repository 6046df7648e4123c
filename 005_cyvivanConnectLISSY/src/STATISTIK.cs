/*
 * OrmLite mapping for dbo.STATISTIK, keyed by STAT_ID through Id. Apart from ROWID, all other
 * columns are text.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class STATISTIK
		: IHasId<Int32>
	{
		[Alias("STAT_ID")]
		[Required]
		public Int32 Id { get; set; }

		public String STAT_BEZ { get; set; }
		/// <summary>
		/// VER, LAND and DVV each come as a pair of strings, one ending in _WERT and one in _BEZ.
		/// </summary>
		public String STAT_VER_WERT { get; set; }
		public String STAT_VER_BEZ { get; set; }
		public String STAT_LAND_WERT { get; set; }
		public String STAT_LAND_BEZ { get; set; }
		public String STAT_DVV_WERT { get; set; }
		public String STAT_DVV_BEZ { get; set; }
		public String STAT_FB { get; set; }
		public String STAT_STD { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
