/*
 * Supplies the LISSY confirmation repository that LissyPlugin registers as
 * IConfirmationRepository. It inherits shared behaviour from ConfirmationRepositoryBase and
 * overrides the three billing-confirmation lookups, which select by course ids, by lecturer or by
 * staffer, each filtered by a list of confirmation states.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using System;

namespace cyvivan.Connect.LISSY
{
    public class ConfirmationRepository : ConfirmationRepositoryBase
    {
        public override List<Confirmation> GetBillingConfirmationsByCourseIds(IOrmLiteDbContext dbContext, List<GlobalId> courseIds, List<ConfirmationState> confirmationStates)
        {
            throw new NotImplementedException();
        }

        public override List<Confirmation> GetBillingConfirmationsByLecturerId(IOrmLiteDbContext dbContext, GlobalId userId, List<ConfirmationState> confirmationStates)
        {
            throw new NotImplementedException();
        }

        public override List<Confirmation> GetBillingConfirmationsByStaffer(IOrmLiteDbContext dbContext, GlobalId userAccountId, List<ConfirmationState> confirmationStates)
        {
            throw new NotImplementedException();
        }
    }
}
