/*
 * Maps Onlinemeetings rows for OrmLite. Id is AutoIncrement but names no sequence, unlike the
 * other generated keys here, so the dialect's default for generated keys applies.
 */
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class Onlinemeetings
    {
        [AutoIncrement, PrimaryKey]
        public int Id { get; set; }

        public string Kursnr { get; set; }
        public string Link { get; set; }
        public string Meetingid { get; set; }
        public string Passwort { get; set; }
        public string Rufnummer { get; set; }
        public string Tncode { get; set; }
        public string Modcode { get; set; }
    }
}
