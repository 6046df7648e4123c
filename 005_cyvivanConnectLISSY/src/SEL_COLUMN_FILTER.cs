using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  /// Speicherung der Spalteneigenschaften und der Filters pro Anwender.
  /// </summary>
  [Schema("dbo")]
  public class SEL_COLUMN_FILTER : IHasId<int>
  {
    /// <summary>
    /// ID
    /// </summary>
    [AutoIncrement]
    [Alias("ID")]
    public int Id { get; set; }

    /// <summary>
    /// Zugehörige Selektionsabfrage
    /// </summary>
    public int SEL_QUERY_ID { get; set; }

    /// <summary>
    /// Logischer Spalten-Name
    /// </summary>
    public string NAME { get; set; }

    /// <summary>
    /// SQL-Syntax für Spalte oder Spaltenausdruck
    /// </summary>
    public string COLUMN_SQL { get; set; }

    /// <summary>
    /// Datentyp
    /// </summary>
    public string DATA_TYPE { get; set; }

    /// <summary>
    /// gibt an, ob die Spalte angezeigt wird
    /// </summary>
    public bool SHOW { get; set; }

    /// <summary>
    /// Index der Spalte
    /// </summary>
    public int? SORT_INDEX { get; set; }

    /// <summary>
    /// Default-Operator
    /// </summary>
    public string DEFAULT_OPERATOR { get; set; }

    /// <summary>
    /// Defaultwert
    /// </summary>
    public string DEFAULT_VALUE { get; set; }
  } // end of public class SEL_COLUMN_FILTER
} // end of namespace cyvivan.Connect.LISSY
