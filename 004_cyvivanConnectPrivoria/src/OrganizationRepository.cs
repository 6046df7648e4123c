/*
 * Privoria implementation of the organization, internal-login and login repository interfaces in
 * which every method throws NotSupportedException. A caller that reaches any of these members
 * through one of the interfaces gets that exception instead of people, logins, hashes, agreements
 * or organization accounts. Nothing is read or written, and no state is kept.
 */
using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public class OrganizationRepository : IOrganizationRepository, IInternalLoginRepository, ILoginRepository
    {
        public List<Person> All(CourseExportContext exportCtx)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws before touching the ref parameter, so the caller's login reference is left as it
        /// was.
        /// </summary>
        public bool ComputeHash(string password, ref WebLogin login)
        {
            throw new NotSupportedException();
        }

        public WebLogin CreateLogin(IOrmLiteDbContext DbContext, string username, string lecturerId)
        {
            throw new NotSupportedException();
        }

        public AgreementsContainer GetAgreements(IOrmLiteDbContext dbContext, OrganizationAccount organizationAccount)
        {
            throw new NotSupportedException();
        }

        public string GetIdByUserName(IOrmLiteDbContext DbContext, string username)
        {
            throw new NotSupportedException();
        }

        public WebLogin GetLoginByUserName(IOrmLiteDbContext DbContext, string username)
        {
            throw new NotSupportedException();
        }

        public OrganizationAccount GetOrganizationAccountById(IOrmLiteDbContext DbContext, GlobalId organizationId, string requireLogin = null)
        {
            throw new NotSupportedException();
        }

        public void SaveAgreements(IOrmLiteDbContext dbContext, OrganizationAccount organizationAccount)
        {
            throw new NotSupportedException();
        }

        public OrganizationAccount SetOrganizationAccount(IOrmLiteDbContext DbContext, OrganizationAccount organizationAccount)
        {
            throw new NotSupportedException();
        }

        public WebLogin UpdateLogin(IOrmLiteDbContext DbContext, WebLogin existingLogin)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws instead of returning true or false, so callers cannot tell a wrong password from
        /// this store not supporting the check.
        /// </summary>
        public bool VerifyHashString(WebLogin existingLogin, string password)
        {
            throw new NotSupportedException();
        }
    }
}
