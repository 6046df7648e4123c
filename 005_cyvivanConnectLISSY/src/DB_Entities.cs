namespace cyvivan.Connect.LISSY
{
    #region Assemblies

    using System;
    using ServiceStack.DataAnnotations;
    using ServiceStack.Model;

    #endregion

    /// <summary>
    ///     The configuration
    /// </summary>
    [Schema("dbo")]
    public class CONFIG : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("CONFID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the titel.
        /// </summary>
        /// <value>
        ///     The titel.
        /// </value>
        public string TITEL { get; set; }

        /// <summary>
        ///     Gets or sets the tooltip.
        /// </summary>
        /// <value>
        ///     The tooltip.
        /// </value>
        public string TOOLTIP { get; set; }

        /// <summary>
        ///     Gets or sets the beschreibung.
        /// </summary>
        /// <value>
        ///     The beschreibung.
        /// </value>
        public string BESCHREIBUNG { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        #endregion
    }

    /// <summary>
    ///     The datum
    /// </summary>
    [Schema("dbo")]
    public class DATUM : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("DATUM_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the datum datum.
        /// </summary>
        /// <value>
        ///     The datum datum.
        /// </value>
        [Required]
        public DateTime DATUM_DATUM { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        #endregion
    }

    /// <summary>
    /// Links a course to an instructor or a company. Only KURS_ID is required. FIRMA_ID and
    /// DOZENT_ID are both nullable, so code reading this row must handle either or both being
    /// absent. SOLL, IST and REST are independent nullable columns, and nothing in this type keeps
    /// REST equal to SOLL minus IST. The key is mapped to DOZENT2KURS_ID.
    /// </summary>
    [Schema("dbo")]
    public class DOZENT2KURS : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("DOZENT2KURS_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the kurs identifier.
        /// </summary>
        /// <value>
        ///     The kurs identifier.
        /// </value>
        [Required]
        public int KURS_ID { get; set; }

        /// <summary>
        ///     Gets or sets the firma identifier.
        /// </summary>
        /// <value>
        ///     The firma identifier.
        /// </value>
        public int? FIRMA_ID { get; set; }

        /// <summary>
        ///     Gets or sets the dozent identifier.
        /// </summary>
        /// <value>
        ///     The dozent identifier.
        /// </value>
        public int? DOZENT_ID { get; set; }

        /// <summary>
        ///     Gets or sets the datum.
        /// </summary>
        /// <value>
        ///     The datum.
        /// </value>
        public DateTime? DATUM { get; set; }

        /// <summary>
        ///     Gets or sets the information.
        /// </summary>
        /// <value>
        ///     The information.
        /// </value>
        public string INFO { get; set; }

        /// <summary>
        ///     Gets or sets the status.
        /// </summary>
        /// <value>
        ///     The status.
        /// </value>
        public string STATUS { get; set; }

        /// <summary>
        ///     Gets or sets the kreditor.
        /// </summary>
        /// <value>
        ///     The kreditor.
        /// </value>
        public string KREDITOR { get; set; }

        /// <summary>
        ///     Gets or sets the zugruppe.
        /// </summary>
        /// <value>
        ///     The zugruppe.
        /// </value>
        public string ZUGRUPPE { get; set; }

        /// <summary>
        ///     Gets or sets the zahlplan.
        /// </summary>
        /// <value>
        ///     The zahlplan.
        /// </value>
        public string ZAHLPLAN { get; set; }

        /// <summary>
        ///     Gets or sets the zahlplan firma.
        /// </summary>
        /// <value>
        ///     The zahlplan firma.
        /// </value>
        public string ZAHLPLAN_FIRMA { get; set; }

        /// <summary>
        ///     Gets or sets the zahlform.
        /// </summary>
        /// <value>
        ///     The zahlform.
        /// </value>
        public string ZAHLFORM { get; set; }

        /// <summary>
        ///     Gets or sets the kassenzeichen.
        /// </summary>
        /// <value>
        ///     The kassenzeichen.
        /// </value>
        public string KASSENZEICHEN { get; set; }

        /// <summary>
        ///     Gets or sets the soll.
        /// </summary>
        /// <value>
        ///     The soll.
        /// </value>
        public decimal? SOLL { get; set; }

        /// <summary>
        ///     Gets or sets the ist.
        /// </summary>
        /// <value>
        ///     The ist.
        /// </value>
        public decimal? IST { get; set; }

        /// <summary>
        ///     Gets or sets the rest.
        /// </summary>
        /// <value>
        ///     The rest.
        /// </value>
        public decimal? REST { get; set; }

        /// <summary>
        ///     Gets or sets the feld1.
        /// </summary>
        /// <value>
        ///     The feld1.
        /// </value>
        public string FELD1 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD2.
        /// </summary>
        /// <value>
        ///     The FELD2.
        /// </value>
        public string FELD2 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD3.
        /// </summary>
        /// <value>
        ///     The FELD3.
        /// </value>
        public string FELD3 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD4.
        /// </summary>
        /// <value>
        ///     The FELD4.
        /// </value>
        public string FELD4 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD5.
        /// </summary>
        /// <value>
        ///     The FELD5.
        /// </value>
        public string FELD5 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD6.
        /// </summary>
        /// <value>
        ///     The FELD6.
        /// </value>
        public string FELD6 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD7.
        /// </summary>
        /// <value>
        ///     The FELD7.
        /// </value>
        public string FELD7 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD8.
        /// </summary>
        /// <value>
        ///     The FELD8.
        /// </value>
        public string FELD8 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD9.
        /// </summary>
        /// <value>
        ///     The FELD9.
        /// </value>
        public string FELD9 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD10.
        /// </summary>
        /// <value>
        ///     The FELD10.
        /// </value>
        public string FELD10 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD11.
        /// </summary>
        /// <value>
        ///     The FELD11.
        /// </value>
        public DateTime? FELD11 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD12.
        /// </summary>
        /// <value>
        ///     The FELD12.
        /// </value>
        public DateTime? FELD12 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD13.
        /// </summary>
        /// <value>
        ///     The FELD13.
        /// </value>
        public DateTime? FELD13 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD14.
        /// </summary>
        /// <value>
        ///     The FELD14.
        /// </value>
        public DateTime? FELD14 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD15.
        /// </summary>
        /// <value>
        ///     The FELD15.
        /// </value>
        public decimal? FELD15 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD16.
        /// </summary>
        /// <value>
        ///     The FELD16.
        /// </value>
        public decimal? FELD16 { get; set; }

        /// <summary>
        ///     Gets or sets the feld17.
        /// </summary>
        /// <value>
        ///     The feld17.
        /// </value>
        public Int16? FELD17 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD18.
        /// </summary>
        /// <value>
        ///     The FELD18.
        /// </value>
        public Int16? FELD18 { get; set; }

        /// <summary>
        ///     Gets or sets the haupt.
        /// </summary>
        /// <value>
        ///     The haupt.
        /// </value>
        public string HAUPT { get; set; }

        /// <summary>
        ///     Gets or sets the sperre.
        /// </summary>
        /// <value>
        ///     The sperre.
        /// </value>
        public string SPERRE { get; set; }

        /// <summary>
        ///     Gets or sets the FELD19.
        /// </summary>
        /// <value>
        ///     The FELD19.
        /// </value>
        public string FELD19 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD20.
        /// </summary>
        /// <value>
        ///     The FELD20.
        /// </value>
        public string FELD20 { get; set; }

        /// <summary>
        ///     Gets or sets the bank alt.
        /// </summary>
        /// <value>
        ///     The bank alt.
        /// </value>
        public string BANK_ALT { get; set; }

        /// <summary>
        ///     Gets or sets the rech alt.
        /// </summary>
        /// <value>
        ///     The rech alt.
        /// </value>
        public string RECH_ALT { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        /// <summary>
        ///     Gets or sets the konto identifier.
        /// </summary>
        /// <value>
        ///     The konto identifier.
        /// </value>
        public int? KONTO_ID { get; set; }

        /// <summary>
        ///     Gets or sets the vertrag.
        /// </summary>
        /// <value>
        ///     The vertrag.
        /// </value>
        public string VERTRAG { get; set; }

        /// <summary>
        ///     Gets or sets the vertrag identifier.
        /// </summary>
        /// <value>
        ///     The vertrag identifier.
        /// </value>
        public int? VERTRAG_ID { get; set; }

        #endregion
    }

    /// <summary>
    ///     Informationen zum Dozenten insb. Adressmechanik und Kontakt
    /// </summary>
    [Schema("dbo")]
    public class DOZENTEN_DATA : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("DOZENT_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the abteilung.
        /// </summary>
        /// <value>
        ///     The abteilung.
        /// </value>
        public string ABTEILUNG { get; set; }

        /// <summary>
        ///     Gets or sets the aktiv.
        /// </summary>
        /// <value>
        ///     The aktiv.
        /// </value>
        public string AKTIV { get; set; }

        /// <summary>
        ///     Gets or sets the aktiv grund.
        /// </summary>
        /// <value>
        ///     The aktiv grund.
        /// </value>
        public string AKTIV_GRUND { get; set; }

        /// <summary>
        ///     Gets or sets the anm information.
        /// </summary>
        /// <value>
        ///     The anm information.
        /// </value>
        public string ANM_INFO { get; set; }

        /// <summary>
        ///     Gets or sets the asperre.
        /// </summary>
        /// <value>
        ///     The asperre.
        /// </value>
        public string ASPERRE { get; set; }

        /// <summary>
        ///     Gets or sets the asperre grund.
        /// </summary>
        /// <value>
        ///     The asperre grund.
        /// </value>
        public string ASPERRE_GRUND { get; set; }

        /// <summary>
        ///     Gets or sets the ausdatum.
        /// </summary>
        /// <value>
        ///     The ausdatum.
        /// </value>
        public DateTime? AUSDATUM { get; set; }

        /// <summary>
        ///     Gets or sets the bamf lehrkraftidentifikation.
        /// </summary>
        /// <value>
        ///     The bamf lehrkraftidentifikation.
        /// </value>
        public string BAMF_LEHRKRAFTIDENTIFIKATION { get; set; }

        /// <summary>
        ///     Gets or sets the eignung.
        /// </summary>
        /// <value>
        ///     The eignung.
        /// </value>
        public string EIGNUNG { get; set; }

        /// <summary>
        ///     Gets or sets the eindatum.
        /// </summary>
        /// <value>
        ///     The eindatum.
        /// </value>
        public DateTime? EINDATUM { get; set; }

        /// <summary>
        ///     Gets or sets the f fax.
        /// </summary>
        /// <value>
        ///     The f fax.
        /// </value>
        public string F_FAX { get; set; }

        /// <summary>
        ///     Gets or sets the f kennung.
        /// </summary>
        /// <value>
        ///     The f kennung.
        /// </value>
        public string F_KENNUNG { get; set; }

        /// <summary>
        ///     Gets or sets the f telefon.
        /// </summary>
        /// <value>
        ///     The f telefon.
        /// </value>
        public string F_TELEFON { get; set; }

        /// <summary>
        ///     Gets or sets the f zusatz.
        /// </summary>
        /// <value>
        ///     The f zusatz.
        /// </value>
        public string F_ZUSATZ { get; set; }

        /// <summary>
        ///     Gets or sets the feld1.
        /// </summary>
        /// <value>
        ///     The feld1.
        /// </value>
        public string FELD1 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD10.
        /// </summary>
        /// <value>
        ///     The FELD10.
        /// </value>
        public string FELD10 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD11.
        /// </summary>
        /// <value>
        ///     The FELD11.
        /// </value>
        public DateTime? FELD11 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD12.
        /// </summary>
        /// <value>
        ///     The FELD12.
        /// </value>
        public DateTime? FELD12 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD13.
        /// </summary>
        /// <value>
        ///     The FELD13.
        /// </value>
        public DateTime? FELD13 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD14.
        /// </summary>
        /// <value>
        ///     The FELD14.
        /// </value>
        public DateTime? FELD14 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD15.
        /// </summary>
        /// <value>
        ///     The FELD15.
        /// </value>
        public decimal? FELD15 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD16.
        /// </summary>
        /// <value>
        ///     The FELD16.
        /// </value>
        public decimal? FELD16 { get; set; }

        /// <summary>
        ///     Gets or sets the feld17.
        /// </summary>
        /// <value>
        ///     The feld17.
        /// </value>
        public Int16? FELD17 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD18.
        /// </summary>
        /// <value>
        ///     The FELD18.
        /// </value>
        public Int16? FELD18 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD19.
        /// </summary>
        /// <value>
        ///     The FELD19.
        /// </value>
        public string FELD19 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD2.
        /// </summary>
        /// <value>
        ///     The FELD2.
        /// </value>
        public string FELD2 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD20.
        /// </summary>
        /// <value>
        ///     The FELD20.
        /// </value>
        public string FELD20 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD3.
        /// </summary>
        /// <value>
        ///     The FELD3.
        /// </value>
        public string FELD3 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD4.
        /// </summary>
        /// <value>
        ///     The FELD4.
        /// </value>
        public string FELD4 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD5.
        /// </summary>
        /// <value>
        ///     The FELD5.
        /// </value>
        public string FELD5 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD6.
        /// </summary>
        /// <value>
        ///     The FELD6.
        /// </value>
        public string FELD6 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD7.
        /// </summary>
        /// <value>
        ///     The FELD7.
        /// </value>
        public string FELD7 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD8.
        /// </summary>
        /// <value>
        ///     The FELD8.
        /// </value>
        public string FELD8 { get; set; }

        /// <summary>
        ///     Gets or sets the FELD9.
        /// </summary>
        /// <value>
        ///     The FELD9.
        /// </value>
        public string FELD9 { get; set; }

        /// <summary>
        ///     Gets or sets the firma identifier.
        /// </summary>
        /// <value>
        ///     The firma identifier.
        /// </value>
        public int? FIRMA_ID { get; set; }

        /// <summary>
        ///     Gets or sets the funktion.
        /// </summary>
        /// <value>
        ///     The funktion.
        /// </value>
        public string FUNKTION { get; set; }

        /// <summary>
        ///     Gets or sets the geschlecht2.
        /// </summary>
        /// <value>
        ///     The geschlecht2.
        /// </value>
        public string GESCHLECHT2 { get; set; }

        /// <summary>
        ///     Gets or sets the kennung.
        /// </summary>
        /// <value>
        ///     The kennung.
        /// </value>
        public string KENNUNG { get; set; }

        /// <summary>
        ///     Gets or sets the kostenstelle.
        /// </summary>
        /// <value>
        ///     The kostenstelle.
        /// </value>
        public string KOSTENSTELLE { get; set; }

        /// <summary>
        ///     Gets or sets the KST.
        /// </summary>
        /// <value>
        ///     The KST.
        /// </value>
        public string KST { get; set; }

        /// <summary>
        ///     Gets or sets the kt.
        /// </summary>
        /// <value>
        ///     The kt.
        /// </value>
        public string KT { get; set; }

        /// <summary>
        ///     Gets or sets the name2.
        /// </summary>
        /// <value>
        ///     The name2.
        /// </value>
        public string NAME2 { get; set; }

        /// <summary>
        ///     Gets or sets the nr.
        /// </summary>
        /// <value>
        ///     The nr.
        /// </value>
        public string NR { get; set; }

        /// <summary>
        ///     Gets or sets the ort2.
        /// </summary>
        /// <value>
        ///     The ort2.
        /// </value>
        public string ORT2 { get; set; }

        /// <summary>
        ///     Gets or sets the PLZ2.
        /// </summary>
        /// <value>
        ///     The PLZ2.
        /// </value>
        public string PLZ2 { get; set; }

        /// <summary>
        ///     Gets or sets the PNR.
        /// </summary>
        /// <value>
        ///     The PNR.
        /// </value>
        public string PNR { get; set; }

        /// <summary>
        ///     Gets or sets the region.
        /// </summary>
        /// <value>
        ///     The region.
        /// </value>
        public string REGION { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        public Guid ROWID { get; set; }

        /// <summary>
        ///     Gets or sets the sperre.
        /// </summary>
        /// <value>
        ///     The sperre.
        /// </value>
        public string SPERRE { get; set; }

        /// <summary>
        ///     Gets or sets the strasse2.
        /// </summary>
        /// <value>
        ///     The strasse2.
        /// </value>
        public string STRASSE2 { get; set; }

        /// <summary>
        ///     Gets or sets the vhscloud login.
        /// </summary>
        /// <value>
        ///     The vhscloud login.
        /// </value>
        public string VHSCLOUD_LOGIN { get; set; }

        /// <summary>
        ///     Gets or sets the vorname2.
        /// </summary>
        /// <value>
        ///     The vorname2.
        /// </value>
        public string VORNAME2 { get; set; }

        /// <summary>
        ///     Gets or sets the web homepage sperre.
        /// </summary>
        /// <value>
        ///     The web homepage sperre.
        /// </value>
        public bool WEB_HOMEPAGE_SPERRE { get; set; }

        /// <summary>
        ///     Gets or sets the web portal sperre.
        /// </summary>
        /// <value>
        ///     The web portal sperre.
        /// </value>
        public bool WEB_PORTAL_SPERRE { get; set; }

        /// <summary>
        ///     Gets or sets the webtext.
        /// </summary>
        /// <value>
        ///     The webtext.
        /// </value>
        public string WEBTEXT { get; set; }

        /// <summary>
        ///     Gets or sets the zusatz.
        /// </summary>
        /// <value>
        ///     The zusatz.
        /// </value>
        public string ZUSATZ { get; set; }

        #endregion
    }

    /// <summary>
    ///     Informationen zum Dozenten insb. Adressmechanik und Kontakt
    /// </summary>
    public class DOZENTEN : DOZENTEN_DATA
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the ad r_ adresse identifier.
        /// </summary>
        /// <value>
        ///     The ad r_ adresse identifier.
        /// </value>
        public int? ADR_ADRESSEN_ID { get; set; }

        /// <summary>
        ///     Gets or sets the ad r_ hauptkonto.
        /// </summary>
        /// <value>
        ///     The ad r_ hauptkonto.
        /// </value>
        public int? ADR_HAUPTKONTO { get; set; }

        /// <summary>
        ///     Gets or sets the ad r_ rowid.
        /// </summary>
        /// <value>
        ///     The ad r_ rowid.
        /// </value>
        public Guid? ADR_ROWID { get; set; }

        /// <summary>
        ///     Gets or sets the adrzusatz.
        /// </summary>
        /// <value>
        ///     The adrzusatz.
        /// </value>
        public string ADRZUSATZ { get; set; }

        /// <summary>
        ///     Gets or sets the alt.
        /// </summary>
        /// <value>
        ///     The alt.
        /// </value>
        public Int16? ALT { get; set; }

        /// <summary>
        ///     Gets or sets the anrede.
        /// </summary>
        /// <value>
        ///     The anrede.
        /// </value>
        public string ANREDE { get; set; }

        /// <summary>
        ///     Gets or sets the bank.
        /// </summary>
        /// <value>
        ///     The bank.
        /// </value>
        public string BANK { get; set; }

        /// <summary>
        ///     Gets or sets the bank1 ok.
        /// </summary>
        /// <value>
        ///     The bank1 ok.
        /// </value>
        public string BANK1_OK { get; set; }

        /// <summary>
        ///     Gets or sets the bank2.
        /// </summary>
        /// <value>
        ///     The bank2.
        /// </value>
        public string BANK2 { get; set; }

        /// <summary>
        ///     Gets or sets the bank2 ok.
        /// </summary>
        /// <value>
        ///     The bank2 ok.
        /// </value>
        public string BANK2_OK { get; set; }

        /// <summary>
        ///     Gets or sets the bic.
        /// </summary>
        /// <value>
        ///     The bic.
        /// </value>
        public string BIC { get; set; }

        /// <summary>
        ///     Gets or sets the bic2.
        /// </summary>
        /// <value>
        ///     The bic2.
        /// </value>
        public string BIC2 { get; set; }

        /// <summary>
        ///     Gets or sets the BLZ.
        /// </summary>
        /// <value>
        ///     The BLZ.
        /// </value>
        public string BLZ { get; set; }

        /// <summary>
        ///     Gets or sets the BLZ2.
        /// </summary>
        /// <value>
        ///     The BLZ2.
        /// </value>
        public string BLZ2 { get; set; }

        /// <summary>
        ///     Gets or sets the email.
        /// </summary>
        /// <value>
        ///     The email.
        /// </value>
        public string EMAIL { get; set; }

        /// <summary>
        ///     Gets or sets the fax.
        /// </summary>
        /// <value>
        ///     The fax.
        /// </value>
        public string FAX { get; set; }

        /// <summary>
        ///     Gets or sets the gebdat.
        /// </summary>
        /// <value>
        ///     The gebdat.
        /// </value>
        public DateTime? GEBDAT { get; set; }

        /// <summary>
        ///     Gets or sets the geloescht.
        /// </summary>
        /// <value>
        ///     The geloescht.
        /// </value>
        public bool? GELOESCHT { get; set; }

        /// <summary>
        ///     Gets or sets the geloescht am.
        /// </summary>
        /// <value>
        ///     The geloescht am.
        /// </value>
        public DateTime? GELOESCHT_AM { get; set; }

        /// <summary>
        ///     Gets or sets the geschlecht.
        /// </summary>
        /// <value>
        ///     The geschlecht.
        /// </value>
        public string GESCHLECHT { get; set; }

        /// <summary>
        ///     Gets or sets the handy.
        /// </summary>
        /// <value>
        ///     The handy.
        /// </value>
        public string HANDY { get; set; }

        /// <summary>
        ///     Gets or sets the iban.
        /// </summary>
        /// <value>
        ///     The iban.
        /// </value>
        public string IBAN { get; set; }

        /// <summary>
        ///     Gets or sets the iban2.
        /// </summary>
        /// <value>
        ///     The iban2.
        /// </value>
        public string IBAN2 { get; set; }

        /// <summary>
        ///     Gets or sets the name of the ktoin.
        /// </summary>
        /// <value>
        ///     The name of the ktoin.
        /// </value>
        public string KTOIN_NAME { get; set; }

        /// <summary>
        ///     Gets or sets the name of the ktoin2.
        /// </summary>
        /// <value>
        ///     The name of the ktoin2.
        /// </value>
        public string KTOIN_NAME2 { get; set; }

        /// <summary>
        ///     Gets or sets the name of the ktoin vorname.
        /// </summary>
        /// <value>
        ///     The name of the ktoin vorname.
        /// </value>
        public string KTOIN_VORNAME { get; set; }

        /// <summary>
        ///     Gets or sets the name of the ktoin vorname2.
        /// </summary>
        /// <value>
        ///     The name of the ktoin vorname2.
        /// </value>
        public string KTOIN_VORNAME2 { get; set; }

        /// <summary>
        ///     Gets or sets the ktonr.
        /// </summary>
        /// <value>
        ///     The ktonr.
        /// </value>
        public string KTONR { get; set; }

        /// <summary>
        ///     Gets or sets the ktonr2.
        /// </summary>
        /// <value>
        ///     The ktonr2.
        /// </value>
        public string KTONR2 { get; set; }

        /// <summary>
        ///     Gets or sets the land.
        /// </summary>
        /// <value>
        ///     The land.
        /// </value>
        public string LAND { get; set; }

        /// <summary>
        ///     Gets or sets the modified date.
        /// </summary>
        /// <value>
        ///     The modified date.
        /// </value>
        public DateTime? MODIFIEDDATE { get; set; }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        public string NAME { get; set; }

        /// <summary>
        ///     Gets or sets the ort.
        /// </summary>
        /// <value>
        ///     The ort.
        /// </value>
        public string ORT { get; set; }

        /// <summary>
        ///     Gets or sets the plz.
        /// </summary>
        /// <value>
        ///     The plz.
        /// </value>
        public string PLZ { get; set; }

        /// <summary>
        ///     Gets or sets the postfach.
        /// </summary>
        /// <value>
        ///     The postfach.
        /// </value>
        public string POSTFACH { get; set; }

        /// <summary>
        ///     Gets or sets the pplz.
        /// </summary>
        /// <value>
        ///     The pplz.
        /// </value>
        public string PPLZ { get; set; }

        /// <summary>
        ///     Gets or sets the strasse.
        /// </summary>
        /// <value>
        ///     The strasse.
        /// </value>
        public string STRASSE { get; set; }

        /// <summary>
        ///     Gets or sets the telefon.
        /// </summary>
        /// <value>
        ///     The telefon.
        /// </value>
        public string TELEFON { get; set; }

        /// <summary>
        ///     Gets or sets the telefon2.
        /// </summary>
        /// <value>
        ///     The telefon2.
        /// </value>
        public string TELEFON2 { get; set; }

        /// <summary>
        ///     Gets or sets the titel.
        /// </summary>
        /// <value>
        ///     The titel.
        /// </value>
        public string TITEL { get; set; }

        /// <summary>
        ///     Gets or sets the vorname.
        /// </summary>
        /// <value>
        ///     The vorname.
        /// </value>
        public string VORNAME { get; set; }

        #endregion

        #region Methods

        /// <summary>
        ///     <see cref="object.ToString" />
        /// </summary>
        public override string ToString()
        {
            // IsNullOrWhiteSpace treats an empty or blank-only NR as missing, so only a number
            // with visible characters is shown. Example: VORNAME "Anna", NAME "Berg", NR "17"
            // gives "Anna Berg (Nr.:17)".
            if (!string.IsNullOrWhiteSpace(NR))
                return string.Format("{0} {1} (Nr.:{2})", VORNAME, NAME, NR);
            // Fallback when NR is null or blank: the database key identifies the person. Example:
            // VORNAME "Anna", NAME "Berg", Id 42 gives "Anna Berg (Id:42)". A null VORNAME or NAME
            // formats as an empty string, so the result can start with a space, e.g. " Berg
            // (Id:42)".
            return string.Format("{0} {1} (Id:{2})", VORNAME, NAME, Id);
        }

        #endregion
    }

    /// <summary>
    /// The lower-case class name is used as the table name, so renaming the class changes which
    /// table OrmLite reads and writes. The totals use different CLR types for their columns. SUMME
    /// is decimal, SUMME_BLZ and SUMME_KTO are double, and SUMME_SOLL and SUMME_ZAHL are int. Each
    /// property has to keep its type to match the stored value. The key is mapped to DTAUS_ID.
    /// </summary>
    [Schema("dbo")]
    public class dtaus : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("DTAUS_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the datum.
        /// </summary>
        /// <value>
        ///     The datum.
        /// </value>
        public DateTime? DATUM { get; set; }

        /// <summary>
        ///     Gets or sets the typ.
        /// </summary>
        /// <value>
        ///     The typ.
        /// </value>
        public string TYP { get; set; }

        /// <summary>
        ///     Gets or sets the ART.
        /// </summary>
        /// <value>
        ///     The ART.
        /// </value>
        public string ART { get; set; }

        /// <summary>
        ///     Gets or sets the ktonr.
        /// </summary>
        /// <value>
        ///     The ktonr.
        /// </value>
        public string KTONR { get; set; }

        /// <summary>
        ///     Gets or sets the BLZ.
        /// </summary>
        /// <value>
        ///     The BLZ.
        /// </value>
        public string BLZ { get; set; }

        /// <summary>
        ///     Gets or sets the bank.
        /// </summary>
        /// <value>
        ///     The bank.
        /// </value>
        public string BANK { get; set; }

        /// <summary>
        ///     Gets or sets the inhaber.
        /// </summary>
        /// <value>
        ///     The inhaber.
        /// </value>
        public string INHABER { get; set; }

        /// <summary>
        ///     Gets or sets the summe.
        /// </summary>
        /// <value>
        ///     The summe.
        /// </value>
        public decimal? SUMME { get; set; }

        /// <summary>
        ///     Gets or sets the summe blz.
        /// </summary>
        /// <value>
        ///     The summe blz.
        /// </value>
        public double? SUMME_BLZ { get; set; }

        /// <summary>
        ///     Gets or sets the summe kto.
        /// </summary>
        /// <value>
        ///     The summe kto.
        /// </value>
        public double? SUMME_KTO { get; set; }

        /// <summary>
        ///     Gets or sets the anzahl.
        /// </summary>
        /// <value>
        ///     The anzahl.
        /// </value>
        public int? ANZAHL { get; set; }

        /// <summary>
        ///     Gets or sets the ordner.
        /// </summary>
        /// <value>
        ///     The ordner.
        /// </value>
        public string ORDNER { get; set; }

        /// <summary>
        ///     Gets or sets the verbucht.
        /// </summary>
        /// <value>
        ///     The verbucht.
        /// </value>
        public string VERBUCHT { get; set; }

        /// <summary>
        ///     Gets or sets the storno.
        /// </summary>
        /// <value>
        ///     The storno.
        /// </value>
        public DateTime? STORNO { get; set; }

        /// <summary>
        ///     Gets or sets the logid.
        /// </summary>
        /// <value>
        ///     The logid.
        /// </value>
        public int? LOGID { get; set; }

        /// <summary>
        ///     Gets or sets the positionen.
        /// </summary>
        /// <value>
        ///     The positionen.
        /// </value>
        public int? POSITIONEN { get; set; }

        /// <summary>
        ///     Gets or sets the anzahl soll.
        /// </summary>
        /// <value>
        ///     The anzahl soll.
        /// </value>
        public int? ANZAHL_SOLL { get; set; }

        /// <summary>
        ///     Gets or sets the anzahl zahl.
        /// </summary>
        /// <value>
        ///     The anzahl zahl.
        /// </value>
        public int? ANZAHL_ZAHL { get; set; }

        /// <summary>
        ///     Gets or sets the summe soll.
        /// </summary>
        /// <value>
        ///     The summe soll.
        /// </value>
        public int? SUMME_SOLL { get; set; }

        /// <summary>
        ///     Gets or sets the summe zahl.
        /// </summary>
        /// <value>
        ///     The summe zahl.
        /// </value>
        public int? SUMME_ZAHL { get; set; }

        /// <summary>
        ///     Gets or sets the bic.
        /// </summary>
        /// <value>
        ///     The bic.
        /// </value>
        public string BIC { get; set; }

        /// <summary>
        ///     Gets or sets the iban.
        /// </summary>
        /// <value>
        ///     The iban.
        /// </value>
        public string IBAN { get; set; }

        /// <summary>
        ///     Gets or sets the glid.
        /// </summary>
        /// <value>
        ///     The glid.
        /// </value>
        public string GLID { get; set; }

        /// <summary>
        ///     Gets or sets the msgid.
        /// </summary>
        /// <value>
        ///     The msgid.
        /// </value>
        public string MSGID { get; set; }

        #endregion
    }

    /// <summary>
    /// Detail row of a dtaus batch, linked by the nullable DTAUS_ID. Nothing here except Id is
    /// required, so a detail row may exist with no batch, payment, reference or mandate id set. As
    /// with dtaus, the lower-case class name is the table name.
    /// </summary>
    [Schema("dbo")]
    public class dtaus_detail : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("DTAUS_DETAIL_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the dtaus identifier.
        /// </summary>
        /// <value>
        ///     The dtaus identifier.
        /// </value>
        public int? DTAUS_ID { get; set; }

        /// <summary>
        ///     Gets or sets the zahl identifier.
        /// </summary>
        /// <value>
        ///     The zahl identifier.
        /// </value>
        public int? ZAHL_ID { get; set; }

        /// <summary>
        ///     Gets or sets the bezug identifier.
        /// </summary>
        /// <value>
        ///     The bezug identifier.
        /// </value>
        public int? BEZUG_ID { get; set; }

        /// <summary>
        ///     Gets or sets the mandat identifier.
        /// </summary>
        /// <value>
        ///     The mandat identifier.
        /// </value>
        public int? MANDAT_ID { get; set; }

        /// <summary>
        ///     Gets or sets the transaktion.
        /// </summary>
        /// <value>
        ///     The transaktion.
        /// </value>
        public string TRANSAKTION { get; set; }

        /// <summary>
        ///     Gets or sets the end to end.
        /// </summary>
        /// <value>
        ///     The end to end.
        /// </value>
        public string ENDTOEND { get; set; }

        #endregion
    }

    /// <summary>
    /// The C# property cannot share the name DYNASC_POST with its enclosing class. It is therefore
    /// prefixed with an underscore, and the Alias maps it back to the DYNASC_POST column. Renaming
    /// the property without keeping the Alias would break the column mapping. MSK_ID is nullable,
    /// so a row need not be tied to any MSK entry.
    /// </summary>
    [Schema("dbo")]
    public class DYNASC_POST : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("DYNASC_POST_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the MSK identifier.
        /// </summary>
        /// <value>
        ///     The MSK identifier.
        /// </value>
        public int? MSK_ID { get; set; }

        /// <summary>
        ///     Gets or sets the dynasc post.
        /// </summary>
        /// <value>
        ///     The dynasc post.
        /// </value>
        [Alias("DYNASC_POST")]
        public string _DYNASC_POST { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        #endregion
    }

    /// <summary>
    /// Same naming rule as DYNASC_POST. The property _DYNASC_PRE is renamed only because a member
    /// may not carry its class's name, and the Alias keeps the column name DYNASC_PRE. The key is
    /// mapped to DYNASC_PRE_ID.
    /// </summary>
    [Schema("dbo")]
    public class DYNASC_PRE : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("DYNASC_PRE_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the MSK identifier.
        /// </summary>
        /// <value>
        ///     The MSK identifier.
        /// </value>
        public int? MSK_ID { get; set; }

        /// <summary>
        ///     Gets or sets the dynasc pre.
        /// </summary>
        /// <value>
        ///     The dynasc pre.
        /// </value>
        [Alias("DYNASC_PRE")]
        public string _DYNASC_PRE { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        #endregion
    }

    /// <summary>
    /// Same naming rule as DYNASC_POST and DYNASC_PRE. The underscore prefix exists only because of
    /// the class name, and the Alias maps _DYNASC_SPEC to the DYNASC_SPEC column. The key is mapped
    /// to DYNASC_SPEC_ID.
    /// </summary>
    [Schema("dbo")]
    public class DYNASC_SPEC : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("DYNASC_SPEC_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the MSK identifier.
        /// </summary>
        /// <value>
        ///     The MSK identifier.
        /// </value>
        public int? MSK_ID { get; set; }

        /// <summary>
        ///     Gets or sets the dynasc spec.
        /// </summary>
        /// <value>
        ///     The dynasc spec.
        /// </value>
        [Alias("DYNASC_SPEC")]
        public string _DYNASC_SPEC { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        #endregion
    }

    /// <summary>
    ///     Erstattungsberechtigungsarten
    /// </summary>
    [Schema("dbo")]
    public class EBAS : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("EBAS_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the ebas bez.
        /// </summary>
        /// <value>
        ///     The ebas bez.
        /// </value>
        public string EBAS_BEZ { get; set; }

        /// <summary>
        ///     Gets or sets the ebas select.
        /// </summary>
        /// <value>
        ///     The ebas select.
        /// </value>
        public string EBAS_SELECT { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        #endregion
    }

    /// <summary>
    ///     The ermgruppen
    /// </summary>
    [Schema("dbo")]
    public class ERMGRUPPEN : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("ERMGRUPPEN_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the bez.
        /// </summary>
        /// <value>
        ///     The bez.
        /// </value>
        public string BEZ { get; set; }

        /// <summary>
        ///     Gets or sets the bem.
        /// </summary>
        /// <value>
        ///     The bem.
        /// </value>
        public string BEM { get; set; }

        /// <summary>
        ///     Gets or sets the satz.
        /// </summary>
        /// <value>
        ///     The satz.
        /// </value>
        public decimal? SATZ { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        #endregion
    }

    /// <summary>
    ///     Enthält den eigentlichen Ertrag unabhängig von Kurs oder Anmeldung
    /// </summary>
    [Schema("dbo")]
    public class ERTRAG : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("ERTRAG_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the eba identifier.
        /// </summary>
        /// <value>
        ///     The eba identifier.
        /// </value>
        public int EBAS_ID { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag bez.
        /// </summary>
        /// <value>
        ///     The ertrag bez.
        /// </value>
        public string ERTRAG_BEZ { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag typ.
        /// </summary>
        /// <value>
        ///     The ertrag typ.
        /// </value>
        public string ERTRAG_TYP { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag preis.
        /// </summary>
        /// <value>
        ///     The ertrag preis.
        /// </value>
        public decimal? ERTRAG_PREIS { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag vor.
        /// </summary>
        /// <value>
        ///     The ertrag vor.
        /// </value>
        public string ERTRAG_VOR { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag vortyp.
        /// </summary>
        /// <value>
        ///     The ertrag vortyp.
        /// </value>
        public string ERTRAG_VORTYP { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag stelle.
        /// </summary>
        /// <value>
        ///     The ertrag stelle.
        /// </value>
        public string ERTRAG_STELLE { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag immer.
        /// </summary>
        /// <value>
        ///     The ertrag immer.
        /// </value>
        public string ERTRAG_IMMER { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag nie.
        /// </summary>
        /// <value>
        ///     The ertrag nie.
        /// </value>
        public string ERTRAG_NIE { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag stufe.
        /// </summary>
        /// <value>
        ///     The ertrag stufe.
        /// </value>
        public Int16? ERTRAG_STUFE { get; set; }

        /// <summary>
        ///     Gets or sets the sk.
        /// </summary>
        /// <value>
        ///     The sk.
        /// </value>
        public string SK { get; set; }

        /// <summary>
        ///     Gets or sets the KST.
        /// </summary>
        /// <value>
        ///     The KST.
        /// </value>
        public string KST { get; set; }

        /// <summary>
        ///     Gets or sets the kt.
        /// </summary>
        /// <value>
        ///     The kt.
        /// </value>
        public string KT { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag neutral.
        /// </summary>
        /// <value>
        ///     The ertrag neutral.
        /// </value>
        public string ertrag_neutral { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag mwst identifier.
        /// </summary>
        /// <value>
        ///     The ertrag mwst identifier.
        /// </value>
        public int? ertrag_mwst_id { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag aktiv.
        /// </summary>
        /// <value>
        ///     The ertrag aktiv.
        /// </value>
        public string ERTRAG_AKTIV { get; set; }

        /// <summary>
        ///     Gets or sets the mwst code.
        /// </summary>
        /// <value>
        ///     The mwst code.
        /// </value>
        public string MWST_CODE { get; set; }

        #endregion
    }

    /// <summary>
    /// Row mapping one revenue charge to one enrolment. The primary key property is Id, mapped to
    /// the ERTRAG2ANMELD_ID column by its Alias. ANMELD_ID is the only required foreign key.
    /// ERTRAG_ID is a non-nullable int, so an unset value reaches the database as 0, not NULL.
    /// MWST_BETRAG, SUMME_BRUTTO and SUMME_NETTO carry [Compute], so OrmLite leaves them out of
    /// INSERT and UPDATE statements. They get a value only when a query returns columns of those
    /// names. Being non-nullable decimals, they stay 0 on a freshly built or cloned object until
    /// such a read fills them.
    /// </summary>
    [Schema("dbo")]
    public class ERTRAG2ANMELD : IHasId<int>, IErtrag
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("ERTRAG2ANMELD_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the anmeld identifier.
        /// </summary>
        /// <value>
        ///     The anmeld identifier.
        /// </value>
        [Required]
        public int ANMELD_ID { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag identifier.
        /// </summary>
        /// <value>
        ///     The ertrag identifier.
        /// </value>
        public int ERTRAG_ID { get; set; }

        /// <summary>
        ///     Gets or sets the preis.
        /// </summary>
        /// <value>
        ///     The preis.
        /// </value>
        public decimal? PREIS { get; set; }

        /// <summary>
        ///     Gets or sets the mwst.
        /// </summary>
        /// <value>
        ///     The mwst.
        /// </value>
        public decimal? MWST { get; set; }

        /// <summary>
        ///     Gets or sets the datum.
        /// </summary>
        /// <value>
        ///     The datum.
        /// </value>
        public DateTime? DATUM { get; set; }

        /// <summary>
        ///     Gets or sets the status.
        /// </summary>
        /// <value>
        ///     The status.
        /// </value>
        public string STATUS { get; set; }

        /// <summary>
        ///     Gets or sets the information.
        /// </summary>
        /// <value>
        ///     The information.
        /// </value>
        public string INFO { get; set; }

        /// <summary>
        ///     Gets or sets the typ.
        /// </summary>
        /// <value>
        ///     The typ.
        /// </value>
        public string TYP { get; set; }

        /// <summary>
        ///     Gets or sets the LFD.
        /// </summary>
        /// <value>
        ///     The LFD.
        /// </value>
        public int? LFD { get; set; }

        /// <summary>
        ///     Gets or sets the zahlungsplan.
        /// </summary>
        /// <value>
        ///     The zahlungsplan.
        /// </value>
        public string ZAHLUNGSPLAN { get; set; }

        /// <summary>
        ///     Gets or sets the ermgruppe.
        /// </summary>
        /// <value>
        ///     The ermgruppe.
        /// </value>
        public string ERMGRUPPE { get; set; }

        /// <summary>
        ///     Gets or sets the firma identifier.
        /// </summary>
        /// <value>
        ///     The firma identifier.
        /// </value>
        public int? FIRMA_ID { get; set; }

        /// <summary>
        ///     Gets or sets the rdatum.
        /// </summary>
        /// <value>
        ///     The rdatum.
        /// </value>
        public DateTime? RDATUM { get; set; }

        /// <summary>
        ///     Gets or sets the sdatum.
        /// </summary>
        /// <value>
        ///     The sdatum.
        /// </value>
        public DateTime? SDATUM { get; set; }

        /// <summary>
        ///     Gets or sets the nummer.
        /// </summary>
        /// <value>
        ///     The nummer.
        /// </value>
        public string NUMMER { get; set; }

        /// <summary>
        ///     Gets or sets the ermsatz.
        /// </summary>
        /// <value>
        ///     The ermsatz.
        /// </value>
        public decimal? ERMSATZ { get; set; }

        /// <summary>
        ///     Gets or sets the zahlform.
        /// </summary>
        /// <value>
        ///     The zahlform.
        /// </value>
        public string ZAHLFORM { get; set; }

        /// <summary>
        ///     Gets or sets the adatum.
        /// </summary>
        /// <value>
        ///     The adatum.
        /// </value>
        public DateTime? ADATUM { get; set; }

        /// <summary>
        ///     Gets or sets the bnummer.
        /// </summary>
        /// <value>
        ///     The bnummer.
        /// </value>
        public string BNUMMER { get; set; }

        /// <summary>
        ///     Gets or sets the storno.
        /// </summary>
        /// <value>
        ///     The storno.
        /// </value>
        public string STORNO { get; set; }

        /// <summary>
        ///     Gets or sets the edatum.
        /// </summary>
        /// <value>
        ///     The edatum.
        /// </value>
        public DateTime? EDATUM { get; set; }

        /// <summary>
        ///     Gets or sets the gebucht.
        /// </summary>
        /// <value>
        ///     The gebucht.
        /// </value>
        public string GEBUCHT { get; set; }

        /// <summary>
        ///     Gets or sets the sk.
        /// </summary>
        /// <value>
        ///     The sk.
        /// </value>
        public string SK { get; set; }

        /// <summary>
        ///     Gets or sets the KST.
        /// </summary>
        /// <value>
        ///     The KST.
        /// </value>
        public string KST { get; set; }

        /// <summary>
        ///     Gets or sets the kt.
        /// </summary>
        /// <value>
        ///     The kt.
        /// </value>
        public string KT { get; set; }

        /// <summary>
        ///     Gets or sets the ebas.
        /// </summary>
        /// <value>
        ///     The ebas.
        /// </value>
        public decimal? EBAS { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        /// <summary>
        ///     Gets or sets the automatic.
        /// </summary>
        /// <value>
        ///     The automatic.
        /// </value>
        public string AUTO { get; set; }

        /// <summary>
        ///     Gets or sets the fibu identifier.
        /// </summary>
        /// <value>
        ///     The fibu identifier.
        /// </value>
        public string FIBU_ID { get; set; }

        /// <summary>
        ///     Gets or sets the exportdatum.
        /// </summary>
        /// <value>
        ///     The exportdatum.
        /// </value>
        public DateTime? EXPORT_DATUM { get; set; }

        /// <summary>
        ///     Gets or sets the konto identifier.
        /// </summary>
        /// <value>
        ///     The konto identifier.
        /// </value>
        public int? KONTO_ID { get; set; }

        /// <summary>
        ///     Gets or sets the sepa prenot.
        /// </summary>
        /// <value>
        ///     The sepa prenot.
        /// </value>
        public DateTime? SEPA_PRENOT { get; set; }

        /// <summary>
        ///     Gets or sets the sepa ausfuehrung.
        /// </summary>
        /// <value>
        ///     The sepa ausfuehrung.
        /// </value>
        public DateTime? SEPA_AUSFUEHRUNG { get; set; }

        /// <summary>
        ///     Gets or sets the sepa abgabe.
        /// </summary>
        /// <value>
        ///     The sepa abgabe.
        /// </value>
        public DateTime? SEPA_ABGABE { get; set; }

        /// <summary>
        ///     Gets or sets the sepa prenot printdat.
        /// </summary>
        /// <value>
        ///     The sepa prenot printdat.
        /// </value>
        public DateTime? SEPA_PRENOT_PRINTDAT { get; set; }

        /// <summary>
        ///     Gets or sets the rechnung identifier.
        /// </summary>
        /// <value>
        ///     The rechnung identifier.
        /// </value>
        public int? RECHNUNG_ID { get; set; }

        /// <summary>
        ///     Gets or sets the debitor.
        /// </summary>
        /// <value>
        ///     The debitor.
        /// </value>
        public string DEBITOR { get; set; }

        /// <summary>
        ///     Gets or sets the rechnung.
        /// </summary>
        /// <value>
        ///     The rechnung.
        /// </value>
        public string RECHNUNG { get; set; }

        /// <summary>
        ///     Gets or sets the context identifier.
        /// </summary>
        /// <value>
        ///     The context identifier.
        /// </value>
        public Guid? CONTEXT_ID { get; set; }

        /// <summary>
        ///     Gets or sets the ausgleich identifier.
        /// </summary>
        /// <value>
        ///     The ausgleich identifier.
        /// </value>
        public int? AUSGLEICH_ID { get; set; }

        /// <summary>
        ///     Gets or sets the ausgleich typ.
        /// </summary>
        /// <value>
        ///     The ausgleich typ.
        /// </value>
        public string AUSGLEICH_TYP { get; set; }

        /// <summary>
        ///     Gets or sets the mwst code.
        /// </summary>
        /// <value>
        ///     The mwst code.
        /// </value>
        public string MWST_CODE { get; set; }

        /// <summary>
        ///     Gets or sets the mwst satz.
        /// </summary>
        /// <value>
        ///     The mwst satz.
        /// </value>
        public decimal? MWST_SATZ { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag2 kurs identifier.
        /// </summary>
        /// <value>
        ///     The ertrag2 kurs identifier.
        /// </value>
        public int? ERTRAG2KURS_ID { get; set; }

        /// <summary>
        ///     Gets the mwst betrag.
        /// </summary>
        /// <value>
        ///     The mwst betrag.
        /// </value>
        [Compute]
        public decimal MWST_BETRAG { get; set; }

        /// <summary>
        ///     Gets the summe brutto.
        /// </summary>
        /// <value>
        ///     The summe brutto.
        /// </value>
        [Compute]
        public decimal SUMME_BRUTTO { get; set; }

        /// <summary>
        ///     Gets the summe netto.
        /// </summary>
        /// <value>
        ///     The summe netto.
        /// </value>
        [Compute]
        public decimal SUMME_NETTO { get; set; }

        #endregion

        #region Methods

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        /// <returns></returns>
        public IErtrag Clone()
        {
            // MemberwiseClone makes a shallow copy. Every field here is a value type, a nullable
            // value type, a Guid or an immutable string, so no later change to the copy can reach
            // the source object. The copy keeps the same Id and ROWID, so saving it as a new row
            // needs both reset first. Otherwise it either updates the original row or repeats its
            // ROWID. The [Compute] totals are copied as they stand and are not recalculated.
            return (ERTRAG2ANMELD) MemberwiseClone();
        }

        #endregion
    }

    /// <summary>
    /// This type has no Id property and does not implement IHasId. Besides its column values, a row
    /// can be told apart only by ROWID, the sole required column. ERTRAG_ID and RBGRUPPEN_ID are
    /// nullable, so a row may lack either link.
    /// </summary>
    [Schema("dbo")]
    public class ERTRAG2FIRMERM
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the ertrag identifier.
        /// </summary>
        /// <value>
        ///     The ertrag identifier.
        /// </value>
        public int? ERTRAG_ID { get; set; }

        /// <summary>
        ///     Gets or sets the rbgruppen identifier.
        /// </summary>
        /// <value>
        ///     The rbgruppen identifier.
        /// </value>
        public int? RBGRUPPEN_ID { get; set; }

        /// <summary>
        ///     Gets or sets the betrag.
        /// </summary>
        /// <value>
        ///     The betrag.
        /// </value>
        public decimal? BETRAG { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        #endregion
    }

    /// <summary>
    ///     Enthält den eigentlichen Ertrag unabhängig von Kurs Die Inhalte werden in die Kursbezogene Tabelle eingetragen
    /// </summary>
    [Schema("dbo")]
    public class ERTRAG2KURS : IHasId<int>, IErtrag
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("ERTRAG2KURS_ID")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the kurs identifier.
        /// </summary>
        /// <value>
        ///     The kurs identifier.
        /// </value>
        [Required]
        public int KURS_ID { get; set; }

        /// <summary>
        ///     Gets or sets the ertrag identifier.
        /// </summary>
        /// <value>
        ///     The ertrag identifier.
        /// </value>
        public int ERTRAG_ID { get; set; }

        /// <summary>
        ///     Gets or sets the preis.
        /// </summary>
        /// <value>
        ///     The preis.
        /// </value>
        public decimal? PREIS { get; set; }

        /// <summary>
        ///     Gets or sets the datum.
        /// </summary>
        /// <value>
        ///     The datum.
        /// </value>
        public DateTime? DATUM { get; set; }

        /// <summary>
        ///     Gets or sets the status.
        /// </summary>
        /// <value>
        ///     The status.
        /// </value>
        public string STATUS { get; set; }

        /// <summary>
        ///     Gets or sets the information.
        /// </summary>
        /// <value>
        ///     The information.
        /// </value>
        public string INFO { get; set; }

        /// <summary>
        ///     Gets or sets the typ.
        /// </summary>
        /// <value>
        ///     The typ.
        /// </value>
        public string TYP { get; set; }

        /// <summary>
        ///     Gets or sets the LFD.
        /// </summary>
        /// <value>
        ///     The LFD.
        /// </value>
        public int? LFD { get; set; }

        /// <summary>
        ///     Gets or sets the zahlungsplan.
        /// </summary>
        /// <value>
        ///     The zahlungsplan.
        /// </value>
        public string ZAHLUNGSPLAN { get; set; }

        /// <summary>
        ///     Gets or sets the ebas.
        /// </summary>
        /// <value>
        ///     The ebas.
        /// </value>
        public decimal? EBAS { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        /// <summary>
        ///     Gets or sets the automatic.
        /// </summary>
        /// <value>
        ///     The automatic.
        /// </value>
        public string AUTO { get; set; }

        /// <summary>
        ///     Gets or sets the mwst code.
        /// </summary>
        /// <value>
        ///     The mwst code.
        /// </value>
        public string MWST_CODE { get; set; }

        /// <summary>
        ///     Gets or sets the mwst satz.
        /// </summary>
        /// <value>
        ///     The mwst satz.
        /// </value>
        public decimal? MWST_SATZ { get; set; }

        /// <summary>
        ///     Gets the mwst betrag.
        /// </summary>
        /// <value>
        ///     The mwst betrag.
        /// </value>
        [Compute]
        public decimal MWST_BETRAG { get; set; }

        /// <summary>
        ///     Gets the summe brutto.
        /// </summary>
        /// <value>
        ///     The summe brutto.
        /// </value>
        [Compute]
        public decimal SUMME_BRUTTO { get; set; }

        /// <summary>
        ///     Gets the summe netto.
        /// </summary>
        /// <value>
        ///     The summe netto.
        /// </value>
        [Compute]
        public decimal SUMME_NETTO { get; set; }

        #endregion

        #region Methods

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        /// <returns></returns>
        public virtual IErtrag Clone()
        {
            // Virtual so a derived type can supply its own copy. MemberwiseClone copies the
            // runtime type, so cloning an ERTRAG2KURS_ABW returns an ERTRAG2KURS_ABW with
            // ABW_GRUPPE kept. The cast to ERTRAG2KURS still succeeds for it. Like the enrolment
            // variant, the copy shares Id and ROWID with its source, and both must be reset before
            // inserting it as a separate row.
            return (ERTRAG2KURS) MemberwiseClone();
        }

        #endregion
    }

    /// <summary>
    ///     Enthält den eigentlichen Ertrag unabhängig von Kurs Die Inhalte werden in die Kursbezogene Tabelle eingetragen
    /// </summary>
    [Schema("dbo")]
    public class ERTRAG2KURS_ABW : ERTRAG2KURS
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the abw gruppe.
        /// </summary>
        /// <value>
        ///     The abw gruppe.
        /// </value>
        public string ABW_GRUPPE { get; set; }

        #endregion
    }

    /// <summary>
    /// This type has no Id property and does not implement IHasId. Unlike ERTRAG2FIRMERM, both
    /// ERTRAG_ID and ERMGRUPPEN_ID are required here, so every row names a revenue type and a
    /// discount group. BETRAG may be null.
    /// </summary>
    [Schema("dbo")]
    public class ERTRAG2TEILERM
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the ertrag identifier.
        /// </summary>
        /// <value>
        ///     The ertrag identifier.
        /// </value>
        [Required]
        public int ERTRAG_ID { get; set; }

        /// <summary>
        ///     Gets or sets the ermgruppen identifier.
        /// </summary>
        /// <value>
        ///     The ermgruppen identifier.
        /// </value>
        [Required]
        public int ERMGRUPPEN_ID { get; set; }

        /// <summary>
        ///     Gets or sets the betrag.
        /// </summary>
        /// <value>
        ///     The betrag.
        /// </value>
        public decimal? BETRAG { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        #endregion
    }

    /// <summary>
    ///     Exportierte Datensätze und deren Rückmeldungen
    /// </summary>
    [Schema("dbo")]
    public class EXPORT_DATENSATZ : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("ID")]
        [AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the export lauf identifier.
        /// </summary>
        /// <value>
        ///     The export lauf identifier.
        /// </value>
        [Required]
        public int EXPORT_LAUF_ID { get; set; }

        /// <summary>
        ///     Gets or sets the sid.
        /// </summary>
        /// <value>
        ///     The sid.
        /// </value>
        [Required]
        public int SID { get; set; }

        /// <summary>
        ///     Gets or sets the transaction identifier.
        /// </summary>
        /// <value>
        ///     The transaction identifier.
        /// </value>
        public string TRANSACTION_ID { get; set; }

        /// <summary>
        ///     Gets or sets the external identifier.
        /// </summary>
        /// <value>
        ///     The external identifier.
        /// </value>
        public string EXTERNAL_ID { get; set; }

        /// <summary>
        ///     Gets or sets the verarbeitung erfolgt.
        /// </summary>
        /// <value>
        ///     The verarbeitung erfolgt.
        /// </value>
        public string VERARBEITUNG_ERFOLGT { get; set; }

        /// <summary>
        ///     Gets or sets the verarbeitung fehler.
        /// </summary>
        /// <value>
        ///     The verarbeitung fehler.
        /// </value>
        public string VERARBEITUNG_FEHLER { get; set; }

        /// <summary>
        ///     Gets or sets the statusmessage.
        /// </summary>
        /// <value>
        ///     The statusmessage.
        /// </value>
        public string STATUSMESSAGE { get; set; }

        /// <summary>
        ///     Gets or sets the output raw.
        /// </summary>
        /// <value>
        ///     The output raw.
        /// </value>
        public string OUTPUT_RAW { get; set; }

        /// <summary>
        ///     Gets or sets the response raw.
        /// </summary>
        /// <value>
        ///     The response raw.
        /// </value>
        public string RESPONSE_RAW { get; set; }

        #endregion
    }

    /// <summary>
    ///     Export Lauf
    /// </summary>
    [Schema("dbo")]
    public class EXPORT_LAUF : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("ID")]
        [AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the verfahren identifier.
        /// </summary>
        /// <value>
        ///     The verfahren identifier.
        /// </value>
        [Required]
        public int VERFAHREN_ID { get; set; }

        /// <summary>
        ///     Gets or sets the mandant identifier.
        /// </summary>
        /// <value>
        ///     The mandant identifier.
        /// </value>
        [Required]
        public int MANDANT_ID { get; set; }

        /// <summary>
        ///     Gets or sets the transaction identifier.
        /// </summary>
        /// <value>
        ///     The transaction identifier.
        /// </value>
        public string TRANSACTION_ID { get; set; }

        /// <summary>
        ///     Gets or sets the external identifier.
        /// </summary>
        /// <value>
        ///     The external identifier.
        /// </value>
        public string EXTERNAL_ID { get; set; }

        /// <summary>
        ///     Gets or sets the deleted.
        /// </summary>
        /// <value>
        ///     The deleted.
        /// </value>
        public string DELETED { get; set; }

        /// <summary>
        ///     Gets or sets the storniert.
        /// </summary>
        /// <value>
        ///     The storniert.
        /// </value>
        public string STORNIERT { get; set; }

        /// <summary>
        ///     Gets or sets the start.
        /// </summary>
        /// <value>
        ///     The start.
        /// </value>
        public DateTime? START { get; set; }

        /// <summary>
        ///     Gets or sets the ende.
        /// </summary>
        /// <value>
        ///     The ende.
        /// </value>
        public DateTime? ENDE { get; set; }

        /// <summary>
        ///     Gets or sets the anz verarbeitung ges.
        /// </summary>
        /// <value>
        ///     The anz verarbeitung ges.
        /// </value>
        public int? ANZ_VERARBEITUNG_GES { get; set; }

        /// <summary>
        ///     Gets or sets the anz verarbeitung ok.
        /// </summary>
        /// <value>
        ///     The anz verarbeitung ok.
        /// </value>
        public int? ANZ_VERARBEITUNG_OK { get; set; }

        /// <summary>
        ///     Gets or sets the anz verarbeitung fehler.
        /// </summary>
        /// <value>
        ///     The anz verarbeitung fehler.
        /// </value>
        public int? ANZ_VERARBEITUNG_FEHLER { get; set; }

        /// <summary>
        ///     Gets or sets the report path.
        /// </summary>
        /// <value>
        ///     The report path.
        /// </value>
        public string REPORT_PATH { get; set; }

        #endregion
    }

    /// <summary>
    ///     Export Mandant
    /// </summary>
    [Schema("dbo")]
    public class EXPORT_MANDANT : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("ID")]
        [AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the benutzer kennung.
        /// </summary>
        /// <value>
        ///     The benutzer kennung.
        /// </value>
        public string BENUTZER_KENNUNG { get; set; }

        /// <summary>
        ///     Gets or sets the mandant kennung.
        /// </summary>
        /// <value>
        ///     The mandant kennung.
        /// </value>
        public string MANDANT_KENNUNG { get; set; }

        #endregion
    }

    /// <summary>
    ///     Export Verfahren
    /// </summary>
    [Schema("dbo")]
    public class EXPORT_VERFAHREN : IHasId<int>
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        [Alias("ID")]
        [AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the typ identifier.
        /// </summary>
        /// <value>
        ///     The typ identifier.
        /// </value>
        [Required]
        public int TYP_ID { get; set; }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        public string NAME { get; set; }

        /// <summary>
        ///     Gets or sets the name2.
        /// </summary>
        /// <value>
        ///     The name2.
        /// </value>
        public string NAME2 { get; set; }

        /// <summary>
        ///     Gets or sets the version.
        /// </summary>
        /// <value>
        ///     The version.
        /// </value>
        public string VERSION { get; set; }

        #endregion
    }

    /// <summary>
    ///     Enthält für eine Gruppen die Rechte an einzelnen Feldern Abhängigkeit zwischen Feldern zur Laufzeit wird nicht
    ///     berücksichtigt
    /// </summary>
    [Schema("dbo")]
    public class FIELD_RECHTE
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the BGRP identifier.
        /// </summary>
        /// <value>
        ///     The BGRP identifier.
        /// </value>
        [Required]
        public int BGRP_ID { get; set; }

        /// <summary>
        ///     Gets or sets the MSK identifier.
        /// </summary>
        /// <value>
        ///     The MSK identifier.
        /// </value>
        [Required]
        public int MSK_ID { get; set; }

        /// <summary>
        ///     Gets or sets the name of the MSK fields.
        /// </summary>
        /// <value>
        ///     The name of the MSK fields.
        /// </value>
        [Required]
        public string MSK_FIELDS_NAME { get; set; }

        /// <summary>
        ///     Gets or sets the field value.
        /// </summary>
        /// <value>
        ///     The field value.
        /// </value>
        [Required]
        public string FIELD_VALUE { get; set; }

        /// <summary>
        ///     Gets or sets the erlaubt.
        /// </summary>
        /// <value>
        ///     The erlaubt.
        /// </value>
        [Required]
        public string ERLAUBT { get; set; }

        /// <summary>
        ///     Gets or sets the rowid.
        /// </summary>
        /// <value>
        ///     The rowid.
        /// </value>
        [Required]
        public Guid ROWID { get; set; }

        #endregion
    }
}
