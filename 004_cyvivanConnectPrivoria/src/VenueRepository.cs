/*
 * Implements IVenueRepository by throwing NotSupportedException from SetVenue on every call,
 * ignoring both arguments.
 */
using System;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public class VenueRepository : IVenueRepository
    {
        public void SetVenue(IOrmLiteDbContext dbContext, Venue venue)
        {
            throw new NotSupportedException();
        }
    }
}
