using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  ///   Tabelle für Zusatzfelder Dokumenttexte LISSY Dokumentausgabe
  /// </summary>
  [Schema("dbo")]
  public class ZUSATZ_TEXT : IHasId<int>
  {
    /// <summary>
    ///   ID
    /// </summary>
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    /// <summary>
    ///   TEILN_ID
    /// </summary>
    public int SID { get; set; }

    /// <summary>
    /// Zusatzfeld 1
    /// </summary>
    public string FELD1 { get; set; }

    /// <summary>
    /// Zusatzfeld 2
    /// </summary>
    public string FELD2 { get; set; }

    /// <summary>
    /// Zusatzfeld 3
    /// </summary>
    public string FELD3 { get; set; }

    /// <summary>
    /// Zusatzfeld 4
    /// </summary>
    public string FELD4 { get; set; }

    /// <summary>
    /// Zusatzfeld 5
    /// </summary>
    public string FELD5 { get; set; }

    /// <summary>
    /// Zusatzfeld 6
    /// </summary>
    public string FELD6 { get; set; }

    /// <summary>
    /// Zusatzfeld 7
    /// </summary>
    public string FELD7 { get; set; }

    /// <summary>
    /// Zusatzfeld 8
    /// </summary>
    public string FELD8 { get; set; }

    /// <summary>
    /// Zusatzfeld 9
    /// </summary>
    public string FELD9 { get; set; }

    /// <summary>
    /// Zusatzfeld 10
    /// </summary>
    public string FELD10 { get; set; }

    /// <summary>
    ///   RowId
    /// </summary>
    public Guid ROWID { get; set; }
  } // end of public class ZUSATZ_TEXT
} // end of namespace cyvivan.Connect.LISSY
