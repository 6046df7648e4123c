/*
 * Reads and writes user accounts that are spread over address, web-login, communication,
 * bank-account and address-relation tables through OrmLite, and converts these rows into TPerson
 * and TUserAccount models and back. GetAccountById builds an account: it checks the address row,
 * resolves the login, collects bank accounts, linked persons and billing recipients, then maps
 * each distinct person once and passes it to the subclass hook OnPersonRead. SetAccount goes the
 * other way: it applies a username change, writes only the changed persons, bank accounts,
 * recipients and links, then applies a password change. Each entry's DbChangeAction picks insert,
 * update or delete, and is moved to its past-tense state once written. The injected properties are
 * used without null checks, so they must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using weltanex.SqlTranslator;
using ServiceStack;
using ServiceStack.Common.Extensions;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using cyvivan.Connect.LISSY.Mapping;
using Localization = cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using HistorieExtensions = cyvivan.Connect.LISSY.HistorieExtensions;
using StringHelper = cyvivan.Connect.StringHelper;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// Base for login and account repositories. TUserAccount needs a parameterless constructor
    /// because GetAccountById creates it with new before filling it from the database.
    /// </summary>
    public abstract class AccountRepositoryBase<TPerson, TUserAccount> : ILoginRepository
        where TPerson : Person, new()
        where TUserAccount : cyvivan.Connect.ServiceModel.IAccount<TPerson>, new()

    {
        /// <summary>
        /// Does all field copying between rows and persons. ToPerson and PopulateWithPerson only
        /// forward to it, together with State.
        /// </summary>
        private readonly PersonMapper<TPerson> _personMapper = new PersonMapper<TPerson>();
        /// <summary>
        /// Static, so it is shared by every instance of the same closed generic type.
        /// </summary>
        protected static ServiceStack.Logging.ILog log = ServiceStack.Logging.LogManager.GetLogger(typeof(AccountRepositoryBase<TPerson, TUserAccount>));

        protected AccountRepositoryBase()
        { 
        }

        /// <summary>
        /// Called once for every person mapped from an address row, in GetAccountById and
        /// GetPersonById. In GetAccountById, komm comes from a plain Single lookup, so it can be
        /// null when the address has no communication row.
        /// </summary>
        protected abstract void OnPersonRead(IOrmLiteDbContext dbContext, TPerson person, ADRESSEN ad, KOMMUNIKATION_DATA komm);

        /// <summary>
        /// Called after the address and communication rows have been saved, on both the create and
        /// the update path. options is whatever SetAccount or SetPerson received.
        /// </summary>
        protected abstract void OnPersonWrite(IOrmLiteDbContext dbContext, TPerson person, ADRESSEN ad, SetAccountOptions options = null);

        /// <summary>
        /// Dependencies set from outside. No method checks them for null before use.
        /// </summary>
        public IConfigurationManager ConfigurationManager { get; set; }
        public cyvivanConnectState State { get; set; }
        public ServiceStack.Auth.IHashProvider HashProvider { get; set; }
        public PdfHelper PdfHelper { get; set; }
        public IPathProvider PathProvider { get; set; }
        public ITenantMappingRepository TenantMappingRepository { get; set; }

        /// <summary>
        /// Passes the plain password with the stored hash and salt to HashProvider, which does the
        /// actual comparison.
        /// </summary>
        public virtual bool VerifyHashString(WebLogin existingLogin, string password)
        { 
            return HashProvider.VerifyHashString(password, existingLogin.PasswordHash, existingLogin.Salt);
        }

        /// <summary>
        /// Each call gets a fresh hash and salt from HashProvider and writes both onto login. The
        /// change reaches the database only through UpdateLogin, which SetAccount calls right
        /// after. The method always returns true.
        /// </summary>
        public virtual bool ComputeHash(String password, ref WebLogin login)
        { 
            HashProvider.GetHashAndSaltString(password, out string hash, out string salt);
           
            login.PasswordHash = hash;
            login.Salt = salt;

            return true;
        }

        #region Login

            /// <summary>
            /// Matches USERNAME by plain equality. Returns null when no row matches. The private
            /// GetLogin still throws when the linked address is deleted or missing. SetAccount uses
            /// this to detect a username that is already taken.
            /// </summary>
            public virtual WebLogin GetLoginByUserName(IOrmLiteDbContext dbContext, string userName)
            { 
                return GetLogin(dbContext, w => w.USERNAME == userName);
            }

            /// <summary>
            /// The global id's LocalId is the address id. Example: userId with LocalId "42" and a
            /// blank userName matches any login with SID 42. With userName "anna" the login must
            /// also carry that name.
            /// </summary>
            public virtual WebLogin GetLogin(IOrmLiteDbContext dbContext, GlobalId userId, string userName)
            { 
                int adrId = StringHelper.ToInt(userId.LocalId);

                if(string.IsNullOrWhiteSpace(userName))
                { 
                    return GetLogin(dbContext, w => w.SID == adrId);
                }
                else
                { 
                    return GetLogin(dbContext, w => w.SID == adrId && w.USERNAME == userName);
                }
            }

            /// <summary>
            /// All login lookups end here. A missing login gives null. A login whose address is
            /// flagged GELOESCHT, or whose address row no longer exists, raises an exception
            /// instead, so callers never get a login without a live address.
            /// </summary>
            private WebLogin GetLogin(IOrmLiteDbContext dbContext, Expression<Func<WEB_LOGINS, bool>> whereExpression)
            {
                WEB_LOGINS login = dbContext.Connection.Single(whereExpression);

                if(login != null)
                { 
                    // SID on a login row holds the id of its address row.
                    ADRESSEN userAdresse = dbContext.Connection.SingleById<ADRESSEN>(login.SID);

                    if (userAdresse != null)
                    {
                        if(userAdresse.GELOESCHT)
                        {
                            log.Warn($"User account '{login.USERNAME}' (ID={userAdresse.Id}) has been marked for deletion. Denying access...");

                            throw new cyvivanConnectException(
                                "UserAccountDeleted",
                                Localization.UserAccount.Deleted.Fmt(login.USERNAME)
                                );
                        }
                        return ToWebLogin(userAdresse, login);
                    }
                    else
                    { 
                        throw new cyvivanConnectException(
                            "UserAccountCorrupted",
                            Localization.Booking.UserAccountCorruptedBody
                            );
                    }
                }

                return null;
            }

            /// <summary>
            /// The password hash, salt, secret, expiry and mail-verified flag are always
            /// overwritten from the model. If no row has login.Id, nothing is written and the model
            /// is returned unchanged.
            /// </summary>
            public virtual WebLogin UpdateLogin(IOrmLiteDbContext dbContext, WebLogin login)
            {
                WEB_LOGINS dbLogin = dbContext.Connection.SingleById<WEB_LOGINS>(login.Id);

                if (dbLogin != null)
                {
                    dbLogin.PASSWORD = login.PasswordHash;
                    dbLogin.SALT = login.Salt;
                    dbLogin.secret = login.Secret;
                    dbLogin.expiredate = login.SecretExpireDate;
                    dbLogin.verifiedMail = login.MailVerified;

                    // A blank UserName keeps the stored name, so callers that only change the
                    // password need not carry the name along.
                    if(!string.IsNullOrWhiteSpace(login.UserName))
                    { 
                        dbLogin.USERNAME = login.UserName;
                    }

                    dbContext.Connection.Update<WEB_LOGINS>(dbLogin);
                }

                return login;
            }

            public virtual void DeleteLoginByUserName(IOrmLiteDbContext dbContext, WebLogin login)
            { 
                var CurrentDB = dbContext.Connection;
                // Both sides are lower-cased inside the query, so every login whose name differs
                // only by case is removed as well.
                CurrentDB.Delete(CurrentDB.From<WEB_LOGINS>().Where(x => x.USERNAME.ToLower() == login.UserName.ToLower()));
            }

            /// <summary>
            /// Finds the login by the address id in SID, throws if there is none, deletes it, and
            /// records a major history entry on the address. The address row itself stays in place.
            /// </summary>
            public virtual void DeleteUserAccountById(IOrmLiteDbContext dbContext, GlobalId userId)
            {
                var CurrentDB = dbContext.Connection;
                var weblogin = CurrentDB.Single<WEB_LOGINS>(CurrentDB.From<WEB_LOGINS>().Where(x => x.SID == userId.ToInt()));

                weblogin.ThrowIfNull("Fehler beim Abrufen des Logins");
                // The username is read before the delete because the history text below needs it
                // once the row is gone.
                var username = weblogin.USERNAME;
                CurrentDB.Delete(weblogin);
                var DeleteHistory = "Der Teilnehmer(" + userId.ToInt() + ") hat eine Löschung beantragt. Der Weblogin (" + username + ") wurde entfernt.";
                dbContext.AddHistorie(userId.ToInt(), "cyvivan.Connect", "Weblogin", DeleteHistory, (Int32)UserAccount.LogType.Major);
            }

        #endregion
        #region ADRESSE

        /// <summary>
        /// Builds a full account for one person. requiredLogin, when given, must resolve to a login
        /// with that username, otherwise the account counts as not found.
        /// </summary>
        protected TUserAccount GetAccountById(IOrmLiteDbContext dbContext, GlobalId personId, string requiredLogin)
        {
            // A requiredLogin that contains "FakeLoginFor" and the person's local id, but no "@",
            // is dropped. The lookup then accepts any login of the address and skips the check
            // below. Example: person "42" with "FakeLoginFor42" becomes null.
            if(!string.IsNullOrWhiteSpace(requiredLogin) && requiredLogin.Contains("FakeLoginFor") && !requiredLogin.Contains("@") && requiredLogin.Contains(personId.LocalId) )
            {
                requiredLogin = null; 
            }
            
            // personId is replaced by the result of AssertGlobalPersonId with State.VendorId
            // before its LocalId is used.
            personId = personId.AssertGlobalPersonId(State.VendorId);

            ADRESSEN userAdresse = dbContext.Connection.SingleById<ADRESSEN>(personId.LocalId);

            // A row whose Id is 0 is treated the same as a missing row.
            if(userAdresse == null || userAdresse.Id == 0)
            {
                throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(personId));
            }

            if(userAdresse.GELOESCHT)
            {
                log.Warn($"User account for '{personId}' (ID={userAdresse.Id}) has been marked for deletion. Denying access...");

                throw new cyvivanConnectException(
                    "UserAccountDeleted",
                    Localization.UserAccount.Deleted.Fmt(personId)
                    );
            }

            // Id starts as the requested id and may be replaced further down by the id of the
            // mapped owner person.
            TUserAccount user = new TUserAccount { Id = personId };

            // webLogin is null when the address has no login. That is allowed unless a specific
            // login was required.
            WebLogin webLogin = GetLogin(dbContext, personId, requiredLogin);

            if (!string.IsNullOrWhiteSpace(requiredLogin))
            { 
                if(string.IsNullOrWhiteSpace(webLogin?.UserName))
                { 
                    throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(personId));
                }
            }

            user.UserName = webLogin?.UserName;
            // The set collects the owner plus every bank-account holder, linked person and billing
            // recipient, so each address is loaded and mapped only once. Example: owner 42, a bank
            // held by 42, linked person 7 and recipient 7 give {42, 7}, which yields two persons.
            var personListHash = new HashSet<int> { StringHelper.ToInt(personId.LocalId) };

            List<TPerson> persons = new List<TPerson>();

            user.BankAccounts = GetBankAccounts(dbContext, personId);
            user.BankAccounts.ForEach(b => personListHash.Add(StringHelper.ToInt(b.AccountHolderId.LocalId)));

            // For a company address, employees are added as linked persons as well, and therefore
            // also land in the person set.
            user.LinkedPersons = GetLinkedPersons(dbContext, personId, userAdresse.IsCompany());
            user.LinkedPersons.ForEach(l => personListHash.Add(StringHelper.ToInt(l.PersonId.LocalId)));

            user.BillingRecipients = GetBillingRecipients(dbContext, personId);
            user.BillingRecipients.ForEach(l => personListHash.Add(StringHelper.ToInt(l.PersonId.LocalId)));

            foreach(int item in personListHash)
            { 
                // The owner's row is reused. Every other id is fetched by primary key.
                var adr = item == userAdresse.Id ? userAdresse : dbContext.Connection.SingleById<ADRESSEN>(item);
                var adrKom = dbContext.Connection.Single<KOMMUNIKATION_DATA>(x => x.SID == adr.Id);
                TPerson p = ToPerson(adr, adrKom);

                OnPersonRead(dbContext, p, adr, adrKom);

                persons.Add(p);

                // Only the owner's entry can replace user.Id, and only when the mapper produced a
                // non-empty id.
                if(item == userAdresse.Id && !p.Id.IsEmpty())
                { 
                    user.Id = p.Id;
                }
            }

            user.PersonList = persons;
            user.RemoveEmptyPersons();
            // Agreements are loaded last, after user.Id has taken its final value.
            user.Agreements = GetAgreements(dbContext, user);

            return user;
        }

        /// <summary>
        /// The username comes from one of two places, chosen by UseLissyLogins. When it is set, the
        /// LOG row keyed by the address's lecturer id (DOZENT_ID) is used. Otherwise the WEB_LOGINS
        /// row keyed by the address id is used. Returns true only for a non-blank name.
        /// </summary>
        private bool TryGetUserName(IOrmLiteDbContext dbContext, ADRESSEN userAdresse, out string userName)
        { 
            userName = String.Empty;

            if(ConfigurationManager.Settings.LecturerAccountOptions.UseLissyLogins)
            {
                // Addresses without a positive DOZENT_ID skip the query and end up with an empty
                // name.
                LOG log = userAdresse.DOZENT_ID > 0 ? dbContext.Connection.Single<LOG>(w => w.MIT_ID == userAdresse.DOZENT_ID) : null;

                if(log != null && log.Id > 0)
                { 
                    userName = log.LOG_NAME;
                }
            }
            else
            { 
                WEB_LOGINS webLogin = dbContext.Connection.Single<WEB_LOGINS>(w => w.SID == userAdresse.Id);

                if(webLogin != null && webLogin.Id > 0)
                { 
                    userName = webLogin.USERNAME;
                }
            }

            return !string.IsNullOrWhiteSpace(userName);
        }

        /// <summary>
        /// Accounts are ordered by HAUPT and then by id. HAUPT takes the values "J" and "N"
        /// elsewhere in this class, and ascending order puts "J" first, so the main account
        /// normally gets SortIndex 1.
        /// </summary>
        public List<BankAccount> GetBankAccounts(IOrmLiteDbContext dbContext, GlobalId userAccountId)
        {
            List<BankAccount> bankAccounts = new List<BankAccount>();
            int sortIndex = 0; 

            foreach (BankkontenInfo bankInfo in dbContext.Connection.GetKontenInfos(StringHelper.ToInt(userAccountId.LocalId))
                .OrderBy(x => x.Konto.HAUPT)
                .ThenBy(x => x.KontoId)
                )
            {
                // The index counts before the filter below, so skipped rows leave gaps. Example:
                // rows A, B (deleted) and C give A=1 and C=3.
                sortIndex++;

                // Rows without an account, rows without a holder, and accounts flagged GELOESCHT
                // are left out.
                if (bankInfo.Konto != null && bankInfo.Konto.Id > 0 &&
                    bankInfo.Inhaber != null && bankInfo.Inhaber.Id > 0 && !StringHelper.ToBoolean(bankInfo.Konto.GELOESCHT)
           )
                {
                    var bankAccount = ToBankAccount(bankInfo.Konto, bankInfo.Inhaber, bankInfo.Mandat, bankInfo.MandatOffen);
                    bankAccount.SortIndex = sortIndex;
                    bankAccounts.Add(bankAccount);
                }
            }

            return bankAccounts;
        }

        /// <summary>
        /// Each ADR2ADR row of type Rechnung that starts at this address becomes a recipient. The
        /// relation's own id is kept so that SetBillingRecipient can delete exactly that row later.
        /// </summary>
        public List<BillingRecipient> GetBillingRecipients(IOrmLiteDbContext dbContext, GlobalId accountId)
        { 
            var recipients = new List<BillingRecipient>();

            foreach(ADR2ADR billingRec in dbContext.Connection.Select<ADR2ADR>(a2a => a2a.ADR1_ID == StringHelper.ToInt(accountId.LocalId) && a2a.ADR2ADR_TYP_ID == Constants.Adr2AdrTyp.Rechnung))
            { 
                recipients.Add(new BillingRecipient(State.VendorId, billingRec.ADR2_ID, billingRec.Id)); 
            }

            return recipients;
        }

        /// <summary>
        /// SubTeilnehmer relations come first. Company employees follow with relation id -1,
        /// because no ADR2ADR row exists for them.
        /// </summary>
        public List<LinkedPerson> GetLinkedPersons(IOrmLiteDbContext dbContext, GlobalId accountId, bool includeCompanyEmployees = false)
        { 
            var linkedPersons = new List<LinkedPerson>();

            int adrId = StringHelper.ToInt(accountId.LocalId);
            foreach(ADR2ADR nextLinkedPerson in dbContext.Connection.Select<ADR2ADR>(a2a => a2a.ADR1_ID == adrId && a2a.ADR2ADR_TYP_ID == Constants.Adr2AdrTyp.SubTeilnehmer))
            { 
                linkedPersons.Add(new LinkedPerson(State.VendorId, nextLinkedPerson.ADR2_ID, nextLinkedPerson.Id)); 
            }

            if(includeCompanyEmployees)
            { 
                foreach(int empPid in dbContext.GetEmployeeIds(adrId))
                {
                    linkedPersons.Add(new LinkedPerson(State.VendorId, empPid, -1));
                }
            }

            return linkedPersons;
        }

        /// <summary>
        /// Unlike GetAccountById, this reads a single person without checking GELOESCHT. The
        /// communication row comes from GetOrCreateKommunikation rather than a plain lookup.
        /// </summary>
        public TPerson GetPersonById(IOrmLiteDbContext dbContext, GlobalId personId)
        {
            ADRESSEN adresse = dbContext.Connection.SingleById<ADRESSEN>(personId.LocalId);

            if(adresse == null || adresse.Id == 0)
            {
                throw new UserAccountNotFoundException("Person not found.");
            }

            KOMMUNIKATION_DATA adresseInfo = dbContext.GetOrCreateKommunikation(adresse);
            TPerson person = ToPerson(adresse, adresseInfo);

            OnPersonRead(dbContext, person, adresse, adresseInfo);

            return person;
        }

        /// <summary>
        /// Returns null when GetKontenInfo finds nothing for localId.
        /// </summary>
        public BankAccount GetBankAccountById(IOrmLiteDbContext db, string localId)
        { 
            var bankInfo = db.Connection.GetKontenInfo(localId);
            
            if(bankInfo != null)
            { 
                return ToBankAccount(bankInfo.Konto, bankInfo.Inhaber, bankInfo.Mandat, bankInfo.MandatOffen);
            }

            return null;
        }

        /// <summary>
        /// The order is fixed: username change, persons, bank accounts, billing recipients, linked
        /// persons, then password. Only entries reported by GetChangedEntries are written.
        /// </summary>
        protected TUserAccount SetAccount(IOrmLiteDbContext dbContext, TUserAccount userAccount, SetAccountOptions options = null)
        {
            var userAdresse = dbContext.Connection.SingleById<ADRESSEN>(userAccount.Id.LocalId);

            if (userAdresse == null)
            { 
                throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(userAccount.Id));
            }

            // A missing login is an error only when options ask for a specific login. Otherwise
            // both the username and the password steps are skipped.
            WebLogin login = GetLogin(dbContext, userAccount.Id, options?.RequiredLogin);
            
            if(login == null || login.Id == 0)
            { 
                if(!string.IsNullOrWhiteSpace(options?.RequiredLogin))
                {
                    throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(userAccount.Id));
                }
            }

            if(login != null && userAccount.ChangeUserNameContainer.IsChanged())
            {
                if (string.IsNullOrEmpty(userAccount.ChangeUserNameContainer.NewUserName))
                {
                    throw new cyvivanConnectArgumentException("NewUserName must not be empty.");
                }

                // Any existing login that already carries the requested name blocks the change.
                if (GetLoginByUserName(dbContext, userAccount.ChangeUserNameContainer.NewUserName) != null)
                {
                    throw new cyvivanConnectException("UsernameAlreadyExists", Localization.UserAccount.UsernameAlreadyExistsBody);
                }
                else
                {
                    // The old name is kept so that contact entries still showing it can be found
                    // below.
                    var oldUsername = login.UserName;
                    login.UserName = userAccount.UserName = userAccount.ChangeUserNameContainer.NewUserName;
                    UpdateLogin(dbContext, login);

                    // When the new username is a valid e-mail, every live contact entry equal to
                    // the old name is rewritten and marked for update. The person loop that
                    // follows then saves these entries.
                    if(StringHelper.IsValidEmail(login.UserName))
                    { 
                        TPerson userPerson = userAccount.GetUserAccountPerson<TPerson>();

                        if(userPerson != null && userPerson.ContactInformation.NotNullOrEmpty())
                        { 
                            foreach(ContactEntry contactEntry in userPerson.ContactInformation)
                            { 
                                if(contactEntry.Value == oldUsername && !contactEntry.IsDeleted())
                                {
                                    contactEntry.Value = login.UserName;
                                    contactEntry.DbChangeAction = userPerson.DbChangeAction = DbChangeAction.update;
                                }
                            }
                        }
                    }
                }

                // Clearing the container keeps a repeated SetAccount from applying the rename
                // again.
                userAccount.ChangeUserNameContainer = null;
            }

            // Persons are written first. For a new person, CreateAdressRecord tells the account
            // the new database id through ChangePersonId before the bank and relation loops run.
            foreach(var person in userAccount.PersonList.GetChangedEntries())
            { 
                SetPerson(dbContext, userAccount, person, options);
            }

            foreach(var bankAccount in userAccount.BankAccounts.GetChangedEntries())
            {
                SetBankAccount(dbContext, userAccount, bankAccount, userAccount.GetBankAccountHolder<TPerson>(bankAccount));
            }

            foreach (var recip in userAccount.BillingRecipients.GetChangedEntries())
            { 
                SetBillingRecipient(dbContext, userAccount, recip, true/*clear invalid settings*/, false/*dont save*/, userAdresse);
            }

            // Links from the account to itself are filtered out here, and SetLinkedPerson also
            // ignores them.
            foreach (var linkPerson in userAccount.LinkedPersons.GetChangedEntries().Where(x => x.PersonId != userAccount.Id))
            {
                SetLinkedPerson(dbContext, userAccount, linkPerson, userAdresse);
            }

            // The password is hashed with a new salt and saved through UpdateLogin. The container
            // is then cleared so the same change is not applied twice.
            if(login != null && userAccount.PasswordContainer.IsChanged())
            {
                if (string.IsNullOrEmpty(userAccount.PasswordContainer.NewValue))
                {
                    throw new ArgumentException("New password must not be empty.");
                }

                ComputeHash(userAccount.PasswordContainer.NewValue, ref login);
                UpdateLogin(dbContext, login);
                userAccount.PasswordContainer = null;
            }

            userAccount.RemoveEmptyPersons();

            return userAccount;
        }

        /// <summary>
        /// A changed holder is saved first, so that an insert can find the holder's address row. A
        /// temporary id is remembered before the switch, because an insert replaces bankAccount.Id.
        /// </summary>
        public TUserAccount SetBankAccount(IOrmLiteDbContext dbContext, TUserAccount user, BankAccount bankAccount, TPerson accountHolder)
        {
            if (accountHolder.IsChanged())
            {
                SetPerson(dbContext, user, accountHolder);
            }

            bankAccount.TidyUp();
            // Only a temporary id is kept. It ends up in ExternalId so the caller can match the
            // client's entry to the new database id.
            var tempBankId = StringHelper.IsTmpId(bankAccount.Id) ? bankAccount.Id : null;

            switch (bankAccount.DbChangeAction)
            {
                case DbChangeAction.delete:

                    var konto = dbContext.Connection.SingleById<Bankkonten>(bankAccount.Id);

                    if (konto == null)
                    {
                        throw new NotFoundException(Localization.UserAccount.BankAlreadyDeleted);
                    }

                    // An account held by the user is not deleted. It is set inactive and no longer
                    // main, and the change is logged. For an account held by someone else, only
                    // the user's link row in BANKKONTEN2ADR is removed.
                    if (user.Id.LocalId == konto.Adressen_ID.ToString())
                    {
                        //soll auf inaktiv gesetzt wrden.
                        konto.AKTIV = "N";
                        konto.HAUPT = "N";
                        dbContext.Connection.Update(konto);

                        var newHistoryNote = $"Benutzer '{accountHolder}' hat Bankkonto '{bankAccount}' " +
                            $"über Profil auf Homepage entfernt. Das Konto wurde auf 'Inaktiv' gesetzt.";

                        dbContext.AddHistorie(
                            konto.Adressen_ID.Value,
                            "WEB",
                            header: "Bankkonto gelöscht",
                            message: newHistoryNote,
                            art: (int)UserAccount.LogType.Minor);

                        // When the removed account was first and others remain, every other entry
                        // moves up one place, the removed one goes to the end, and the new first
                        // entry becomes main. Example: A=1 (removed), B=2 and C=3 become B=1, C=2
                        // and A=3, and B gets HAUPT "J".
                        if (bankAccount.SortIndex == 1 &&
                            user.BankAccounts.Count > 1)
                        {
                            user.BankAccounts.Where(x => x.Id != bankAccount.Id).ExecAll(x => x.SortIndex -= 1);

                            bankAccount.SortIndex = user.BankAccounts.Count;

                            var mainBank = user.BankAccounts
                                      .Where(x => x.Id != bankAccount.Id)
                                      .OrderBy(x => x.SortIndex)
                                      .FirstOrDefault();

                            if (mainBank != null)
                            {
                                int k = StringHelper.ToInt(mainBank.Id);

                                // UpdateOnly writes only HAUPT, so the other columns of that row
                                // stay as they are.
                                dbContext.Connection.UpdateOnly(new Bankkonten { HAUPT = "J" }              // only update fields we want
                                    , p => p.HAUPT                                                               // specify which fields to update
                                    , p => p.Id == k
                                );
                            }
                        }
                    }
                    else
                    {
                        dbContext.Connection.Delete<BANKKONTEN2ADR>(x => x.ADRESSEN_ID == StringHelper.ToInt(user.Id.LocalId) && x.BANKKONTEN_ID == konto.Id);
                    }

                    // Both delete branches end in the deleted state.
                    bankAccount.DbChangeAction = DbChangeAction.deleted;
                    break;

                case DbChangeAction.insert: //Anlage

                    // An insert needs an existing holder address. Both a missing id and a missing
                    // row abort with an exception.
                    if (bankAccount.AccountHolderId.IsEmpty())
                    {
                        throw new InvalidOperationException("Account-Holder-Id missing");
                    }

                    ADRESSEN holder = dbContext.Connection.SingleById<ADRESSEN>(bankAccount.AccountHolderId.LocalId);

                    if (holder == null)
                    {
                        throw new InvalidOperationException("Account-Holder could not be found.");
                    }

                    // The returned info supplies the database id and the sort index that are
                    // copied onto the model next.
                    var bankInfo = dbContext.GetBankAccountInfo(
                        holder,
                        ktonr: bankAccount.AccountNumber,
                        blz: bankAccount.BankCode,
                        iban: bankAccount.Iban,
                        bic: bankAccount.Bic,
                        bank: bankAccount.BankName);

                    bankAccount.Id = bankInfo.Konto.Id.ToString();
                    bankAccount.DbChangeAction = DbChangeAction.update;
                    bankAccount.SortIndex = bankInfo.SortIndex.GetValueOrDefault(0);

                    // When the holder is not the user, a link row (HAUPT "N") ties the account to
                    // the user's address, using an id taken from GetNextId.
                    if (user.Id != bankAccount.AccountHolderId)
                    {
                        var con = new BANKKONTEN2ADR
                        {
                            Id = dbContext.GetNextId(1),
                            ADRESSEN_ID = StringHelper.ToInt(user.Id.LocalId),
                            BANKKONTEN_ID = StringHelper.ToInt(bankAccount.Id),
                            HAUPT = "N"
                        };

                        dbContext.Connection.Insert<BANKKONTEN2ADR>(con);
                    }

                    break;

                case DbChangeAction.update:

                    // The stored row is loaded, overwritten from the model and saved again.
                    // PopulateWithBankAccount throws if the holder id is below 1.
                    var dbAcc = dbContext.Connection.SingleById<Bankkonten>(bankAccount.Id);
                    PopulateWithBankAccount(dbAcc, bankAccount);
                    dbContext.Connection.Update<Bankkonten>(dbAcc);

                    bankAccount.DbChangeAction = DbChangeAction.updated;
                    break;
            }

            if (!String.IsNullOrWhiteSpace(tempBankId))
            {
                bankAccount.ExternalId = tempBankId;
            }
            return user;
        }


        /// <summary>
        /// Invalid arguments throw. A refusal based on policy returns a failed ValidationResult
        /// instead. AppendOnly never changes the main account. Only the user's own accounts can
        /// become main. BankingAccountPerCustomer also refuses while an active main account exists.
        /// </summary>
        public ValidationResult TrySetMainBankAccount(IOrmLiteDbContext dbContext, TUserAccount user, BankAccount newMainBank, bool force)
        {
            if (user == null) { throw new ArgumentException(nameof(user)); }
            if (user.BankAccounts == null) { throw new ArgumentException(nameof(user) + "." + nameof(user.BankAccounts)); }
            if (newMainBank == null) { throw new ArgumentException(nameof(newMainBank)); }
            // An empty id or "0" means the account has not been stored yet.
            if (newMainBank.Id.IsNullOrEmpty() || newMainBank.Id == "0") { throw new ArgumentException(nameof(newMainBank) + " must be saved first."); }

            if (ConfigurationManager.Settings.BookingOptions.BankHandlingMode == BankHandlingMode.AppendOnly)
            {
                return new ValidationResult(false, $"{nameof(BankHandlingMode)} '{BankHandlingMode.AppendOnly}' does not change main bank account");
            }
            else if (user.Id == newMainBank.AccountHolderId)
            {
                if (ConfigurationManager.Settings.BookingOptions.BankHandlingMode == BankHandlingMode.BankingAccountPerCustomer)
                {
                    // An account counts as active here when GELOESCHT is null or "N".
                    if (dbContext.Connection.Exists<Bankkonten>(b => b.HAUPT == "J" && b.Adressen_ID == StringHelper.ToInt(user.Id.LocalId) && (b.GELOESCHT == null || b.GELOESCHT == "N")))
                    {
                        return new ValidationResult(false, $"Main bank not set because '{nameof(BankHandlingMode)}' is set to '{BankHandlingMode.BankingAccountPerCustomer}' and the current mainbank is still active.");
                    }
                }
                return MarkAsNewMainBank(dbContext, user, newMainBank, force);
            }
            else
            {
                return new ValidationResult(false, $"Cannot use bank of other account holder ({newMainBank.AccountHolderId}) as own main bank.");
            }
        }

        /// <summary>
        /// Considers only the user's own accounts other than the new one, and proceeds when at
        /// least one exists or force is set. In memory, those accounts move down one place and the
        /// new one gets 1. The first SQL statement clears HAUPT on every other account row of the
        /// address, including rows not loaded into the model. The second sets HAUPT on the chosen
        /// account.
        /// </summary>
        private ValidationResult MarkAsNewMainBank(IOrmLiteDbContext dbContext, TUserAccount user, BankAccount newMainBank, bool force)
        {
            var otherBanks = user.BankAccounts.Where(b => user.Id.LocalId == b.AccountHolderId.LocalId && b.Id != newMainBank.Id).ToList();

            if (force || otherBanks.Count > 0)
            {

                int pId = StringHelper.ToInt(user.Id.LocalId);
                int bId = StringHelper.ToInt(newMainBank.Id);

                otherBanks.ExecAll(b => b.SortIndex += 1);

                // The haupt != @haupt condition skips rows that already hold the target value.
                dbContext.Connection.ExecuteNonQuery(
                    "update bankkonten set haupt=@haupt where adressen_id=@pid and bankkonten_id != @bid and haupt != @haupt",
                    new { haupt = "N", pid = pId, bid = bId });

                // Example: own accounts A=1 (main) and B=2, with B chosen, become A=2 and B=1 in
                // memory. In the table, A gets HAUPT "N" and B gets "J".
                newMainBank.SortIndex = 1;

                dbContext.Connection.ExecuteNonQuery(
                    "update bankkonten set haupt=@haupt where bankkonten_id = @bid  and haupt != @haupt",
                    new { haupt = "J", bid = bId });

                return new ValidationResult(true, null);
            }
            else
            {
                return new ValidationResult(false, "Could not replace main bank because no other banks could be found.");
            }
        }

        /// <summary>
        /// Readonly persons are reset to Read and never saved. Insert and update write the address
        /// and move the entry to inserted or updated. A Read entry with changed contact entries is
        /// written too, but keeps the Read state. The updated and delete states write nothing.
        /// </summary>
        public virtual TUserAccount SetPerson(IOrmLiteDbContext dbContext, TUserAccount user, TPerson person, SetAccountOptions options = null)
        {
            if (person.Readonly)
            {
                log.Debug($"Person {person} is readonly and therefore will not be saved.");
                person.DbChangeAction = DbChangeAction.Read;

                return user;
            }

            switch (person.DbChangeAction)
            {
                case DbChangeAction.insert:
                    CreateAdressRecord(dbContext, user, person, options);
                    person.DbChangeAction = DbChangeAction.inserted;
                    break;

                case DbChangeAction.update:
                    UpdateAdressRecord(dbContext, person, ConfigurationManager.Settings.UserAccountOptions.PromotionalUseStrategy, options);
                    person.DbChangeAction = DbChangeAction.updated;
                    break;

                case DbChangeAction.Read:

                    if(person.ContactInformation.NotNullOrEmpty() && person.ContactInformation.Any(x => x.IsChanged()))
                    {
                        UpdateAdressRecord(dbContext, person, ConfigurationManager.Settings.UserAccountOptions.PromotionalUseStrategy, options);
                    }

                    break;
                case DbChangeAction.updated:
                    break;

                case DbChangeAction.delete:
                    break;
            }

            return user;
        }

        /// <summary>
        /// Creates an address and its communication row, then adds exactly one role record: a
        /// company record for a company, a lecturer record when TPerson is Lecturer, and a
        /// participant record otherwise. It then fills both rows from the person, saves them, logs
        /// a major history entry, runs OnPersonWrite and reports the new id to the account.
        /// </summary>
        protected ADRESSEN CreateAdressRecord(IOrmLiteDbContext dbContext, TUserAccount userAccount, TPerson person, SetAccountOptions options = null)
        {
            // The temporary id is kept before the rows are created, because ChangePersonId needs
            // it to find the entries that still use it.
            GlobalId originalPersonId = person.Id;
            ADRESSEN adresse = dbContext.CreateAdresseSkeleton(1, true); 
            KOMMUNIKATION_DATA adresseInfo = dbContext.GetOrCreateKommunikation(adresse.Id);

            // Create all foreign cyvivan.Datas
            if(person.IsCompany())
            {
                dbContext.GetOrCreateFirma(adresse);
                person.Number = adresse.NUMMER;
            }
            else if(typeof(TPerson) == typeof(Lecturer))
            {
                dbContext.GetOrCreateDozent(adresse);
                person.Number = adresse.NUMMER;
            }
            else
            {
                dbContext.GetOrCreateTeilnehmer(adresse);
                person.Number = adresse.NUMMER;
            }

            // Adressdaten aus person
            PopulateWithPerson(dbContext, ConfigurationManager.Settings.UserAccountOptions.PromotionalUseStrategy, adresse, adresseInfo, person);

            dbContext.Connection.Update(adresse);
            dbContext.Connection.Update(adresseInfo);

            dbContext.AddHistorie(
                adresse.Id,
                "cyvivan.Connect",
                "Anlage ", 
                StringHelper.WithDefault(ConfigurationManager.Settings.BookingOptions.NewPersonInternalNote, "Adresse von cyvivan.Connect im Zuge von Internetanmeldung angelegt."),
                (int)UserAccount.LogType.Major);

            OnPersonWrite(dbContext, person, adresse, options);
            person.CompleteAction();

            if(userAccount != null)
            { 
                // Only done when an account is given. The new address id is turned into a global
                // person id through State.
                userAccount.ChangePersonId(originalPersonId, State.GlobalizePersonId(adresse.Id));
            }

            return adresse;
        }

        /// <summary>
        /// Loads the address by the person's id, fills both rows from the person, saves them and
        /// runs OnPersonWrite. Unlike creation, no history entry is written.
        /// </summary>
        protected ADRESSEN UpdateAdressRecord(
            IOrmLiteDbContext dbContext,
            TPerson person,
            PromotionalUseStrategy promotionalUseStrategy, 
            SetAccountOptions options)
        {
            ADRESSEN adresse = dbContext.Connection.SingleById<ADRESSEN>(person.Id.LocalId);

            KOMMUNIKATION_DATA adresseInfo = dbContext.GetOrCreateKommunikation(adresse);

            PopulateWithPerson(dbContext, promotionalUseStrategy, adresse, adresseInfo, person);
            
            dbContext.Connection.Update(adresse);
            dbContext.Connection.Update(adresseInfo);
            OnPersonWrite(dbContext, person, adresse, options);

            return adresse;
        }


        /// <summary>
        /// Reads three policy values keyed by the address id and the names "Newsletter", "DSE" and
        /// "NewsletterPostal".
        /// </summary>
        public AgreementsContainer GetAgreements(IOrmLiteDbContext dbContext, TUserAccount user)
        {
            return new AgreementsContainer
            {
                Newsletter = dbContext.GetPolicy((int)user.Id, "Adresse", "Newsletter"),
                PrivacyPolicy = dbContext.GetPolicy((int)user.Id, "Adresse", "DSE"),
                NewsletterPostal=dbContext.GetPolicy((int)user.Id, "Adresse", "NewsletterPostal")
            };
        }

        /// <summary>
        /// Runs only when the container reports a change, and saves only the agreements that hold a
        /// value. The newsletter uses the configured UserAccount/SetNewsletter SQL template when
        /// its statement is not blank, with AdrId and Wert "J"/"N". Otherwise it falls back to the
        /// policy store like the others.
        /// </summary>
        public void SaveAgreements(IOrmLiteDbContext dbContext, TUserAccount user)
        {
            if (user.Agreements.IsChanged())
            {
                if (user.Agreements.PrivacyPolicy.HasValue)
                {
                    dbContext.SavePolicy((int)user.Id, "Adresse", "DSE", Convert.ToByte(user.Agreements.PrivacyPolicy.Value), "I-Profil");
                }

                if (user.Agreements.NewsletterPostal.HasValue)
                {
                    dbContext.SavePolicy((int)user.Id, "Adresse", "NewsletterPostal", Convert.ToByte(user.Agreements.NewsletterPostal.Value), "I-Profil");
                }

                if (user.Agreements.Newsletter.HasValue)
                {
                    SqlCommand setNewsletter = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "SetNewsletter", SqlCommandType.Query);

                    if (setNewsletter != null && !StringHelper.IsNullOrEmptyAfterTrim(setNewsletter.Statement))
                    {
                        dbContext.Connection.ExecuteNonQuery(setNewsletter.Statement, new { AdrId = user.Id.ToInt(), Wert = user.Agreements.Newsletter.Value ? "J" : "N" });
                    }
                    else
                    {
                        dbContext.SavePolicy((int)user.Id, "Adresse", "Newsletter", Convert.ToByte(user.Agreements.Newsletter.Value), "I-Profil");
                    }
                }
                
                user.Agreements.DbChangeAction = DbChangeAction.updated;
            }
        }

        /// <summary>
        /// Does nothing unless a UserAccount/SetSurvey template with a statement exists. Allowed
        /// maps to "J" and any other value to "N".
        /// </summary>
        public void SaveSurvey(IOrmLiteDbContext dbContext, Person person, SurveyEnum value)
        {
            var setSurvey = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "SetSurvey", SqlCommandType.Query);

            if (setSurvey != null && !setSurvey.Statement.IsNullOrEmpty())
            {
                var surveyValue = value == SurveyEnum.Allowed ? "J" : "N";
                dbContext.Connection.ExecuteNonQuery(setSurvey.Statement, new { txId = StringHelper.ToInt(person.Id.LocalId), value = surveyValue });
            }
        }

        /// <summary>
        /// Writes one SubTeilnehmer relation. Insert stores the new row's identity as the entry id,
        /// which a later delete uses as the key. Other states are left untouched.
        /// </summary>
        public void SetLinkedPerson(IOrmLiteDbContext dbContext, TUserAccount userAccount, LinkedPerson linkedPerson, object context = null)
        {
            if (userAccount.Id == linkedPerson.PersonId) { return; }

            switch (linkedPerson.DbChangeAction)
            {
                case DbChangeAction.insert:
                    var userAdr = new ADR2ADR
                    {
                        ADR1_ID = StringHelper.ToInt(userAccount.Id.LocalId),
                        ADR2_ID = StringHelper.ToInt(linkedPerson.PersonId.LocalId),
                        ADR2ADR_TYP_ID = Constants.Adr2AdrTyp.SubTeilnehmer
                    };

                    linkedPerson.Id = dbContext.Connection.Insert(userAdr, true).ToString();
                    linkedPerson.DbChangeAction = DbChangeAction.inserted;
                    break;
                case DbChangeAction.delete:
                    dbContext.Connection.DeleteById<ADR2ADR>(linkedPerson.Id);
                    linkedPerson.DbChangeAction = DbChangeAction.deleted;
                    break;

                // no update
            }
        }

        /// <summary>
        /// Writes one Rechnung relation, following the same insert and delete rules as
        /// SetLinkedPerson.
        /// </summary>
        public void SetBillingRecipient(IOrmLiteDbContext dbContext, TUserAccount userAccount, BillingRecipient recipient, bool clearEmpty, bool save, object context = null)
        {
            if (userAccount.Id == recipient.PersonId) { return; }

            switch (recipient.DbChangeAction)
            {
                case DbChangeAction.insert:
                    var userAdr = new ADR2ADR
                    {
                        ADR1_ID = StringHelper.ToInt(userAccount.Id.LocalId),
                        ADR2_ID = StringHelper.ToInt(recipient.PersonId.LocalId),
                        ADR2ADR_TYP_ID = Constants.Adr2AdrTyp.Rechnung
                    };

                    recipient.Id = dbContext.Connection.Insert(userAdr, true).ToString();
                    recipient.DbChangeAction = DbChangeAction.inserted;
                    break;
                case DbChangeAction.delete:
                    dbContext.Connection.DeleteById<ADR2ADR>(recipient.Id);
                    recipient.DbChangeAction = DbChangeAction.deleted;
                    break;
            }
        }

        /// <summary>
        /// Takes the first company in the person list and copies its FIRMA_ID onto the user's
        /// participant record. The method returns without writing when there is no company, when
        /// the company has no FIRMA_ID, or when the user's address has no TEILN_ID.
        /// </summary>
        public void SetFirma(IOrmLiteDbContext dbContext, TUserAccount userAccount)
        {
            if (userAccount?.PersonList?.Any(p => p.IsCompany()) != true) return;

            TPerson comp = userAccount.PersonList.FirstOrDefault(p => p.IsCompany());

            if (comp == null) { return; }

            int? compId = dbContext.Connection.SingleById<ADRESSEN>(comp.Id.LocalId)?.FIRMA_ID;

            if (compId.GetValueOrDefault() == 0)
            {
                return;
            }

            var adresse = dbContext.Connection.SingleById<ADRESSEN>(userAccount.Id.LocalId);

            if (adresse != null && adresse.TEILN_ID > 0)
            {
                dbContext.Connection.Update<TEILNEHMER_DATA>(
                        new
                        {
                            FIRMA_ID = compId.Value
                        },
                         t => t.Id == adresse.TEILN_ID.Value
                    );
            }
        }
        #endregion ADRESSEN relates
        #region ADRESSE - Person Converter

        protected internal virtual TPerson ToPerson(ADRESSEN adresse, KOMMUNIKATION_DATA komAd, WEB_LOGINS webLogin = null) 
        { 
            return _personMapper.ToPerson(State, adresse, komAd, webLogin);
        }

        /// <summary>
        /// Each address gets the first communication row and the first login whose SID equals its
        /// id. Either list may be null, and then that part is passed as null.
        /// </summary>
        protected internal virtual List<TPerson> ToPersons(List<ADRESSEN> adresses, List<KOMMUNIKATION_DATA> komAds, List<WEB_LOGINS> webLogins = null)
        { 
            var personList = new List<TPerson>();

            foreach(ADRESSEN adresse in adresses)
            { 
                var person = ToPerson(adresse, komAds?.FirstOrDefault(k => k.SID == adresse.Id), webLogins?.FirstOrDefault(wl => wl.SID == adresse.Id));
                personList.Add(person);
            }

            return personList;
        }

        protected internal virtual void PopulateWithPerson(
            IOrmLiteDbContext dbContext, 
            PromotionalUseStrategy promotionalUseStrategy, 
            ADRESSEN ad, 
            KOMMUNIKATION_DATA adKom, 
            Person p, 
            SetAccountOptions options = null)
        {
            _personMapper.PopulateWithPerson(dbContext, promotionalUseStrategy, ad, adKom, p, options);
        }
        #endregion ADRESSE - Person Converter
        #region BANK ACCOUNT - Converters

            /// <summary>
            /// A null account gives an empty BankAccount. inhaber is used for the id type, while
            /// the holder's local id comes from Adressen_ID, or -1 when that is null.
            /// </summary>
            protected virtual BankAccount ToBankAccount(Bankkonten konto, ADRESSEN inhaber, MANDATE mandat = null, MANDATE_OFFEN mandatOffen = null)
            {
                if(konto == null)
                { 
                    return new BankAccount();
                }

                BankAccount ba = new BankAccount
                { 
                    Id = konto.Id.ToString(), 
                    AccountHolderId = new GlobalId(State.VendorId, inhaber.GetGlobalIdType(), (konto.Adressen_ID ?? -1).ToString()), 
                    AccountNumber = konto.Kontonummer,
                    BankCode = konto.BLZ, 
                    Bic = konto.BIC, 
                    Iban = konto.IBAN, 
                    BankName = konto.BANK
                };

                if(mandat != null )
                { 
                    // A mandate tied to an enrolment (Anmeld_ID > 0) counts as Course, any other
                    // as OneOff. An open mandate is used only when no mandate exists, and then
                    // supplies just the reference.
                    ba.MandateType = mandat.Anmeld_ID.HasValue && mandat.Anmeld_ID > 0 ? MandateType.Course : MandateType.OneOff;
                    ba.MandateInternalId = mandat.Id.ToString();
                    ba.MandateId = mandat.Referenz;
                    ba.MandateDtOfSgntr = mandat.Ausstellungsdatum;
                    ba.MandateExpirationAt = mandat.Ablaufdatum;
                }
                else if (mandatOffen != null)
                { 
                    ba.MandateId = mandatOffen.Referenz;
                }

                return ba;
            }

            protected virtual Bankkonten PopulateWithBankAccount(Bankkonten target, BankAccount source)
            { 
                // The holder id must be positive. Id and holder are overwritten from the model
                // along with the bank fields.
                if(StringHelper.ToInt(source.AccountHolderId.LocalId) < 1)
                { 
                    throw new InvalidOperationException("AccountHolderId muss be greater than 0");
                }

                target.Id = StringHelper.ToInt(source.Id);
                target.Adressen_ID = StringHelper.ToInt(source.AccountHolderId.LocalId);
                target.BANK = source.BankName;
                target.BLZ = source.BankCode; 
                target.Kontonummer = source.AccountNumber;
                target.IBAN = source.Iban;
                target.BIC = source.Bic;

                return target;
            }

        #endregion BANK ACCOUNT  - Converters
        #region WebLogin Converter

            /// <summary>
            /// Inactive follows the address's ASPERRE flag. The address e-mail is copied only when
            /// the username itself is not a valid e-mail but the address e-mail is.
            /// </summary>
            protected virtual WebLogin ToWebLogin(ADRESSEN adr, WEB_LOGINS login)
            {
                WebLogin wl = new WebLogin { 
                    Id = login.Id, 
                    UserName = login.USERNAME, 
                    PasswordHash = login.PASSWORD, 
                    Salt = login.SALT, 
                    Secret = login.secret, 
                    SecretExpireDate = login.expiredate,
                    MailVerified = login.verifiedMail, 
                    Inactive = StringHelper.ToBoolean(adr.ASPERRE)
                };

                if (!StringHelper.IsValidEmail(wl.UserName) && StringHelper.IsValidEmail(adr.EMAIL))
                {
                    wl.Email = adr.EMAIL;
                }

                wl.Roles = new List<UserAccountRole>();

                // Roles follow a fixed priority. A company gives Organization alone. A lecturer
                // gives Lecturer, plus User when also a participant. Otherwise a participant gives
                // User. Organization and lecturer accounts get their own global id, and all others
                // fall back to the person id.
                if (adr.FIRMA_ID.HasValue && adr.FIRMA_ID.Value > 0)
                {
                    wl.Roles.Add(UserAccountRole.Organization);
                    wl.UserAccountId = State.GlobalizeOrganizationId(adr.Id);
                }
                else if (adr.DOZENT_ID.HasValue && adr.DOZENT_ID.Value > 0)
                {
                    wl.Roles.Add(UserAccountRole.Lecturer);
                    wl.UserAccountId = State.GlobalizeLecturerId(adr.Id);

                    if (adr.TEILN_ID.HasValue && adr.TEILN_ID.Value > 0)
                    {
                        wl.Roles.Add(UserAccountRole.User);
                    }
                }
                else if (adr.TEILN_ID.HasValue && adr.TEILN_ID.Value > 0)
                {
                    wl.Roles.Add(UserAccountRole.User);
                }

                if(wl.UserAccountId.IsEmpty())
                {
                    wl.UserAccountId = State.GlobalizePersonId(adr.Id);
                }

                return wl;
            }

        #endregion WebLogin Converter
        #region Assertions

            /// <summary>
            /// Treats a missing row or Id 0 as not found, and returns the row for further use.
            /// </summary>
            protected ADRESSEN AssertUserAccountExists(IOrmLiteDbContext dbContext, GlobalId UserAccountId)
            { 
                ADRESSEN account = dbContext.Connection.SingleById<ADRESSEN>(UserAccountId.LocalId);

                if(account == null || account.Id == 0)
                { 
                    throw new UserAccountNotFoundException("UserAccount not found!");
                }

                return account;
            }

            /// <summary>
            /// A non-blank justification sets the group and its expiry. A pending review gets
            /// PENDING_DISCOUNT_EXPIRY, an explicit date gets that date without time, and a
            /// positive defaultDiscountMonths gets today plus that many months, for example 6 gives
            /// six months from today. Otherwise there is no expiry. Without a justification, an
            /// existing group is logged and cleared.
            /// </summary>
            protected static void SaveDiscountDetails(IOrmLiteDbContext dbContext, Person person, TEILNEHMER_DATA tn, int defaultDiscountMonths)
            {
                bool changed = false;

                if (person.DefaultDiscountDetail != null && !string.IsNullOrWhiteSpace(person.DefaultDiscountDetail.Justification))
                {
                    changed = true;
                    tn.ERMGRUPPE = person.DefaultDiscountDetail.Justification;

                    if (person.DefaultDiscountDetail.PendingReview ?? false)
                    {
                        tn.ERMGRUPPE_BIS = Constants.Etc.PENDING_DISCOUNT_EXPIRY;
                    }
                    else if (person.DefaultDiscountDetail.ExpiresAt != null)
                    {
                        tn.ERMGRUPPE_BIS = person.DefaultDiscountDetail.ExpiresAt.Value.Date;
                    }
                    else if (defaultDiscountMonths > 0)
                    {
                        tn.ERMGRUPPE_BIS = DateTime.Today.AddMonths(defaultDiscountMonths);
                    }
                    else
                    {
                        tn.ERMGRUPPE_BIS = null;
                    }
                }
                else if (!string.IsNullOrWhiteSpace(tn.ERMGRUPPE))
                {
                    changed = true;
                    dbContext.AddHistorie(tn.Id, "cyvivan.Connect", header: "Ermäßigungsgruppe", message: "Die Ermäßigungsgruppe '" + tn.ERMGRUPPE + "' wurde entfernt.", art: (int)UserAccount.LogType.Major);
                    tn.ERMGRUPPE = null;
                    tn.ERMGRUPPE_BIS = null;
                }

                if (changed)
                {
                    // Only ERMGRUPPE and ERMGRUPPE_BIS are written, and only when one of the
                    // branches above changed them.
                    dbContext.Connection.UpdateOnly(
                        tn,
                        t => new { t.ERMGRUPPE, t.ERMGRUPPE_BIS },
                        t => t.Id == tn.Id
                    );
                }
            }

        #endregion Assertions
    }
}
