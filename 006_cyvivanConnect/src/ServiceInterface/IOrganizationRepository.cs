/*
 * Declares organization account access on top of the internal login contract: reading an account
 * by id, saving the account, and saving or reading its agreements.
 */
using cyvivan.Connect.ServiceModel;
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IOrganizationRepository : IInternalLoginRepository
    {
        /// <summary>
        /// requiredLogin defaults to null.
        /// </summary>
        OrganizationAccount GetOrganizationAccountById(IOrmLiteDbContext DbContext, GlobalId organizationId, string requiredLogin = null);

        OrganizationAccount SetOrganizationAccount(IOrmLiteDbContext DbContext, OrganizationAccount organizationAccount);

        void SaveAgreements(IOrmLiteDbContext dbContext, OrganizationAccount organizationAccount);

        AgreementsContainer GetAgreements(IOrmLiteDbContext dbContext, OrganizationAccount organizationAccount);

        /// <summary>
        /// Unlike the other members, All takes only an export context and no database context.
        /// </summary>
        List<Person> All(CourseExportContext exportCtx);
    }
}
