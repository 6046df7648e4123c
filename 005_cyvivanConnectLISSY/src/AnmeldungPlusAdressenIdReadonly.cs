namespace cyvivan.Connect.LISSY
{
  /// <summary>
  /// A registration row extended with the id of its address.
  /// </summary>
  public class AnmeldungPlusAdressenIdReadonly : ANMELDUNG
  {
    /// <summary>
    /// ID zur ADRESSE
    /// </summary>
    public int AdressenId { get; set; }
  }
}
