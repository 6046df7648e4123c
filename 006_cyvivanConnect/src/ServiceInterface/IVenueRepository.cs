/*
 * Saves one venue through a database context.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IVenueRepository
    {
        void SetVenue(IOrmLiteDbContext dbContext, Venue venue);
    }
}
