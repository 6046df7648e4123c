/*
 * Maps KENNZ_AD rows that have no [PrimaryKey] attribute and no Id property, with NR, TYP and
 * KENNZ required.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.DesignPatterns.Model;
using ServiceStack.Model;
using System;

namespace cyvivan.Connect.Privoria.Entities
{
    public class KENNZ_AD : IHasModifiedDate
    {
        /// <summary>
        /// Since no key is marked and there is no Id property, OrmLite takes the first property,
        /// NR, as the primary key by convention. Reordering properties would change that key.
        /// </summary>
        [Required]
        public string NR { get; set; }
        [Required]
        public string TYP { get; set; }
        [Required]
        public Int16 KENNZ { get; set; }
        public string TEXT { get; set; }

        //Extra properties only available on CYVIVAN.Connect
        public Int32? nr_int { get; set; }

        //IHasModifiedDate
        string IHasModifiedDate.BEARBEITER { get; set; }
        /// <summary>
        /// BEARBEITER and BEARBDATUM are implemented explicitly, so they are reachable only through
        /// an IHasModifiedDate reference and are not public properties of KENNZ_AD. OrmLite's
        /// mapping reads public properties.
        /// </summary>
        DateTime? IHasModifiedDate.BEARBDATUM { get; set; }
    }
}
