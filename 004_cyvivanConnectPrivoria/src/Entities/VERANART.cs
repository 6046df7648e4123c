/*
 * Has the same shape as the other small entities, with ID, KENNZ, TEXT and both stamp pairs
 * aliased to erfasstam and erfasstvon, plus three Web columns and two further string columns.
 */
using ServiceStack.DataAnnotations;
using System;
using System.Diagnostics.CodeAnalysis;

namespace cyvivan.Connect.Privoria.Entities
{
    public class VERANART : IHasCreatedDate
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        public string KENNZ { get; set; }
        public string TEXT { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        /// <summary>
        /// These carry no attributes, so ServiceStack maps them to columns with the same names.
        /// </summary>
        public string WebFilter { get; set; }
        public string WebText { get; set; }
        public string WebStdFilter { get; set; }
        [Alias("erfasstam")]
        public DateTime? ERSTELLTAM { get; set; }
        [Alias("erfasstvon")]
        public string ERSTELLTVON { get; set; }
        public string kurstag_stat { get; set; }
        public string veranartlang { get; set; }
    }
}
