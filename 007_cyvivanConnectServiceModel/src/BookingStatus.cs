/*
 * Plain enum with explicit values; Unknown is 0, the default.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum BookingStatus
    {
        Unknown = 0,
        Completed = 1,
        PartiallyFailed = 2,
        Failed = 4,
    }
}
