/*
 * Maps Kurse2 rows for OrmLite. The key is the string Nr, unlike the integer keys of the other
 * entities. The row also has nullable Vhscloud_ and Webinar_ columns.
 */
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class Kurse2
    {
        /// <summary>
        /// Required keeps the key column NOT NULL; the key is text and the caller sets it.
        /// </summary>
        [Required, PrimaryKey]
        public string Nr { get; set; } //not nullable

        public string Vhscloud_Weitergabe { get; set; }
        public string Vhscloud_Aktiv { get; set; }
        public string Vhscloud_Kurscode { get; set; }
        public string Webinarkey { get; set; }
        public string Webinar_Link { get; set; }
        public string Webinar_Rufnummer { get; set; }
        public string Webinar_Tncode { get; set; }
        public string Webinar { get; set; }
        public string Webinar_Meetingid { get; set; }
        public string Webinar_Passwort { get; set; }
        public int? Webinar_Softwareid { get; set; }
        public int? Tnonlinemax { get; set; }
        public int? Onlinemeetingid { get; set; }
        public string Dvv_Digitalinhalt { get; set; }
        /// <summary>
        /// A byte[] maps to a binary column, and null stands for an empty one.
        /// </summary>
        public byte[] Onlineinfostream { get; set; }
        public string Onlineinfotext { get; set; }
    }
}
