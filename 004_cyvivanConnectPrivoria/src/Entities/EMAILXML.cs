/*
 * Maps eight OrmLite tables: the wide EMAILXML row and seven classes that carry integer link
 * columns. Five of them have EMAILID, EMAILXMLHOTEL has EMAILKURSID, and EMAILXMLWEITERE has both
 * EMAILKURSID and EMAILSTAMMID. No class declares [References], so these links exist only in the
 * stored values and in the queries that match on them. All eight keys are [Required][PrimaryKey]
 * ints without AutoIncrement or Sequence, so a caller must assign a unique ID before each insert.
 * EMAILXML and EMAILXMLHOTEL satisfy IHasModifiedDate through their public BEARBEITER and
 * BEARBDATUM properties.
 */
using System;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.DesignPatterns.Model;
using ServiceStack.FluentValidation;
using ServiceStack.FluentValidation.Results;
using ServiceStack.Model;
using ServiceStack.OrmLite;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.Text;
using ServiceStack.Validation;
using ServiceStack.ServiceModel;

namespace cyvivan.Connect.Privoria.Entities
{
    // E-Mail-Anmeldung
    public class EMAILXML : IHasModifiedDate
    {
        /// <summary>
        /// [Required] makes OrmLite create the column as NOT NULL. [PrimaryKey] makes ID the key
        /// used by ById lookups and updates. Because nothing generates the value, inserting an ID
        /// that already exists is rejected by the key constraint.
        /// </summary>
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        public string TYP { get; set; }
        public string NAME { get; set; }
        public string VORNAME { get; set; }
        public string STRASSE { get; set; }
        public string ORT { get; set; }
        public string GESCHLECHT { get; set; }
        public string BERUF { get; set; }
        /// <summary>
        /// GEBDATUM (nullable date) and GEBJAHR (string) are independent columns, and the class
        /// derives neither one from the other.
        /// </summary>
        public DateTime? GEBDATUM { get; set; }
        public string GEBJAHR { get; set; }
        public int? TNR { get; set; }
        /// <summary>
        /// STATUS is an int? here, while EMAILXMLKURSE.STATUS is a string, so values cannot be
        /// assigned between the two without a conversion.
        /// </summary>
        public int? STATUS { get; set; }
        public string NAME_TITEL { get; set; }
        public string WBLOGIN { get; set; }
        public string ZUSATZ { get; set; }
        public string ZUSATZ2 { get; set; }
        public string ZUSATZ3 { get; set; }
        public string BIC { get; set; }
        public string IBAN { get; set; }
        /// <summary>
        /// KONTONR and BLZ are strings, so leading zeros survive storage, which would not happen
        /// with a numeric type.
        /// </summary>
        public string KONTONR { get; set; }
        public string BLZ { get; set; }
        public string BANKBEZ { get; set; }
        public string KONTOINH { get; set; }
        public string KEINEBANKVERBINDUNG { get; set; }
        /// <summary>
        /// This is a string, not a bool, so the class accepts whatever text callers use without
        /// checking it.
        /// </summary>
        public string NEWSL_ERLAUBT { get; set; }
        public string NEWSL_BEMERK { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        public string EWAHL { get; set; }
        public string ALTERSKLASSE { get; set; }
        /// <summary>
        /// RECHADR1 to RECHADR6 are six separate columns, and adding a seventh line needs both a
        /// new property and a new column.
        /// </summary>
        public string RECHADR1 { get; set; }
        public string RECHADR2 { get; set; }
        public string RECHADR3 { get; set; }
        public string RECHADR4 { get; set; }
        public string RECHADR5 { get; set; }
        public string RECHADR6 { get; set; }
        public int? ERM_GRUND { get; set; }
        /// <summary>
        /// ERM_PROZ is an int?, so a fractional value such as 7.5 cannot be stored and would have
        /// to be rounded or truncated first.
        /// </summary>
        public int? ERM_PROZ { get; set; }
        public string BEMERKUNG { get; set; }
        public string STATUSINFO { get; set; }
        public DateTime? EINGELESEN { get; set; }
        public string STAATSANG { get; set; }
        public string MITGLIEDNR { get; set; }
        public string AUSWEISNR { get; set; }
        public DateTime? AUSWEISDAT { get; set; }
        public string ARBAMTNR { get; set; }
        public string SESSIONID { get; set; }
        public int? SESSIONTIME { get; set; }
        public string GEBURTSORT { get; set; }
        public string INBEARB { get; set; }
        public string NATION { get; set; }
        public string SONDERWESSEN { get; set; }
        public string AUSBILDUNG { get; set; }
        public string SCHULABSCH { get; set; }
        public string STUDIUM { get; set; }
        public string ARBEIT { get; set; }
        public string BUNDESLAND { get; set; }
        public string PERS_NR { get; set; }
        /// <summary>
        /// KRIT1 to KRIT16 are sixteen separate string columns with no indexer, so code must
        /// address each one by its property name.
        /// </summary>
        public string KRIT1 { get; set; }
        public string KRIT2 { get; set; }
        public string KRIT3 { get; set; }
        public string KRIT4 { get; set; }
        public string KRIT5 { get; set; }
        public string KRIT6 { get; set; }
        public string KRIT7 { get; set; }
        public string KRIT8 { get; set; }
        public string KRIT9 { get; set; }
        public string KRIT10 { get; set; }
        public string KRIT11 { get; set; }
        public string KRIT12 { get; set; }
        public string KRIT13 { get; set; }
        public string KRIT14 { get; set; }
        public string KRIT15 { get; set; }
        public string KRIT16 { get; set; }
        public DateTime? LAST_ERTEILT { get; set; }
        public string ERZIEHUNGSBERNAME { get; set; }
        public string ERZIEHUNGSBERVORNAME { get; set; }
        public int? ERZIEHUNGSBERTNR { get; set; }
        public string ABTEILUNG { get; set; }
        public string ORGAEINH { get; set; }
        public DateTime? MANDATAM { get; set; }
        public string SOZARBEITGEBER { get; set; }
        public string ZUGEORDNET_MANUELL { get; set; }
        public int? KESSEL_GUID { get; set; }
        public string KESSEL_LMS_OK { get; set; }
        public string MARK_BENUTZER { get; set; }
        public string SVNR { get; set; }
        public int? KOMMPRIO { get; set; }
        /// <summary>
        /// SPENDENBETRAG and the EPAY_ amounts are double?, while EPAYMENT uses decimal?. Moving a
        /// value between them needs an explicit cast. That cast throws OverflowException for NaN or
        /// for magnitudes beyond decimal's range.
        /// </summary>
        public double? SPENDENBETRAG { get; set; }
        public int? ORT_GEPRUEFT { get; set; }
        public string ANM_QUELLE { get; set; }
        public string HOMEOFFICE { get; set; }
        public string SOZPOSITION { get; set; }
        public string PAYONLINE { get; set; }
        /// <summary>
        /// The EPAY_ columns match EPAYMENT's payonline to payerid fields by name. EPAYMENT adds
        /// zubuchen, payment_complete, authorizationID, captures, payed and authorizationTime,
        /// which have no column here. EPAY_TID_MERCHANT has no counterpart there.
        /// </summary>
        public string EPAY_TID { get; set; }
        public string EPAY_TYPE { get; set; }
        public double? EPAY_AMOUNT { get; set; }
        public string EPAY_INSTITUTION { get; set; }
        public string EPAY_EXPIRY { get; set; }
        public string EPAY_CARDHOLDER { get; set; }
        public string EPAY_BLZ { get; set; }
        public string EPAY_BANK { get; set; }
        public string EPAY_BIC { get; set; }
        public string EPAY_IBAN { get; set; }
        public string EPAY_KONTOINHABER { get; set; }
        public string EPAY_KONTONR { get; set; }
        public DateTime? EPAY_ORDERTIME { get; set; }
        public string EPAY_PAYERID { get; set; }
        public double? EPAY_FEEAMOUNT { get; set; }
        public string EPAY_STATE { get; set; }
        public string EPAY_PENDINGREASON { get; set; }
        public string EPAY_TID_MERCHANT { get; set; }
    }

    // E-Mail Anmeldung -> Anhänge wie Ausweiskopie
    public class EMAILXMLATTACH
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        /// <summary>
        /// EMAILID is nullable and has no declared foreign key, so a row with a null EMAILID or an
        /// unmatched EMAILID is stored without complaint.
        /// </summary>
        public int? EMAILID { get; set; }
        public string FILENAME { get; set; }
        public string TYP { get; set; }
        public string CONTENT { get; set; }
        public string BESCHREIBUNG { get; set; }
        public string NACHWEIS { get; set; }
    }

    // E-Mail-Anmeldung für Hotel
    public class EMAILXMLHOTEL : IHasModifiedDate
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        public string UEBERNACHTUNG_JN { get; set; }
        public string ZIMMERART { get; set; }
        /// <summary>
        /// ZIMMERGEBUEHR and ESSENGEBUEHR are double?, so the same exactness limits as for the
        /// other double amounts apply.
        /// </summary>
        public double? ZIMMERGEBUEHR { get; set; }
        public string DZ_STATT_EZ_OK { get; set; }
        public string DZ_MIT { get; set; }
        public string SW_ZIMMER { get; set; }
        public string ESSEN_JN { get; set; }
        public string KEIN_FRUEHSTUECK { get; set; }
        public string KEIN_ABENDESSEN { get; set; }
        public string SW_ESSEN { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        /// <summary>
        /// EMAILKURSID is a plain nullable int with no [References], unlike the EMAILID column used
        /// by the sibling classes.
        /// </summary>
        public int? EMAILKURSID { get; set; }
        public string KEINE_WEITERGABE_NAME { get; set; }
        public double? ESSENGEBUEHR { get; set; }
    }

    // Kennzeichen zur E-Mail-Anmeldung
    public class EMAILXMLKENNZ
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        public int? EMAILID { get; set; }
        /// <summary>
        /// KENNZ is an int? here, but KENNZ_AD.KENNZ is a non-null Int16. Copying a value across
        /// needs a null check and a narrowing cast, and the cast is unchecked by default, so for
        /// example 40000 wraps around.
        /// </summary>
        public int? KENNZ { get; set; }
        public string KENNZTEXT { get; set; }
    }

    // Kommunikation zur E-Mail-Anmeldung
    public class EMAILXMLKOMM
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        public int? EMAILID { get; set; }
        public string KOMMART { get; set; }
        public string KOMMBEZ { get; set; }
        public string KOMMWERT { get; set; }
    }

    // Kurse zur E-Mail-Anmeldung
    public class EMAILXMLKURSE
    {
        /// <summary>
        /// The explicit parameterless constructor does the same as the compiler default. OrmLite
        /// needs a parameterless constructor to build instances from rows, so it must remain if
        /// other constructors are added.
        /// </summary>
        public EMAILXMLKURSE()
        {
        }

        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        public int? EMAILID { get; set; }
        public string KURSNUMMER { get; set; }
        /// <summary>
        /// STATUS is a string here, whereas EMAILXML.STATUS is an int?.
        /// </summary>
        public string STATUS { get; set; }
        public string ZAHLART { get; set; }
        /// <summary>
        /// KURSGEBUEHR and ABW_KURSGEB are stored side by side, and the class computes or chooses
        /// neither of them.
        /// </summary>
        public double? KURSGEBUEHR { get; set; }
        public double? ABW_KURSGEB { get; set; }
        /// <summary>
        /// The ABW_ columns repeat fields that EMAILXML also has (for example KONTONR, BLZ,
        /// BANKBEZ, KONTOINH, TNR, BIC, IBAN, MANDATAM), but on the course row. Nothing in this
        /// class copies values between the two sets.
        /// </summary>
        public string ABW_KONTONR { get; set; }
        public string ABW_BLZ { get; set; }
        public string ABW_BANKBEZ { get; set; }
        public string ABW_KONTOINH { get; set; }
        public int? ABW_TNR { get; set; }
        public int? ANZAHL { get; set; }
        public int? BELEGID { get; set; }
        /// <summary>
        /// BELEGHISTORIE1 to BELEGHISTORIE6 are six fixed string columns, and EMAILXMLWEITERE
        /// declares the same six.
        /// </summary>
        public string BELEGHISTORIE1 { get; set; }
        public string BELEGHISTORIE2 { get; set; }
        public string BELEGHISTORIE3 { get; set; }
        public string BELEGHISTORIE4 { get; set; }
        public string BELEGHISTORIE5 { get; set; }
        public string BELEGHISTORIE6 { get; set; }
        public string INBEARB { get; set; }
        public int? ZAHLPLAN { get; set; }
        public string GUTHABENVERWENDEN { get; set; }
        public string ABW_BIC { get; set; }
        public string ABW_IBAN { get; set; }
        public string ABW_STRASSE { get; set; }
        public string ABW_PLZ { get; set; }
        public string ABW_ORT { get; set; }
        public string ABW_EMAIL { get; set; }
        public DateTime? ABW_MANDATAM { get; set; }
        public string ABW_NAME { get; set; }
        public string ABW_VORNAME { get; set; }
        public string ABW_TELEFON { get; set; }
        public int? BERATUNG_TAG_ID { get; set; }
        public string GUTSCHEIN_EMPFAENGER { get; set; }
        public string IS_GUTSCHEIN { get; set; }
        /// <summary>
        /// GUTSCHEIN_ID has the same int type as GUTSCHEINE.id, but no [References] attribute ties
        /// the two together.
        /// </summary>
        public int? GUTSCHEIN_ID { get; set; }
        public string ABW_TITEL { get; set; }
        public string ABW_GESCHLECHT { get; set; }
        public string ANMELDEART { get; set; }
        public int? GRILLH_ANZ_ERW { get; set; }
        public int? GRILLH_ANZ_KINDER { get; set; }
        /// <summary>
        /// ABW_GEBDAT is a DateTime?, so leaving it null stores NULL rather than a default date.
        /// </summary>
        public DateTime? ABW_GEBDAT { get; set; }
    }

    // weitere Werbung zur E-Mail-Anmeldung
    public class EMAILXMLKWERB
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        /// <summary>
        /// EMAILID carries no declared relation, as in the other EMAILID classes.
        /// </summary>
        public int? EMAILID { get; set; }
        public string KWERBUNGTYP { get; set; }
        public string KWERBUNGWERT { get; set; }
        public string KWERBUNGBEMERKUNG { get; set; }
    }

    // weitere Beteiligte zur E-Mail-Anmeldung
    public class EMAILXMLWEITERE
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        public int? EMAILKURSID { get; set; }
        /// <summary>
        /// This class uses EMAILKURSID and EMAILSTAMMID instead of EMAILID, and neither one
        /// declares a relation.
        /// </summary>
        public int? EMAILSTAMMID { get; set; }
        public string TYP { get; set; }
        /// <summary>
        /// KURSGEBUEHR, BELEGID, BELEGHISTORIE1 to 6, ZAHLPLAN and GUTHABENVERWENDEN match
        /// EMAILXMLKURSE in name and type, so a change to one class's column type should be checked
        /// against the other.
        /// </summary>
        public double? KURSGEBUEHR { get; set; }
        public int? BELEGID { get; set; }
        public string BELEGHISTORIE1 { get; set; }
        public string BELEGHISTORIE2 { get; set; }
        public string BELEGHISTORIE3 { get; set; }
        public string BELEGHISTORIE4 { get; set; }
        public string BELEGHISTORIE5 { get; set; }
        public string BELEGHISTORIE6 { get; set; }
        public int? ZAHLPLAN { get; set; }
        public string GUTHABENVERWENDEN { get; set; }
    }
}
