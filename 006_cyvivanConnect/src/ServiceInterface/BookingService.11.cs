namespace cyvivan.Connect.ServiceInterface
{
    public partial class BookingService
        : ServiceBase
    {
    }
}
