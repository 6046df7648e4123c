/*
 * Writes a venue into LISSY as an address row, a company row and a room row, choosing the path
 * from the venue's DbChangeAction and local id. An update with a positive id loads and overwrites
 * the three existing rows. An insert, or an update with id 0, builds new skeleton rows, inserts
 * them and gives the venue a global id made from the new room id and the state's vendor id.
 * Deletion throws, and a null venue or any other combination leaves the database untouched.
 */
using System;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public class VenueRepository : IVenueRepository
    {
        /// <summary>
        /// Only VendorId is read, to globalize the id of a newly inserted venue. A null State
        /// passes a null vendor id.
        /// </summary>
        public cyvivanConnectState State { get; set; }

        public void SetVenue(IOrmLiteDbContext dbContext, Venue venue)
        {
            if (venue != null)
            {
                // Together with DbChangeAction, the local part of the venue's global id picks the
                // branch: a positive id updates and 0 inserts.
                int localId = venue.VenueId.LocalId.ToInt();
                // Venue already exists, update...
                if (venue.DbChangeAction == DbChangeAction.update && localId > 0)
                {
                    // ADRESSEN/FIRMA-DATA
                    var adressen = dbContext.GetVStaetteByVenueId(localId) ?? throw new NotFoundException($"Venue with id={localId} could not be found.");
                    // The company row is chosen by SCHULEN_ID, with FIRMA_ID (or 0 when it is
                    // null) passed to WithDefault as the fallback.
                    var firma = dbContext.Connection.SingleById<FIRMA_DATA>(adressen.SCHULEN_ID.WithDefault(adressen.FIRMA_ID.GetValueOrDefault(0)));
                    populateFirma(venue, adressen, firma);
                    // Both rows are written back after populateFirma has run. The room lookup
                    // comes afterwards, so a missing room throws NotFoundException after the
                    // address and company updates have already been issued.
                    dbContext.Connection.Update(adressen);
                    dbContext.Connection.Update(firma);

                    // Verraum
                    var verraum = dbContext.GetVerraumByVenueId(localId) ?? throw new NotFoundException($"Venue with id={localId} could not be found.");
                    populateRoom(venue, verraum);
                    dbContext.Connection.Update(verraum);

                    return;
                }
                else if (venue.DbChangeAction == DbChangeAction.insert || (venue.DbChangeAction == DbChangeAction.update && localId == 0))
                {
                    // ADRESSEN/FIRMA-DATA
                    var firma = dbContext.CreateVStaetteSceleton(false);
                    var adressen = dbContext.GetAdresseWithVStaette(firma, false);
                    populateFirma(venue, adressen, firma);
                    dbContext.Connection.Insert(adressen);
                    dbContext.Connection.Insert(firma);

                    // Verraum
                    var verraum = dbContext.CreateVerraumSceleton(firma.Id);
                    populateRoom(venue, verraum);
                    dbContext.Connection.Insert(verraum);

                    // should not be part of the repository
                    venue.VenueId = verraum.Id.Globalize(State?.VendorId, GlobalId.VenuesType);

                    return;
                }
                else if (venue.DbChangeAction == DbChangeAction.delete)
                {
                    throw new InvalidOperationException("Deletion of venues is currently not allowed.");
                }
            }
        }

        private static void populateFirma(Venue venue, ADRESSEN adr, FIRMA_DATA firma)
        {
            // Every address text field is cut to 248 characters before storing.
            adr.NAME = venue.Name.Truncate(248);
            adr.VORNAME = venue.Name2.Truncate(248);
            adr.NAMENSZUSATZ = venue.Name3.Truncate(248);
            // Street and number are joined with one space: Hauptstr and 12 give "Hauptstr 12", and
            // a null number leaves a trailing space.
            adr.STRASSE = (venue.Street + " " + venue.StreetNumber).Truncate(248);
            adr.PLZ = venue.PostalCode.Truncate(248);
            adr.ORT = venue.City.Truncate(248);
            // Coordinates are overwritten only when a location is given; otherwise the existing
            // values stay.
            if (venue.GeoLocation != null)
            {
                adr.GEO_LAT = venue.GeoLocation.lat;
                adr.GEO_LONG = venue.GeoLocation.lon;
            }
        }

        private static void populateRoom(Venue venue, VERRAUM verraum)
        {
            // Room name and number are copied as they are, without truncation.
            verraum.RAUM = venue.Room;
            verraum.RNR = venue.RoomNumber;
        }
    }
}
