/*
 * Loads and saves a user account against OrmLite tables, where each row is keyed by a numeric NR
 * plus the type code that the subclass supplies. The account is a TUserAccount holding its
 * persons, contact entries, bank accounts, billing recipients and linked persons. GetAccountById
 * reads the main entity and the login, fills the related lists, and then builds each person
 * through GetPersonById. SetAccount writes only the entries whose DbChangeAction marks them as
 * changed. It saves persons first, so inserted persons have real ids before banks and links refer
 * to them, then banks, billing recipients and links, then the account row and the password. For
 * bank rows, the row with lfd 1 is the main bank, and syncBankToTeiln copies it onto the owner's
 * entity row; subclasses supply login access, agreements, balance and billing-recipient storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.Auth;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;


namespace cyvivan.Connect.Privoria
{
    /// <summary>
    /// TPrivoriaEntity is the row type that SingleById loads with a person's LocalId, and its NR
    /// becomes the person's GlobalId through State.GlobalizePersonId. The property-injected
    /// services below are used directly by the methods, so they must be assigned before any method
    /// is called.
    /// </summary>
    public abstract class AccountRepositoryBase<TPerson, TUserAccount, TPrivoriaEntity>
            where TPerson : Person, new()
            where TUserAccount : IAccount<TPerson>, new()
            where TPrivoriaEntity : class, IPerson, new()
    {
        /// <summary>
        /// Because the field is static in a generic class, each combination of type arguments gets
        /// its own logger instance.
        /// </summary>
        protected static ILog log = LogManager.GetLogger(typeof(AccountRepositoryBase<TPerson, TUserAccount, TPrivoriaEntity>));

        /// <summary>
        /// Written into a bank row's bemerkung when a bank is deactivated through a delete;
        /// reactivation swaps it for NOTE_BANK_REACTIVATED so that the rest of the remark is kept.
        /// </summary>
        private const string NOTE_BANK_DEACTIVATED = "Deaktiviert über Homepage";
        private const string NOTE_BANK_REACTIVATED = "Reaktiviert über Homepage";

        /// <summary>
        /// Value stored in the typ, TYP1, TYP2 and Typ columns, so queries on the shared tables
        /// only see rows of this entity kind. GetBillingRecipients reads the direct recipient only
        /// when the value is "T".
        /// </summary>
        protected abstract string PrivoriaEntityTypeCode { get; }

        /// <summary>
        /// State supplies VendorId and GlobalizePersonId, which turn a numeric NR into the GlobalId
        /// form used throughout the account model.
        /// </summary>
        public cyvivanConnectState State { get; set; }
        public IConfigurationManager ConfigurationManager { get; set; }
        public PdfHelper PdfHelper { get; set; }
        /// <summary>
        /// GlobalInfos holds the relation ids and the default communication labels; a
        /// LinkedPersonRelationId or BillingRelationId of 0 switches off the matching relation
        /// query.
        /// </summary>
        public GlobalInfos GlobalInfos { get; set; }
        public IHashProvider HashProvider { get; set; }
        public IPathProvider PathProvider { get; set; }

        /// <summary>
        /// May return null. Callers treat a null login, or one with an empty UserName, as no login.
        /// requiredLogin may be null.
        /// </summary>
        public abstract WebLogin GetLogin(IOrmLiteDbContext dbContext, GlobalId userAccountId, string userName);

        /// <summary>
        /// SetAccount treats a non-null result as proof that the user name is already taken.
        /// </summary>
        public abstract WebLogin GetLoginByUserName(IOrmLiteDbContext dbContext, string userName);

        /// <summary>
        /// Called after UserName, PasswordHash or Salt have been changed on the loaded login
        /// object.
        /// </summary>
        public abstract WebLogin UpdateLogin(IOrmLiteDbContext DbContext, WebLogin existingLogin);

        /// <summary>
        /// Throws UserAccountNotFoundException when the entity row is missing, when its NR is 0, or
        /// when a login is required but none is found. Otherwise the account is filled in this
        /// order: user name, bank accounts, billing recipients and linked persons; then one person
        /// per id from GetAllPersonIds; then balance; then agreements.
        /// </summary>
        protected virtual TUserAccount GetAccountById(IOrmLiteDbContext dbContext, GlobalId userAccountId, string requiredLogin)
        {
            // wenn ein FakeLogin ohne @ angegeben wurde, die prüfung überspringen
            if (!string.IsNullOrWhiteSpace(requiredLogin) && requiredLogin.Contains("FakeLoginFor") && !requiredLogin.Contains("@") && requiredLogin.Contains(userAccountId.LocalId))
            {
                // Example: a requiredLogin of "FakeLoginFor123" with LocalId "123" has no "@", so
                // it is cleared and the account loads without any login check. A value containing
                // "@" stays required.
                requiredLogin = null;
            }

            // NR 0 is treated the same as a missing row, as the check below shows.
            var privoriaEntity = dbContext.Connection.SingleById<TPrivoriaEntity>(userAccountId.LocalId);

            // not found or soft deleted
            if (privoriaEntity == null || privoriaEntity.NR == 0)
            {
                throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(userAccountId.LocalId));
            }

            var userAccount = new TUserAccount { Id = userAccountId };

            // wenn ein "-" usw im Nutzernamen wird dieser Eintrag nicht gefunden
            var login = GetLogin(dbContext, userAccountId, requiredLogin);

            // check if login is required (e.g username and password are given)
            if (!string.IsNullOrWhiteSpace(requiredLogin))
            {
                // The null-conditional covers both cases: no login row at all, and a login row
                // whose user name is blank.
                if (string.IsNullOrWhiteSpace(login?.UserName))
                {
                    throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(userAccountId.LocalId));
                }
            }

            // When no login was required, UserName may stay null.
            userAccount.UserName = login?.UserName;
            userAccount.BankAccounts = GetBankAccounts(dbContext, userAccountId);
            userAccount.BillingRecipients = GetBillingRecipients(dbContext, userAccountId);
            // For a company entity, GetLinkedPersons also adds the people booked under that
            // company.
            userAccount.LinkedPersons = GetLinkedPersons(dbContext, userAccountId, privoriaEntity.IsCompany());

            // all adresses for this user
            var allPersonIds = userAccount.GetAllPersonIds(true, false, true);
            foreach (var personId in allPersonIds)
            {
                // The already loaded entity is passed on, so GetPersonById builds the account
                // holder's own person from it without a second query. Every other id is loaded
                // from the database.
                var person = GetPersonById(dbContext, personId, userAccountId, privoriaEntity);
                userAccount.AddPerson(person);
            }

            userAccount.RemoveEmptyPersons();

            // The subclass fills the balance fields from the entity row.
            GetUserBalance(userAccount, privoriaEntity);

            // Agreements are read last, so the subclass sees the account with persons and balance
            // already set.
            userAccount.Agreements = GetAgreements(dbContext, userAccount, privoriaEntity);
            return userAccount;
        }

        protected abstract void GetUserBalance(TUserAccount userAccount, TPrivoriaEntity teilUser);

        protected abstract AgreementsContainer GetAgreements(IOrmLiteDbContext dbContext, TUserAccount userAccount, TPrivoriaEntity teilUser);

        public abstract void SaveAgreements(IOrmLiteDbContext dbContext, TUserAccount user);
        /// <summary>
        /// Overload that also receives the entity row, for subclasses that need its columns.
        /// </summary>
        protected abstract void SaveAgreements(IOrmLiteDbContext dbContext, TUserAccount user, TPrivoriaEntity teiln);

        /// <summary>
        /// Reads two sets of banks. The first is the user's own rows (nr = user, matching typ),
        /// ordered by lfd so the main bank with lfd 1 comes first, with empty or expired rows
        /// dropped. The second is banks owned by other persons who are tied to this user by an
        /// AccountHolderRelationId relation; these are appended after the own banks and are
        /// filtered only for expiry.
        /// </summary>
        public virtual List<BankAccount> GetBankAccounts(IOrmLiteDbContext db, GlobalId userId)
        {
            var sqlBanks = db.Connection.From<STAMMBV>()
                .Where(x => x.nr == userId.LocalId.ToInt() && x.typ == PrivoriaEntityTypeCode)
                .OrderBy(x => x.lfd);
            var accounts = db.Connection.Select(sqlBanks)
                .Where(x => !x.IsEmpty() && x.NotExpired())
                .Select(x => ToBankAccount(db, x))
                .ToList();
            // The relation goes from the bank's owner (NR1) to this user (NR2). The join to
            // TEILNEHM keeps only relations whose NR1 matches an existing TEILNEHM row.
            var sqlBanksAsAccountHolder = db.Connection
                .From<STAMMBV>()
                .Join<STAMMBV, BEZIEHUNG>((bank, bez) => bank.nr == bez.NR1 && bez.TYP1 == PrivoriaEntityTypeCode && bez.NR2 == userId.LocalId.ToInt() && bez.BEZID == GlobalInfos.AccountHolderRelationId)
                .Join<BEZIEHUNG, TEILNEHM>((bez, t) => bez.NR1 == t.NR && bez.TYP1 == PrivoriaEntityTypeCode);
            var accountsAsAccholder = db.Connection.Select(sqlBanksAsAccountHolder);
            accounts.AddRange(accountsAsAccholder.Where(x => x.NotExpired()).Select(x => ToBankAccount(db, x)));
            return accounts;
        }

        /// <summary>
        /// Looks a row up by id alone, without checking owner, type or expiry; returns null when no
        /// row has that id.
        /// </summary>
        public BankAccount GetBankAccountById(IOrmLiteDbContext db, string localId)
        {
            var bank = db.Connection.SingleById<STAMMBV>(localId);

            if (bank != null)
            {
                return ToBankAccount(db, bank);
            }

            return null;
        }

        /// <summary>
        /// The base implementation does nothing; subclasses may override it.
        /// </summary>
        public virtual void DeleteUserAccountById(IOrmLiteDbContext dbContext, GlobalId userId)
        {
        }

        /// <summary>
        /// Gathers linked persons from up to two sources. The first is relations in which another
        /// person (NR1) is linked to this account (NR2) with LinkedPersonRelationId, and these
        /// carry the relation id. The second, for companies, is every distinct TNR found in
        /// BELEGUNG rows whose FIRMA is this account.
        /// </summary>
        public virtual List<LinkedPerson> GetLinkedPersons(IOrmLiteDbContext dbContext, GlobalId userAccountId, bool includeCompanyEmployees = false)
        {
            List<LinkedPerson> linkedPersons = new();
            if (GlobalInfos.LinkedPersonRelationId > 0)
            {
                var sqlLinkedBy = dbContext.Connection
                    .From<BEZIEHUNG>()
                    .Join<BEZIEHUNG, TEILNEHM>((bez, t) => bez.NR1 == t.NR && bez.TYP1 == PrivoriaEntityTypeCode)
                    .Where<BEZIEHUNG>(b => b.TYP2 == PrivoriaEntityTypeCode && b.NR2 == userAccountId.LocalId.ToInt() && b.TYP1 == PrivoriaEntityTypeCode && b.BEZID == GlobalInfos.LinkedPersonRelationId);
                var linkedByEntities = dbContext.Connection.Select(sqlLinkedBy);
                foreach (var le in linkedByEntities)
                {
                    // The inner join on bez.NR1 == t.NR only returns rows with a non-null NR1,
                    // which is why the null-forgiving access is used.
                    linkedPersons.Add(new LinkedPerson(State.VendorId, le.NR1!.Value, le.id));
                }
            }

            // companies -> all account holders linked to a company are linked persons
            if (includeCompanyEmployees)
            {
                var sqlLinkedByCompany = dbContext.Connection
                    .From<BELEGUNG>()
                    .Where(b => b.FIRMA == userAccountId.LocalId.ToInt())
                    .SelectDistinct(x => x.TNR);
                var linkedByCompanyEntities = dbContext.Connection.Select(sqlLinkedByCompany);
                foreach (var le in linkedByCompanyEntities)
                {
                    // These entries come from no relation row, so -1 is passed where the entries
                    // above pass the relation id. A null TNR becomes person number 0.
                    linkedPersons.Add(new LinkedPerson(State.VendorId, le.TNR ?? 0,-1));
                }
            }

            return linkedPersons;
        }

        /// <summary>
        /// Builds the recipient list. When the type code is "T" and the TEILNEHM row has a non-zero
        /// rchg_adr_nr, that person is added first with SortIndex 0. Relation-based recipients
        /// follow, and the direct recipient's number is excluded from them so it is not listed
        /// twice.
        /// </summary>
        public List<BillingRecipient> GetBillingRecipients(IOrmLiteDbContext dbContext, GlobalId userAccountId)
        {
            List<BillingRecipient> recipients = new();
            int billingRecipientId = 0;
            // For other type codes billingRecipientId stays 0, so the NR1 filter in the relation
            // query only excludes NR1 0.
            if (PrivoriaEntityTypeCode == "T")
            {
                billingRecipientId = dbContext.Connection.SingleById<TEILNEHM>(userAccountId.ToInt())?.rchg_adr_nr ?? 0;
                if (billingRecipientId > 0)
                {
                    var direct = new BillingRecipient(State.VendorId, billingRecipientId.ToString())
                    { SortIndex = 0 };
                    recipients.Add(direct);
                }
            }

            if (GlobalInfos.BillingRelationId > 0)
            {
                var sqlLinkedBy = dbContext.Connection
                    .From<BEZIEHUNG>()
                    .Join<BEZIEHUNG, TEILNEHM>((b, t) => b.NR1 == t.NR && b.TYP1 == PrivoriaEntityTypeCode)
                    .Where<BEZIEHUNG>(b => b.TYP2 == PrivoriaEntityTypeCode && b.NR2 == userAccountId.LocalId.ToInt() && b.TYP1 == PrivoriaEntityTypeCode && b.BEZID == GlobalInfos.BillingRelationId
                                           && b.NR1 != billingRecipientId);
                var linkedByEntities = dbContext.Connection.Select(sqlLinkedBy);
                foreach (var le in linkedByEntities)
                {
                    var linkedBy = new BillingRecipient(State.VendorId, le.NR1!.Value, le.id);
                    if (le.PRIO2 != null)
                    {
                        // Priorities are shifted by one when a direct recipient exists, so it
                        // stays at index 0. Example: PRIO2 0 becomes SortIndex 1 with a direct
                        // recipient and 0 without one. Entries with a null PRIO2 keep their
                        // default SortIndex.
                        linkedBy.SortIndex = billingRecipientId > 0 ? le.PRIO2.Value + 1 : le.PRIO2.Value;
                    }
                    recipients.Add(linkedBy);
                }
            }

            return recipients;
        }

        /// <summary>
        /// Builds one person in three steps: entity fields, then contact entries, then the
        /// OnPersonRead hook. The entity passed in is reused only when personId equals a non-empty
        /// account id; any other id is loaded, and a missing row throws
        /// UserAccountNotFoundException.
        /// </summary>
        protected TPerson GetPersonById(IOrmLiteDbContext dbContext, GlobalId personId, GlobalId userAccountId, TPrivoriaEntity teilUser = null)
        {
            var person = new TPerson();
            if (!userAccountId.IsEmpty() && teilUser != null && personId == userAccountId)
            {
                PopulatePersonWithPrivoriaEntity(dbContext, person, teilUser);
            }
            else
            {
                teilUser = dbContext.Connection.SingleById<TPrivoriaEntity>(personId.LocalId);
                if (teilUser == null)
                {
                    throw new UserAccountNotFoundException("Person with id:{0} not found in database.".Fmt(personId));
                }
                PopulatePersonWithPrivoriaEntity(dbContext, person, teilUser);
            }

            // Contact rows are matched on NR and type code. Rows labelled "Web-Login" are filtered
            // out in memory after the select, so they never appear as contact entries;
            // persistPerson renumbers them separately.
            var sqlKommunikation = dbContext.Connection.From<KOMMUNIKATION>().Where(x => x.NR == personId.LocalId && x.Typ == PrivoriaEntityTypeCode);
            person.ContactInformation = dbContext.Connection.Select(sqlKommunikation)
                .Where(x => x.Bezeichner != "Web-Login")
                .Select(x => UserAccountMapping.ToCommunicationEntry(x)).ToList();
            // Runs after the person's contact list is set, so an override can rely on it.
            OnPersonRead(dbContext, person);
            return person;
        }

        public virtual void OnPersonRead(IOrmLiteDbContext dbContext, TPerson person)
        {
        }

        /// <summary>
        /// Saves every changed part of the account and returns the same instance. Exceptions of
        /// type cyvivanConnectException pass through unchanged. Any other exception, including
        /// UserAccountNotFoundException, ArgumentException and a KeyNotFoundException from the
        /// dictionary lookups, is wrapped in an Exception with the original as inner exception,
        /// unless its type derives from cyvivanConnectException.
        /// </summary>
        protected virtual TUserAccount SetAccount(IOrmLiteDbContext dbContext, TUserAccount userAccount, SetAccountOptions options)
        {
            try
            {
                // All involved entity rows are loaded in one SelectByIds and keyed by NR as a
                // string, so that lookups with GlobalId.LocalId hit them directly.
                var privoriaDict = dbContext.Connection.SelectByIds<TPrivoriaEntity>(userAccount.GetAllPersonIds(true, false, true).Select(x => x.LocalId))
                    .ToSafeDictionary(x => x.NR.ToString());

                // The account's own row has to be among the loaded rows.
                if (privoriaDict is null || !privoriaDict.ContainsKey(userAccount.Id.LocalId))
                {
                    throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(userAccount.Id));
                }

                // A missing login is accepted unless options.RequiredLogin is set.
                var login = GetLogin(dbContext, userAccount.Id, options?.RequiredLogin);

                if (login is null)
                {
                    if (!string.IsNullOrWhiteSpace(options?.RequiredLogin))
                    {
                        throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(userAccount.Id));
                    }
                }
                
                // teilUser is the same instance that is stored in privoriaDict, so changes made to
                // it by the steps below all end up in the final Update.
                var teilUser = privoriaDict[userAccount.Id.LocalId];

                // The rename runs before the person loop. Any contact entries it marks for update
                // are therefore saved in that loop. The new name must be non-empty and must not
                // belong to an existing login.
                if (userAccount.ChangeUserNameContainer.IsChanged())
                {
                    if (string.IsNullOrEmpty(userAccount.ChangeUserNameContainer.NewUserName))
                        throw new ArgumentException(Localization.Booking.NewUserNameEmptyBody);

                    if (GetLoginByUserName(dbContext, userAccount.ChangeUserNameContainer.NewUserName) != null)
                        throw new cyvivanConnectException("UsernameAlreadyExists", cyvivan.Connect.ServiceInterface.Localization.UserAccount.UsernameAlreadyExistsBody);

                    var oldUsername = login.UserName;
                    // update login 
                    login.UserName = userAccount.ChangeUserNameContainer.NewUserName;
                    UpdateLogin(dbContext, login);
                    // update userAccount
                    userAccount.UserName = userAccount.ChangeUserNameContainer.NewUserName;

                    // wenn die Email des Nutzers mit der E-Mail des Logins übereinstimmt, die Email ebenfalls ändern
                    if (login.UserName.IsValidEmail())
                    {
                        var userAccountPerson = userAccount.GetUserAccountPerson();
                        if (userAccountPerson != null && userAccountPerson.ContactInformation.NotNullOrEmpty())
                        {
                            foreach (var ci in userAccountPerson.ContactInformation)
                            {
                                // When the new login name is a valid email, any non-deleted
                                // contact entry whose value equals the old login name takes the
                                // new name.
                                if (ci.Value == oldUsername && !ci.IsDeleted())
                                {
                                    ci.Value = login.UserName;
                                    // The person is flagged for update as well, so
                                    // GetChangedEntries in the loop below includes it.
                                    ci.DbChangeAction = userAccountPerson.DbChangeAction = DbChangeAction.update;
                                }
                            }
                        }
                    }

                    // Clearing the container means a second save of the same object does not try
                    // the rename again.
                    userAccount.ChangeUserNameContainer = null;
                }

                // save user infos
                foreach (var p in userAccount.PersonList.GetChangedEntries(true))
                {
                    // Persons without a loaded row, such as new ones, start with a null entity,
                    // which persistPerson replaces on insert.
                    var teiln = default(TPrivoriaEntity);
                    if (privoriaDict.ContainsKey(p.Id.LocalId))
                        teiln = privoriaDict[p.Id.LocalId];

                    teiln = persistPerson(dbContext, userAccount, p, teiln, options);
                    // An inserted person's row is stored under its new NR, so bank entries whose
                    // holder was just inserted can find it below, provided their AccountHolderId
                    // now carries that NR.
                    privoriaDict[teiln.NR.ToString()] = teiln;
                }

                if (userAccount.BankAccounts != null)
                {
                    foreach (var bank in userAccount.BankAccounts.GetChangedEntries(true))
                    {
                        TPerson accountHolder;
                        accountHolder = userAccount.GetPerson(bank.AccountHolderId);
                        // The holder's row must already be in privoriaDict; a holder outside the
                        // account's persons makes this lookup throw.
                        TPrivoriaEntity accountHolderTeiln = privoriaDict[bank.AccountHolderId.LocalId];

                        SetBankAccount(dbContext, userAccount, bank, accountHolder, accountHolderTeiln);
                    }
                }

                if (CanHandleBillingRecipient)
                {
                    // rechnungsempfänger
                    foreach (var recipient in userAccount.BillingRecipients.GetChangedEntries(true).Where(x => !x.PersonId.IsEmpty() && x.PersonId != userAccount.Id))
                    {
                        // Skips recipients with no person and recipients that point at the account
                        // itself.
                        SetBillingRecipient(dbContext, userAccount, recipient, true, false, teilUser);
                    }
                }

                // attach linked persons (Beziehungen)
                foreach (var link in userAccount.LinkedPersons.GetChangedEntries(true).Where(x => !x.PersonId.IsEmpty() && x.PersonId != userAccount.Id))
                {
                    // The same filter as for recipients applies, and SetLinkedPerson also returns
                    // early for the account's own id.
                    SetLinkedPerson(dbContext, userAccount, link, teilUser);
                }


                // The account row is written after banks, recipients and links have run, because
                // syncBankToTeiln and the subclass calls may have changed this same instance.
                dbContext.Connection.Update(teilUser);
                
                // save new password if password has changed
                if (userAccount.PasswordContainer.IsChanged())
                {
                    // An empty new password is rejected. The hash and salt from HashProvider
                    // replace the stored ones on the login loaded above, and the container is then
                    // cleared so that a second save does not hash the value again.
                    if (string.IsNullOrEmpty(userAccount.PasswordContainer.NewValue))
                        throw new ArgumentException("New password must not be empty.");
                    HashProvider.GetHashAndSaltString(userAccount.PasswordContainer.NewValue, out string myHash, out string mySalt);
                    login.PasswordHash = myHash;
                    login.Salt = mySalt;
                    UpdateLogin(dbContext, login);

                    userAccount.PasswordContainer = null;
                }

                // Persons left empty are removed before the account is returned, as they are after
                // loading.
                userAccount.RemoveEmptyPersons();

                return userAccount;
            }
            catch (cyvivanConnectException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not save user account.", ex);
            }
        }

        /// <summary>
        /// Inserts or deletes one relation row for a link and updates the link's state; links in
        /// any other state are left as they are. A link to the account itself is ignored.
        /// </summary>
        public void SetLinkedPerson(IOrmLiteDbContext dbContext, TUserAccount userAccount, LinkedPerson link, object context = null)
        {
            if (userAccount.Id == link.PersonId)
                return;

            switch (link.DbChangeAction)
            {
                case DbChangeAction.insert:
                    var rel = new BEZIEHUNG
                    {
                        TYP1 = PrivoriaEntityTypeCode,
                        TYP2 = PrivoriaEntityTypeCode,
                        GUELTIG_VON = Constants.MINDATE,
                        GUELTIG_BIS = Constants.MINDATE,
                        BEMERKUNG = UserAccountMapping.Truncate("Verknüpfung durch cyvivan.Connect", 255, false),
                        PRIO1 = 0,
                        PRIO2 = 0,
                        vorschlag = "F"
                    };

                    var linkedPerson = userAccount.GetPerson(link.PersonId);
                    // The direction and relation kind depend on the linked person's age. Under 18,
                    // the account is NR1 and the child is NR2 under ParentChildRelationId. At 18
                    // or older, or with no birth date, the linked person is NR1 and the account is
                    // NR2 under LinkedPersonRelationId, which is the shape GetLinkedPersons reads.
                    // Example: a person aged 17 gets a parent-child row.
                    if (linkedPerson?.DateOfBirth is not null && linkedPerson.DateOfBirth.Value.GetAge() < 18)
                    {
                        rel.NR1 = userAccount.Id.LocalId.ToInt();
                        rel.NR2 = link.PersonId.LocalId.ToInt();
                        rel.BEZID = GlobalInfos.ParentChildRelationId;
                    }
                    else
                    {
                        rel.NR1 = link.PersonId.LocalId.ToInt();
                        rel.NR2 = userAccount.Id.LocalId.ToInt();
                        rel.BEZID = GlobalInfos.LinkedPersonRelationId;
                    }

                    // The caller's own id is kept in ExternalId before Id is replaced by the new
                    // identity, so the caller can match the response to its request.
                    if (!link.Id.IsNullOrEmpty())
                    {
                        link.ExternalId = link.Id;
                    }
                    link.Id = dbContext.Connection.Insert(rel, selectIdentity: true).ToString();

                    link.DbChangeAction = DbChangeAction.inserted;
                    break;

                case DbChangeAction.delete:
                    // Only a positive numeric id leads to any action; for other ids the link keeps
                    // its delete state. The row is removed only when the account is one of its two
                    // ends, so an id cannot remove another account's relation. The link is marked
                    // deleted even when no matching row was found.
                    if (link.Id.ToInt() > 0)
                    {
                        var userNr = userAccount.Id.LocalId.ToInt();
                        var existingRel = dbContext.Connection.SingleById<BEZIEHUNG>(link.Id);
                        if (existingRel != null && (existingRel.NR1 == userNr || existingRel.NR2 == userNr))
                        {
                            dbContext.Connection.DeleteById<BEZIEHUNG>(link.Id);
                        }
                        link.DbChangeAction = DbChangeAction.deleted;
                    }
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Saves a single person outside SetAccount. The existing row is loaded first unless the
        /// person is new, and the same account object is returned.
        /// </summary>
        public TUserAccount SetPerson(IOrmLiteDbContext dbContext, TUserAccount user, TPerson person, SetAccountOptions options = null)
        {
            TPrivoriaEntity teiln = default(TPrivoriaEntity);
            if (person.DbChangeAction != DbChangeAction.insert)
            {
                teiln = dbContext.Connection.SingleById<TPrivoriaEntity>(person.Id.LocalId);
            }

            persistPerson(dbContext, user, person, teiln, options);
            return user;
        }

        /// <summary>
        /// Handles the entity row according to DbChangeAction, then the contact entries, then
        /// rewrites the display columns and calls OnPersonWrite. A read-only person is reset to
        /// none and returned before anything is written, and the entity passed in comes back
        /// unchanged (null for a new person). For none and delete the entity row is not touched,
        /// but contacts are still processed.
        /// </summary>
        private TPrivoriaEntity persistPerson(IOrmLiteDbContext dbContext, TUserAccount user, TPerson person,
            TPrivoriaEntity teiln, SetAccountOptions options = null)
        {
            if (person.Readonly)
            {
                log.Debug($"Person {person} is readonly and therefore will not saved.");
                person.DbChangeAction = DbChangeAction.none;
                return teiln; //early exit. 
            }

            switch (person.DbChangeAction)
            {
                case DbChangeAction.insert:
                    var tempId = person.Id;
                    // CreateEntity assigns the new NR, and the populate step then overwrites most
                    // of the fields it set.
                    teiln = CreateEntity(dbContext, false, person);
                    PopulatePrivoriaEntityWithPerson(teiln, person, options);
                    dbContext.Connection.Insert(teiln);

                    // Weil die AccountIds nach den NRs getauscht werden müssen
                    // und die vendorId auch im GlobalId enthalten ist kommt
                    // es hier zum Fehler wenn nur die Nr aus dem Konto kommt.
                    // Die entstehende Id ist keine gültige Id und die Zuweisung schlägt fehl.
                    // Deshalb nimmt man besser das globale Konstrukt von vendor und nr.
                    user.ChangePersonId(tempId, State.GlobalizePersonId(teiln.NR));

                    person.Number = teiln.NR.ToString();
                    person.DbChangeAction = DbChangeAction.inserted;
                    break;

                case DbChangeAction.update:
                    PopulatePrivoriaEntityWithPerson(teiln, person, options);
                    // The person's state is reset before the Update call runs.
                    person.DbChangeAction = DbChangeAction.none;
                    dbContext.Connection.Update(teiln);
                    break;

                case DbChangeAction.none:
                    break;

                case DbChangeAction.delete:
                    break;
            }

            person.ContactInformation.FixSortOrder(); // wenn 0 oder mehrere Einträge mit gleichem Sort-Index ankommen

            foreach (var commEntry in person.ContactInformation.GetChangedEntries(true))
            {
                persistContactEntry(dbContext, person, commEntry);
            }

            if (person.ContactInformation.NotNullOrEmpty())
            {
                // Web-Login rows are numbered after the visible entries. Example: with 3
                // non-deleted entries and Web-Login rows sorted 2 and 7, they become 4 and 5. Only
                // rows whose Sort actually changes are updated.
                int i = person.ContactInformation.Count(x => !x.IsDeleted());
                var all = dbContext.Connection.Select<KOMMUNIKATION>(x => x.NR == person.Id.LocalId && x.Typ == PrivoriaEntityTypeCode && x.Bezeichner == "Web-Login");
                if (all.NotNullOrEmpty())
                {
                    foreach (var k in all.OrderBy(x => x.Sort))
                    {
                        if (k.Sort != ++i)
                        {
                            k.Sort = i;
                            dbContext.Connection.Update(k);
                        }
                    }
                }
            }

            // These display fields are set again after the contacts are saved, so they reflect the
            // final first non-empty values. This uses a limit of 100 characters, while
            // PopulatePrivoriaEntityWithPerson uses 50 for phone numbers.
            teiln.EMAIL_ANZEIGE = UserAccountMapping.Truncate(person.GetNonEmptyContactValue(ContactEntryType.email, 1), 100, false);
            teiln.TEL_ANZEIGE = UserAccountMapping.Truncate(person.GetNonEmptyContactValue(ContactEntryType.phone, 1), 100, false);
            teiln.TEL2_ANZEIGE = UserAccountMapping.Truncate(person.GetNonEmptyContactValue(ContactEntryType.phone, 2), 100, false);
            teiln.MOBIL_ANZEIGE = UserAccountMapping.Truncate(person.GetNonEmptyContactValue(ContactEntryType.mobil, 1), 100, false);
            OnPersonWrite(dbContext, user, person, options);

            return teiln;
        }

        /// <summary>
        /// Writes one contact entry according to its state. An update with id 0 becomes an insert.
        /// An update whose row exists and belongs to this person and type is changed in place. An
        /// update whose id points at a missing or foreign row falls through and is inserted as a
        /// new row. An update with no id and an empty value is dropped. A delete removes only a row
        /// owned by this person. Entries in other states are ignored.
        /// </summary>
        protected void persistContactEntry(IOrmLiteDbContext dbContext, TPerson person, ContactEntry komEntry)
        {
            if (komEntry.DbChangeAction == DbChangeAction.update && komEntry.Id.ToInt() == 0)
                komEntry.DbChangeAction = DbChangeAction.insert;

            if (komEntry.DbChangeAction == DbChangeAction.insert || komEntry.DbChangeAction == DbChangeAction.update)
            {
                // update existing entry
                if (komEntry.DbChangeAction == DbChangeAction.update)
                {
                    if (!komEntry.Id.IsNullOrEmpty())
                    {
                        var ke = dbContext.Connection.SingleById<KOMMUNIKATION>(komEntry.Id);
                        if (ke != null && ke.NR == person.Id.LocalId && ke.Typ == PrivoriaEntityTypeCode)
                        {
                            ke.Wert = UserAccountMapping.Truncate(komEntry.Value, 100, false);
                            // Both the value and the result of StringHelper.ExtractNumbers are cut
                            // to 100 characters.
                            ke.wert_ziffern = UserAccountMapping.Truncate(StringHelper.ExtractNumbers(komEntry.Value), 100, false); 
                            // On update, Druck is only written under the Individual strategy; all
                            // other strategies keep the stored value.
                            switch (ConfigurationManager.Settings.UserAccountOptions.PromotionalUseStrategy)
                            {
                                case PromotionalUseStrategy.Individual:
                                    ke.Druck = komEntry.PromotionalUse ? "J" : "N";
                                    break;

                                case PromotionalUseStrategy.None:
                                case PromotionalUseStrategy.Ignore:
                                case PromotionalUseStrategy.Enable:
                                default:
                                    // ignore this settings
                                    break;
                            }
                            ke.Sort = komEntry.SortIndex;
                            dbContext.Connection.Update(ke);
                            komEntry.DbChangeAction = DbChangeAction.none;
                            return;
                        }
                    }
                    else if (komEntry.Value.IsNullOrEmpty())
                    {
                        return;
                    }
                }

                //  Set Label if empty (this causese at browserdialog to switch to comm label settings)
                if(komEntry.Label.IsNullOrEmpty())
                {
                    switch (komEntry.Type)
                    {
                        case ContactEntryType.phone:
                            komEntry.Label = GlobalInfos.CommLabels.Phone1;
                            break;
                        case ContactEntryType.fax:
                            komEntry.Label = GlobalInfos.CommLabels.Fax;
                            break;
                        case ContactEntryType.mobil:
                            komEntry.Label = GlobalInfos.CommLabels.Mobile;
                            break;
                        case ContactEntryType.email:
                            komEntry.Label = GlobalInfos.CommLabels.Email;
                            break;
                        case ContactEntryType.web:
                            komEntry.Label = GlobalInfos.CommLabels.Web;
                            break;
                    }
                }

                // insert new entry
                var newK = new KOMMUNIKATION
                {
                    ID = dbContext.GetNextId<KOMMUNIKATION>(),
                    NR = person.Id.LocalId,
                    Typ = PrivoriaEntityTypeCode,
                    Bezeichner = komEntry.Label,
                    Art = UserAccountMapping.ToKommunikationsArt(komEntry.Type),
                    Export = "1",
                    Sort = komEntry.SortIndex,
                    Wert = UserAccountMapping.Truncate(komEntry.Value, 100, false),
                    wert_ziffern = UserAccountMapping.Truncate(StringHelper.ExtractNumbers(komEntry.Value), 100, false)
                };
                // On insert, Individual takes the entry's flag, Enable writes "J", None writes
                // "N", and Ignore leaves Druck unset.
                switch (ConfigurationManager.Settings.UserAccountOptions.PromotionalUseStrategy)
                {
                    case PromotionalUseStrategy.Individual:
                        newK.Druck = komEntry.PromotionalUse ? "J" : "N";
                        break;

                    case PromotionalUseStrategy.Enable:
                        newK.Druck = "J";
                        break;

                    case PromotionalUseStrategy.None:
                        newK.Druck = "N";
                        break;

                    case PromotionalUseStrategy.Ignore:
                        break;
                }

                dbContext.Connection.Insert(newK);
                // The generated id is written back so that later saves of the same entry update
                // this row.
                komEntry.Id = newK.ID.ToString();
                komEntry.DbChangeAction = DbChangeAction.inserted;
                return;
            }

            if (komEntry.DbChangeAction == DbChangeAction.delete)
            {
                var existingEntry = dbContext.Connection.SingleById<KOMMUNIKATION>(komEntry.Id);
                if (existingEntry != null && existingEntry.NR == person.Id.LocalId && existingEntry.Typ == PrivoriaEntityTypeCode)
                {
                    dbContext.Connection.DeleteById<KOMMUNIKATION>(komEntry.Id);
                }
                // The entry is marked deleted even when no owned row was found.
                komEntry.DbChangeAction = DbChangeAction.deleted;
            }
        }

        /// <summary>
        /// Runs after the contacts are saved and the display columns are set.
        /// </summary>
        protected virtual void OnPersonWrite(IOrmLiteDbContext dbContext, TUserAccount user, TPerson person, SetAccountOptions options = null)
        {
        }

        /// <summary>
        /// Creates an unsaved entity for a new person. If a row with NR 0 exists, it is used as a
        /// template, so its other column values become the defaults. NR then comes from GetNextId,
        /// and the bank and address columns are blanked.
        /// </summary>
        protected virtual TPrivoriaEntity CreateEntity(IOrmLiteDbContext dbContext, bool save, Person person)
        {
            TPrivoriaEntity newTeilnehm;

            var default_nr = dbContext.Connection.SingleById<TPrivoriaEntity>(0);

            if (default_nr != null)
                newTeilnehm = default_nr;
            else
                newTeilnehm = new TPrivoriaEntity();

            newTeilnehm.NR = dbContext.GetNextId<TPrivoriaEntity>();

            newTeilnehm.BANKBEZ = string.Empty;
            newTeilnehm.BERUF = string.Empty;
            newTeilnehm.BIC = string.Empty;
            newTeilnehm.BLZ = string.Empty;
            // Display values fall back to an empty string when the person has no entry of that
            // type.
            newTeilnehm.EMAIL_ANZEIGE = person.GetContactValue(ContactEntryType.email) ?? string.Empty;
            newTeilnehm.FAX_ANZEIGE = person.GetContactValue(ContactEntryType.fax) ?? string.Empty;
            newTeilnehm.IBAN = string.Empty;
            newTeilnehm.KONTO = string.Empty;
            newTeilnehm.MOBIL_ANZEIGE = person.GetContactValue(ContactEntryType.mobil) ?? string.Empty;
            newTeilnehm.NAME = UserAccountMapping.Truncate(person.LastName, 35, false);
            newTeilnehm.NAME_TITEL = UserAccountMapping.Truncate(person.Title, 35, false);
            newTeilnehm.NATION = string.Empty;
            newTeilnehm.ORT = string.Empty;
            newTeilnehm.STRASSE = string.Empty;
            newTeilnehm.TEL_ANZEIGE = person.GetContactValue(ContactEntryType.phone) ?? string.Empty;
            newTeilnehm.TEL2_ANZEIGE = person.GetContactValue(ContactEntryType.phone, 2) ?? string.Empty;
            newTeilnehm.VORNAME = UserAccountMapping.Truncate(person.FirstName, 35, false);
            newTeilnehm.ZUSATZ = string.Empty;
            newTeilnehm.ZUSATZ2 = string.Empty;
            // Example: a 20-character last name gives the first 16 characters in upper case.
            newTeilnehm.SUCHBEGRIFF = UserAccountMapping.Truncate(person.LastName, 16, false).ToUpper();
            // The sort key is taken after the name fields are set, since GetSortKey reads them
            // from this entity.
            newTeilnehm.NAME_VORNAME = UserAccountMapping.Truncate(newTeilnehm.GetSortKey(), 80, true);

            if (person.Gender.IsNullOrEmpty() && !person.FirstName.IsNullOrEmpty())
            {
                // Gender is looked up from the first name before SetGenderAndSalutation runs, so
                // the salutation can use the result.
                person.Gender = dbContext.LookUpGender(person.FirstName);
            }

            newTeilnehm.SetGenderAndSalutation(person, GlobalInfos);

            return newTeilnehm;
        }

        public TUserAccount SetBankAccount(IOrmLiteDbContext dbContext, TUserAccount userAccount, BankAccount bankAccount, TPerson accountHolder)
        {
            // No entity row is passed, so syncBankToTeiln loads the holder's row itself when the
            // bank ends up as main bank.
            return SetBankAccount(dbContext, userAccount, bankAccount, accountHolder, null);
        }

        /// <summary>
        /// The holder is required, and is saved first if changed, so a new holder has a real NR
        /// before its banks are queried. All of the holder's bank rows are loaded once, and
        /// existingBank is the one that IsSame matches. A temporary client id is remembered and
        /// returned in ExternalId.
        /// </summary>
        private TUserAccount SetBankAccount(IOrmLiteDbContext dbContext, TUserAccount userAccount, BankAccount bankAccount, TPerson accountHolder, TPrivoriaEntity acountHolderTeiln)
        {
            if (accountHolder == null)
            {
                throw new ArgumentException("Account holder missing from bank accound object.", "accountHolder");
            }

            if (accountHolder.IsChanged())
            {
                SetPerson(dbContext, userAccount, accountHolder);
            }

            bankAccount.TidyUp();

            var nr = accountHolder.Id.LocalId.ToInt();
            var dbbanken = dbContext.Connection
                .Select<STAMMBV>(x => x.nr == nr && x.typ == PrivoriaEntityTypeCode);

            var existingBank = dbbanken.FirstOrDefault(b => b.IsSame(bankAccount));
            string tempId = bankAccount.Id.IsTmpId() ? bankAccount.Id : null;

            switch (bankAccount.DbChangeAction)
            {
                case DbChangeAction.insert:
                    bool isNewMain = false;
                    // The new bank becomes main only if all of these hold: a different bank
                    // already has lfd 1, the account's own person is the holder, the mode is not
                    // AppendOnly, and CanReplaceBankAccount allows it. Otherwise the reason is
                    // logged and the bank is added behind the others.
                    var existingMainBank = dbbanken.FirstOrDefault(b => b.lfd.GetValueOrDefault() == 1 && !b.IsSame(bankAccount));
                    if (existingMainBank != null
                        && userAccount.GetUserAccountPerson().IsAccountHolder(bankAccount)
                        && ConfigurationManager.Settings.BookingOptions.BankHandlingMode != BankHandlingMode.AppendOnly)
                    {
                        var result = dbContext.CanReplaceBankAccount(existingMainBank, ConfigurationManager.Settings.BookingOptions.DebitPaymentMethod.WithDefault(string.Empty));
                        if (!result.Valid)
                        {
                            log.Info(result.Reason);
                        }
                        else
                        {
                            isNewMain = true;
                        }
                    }

                    // When a matching row exists, an active one is only mapped back onto the
                    // request. An expired one is reactivated by resetting ls_bis to MINDATE, the
                    // same value new rows get, and the request takes that row's id and lfd.
                    if (existingBank != null)
                    {
                        if (existingBank.NotExpired())
                        {
                            // bank exists, but maybe another user has it (sammelbank)
                            PopulateBankAccount(dbContext, bankAccount, existingBank);
                            bankAccount.DbChangeAction = DbChangeAction.inserted;
                        }
                        else //reactivate bank
                        {
                            existingBank.ls_bis = Constants.MINDATE;
                            // Example: a remark of "X Deaktiviert über Homepage" becomes "X
                            // Reaktiviert über Homepage"; any other remark is replaced as a whole.
                            if (!string.IsNullOrWhiteSpace(existingBank.bemerkung) && existingBank.bemerkung.Contains(NOTE_BANK_DEACTIVATED))
                            {
                                existingBank.bemerkung = existingBank.bemerkung.Replace(NOTE_BANK_DEACTIVATED, NOTE_BANK_REACTIVATED);
                            }
                            else
                            {
                                existingBank.bemerkung = NOTE_BANK_REACTIVATED;
                            }

                            dbContext.Connection.Update(existingBank);
                            bankAccount.DbChangeAction = DbChangeAction.inserted;
                            bankAccount.Id = existingBank.id.ToString();
                            bankAccount.SortIndex = existingBank.lfd ?? 1;
                        }

                        if (isNewMain)
                        {
                            MarkAsNewMainBank(dbContext, userAccount, bankAccount, acountHolderTeiln, true);
                        }
                    }
                    else
                    {
                        // somtimes the first bank is empty (typ, no) and gets reused. 
                        var newBankAccount = dbbanken.FirstOrDefault(x => x.IsEmpty()) ?? new STAMMBV
                        {
                            typ = PrivoriaEntityTypeCode,
                            nr = nr,
                            lfd = dbbanken.GetNextSortIndex()
                        };
                        newBankAccount.blz = bankAccount.BankCode;
                        newBankAccount.konto = bankAccount.AccountNumber;
                        newBankAccount.bankbez = bankAccount.BankName;
                        newBankAccount.iban = bankAccount.Iban;
                        newBankAccount.bic = bankAccount.Bic;
                        newBankAccount.inhaber = string.Empty;
                        newBankAccount.sepa = bankAccount.Iban.IsIban() ? "S" : "";
                        newBankAccount.ls_jn = "F";
                        newBankAccount.ls_von = Constants.MINDATE;
                        newBankAccount.ls_bis = Constants.MINDATE;
                        newBankAccount.bemerkung = "Angelegt durch Internetanmeldung";

                        // The final sepa value is set here: "S" for any non-empty IBAN, empty
                        // otherwise.
                        if (!string.IsNullOrEmpty(newBankAccount.iban))
                        {
                            newBankAccount.sepa = "S";
                        }
                        else
                        {
                            newBankAccount.sepa = "";
                        }

                        // update or insert
                        dbContext.Connection.Save(newBankAccount);
                        // Save inserts or updates the row, and an id of 0 afterwards means no id
                        // came back.
                        if (newBankAccount.id == 0)
                        {
                            throw new cyvivanConnectException("ASSERTION_ERROR", "Could not retrieve bank id.");
                        }

                        bankAccount.Id = newBankAccount.id.ToString();

                        if (isNewMain)
                        {
                            bankAccount.SortIndex = 1;
                            MarkAsNewMainBank(dbContext, userAccount, bankAccount, acountHolderTeiln, true);
                        }
                        else if (newBankAccount.lfd != null)
                        {
                            bankAccount.SortIndex = newBankAccount.lfd.Value;
                            // syncBankToTeiln only copies the bank when its lfd is 1.
                            syncBankToTeiln(dbContext, newBankAccount, acountHolderTeiln);
                        }

                        bankAccount.DbChangeAction = DbChangeAction.inserted;

                        // add account holder link if not self-bank (link is needed to detect bank in CanReplaceBankAccount query above)
                        if (accountHolder.Id.LocalId.ToInt() > 0 && !userAccount.IsAccountHolder(bankAccount))
                        {
                            var rel = dbContext.Connection.Single<BEZIEHUNG>(x => x.NR1 == accountHolder.Id.LocalId.ToInt()
                                                               && x.NR2 == userAccount.Id.LocalId.ToInt()
                                                               && x.BEZID == GlobalInfos.AccountHolderRelationId);
                            if (rel == null)
                            {
                                rel = new BEZIEHUNG
                                {
                                    TYP1 = PrivoriaEntityTypeCode,
                                    NR1 = accountHolder.Id.LocalId.ToInt(),
                                    TYP2 = PrivoriaEntityTypeCode,
                                    NR2 = userAccount.Id.LocalId.ToInt(),
                                    BEZID = GlobalInfos.AccountHolderRelationId,
                                    GUELTIG_VON = Constants.MINDATE,
                                    GUELTIG_BIS = Constants.MINDATE,
                                    BEMERKUNG = "Verknüpfung durch cyvivan.Connect",
                                    PRIO1 = 0,
                                    PRIO2 = 0,
                                    vorschlag = "F"
                                };

                                dbContext.Connection.Insert(rel);
                            }
                        }
                    }

                    break;

                case DbChangeAction.update:
                    // An update needs the matching row and the same holder. Bank fields are
                    // overwritten, a missing or non-positive lfd is set to the next index, and the
                    // row is copied to the entity if it is the main bank.
                    if (existingBank == null)
                    {
                        throw new NotFoundException("Bank not found. Create bank record first!");
                    }

                    if (existingBank.nr != bankAccount.AccountHolderId.LocalId.ToInt())
                    {
                        throw new cyvivanConnectException("BankInvalidOperation", "Account holder can not be changed for existing bank account. Create new bank account.");
                    }

                    existingBank.blz = bankAccount.BankCode;
                    existingBank.konto = bankAccount.AccountNumber;
                    existingBank.bankbez = bankAccount.BankName;
                    existingBank.iban = bankAccount.Iban;
                    existingBank.bic = bankAccount.Bic;

                    if (existingBank.lfd == null || existingBank.lfd < 1)
                    {
                        existingBank.lfd = dbbanken.GetNextSortIndex();
                    }

                    dbContext.Connection.Update(existingBank);
                    bankAccount.DbChangeAction = DbChangeAction.none;
                    syncBankToTeiln(dbContext, existingBank, acountHolderTeiln);
                    break;

                case DbChangeAction.delete:

                    // deaktivieren
                    if (existingBank == null)
                    {
                        throw new NotFoundException(Localization.UserAccount.BankAlreadyDeleted);
                    }

                    if (existingBank.nr != bankAccount.AccountHolderId.LocalId.ToInt())
                    {
                        throw new cyvivanConnectException("BankInvalidOperation", "Account Holder can not be changed for existing bank account. Create new bank account.");
                    }

                    // When the main bank is deactivated, its lfd is first swapped with the active
                    // bank that has the lowest lfd, which becomes main and is copied to the
                    // entity. It is then swapped with the active bank that has the highest lfd.
                    // Example: A 1 (deleted), B 2, C 3 becomes B 1, A 2, then C 2, A 3.
                    if (existingBank.lfd == 1)
                    {
                        // Löschen der Hauptbank
                        var newMainBank = dbbanken.OrderBy(x => x.lfd).FirstOrDefault(x => x.NotExpired() && x.id != existingBank.id);
                        if (newMainBank != null)
                        {
                            // tausche Bankdaten mit alter Hauptbank

                            var newLfd = newMainBank.lfd;
                            newMainBank.lfd = existingBank.lfd;
                            existingBank.lfd = newLfd;
                            bankAccount.SortIndex = newLfd ?? 1;

                            dbContext.Connection.Update(newMainBank);

                            // The matching in-memory entries take the new index and are set to
                            // none, so their state no longer marks them as changed.
                            if (userAccount.BankAccounts.TryGetFirstOrDefault(x => x.Id.ToInt() == newMainBank.id, out var acc))
                            {
                                acc.SortIndex = newMainBank.lfd ?? 0;
                                acc.DbChangeAction = DbChangeAction.none;
                            }

                            // muss in die teilnm tabelle überschrieben werden
                            syncBankToTeiln(dbContext, newMainBank, acountHolderTeiln);

                            // This ordering sees the lfd values already swapped in memory above.
                            var lastBank = dbbanken.OrderByDescending(x => x.lfd).Where(x => x.id != existingBank.id && x.NotExpired()).FirstOrDefault();
                            if (lastBank != null && lastBank.id != newMainBank.id)
                            {
                                var oldBankLfd = lastBank.lfd;
                                lastBank.lfd = existingBank.lfd;
                                existingBank.lfd = oldBankLfd;
                                bankAccount.SortIndex = oldBankLfd ?? 1;
                                dbContext.Connection.Update(lastBank);

                                if (userAccount.BankAccounts.TryGetFirstOrDefault(x => x.Id.ToInt() == lastBank.id, out var acc2))
                                {
                                    acc2.SortIndex = lastBank.lfd ?? 1;
                                    acc2.DbChangeAction = DbChangeAction.none;
                                }
                            }
                        }
                    }

                    // deactivate bank
                    existingBank.ls_bis = DateTime.Now;
                    existingBank.bemerkung = NOTE_BANK_DEACTIVATED;
                    dbContext.Connection.Update(existingBank);
                    bankAccount.DbChangeAction = DbChangeAction.deleted;
                    break;
            }

            // keep external bank id for response
            if (!string.IsNullOrWhiteSpace(tempId))
            {
                // The client's temporary id is returned alongside the stored id.
                bankAccount.ExternalId = tempId;
            }

            return userAccount;
        }

        /// <summary>
        /// When false, SetAccount skips billing recipients altogether.
        /// </summary>
        protected abstract bool CanHandleBillingRecipient { get; }

        public abstract void SetBillingRecipient(IOrmLiteDbContext dbContext, TUserAccount userAccount, BillingRecipient recipient, bool clearEmpty, bool save, object context = null);

        /// <summary>
        /// Validates the arguments and throws ArgumentException for a null user, null BankAccounts,
        /// a null bank, or a bank that has no stored id. It returns a failed result under
        /// AppendOnly or when the bank belongs to another holder. Under OverwriteMain, a current
        /// main bank that CanReplaceBankAccount rejects also gives a failed result. Otherwise it
        /// hands over to MarkAsNewMainBank with no entity row.
        /// </summary>
        public ValidationResult TrySetMainBankAccount(IOrmLiteDbContext dbContext, TUserAccount user, BankAccount newMainBank, bool force)
        {
            if (user == null)
            {
                throw new ArgumentException(nameof(user));
            }

            if (user.BankAccounts == null)
            {
                throw new ArgumentException("user.BankAccounts");
            }

            if (newMainBank == null)
            {
                throw new ArgumentException(nameof(newMainBank));
            }

            if (newMainBank.Id.IsNullOrEmpty() || newMainBank.Id == "0")
            {
                throw new ArgumentException("newMainBank must be saved first.");
            }

            if (ConfigurationManager.Settings.BookingOptions.BankHandlingMode == BankHandlingMode.AppendOnly)
            {
                return new ValidationResult(false, $"{nameof(BankHandlingMode)} '{BankHandlingMode.AppendOnly}' does not change main bank account");
            }

            if (user.Id == newMainBank.AccountHolderId)
            {
                if (ConfigurationManager.Settings.BookingOptions.BankHandlingMode == BankHandlingMode.OverwriteMain)
                {
                    var sqlOldMainBank = dbContext.Connection
                        .From<STAMMBV>()
                        .Where(b => b.typ == PrivoriaEntityTypeCode && b.nr == user.Id.ToInt())
                        .OrderBy(b => b.lfd);
                    // Single on the lfd-ordered query returns the holder's bank with the lowest
                    // lfd.
                    var oldMainBank = dbContext.Connection.Single(sqlOldMainBank);
                    if (oldMainBank != null)
                    {
                        if (oldMainBank.lfd == 1)
                        {
                            var result = dbContext.CanReplaceBankAccount(oldMainBank, ConfigurationManager.Settings.BookingOptions.DebitPaymentMethod.WithDefault(string.Empty));
                            if (!result.Valid)
                            {
                                return result;
                            }
                        }
                    }
                }

                return MarkAsNewMainBank(dbContext, user, newMainBank, null, force);
            }

            return new ValidationResult(false, $"Cannot use bank of other account holder ({newMainBank.AccountHolderId}) as main bank.");
        }

        /// <summary>
        /// Needs force or at least one other bank of the same holder in the in-memory list. The
        /// bank must belong to the holder and the type code. Every lfd of the holder is then raised
        /// by one, both in the database and in memory, and the chosen bank is set to 1.
        /// </summary>
        private ValidationResult MarkAsNewMainBank(IOrmLiteDbContext dbContext, TUserAccount user,
            BankAccount newMainBank, TPrivoriaEntity accountHolderTeiln = default, bool force = false)
        {
            var otherBankAccounts = user.BankAccounts.Safe().Where(b => user.Id == b.AccountHolderId && b.Id != newMainBank.Id).ToArray();

            if (force || otherBankAccounts.Length > 0)
            {
                // Leider kann MySql nicht die CREATE-Query verarbeiten.
                // Leider kann die stammbv-Tabelle nicht mit typ und nr gruppiert werden 
                // wegen eines ls_bis:carbon('31.12.1899')-Datensatzes als Alt-Daten
                // einfaches update geht, weil die query in eine loop greift
                // needs synced models 

                var bank = dbContext.Connection.SingleById<STAMMBV>(newMainBank.Id);
                if (bank == null || bank.nr != newMainBank.AccountHolderId.LocalId.ToInt() || bank.typ != PrivoriaEntityTypeCode)
                {
                    return new ValidationResult(false, $"Bank {newMainBank.Id} does not belong to account holder ({newMainBank.AccountHolderId}).");
                }

                otherBankAccounts.ExecAll(x =>
                {
                    x.SortIndex += 1;
                });
                
                // Example: lfd A 1, B 2, T 3 becomes 2, 3, 4, and T is then set to 1, giving T 1,
                // A 2, B 3. The update of the chosen row must come after this bulk shift, or the
                // shift would push it to 2.
                dbContext.Connection.ExecuteSql("update stammbv set lfd = lfd+1 where typ=@typ and nr=@nr",
                    new { typ = PrivoriaEntityTypeCode, nr = newMainBank.AccountHolderId.LocalId });
                
                // set aktuelle bank as main bank ( overwrites previous no.1 in case of force=true)
                
                newMainBank.SortIndex = 1;

                bank.lfd = 1;
                dbContext.Connection.Update(bank);
                syncBankToTeiln(dbContext, bank, accountHolderTeiln);
                return new ValidationResult(true);
            }

            return new ValidationResult(false, "Could not replace main bank because no other banks could be found.");
        }

        /// <summary>
        /// Acts only when the bank has lfd 1. It loads the holder's row when none is given and
        /// copies the bank columns onto it, with inhaber going into KONTONAME. The subclass hook
        /// then runs before the row is saved. The entity is returned, which is null when it was
        /// neither given nor loaded.
        /// </summary>
        private TPrivoriaEntity syncBankToTeiln(IOrmLiteDbContext dbContext, STAMMBV newBank, TPrivoriaEntity acountHolderTeiln)
        {
            if (newBank.lfd == 1)
            {
                acountHolderTeiln ??= dbContext.Connection.SingleById<TPrivoriaEntity>(newBank.nr);

                if (acountHolderTeiln != null)
                {
                    acountHolderTeiln.BANKBEZ = newBank.bankbez;
                    acountHolderTeiln.KONTO = newBank.konto;
                    acountHolderTeiln.BLZ = newBank.blz;
                    acountHolderTeiln.IBAN = newBank.iban;
                    acountHolderTeiln.BIC = newBank.bic;
                    acountHolderTeiln.SEPA = newBank.sepa;
                    acountHolderTeiln.KONTONAME = newBank.inhaber;
                    syncBankToEntityPost(acountHolderTeiln, newBank);
                    dbContext.Connection.Update(acountHolderTeiln);
                }
            }
            return acountHolderTeiln;
        }

        /// <summary>
        /// Runs before the entity row is updated, so any columns it sets are saved in the same
        /// write.
        /// </summary>
        protected abstract void syncBankToEntityPost(TPrivoriaEntity personEntity, STAMMBV bankEntity);

        /// <summary>
        /// Maps an entity row onto a person. STRASSE and ORT are split into their parts only when
        /// they are non-empty; otherwise those person properties keep their previous values.
        /// </summary>
        protected virtual void PopulatePersonWithPrivoriaEntity(IOrmLiteDbContext dbContext, TPerson person, TPrivoriaEntity teilnOrDoz)
        {
            person.Id = State.GlobalizePersonId(teilnOrDoz.NR);
            person.Number = teilnOrDoz.NR.ToString();
            person.FirstName = teilnOrDoz.VORNAME;
            person.LastName = teilnOrDoz.NAME;
            person.CareOf = teilnOrDoz.ZUSATZ;
            if (!string.IsNullOrEmpty(teilnOrDoz.STRASSE))
            {
                person.Street = teilnOrDoz.STRASSE;
                person.ParseStreet();
            }
            if (!string.IsNullOrEmpty(teilnOrDoz.ORT))
            {
                person.PostalCode = teilnOrDoz.ORT.ParsePostalCode();
                person.City = teilnOrDoz.ORT.ParseCity();
            }
            person.Country = teilnOrDoz.NATION;
            person.Gender = teilnOrDoz.GESCHLECHT.MapGenderToPrivoria(false);
            person.Salutation = teilnOrDoz.ANSPRACHE;
            person.Title = teilnOrDoz.NAME_TITEL;
        }

        protected virtual void PopulatePrivoriaEntityWithPerson(TPrivoriaEntity teilOrDoz, TPerson person, SetAccountOptions options = null)
        {
            teilOrDoz.VORNAME = UserAccountMapping.Truncate(person.FirstName, 35, false);
            teilOrDoz.NAME = UserAccountMapping.Truncate(person.LastName, 35, false);
            teilOrDoz.NAME_VORNAME = UserAccountMapping.Truncate(teilOrDoz.GetSortKey(), 80, false);
            teilOrDoz.SUCHBEGRIFF = UserAccountMapping.Truncate(person.LastName, 16, false).ToUpper();
            teilOrDoz.ZUSATZ = UserAccountMapping.Truncate(person.CareOf, 100, false);  // Adresszusatz                            
            // Street and number are joined with one space. Example: street "Main" and number "5"
            // give "Main 5", while two empty parts give a single space.
            teilOrDoz.STRASSE = UserAccountMapping.Truncate("{0} {1}".Fmt(person.Street, person.StreetNumber), 100, false);
            teilOrDoz.ORT = UserAccountMapping.Truncate("{0} {1}".Fmt(person.PostalCode, person.City), 100, false);
            teilOrDoz.NATION = UserAccountMapping.Truncate(person.Country, 25, false);
            teilOrDoz.SetGenderAndSalutation(person, GlobalInfos);
            teilOrDoz.NAME_TITEL = UserAccountMapping.Truncate(person.Title, 35, false);

            teilOrDoz.TEL_ANZEIGE = UserAccountMapping.Truncate(person.GetNonEmptyContactValue(ContactEntryType.phone, 1), 50, false);
            teilOrDoz.EMAIL_ANZEIGE= UserAccountMapping.Truncate(person.GetNonEmptyContactValue(ContactEntryType.email, 1), 100, false);
            teilOrDoz.MOBIL_ANZEIGE = UserAccountMapping.Truncate(person.GetNonEmptyContactValue(ContactEntryType.mobil, 1), 50, false);
            teilOrDoz.FAX_ANZEIGE = UserAccountMapping.Truncate(person.GetNonEmptyContactValue(ContactEntryType.fax, 1), 50, false);
        }

        /// <summary>
        /// Returns null for a null row; otherwise the row is mapped onto a fresh BankAccount.
        /// </summary>
        public BankAccount ToBankAccount(IOrmLiteDbContext dbContext, STAMMBV s)
        {
            if (s == null) return null;
            return PopulateBankAccount(dbContext, new BankAccount(), s);
        }

        /// <summary>
        /// Maps a bank row onto target and returns target unchanged for a null row. A null lfd
        /// leaves SortIndex as it was.
        /// </summary>
        public BankAccount PopulateBankAccount(IOrmLiteDbContext dbContext, BankAccount target, STAMMBV src)
        {
            if (src == null)
                return target;

            target.Id = src.id.ToString();
            target.AccountHolderId = State.GlobalizePersonId(src.nr);
            target.BankCode = src.blz;
            target.AccountNumber = src.konto;
            target.Bic = src.bic;
            target.Iban = src.iban;
            target.BankName = src.bankbez;
            if (src.lfd != null)
            {
                target.SortIndex = src.lfd.Value;
            }
            // Mandate data is set when the row has a real signature date or a mandate id. The
            // expiry comes either from GetMandateExpiry, with nr falling back to -99 when null, or
            // from the signature date alone, depending on the mandate option.
            if (src.mandatam.HasRealValue() || !src.mandatid.IsNullOrEmpty())
            {
                target.MandateType = MandateType.DD2;
                target.MandateId = src.mandatid;
                target.MandateDtOfSgntr = src.mandatam.HasRealValue() ? src.mandatam : null;
                if (!ConfigurationManager.Settings.MandateOptions.DoNotDeriveExpiryDateFromLastUsage)
                {
                    target.MandateExpirationAt = dbContext.GetMandateExpiry(src.nr.GetValueOrDefault(-99), src.iban, target.MandateDtOfSgntr);
                }
                else
                {
                    target.MandateExpirationAt = target.MandateDtOfSgntr?.ComputeSepaMandateExpiry();
                }
            }

            return target;
        }
    }
}
