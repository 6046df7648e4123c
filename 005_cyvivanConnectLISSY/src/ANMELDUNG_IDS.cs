using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  ///   Tabelle für Anmeldung(en)Name,TypeName=ANMELDUNG_IDS
  /// </summary>
  public class ANMELDUNG_IDS
  {
    /// <summary>
    ///   ANMELDUNG.ID
    /// </summary>
    public int ANMELD_ID { get; set; }

    /// <summary>
    ///   KURS.ID
    /// </summary>
    public int KURS_ID { get; set; }

    /// <summary>
    ///   Id der Adresse
    /// </summary>
    public int ADRESSEN_ID { get; set; }

    /// <summary>
    /// TEILN_ID in (UEP oder ESF)
    /// </summary>
    public int TEILN_ID { get; set; }

    /// <summary>
    ///   Status der Anmeldung
    /// </summary>
    public string STATUS { get; set; }

    /// <summary>
    ///   Buchungsdatum
    /// </summary>
    public DateTime? DATUM { get; set; }
  } // end of public class ANMELDUNG_IDS
} // end of namespace cyvivan.Connect.LISSY
