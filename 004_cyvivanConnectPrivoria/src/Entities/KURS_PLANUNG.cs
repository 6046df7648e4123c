/*
 * Maps Kurs_Planung rows for OrmLite with a generated Id and the nullable integers Tnrefuk and
 * Hlid.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class Kurs_Planung : IHasModifiedDate
    {
        /// <summary>
        /// The constant is public, so other code can use the same sequence name that supplies Id
        /// through the Sequence attribute below.
        /// </summary>
        public const string ORACLE_PK_SEQUENCE_NAME = "SEQ_GEN_HLKURS_PLANUNG";
        
        [AutoIncrement, PrimaryKey, Sequence(ORACLE_PK_SEQUENCE_NAME)]
        public int Id { get; set; }
        public string Knr { get; set; }
        public int? Tnrefuk { get; set; }
        public int? Hlid { get; set; }
        public string Bemerkung { get; set; }
        public string Eintragvon { get; set; }
        public DateTime? Eintragam { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? BEARBDATUM { get; set; }
    }
}
