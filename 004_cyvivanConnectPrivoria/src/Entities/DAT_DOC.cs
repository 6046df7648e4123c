/*
 * Maps DAT_DOC rows for OrmLite with a generated LfdNr key. Five properties use aliases, so the C#
 * names ERSTELLTAM, ERSTELLTVON, BEARBDATUM, BEARBEITER and ERFASSTAM point at columns with
 * different names.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class DAT_DOC : IHasCreatedDate, IHasModifiedDate
    {
        /// <summary>
        /// The constant is public, so other code can use the same sequence name as the key
        /// attribute. Changing it changes which sequence supplies new LfdNr values.
        /// </summary>
        public const string ORACLE_PK_SEQUENCE_NAME = "SEQ_AUTO_DAT_DOC";
        
        [AutoIncrement, PrimaryKey, Sequence(ORACLE_PK_SEQUENCE_NAME)]
        public int LfdNr { get; set; }
        public string Nr { get; set; }
        public string Typ { get; set; }
        public DateTime? Datum { get; set; }
        public string Knr { get; set; }
        public string Beschreibung { get; set; }
        public string DatNamVorlage { get; set; }
        public string PfadVorlage { get; set; }
        public string DatNamDok { get; set; }
        public string PfadDok { get; set; }
        public string VersandtAls { get; set; }
        public string DokumentTyp { get; set; }
        public string Em_Betreff { get; set; }
        public string INFO { get; set; }
        public string Em_Text { get; set; }
        public string TypTxt { get; set; }
        public int? ansprechid { get; set; }
        public int? datnamnr { get; set; }
        public string easydocref { get; set; }
        public string verantwortlicher { get; set; }
        public int? kategorieid { get; set; }
        public string uebernkurskopie { get; set; }
        public string em_adresse { get; set; }
        public int? angebotsid { get; set; }
        public string versandviamail { get; set; }
        /// <summary>
        /// On this type, ERSTELLTAM reads and writes the column VersandtAm, and ERSTELLTVON reads
        /// and writes VersandtVom, not columns named Erstellt.
        /// </summary>
        [Alias("VersandtAm")]
        public DateTime? ERSTELLTAM { get; set; }
        [Alias("VersandtVom")]
        public string ERSTELLTVON { get; set; }
        [Alias("bearbeitetam")]
        public DateTime? BEARBDATUM { get; set; }
        [Alias("bearbeitetvon")]
        public string BEARBEITER { get; set; }
        [Alias("erfasstam")]
        public DateTime? ERFASSTAM { get; set; }
    }
}
