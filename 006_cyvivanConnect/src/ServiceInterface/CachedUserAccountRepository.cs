/*
 * Wraps another user account repository and keeps user accounts read by id in the cache, using the
 * helpers of CachedRepositoryBase. Reads by id go through GetCachedValue, keyed by the id's string
 * form. Writes that change an account call the inner repository first and then Evict with the same
 * key, so the next read by that id reloads from the inner repository. Every other method is a
 * plain pass-through: its result is never cached and it never touches the cache. The constructor
 * must get the inner repository, the cache client and the configuration before any call, since
 * each method delegates to UserAccountRepository.
 */
using System.Collections.Generic;
using ServiceStack.Caching;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Caching <see cref="IUserAccountRepository" />: user accounts read by id are kept in the cache;
	/// every write that names a user account drops its entry. All other calls go to the inner
	/// repository.
	/// </summary>
	public class CachedUserAccountRepository : CachedRepositoryBase, IUserAccountRepository
	{
		/// <summary>
		/// Every method delegates to this inner repository. The property is publicly settable, and
		/// replacing it later does not clear entries cached from the previous instance.
		/// </summary>
		public IUserAccountRepository UserAccountRepository { get; set; }

		/// <summary>
		/// Fills Cache and ConfigurationManager, inherited from CachedRepositoryBase, alongside the
		/// inner repository. No argument is checked here, so a null inner repository only throws on
		/// the first delegated call.
		/// </summary>
		public CachedUserAccountRepository(IUserAccountRepository repo, ICacheClient cache, IConfigurationManager configManager)
		{
			UserAccountRepository = repo;
			Cache = cache;
			ConfigurationManager = configManager;
		}

		/// <summary>
		/// Removes the cached UserAccount stored under the id's string form, the same key
		/// GetUserAccountById caches under. An empty id is skipped, so a write for an account
		/// without an id evicts nothing.
		/// </summary>
		private void Evict(GlobalId? userAccountId)
		{
			if (!userAccountId.IsEmpty())
				RemoveCachedValue<UserAccount>(userAccountId.Value.ToString());
		}

		/// <summary>
		/// An empty id is also loaded straight from the inner repository, so nothing is ever cached
		/// under the string form of an empty id.
		/// </summary>
		public UserAccount GetUserAccountById(IOrmLiteDbContext dbContext, GlobalId userAccountId, string requiredLogin = null)
		{
			// Lookups bound to a login are not cached.
			if (requiredLogin != null || userAccountId.IsEmpty())
				return UserAccountRepository.GetUserAccountById(dbContext, userAccountId, requiredLogin);

			// The inner lookup is the loader for the key userAccountId.ToString(). requiredLogin
			// is always null on this path, so a cached account is never tied to a login.
			return GetCachedValue(userAccountId.ToString(), () => UserAccountRepository.GetUserAccountById(dbContext, userAccountId, requiredLogin));
		}

		/// <summary>
		/// Login reads and writes, such as GetLogins, DeleteLoginByUserName, CreateLogin and
		/// UpdateLogin, pass straight through; none of the login methods in this class touches the
		/// cache.
		/// </summary>
		public IList<WebLogin> GetLogins(IOrmLiteDbContext DbContext, GlobalId userAccountId)
		{
			return UserAccountRepository.GetLogins(DbContext, userAccountId);
		}

		public void DeleteLoginByUserName(IOrmLiteDbContext dbContext, WebLogin login)
		{
			UserAccountRepository.DeleteLoginByUserName(dbContext, login);
		}

		/// <summary>
		/// Evicts only after the inner delete returns, so if the delete throws, the cached account
		/// stays in place.
		/// </summary>
		public void DeleteUserAccountById(IOrmLiteDbContext dbContext, GlobalId userAccountId)
		{
			UserAccountRepository.DeleteUserAccountById(dbContext, userAccountId);
			Evict(userAccountId);
		}

		/// <summary>
		/// Person reads pass through uncached. GetPersonById takes a user account id but shares no
		/// cache entry with GetUserAccountById.
		/// </summary>
		public Person GetPersonById(IOrmLiteDbContext dbContext, GlobalId userAccountId)
		{
			return UserAccountRepository.GetPersonById(dbContext, userAccountId);
		}

		public void OnPersonRead(IOrmLiteDbContext dbContext, Person person)
		{
			UserAccountRepository.OnPersonRead(dbContext, person);
		}

		public UserAccount GetVirtualUserAccount(IOrmLiteDbContext dbContext, InternalOrder order)
		{
			return UserAccountRepository.GetVirtualUserAccount(dbContext, order);
		}

		/// <summary>
		/// Creating a person, an account or a portal user goes straight to the inner repository and
		/// evicts nothing.
		/// </summary>
		public Person CreatePerson(IOrmLiteDbContext dbContext, Person person, string staffId)
		{
			return UserAccountRepository.CreatePerson(dbContext, person, staffId);
		}

		public GetCourseAttendeesResponse GetCourseAttendees(IOrmLiteDbContext dbContext, List<GlobalId> courseIds)
		{
			return UserAccountRepository.GetCourseAttendees(dbContext, courseIds);
		}

		public List<BillingRecipient> GetBillingRecipients(IOrmLiteDbContext db, GlobalId userAccountId)
		{
			return UserAccountRepository.GetBillingRecipients(db, userAccountId);
		}

		public List<LinkedPerson> GetLinkedPersons(IOrmLiteDbContext db, GlobalId userAccountId, bool includeCompanyEmployees = false)
		{
			return UserAccountRepository.GetLinkedPersons(db, userAccountId, includeCompanyEmployees);
		}

		public List<BankAccount> GetBankAccounts(IOrmLiteDbContext db, GlobalId userAccountId)
		{
			return UserAccountRepository.GetBankAccounts(db, userAccountId);
		}

		public BankAccount GetBankAccountById(IOrmLiteDbContext db, string localId)
		{
			return UserAccountRepository.GetBankAccountById(db, localId);
		}

		public DocumentFile GetInvoiceDocument(IOrmLiteDbContext db, int internalRegistrationId)
		{
			return UserAccountRepository.GetInvoiceDocument(db, internalRegistrationId);
		}

		public GetUserAccountProfileImageResponse GetUserAccountProfileImage(IOrmLiteDbContext dbContext, GlobalId userAccountId)
		{
			return UserAccountRepository.GetUserAccountProfileImage(dbContext, userAccountId);
		}

		public UserAccount Create(IOrmLiteDbContext dbContext, RegisterUserAccount userAuth)
		{
			return UserAccountRepository.Create(dbContext, userAuth);
		}

		public WebLogin CreateLogin(IOrmLiteDbContext dbContext, AddLogin addLogin)
		{
			return UserAccountRepository.CreateLogin(dbContext, addLogin);
		}

		public UserAccount CreateUser(IOrmLiteDbContext context, InternalOrder internalOrder)
		{
			return UserAccountRepository.CreateUser(context, internalOrder);
		}

		public void CreatePortalUser(IOrmLiteDbContext dbContext, IEnumerable<InternalOrder> internalOrders)
		{
			UserAccountRepository.CreatePortalUser(dbContext, internalOrders);
		}

		public List<BankAccountSearchResult> GetBankAccountCandidates(IOrmLiteDbContext dbContext, UserAccount user, BankAccount account, Person accountHolder)
		{
			return UserAccountRepository.GetBankAccountCandidates(dbContext, user, account, accountHolder);
		}

		public List<PersonSearchResult> GetPersonCandidates(IOrmLiteDbContext dbContext, SearchPersons person, PersonSearchMode mode = PersonSearchMode.Guest)
		{
			return UserAccountRepository.GetPersonCandidates(dbContext, person, mode);
		}

		/// <summary>
		/// The inner result is kept and returned unchanged, while the eviction key comes from the
		/// argument's Id rather than from the returned account. A null userAccount hands a null id
		/// to Evict.
		/// </summary>
		public UserAccount SetUserAccount(IOrmLiteDbContext dbContext, UserAccount userAccount, SetAccountOptions options = null)
		{
			var result = UserAccountRepository.SetUserAccount(dbContext, userAccount, options);
			Evict(userAccount?.Id);
			return result;
		}

		/// <summary>
		/// Evicts the entry of user, the account passed in, after the inner write. Neither account
		/// nor accountHolder is used as a cache key.
		/// </summary>
		public UserAccount SetBankAccount(IOrmLiteDbContext dbContext, UserAccount user, BankAccount account, Person accountHolder)
		{
			var result = UserAccountRepository.SetBankAccount(dbContext, user, account, accountHolder);
			Evict(user?.Id);
			return result;
		}

		/// <summary>
		/// Evicts even when the returned ValidationResult reports a failure, because the eviction
		/// never looks at the result or at force.
		/// </summary>
		public ValidationResult TrySetMainBankAccount(IOrmLiteDbContext dbContext, UserAccount user, BankAccount newMainBank, bool force)
		{
			var result = UserAccountRepository.TrySetMainBankAccount(dbContext, user, newMainBank, force);
			Evict(user?.Id);
			return result;
		}

		public void PersistAttachment(IOrmLiteDbContext dbContext, AttachmentInfo attachment)
		{
			UserAccountRepository.PersistAttachment(dbContext, attachment);
		}

		public UserAccount SetPerson(IOrmLiteDbContext dbContext, UserAccount user, Person accountHolder, SetAccountOptions options = null)
		{
			var result = UserAccountRepository.SetPerson(dbContext, user, accountHolder, options);
			Evict(user?.Id);
			return result;
		}

		public void SaveSurvey(IOrmLiteDbContext dbContext, Person person, SurveyEnum value)
		{
			UserAccountRepository.SaveSurvey(dbContext, person, value);
		}

		/// <summary>
		/// Drops the account's entry after saving agreements, while GetAgreements is never cached.
		/// </summary>
		public void SaveAgreements(IOrmLiteDbContext dbContext, UserAccount user)
		{
			UserAccountRepository.SaveAgreements(dbContext, user);
			Evict(user?.Id);
		}

		public AgreementsContainer GetAgreements(IOrmLiteDbContext dbContext, UserAccount user)
		{
			return UserAccountRepository.GetAgreements(dbContext, user);
		}

		public void OnGuestUserCreated(IOrmLiteDbContext dbContext, UserAccount user, Person person)
		{
			UserAccountRepository.OnGuestUserCreated(dbContext, user, person);
		}

		public void SetLinkedPerson(IOrmLiteDbContext dbContext, UserAccount userAccount, LinkedPerson linkedPerson, object context = null)
		{
			UserAccountRepository.SetLinkedPerson(dbContext, userAccount, linkedPerson, context);
			Evict(userAccount?.Id);
		}

		public List<IDictionary<string, object>> GetUserAccountNotifications(IOrmLiteDbContext dbContext, GlobalId userAccountId)
		{
			return UserAccountRepository.GetUserAccountNotifications(dbContext, userAccountId);
		}

		/// <summary>
		/// Evicts regardless of save, so a call with save set to false still drops the cached
		/// account.
		/// </summary>
		public void SetBillingRecipient(IOrmLiteDbContext dbContext, UserAccount userAccount, BillingRecipient recipient, bool clearEmptyBillingRecipients, bool save, object context = null)
		{
			UserAccountRepository.SetBillingRecipient(dbContext, userAccount, recipient, clearEmptyBillingRecipients, save, context);
			Evict(userAccount?.Id);
		}

		/// <summary>
		/// The key is taken from the request's UserAccountId. A null request hands a null id to
		/// Evict.
		/// </summary>
		public void SetUserAccountProfileImage(IOrmLiteDbContext dbContext, SetUserAccountProfileImage request)
		{
			UserAccountRepository.SetUserAccountProfileImage(dbContext, request);
			Evict(request?.UserAccountId);
		}

		public List<CourseDate> GetUserAccountCourseDates(IOrmLiteDbContext dbContext, GlobalId userAccountId)
		{
			return UserAccountRepository.GetUserAccountCourseDates(dbContext, userAccountId);
		}

		public void SetFirma(IOrmLiteDbContext dbContext, UserAccount userAccount)
		{
			UserAccountRepository.SetFirma(dbContext, userAccount);
			Evict(userAccount?.Id);
		}

		public WebLogin GetLoginByUserName(IOrmLiteDbContext DbContext, string username)
		{
			return UserAccountRepository.GetLoginByUserName(DbContext, username);
		}

		public WebLogin UpdateLogin(IOrmLiteDbContext DbContext, WebLogin existingLogin)
		{
			return UserAccountRepository.UpdateLogin(DbContext, existingLogin);
		}

		/// <summary>
		/// Hash checks and hash computation never touch the cache. ComputeHash forwards login by
		/// ref, so a login that the inner repository replaces reaches the caller.
		/// </summary>
		public bool VerifyHashString(WebLogin existingLogin, string password)
		{
			return UserAccountRepository.VerifyHashString(existingLogin, password);
		}

		public bool ComputeHash(string password, ref WebLogin login)
		{
			return UserAccountRepository.ComputeHash(password, ref login);
		}
	}
}
