/*
 * Maps one row of the ADR_PERS table for OrmLite, with one column per property. ID is a key the
 * caller sets, because no AutoIncrement or sequence is declared. Aliases give four properties
 * different column names, which keeps the upper-case names ERSTELLTAM, ERSTELLTVON, BEARBEITER and
 * BEARBDATUM the same as on ADRESSEN.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class ADR_PERS : IHasCreatedDate, IHasModifiedDate
    {
        /// <summary>
        /// The caller sets this key, and Required makes the column NOT NULL.
        /// </summary>
        [Required, PrimaryKey]
        public int ID { get; set; } //not nullable

        /// <summary>
        /// This is int?, so a row may have no Adrnr, and null is written as NULL.
        /// </summary>
        public int? Adrnr { get; set; }
        public string Name { get; set; }
        public string Vorname { get; set; }
        public string Zusatz1 { get; set; }
        public string Zusatz2 { get; set; }
        public string Strasse { get; set; }
        public string Ort { get; set; }
        public string Geschlecht { get; set; }
        public string Anrede { get; set; }
        public string Ansprache { get; set; }
        public string Zimmer { get; set; }
        public string Stelle { get; set; }
        public string Telefon { get; set; }
        public string Mobil { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// Alias maps BEARBEITER, and BEARBDATUM below, to the columns Bearbeiter and Bearbdatum.
        /// Property and column names differ only in case.
        /// </summary>
        [Alias("Bearbeiter")]
        public string BEARBEITER { get; set; }
        [Alias("Bearbdatum")]
        public DateTime? BEARBDATUM { get; set; }
        public string Titel { get; set; }
        public string Nation { get; set; }
        public string Typ { get; set; }
        public DateTime? Gebdatadr { get; set; }
        public int? Sort { get; set; }
        public string Info_Intern { get; set; }
        public string Zustmitarb { get; set; }
        public string Newsl_Erlaubt { get; set; }
        public string Newsl_Anlbearb { get; set; }
        public DateTime? Newsl_Anldatum { get; set; }
        public string Newsl_Erlart { get; set; }
        public string Newsl_Bemerk { get; set; }
        /// <summary>
        /// ERSTELLTAM and ERSTELLTVON are stored in the columns Erstelltdatum and Erstelltvon.
        /// </summary>
        [Alias("Erstelltdatum")]
        public DateTime? ERSTELLTAM { get; set; }
        [Alias("Erstelltvon")]
        public string ERSTELLTVON { get; set; }
        public string Brat_Pass { get; set; }
        public string Flowfactdsn { get; set; }
        public string Dienst_Adr { get; set; }
        public int? Vertreterid { get; set; }
        public int? Praktikumansprid { get; set; }
        public string Inaktiv { get; set; }
        public DateTime? Dse_Unterschrieben_Datum { get; set; }
        public string Dse_Unterschrieben_Bearbeiter { get; set; }
        public string Dse_Unterschrieben_Weg { get; set; }
        public DateTime? Dse_Widerrufen_Datum { get; set; }
        public string Dse_Widerrufen_Bearbeiter { get; set; }
        public string Dse_Widerrufen_Weg { get; set; }
    }
}
