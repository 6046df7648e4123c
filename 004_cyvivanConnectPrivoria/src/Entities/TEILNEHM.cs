/*
 * Row entity that implements both the IPerson contract and the creation and modification stamp
 * contracts, keyed by the integer NR rather than an ID column. Besides the IPerson fields it adds
 * many optional columns, and their nullable types keep unset values null instead of defaulting.
 * Its creation stamp maps to ErstelltDatum and ErstelltVon, unlike the erfasstam and erfasstvon
 * columns of the other entities here, so each class needs its own Alias attributes. ToString
 * delegates to GetSortKey, so any string conversion shows that key.
 */
using ServiceStack.DataAnnotations;
using System;



namespace cyvivan.Connect.Privoria.Entities
{
    public class TEILNEHM : IHasCreatedDate, IPerson
    {
        /// <summary>
        /// Returns whatever GetSortKey yields for this record; that format is defined there, not in
        /// this class.
        /// </summary>
        public override string ToString()
        {
            return this.GetSortKey();
        }

        /// <summary>
        /// NR is the required primary key and also satisfies IPerson.NR.
        /// </summary>
        [Required]
        [PrimaryKey]
        public int NR { get; set; }
        public string SUCHBEGRIFF { get; set; }
        public string NAME { get; set; }
        public string VORNAME { get; set; }
        public string ZUSATZ { get; set; }
        public string ZUSATZ2 { get; set; }
        public string ORT { get; set; }
        public string STRASSE { get; set; }
        public string TEL_ANZEIGE { get; set; }
        public string TEL2_ANZEIGE { get; set; }
        public string FAX_ANZEIGE { get; set; }
        public string EMAIL_ANZEIGE { get; set; }
        public string GESCHLECHT { get; set; }
        public DateTime? GEBDAT { get; set; }
        public string GEBJAHR { get; set; }
        public string ALTERSKL { get; set; }
        public string BERUF { get; set; }
        public string BANKBEZ { get; set; }
        public string KONTO { get; set; }
        public string BLZ { get; set; }
        public short? ERM_GRUND { get; set; }
        public DateTime? ERM_ENDE { get; set; }
        public short? ERM_PROZ { get; set; }
        public double? GUTHABEN { get; set; }
        public string KONTONAME { get; set; }
        public string KZ_TEXT { get; set; }
        public string PERS_NR { get; set; }
        public string ANSPRACHE { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        public string NATION { get; set; }
        public string STAATSANG { get; set; }
        public string BUNDESLAND { get; set; }
        public string FIRMA_TEL { get; set; }
        public string RCHG_ADR_1 { get; set; }
        public string RCHG_ADR_2 { get; set; }
        public string RCHG_ADR_3 { get; set; }
        public string RCHG_ADR_4 { get; set; }
        public string RCHG_ADR_5 { get; set; }
        public string RCHG_ADR_6 { get; set; }
        public string RCHG_ADR_7 { get; set; }
        public string GEBURTSORT { get; set; }
        public DateTime? LAST_ERTEILT { get; set; }
        /// <summary>
        /// Stored as its own column; nothing in this class builds it from NAME and VORNAME.
        /// </summary>
        public string NAME_VORNAME { get; set; }
        public string ANREDE { get; set; }
        public string MOBIL_ANZEIGE { get; set; }
        public string INFO_INTERN { get; set; }
        public string BIC { get; set; }
        public string IBAN { get; set; }
        /// <summary>
        /// The column names differ from the property names here, so queries written against the raw
        /// table must use ErstelltDatum and ErstelltVon.
        /// </summary>
        [Alias("ErstelltDatum")]
        public DateTime? ERSTELLTAM { get; set; }
        [Alias("ErstelltVon")]
        public string ERSTELLTVON { get; set; }
        public string KRIT1 { get; set; }
        public string GEBURTSLAND { get; set; }
        public string NAME_TITEL { get; set; }
        public string Newsl_Erlaubt { get; set; }
        public string Newsl_Erlart { get; set; }
        public string Newsl_AnlBearb { get; set; }
        public DateTime? Newsl_AnlDatum { get; set; }
        public string Newsl_Bemerk { get; set; }
        public string MF_MUTTERSPR { get; set; }
        public string anm_sperre { get; set; }
        public string SEPA { get; set; }
        public string sprache { get; set; }
        public int? rchg_adr_nr { get; set; }
    }
}
