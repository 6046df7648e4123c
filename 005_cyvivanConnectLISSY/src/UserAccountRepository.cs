/*
 * Stores and loads user accounts, persons, logins and bank accounts in the LISSY schema through
 * OrmLite. A person is an ADRESSEN row, usually with a linked TEILNEHMER participant row and a
 * KOMMUNIKATION_DATA contact row, and a login is a WEB_LOGINS row whose SID holds the address id.
 * The write paths (Create, SearchOrCreate, CreateUser, CreatePortalUser) save rows first and then
 * rewrite the temporary person and bank account ids in the account and its orders with
 * ChangePersonId and ChangeBankAccountId, so later steps see database ids. The read paths build
 * persons with ToPerson and then enrich them in OnPersonRead with survey, dynamic data, discount
 * and barred values. Most queries come from ConfigurationManager.SqlTemplates, and several steps
 * are skipped or fall back to metadata-driven code when a template statement is blank.
 */
using log4net;
using ServiceStack.OrmLite;
using Localization = cyvivan.Connect.ServiceInterface.Localization;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class UserAccountRepository : AccountRepositoryBase<Person, UserAccount>, IUserAccountRepository, ILoginRepository
    {
        /// <summary>
        /// Key under which OnPersonRead expects a JSON-serialized DiscountDetails in the person's
        /// dynamic data; the entry is removed after parsing, so callers never see it as an ordinary
        /// dynamic field.
        /// </summary>
        private const string DISCOUNT_DETAILS_EXTRA_FIELD = "DiscountDetails";

        /// <summary>
        /// Must be assigned before persons with a participant row are read, because OnPersonRead
        /// calls TryGetDiscountByNameOrId on it directly to resolve the discount group and any
        /// additional discounts.
        /// </summary>
        public IDiscountDetailsRepository DiscountDetailsRepository { get; set; }

        public UserAccountRepository(): base()
        {
            log.Debug("UserAccountRepository created.");
        }

        /// <inheritdoc/>
        public override WebLogin GetLoginByUserName(IOrmLiteDbContext dbContext, string userName)
        {
            // A null or empty name throws before any database access, so the base lookup always
            // receives a usable name.
            userName.ThrowIfNullOrEmpty(nameof(userName));

            // An unknown name gives null, which skips all checks below and is returned to the
            // caller as is.
            WebLogin login = base.GetLoginByUserName(dbContext, userName);
            if (login != null)
            {
                // Only logins that are still active and carry an account id are checked against
                // the participant table, so a login already marked inactive stays inactive.
                if (!login.Inactive && !login.UserAccountId.IsEmpty())
                {
                    // A LocalId that does not parse as int leaves Inactive as loaded from the base
                    // lookup.
                    if (int.TryParse(login.UserAccountId.LocalId, out int teilnId))
                    {
                        // Inactive becomes true when any TEILNEHMER row with this address id has
                        // ASPERRE equal to "J", and false otherwise.
                        login.Inactive = dbContext.Connection.Exists<TEILNEHMER>(t => t.ADR_ADRESSEN_ID == teilnId && t.ASPERRE == "J");
                    }
                }

                // In der LISSY-Implementierung wird auch im CheckPassword noch geprüft ob ein 
                // Login einem TEILNEHMER-Konto zugeordnet ist. Falls nein, wird eines erstellt. 
                // Im mariadb-Konnektor wird hingegen der Fehler geworfen.

                if (!login.Roles.Contains(UserAccountRole.User))
                {
                    // This runs for every login found, active or not, that lacks the User role.
                    // The role is added only to the returned object once a participant row has
                    // been got or created for the address.
                    log.Warn($"Login '{userName}' (Id: {login.UserAccountId}) not linked to participant. Creating new one...");
                    // The account id's local part is used directly as the ADRESSEN primary key.
                    ADRESSEN adr = dbContext.Connection.SingleById<ADRESSEN>(login.UserAccountId.LocalId);

                    if (adr != null)
                    {
                        dbContext.GetOrCreateTeilnehmer(adr);
                        login.Roles.Add(UserAccountRole.User);

                        log.Info($"User account {login.UserAccountId} was linked to participant record.");
                    }
                    else
                    {
                        // With no address row the login cannot be linked, so the lookup fails as
                        // unauthorized instead of returning a login without the User role.
                        throw new UnauthorizedException(Localization.UserAccount.NoLinkedUser.Fmt(userName));
                    }
                }
            }

            return login;
        }

        /// <summary>
        /// Gets a list of all logins of an user account.
        /// </summary>
        /// <param name="DbContext"></param>
        /// <param name="userAccountId"></param>
        /// <returns></returns>
        /// <exception cref="UserAccountNotFoundException"></exception>
        public IList<WebLogin> GetLogins(IOrmLiteDbContext DbContext, GlobalId userAccountId)
        {
            // Checks that the account exists through its ADRESSEN row, so an unknown id throws
            // instead of returning an empty list.
            var adr = DbContext.Connection.SingleById<ADRESSEN>(userAccountId.LocalId);
            // Logins are matched by SID equal to the numeric local id, and each one is converted
            // together with the address row. An existing account without logins gives an empty
            // list.
            if (adr != null)
                return DbContext.Connection.Select<WEB_LOGINS>(x => x.SID == StringHelper.ToInt(userAccountId.LocalId)).Select(x => ToWebLogin(adr, x)).ToList();

            throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(userAccountId));
        }

        public Person CreatePerson(IOrmLiteDbContext dbContext, Person person, string staffId)
        {
            // Marks the person for insertion before the address record is written.
            // CreateAdressRecord is called here without a user account.
            person.DbChangeAction = DbChangeAction.insert;
            ADRESSEN adr = CreateAdressRecord(dbContext, null, person, null);

            // The new ADRESSEN id becomes the local part of the person's id. For example, adr.Id
            // 4711 gives a PersonType GlobalId with LocalId "4711" under State.VendorId.
            person.Id = new GlobalId(State.VendorId, GlobalId.PersonType, adr.Id);
            person.CompleteAction();

            // staffId is used only for the audit entry; a null or non-numeric value skips logging
            // and does not fail the call.
            if (int.TryParse(staffId, out int teilnId))
            {
                // A failing log write is caught and logged, so the person just created is still
                // returned and its address row is kept.
                try
                {
                    dbContext.AddLogUserById(LogUserAction.Insert, adr.Id, teilnId, "Mitarbeiter Portal");
                }
                catch (Exception ex)
                {
                    log.Error("CreatePerson - Error while creating db log.", ex);
                }
            }

            return person;
        }

        /// <summary>
        /// Creates a new user account.
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="req"></param>
        /// <returns></returns>
        public UserAccount Create(IOrmLiteDbContext dbContext, RegisterUserAccount req)
        {
            // This empty account is only handed to CreateAdressRecord; the method returns a new
            // account built at the end.
            UserAccount userAccount = new UserAccount();

            // The registration request becomes a single person marked for insertion, with an
            // initially empty contact list that is filled below.
            Person person = new Person
            {
                LastName = req.LastName,
                FirstName = req.FirstName,
                Title = req.Title,
                Gender = req.Gender,
                DateOfBirth = req.DateOfBirth,
                DbChangeAction = DbChangeAction.insert,

                City = req.City,
                PostalCode = req.PostalCode,
                Street = req.Street,
                StreetNumber = req.StreetNumber,
                CareOf = req.CareOf,
                Country = req.Country,

                ContactInformation = new List<ContactEntry>()
            };

            // Phone, mobile and fax each become a contact entry only when non-blank. Their Id and
            // SortIndex are the numeric value of the matching ContactEntryType.
            if (!string.IsNullOrWhiteSpace(req.Phone))
            {
                person.ContactInformation.Add(new ContactEntry
                {
                    Id = ((int)ContactEntryType.phone).ToString(),
                    Type = ContactEntryType.phone,
                    Value = req.Phone,
                    SortIndex = (int)ContactEntryType.phone,
                    DbChangeAction = DbChangeAction.insert
                });
            }

            if (!string.IsNullOrWhiteSpace(req.Mobile))
            {
                person.ContactInformation.Add(new ContactEntry
                {
                    Id = ((int)ContactEntryType.mobil).ToString(),
                    Type = ContactEntryType.mobil,
                    Value = req.Mobile,
                    SortIndex = (int)ContactEntryType.mobil,
                    DbChangeAction = DbChangeAction.insert
                });
            }

            if (!string.IsNullOrWhiteSpace(req.Fax))
            {
                person.ContactInformation.Add(new ContactEntry
                {
                    Id = ((int)ContactEntryType.fax).ToString(),
                    Type = ContactEntryType.fax,
                    Value = req.Fax,
                    SortIndex = (int)ContactEntryType.fax,
                    DbChangeAction = DbChangeAction.insert
                });
            }

            // The email comes from req.Email when valid, otherwise from the user name when that is
            // a valid email, otherwise none. A registration whose user name is an email therefore
            // still gets an email contact entry.
            string emailStr = req.Email.IsValidEmail() ? req.Email : req.UserName.IsValidEmail() ? req.UserName : null;

            if (!string.IsNullOrWhiteSpace(emailStr))
            {
                // Unlike the entries above, the email entry uses the literal 5 for both Id and
                // SortIndex instead of casting its enum value.
                person.ContactInformation.Add(new ContactEntry
                {
                    Id = "5",
                    Type = ContactEntryType.email,
                    Value = emailStr,
                    SortIndex = 5,
                    DbChangeAction = DbChangeAction.insert
                });
            }

            // The address row is written before the login because the login stores the new address
            // id as its SID.
            ADRESSEN adr = CreateAdressRecord(dbContext, userAccount, person);

            // The login name falls back to req.Email when UserName is null or empty. A non-empty
            // BaseLink makes the login start with verifiedMail false instead of null.
            WEB_LOGINS login = CreateWebLogin(dbContext,
                !string.IsNullOrEmpty(req.UserName) ? req.UserName : req.Email,
                adr.Id,
                req.Password,
                !req.BaseLink.IsNullOrEmpty());

            person.Id = new GlobalId(State.VendorId, GlobalId.PersonType, adr.Id);
            person.CompleteAction();

            // The account id is set to the person id, so the account and its only person share the
            // same address id.
            return new UserAccount
            {
                Id = person.Id,
                UserName = login.USERNAME,
                PersonList = new List<Person> { person }
            };
        }

        /// <summary>
        /// Creates a new login for a given user account.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="addLogin">Login data.</param>
        /// <returns>Web login object with server-side fields.</returns>
        /// <exception cref="UserAccountNotFoundException">
        /// Is thrown if user account not exists.
        /// </exception>
        public WebLogin CreateLogin(IOrmLiteDbContext dbContext, AddLogin addLogin)
        {
            // The account's local id is converted with ToInt and used as SID. CreateWebLogin saves
            // the login and links a participant only if an address row with that id exists.
            var login = CreateWebLogin(
                dbContext, 
                addLogin.UserName, 
                addLogin.UserAccountId.LocalId.ToInt(), 
                addLogin.Password, 
                !addLogin.BaseLink.IsNullOrEmpty());

            // Maps the saved database row back to the service model, keeping the caller's account
            // id instead of rebuilding it from SID.
            return new WebLogin
            {
                Id = login.Id,
                UserName = login.USERNAME,
                PasswordHash = login.PASSWORD,
                Salt = login.SALT,
                UserAccountId = addLogin.UserAccountId,
                Secret = login.secret,
                SecretExpireDate = login.expiredate,
                MailVerified = login.verifiedMail
            };
        }

        /// <summary>
        /// Creates a WebLogin with associated Customer.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="userName">The login name.</param>
        /// <param name="sid">The user account id.</param>
        /// <param name="password">The login password.</param>
        /// <param name="mustVerify">Login's mail true=required (allows unverified) false=not required.</param>
        /// <returns>The database login entity with server-side fields.</returns>
        private WEB_LOGINS CreateWebLogin(IOrmLiteDbContext dbContext, string userName, int sid, string password, bool mustVerify)
        {
            // Both name and password are required; empty values throw before anything is hashed or
            // saved.
            userName.ThrowIfNullOrEmpty(nameof(userName));
            password.ThrowIfNullOrEmpty(nameof(password));
            
            // Only the hash and its salt are stored in the row; the plain password is not written.
            HashProvider.GetHashAndSaltString(password, out string hashedPassword, out string salt);
            var login = new WEB_LOGINS()
            {
                USERNAME = userName,
                CREATED_AT = DateTime.Now,
                SID = sid,
                PASSWORD = hashedPassword,
                SALT = salt,
            };
            // verifiedMail works as a three-state flag: null when verification is not required,
            // and false when the mail still has to be verified.
            if (!mustVerify)
            {
                login.verifiedMail = null;
            }
            else
            {
                login.verifiedMail = false;
            }
            // The login row is persisted before the participant step, so a missing address does
            // not prevent the login from being created.
            dbContext.Connection.Save(login);

            // When the SID names an existing address, a TEILNEHMER row is got or created for it. A
            // missing address is skipped without error.
            ADRESSEN adr = dbContext.Connection.SingleById<ADRESSEN>(sid);
            if (adr != null)
            {
                dbContext.GetOrCreateTeilnehmer(adr);
            }

            return login;
        }

        /// <summary>
        /// Saves all user account data to the database.
        /// </summary>
        /// <param name="dbContext">The db context.</param>
        /// <param name="userAccount">The user account in view-model representation.</param>
        /// <returns>The user account with server-side fields re-saved.</returns>
        public UserAccount SearchOrCreate(
            IOrmLiteDbContext dbContext, 
            UserAccount userAccount, 
            Order order)
        {
            // Both checks run before any database access, so an invalid account leaves the
            // database untouched.
            if (userAccount == null)
            {
                throw new ArgumentNullException(nameof(userAccount));
            }

            if (userAccount.PersonList.IsNullOrEmpty())
            {
                throw new ArgumentException("Person list of user account is null or empty.");
            }

            foreach (Person person in userAccount.PersonList)
            {
                GlobalId oldPersonId = person.Id;

                // Each person is matched against existing addresses by first name, last name,
                // combined street, postal code and city. For example, Street "Main" with
                // StreetNumber "5" is searched as "Main 5".
                ADRESSEN adr = dbContext.Connection.FindSimilarAdress(
                    person.FirstName, person.LastName, $"{person.Street} {person.StreetNumber}", person.PostalCode, person.City);

                // A new address is created only when no similar one is found; otherwise the
                // existing row is reused and nothing is written for this person.
                if (adr == null)
                {
                    adr = CreateAdressRecord(dbContext, userAccount, person);
                }

                // Found or created, the person's temporary id is replaced by the database id in
                // both the account and the order, so order must not be null.
                var newPersonId = new GlobalId(State.VendorId,  GlobalId.PersonType, adr.Id);

                userAccount.ChangePersonId(oldPersonId, newPersonId);
                order.ChangePersonId(oldPersonId, newPersonId);
            }

            // Safe() treats a null bank account list as empty, so accounts without bank data skip
            // this loop.
            foreach (var bankAccount in userAccount.BankAccounts.Safe())
            {
                // The holder is loaded by its local id, and this runs after all persons have been
                // given their database ids in the loop above.
                ADRESSEN accountHolder = dbContext.Connection.SingleById<ADRESSEN>(bankAccount.AccountHolderId.LocalId);
                var bankAccountInfo = dbContext.GetBankAccountInfo(
                    accountHolder, bankAccount.AccountNumber, bankAccount.BankCode, bankAccount.Iban, bankAccount.Bic, bankAccount.BankName);

                string oldBankAccountId = bankAccount.Id;
                // The bank account takes the id of the Konto returned by GetBankAccountInfo, and
                // the order is rewritten from the old id to that one.
                bankAccount.Id = bankAccountInfo.Konto.Id.ToString();
                order.ChangeBankAccountId(oldBankAccountId, bankAccount.Id);
            }
            // Sort order is fixed after the ids change; this is also safe to call on an empty list
            // because of Safe().
            userAccount.BankAccounts.Safe().FixSortOrder();

            return userAccount;
        }

        public UserAccount CreateUser(IOrmLiteDbContext dbContext, InternalOrder internalOrder)
        {
            // Ensure everything is new if we save a booking as a new user, this is also a fix for null references in SetPerson

            // Set DbChangeAction to all Persons.
            internalOrder.UserAccount.SetDbChangeAction(false, _ => DbChangeAction.insert);

            // Start with the account owner, then the guests
            // Ensures to run one person at a time - needed for core of related person pair id fields
            foreach (Person p in internalOrder.UserAccount.PersonList.OrderBy(p => p.PersonId == internalOrder.UserAccount.Id ? 0 : 1).ToList())
            {
                // The id is captured before saving, because p.Id holds the new database id once
                // SetPerson returns, and both ids are needed for the remapping below.
                var originalGlobalId = p.Id;

                // Each person is committed in its own transaction before the next one starts, so a
                // failure on a later guest leaves earlier persons saved.
                using (IDbTransaction dbTransaction = dbContext.BeginTransaction())
                {
                    SetPerson(dbContext, internalOrder.UserAccount, p);
                    // OnGuestUserCreated has an empty body in this class, so this call does
                    // nothing here.
                    OnGuestUserCreated(dbContext, internalOrder.UserAccount, p);
                    dbTransaction.Commit();
                }

                // The person was just saved, but global ids were not updated
                // This could be done in SetPerson, but then we would need a dictionary (or more) from into the orders to do it
                internalOrder.UserAccount.ChangePersonId(originalGlobalId, p.Id);
                // Order references are rewritten from the temporary id to the database id, just as
                // was done for the account.
                internalOrder.ChangePersonId(originalGlobalId, p.Id);

                // Just changed now and could have an impact on the process. 
                p.SetDbChangeAction(true, _ => DbChangeAction.none);
            }

            // The bank account is saved only when it is non-empty and marked for insertion;
            // existing accounts are neither written nor remapped.
            if (!internalOrder.BankAccount.IsEmpty() && internalOrder.BankAccount.DbChangeAction == DbChangeAction.insert)
            {
                string oldBankId = internalOrder.BankAccount.Id;
                BankAccount bankAccount = internalOrder.BankAccount; // SetBankAccount may change AC, so the reference needs to be taken before
                Person accountHolder = internalOrder.UserAccount.GetBankAccountHolder(internalOrder.BankAccount);

                using (IDbTransaction dbTransaction = dbContext.BeginTransaction())
                {
                    SetBankAccount(dbContext, internalOrder.UserAccount, bankAccount, accountHolder);
                    dbTransaction.Commit();
                }

                // The old id is replaced in the order using the captured reference, whose Id now
                // holds the saved value.
                internalOrder.ChangeBankAccountId(oldBankId, bankAccount.Id);
            }

            // Company data is written after all persons and the bank account, outside the per-item
            // transactions above.
            SetFirma(dbContext, internalOrder.UserAccount);

            return internalOrder.UserAccount;
        }

        /// <summary>
        /// First() throws on an empty sequence. All orders are treated as sharing the first order's
        /// UserAccount, and only that account is saved.
        /// </summary>
        public void CreatePortalUser(IOrmLiteDbContext dbContext, IEnumerable<InternalOrder> internalOrders)
        {
            // Ensure everything is new if we save a booking as a new user, this is also a fix for null references in SetPerson

            UserAccount userAccount = internalOrders.First().UserAccount;

            // Set DbChangeAction to all Persons.
            userAccount.SetDbChangeAction(false, _ => DbChangeAction.insert);

            // Start with the account owner, then the guests
            // Ensures to run one person at a time - needed for core of related person pair id fields
            foreach (Person p in userAccount.PersonList.OrderBy(p => p.PersonId == userAccount.Id ? 0 : 1).ToList())
            {
                // The id is captured before saving so that every order can be remapped from it
                // after SetPerson changes p.Id.
                var originalGlobalId = p.Id;

                // As in CreateUser, each person gets its own committed transaction.
                using (IDbTransaction dbTransaction = dbContext.BeginTransaction())
                {
                    SetPerson(dbContext, userAccount, p);
                    OnGuestUserCreated(dbContext, userAccount, p);
                    dbTransaction.Commit();
                }

                // The person was just saved, but global ids were not updated
                // This could be done in SetPerson, but then we would need a dictionary (or more) from into the orders to do it
                userAccount.ChangePersonId(originalGlobalId, p.Id);

                // Every order is rewritten, not only the first one, because all of them reference
                // persons of the shared account.
                foreach (InternalOrder order in internalOrders)
                {
                    order.ChangePersonId(originalGlobalId, p.Id);
                }

                // Just changed now and could have an impact on the process. 
                p.SetDbChangeAction(true, _ => DbChangeAction.none);
            }

            // Only the first order with a non-empty bank account marked for insertion is saved;
            // other orders' bank accounts marked for insertion are not written here.
            if (internalOrders.FirstOrDefault(o => !o.BankAccount.IsEmpty() && o.BankAccount.DbChangeAction == DbChangeAction.insert) is InternalOrder internalOrder)
            {
                // There should only be one with a create action
                BankAccount bankAccount = internalOrder.BankAccount;
                // The old id is read before SetBankAccount changes bankAccount.Id, so the
                // remapping below can find it.
                string oldBankId = bankAccount.Id;
                Person accountHolder = userAccount.GetBankAccountHolder(bankAccount);

                using (IDbTransaction dbTransaction = dbContext.BeginTransaction())
                {
                    SetBankAccount(dbContext, userAccount, bankAccount, accountHolder);
                    dbTransaction.Commit();
                }
                
                // The old id is replaced in every order, including those whose own bank account
                // differs; orders without that id are unaffected by ChangeBankAccountId.
                foreach (InternalOrder order in internalOrders)
                {
                    // all orders should reference it in this case
                    order.ChangeBankAccountId(oldBankId, bankAccount.Id);
                }
            }

            // As in CreateUser, company data is written last, outside any of the transactions
            // above.
            SetFirma(dbContext, userAccount);
        }

        /// <inheritdoc/>
        public void OnGuestUserCreated(IOrmLiteDbContext dbContext, UserAccount user, Person person)
        {
        }

        /// <summary>
        /// Thin public entry point that passes the account and options unchanged to the base
        /// SetAccount.
        /// </summary>
        public UserAccount SetUserAccount(IOrmLiteDbContext dbContext, UserAccount userAccount, SetAccountOptions options)
        {
            return SetAccount(dbContext, userAccount, options);
        }

        /// <inheritdoc/>
        protected override void OnPersonWrite(IOrmLiteDbContext dbContext, Person person, ADRESSEN ad, SetAccountOptions options = null)
        {
            // Dynamic data is saved for every person, companies included, before the
            // participant-specific steps.
            SaveDynamicData(dbContext, person, ad);

            // Participant rows and discount details are handled only for non-company persons.
            if (!person.IsCompany())
            {
                var tn = dbContext.GetOrCreateTeilnehmer(ad);
                if (tn != null)
                {
                    // Because && binds tighter than ||, details are saved either when a default
                    // discount with a non-blank justification exists, or whenever
                    // AllowDeleteOfDiscountDetails is true, even with no discount set.
                    if (person.DefaultDiscountDetail != null && !string.IsNullOrWhiteSpace(person.DefaultDiscountDetail.Justification) || options?.AllowDeleteOfDiscountDetails == true)
                    {
                        // The configured fallback months are passed to SaveDiscountDetails along
                        // with the participant row.
                        SaveDiscountDetails(dbContext, person, tn, ConfigurationManager.Settings.BookingOptions.FallbackDiscountMonths);
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs three queries from the "SearchBank" template set (bank rows, holder addresses,
        /// holder contact data) that share one parameter object, and then joins their results in
        /// memory by address id.
        /// </summary>
        public List<BankAccountSearchResult> GetBankAccountCandidates(
            IOrmLiteDbContext dbContext, 
            UserAccount user,
            BankAccount account,
            Person accountHolder)
        {
            log.DebugFormat("Search for existing bank account records for '{0}'", account);
            Dictionary<string, object> sqlVariables = ConfigurationManager.SqlTemplates.GetVariables("SearchBank");
            // When logins are not to be excluded, the ExcludeLoginsFromSearch variable is set to
            // an empty string, so whatever the template puts there drops out of the SQL.
            if (!ConfigurationManager.Settings.SearchOptions.ExcludeLoginsFromSearch)
            {
                sqlVariables["ExcludeLoginsFromSearch"] = string.Empty;
            }

            // IBAN, account number and bank code are trimmed once and bound as parameters for all
            // three statements.
            var sqlParams = new
            {
                Iban = account.Iban.SafeTrim(),
                AccountNumber = account.AccountNumber.SafeTrim(),
                BankCode = account.BankCode.SafeTrim()
            };

            // The SearchBanks variable itself holds the statement; with SEARCH_COLUMN set to "*"
            // it selects whole Bankkonten rows.
            object searchStatement = sqlVariables["SearchBanks"];
            sqlVariables["SEARCH_COLUMN"] = "*";
            string fullStatement = sqlVariables.Eval(searchStatement.ToString());
            List<Bankkonten> bankAccounts = dbContext.Connection.Select<Bankkonten>(fullStatement, sqlParams);

            var adressenQuery = ConfigurationManager.SqlTemplates.GetQuery("SearchBank", "SearchAccountHolder", SqlCommandType.Query);
            // For the holder query, SEARCH_COLUMN is set to ADRESSEN_ID and the holder column list
            // is built from the ADRESSEN model, using each field's alias when it has one, so the
            // rows map back onto ADRESSEN.
            sqlVariables["SEARCH_COLUMN"] = "ADRESSEN_ID";
            sqlVariables["SEARCH_ACCOUNTHOLDER_COLUMN"] = ModelDefinition<ADRESSEN>.Definition.FieldDefinitions.Select(x => string.IsNullOrEmpty(x.Alias) ? x.Name : x.Alias).ConcatStrings();
            fullStatement = sqlVariables.Eval(adressenQuery.Statement);
            // Holders are keyed by address id; an id returned twice makes ToDictionary throw
            // ArgumentException.
            var adressenDict = dbContext.Connection.SqlList<ADRESSEN>(fullStatement, sqlParams).ToDictionary(x => x.Id);

            var communicationQuery = ConfigurationManager.SqlTemplates.GetQuery("SearchBank", "SearchAccountHolderContactEntries", SqlCommandType.Query);
            sqlVariables["SEARCH_COLUMN"] = "ADRESSEN_ID";
            fullStatement = sqlVariables.Eval(communicationQuery.Statement);
            var communicationDict = dbContext.Connection.Select<KOMMUNIKATION_DATA>(fullStatement, sqlParams).ToSafeDictionary(x => x.SID);

            var result = new List<BankAccountSearchResult>();
            // A bank row becomes a candidate only if it has an address id and both its holder
            // address and holder contact data were found; any other row is dropped without a log
            // entry.
            foreach (Bankkonten betankKonto in bankAccounts)
            {
                if (betankKonto.Adressen_ID.HasValue)
                {
                    if (adressenDict.ContainsKey(betankKonto.Adressen_ID.Value))
                    {
                        ADRESSEN inhaberAdresse = adressenDict[betankKonto.Adressen_ID.Value];
                        if (betankKonto.Adressen_ID.HasValue)
                        {
                            if (communicationDict.ContainsKey(betankKonto.Adressen_ID.Value))
                            {
                                KOMMUNIKATION_DATA kommData = communicationDict[betankKonto.Adressen_ID.Value];

                                Person inhaber = ToPerson(inhaberAdresse, kommData);

                                BankAccount betankAccount = ToBankAccount(betankKonto, inhaberAdresse);

                                result.Add(new BankAccountSearchResult(betankAccount, inhaber));
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <inheritdoc/>
        public List<PersonSearchResult> GetPersonCandidates(IOrmLiteDbContext dbContext, SearchPersons person, PersonSearchMode mode = PersonSearchMode.Guest)
        {
            log.DebugFormat("Search for existing person records for '{0}'", person);
            // Uses the same variable handling as the bank search, here with the "SearchPerson"
            // template set.
            Dictionary<string, object> sqlVariables = ConfigurationManager.SqlTemplates.GetVariables("SearchPerson");
            if (!ConfigurationManager.Settings.SearchOptions.ExcludeLoginsFromSearch)
            {
                sqlVariables["ExcludeLoginsFromSearch"] = string.Empty;
            }
            
            var sqlParams = new
            {
                FirstName = person.FirstName.SafeTrim(),
                LastName = person.LastName.SafeTrim(),
                PostalCode = person.PostalCode.SafeTrim(),
                SearchString = person.SearchString.SafeTrim()
            };
            // Branch mode switches both the person query and the contact query to the staff
            // templates; every other mode uses the default ones.
            string searchPersonSqlTemplate = mode == PersonSearchMode.Branch ? "StaffSearchPerson" : "SearchPerson";
            var adressenQuery = ConfigurationManager.SqlTemplates.GetQuery("SearchPerson", searchPersonSqlTemplate, SqlCommandType.Query);
            // The person statement is expanded with EvalVelocity and then Eval, while the contact
            // statement below is expanded with Eval only.
            string personStatement = sqlVariables.Eval(sqlVariables.EvalVelocity(adressenQuery.Statement));

            var matchingAdresses = dbContext.Connection.Select<ADRESSEN>(personStatement, sqlParams);

            string searchContactInformationPersonSqlTemplate = mode == PersonSearchMode.Branch ? "StaffSearchPersonContactInformation" : "SearchPersonContactInformation";
            var communicationQuery = ConfigurationManager.SqlTemplates.GetQuery("SearchPerson", searchContactInformationPersonSqlTemplate, SqlCommandType.Query);
            string contactInformationStatement = sqlVariables.Eval(communicationQuery.Statement);
            var matchingContactInformation = dbContext.Connection.Select<KOMMUNIKATION_DATA>(contactInformationStatement, sqlParams).ToSafeDictionary(x => x.SID);

            // Results are keyed by the person's local id, so a duplicate address row simply
            // overwrites the earlier entry.
            Dictionary<string, PersonSearchResult> result = new Dictionary<string, PersonSearchResult>();

            foreach (ADRESSEN person2 in matchingAdresses)
            {
                // Persons without contact data are still returned; they are converted with null
                // contact data instead of being skipped.
                if (matchingContactInformation.TryGetValue(person2.Id, out KOMMUNIKATION_DATA commInfo))
                {
                    Person p = ToPerson(person2, commInfo);
                    result[p.PersonId.LocalId] = new PersonSearchResult
                    {
                        Person = p
                    };
                }
                else
                {
                    Person p = ToPerson(person2, null);
                    result[p.PersonId.LocalId] = new PersonSearchResult
                    {
                        Person = p
                    };
                }
            }

            SqlCommand personRelationQuery = ConfigurationManager.SqlTemplates.GetQuery("SearchPerson", "SearchPersonRelationIds", SqlCommandType.Query);
            // The relationship step runs only when a relation template is configured; otherwise
            // the candidates are returned without relationships.
            if (!string.IsNullOrWhiteSpace(personRelationQuery.Statement))
            {
                // Collect relationships for matching persons
                foreach (string[] searchResults in result.Keys.BatchesOf(50)) // Easier to query in batches
                {
                    var relationParams = dbContext.GetCourseIdsParameterDic(searchResults);

                    // The Ids variable receives the parameter fragment built for this batch, so
                    // the statement binds exactly these ids.
                    sqlVariables["Ids"] = relationParams.SqlFragment;
                    string relationStatement = sqlVariables.Eval(personRelationQuery.Statement);
                    // Relation rows are grouped per candidate, and the other persons' ids become a
                    // set that ignores case; ids not among the candidates are ignored.
                    foreach (var relatedPerson in dbContext.Connection.SqlList<RelationInfo>(relationStatement, relationParams).GroupBy(x => x.SearchCandidateId))
                    {
                        if (result.TryGetValue(relatedPerson.Key, out PersonSearchResult searchResult) && searchResult.Person != null)
                        {
                            searchResult.Relationships = relatedPerson.Select(x => x.OtherPersonId).ToHashSet(StringComparer.OrdinalIgnoreCase);
                        }
                    }
                }   
            }

            return result.Values.ToList();
        }

        /// <inheritdoc/>
        public UserAccount GetUserAccountById(IOrmLiteDbContext dbContext, GlobalId userAccountId, string requiredLogin = null)
        {
            // Loads the account first and then reads the balance separately from the participant
            // linked to the account's address row.
            UserAccount userAccount = GetAccountById(dbContext, userAccountId, requiredLogin);
            // The balance is the participant's credit on the credits account (GUTHABEN_TN), as Privoria reads TEILNEHM.GUTHABEN.
            int teilnId = dbContext.Connection.SingleById<ADRESSEN>(userAccount.Id.LocalId).TEILN_ID.GetValueOrDefault();
            // Only a positive TEILN_ID loads the balance; a missing one yields 0, and
            // AvailableBalance then stays as loaded.
            if (teilnId > 0)
            {
                // The credits total is cast to double for the service model.
                userAccount.AvailableBalance = (double)dbContext.GetCreditsTotal(teilnId);
            }
            return userAccount;
        }

        /// <inheritdoc/>
        protected override void OnPersonRead(IOrmLiteDbContext dbContext, Person person, ADRESSEN ad, KOMMUNIKATION_DATA komm)
        {
            // Query do not contain Person.Survey on account creation.
            // Person changes are send out back with create/update action, so we
            // must read it from the database so the SecuraMeet-Interface gets all data.
            SqlCommand surQuery = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "GetSurvey", SqlCommandType.Query);
            // The survey is read only when the GetSurvey template has a statement; otherwise
            // person.Survey keeps its current value.
            if (surQuery != null && !surQuery.Statement.IsNullOrEmpty())
            {
                var surParams = new { PersonId = ad.Id };
                person.Survey = dbContext.Connection.Single<SurveyEnum>(surQuery.Statement, surParams);
            }

            // LoadDynamicData replaces person.DynamicData, so the discount JSON must be taken from
            // it right after loading.
            LoadDynamicData(dbContext, person);
            // A stored JSON discount takes precedence over the participant's discount group below.
            // The key is removed even when parsing yields null.
            if (person.DynamicData != null && 
                person.DynamicData.TryGetValue(DISCOUNT_DETAILS_EXTRA_FIELD, out object _ds) && _ds != null)
            {
                var details = _ds.ToString().FromJson<DiscountDetails>();
                if (details != null)
                {
                    person.DefaultDiscountDetail = details;
                }
                person.DynamicData.Remove(DISCOUNT_DETAILS_EXTRA_FIELD);
            }

            // A null TEILN_ID compares as false, so persons without a participant keep their
            // barred and discount values as they are.
            if (ad.TEILN_ID > 0)
            {
                TEILNEHMER_DATA tn = dbContext.GetOrCreateTeilnehmer(ad);
                if (tn != null)
                {
                    // A Barred flag that is already true is kept as is; null or false is replaced
                    // by the participant's ASPERRE value and its reason.
                    if (person.Barred != true)
                    {
                        person.Barred = StringHelper.ToBoolean(tn.ASPERRE);
                        person.BarredDueTo = tn.ASPERRE_GRUND;
                    }

                    // The participant's discount group is used only when no JSON discount was
                    // found and the group name can be resolved.
                    if (person.DefaultDiscountDetail == null 
                        && !string.IsNullOrWhiteSpace(tn.ERMGRUPPE)
                        && DiscountDetailsRepository.TryGetDiscountByNameOrId(
                            dbContext, tn.ERMGRUPPE, out DiscountDetails discount))
                    {
                        // The expiry comes from ERMGRUPPE_BIS through IncludeDay; a date equal to
                        // PENDING_DISCOUNT_EXPIRY also marks the discount as pending review.
                        discount.ExpiresAt = tn.ERMGRUPPE_BIS?.IncludeDay();
                        if (tn.ERMGRUPPE_BIS?.Date == Constants.Etc.PENDING_DISCOUNT_EXPIRY)
                        {
                            discount.PendingReview = true;
                        }

                        person.DefaultDiscountDetail = discount;
                    }
                    
                    SqlCommand discounts = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "AdditionalDiscounts", SqlCommandType.Query);
                    // Additional discounts are optional; a failing query is logged instead of
                    // thrown, so reading the person still succeeds.
                    if (discounts != null && !string.IsNullOrWhiteSpace(discounts.Statement))
                    {
                        try
                        {
                            var dis2Param = new { PersonId = person.Id.LocalId.ToInt() };
                            var _discounts = dbContext.Connection.SqlList<UserDiscount>(discounts.Statement, dis2Param);
                            // person.Discounts is replaced only when rows are returned. Ids the
                            // repository cannot resolve are skipped with a warning, so the list
                            // can be shorter than the query result.
                            if (_discounts.NotNullOrEmpty())
                            {
                                person.Discounts = new List<DiscountDetails>();
                                foreach (var userDiscounts in _discounts)
                                {
                                    if (DiscountDetailsRepository.TryGetDiscountByNameOrId(dbContext, userDiscounts.DiscountId, out DiscountDetails additionalDiscount))
                                    {
                                        person.Discounts.Add(additionalDiscount);
                                    }
                                    else
                                    {
                                        log.Warn($"DiscountDetailsRepository could not find user discount '{userDiscounts.DiscountId}'. => Skip!");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error($"Could not load user specific discounts", ex);
                        }
                    }
                }
            }
        }

        public void OnPersonRead(IOrmLiteDbContext dbContext, Person person)
        {
            // Loads the address by the person's id and gets or creates its contact row, then
            // delegates to the full OnPersonRead.
            ADRESSEN adr = dbContext.GetAdressById(person.Id.LocalId.ToInt());
            KOMMUNIKATION_DATA comm = dbContext.GetOrCreateKommunikation(adr);

            OnPersonRead(dbContext, person, adr, comm);
        }

        public UserAccount GetVirtualUserAccount(IOrmLiteDbContext dbContext, InternalOrder order)
        {
            // Both the order and the account's local id are required; the account id is always the
            // first person loaded.
            order.ThrowIfNull();
            order.UserAccountId.LocalId.ThrowIfNullOrEmpty();
            
            // all person ids
            var personIds = new HashSet<int> { order.UserAccountId.LocalId.ToInt() };

            // account holder as person
            var persons = new List<Person>();

            
            // linkedPersons is never filled in this method, so the virtual account always has an
            // empty list of linked persons.
            var linkedPersons = new List<LinkedPerson>();
            var bankAccounts = new List<BankAccount>();
            var billingRecipients = new List<BillingRecipient>();

            // The bill-to address is loaded as a person; the set drops it if it is the account
            // itself. It becomes a billing recipient, with an empty string, only when it differs
            // from the account id.
            if (!order.BillToAddressId.IsEmpty())
            {
                personIds.Add(order.BillToAddressId.LocalId.ToInt());
                
                if(order.BillToAddressId != order.UserAccountId)
                {
                    billingRecipients.Add(new BillingRecipient(order.BillToAddressId, ""));
                }
            }

            // A bank account is attached only for debit payments that name a bank account id.
            if (
                order.PaymentDetails != null
                && order.PaymentDetails.PaymentMethod == PaymentMethod.debit
                && !order.PaymentDetails.BankAccountId.IsNullOrEmpty())
            {
                BankkontenInfo bankkonto = dbContext.Connection.GetKontenInfo(order.PaymentDetails.BankAccountId);
                if (bankkonto != null)
                {
                    // The holder's address id joins the set, so the holder is loaded as a person
                    // even when not part of the order.
                    personIds.Add(bankkonto.Inhaber.Id);

                    BankAccount bankAccount = ToBankAccount(bankkonto.Konto, bankkonto.Inhaber, bankkonto.Mandat, bankkonto.MandatOffen);

                    bankAccounts.Add(bankAccount);
                }
            }

            foreach (int personId in personIds)
            {
                // Ids without an address row are skipped with a warning, so the person list can
                // have fewer entries than the id set.
                ADRESSEN adr = dbContext.Connection.SingleById<ADRESSEN>(personId);
                if (adr != null)
                {
                    KOMMUNIKATION_DATA komm = dbContext.GetOrCreateKommunikation(personId);

                    Person person = ToPerson(adr, komm);
                    OnPersonRead(dbContext, person, adr, komm); // Once fetched again, because we may also need the message board

                    persons.Add(person);
                }
                else
                {
                    log.WarnFormat("Could not find communication data for person {0}", personId);
                }
            }

            // The virtual account is assembled in memory from the order's references and uses the
            // order's account id as its id.
            return new UserAccount
            {
                Id = order.UserAccountId,
                BillingRecipients = billingRecipients,
                BankAccounts = bankAccounts,
                PersonList = persons,
                LinkedPersons = linkedPersons
            };
        }

        public DocumentFile GetInvoiceDocument(IOrmLiteDbContext db, int internalRegistrationId)
        {
            // 1.) Get all file paths from database
            SqlCommand query = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "GetInvoiceData", SqlCommandType.Query);
            // A blank GetInvoiceData template throws BadConfigException instead of running an
            // empty query.
            if (string.IsNullOrWhiteSpace(query.Statement))
            {
                throw new BadConfigException("SQL template GetInvoiceData not configured.");
            }

            // The registration id is placed into the SQL text through Eval, so the template must
            // use exactly this variable name.
            var variables = new Dictionary<string, object> { { "InternalRegristrationId", internalRegistrationId } };
            string sqlWithStatement = variables.Eval(query.Statement);
            // Single maps the first row to InvoiceData, whose path and file name locate the stored
            // document.
            var invoice = db.Connection.Single<InvoiceData>(sqlWithStatement);

            // 2.) Return from file system as DocumentFile
            var fiFile = new FileInfo(Path.Combine(invoice.DocPath, invoice.DocFileName));
            // A missing file throws FileNotFoundException, whose message includes the full path.
            if (!fiFile.Exists)
            {
                throw new FileNotFoundException("Datei kann nicht gefunden werden. '" + fiFile.FullName + "'");
            }

            // SizeKb uses integer division, so 1500 bytes give 1. Filetype is the upper-cased
            // extension without its dot, so "invoice.pdf" gives "PDF".
            return new DocumentFile
            {
                SizeKb = fiFile.Length/1024,
                Data = Convert.ToBase64String(File.ReadAllBytes(fiFile.FullName)),
                Filename = fiFile.Name,
                Name = fiFile.Name,
                Filetype = Path.GetExtension(fiFile.Name).ToUpper().Substring(1)
            };
        }

        /// <inheritdoc/>
        public override UserAccount SetPerson(IOrmLiteDbContext dbContext, UserAccount user, Person person, SetAccountOptions options = null)
        {
            // The base save runs first; its outcome is read from person.DbChangeAction, which then
            // holds inserted or updated instead of insert or update.
            UserAccount ua = base.SetPerson(dbContext, user, person, options);

            // Save survey settings
            switch (person.DbChangeAction)
            {
                // The survey is saved only after an actual insert or update and only when it is
                // not None.
                case DbChangeAction.inserted:
                case DbChangeAction.updated:
                    {
                        if (person.Survey != SurveyEnum.None)
                        {
                            try
                            {
                                // A failing survey save is logged as a warning and swallowed, so
                                // SetPerson still returns the saved account.
                                SaveSurvey(dbContext, person, person.Survey);
                            }
                            catch (Exception ex)
                            {
                                log.Warn("Could not save consent for survey.", ex);
                            }
                        }

                        break;
                    }
            }

            return ua;
        }

        /// <summary>
        /// Holds one joined row of address, web login and optional contact data; the contact part
        /// defaults to null in the constructor.
        /// </summary>
        public class AdresseWebJoinResult
        {
            public ADRESSEN Adresse { get; set; }
            public WEB_LOGINS Web { get; set; }
            public KOMMUNIKATION_DATA Kommunikation { get; set; }

            public AdresseWebJoinResult(ADRESSEN a, WEB_LOGINS w, KOMMUNIKATION_DATA k = null)
            {
                this.Adresse = a;
                this.Web = w;
                this.Kommunikation = k;
            }
        }

        public void PersistAttachment(IOrmLiteDbContext dbContext, AttachmentInfo attachment)
        {
            // The LissyOleDirUnc setting must be non-empty; this is checked before any file is
            // touched.
            if (ConfigurationManager.Settings.NotificationOptions.LissyOleDirUnc.IsNullOrEmpty())
            {
                throw new ArgumentException("LissyOleDirUnc not specified.");
            }

            DirectoryInfo tempDir = new DirectoryInfo(Path.Combine(PathHelper.CyvivanConnect_TempDir, "Attachments"));
            // The upload is expected as "<id>.pdf" in the Attachments subfolder of the temp
            // directory.
            var source = new FileInfo(Path.Combine(tempDir.FullName, attachment.Id + ".pdf"));
            if (!source.Exists)
            {
                throw new FileNotFoundException(attachment.Id + ".pdf coult not be found!");
            }

            // The archive file name gets a timestamp prefix in the form yyyyMMdd_HHmm_<id>.pdf,
            // under the configured attachment directory or "AttachmentsArchive" when none is set.
            var dataDir = PathProvider.GetPath(
                $"{DateTime.Now:yyyyMMdd_HHmm_}{attachment.Id}.pdf",
                PathStrategy.None,
                "Attachment",
                StringHelper.WithDefault(ConfigurationManager.Settings.BookingOptions.AttachmentDirectory, "AttachmentsArchive")
            );
            // The target path is stored on the attachment before the OLE record is written, so the
            // database entry names the place the file is moved to below.
            attachment.FullPath = PathHelper.GenerateUniquePath(dataDir);

            int adId = StringHelper.ToInt(attachment.PersonId.LocalId);
            ADRESSEN ad = dbContext.Connection.SingleById<ADRESSEN>(adId);
            string lissyOleDirUnc = TenantMappingPathHelper.GetLissyOleDirUnc(TenantMappingRepository, dbContext, ConfigurationManager);

            if (ad != null)
            {
                // When the address has no TEILN_ID, the address id itself is used for the OLE
                // record.
                int teilnId = ad.TEILN_ID ?? adId;
                // The OLE record is created only for an existing address, but the file is moved to
                // the archive path afterwards in either case.
                dbContext.CreateOle(teilnId, "Upload Internet", attachment.FullPath, lissyOleDirUnc, ConfigurationManager.GetLissyUserId(), null);
            }

            // Move to attachment archive folder
            source.MoveTo(attachment.FullPath);
        }

        public List<CourseDate> GetUserAccountCourseDates(IOrmLiteDbContext dbContext, GlobalId userAccountId)
        {
            var adr = AssertUserAccountExists(dbContext, userAccountId);
            // Follows address to participant to registrations to courses to dates, where
            // TERMINE.SID holds the course id, giving all dates of every course the participant is
            // registered for.
            var qry = @"select term.* from 
                        adressen a 
                        inner join teilnehmer t on a.TEILN_ID=t.TEILN_ID
                        inner join ANMELDUNG anm on t.TEILN_ID=anm.TEILN_ID
                        inner join KURS k on anm.KURS_ID=k.KURS_ID
                        inner join TERMINE term on k.KURS_ID=term.[SID]
                        where t.teiln_id=@teilnId";

            // The participant id comes from the address row returned by AssertUserAccountExists.
            var param = new { teilnId = adr.TEILN_ID };
            // Each date row becomes a CourseDate carrying only start, end and SortIndex -1.
            return dbContext.Connection.SqlList<TERMINE>(qry, param).Select(x => new CourseDate
            {
                SortIndex = -1,
                StartDate = x.START,
                EndDate = x.END,
            }).ToList();
        }

        /// <summary>
        /// Loads the dynamic data of a person.
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="person"></param>
        private void LoadDynamicData(IOrmLiteDbContext dbContext, Person person)
        {
            SqlCommand dynamicDataQuery = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "GetDynamicData", SqlCommandType.Query);
            // When GetDynamicData is configured, its first result row becomes the dynamic data, or
            // null if it returns no rows.
            if (dynamicDataQuery != null && !string.IsNullOrWhiteSpace(dynamicDataQuery.Statement))
            {
                var parameters = new { id = StringHelper.ToInt(person.Id.LocalId) };
                person.DynamicData = dbContext.DynamicQuery(dynamicDataQuery.Statement, parameters, false).FirstOrDefault();
            }
            else
            {
                // Otherwise the metadata path is used with the address id only, so Ids.TeilnId
                // stays 0 on reads.
                person.DynamicData = dbContext.LoadDynamicData(
                    GetDynamicMetaData(), new Ids(StringHelper.ToInt(person.Id.LocalId)));
            }
        }

        /// <summary>
        /// Carries both keys of a person so each table in the metadata can pick its own key through
        /// GetIdValue.
        /// </summary>
        private class Ids
        {
            public int AdressenId { get; private set; }
            public int TeilnId { get; private set; }

            public Ids(int adressenId, int teilnId = 0)
            {
                this.AdressenId = adressenId;
                this.TeilnId = teilnId;
            }
        }

        private DynamicDataMetaData<Ids> GetDynamicMetaData()
        {
            // Columns are limited to the ADRESSEN and TEILNEHMER_P masks; the select joins
            // TEILNEHMER with an outer join, so persons without a participant still return their
            // address fields.
            return new DynamicDataMetaData<Ids>
            {
                Area = DynamicDataArea.UserAccount,
                Columns = ConfigurationManager.Shared.GetDynamicDataMeta(DynamicDataArea.UserAccount).Where(x => x.MskId.IsIn(Constants.Mask.ADRESSEN, Constants.Mask.TEILNEHMER_P)).ToArray(),
                SqlSelect = "select {0} from [ADRESSEN] left outer join [TEILNEHMER] on [ADRESSEN].[TEILN_ID] = [TEILNEHMER].[TEILN_ID] {1} where [ADRESSEN].[ADRESSEN_ID] = @id",
                SqlDynamicFieldsJoinColumn = $"[ADRESSEN].[ADRESSEN_ID]",
                GetIdValue = ids => ids.AdressenId,

                Tables = new List<DynamicDataTableMetaData<Ids>>
                {
                    new DynamicDataTableMetaData<Ids>
                    {
                        // ADRESSEN and its ZUSATZ_TEXT entry are keyed by the address id, while
                        // TEILNEHMER and its ZUSATZ_TEXT entry are keyed by the participant id.
                        // The two ZUSATZ_TEXT entries differ only in mask, join column and key.
                        TableName = "ADRESSEN",
                        MskId = Constants.Mask.ADRESSEN,
                        SqlUpdateWhere = $"[ADRESSEN_ID] = @id",
                        GetIdValue = ids => ids.AdressenId
                    },
                    new DynamicDataTableMetaData<Ids>
                    {
                        TableName = "ZUSATZ_TEXT",
                        MskId = Constants.Mask.ADRESSEN,
                        SqlJoinColumnLongStaticFields = $"[ADRESSEN].[ADRESSEN_ID]",
                        SqlUpdateWhere = $"[SID] = @id",
                        GetIdValue = ids => ids.AdressenId
                    },
                    new DynamicDataTableMetaData<Ids>
                    {
                        TableName = "TEILNEHMER",
                        MskId = Constants.Mask.TEILNEHMER_P,
                        SqlUpdateWhere = $"[TEILN_ID] = @id",
                        GetIdValue = ids => ids.TeilnId
                    },
                    new DynamicDataTableMetaData<Ids>
                    {
                        TableName = "ZUSATZ_TEXT",
                        MskId = Constants.Mask.TEILNEHMER_P,
                        SqlJoinColumnLongStaticFields = $"[ADRESSEN].[TEILN_ID]",
                        SqlUpdateWhere = $"[SID] = @id",
                        GetIdValue = ids => ids.TeilnId
                    }
                }
            };
        }

        private void SaveDynamicData(IOrmLiteDbContext dbContext, Person person, ADRESSEN ad)
        {
            // A null or empty dynamic data dictionary writes nothing, so fields are never cleared
            // by passing no data.
            if (!person.DynamicData.IsNullOrEmpty())
            {
                SqlCommand dynamicDataQuery = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "SetDynamicData", SqlCommandType.Query);
                SqlCommand dynamicDataParams = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "DynamicDataParamsList", SqlCommandType.Query);
                if (dynamicDataQuery != null && !string.IsNullOrWhiteSpace(dynamicDataQuery.Statement)
                    && dynamicDataParams != null && !string.IsNullOrWhiteSpace(dynamicDataParams.Statement))
                {
                    // Parameter names are matched case-insensitively, so "Foo" in the data
                    // satisfies "foo" in the parameter list.
                    var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (var p in person.DynamicData)
                    {
                        parameters[p.Key] = p.Value;
                    }

                    // Each name in the comma-separated DynamicDataParamsList that the person lacks
                    // is added as null. For example, the list "a, b" with data {A:1} yields A=1
                    // and b=null.
                    foreach (var p in dynamicDataParams.Statement.Split(',')
                        .Select(x => x.Trim()))
                    {
                        if (!parameters.ContainsKey(p))
                        {
                            parameters[p] = null;
                        }
                    }

                    // person_id is set last, so it overrides any dynamic field with the same name.
                    parameters["person_id"] = ad.Id;
                    dbContext.Connection.ExecuteNonQuery(dynamicDataQuery.Statement, parameters);
                }
                else
                {
                    // Without both templates, the metadata path is used with both keys; a null
                    // TEILN_ID is passed as 0.
                    dbContext.SaveDynamicData(
                        person.DynamicData, GetDynamicMetaData(), new Ids(ad.Id, ad.TEILN_ID ?? 0));
                }
            }
        }

        public List<IDictionary<string, object>> GetUserAccountNotifications(IOrmLiteDbContext dbContext, GlobalId userAccountId)
        {
            SqlCommand query = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "GetNotifications", SqlCommandType.Query);
            // Returns null when no GetNotifications template is configured, and otherwise a list
            // of the rows as dictionaries.
            if (query != null && !string.IsNullOrWhiteSpace(query.Statement))
            {
                var parameters = new { PersonId = StringHelper.ToInt(userAccountId.LocalId) };
                return dbContext.DynamicQuery(query.Statement, parameters)
                    ?.ToList();
            }

            return null;
        }
    }
}
