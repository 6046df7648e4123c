/*
 * Maps a row of the HLGEBARTEN table, with Alias attributes giving the column names for several
 * properties. The caller supplies Id because nothing auto-increments it. The nullable amount and
 * Preisgr columns read as null when the column is empty.
 */
using System;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
	/// <summary>
	/// Sealed, so unlike ZAHLUNG it cannot be subclassed to map the same table with extra columns.
	/// </summary>
	[Alias("HLGEBARTEN")]
	public sealed class HLGEBARTEN: IHasModifiedDate, IHasCreatedDate, IHasId<int>
	{
		[Required]
		[PrimaryKey]
		[Alias("ID")]
		public int Id { get; set; }
		public int? SCHLUESSEL { get; set; }
		public String TEXT { get; set; }
		public String ERMAESSIGBAR { get; set; }
		public Double? ERMAESSIGT { get; set; }
		public String KONTO { get; set; }
		public String KOSTENST { get; set; }
		public String KOSTENTR { get; set; }
		public Double? BETRAG { get; set; }
		public String VORSCHLAG { get; set; }
		public int? MWST { get; set; }
		public String DP { get; set; }
		public String Kalk_UE { get; set; }
		public Double? Preisgr1 { get; set; }
		public Double? Preisgr2 { get; set; }
		public Double? Preisgr3 { get; set; }
		public Double? Preisgr4 { get; set; }
		public Double? Preisgr5 { get; set; }
		public Double? Preisgr6 { get; set; }
		[Alias("Bearbdatum")]
		public DateTime? BEARBDATUM { get; set; }
		[Alias("Bearbeiter")]
		public String BEARBEITER { get; set; }
		/// <summary>
		/// The property name differs from its column here: ERSTELLTAM reads and writes Erfasstam,
		/// and ERSTELLTVON uses Erfasstvon, so raw queries use the aliased names.
		/// </summary>
		[Alias("Erfasstam")]
		public DateTime? ERSTELLTAM { get; set; }
		[Alias("Erfasstvon")]
		public String ERSTELLTVON { get; set; }
		public String Pauschalgebuehr { get; set; }
	}
}
