/*
 * Declares user account storage on top of the login contract, and every member takes a database
 * context first. It covers accounts and logins, persons and linked persons, bank accounts and
 * their candidates, billing recipients, agreements, attachments, profile images, notifications and
 * course dates. Most reads take a GlobalId user account id. Writes take the account plus the part
 * being set, and often an optional SetAccountOptions or context object.
 */
namespace cyvivan.Connect.ServiceInterface
{
    using System.Collections.Generic;
    using cyvivan.Connect.ServiceModel;

    public interface IUserAccountRepository : ILoginRepository
    {
        /// <summary>
        /// requiredLogin defaults to null.
        /// </summary>
        UserAccount GetUserAccountById(IOrmLiteDbContext dbContext, GlobalId userAccountId, string requiredLogin = null);

        IList<WebLogin> GetLogins(IOrmLiteDbContext DbContext, GlobalId userAccountId);

        void DeleteLoginByUserName(IOrmLiteDbContext dbContext, WebLogin login);

        void DeleteUserAccountById(IOrmLiteDbContext dbContext, GlobalId userAccountId);

        Person GetPersonById(IOrmLiteDbContext dbContext, GlobalId userAccountId);

        /// <summary>
        /// Takes an already loaded person and returns nothing.
        /// </summary>
        void OnPersonRead(IOrmLiteDbContext dbContext, Person person);

        /// <summary>
        /// Takes an order instead of a user account id.
        /// </summary>
        UserAccount GetVirtualUserAccount(IOrmLiteDbContext dbContext, InternalOrder order);

        Person CreatePerson(IOrmLiteDbContext dbContext, Person person, string staffId);

        GetCourseAttendeesResponse GetCourseAttendees(IOrmLiteDbContext dbContext, List<GlobalId> courseIds);

        List<BillingRecipient> GetBillingRecipients(IOrmLiteDbContext db, GlobalId userAccountId);

        List<LinkedPerson> GetLinkedPersons(IOrmLiteDbContext db, GlobalId userAccountId, bool includeCompanyEmployees = false);

        List<BankAccount> GetBankAccounts(IOrmLiteDbContext db, GlobalId userAccountId);

        /// <summary>
        /// Looks up by a string local id rather than a GlobalId.
        /// </summary>
        BankAccount GetBankAccountById(IOrmLiteDbContext db, string localId);

        /// <summary>
        /// Keyed by an int internal registration id.
        /// </summary>
        DocumentFile GetInvoiceDocument(IOrmLiteDbContext db, int internalRegistrationId);

        GetUserAccountProfileImageResponse GetUserAccountProfileImage(IOrmLiteDbContext dbContext, GlobalId userAccountId);

        UserAccount Create(IOrmLiteDbContext dbContext, RegisterUserAccount userAuth);

        WebLogin CreateLogin(IOrmLiteDbContext dbContext, AddLogin addLogin);

        UserAccount CreateUser(IOrmLiteDbContext context, InternalOrder internalOrder);

        /// <summary>
        /// Takes several orders at once and returns nothing.
        /// </summary>
        void CreatePortalUser(IOrmLiteDbContext dbContext, IEnumerable<InternalOrder> internalOrders);

        /// <summary>
        /// Takes the user, the bank account and the account holder, and returns a list of search
        /// results.
        /// </summary>
        List<BankAccountSearchResult> GetBankAccountCandidates(IOrmLiteDbContext dbContext, UserAccount user, BankAccount account, Person accountHolder);

        /// <summary>
        /// mode defaults to PersonSearchMode.Guest.
        /// </summary>
        List<PersonSearchResult> GetPersonCandidates(IOrmLiteDbContext dbContext, SearchPersons person, PersonSearchMode mode = PersonSearchMode.Guest);

        UserAccount SetUserAccount(IOrmLiteDbContext dbContext, UserAccount userAccount, SetAccountOptions options = null);

        /// <summary>
        /// Takes the user, the account and the account holder, and returns a user account.
        /// </summary>
        UserAccount SetBankAccount(IOrmLiteDbContext dbContext, UserAccount user, BankAccount account, Person accountHolder);

        /// <summary>
        /// Returns a ValidationResult rather than a user account. force has no default value.
        /// </summary>
        ValidationResult TrySetMainBankAccount(IOrmLiteDbContext dbContext, UserAccount user, BankAccount newMainBank, bool force);

        void PersistAttachment(IOrmLiteDbContext dbContext, AttachmentInfo attachment);

        UserAccount SetPerson(IOrmLiteDbContext dbContext, UserAccount user, Person accountHolder, SetAccountOptions options = null);

        void SaveSurvey(IOrmLiteDbContext dbContext, Person person, SurveyEnum value);

        void SaveAgreements(IOrmLiteDbContext dbContext, UserAccount user);

        AgreementsContainer GetAgreements(IOrmLiteDbContext dbContext, UserAccount user);

        void OnGuestUserCreated(IOrmLiteDbContext dbContext, UserAccount user, Person person);

        /// <summary>
        /// context is an untyped object that defaults to null.
        /// </summary>
        void SetLinkedPerson(IOrmLiteDbContext dbContext, UserAccount userAccount, LinkedPerson linkedPerson, object context = null);

        /// <summary>
        /// Returns each notification as a dictionary keyed by string.
        /// </summary>
        List<IDictionary<string, object>> GetUserAccountNotifications(IOrmLiteDbContext dbContext, GlobalId userAccountId);

        /// <summary>
        /// clearEmptyBillingRecipients and save are both required flags, while context defaults to
        /// null.
        /// </summary>
        void SetBillingRecipient(IOrmLiteDbContext dbContext, UserAccount userAccount, BillingRecipient recipient, bool clearEmptyBillingRecipients, bool save, object context = null);

        void SetUserAccountProfileImage(IOrmLiteDbContext dbContext, SetUserAccountProfileImage request);

        List<CourseDate> GetUserAccountCourseDates(IOrmLiteDbContext dbContext, GlobalId userAccountId);

        void SetFirma(IOrmLiteDbContext dbContext, UserAccount userAccount);
    }
}
