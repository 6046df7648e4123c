using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  /// Tabelle für die Speicherung der Werte der Zusatzfelder (pro Person)
  /// </summary>
  [Schema("dbo")]
  public class ZUSATZFELD_VALUES : IHasId<long>
  {
    /// <summary>
    /// ID
    /// </summary>
    [PrimaryKey]
    [AutoIncrement]
    public long Id { get; set; }

    /// <summary>
    /// TEILN_ID der Person in der UEBERPERSON.ID steht
    /// </summary>
    public int SID { get; set; }

    /// <summary>
    /// In welcher Maske das Feld angezeigt werden soll
    /// </summary>
    public int MSK_ID { get; set; }

    /// <summary>
    /// Zusatzfeld-Bezeichnung
    /// </summary>
    public string KEY { get; set; }

    /// <summary>
    /// Wert
    /// </summary>
    public string VALUE { get; set; }

  } // end of public class ZUSATZFELD_VALUES
} // end of namespace cyvivan.Connect.LISSY
