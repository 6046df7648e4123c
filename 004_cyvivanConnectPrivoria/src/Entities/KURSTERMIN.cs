using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    /// <summary>
    /// A date of a course (KID) in the attendance data (PrivoriaDbContext.KursTermin): day, begin, duration in minutes,
    /// room, and the marker STUNDENKENNZ ("V": not held).
    /// </summary>
    public class KURSTERMIN
    {
        [PrimaryKey]
        public int ID { get; set; }
        public int KID { get; set; }
        public string KTKENNZ { get; set; }
        public DateTime? AENDERTAM { get; set; }
        public DateTime DATUM { get; set; }
        public DateTime? DBEGINN { get; set; }
        public int? DDAUER { get; set; }
        public int? RAID { get; set; }
        public string STUNDENKENNZ { get; set; }
    }
}
