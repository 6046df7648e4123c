/*
 * Maps HLVORNAMEN rows keyed by a caller-assigned int id. Its property names match the column
 * names directly, so no Alias is needed.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
    public class HLVORNAMEN
    {
        [Required]
        [PrimaryKey]
        public int id { get; set; }
        public string Vorname { get; set; }
        public string Geschlecht { get; set; }
        /// <summary>
        /// Nullable&lt;DateTime&gt; is the same type as DateTime?, so these columns store NULL when
        /// unset.
        /// </summary>
        public Nullable<DateTime> erfasstam { get; set; }
        public string erfasstvon { get; set; }
        public Nullable<DateTime> bearbdatum { get; set; }
        public string bearbeiter { get; set; }
    }
}
