using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    /// <summary>
    /// The participant of a booking (view PARTICIPANT): booking, course number and the person.
    /// </summary>
    [Alias("PARTICIPANT")]
    public class Participant
    {
        public int BELEGID { get; set; }
        public string KNR { get; set; }
        public string PNR { get; set; }
        public string VORNAME { get; set; }
        public string NACHNAME { get; set; }

        [Ignore]
        public PERSON PERSON => new PERSON { PNR = PNR, VORNAME = VORNAME, NACHNAME = NACHNAME };
    }
}
