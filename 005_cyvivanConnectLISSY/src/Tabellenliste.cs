/*
 * Maps two dbo tables for OrmLite: ADR2ADR links two address rows through a link type, and
 * ADR2ADR_TYP holds the named link types with two function texts, a description and an active
 * flag.
 */
namespace cyvivan.Connect.LISSY {
  [ServiceStack.DataAnnotations.Schema(@"dbo")]
  public class ADR2ADR : ServiceStack.Model.IHasId<int> {
    // Tabellenname: ADR2ADR
    [ServiceStack.DataAnnotations.Alias(@"ID")]
    [ServiceStack.DataAnnotations.AutoIncrement]
    public int Id { get; set; }   // Primärschlüssel

    /// <summary>
    /// Each of the three foreign keys is required, so a link row always names both addresses and
    /// its type.
    /// </summary>
    [ServiceStack.DataAnnotations.Required]
    public int ADR1_ID { get; set; }  // Fremdschlüssel

    [ServiceStack.DataAnnotations.Required]
    public int ADR2_ID { get; set; }  // Fremdschlüssel

    [ServiceStack.DataAnnotations.Required]
    public int ADR2ADR_TYP_ID { get; set; } // Fremdschlüssel

  }

  /// <summary>
  /// Unlike ADR2ADR, this Id has no AutoIncrement, so an insert has to carry its own key.
  /// </summary>
  [ServiceStack.DataAnnotations.Schema(@"dbo")]
  public class ADR2ADR_TYP : ServiceStack.Model.IHasId<int> {
    // Tabellenname: ADR2ADR_TYP
    [ServiceStack.DataAnnotations.Alias(@"ID")]
    [ServiceStack.DataAnnotations.Required]
    public int Id { get; set; }   // Primärschlüssel

    [ServiceStack.DataAnnotations.Required]
    public string NAME { get; set; }

    public string FUNKTION1 { get; set; }
    public string FUNKTION2 { get; set; }
    public string BESCHREIBUNG { get; set; }

    [ServiceStack.DataAnnotations.Required]
    public string AKTIV { get; set; }
  }
}
