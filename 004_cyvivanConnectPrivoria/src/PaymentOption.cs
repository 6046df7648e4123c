namespace cyvivan.Connect.Privoria
{
    /// <summary>
    /// Kinds of fee (ZAHLUNG.GEB_ART, table HLGEBARTEN); 1 is the regular fee, the default of a course fee.
    /// </summary>
    public enum PaymentOption
    {
        Regular = 1
    }
}
