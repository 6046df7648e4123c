using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  /// Steuersätze
  /// </summary>
  [Schema("dbo")]
  public class MWST : IHasId<int>
  {
    /// <summary>
    ///   ID
    /// </summary>
    [Alias("ID")]
    [PrimaryKey]
    [AutoIncrement]
    [Required]
    public int Id { get; set; }

    /// <summary>
    /// Unternehmenseigener Schlüssel.
    /// </summary>
    public string CODE { get; set; }

    /// <summary>
    /// Bezeichnung
    /// </summary>
    public string NAME { get; set; }

    /// <summary>
    /// Steuersatz in Prozent.
    /// </summary>
    public decimal SATZ { get; set; }

    /// <summary>
    /// Gültig ab diesem Datum.
    /// </summary>
    public DateTime? GUELTIG_AB { get; set; }
  }
}
