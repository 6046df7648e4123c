using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  /// Variant of a course, tied to it by KURS_ID. The TN_ participant counts are nullable, so a
  /// missing value is stored as null rather than as zero.
  /// </summary>
  [Schema("dbo")]
  public class KURS_VARIANTE : IHasId<int>
  {
    /// <summary>
    /// E2K_ABW_GRUPPE.GRUPPE aktuell
    /// </summary>
    public string E2K_ABW_GRUPPE { get; set; }

    /// <summary>
    /// Id
    /// </summary>
    [AutoIncrement]
    [Alias("ID")]
    public int Id { get; set; }

    /// <summary>
    /// KURS_ID
    /// </summary>
    public int KURS_ID { get; set; }

    /// <summary>
    /// NAME
    /// </summary>
    public string NAME { get; set; }

    /// <summary>
    /// TN_INTERESSENT
    /// </summary>
    public int? TN_INTERESSENT { get; set; }

    /// <summary>
    /// TN_IST
    /// </summary>
    public int? TN_IST { get; set; }

    /// <summary>
    /// TN_MAX
    /// </summary>
    public int? TN_MAX { get; set; }

    /// <summary>
    /// TN_MIN
    /// </summary>
    public int? TN_MIN { get; set; }

    /// <summary>
    /// TN_PLAN
    /// </summary>
    public int? TN_PLAN { get; set; }

    /// <summary>
    /// TN_WL
    /// </summary>
    public int? TN_WL { get; set; }

    /// <summary>
    /// TYP
    /// </summary>
    public string TYP { get; set; }

    /// <summary>
    /// WEB_ANZEIGE
    /// </summary>
    public bool? WEB_ANZEIGE { get; set; }
  }
}
