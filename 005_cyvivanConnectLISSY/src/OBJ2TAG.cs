using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  /// Tabelle für Tags und entsprechender Relation
  /// </summary>
  [Schema("dbo")]
  public class OBJ2TAG : IHasId<long>
  {
    /// <summary>
    /// ID
    /// </summary>
    [Alias("ID")]
    [AutoIncrement]
    [Required]
    public long Id { get; set; }

    /// <summary>
    /// TEILN_ID des Objektes
    /// </summary>
    public int SID { get; set; }

    /// <summary>
    /// Schlagwort
    /// </summary>
    [Required]
    public string TAG { get; set; }

  } // end of public class OBJ2TAG
} // end of namespace cyvivan.Connect.LISSY
