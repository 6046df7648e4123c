using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  ///   Tabelle für EinwilligungName,TypeName=EINWILLIGUNG
  /// </summary>
  [Schema("dbo")]
  public class EINWILLIGUNG : IHasId<int>
  {

    /// <summary>
    ///   ID EINWILLIGUNG
    /// </summary>
    [Alias("ID")]
    [Required]
    [AutoIncrement]

    public int Id { get; set; }

    /// <summary>
    ///   SID referenziert die TEILN-ID von UEBERPERSON, ESF und ADRESSE
    /// </summary>
    [Required]
    public int SID { get; set; }

    /// <summary>
    /// TYP der SID für eindeutige Zuordnung (UEBERPERSON, ESF, ADRESSE))
    /// </summary>
    public string SID_TYP { get; set; }

    /// <summary>
    ///   SID_DATA
    /// </summary>
    public string SID_DATA { get; set; }

    /// <summary>
    ///   Tpyp der Einwilligung
    /// </summary>
    public string TYP { get; set; }

    /// <summary>
    ///   Status der Einwilligungserklärung
    /// </summary>
    public byte STATUS { get; set; }

    /// <summary>
    ///   Bemerkung
    /// </summary>
    public string NOTIZ { get; set; }

    /// <summary>
    ///   Bearbeitet am
    /// </summary>
    public DateTime BEARBEITET_AM { get; set; }

    /// <summary>
    ///   Bearbeitet von (BEARBEITER.ID)
    /// </summary>
    public int? BEARBEITET_VON { get; set; }

    /// <summary>
    ///   Art der Bearbeitung (HAND/AUTO)
    /// </summary>
    public string BEARBEITET_ART { get; set; }
  } // end of public class EINWILLIGUNG
} // end of namespace cyvivan.Connect.LISSY
