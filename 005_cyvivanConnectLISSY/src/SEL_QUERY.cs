using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  /// Stored selection query. SQL_PRE runs before SQL_SELECT to build temporary tables and SQL_POST
  /// removes them afterwards, so the three parts belong together. PARENT_ID points to another
  /// SEL_QUERY row, and SEL_COLUMN_FILTER rows refer to this one through SEL_QUERY_ID.
  /// </summary>
  [Schema("dbo")]
  public class SEL_QUERY : IHasId<int>
  {
    /// <summary>
    /// ID
    /// </summary>
    [AutoIncrement]
    [Alias("ID")]
    public int Id { get; set; }

    /// <summary>
    /// Name der Selektionsabfrage
    /// </summary>
    public string NAME { get; set; }

    /// <summary>
    /// Beschreibung der Selektionsabfrage
    /// </summary>
    public string DESCRIPTION { get; set; }

    /// <summary>
    /// SQL-Select-Anweisung
    /// </summary>
    public string SQL_SELECT { get; set; }

    /// <summary>
    /// ORDER BY-Statement
    /// </summary>
    public string SQL_ORDERBY { get; set; }

    /// <summary>
    /// SQL-Code, um Temp-Tabellen aufzubauen
    /// </summary>
    public string SQL_PRE { get; set; }

    /// <summary>
    /// SQL-Code, um Temp-Tabellen zu entfernen
    /// </summary>
    public string SQL_POST { get; set; }

    /// <summary>
    /// Gibt an, ob die Selektionsabfrage aktiv ist
    /// </summary>
    public bool ACTIVE { get; set; }

    /// <summary>
    /// Selektionsabfrage ist verbindliche Grundlage
    /// </summary>
    public bool BASE { get; set; }

    /// <summary>
    /// Gibt an, ob die Selektionsabfrage auf Systemstandard-Ebene läuft
    /// </summary>
    public bool STD { get; set; }

    /// <summary>
    /// Übergeordnete Selektionsabfrage
    /// </summary>
    public int? PARENT_ID { get; set; }

    /// <summary>
    ///   Navigationsmaske
    /// </summary>
    public int? NAV_MSK_ID { get; set; }

    /// <summary>
    /// Stammdaten-Id aus der Vergangenheit
    /// </summary>
    public string NAV_SID_COLUMN { get; set; }
  } // end of public class SEL_QUERY
} // end of namespace cyvivan.Connect.LISSY
