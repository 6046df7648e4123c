namespace cyvivan.Connect.Privoria
{
    /// <summary>
    /// Autowired into GlobalInfos (its property DbRecoveryHelper); the repositories call nothing on it.
    /// </summary>
    public class DbRecoveryHelper
    {
    }
}
