using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY.Repositories
{
    /// <summary>
    /// The partner centres of the cooperation portal (v2g) as ITEM_V2G_VENDORS keeps them, each
    /// with a placeholder participant in LISSY that holds the anonymous registrations the partner
    /// reports.
    /// </summary>
    public class CoopVendorRepository
    {
        /// <summary>
        /// Loads the vendor; when asked, creates its row and its placeholder participant (an
        /// address named after the vendor with a participant record). Null when the vendor is
        /// unknown and nothing is to be created.
        /// </summary>
        public CooperationVendor GetVendor(IOrmLiteDbContext dbContext, long vendorId, string vendorName = null, bool createVendor = false, bool createPerson = false)
        {
            var vendor = dbContext.Connection.SingleById<CooperationVendor>(vendorId);
            if (!createVendor && !createPerson)
                return vendor;

            var save = false;
            if (vendor == null)
            {
                vendor = new CooperationVendor { VendorId = vendorId, VendorName = vendorName };
                save = true;
            }

            if (createPerson && !vendor.PersonId.HasValue)
            {
                var adr = dbContext.CreateAdresseSkeleton();
                adr.NAME = (vendorName ?? vendor.VendorName).Truncate(248);
                adr.GESCHLECHT = "F";
                adr.BEMERKUNG = "NICHT LÖSCHEN - cyvivanKOOP";
                dbContext.Connection.Insert(adr);
                dbContext.GetOrCreateTeilnehmer(adr);
                vendor.PersonId = adr.Id;
                save = true;
            }

            if (save)
                dbContext.Connection.Save(vendor);
            return vendor;
        }
    }
}
