using System;
using System.Linq;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
	/// <summary>
	/// The address row shared by participants (TEILN_ID), lecturers (DOZENT_ID), companies
	/// (FIRMA_ID) and institutions (SCHULEN_ID); TEILNEHMER and DOZENTEN read these columns joined
	/// to their own.
	/// </summary>
	[Schema("dbo")]
	public class ADRESSEN : IHasId<int>
	{
		[Alias("ADRESSEN_ID")]
		[Required]
		public int Id { get; set; }

		public int? TEILN_ID { get; set; }
		public int? DOZENT_ID { get; set; }
		public int? FIRMA_ID { get; set; }
		public int? SCHULEN_ID { get; set; }
		public string NUMMER { get; set; }
		public Guid ROWID { get; set; }
		public string ANREDE { get; set; }
		public string TITEL { get; set; }
		public string VORNAME { get; set; }
		public string NAME { get; set; }
		public string NAMENSZUSATZ { get; set; }
		public string STRASSE { get; set; }
		public string PLZ { get; set; }
		public string ORT { get; set; }
		public string LAND { get; set; }
		public string TELEFON { get; set; }
		public string TELEFON2 { get; set; }
		public string HANDY { get; set; }
		public string FAX { get; set; }
		public string EMAIL { get; set; }
		public DateTime? GEBDAT { get; set; }
		public short? ALT { get; set; }
		public short? ALTERSGRUPPE { get; set; }
		public string GESCHLECHT { get; set; }
		public string KTOIN_NAME { get; set; }
		public string KTOIN_VORNAME { get; set; }
		public float? GEO_LAT { get; set; }
		public float? GEO_LONG { get; set; }
		public string AKTIV { get; set; }
		public string AKTIV_GRUND { get; set; }
		public string ASPERRE { get; set; }
		public string FELD19 { get; set; }
		public string FELD20 { get; set; }
		public string BEMERKUNG { get; set; }
		public bool GELOESCHT { get; set; }
		[Alias("MODIFIEDDATE")]
		public DateTime? ModifiedDate { get; set; }

		/// <summary>First name and name as the address shows them; a company has its name in NAME.</summary>
		[Ignore]
		public string DisplayName => string.Join(" ", new[] { VORNAME, NAME }.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));
	}
}
