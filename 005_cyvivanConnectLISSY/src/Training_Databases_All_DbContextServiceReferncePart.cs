/*
 * Declares ServiceStack OrmLite row classes for tables in the dbo schema, with one public property
 * per column, which OrmLite reads and writes by reflection. There are no methods here. Each class
 * is passed as the type argument to OrmLite calls on an open connection, and the property name, or
 * its Alias, becomes the column name in the generated SQL. Most classes expose their key as Id
 * through IHasId, with Alias pointing it at the real key column. FIRMA and INSTITUT extend a _DATA
 * base class with extra columns, and KAT2 extends KAT while mapping to the same KAT table. Integer
 * columns shared between classes, such as SID or KURS_ID, carry no declared reference, so OrmLite
 * treats them as plain values.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using System;
using System.Linq.Expressions;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// Schema makes OrmLite qualify the table as dbo.FIRMA_DATA in its SQL. With no class-level
    /// Alias, the table name is the class name, so renaming the class changes the table it targets.
    /// </summary>
    [Schema("dbo")]
    public class FIRMA_DATA : ServiceStack.Model.IHasId<int>
    {
        /// <summary>
        /// Alias maps the Id property onto the FIRMA_ID column, so OrmLite lookups by Id and the
        /// IHasId&lt;int&gt; contract both address FIRMA_ID. Required marks the column non-nullable
        /// in any schema OrmLite creates, which an int already is.
        /// </summary>
        [ServiceStack.DataAnnotations.Alias("FIRMA_ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        /// <summary>
        /// Properties without Alias map to a column of exactly the same name, so renaming one
        /// breaks its mapping. Strings and Nullable&lt;&gt; properties can carry NULL to and from
        /// their column.
        /// </summary>
        public string AKTIV { get; set; }

        public string AKTIV_GRUND { get; set; }

        public string ART { get; set; }

        /// <summary>
        /// Änderung: [NC int 4 -> string] am 21.05.2015 14:23:31
        /// </summary>
        public string ASPERRE { get; set; }

        public string BAMF_KURSORTIDENTIFIKATION { get; set; }

        /// <summary>
        /// The FELD columns are typed by number: 1 to 10 and 19 to 20 are strings, 11 to 14 are
        /// dates, 15 and 16 are decimals, and 17 and 18 are shorts. INSTITUT_DATA and KURS repeat
        /// the same layout, so values can be copied between them field by field without conversion.
        /// </summary>
        public string FELD1 { get; set; }

        public string FELD10 { get; set; }

        public System.Nullable<System.DateTime> FELD11 { get; set; }

        public System.Nullable<System.DateTime> FELD12 { get; set; }

        public System.Nullable<System.DateTime> FELD13 { get; set; }

        public System.Nullable<System.DateTime> FELD14 { get; set; }

        public System.Nullable<decimal> FELD15 { get; set; }

        public System.Nullable<decimal> FELD16 { get; set; }

        public System.Nullable<short> FELD17 { get; set; }

        public System.Nullable<short> FELD18 { get; set; }

        public string FELD19 { get; set; }

        public string FELD2 { get; set; }

        public string FELD20 { get; set; }

        public string FELD3 { get; set; }

        public string FELD4 { get; set; }

        public string FELD5 { get; set; }

        public string FELD6 { get; set; }

        public string FELD7 { get; set; }

        public string FELD8 { get; set; }

        public string FELD9 { get; set; }

        public string FNR { get; set; }

        /// <summary>
        /// Änderung: [NC int 4 -> string] am 21.05.2015 14:23:31
        /// </summary>
        public string GESCHLECHT2 { get; set; }

        public string KENNUNG { get; set; }

        public string KST { get; set; }

        public string KT { get; set; }

        public string LEITWEG_ID_KOSIT { get; set; }

        public string NAME2 { get; set; }

        public string ORT2 { get; set; }

        public string PLZ2 { get; set; }

        public string REGION { get; set; }

        /// <summary>
        /// Änderung: [NC int 4 -> string] am 21.05.2015 14:23:31
        /// </summary>
        public string SPERRE { get; set; }

        public string STRASSE2 { get; set; }

        public string TYP { get; set; }

        public string VORNAME2 { get; set; }

        public string ZUSATZ { get; set; }

        /// <summary>
        /// ROWID is a non-nullable Guid, so every insert writes a value for it. Nothing in this
        /// class generates one, so the caller sets it before saving.
        /// </summary>
        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }
    }

    /// <summary>
    /// Inherits every FIRMA_DATA property, and OrmLite maps inherited public properties too, so
    /// FIRMA reads and writes all base columns plus its own. With no Alias of its own, it targets a
    /// source named FIRMA rather than FIRMA_DATA. Both classes key on FIRMA_ID through the
    /// inherited Id.
    /// </summary>
    public class FIRMA : FIRMA_DATA
    {
        /// <summary>
        /// Columns from here on exist only on FIRMA. A query typed as FIRMA_DATA neither selects
        /// nor writes them.
        /// </summary>
        public System.Nullable<int> ADR_ADRESSEN_ID { get; set; }

        public System.Nullable<int> ADR_HAUPTKONTO { get; set; }

        public System.Nullable<System.Guid> ADR_ROWID { get; set; }

        public string ADRZUSATZ { get; set; }

        public string BANK { get; set; }

        public string BANK1_OK { get; set; }

        public string BANK2 { get; set; }

        public string BANK2_OK { get; set; }

        public string BIC { get; set; }

        public string BIC2 { get; set; }

        public string BLZ { get; set; }

        public string BLZ2 { get; set; }

        public string EMAIL { get; set; }

        public string FAX { get; set; }

        public string FIRMA1 { get; set; }

        public string FIRMA2 { get; set; }

        /// <summary>
        /// A nullable bool gives three states: true, false and NULL. A test such as GELOESCHT ==
        /// true treats NULL the same as false.
        /// </summary>
        public System.Nullable<bool> GELOESCHT { get; set; }

        public System.Nullable<System.DateTime> GELOESCHT_AM { get; set; }

        /// <summary>
        /// GEO_LAT and GEO_LONG are single-precision floats, unlike the decimal columns elsewhere
        /// in this file, so they keep only about seven significant digits.
        /// </summary>
        public System.Nullable<float> GEO_LAT { get; set; }

        public System.Nullable<float> GEO_LONG { get; set; }

        public string HANDY { get; set; }

        public string IBAN { get; set; }

        public string IBAN2 { get; set; }

        public string KTOIN_NAME { get; set; }

        public string KTOIN_NAME2 { get; set; }

        public string KTOIN_VORNAME { get; set; }

        public string KTOIN_VORNAME2 { get; set; }

        public string KTONR { get; set; }

        public string KTONR2 { get; set; }

        public string LAND { get; set; }

        public string ORT { get; set; }

        public string PLZ { get; set; }

        public string POSTFACH { get; set; }

        public string PPLZ { get; set; }

        public string STRASSE { get; set; }

        public string TELEFON { get; set; }

        public string TELEFON2 { get; set; }

    }

    [Schema("dbo")]
    public class HISTORIE : ServiceStack.Model.IHasId<int>
    {
        [ServiceStack.DataAnnotations.Alias("ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        /// <summary>
        /// SID is required, but no References attribute ties it to another class. OrmLite therefore
        /// neither joins on it nor creates a foreign key for it.
        /// </summary>
        [ServiceStack.DataAnnotations.Required]
        public int SID { get; set; }

        public System.Nullable<System.DateTime> DATUM { get; set; }

        public string TYP { get; set; }

        public string TITEL { get; set; }

        public string TEXT { get; set; }

        /// <summary>
        /// ART is an int? here, while FIRMA_DATA and KONTAKT declare ART as a string. Code that
        /// handles the column across these classes must treat the types separately.
        /// </summary>
        public System.Nullable<int> ART { get; set; }
    }

    [Schema("dbo")]
    public class INHALT : ServiceStack.Model.IHasId<int>
    {
        [ServiceStack.DataAnnotations.Alias("ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        /// <summary>
        /// SID is required here as in HISTORIE, so an insert always writes an integer for it.
        /// Without a declared reference, the value need not match any other row.
        /// </summary>
        [ServiceStack.DataAnnotations.Required]
        public int SID { get; set; }

        public string VALUE { get; set; }

        public string VALUE2 { get; set; }

        public string VALUEPLAIN { get; set; }

        public System.Nullable<int> LID { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }
    }

    /// <summary>
    /// Follows the FIRMA_DATA pattern: the key column INST_ID sits behind Id, and INSTITUT extends
    /// this class with further columns.
    /// </summary>
    [Schema("dbo")]
    public class INSTITUT_DATA : ServiceStack.Model.IHasId<int>
    {
        [ServiceStack.DataAnnotations.Alias("INST_ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        public string AKTIV { get; set; }

        public string AKTIV_GRUND { get; set; }

        public string BAMF { get; set; }

        public string DEUFOEV { get; set; }

        public string FELD1 { get; set; }

        public string FELD10 { get; set; }

        public System.Nullable<System.DateTime> FELD11 { get; set; }

        public System.Nullable<System.DateTime> FELD12 { get; set; }

        public System.Nullable<System.DateTime> FELD13 { get; set; }

        public System.Nullable<System.DateTime> FELD14 { get; set; }

        public System.Nullable<decimal> FELD15 { get; set; }

        public System.Nullable<decimal> FELD16 { get; set; }

        public System.Nullable<short> FELD17 { get; set; }

        public System.Nullable<short> FELD18 { get; set; }

        public string FELD19 { get; set; }

        public string FELD2 { get; set; }

        public string FELD20 { get; set; }

        public string FELD3 { get; set; }

        public string FELD4 { get; set; }

        public string FELD5 { get; set; }

        public string FELD6 { get; set; }

        public string FELD7 { get; set; }

        public string FELD8 { get; set; }

        public string FELD9 { get; set; }

        public string GLID { get; set; }

        public string INST_EMAIL { get; set; }

        public string INST_FAX { get; set; }

        public string INST_REGION { get; set; }

        public string INST_STD { get; set; }

        public string INST_TEL { get; set; }

        public System.Nullable<int> INST_UE { get; set; }

        public string INST_VNR { get; set; }

        /// <summary>
        /// Unlike most ROWID properties here, this one has no Required attribute. As a non-nullable
        /// Guid, it still cannot carry NULL, and OrmLite treats it as non-nullable.
        /// </summary>
        public System.Guid ROWID { get; set; }

        public string USTNR { get; set; }

    }

    /// <summary>
    /// Like FIRMA, this maps its own source named INSTITUT and inherits every INSTITUT_DATA column,
    /// keyed on INST_ID through Id.
    /// </summary>
    public class INSTITUT : INSTITUT_DATA
    {
        public System.Nullable<int> ADR_ADRESSEN_ID { get; set; }

        public System.Nullable<int> ADR_HAUPTKONTO { get; set; }

        public System.Nullable<System.Guid> ADR_ROWID { get; set; }

        /// <summary>
        /// BANK, BANK1 and INST_BANK1, and likewise KTONR, KTONR1 and INST_KTONR1, are distinct
        /// columns. Each is written only through its own property, and nothing here copies one into
        /// another.
        /// </summary>
        public string BANK { get; set; }

        public string BANK1 { get; set; }

        public string BANK1_OK { get; set; }

        public string BANK2 { get; set; }

        public string BANK2_OK { get; set; }

        public string BIC { get; set; }

        public string BIC2 { get; set; }

        public string BLZ { get; set; }

        public string BLZ1 { get; set; }

        public string BLZ2 { get; set; }

        public string EMAIL { get; set; }

        public string FAX { get; set; }

        public string HANDY { get; set; }

        public string IBAN { get; set; }

        public string IBAN2 { get; set; }

        public string INST_BANK1 { get; set; }

        public string INST_BANK2 { get; set; }

        public string INST_BLZ1 { get; set; }

        public string INST_BLZ2 { get; set; }

        public string INST_KTOIN1 { get; set; }

        public string INST_KTOIN2 { get; set; }

        public string INST_KTONR1 { get; set; }

        public string INST_KTONR2 { get; set; }

        public string INST_LAND { get; set; }

        public string INST_NAME1 { get; set; }

        public string INST_NAME2 { get; set; }

        public string INST_NAME3 { get; set; }

        public string INST_ORT { get; set; }

        public string INST_PLZO { get; set; }

        public string INST_PLZP { get; set; }

        public string INST_POSTFACH { get; set; }

        public string INST_STRASSE { get; set; }

        public string KTOIN_NAME { get; set; }

        public string KTOIN_NAME2 { get; set; }

        public string KTOIN_VORNAME { get; set; }

        public string KTOIN_VORNAME2 { get; set; }

        public string KTOIN1 { get; set; }

        public string KTOIN2 { get; set; }

        public string KTONR { get; set; }

        public string KTONR1 { get; set; }

        public string KTONR2 { get; set; }

        public string TELEFON { get; set; }

        public string TELEFON2 { get; set; }

    }

    [Schema("dbo")]
    public class KALEINTRAG : ServiceStack.Model.IHasId<int>
    {
        [ServiceStack.DataAnnotations.Alias("ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        /// <summary>
        /// KALENDER is a required string of the same type as KALENDER's string key, which is stored
        /// in KALNAME. No constraint links them, so a value here need not match any KALENDER row.
        /// </summary>
        [ServiceStack.DataAnnotations.Required]
        public string KALENDER { get; set; }

        /// <summary>
        /// START and END are both nullable, and nothing here checks that START precedes END. END is
        /// an SQL keyword and works as a column name only because OrmLite quotes identifiers; raw
        /// SQL must quote it too.
        /// </summary>
        public System.Nullable<System.DateTime> START { get; set; }

        public System.Nullable<System.DateTime> END { get; set; }

        public System.Nullable<short> DBK { get; set; }

        /// <summary>
        /// Änderung: [MException -> string] am 15.12.2014 16:24:53
        /// </summary>
        public string INFO { get; set; }

        public System.Nullable<int> INTERNAL { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }
    }

    /// <summary>
    /// Implements IHasId&lt;string&gt;, so lookups by id take the text key stored in KALNAME rather
    /// than an integer.
    /// </summary>
    [Schema("dbo")]
    public class KALENDER : ServiceStack.Model.IHasId<string>
    {
        [ServiceStack.DataAnnotations.Alias("KALNAME"), ServiceStack.DataAnnotations.Required]
        public string Id { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }
    }

    [Schema("dbo")]
    public class KAT : ServiceStack.Model.IHasId<int>
    {
        [ServiceStack.DataAnnotations.Alias("KAT_ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        /// <summary>
        /// MAIN_ID is a nullable int of the same type as Id, but no self-reference is declared. Any
        /// structure built from it is assembled by the calling code.
        /// </summary>
        public System.Nullable<int> MAIN_ID { get; set; }

        public string TITEL { get; set; }

        public string AKTIV { get; set; }

        /// <summary>
        /// ORDER and DELETE are SQL keywords used as column names. They work through OrmLite's
        /// identifier quoting, and hand-written SQL against this table must quote them as well.
        /// </summary>
        public System.Nullable<int> ORDER { get; set; }

        public string DELETE { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }

        /// <summary>
        /// The lowercase columns map by exact name like the others, because OrmLite's default
        /// naming keeps the property name's case.
        /// </summary>
        public string knr_von { get; set; }

        public string knr_bis { get; set; }

        public string knr_beginn { get; set; }

        public string beschreibung { get; set; }

        public string freigabe { get; set; }

        public string titel2 { get; set; }

        public string meta { get; set; }

        public string funktion { get; set; }

    }

    /// <summary>
    /// KAT.MSK vom Typ nvarchar(Max) als Ersatztabelle
    /// </summary>
    [Schema("dbo")]
    [Alias("KAT")]
    public class KAT2 : KAT
    {
        /// <summary>
        /// The class-level Alias points KAT2 at the KAT table. Selecting KAT2 therefore reads every
        /// KAT column plus MSK, while queries typed as KAT never select MSK. Saving either type
        /// writes to the same rows.
        /// </summary>
        public string MSK { get; set; }

    }

    [Schema("dbo")]
    public class KAT2OBJ : ServiceStack.Model.IHasId<int>
    {
        [ServiceStack.DataAnnotations.Alias("ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        /// <summary>
        /// KAT_ID and SID are both nullable here, unlike the required SID in HISTORIE and INHALT,
        /// so rows may exist with either value missing.
        /// </summary>
        public System.Nullable<int> KAT_ID { get; set; }

        public System.Nullable<int> SID { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }

        public string HAUPT { get; set; }
    }

    [Schema("dbo")]
    public class KBAS : ServiceStack.Model.IHasId<int>
    {
        [ServiceStack.DataAnnotations.Alias("KBAS_ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        public string KBAS_BEZ { get; set; }

        public string KBAS_SELECT { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }
    }

    [Schema("dbo")]
    public class KONTAKT : ServiceStack.Model.IHasId<int>
    {
        [ServiceStack.DataAnnotations.Alias("KONTAKT_ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        /// <summary>
        /// SID and LOG_ID are nullable ints with no declared reference. A row can be saved without
        /// either, and OrmLite loads no related rows through them.
        /// </summary>
        public System.Nullable<int> SID { get; set; }

        public System.Nullable<int> LOG_ID { get; set; }

        public System.Nullable<System.DateTime> DATUM { get; set; }

        public string NOTIZ { get; set; }

        public string ART { get; set; }

        public string ADRESSE { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }
    }

    [Schema("dbo")]
    public class KONTO : ServiceStack.Model.IHasId<int>
    {
        [ServiceStack.DataAnnotations.Alias("KONTO_ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        public string KONTO_TYP { get; set; }

        public string KONTO_AKT { get; set; }

        /// <summary>
        /// The five KONTO_SUMME columns are separate nullable decimals. Nothing here computes or
        /// checks one from the others, so any relation between them is kept by the code that writes
        /// them.
        /// </summary>
        public System.Nullable<decimal> KONTO_SUMMEGES { get; set; }

        public System.Nullable<decimal> KONTO_SUMMEABB { get; set; }

        public System.Nullable<decimal> KONTO_SUMMEUEB { get; set; }

        public System.Nullable<decimal> KONTO_SUMMEBAR { get; set; }

        public System.Nullable<decimal> KONTO_SUMMESCH { get; set; }

        public System.Nullable<System.DateTime> KONTO_VON { get; set; }

        public System.Nullable<System.DateTime> KONTO_BIS { get; set; }

        public System.Nullable<int> KONTO_NR { get; set; }

        public System.Nullable<int> KONTO_SEITE { get; set; }

        public string KONTO_BEM { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }
    }

    /// <summary>
    /// This class has no Id property and no IHasId, so OrmLite falls back to treating the first
    /// property, KONTT_ID, as the primary key. ById calls and updates then key on KONTT_ID alone.
    /// </summary>
    [Schema("dbo")]
    public class KONT_COLUMNS
    {
        [ServiceStack.DataAnnotations.Required]
        public int KONTT_ID { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public string KONTC_ID { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public string KONTC_ZFELD { get; set; }

        public string KONTC_TYP { get; set; }

        public string KONTC_QFELD { get; set; }

        public string KONTC_ZIELTYP { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }
    }

    /// <summary>
    /// The same fallback applies here: the first property, the nullable KONTT_ID, serves as the
    /// key, so rows are addressed by that value.
    /// </summary>
    [Schema("dbo")]
    public class KONT_TABLE
    {
        public System.Nullable<int> KONTT_ID { get; set; }

        public System.Nullable<int> MUSTER_ID { get; set; }

        public string KONTT_SCRIPT { get; set; }

        public string KONTT_PRESCRIPT { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }
    }

    [Schema("dbo")]
    public class KOSTEN : ServiceStack.Model.IHasId<int>
    {
        [ServiceStack.DataAnnotations.Alias("KOSTEN_ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        /// <summary>
        /// KBAS_ID is a plain int without Required, and KBAS exposes its int key as Id over
        /// KBAS_ID. The matching name and type are the only link, because no reference is declared.
        /// </summary>
        public int KBAS_ID { get; set; }

        public string KOSTEN_BEZ { get; set; }

        public string KOSTEN_TYP { get; set; }

        /// <summary>
        /// Price and tax are nullable decimals. C# arithmetic on them yields null whenever either
        /// operand is null, so callers default them before summing.
        /// </summary>
        public decimal? KOSTEN_PREIS { get; set; }

        public decimal? KOSTEN_MWST { get; set; }

        public string KOSTEN_STELLE { get; set; }

        public string KOSTEN_VOR { get; set; }

        public string KOSTEN_VORTYP { get; set; }

        public string KOSTEN_IMMER { get; set; }

        public string KOSTEN_NIE { get; set; }

        public string SK { get; set; }

        public string KST { get; set; }

        public string KT { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }

        public string KOSTEN_NEUTRAL { get; set; }

        public int? kosten_mwst_id { get; set; }

        public string kosten_aktiv { get; set; }
    }

    [Schema("dbo")]
    public class KOSTEN2ANMELD : ServiceStack.Model.IHasId<int>
    {
        /// <summary>
        /// Id maps to KOSTEN2ANMELD_ID. DOZENT2KURS_ID is required and must be set before insert,
        /// while KOSTEN_ID is a non-nullable int that is written even when left unset.
        /// </summary>
        [ServiceStack.DataAnnotations.Alias("KOSTEN2ANMELD_ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public int DOZENT2KURS_ID { get; set; }

        public int KOSTEN_ID { get; set; }

        public decimal? PREIS { get; set; }

        public decimal? MWST { get; set; }

        public System.Nullable<System.DateTime> DATUM { get; set; }

        public string STATUS { get; set; }

        public string INFO { get; set; }

        public string TYP { get; set; }

        /// <summary>
        /// LFD is int? here but double? in KOSTEN2KURS. Copying between the two needs an explicit
        /// conversion, and converting double to int drops any fraction.
        /// </summary>
        public int? LFD { get; set; }

        public string ZAHLUNGSPLAN { get; set; }

        public string ZAHLFORM { get; set; }

        public System.Nullable<System.DateTime> RDATUM { get; set; }

        public string NUMMER { get; set; }

        public System.Nullable<System.DateTime> SDATUM { get; set; }

        public decimal? ZUSATZ { get; set; }

        public string ZUGRUPPE { get; set; }

        /// <summary>
        /// FIRMA_ID is nullable and matches the int key of FIRMA_DATA and FIRMA by name and type
        /// only.
        /// </summary>
        public int? FIRMA_ID { get; set; }

        public System.Nullable<System.DateTime> ADATUM { get; set; }

        public string STORNO { get; set; }

        public System.Nullable<System.DateTime> EDATUM { get; set; }

        public string GEBUCHT { get; set; }

        public string SK { get; set; }

        public string KST { get; set; }

        public string KT { get; set; }

        /// <summary>
        /// KBAS here is a decimal column, not the KBAS class or its integer key; only the name is
        /// shared.
        /// </summary>
        public decimal? KBAS { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }

        public string AUTO { get; set; }

        public string FIBU_ID { get; set; }

        public System.Nullable<System.DateTime> EXPORT_DATUM { get; set; }

        public int? KONTO_ID { get; set; }

        public int? VERTRAG_ID { get; set; }

        public string KREDITOR { get; set; }

        public string VERTRAG { get; set; }
    }

    [Schema("dbo")]
    public class KOSTEN2KURS : ServiceStack.Model.IHasId<int>
    {
        [ServiceStack.DataAnnotations.Alias("KOSTEN2KURS_ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        /// <summary>
        /// KURS_ID is a required int of the same type as KURS's key, but no reference is declared,
        /// so OrmLite loads no KURS row through it.
        /// </summary>
        [ServiceStack.DataAnnotations.Required]
        public int KURS_ID { get; set; }

        public int? KOSTEN_ID { get; set; }

        public decimal? PREIS { get; set; }

        public decimal? MWST { get; set; }

        public System.Nullable<System.DateTime> DATUM { get; set; }

        public string STATUS { get; set; }

        public string INFO { get; set; }

        public string TYP { get; set; }

        public double? LFD { get; set; }

        public string ZAHLUNGSPLAN { get; set; }

        public decimal? KBAS { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }

        public string AUTO { get; set; }
    }

    [Schema("dbo")]
    public class KURS : ServiceStack.Model.IHasId<int>
    {
        /// <summary>
        /// Id maps to KURS_ID, the column that KOSTEN2KURS.KURS_ID matches by type.
        /// </summary>
        [ServiceStack.DataAnnotations.Alias("KURS_ID"), ServiceStack.DataAnnotations.Required]
        public int Id { get; set; }

        public int? VERSTATT_ID { get; set; }

        public int? VERRAUM_ID { get; set; }

        public string THEMA_O { get; set; }

        public string THEMA_U { get; set; }

        public string KNR { get; set; }

        public string PERIODE { get; set; }

        public string TITEL1 { get; set; }

        public string TITEL2 { get; set; }

        public string KURSORT { get; set; }

        /// <summary>
        /// GEBUEHR and UST are doubles, while the cost classes use decimal. Values moved between
        /// them pass through binary floating point and may not compare equal after conversion.
        /// </summary>
        public double? GEBUEHR { get; set; }

        /// <summary>
        /// BEGINN and ENDE each have two nullable DateTime columns, _D and _U, stored
        /// independently. Nothing here combines or checks them against each other.
        /// </summary>
        public System.Nullable<System.DateTime> BEGINN_D { get; set; }

        public System.Nullable<System.DateTime> BEGINN_U { get; set; }

        public System.Nullable<System.DateTime> ENDE_D { get; set; }

        public System.Nullable<System.DateTime> ENDE_U { get; set; }

        public int? TAGE { get; set; }

        public double? UST { get; set; }

        public string V_ART { get; set; }

        public string STATUS { get; set; }

        public string ZUSATZ { get; set; }

        /// <summary>
        /// The TN_ counts are short?, so values above 32767 cannot be stored. C# arithmetic on two
        /// of them promotes the result to int?, which must be cast back before assigning.
        /// </summary>
        public short? TN_MIN { get; set; }

        public short? TN_MAX { get; set; }

        public short? TN_PLAN { get; set; }

        public short? TN_IST { get; set; }

        public short? TN_WL { get; set; }

        public short? TN_INTERESSENT { get; set; }

        public string ANMELDEFORM { get; set; }

        public string KOSTENGRUPPE { get; set; }

        public string ERTRAGSGRUPPE { get; set; }

        public short? TN_GRPMAX { get; set; }

        public short? TN_GRPIST { get; set; }

        public System.Nullable<System.DateTime> FAELLIG_K { get; set; }

        public System.Nullable<System.DateTime> FAELLIG_E { get; set; }

        public string FAELLIG_K_REL { get; set; }

        public string FAELLIG_E_REL { get; set; }

        public string ZAHLUNGSPLAN_K { get; set; }

        public string ZAHLUNGSPLAN_E { get; set; }

        public string SPERRE_K { get; set; }

        public string SPERRE_E { get; set; }

        public decimal? GEP_GEB { get; set; }

        public decimal? GEP_HON { get; set; }

        public string FELD1 { get; set; }

        public string FELD2 { get; set; }

        public string FELD3 { get; set; }

        public string FELD4 { get; set; }

        public string FELD5 { get; set; }

        public string FELD6 { get; set; }

        public string FELD7 { get; set; }

        public string FELD8 { get; set; }

        public string FELD9 { get; set; }

        public string FELD10 { get; set; }

        public string KENNUNG { get; set; }

        public string HHSTELLE_E { get; set; }

        public string HHSTELLE_K { get; set; }

        public System.Nullable<System.DateTime> FELD11 { get; set; }

        public System.Nullable<System.DateTime> FELD12 { get; set; }

        public System.Nullable<System.DateTime> FELD13 { get; set; }

        public System.Nullable<System.DateTime> FELD14 { get; set; }

        public decimal? FELD15 { get; set; }

        public decimal? FELD16 { get; set; }

        public short? FELD17 { get; set; }

        public short? FELD18 { get; set; }

        public System.Nullable<System.DateTime> ANMELDESCHLUSS { get; set; }

        public string ZUG_KNR { get; set; }

        public string TEIL_INFO { get; set; }

        public string DOZ_INFO { get; set; }

        public string KURS_EURO { get; set; }

        public string FELD19 { get; set; }

        public string FELD20 { get; set; }

        public string MAX_SPERRE { get; set; }

        public string ARBGRUPPE { get; set; }

        public string KURS_INFO { get; set; }

        public string KST_K { get; set; }

        public string KT_K { get; set; }

        public string KST_E { get; set; }

        public string KT_E { get; set; }

        [ServiceStack.DataAnnotations.Required]
        public System.Guid ROWID { get; set; }

        public string FBLEITER { get; set; }

        /// <summary>
        /// kursid_ref and KursID_Kopie are nullable ints with no declared reference. Their mixed
        /// casing is kept as written in the column names.
        /// </summary>
        public int? kursid_ref { get; set; }

        public int? KursID_Kopie { get; set; }

        public string BAMF_BEGINN_MIT_KURSABSCHNITT { get; set; }

        public int? BAMF_BEGINN_ANZAHLTNNIEDERSCHWELLIG { get; set; }

        public string BAMF_UNTERBRECHUNGINSCHULFERIEN { get; set; }

        public string BAMF_KURSART { get; set; }

        public string BAMF_KURS_KENNUNG { get; set; }

        public int? MODUL_ID { get; set; }

        public int? FOLGE_ID { get; set; }

        public int? MODUL_POS { get; set; }

        public decimal? GEP_ERTRAG { get; set; }

        public decimal? GEP_KOSTEN { get; set; }

        public string bemerkung { get; set; }

        public decimal? ALTER_VON { get; set; }

        public decimal? ALTER_BIS { get; set; }

        /// <summary>
        /// IS_SYSTEM is a non-nullable bool, so a NULL in the column cannot be represented, and an
        /// insert writes false unless the property is set.
        /// </summary>
        public bool IS_SYSTEM { get; set; }

        public string KURSTYP { get; set; }

    }
}
