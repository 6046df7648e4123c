/*
 * OrmLite mapping for dbo.REP_STYP with a text code, its description and a required ROWID.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class REP_STYP
	{
		/// <summary>
		/// C# forbids a member named like its enclosing type, so the property gets a leading
		/// underscore and Alias maps it back to the REP_STYP column.
		/// </summary>
		[Alias("REP_STYP")]
		public String _REP_STYP { get; set; }

		public String REP_STYPBEZ { get; set; }
		[Required]
		public Guid ROWID { get; set; }

	}
}
