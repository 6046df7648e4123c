using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  /// Tabelle für Kommunikationsdaten
  /// </summary>
  [Schema("dbo")]
  public class KOMMUNIKATION_DATA : IHasId<int>
  {
    /// <summary>
    /// ID KOMMUNIKATION_DATA
    /// </summary>
    [Alias("ID")]
    [Required]
    public int Id { get; set; }

    /// <summary>
    /// TEILN_ID der zugehörigen UEBERPERSON
    /// </summary>
    public int SID { get; set; }

    /// <summary>
    /// Zusatz-EMail
    /// </summary>
    public string EMAIL2 { get; set; }
    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string EMAIL1_USE { get; set; } = "N";
    /// <summary>
    /// Zusatz-EMail 2
    /// </summary>
    public string EMAIL3 { get; set; }
    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string EMAIL2_USE { get; set; } = "N";
    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string EMAIL3_USE { get; set; } = "N";

    /// <summary>
    /// Zusatzfeld Fax 2
    /// </summary>
    public string FAX2 { get; set; }
    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string FAX1_USE { get; set; } = "N";
    /// <summary>
    /// Zusatzfeld Fax 3
    /// </summary>
    public string FAX3 { get; set; }
    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string FAX2_USE { get; set; } = "N";
    /// <summary>
    /// Zusatzfeld Fax 4
    /// </summary>
    public string FAX4 { get; set; }
    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string FAX3_USE { get; set; } = "N";
    /// <summary>
    /// Flag for using the fourth fax number in web registration; like the other _USE fields it
    /// defaults to "N".
    /// </summary>
    public string FAX4_USE { get; set; } = "N";
    /// <summary>
    /// Verwendnung in Webanmeldung
    /// </summary>
    public string HANDY_USE { get; set; } = "N";

    /// <summary>
    /// Internet-Web-Adresse
    /// </summary>
    public string INTERNET { get; set; }
    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string INTERNET_USE { get; set; } = "N";

    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string TELEFON1_USE { get; set; } = "N";
    /// <summary>
    /// Zusatztelefon 2
    /// </summary>
    public string TELEFON3 { get; set; }
    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string TELEFON2_USE { get; set; } = "N";
    /// <summary>
    /// Zusatztelefon 3
    /// </summary>
    public string TELEFON4 { get; set; }
    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string TELEFON3_USE { get; set; } = "N";
    /// <summary>
    /// Zusatztelefon 4
    /// </summary>
    public string TELEFON5 { get; set; }
    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string TELEFON4_USE { get; set; } = "N";
    /// <summary>
    /// Zusatztelefon 5
    /// </summary>
    public string TELEFON6 { get; set; }
    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string TELEFON5_USE { get; set; } = "N";
    /// <summary>
    /// Verwendung in Webanmeldung
    /// </summary>
    public string TELEFON6_USE { get; set; } = "N";

    /// <summary>
    ///   LastUpdate
    /// </summary>
    public DateTime? MODIFICATION_DATE { get; set; }

    /// <summary>
    ///   RowGuid
    /// </summary>
    public Guid ROWID { get; set; }

  } // end of public class KOMMUNIKATION_DATA
} // end of namespace cyvivan.Connect.LISSY
