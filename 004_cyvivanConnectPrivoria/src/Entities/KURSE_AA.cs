/*
 * Maps a table keyed by the string Nr through ServiceStack OrmLite. It holds texts and int codes
 * for target group, prerequisites, goal, method, school, education and degree kind, an age range
 * in months, and registration start and end settings. Every column starts as null, and nothing is
 * generated on insert.
 */
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{   
    public class KURSE_AA
    {
        [Required]
        [PrimaryKey]
        public string Nr { get; set; } = null;
        public string Zielgruppe { get; set; } = null;
        public string Voraussetzungen { get; set; } = null;
        public string Ziel { get; set; } = null;
        public string Methode { get; set; } = null;
        public string Anmelde { get; set; } = null;
        public string Kostenfreitxt { get; set; } = null;
        public int? SchulArt { get; set; } = null;
        public int? BildungsArt { get; set; } = null;
        public int? AbschlussArt { get; set; } = null;
        public string AbschlussBez { get; set; } = null;
        public string knr_extern { get; set; } = null;
        /// <summary>
        /// monataltvon and monataltbis form a month range. Nothing here checks that the start is
        /// not after the end.
        /// </summary>
        public int? monataltvon { get; set; } = null;
        public int? monataltbis { get; set; } = null;
        public System.DateTime? anm_beginn { get; set; } = null;
        public string anm_begtxt { get; set; } = null;
        public int? anm_begsperre { get; set; } = null;
        public string anm_begmanu { get; set; } = null;
        public string anm_endtxt { get; set; } = null;
        public int? anm_endsperre { get; set; } = null;
    }
}
