/*
 * Payment outcome with explicit values; 2 and 3 have no member, and Failed is 4.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum PaymentStatus
    {
        Unknown = 0,
        Completed = 1,
        Failed = 4
    }
}
