/*
 * OrmLite mapping for dbo.satz, keyed by satz_id through Id, with a nullable decimal column satz
 * and two text columns.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class satz
		: IHasId<Int32>
	{
		[Alias("satz_id")]
		[Required]
		public Int32 Id { get; set; }

		/// <summary>
		/// C# forbids a member named like its class, so the property is named _satz and Alias maps
		/// it to the satz column.
		/// </summary>
		[Alias("satz")]
		public Decimal? _satz { get; set; }
		public String bemerkung { get; set; }
		public String aktiv { get; set; }

	}
}
