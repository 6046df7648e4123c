/*
 * Holds one person record (name, contact, bank and newsletter data) as a plain property bag mapped
 * by ServiceStack OrmLite attributes, with no logic of its own, so callers fill and read the
 * properties directly.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
	public class DOZENTEN : IHasCreatedDate, IHasModifiedDate, IPerson
	{
		/// <summary>
		/// NR is the required primary key, so OrmLite keys inserts, updates and lookups on it and
		/// each record needs a distinct value.
		/// </summary>
		[Required]
		[PrimaryKey]
		public int NR { get; set; }
		public string BEARBEITER { get; set; }
		public DateTime? BEARBDATUM { get; set; }
		/// <summary>
		/// The property name differs from the stored column, so ERSTELLTAM reads and writes the
		/// column ErstelltDatum; changing the alias changes which column is used.
		/// </summary>
		[Alias("ErstelltDatum")]
		public DateTime? ERSTELLTAM { get; set; }
		public string ERSTELLTVON { get; set; }
		public string SUCHBEGRIFF { get; set; }
		public string NAME { get; set; }
		public string VORNAME { get; set; }
		public string TYP { get; set; }
		public string ZUSATZ { get; set; }
		public string ZUSATZ2 { get; set; }
		public string ORT { get; set; }
		public string STRASSE { get; set; }
		public string TEL_ANZEIGE { get; set; }
		public string TEL2_ANZEIGE { get; set; }
		public string FAX_ANZEIGE { get; set; }
		public string EMAIL_ANZEIGE { get; set; }
		public string GESCHLECHT { get; set; }
		public DateTime? GEBURTSTAG { get; set; }
		public short? ENTFERNUNG { get; set; }
		public string BANKBEZ { get; set; }
		public string KONTO { get; set; }
		public string BLZ { get; set; }
		public string NATION { get; set; }
		public string STAATSANG { get; set; }
		public string BERUF { get; set; }
		/// <summary>
		/// KONTONAME is likewise stored in the column KONTOINH.
		/// </summary>
		[Alias("KONTOINH")]
		public string KONTONAME { get; set; }
		public string PERSONALNR { get; set; }
		public string INAKTIV { get; set; }
		public string INFO { get; set; }
		/// <summary>
		/// Infostream and Info_Intern_Stream hold byte arrays next to the text fields INFO and
		/// INFO_INTERN, and nothing in this class keeps each pair in step.
		/// </summary>
		public byte[] Infostream { get; set; }
		public string INFO_INTERN { get; set; }
		public byte[] Info_Intern_Stream { get; set; }
		public string NAME_VORNAME { get; set; }
		public string ANSPRACHE { get; set; }
		public string ANREDE { get; set; }
		public string MOBIL_ANZEIGE { get; set; }
		public string FAX2_ANZEIGE { get; set; }
		public string STEUERNR { get; set; }
		public string BIC { get; set; }
		public string IBAN { get; set; }
		public string USTIDNR { get; set; }
		public string NAME_TITEL { get; set; }
		public string Newsl_Erlaubt { get; set; }
		public string Newsl_Erlart { get; set; }
		public string Newsl_AnlBearb { get; set; }
		public DateTime? Newsl_AnlDatum { get; set; }
		public string Newsl_Bemerk { get; set; }
		public string KUENSTLERNAME { get; set; }
		public string PROFIL { get; set; }
		public string SEPA { get; set; }
	}
}
