/*
 * Maps tables of the dbo schema onto plain classes that ServiceStack OrmLite reads and writes, one
 * class per table and one property per column. Each table name comes from the class name and each
 * column name from the property name, unless an Alias attribute overrides it. Classes that
 * implement IHasId expose their key as a property named Id, so generic ServiceStack code can
 * address any of them by key. The classes hold no logic; OrmLite fills them from query results and
 * builds INSERT and UPDATE statements from them.
 */
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;
using System;
using System.Runtime.CompilerServices;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// Schema("dbo") makes OrmLite qualify every statement for this class as dbo.TERMINE_ZEITPLAN.
    /// </summary>
    [Schema("dbo")]
    public class TERMINE_ZEITPLAN : IHasId<int>
    {

        /// <summary>
        /// Alias binds the Id property to the KURS_ID column, so there is at most one row per
        /// KURS_ID. Required marks the column NOT NULL when OrmLite creates the table.
        /// </summary>
        [Alias("KURS_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        /// The columns repeat in seven blocks of five, one block per prefix MO, DI, MI, DO, FR, SA,
        /// SO: VON, BIS, PAUSE_VON and PAUSE_BIS are kept as raw strings, and no parsing or format
        /// check happens here.
        /// </summary>
        public string MO_VON { get; set; }

        public string MO_BIS { get; set; }

        public string MO_PAUSE_VON { get; set; }

        public string MO_PAUSE_BIS { get; set; }

        /// <summary>
        /// Nullable double, so a NULL column reads back as null rather than 0.
        /// </summary>
        public double? MO_ANZAHL_STUNDEN { get; set; }

        public string DI_VON { get; set; }

        public string DI_BIS { get; set; }

        public string DI_PAUSE_VON { get; set; }

        public string DI_PAUSE_BIS { get; set; }

        public double? DI_ANZAHL_STUNDEN { get; set; }

        public string MI_VON { get; set; }

        public string MI_BIS { get; set; }

        public string MI_PAUSE_VON { get; set; }

        public string MI_PAUSE_BIS { get; set; }

        public double? MI_ANZAHL_STUNDEN { get; set; }

        public string DO_VON { get; set; }

        public string DO_BIS { get; set; }

        public string DO_PAUSE_VON { get; set; }

        public string DO_PAUSE_BIS { get; set; }

        public double? DO_ANZAHL_STUNDEN { get; set; }

        public string FR_VON { get; set; }

        public string FR_BIS { get; set; }

        public string FR_PAUSE_VON { get; set; }

        public string FR_PAUSE_BIS { get; set; }

        public double? FR_ANZAHL_STUNDEN { get; set; }

        public string SA_VON { get; set; }

        public string SA_BIS { get; set; }

        public string SA_PAUSE_VON { get; set; }

        public string SA_PAUSE_BIS { get; set; }

        public double? SA_ANZAHL_STUNDEN { get; set; }

        public string SO_VON { get; set; }

        public string SO_BIS { get; set; }

        public string SO_PAUSE_VON { get; set; }

        public string SO_PAUSE_BIS { get; set; }

        public double? SO_ANZAHL_STUNDEN { get; set; }
    }

    /// <summary>
    /// Implements no IHasId. OrmLite's convention then takes the first declared property,
    /// OBERTHEMA, as the key, so reordering the properties changes which column key-based calls
    /// use.
    /// </summary>
    [Schema("dbo")]
    public class UNTERTHEMA
    {
        /// <summary>
        /// Required maps to NOT NULL in a table that OrmLite creates; the nullable EINTRAG below
        /// has no such mark.
        /// </summary>
        [Required]
        public string OBERTHEMA { get; set; }
        public string EINTRAG { get; set; }
        [Required]
        public Guid ROWID { get; set; }
    }

    /// <summary>
    /// The largest mapping here; every property except Id and ROWID is nullable, so a row may carry
    /// only its key and ROWID.
    /// </summary>
    [Schema("dbo")]
    public class VERRAUM : IHasId<int>
    {
        /// <summary>
        /// Id is read from and written to VERRAUM_ID; queries written against the class must use
        /// Id, while raw SQL must use VERRAUM_ID.
        /// </summary>
        [Alias("VERRAUM_ID")]
        [Required]
        public int Id { get; set; }
        public int? VERSTATT_ID { get; set; }
        public string RAUM_TELEFON { get; set; }
        public string RAUM_FAX { get; set; }
        public string ZUSATZ { get; set; }
        public string KENNUNG { get; set; }
        public string RAUM { get; set; }
        public string RNR { get; set; }
        public string RAUMART { get; set; }
        /// <summary>
        /// The numeric types are kept distinct (short?, double?, decimal?) so values round-trip
        /// without narrowing, for example a PLAETZE of 12 comes back as short 12.
        /// </summary>
        public short? PLAETZE { get; set; }
        public double? QM { get; set; }
        public string STOCKWERK { get; set; }
        public string POSTFACH { get; set; }
        public string PPLZ { get; set; }
        public int? FIRMA_ID { get; set; }
        /// <summary>
        /// FELD1 to FELD20 are generic slots: 1 to 10 and 19 to 20 strings, 11 to 14 dates, 15 to
        /// 16 decimals, 17 to 18 shorts.
        /// </summary>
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
        public DateTime? FELD11 { get; set; }
        public DateTime? FELD12 { get; set; }
        public DateTime? FELD13 { get; set; }
        public DateTime? FELD14 { get; set; }
        public decimal? FELD15 { get; set; }
        public decimal? FELD16 { get; set; }
        public short? FELD17 { get; set; }
        public short? FELD18 { get; set; }
        public string FELD19 { get; set; }
        public string FELD20 { get; set; }
        public string TELEFON2 { get; set; }
        public string HANDY { get; set; }
        public string EMAIL { get; set; }
        public string FAX { get; set; }
        public string TELEFON { get; set; }
        /// <summary>
        /// Required Guid; a new object holds Guid.Empty until the caller sets a value, and OrmLite
        /// writes whatever the property holds.
        /// </summary>
        [Required]
        public Guid ROWID { get; set; }
        public string AKTIV { get; set; }
        public string AKTIV_GRUND { get; set; }
    }

    /// <summary>
    /// With no Id property, OrmLite's first-property convention makes the nullable VERSION_ID the
    /// key.
    /// </summary>
    [Schema("dbo")]
    public class VERSION
    {
        public int? VERSION_ID { get; set; }
        public string VERSION_BEZ { get; set; }
        public DateTime? VERSION_DATUM { get; set; }
        [Required]
        public Guid ROWID { get; set; }
    }

    /// <summary>
    /// The key is a string, so lookups by Id compare text values held in the VORNAME column.
    /// </summary>
    [Schema("dbo")]
    public class VORNAME : IHasId<string>
    {
        /// <summary>
        /// The alias equals the class name, so the table VORNAME has a column also named VORNAME
        /// that holds the key.
        /// </summary>
        [Alias("VORNAME")]
        [Required]
        public string Id { get; set; }
        public string GESCHLECHT { get; set; }
        [Required]
        public Guid ROWID { get; set; }
    }

    /// <summary>
    /// Column names here are lowercase and taken verbatim from the property names.
    /// </summary>
    [Schema("dbo")]
    public class WEB : IHasId<int>
    {
        [Alias("web_id")]
        [Required]
        public int Id { get; set; }
        /// <summary>
        /// Nullable int, so a row may exist without a sid value.
        /// </summary>
        public int? sid { get; set; }
        public string freigabe { get; set; }
        public DateTime? anzeige_von { get; set; }
        public DateTime? anzeige_bis { get; set; }
        public string anmeldung { get; set; }
        public DateTime? anmeldung_ab { get; set; }
        public DateTime? anmeldung_bis { get; set; }
        public string titel { get; set; }
        public string beschreibung { get; set; }
        public string hinweis { get; set; }
        public string termintext { get; set; }
        public string gebuehrtext { get; set; }
        public string titel2 { get; set; }
        public string webinar_rufnummer { get; set; }
        public string webinar_tncode { get; set; }
        public string webinar_meetingid { get; set; }
        public string webinar_link { get; set; }
        public string webinar_passwort { get; set; }
        public string webinar_software { get; set; }
        public string dozententext { get; set; }
        public string raumtext { get; set; }
    }

    /// <summary>
    /// Unlike the other keyed classes, the key here is generated by the database.
    /// </summary>
    [Schema("dbo")]
    public class WEB_LOGINS : IHasId<int>
    {
        /// <summary>
        /// With AutoIncrement, OrmLite leaves ID out of INSERT statements, and the new value can be
        /// read back after the insert.
        /// </summary>
        [Alias("ID")]
        [AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// A non-nullable int with Required, so every row gets a SID; an unset property is written
        /// as 0.
        /// </summary>
        [Required]
        public int SID { get; set; }
        public string USERNAME { get; set; }
        public string PASSWORD { get; set; }
        public string SALT { get; set; }
        public DateTime? LAST_LOGIN { get; set; }
        public DateTime? CREATED_AT { get; set; }
        public string secret { get; set; }
        public DateTime? expiredate { get; set; }
        public bool? verifiedMail { get; set; }
    }

    /// <summary>
    /// Lowercase class name, so the table name used in SQL is lowercase workflow.
    /// </summary>
    [Schema("dbo")]
    public class workflow : IHasId<int>
    {
        [Alias("WORKFLOW_ID")]
        [Required]
        public int Id { get; set; }
        public int? MSK_ID { get; set; }
        public string TITEL { get; set; }
        public string BESCHREIBUNG { get; set; }
    }

    /// <summary>
    /// Rows reference workflow through WORKFLOW_ID; the code declares no foreign key, so OrmLite
    /// does not enforce the link.
    /// </summary>
    [Schema("dbo")]
    public class workflow2obj : IHasId<int>
    {
        [Alias("ID")]
        [Required]
        public int Id { get; set; }
        public int? SID { get; set; }
        public int? WORKFLOW_ID { get; set; }
        public string CHECKED { get; set; }
        public DateTime? DATUM { get; set; }
        public int? LOG_ID { get; set; }
        public string BEMERKUNG { get; set; }
    }

    /// <summary>
    /// Obsolete makes the compiler warn at every use of WV, while OrmLite still maps the class
    /// normally.
    /// </summary>
    [Schema("dbo"), Obsolete("LISSY v20.1.1 drops WV table...")]
    public class WV : IHasId<int>
    {
        [Alias("WV_ID")]
        [Required]
        public int Id { get; set; }
        public int? MSK_ID { get; set; }
        public int? WV_BEN_VON { get; set; }
        public int? WV_GRP_AN { get; set; }
        [Required]
        public DateTime WV_DATUM { get; set; }
        public string WV_BETREFF { get; set; }
        public string WV_TEXT { get; set; }
        public string WV_BEST { get; set; }
        public string WV_ERL { get; set; }
        public int? WV_BEN_AN { get; set; }
        public int? WV_OBJEKT { get; set; }
        [Required]
        public Guid ROWID { get; set; }
    }

    /// <summary>
    /// The first property, WV_ID, becomes the key by OrmLite convention, so two rows with the same
    /// WV_ID but different LOG_ID cannot be told apart by key-based calls.
    /// </summary>
    [Schema("dbo")]
    public class WV_GEL
    {
        /// <summary>
        /// Holds the WV_ID value of a WV row; no foreign key is declared here.
        /// </summary>
        [Required]
        public int WV_ID { get; set; }
        [Required]
        public int LOG_ID { get; set; }
        [Required]
        public Guid ROWID { get; set; }
    }

    /// <summary>
    /// ID column aliased to Id; NEUFORM and ZAHLFORM are free strings.
    /// </summary>
    [Schema("dbo")]
    public class ZAHLFORMEN : IHasId<int>
    {
        [Alias("ID")]
        [Required]
        public int Id { get; set; }
        public string NEUFORM { get; set; }
        public string ZAHLFORM { get; set; }
        [Required]
        public Guid ROWID { get; set; }
    }

    /// <summary>
    /// Same ten string FELD slots as in VERRAUM, but keyed by its own ID with a required SID.
    /// </summary>
    [Schema("dbo")]
    public class ZUSATZ : IHasId<int>
    {
        [Alias("ID")]
        [Required]
        public int Id { get; set; }
        /// <summary>
        /// Required and non-nullable, so an unset SID is stored as 0 and not as NULL.
        /// </summary>
        [Required]
        public int SID { get; set; }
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
        [Required]
        public Guid ROWID { get; set; }
    }

    /// <summary>
    /// FORMNAME is the first property and so serves as the key; each row holds up to twenty
    /// VISIBLE/LABEL pairs for one form.
    /// </summary>
    [Schema("dbo")]
    public class ZUSATZ_INFO
    {
        /// <summary>
        /// Required string; OrmLite creates this column as NOT NULL.
        /// </summary>
        [Required]
        public string FORMNAME { get; set; }
        public short? VISIBLE1 { get; set; }
        public short? VISIBLE2 { get; set; }
        public short? VISIBLE3 { get; set; }
        public short? VISIBLE4 { get; set; }
        public short? VISIBLE5 { get; set; }
        public short? VISIBLE6 { get; set; }
        public short? VISIBLE7 { get; set; }
        public short? VISIBLE8 { get; set; }
        public short? VISIBLE9 { get; set; }
        public short? VISIBLE10 { get; set; }
        public string LABEL1 { get; set; }
        public string LABEL2 { get; set; }
        public string LABEL3 { get; set; }
        public string LABEL4 { get; set; }
        public string LABEL5 { get; set; }
        public string LABEL6 { get; set; }
        public string LABEL7 { get; set; }
        public string LABEL8 { get; set; }
        public string LABEL9 { get; set; }
        public string LABEL10 { get; set; }
        /// <summary>
        /// The properties are not in numeric order (1 to 10, then 11 to 18, then 19 to 20); OrmLite
        /// follows this order for columns, so moving FORMNAME down would change the key.
        /// </summary>
        public short? VISIBLE11 { get; set; }
        public short? VISIBLE12 { get; set; }
        public short? VISIBLE13 { get; set; }
        public short? VISIBLE14 { get; set; }
        public short? VISIBLE15 { get; set; }
        public short? VISIBLE16 { get; set; }
        public short? VISIBLE17 { get; set; }
        public short? VISIBLE18 { get; set; }
        public string LABEL11 { get; set; }
        public string LABEL12 { get; set; }
        public string LABEL13 { get; set; }
        public string LABEL14 { get; set; }
        public string LABEL15 { get; set; }
        public string LABEL16 { get; set; }
        public string LABEL17 { get; set; }
        public string LABEL18 { get; set; }
        public short? VISIBLE19 { get; set; }
        public short? VISIBLE20 { get; set; }
        public string LABEL19 { get; set; }
        public string LABEL20 { get; set; }
        [Required]
        public Guid ROWID { get; set; }

    }
}
