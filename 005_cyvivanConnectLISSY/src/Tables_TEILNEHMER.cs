/*
 * Defines two OrmLite models. TEILNEHMER_DATA maps the table of that name, keyed by TEILN_ID
 * through Id. TEILNEHMER extends it with further columns such as the ADR_ fields, BANK, IBAN, NAME
 * and VORNAME, and overrides ToString. Because TEILNEHMER inherits every TEILNEHMER_DATA column,
 * code that reads a TEILNEHMER gets both sets of fields in one object. TEILNEHMER carries no
 * attributes of its own, so OrmLite maps it to a table named after the class.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	/// <summary>
	/// Id is aliased to TEILN_ID and has no AutoIncrement, so the caller must set it before insert.
	/// </summary>
	[Schema("dbo")]
	public class TEILNEHMER_DATA
		: IHasId<Int32>
	{
		[Alias("TEILN_ID")]
		[Required]
		public Int32 Id { get; set; }

		public String ABTEILUNG { get; set; }
		public String AKTIV { get; set; }
		public String AKTIV_GRUND { get; set; }
		public String ANM_INFO { get; set; }
		public String ASPERRE { get; set; }
		public String ASPERRE_GRUND { get; set; }
		public DateTime? AUSDATUM { get; set; }
		public String BAMF { get; set; }
		public String BAMF_ABH { get; set; }
		public Int32? BAMF_ANZAHL_SCHULJAHRE { get; set; }
		public String BAMF_BA { get; set; }
		public String BAMF_BA_WDH { get; set; }
		public String BAMF_BILDUNGSSTAND { get; set; }
		public String BAMF_BOGENNR { get; set; }
		public String BAMF_BVA { get; set; }
		public DateTime? BAMF_DATUM_ERSTANMELDUNG { get; set; }
		public DateTime? BAMF_DATUM_WDHANMELDUNG { get; set; }
		public String BAMF_DEUFOEV { get; set; }
		public String BAMF_DEUFOEV_TRAEGERNUMMER { get; set; }
		public String BAMF_EINSTUFUNG_EMPFOHLENE_KURSART { get; set; }
		public String BAMF_EINSTUFUNG_EMPFOHLENER_KURSABSCHNITT { get; set; }
		public DateTime? BAMF_EINSTUFUNG_TESTDATUM { get; set; }
		public String BAMF_EINSTUFUNGSTEST_VERZICHTBAR { get; set; }
		public String BAMF_EINSTUFUNGSTEST_ZENTRAL { get; set; }
		public String BAMF_KBTYP { get; set; }
		public String BAMF_PASSNUMMER { get; set; }
		public String BAMF_SCHREIBKUNDIGKEIT { get; set; }
		public String BAMF_SONST { get; set; }
		public String BAMF_SPRACHE { get; set; }
		public String BAMF_STAAT_CODE { get; set; }
		public String BAMF_STAAT_CODE2 { get; set; }
		public String BAMF_TESTERGEBNIS { get; set; }
		public String BAMF_TESTTRAEGER { get; set; }
		public String BAMF_TNTYP { get; set; }
		public String BUNDESLAND { get; set; }
		public String BUNDESLAND2 { get; set; }
		public String CAREOF { get; set; }
		public DateTime? EINDATUM { get; set; }
		public String ERMGRUPPE { get; set; }
		public DateTime? ERMGRUPPE_BIS { get; set; }
		public DateTime? ERMGRUPPE_VON { get; set; }
		public String F_FAX { get; set; }
		public String F_KENNUNG { get; set; }
		public String F_TELEFON { get; set; }
		public String F_ZUSATZ { get; set; }
		/// <summary>
		/// The FELD columns are declared in alphabetical order (FELD1, FELD10, FELD11 and so on),
		/// but their types follow the number: 1–10 and 19–20 are strings, 11–14 dates, 15–16
		/// decimals and 17–18 Int16.
		/// </summary>
		public String FELD1 { get; set; }
		public String FELD10 { get; set; }
		public DateTime? FELD11 { get; set; }
		public DateTime? FELD12 { get; set; }
		public DateTime? FELD13 { get; set; }
		public DateTime? FELD14 { get; set; }
		public Decimal? FELD15 { get; set; }
		public Decimal? FELD16 { get; set; }
		public Int16? FELD17 { get; set; }
		public Int16? FELD18 { get; set; }
		public String FELD19 { get; set; }
		public String FELD2 { get; set; }
		public String FELD20 { get; set; }
		public String FELD3 { get; set; }
		public String FELD4 { get; set; }
		public String FELD5 { get; set; }
		public String FELD6 { get; set; }
		public String FELD7 { get; set; }
		public String FELD8 { get; set; }
		public String FELD9 { get; set; }
		public Int32? FIRMA_ID { get; set; }
		public String FUNKTION { get; set; }
		public String GEBURTSLAND { get; set; }
		public String GEBURTSORT { get; set; }
		public String GESCHLECHT2 { get; set; }
		public String KENNUNG { get; set; }
		public String KOSTENSTELLE { get; set; }
		public String KST { get; set; }
		public String KT { get; set; }
		public String NAME2 { get; set; }
		public String NR { get; set; }
		public String ORT2 { get; set; }
		public String PLZ2 { get; set; }
		public String PNR { get; set; }
		public String REGION { get; set; }
		/// <summary>
		/// ROWID carries no Required attribute here, yet as a non-nullable Guid the property always
		/// holds some value.
		/// </summary>
		public Guid ROWID { get; set; }
		public String SPERRE { get; set; }
		public String STAATSANGEHOERIGKEIT { get; set; }
		public String STRASSE2 { get; set; }
		public String VHSCLOUD_LOGIN { get; set; }
		public String VORNAME2 { get; set; }
		public String ZUSATZ { get; set; }

	}

	/// <summary>
	/// Inherits every TEILNEHMER_DATA column, including Id and NR, which ToString below relies on.
	/// </summary>
	public class TEILNEHMER : TEILNEHMER_DATA, IPerson
	{
		public Int32? ADR_ADRESSEN_ID { get; set; }
		public Int32? ADR_HAUPTKONTO { get; set; }
		/// <summary>
		/// Nullable, unlike the inherited ROWID, so a row may have no ADR_ROWID.
		/// </summary>
		public Guid? ADR_ROWID { get; set; }
		public String ADRZUSATZ { get; set; }
		/// <summary>
		/// ALT and ALTERSGRUPPE are Int16, so each is limited to -32768 through 32767.
		/// </summary>
		public Int16? ALT { get; set; }
		public Int16? ALTERSGRUPPE { get; set; }
		public String ANREDE { get; set; }
		/// <summary>
		/// Bank columns come in pairs: BANK/BANK2, BIC/BIC2, BLZ/BLZ2, IBAN/IBAN2, KTONR/KTONR2 and
		/// the KTOIN_ names. BANK1_OK and BANK2_OK are separate string flags.
		/// </summary>
		public String BANK { get; set; }
		public String BANK1_OK { get; set; }
		public String BANK2 { get; set; }
		public String BANK2_OK { get; set; }
		public String BIC { get; set; }
		public String BIC2 { get; set; }
		public String BLZ { get; set; }
		public String BLZ2 { get; set; }
		public String EMAIL { get; set; }
		public String FAX { get; set; }
		public DateTime? GEBDAT { get; set; }
		/// <summary>
		/// As a nullable bool it has three distinct stored states: null, true and false.
		/// </summary>
		public Boolean? GELOESCHT { get; set; }
		public DateTime? GELOESCHT_AM { get; set; }
		public String GESCHLECHT { get; set; }
		public String HANDY { get; set; }
		public String IBAN { get; set; }
		public String IBAN2 { get; set; }
		public String KTOIN_NAME { get; set; }
		public String KTOIN_NAME2 { get; set; }
		public String KTOIN_VORNAME { get; set; }
		public String KTOIN_VORNAME2 { get; set; }
		public String KTONR { get; set; }
		public String KTONR2 { get; set; }
		public String LAND { get; set; }
		public DateTime? MODIFIEDDATE { get; set; }
		public String NAME { get; set; }
		public String ORT { get; set; }
		public String PLZ { get; set; }
		public String POSTFACH { get; set; }
		public String PPLZ { get; set; }
		public String STRASSE { get; set; }
		public String TELEFON { get; set; }
		public String TELEFON2 { get; set; }
		public String TITEL { get; set; }
		public String VORNAME { get; set; }


		/// <summary>
		/// Labels the row by VORNAME and NAME. It uses NR as the identifier and falls back to Id
		/// when NR is null, empty or whitespace.
		/// </summary>
		public override string ToString()
		{
			// For example, VORNAME "X", NAME "Y" and NR "42" give "X Y (Nr.:42)"; with NR "  " and
			// Id 7 the result is "X Y (Id:7)". A null VORNAME or NAME becomes empty text, so a
			// null VORNAME yields " Y (Id:7)" with a leading space.
			if (!string.IsNullOrWhiteSpace(NR))
				return $"{VORNAME} {NAME} (Nr.:{NR})";
			return $"{VORNAME} {NAME} (Id:{Id})";
		}

	}

}
