/*
 * Maps the table KENNZ to the class dbKENNZ through Alias. C# would not allow the property KENNZ
 * inside a class also named KENNZ.
 */
using ServiceStack.DataAnnotations;
using System;

namespace cyvivan.Connect.Privoria.Entities
{
    [Alias("KENNZ")]
    public class dbKENNZ : IHasCreatedDate, IHasModifiedDate
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; } = 0;
        public int? KENNZ { get; set; } = null;
        public string TEXT { get; set; } = null;
        public string BEARBEITER { get; set; } = null;
        public DateTime? BEARBDATUM { get; set; } = null;
        public string warnung { get; set; } = null;

        /// <summary>
        /// The creation date and user are read from and written to the columns erfasstam and
        /// erfasstvon.
        /// </summary>
        [Alias("erfasstam")]
        public DateTime? ERSTELLTAM { get; set; } = null;

        [Alias("erfasstvon")]
        public string ERSTELLTVON { get; set; } = null;

        public int? sort { get; set; } = null;

    }
}
