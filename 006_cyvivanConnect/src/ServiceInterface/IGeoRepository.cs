/*
 * Declares two operations: locating an institution's venues, and processing a geo response
 * together with a list of venue hashes and a list of ITEM_VENUEDETAILS.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IGeoRepository
    {
        VenueDetailLocatingImport Locate(IOrmLiteDbContext DbContext, List<Venue> Venues, Institution institution);
        void ProcessLocatedVenues(IOrmLiteDbContext DbContext, GeoMapQuestResponse GeoResponse, List<int> VenueHashes, List<ITEM_VENUEDETAILS> VenueIds);
    }
}
