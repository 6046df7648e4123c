using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  ///   Vertrag POCO-Klasse
  /// </summary>
  [Schema("dbo")]
  public class VERTRAG : IHasId<int>
  {
    /// <summary>
    ///   ID
    /// </summary>
    [Alias("ID")]
    [Required]
    public int Id { get; set; }

    /// <summary>
    ///   DRUCK_DATUM
    /// </summary>
    public DateTime? DRUCK_DATUM { get; set; }

    /// <summary>
    ///   NUMMER
    /// </summary>
    public string NUMMER { get; set; }

    /// <summary>
    ///   OLE_DATEI
    /// </summary>
    public string OLE_DATEI { get; set; }

    /// <summary>
    ///   LOG_ID
    /// </summary>
    public int? LOG_ID { get; set; }

    ///<summary>
    ///Storno Datum
    ///</summary>
    public DateTime? STORNO_DATUM { get; set; }

    /// <summary>
    /// Vertrag angenommen Datum
    /// </summary>
    public DateTime? ANGENOMMEN_DATUM { get; set; }

    /// <summary>
    /// Vertrag abgelehnt Datum
    /// </summary>
    public DateTime? ABGELEHNT_DATUM { get; set; }

    /// <summary>
    /// Rueckmeldungsgrund falls Vertrag abgelehnt wurde.
    /// </summary>
    public string RUECKMELDUNG_GRUND { get; set; }
  }
}
