namespace cyvivan.Connect.LISSY
{
    /// <summary>The LISSY masks (screens, Constants.Mask) whose extra fields the repositories read and write.</summary>
    public enum MskContext
    {
        Teilnehmer = Constants.Mask.TEILNEHMER_P,
        Lecturer = Constants.Mask.DOZENT_P,
        Organization = Constants.Mask.FIRMA,
        Course = Constants.Mask.KURS,
        Adress = Constants.Mask.ADRESSEN,
    }
}
