/*
 * Maps one row of the ADRESSEN table for ServiceStack OrmLite. OrmLite takes the table name from
 * the class name and one column from each public property. Names match unless an Alias attribute
 * gives another name. NR is the key, and the caller must set it, because it has no AutoIncrement
 * or sequence. Every other property is a reference type or a nullable value type, so a NULL in any
 * column reads back as null and does not break the mapping.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class ADRESSEN : IHasCreatedDate, IHasModifiedDate
    {
        /// <summary>
        /// Required makes OrmLite create this column as NOT NULL. PrimaryKey makes it the key for
        /// single-row reads, updates and deletes. Since an int defaults to 0, a new row whose NR
        /// was never set is written with key 0.
        /// </summary>
        [Required, PrimaryKey]
        public int NR { get; set; } //not nullable

        public string KURZBEZ { get; set; }
        public string NAME { get; set; }
        public string VORNAME { get; set; }
        public string ZUSATZ { get; set; }
        public string NAME_2 { get; set; }
        public string NAME_3 { get; set; }
        public string STRASSE { get; set; }
        public string ORT { get; set; }
        public string TITEL { get; set; }
        public string TEL_ANZEIGE { get; set; }
        public string TEL2_ANZEIGE { get; set; }
        public string FAX_ANZEIGE { get; set; }
        public string EMAIL_ANZEIGE { get; set; }
        public string ANREDE { get; set; }
        public string GESCHLECHT { get; set; }
        public string ANSPRACHE { get; set; }
        public string NATION { get; set; }
        public string BERUF { get; set; }
        public string BANKBEZ { get; set; }
        public string BLZ { get; set; }
        public string KONTO { get; set; }
        public string KONTOINH { get; set; }
        public string BEARBEITER { get; set; }
        /// <summary>
        /// A nullable DateTime turns a NULL column into null, so code that reads it must allow for
        /// a missing date.
        /// </summary>
        public DateTime? BEARBDATUM { get; set; }
        public string NAME_VORNAME { get; set; }
        public string WWW_ANZEIGE { get; set; }
        public string TYP { get; set; }
        public string AUSWAHL { get; set; }
        public DateTime? EINGANG { get; set; }
        public DateTime? CHANGE { get; set; }
        public string BRANCHE { get; set; }
        public string MOBIL_ANZEIGE { get; set; }
        public string FAX2_ANZEIGE { get; set; }
        public string Info { get; set; }
        public string BIC { get; set; }
        public string IBAN { get; set; }
        public string Adrwahl1 { get; set; }
        public string Adrwahl2 { get; set; }
        public string Adrwahl3 { get; set; }
        public string Adrwahl4 { get; set; }
        public string Adrwahl5 { get; set; }
        public string Adrwahl6 { get; set; }
        public string Adrwahl7 { get; set; }
        public string Adrwahl8 { get; set; }
        public string Adrwahl9 { get; set; }
        public string Adrwahl0 { get; set; }
        /// <summary>
        /// Alias binds this property to the column Erstelltdatum. OrmLite reads and writes that
        /// column while C# code keeps the name ERSTELLTAM. Renaming the property leaves the SQL
        /// unchanged, but editing the alias text changes which column is used.
        /// </summary>
        [Alias("Erstelltdatum")]
        public DateTime? ERSTELLTAM { get; set; }
        /// <summary>
        /// In the same way, ERSTELLTVON reads and writes the column Erstelltvon.
        /// </summary>
        [Alias("Erstelltvon")]
        public string ERSTELLTVON { get; set; }
        /// <summary>
        /// This is int? rather than int, so a NULL column does not read as 0, and null is written
        /// back as NULL.
        /// </summary>
        public int? Progheft { get; set; }
        public string Progheftbem { get; set; }
        public DateTime? Gebdat { get; set; }
        public string Nowerbung { get; set; }
        public string H_Kategorie { get; set; }
        /// <summary>
        /// This is a nullable double, so the column is held as a floating-point number and null
        /// stands for an empty column.
        /// </summary>
        public double? H_Preis_EZ { get; set; }
        public double? H_Preis_DZ { get; set; }
        public string H_Besonderheiten { get; set; }
        public string H_Info { get; set; }
        public string H_Anfahrttext { get; set; }
        public string H_Anfahrtlink { get; set; }
        public string Name_Titel { get; set; }
        public string Spmarketing { get; set; }
        public string Bescherw { get; set; }
        public string Ustid { get; set; }
        public string Newsl_Erlaubt { get; set; }
        public string Newsl_Erlart { get; set; }
        public string Newsl_Anlbearb { get; set; }
        public DateTime? Newsl_Anldatum { get; set; }
        public string Newsl_Bemerk { get; set; }
        public string Versand { get; set; }
        public string Bemerkung { get; set; }
        public string Abteilung { get; set; }
        public DateTime? Progheftveram { get; set; }
        public int? Mandant { get; set; }
        public string Verstorben { get; set; }
        public string Adrwahl11 { get; set; }
        public string Adrwahl12 { get; set; }
        public string Adrwahl13 { get; set; }
        public string Adrwahl14 { get; set; }
        public string Adrwahl15 { get; set; }
        public string Adrwahl16 { get; set; }
        public string Sepa { get; set; }
        public int? Rvkennzeichnung { get; set; }
        public string Rvkonto { get; set; }
        public string Rvkostenstelle { get; set; }
        public string Ortsteil { get; set; }
        public string Kdnr_Extern { get; set; }
        public string Istcaterer { get; set; }
        public double? Cateringsatz { get; set; }
        public string Cateringbemerkung { get; set; }
        public DateTime? Dse_Unterschrieben_Datum { get; set; }
        public string Dse_Unterschrieben_Bearbeiter { get; set; }
        public string Dse_Unterschrieben_Weg { get; set; }
        public DateTime? Dse_Widerrufen_Datum { get; set; }
        public string Dse_Widerrufen_Bearbeiter { get; set; }
        public string Dse_Widerrufen_Weg { get; set; }
    }
}
