namespace cyvivan.Connect.Privoria.Entities
{
    /// <summary>
    /// A person of the attendance data (PrivoriaDbContext.Person): key BPTID, person number and name.
    /// </summary>
    public class PERSON
    {
        public int BPTID { get; set; }
        public string PNR { get; set; }
        public string VORNAME { get; set; }
        public string NACHNAME { get; set; }
    }
}
