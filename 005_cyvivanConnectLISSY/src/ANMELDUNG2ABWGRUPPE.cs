using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  ///   Verknüpfung ANMELDUNG: Anmeldungen2AbweichungsGruppen
  /// </summary>
  public class ANMELDUNG2ABWGRUPPE
  {
    /// <summary>
    /// ANMELDUNG.ID
    /// </summary>
    public int ANMELD_ID { get; set; }

    /// <summary>
    /// Gruppe
    /// </summary>
    public string ABW_GRUPPE { get; set; }
  } // end of public class ANMELDUNG2ABWGRUPPE
} // end of namespace cyvivan.Connect.LISSY
