using System;

namespace cyvivan.Connect.Privoria.Entities
{
    /// <summary>
    /// Attendance reasons recorded per course date (KEY1) and state code (KEY2), with time and note.
    /// </summary>
    public class TUSR1
    {
        public int KEY1 { get; set; }
        public string KEY2 { get; set; }
        public DateTime? DATUM { get; set; }
        public int? HOUR { get; set; }
        public int? MINUTES { get; set; }
        public string HINWEIS { get; set; }
    }
}
