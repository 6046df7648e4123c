namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>Error codes (by name) of payment errors.</summary>
    public enum ErrorId
    {
        DuplicatePayment,
        PaymentRetrial,
    }
}
