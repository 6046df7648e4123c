/*
 * Maps a table row to a plain data object for ServiceStack OrmLite, with no logic of its own;
 * Alias attributes link properties to columns whose names differ.
 */
using System;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
    public class MWST : IHasCreatedDate, IHasModifiedDate, IHasId<int>
    {
        /// <summary>
        /// Fills IHasId&lt;int&gt; and is stored in column ID.
        /// </summary>
        [Alias("ID")]
        public int Id { get; set; }
        public int? SCHLUESSEL { get; set; }
        public string TEXT { get; set; }
        public double? PROZENTE { get; set; }
        public double? ANTEIL { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        /// <summary>
        /// OrmLite reads and writes this property through column ERFASSTAM, not ERSTELLTAM.
        /// </summary>
        [Alias("ERFASSTAM")]
        public DateTime? ERSTELLTAM { get; set; }
        [Alias("ERFASSTVON")]
        public string ERSTELLTVON { get; set; }
        public string FIBU_KENNZ { get; set; }
        public string INAKTIV { get; set; }
        public int? RKSVTYP { get; set; }
        /// <summary>
        /// Not nullable, unlike most columns, so an unset value is 0.
        /// </summary>
        public int CATEGORY_CODE { get; set; }
        public string EXEMPTION_REASON { get; set; }
    }
}
