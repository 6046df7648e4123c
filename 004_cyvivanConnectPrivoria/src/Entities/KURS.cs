using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    /// <summary>
    /// A course of the attendance data (PrivoriaDbContext.Kurs/Kurse): key, feature 4 and whether it is confirmed ("J").
    /// </summary>
    public class KURS
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string MERKMAL_4 { get; set; }
        public string KONFIRMIERT { get; set; }
    }
}
