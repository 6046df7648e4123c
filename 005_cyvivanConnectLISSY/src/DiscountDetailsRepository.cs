/*
 * Loads course discount contingent details through the base repository and then sets every loaded
 * entry's FeeTemplateId to the single DiscountFeeTemplateId from the booking options.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// Provides access and manipulation of the individual discount contingents - max counts of possible bookings - for courses.
    /// </summary>
    /// <remarks>
    /// According to FR 4.7
    /// </remarks>
    public class DiscountDetailsRepository : DiscountDetailsRepositoryBase
    {
        public DiscountDetailsRepository(IConfigurationManager configurationManager) : base(configurationManager)
        {
        }

        protected override IEnumerable<DiscountDetails> LoadDiscountDetails(IOrmLiteDbContext dbContext)
        {
            var details = base.LoadDiscountDetails(dbContext);
            // A null result from the base load is passed through unchanged. A non-null list has
            // each entry's template overwritten in place, so a template loaded from the database
            // never reaches callers.
            if (details != null)
            {
                foreach (var detail in details)
                {
                    detail.FeeTemplateId = _configurationManager.Settings.BookingOptions.DiscountFeeTemplateId;
                }
            }
            return details;
        }
    }
}
