namespace cyvivan.Connect.Privoria.Entities
{
    /// <summary>
    /// The attendance reasons in English (the columns of TUSR1).
    /// </summary>
    public class TUSR1_EN : TUSR1
    {
    }
}
