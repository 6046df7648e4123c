/*
 * Reads and writes user accounts, persons, web logins, contact entries, agreements, billing
 * recipients, profile images and attachments through OrmLite, on top of AccountRepositoryBase with
 * TEILNEHM as the person entity. Login lookups go through getLogin, which picks a filter by
 * database type, loads the WEB_WBLOGINS row, requires its TEILNEHM row and maps it with
 * ToWebLogin. Registration runs Create, then CreateAndPopulatePerson (CreateEntity, mapping, Save,
 * default contact entries, merge and persist), then createWebUser, which adds a "Web-Login"
 * KOMMUNIKATION row and hashes the password. Many steps depend on ConfigurationManager.Settings or
 * on named SQL templates; several of them simply skip their work when a template is blank. The
 * override pairs PopulatePrivoriaEntityWithPerson and PopulatePersonWithPrivoriaEntity are the
 * write and read sides of the same column mapping, so a change to one usually needs the matching
 * change in the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using ServiceStack.Logging;
using System.Data;
using ServiceStack.OrmLite;
using ServiceStack.Auth;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceInterface;
using static cyvivan.Connect.ServiceInterface.BookingExtensions;
using cyvivan.Connect.ServiceInterface.Localization;
using UserAccount = cyvivan.Connect.ServiceModel.UserAccount;
using ServiceStack;
using cyvivan.Connect.Privoria.Entities;
using static cyvivan.Connect.ServiceInterface.DbExtensions;
using System.Dynamic;
using System.Data.SqlClient;

namespace cyvivan.Connect.Privoria
{
    public partial class UserAccountRepository : AccountRepositoryBase<Person, UserAccount, TEILNEHM>, IUserAccountRepository, ILoginRepository
    {
        /// <summary>
        /// Resolves discount ids to DiscountDetails in OnPersonRead and
        /// PopulatePersonWithPrivoriaEntity. Both call it without a null check, so it must be
        /// assigned, either by the four-argument constructor or by property injection, before any
        /// person is read.
        /// </summary>
        public IDiscountDetailsRepository DiscountDetailsRepository { get; set; }

        /// <summary>
        /// Leaves GlobalInfos, HashProvider, PathProvider and DiscountDetailsRepository unassigned;
        /// they then have to be set through their properties before hashing, path building, billing
        /// relations or discount lookups are used.
        /// </summary>
        public UserAccountRepository() { }
        public UserAccountRepository(GlobalInfos globalInfos, IHashProvider hashProvider, IPathProvider pathProvider, IDiscountDetailsRepository discountDetailsRepository)
        {
            this.GlobalInfos = globalInfos;
            this.HashProvider = hashProvider;
            this.PathProvider = pathProvider;
            this.DiscountDetailsRepository = discountDetailsRepository;
        }

        /// <summary>
        /// The type code written as Typ/TYP in the KOMMUNIKATION, KENNZ_AD and BEZIEHUNG rows
        /// created here. Some queries in this class compare against the literal "T" instead
        /// (CreateLogin, FOTO, default contact entries), so this value and those literals have to
        /// stay equal.
        /// </summary>
        protected override string PrivoriaEntityTypeCode
        {
            get { return "T"; }
        }

        #region ILoginRepository

        /// <summary>
        /// Without a user name, the first login row whose tnr equals the account's local id is
        /// returned. With a name, tnr and login must both match. The name is lowered once and
        /// passed in two filter forms, and getLogin picks one of them by database type.
        /// </summary>
        public override WebLogin GetLogin(IOrmLiteDbContext dbContext, GlobalId userAccountId, string userName)
        {
            // The local part of the GlobalId is the TEILNEHM number stored in WEB_WBLOGINS.tnr;
            // ToInt converts it for the integer comparison.
            var id = userAccountId.LocalId.ToInt();
            if (string.IsNullOrWhiteSpace(userName))
            {
                return getLogin(dbContext, (WEB_WBLOGINS x) => x.tnr == id);
            }
            else
            {
                var lowerUsername = userName.ToLower();
                return getLogin(dbContext, (WEB_WBLOGINS x) => x.tnr == id && x.login == lowerUsername, (WEB_WBLOGINS x) => x.tnr == id && x.login.ToLower() == lowerUsername);
            }
        }

        /// <summary>
        /// Fails fast on a null or empty name, before ToLower could be called on null. The second
        /// filter lowers the stored column and is used on the Oracle database types.
        /// </summary>
        public override WebLogin GetLoginByUserName(IOrmLiteDbContext dbContext, string userName)
        {
            userName.ThrowIfNullOrEmpty("userName");

            var lowerUsername = userName.ToLower();
            return getLogin(dbContext, (WEB_WBLOGINS x) => x.login == userName, (WEB_WBLOGINS x) => x.login.ToLower() == lowerUsername);
        }

        /// <summary>
        /// The Oracle filter is used only when the configured DbType is Oracle or OracleManaged and
        /// a second filter was passed; in every other case the first filter is used. Single yields
        /// the first match or null. A login without tnr is returned as null, like a missing one. A
        /// login whose tnr points to no TEILNEHM row throws UserAccountCorrupted instead of
        /// returning a half-valid login.
        /// </summary>
        private WebLogin getLogin(IOrmLiteDbContext dbContext, Expression<Func<WEB_WBLOGINS, bool>> filter, Expression<Func<WEB_WBLOGINS, bool>> filterOracle = null)
        {
            var db = dbContext.Connection;
            WEB_WBLOGINS webUser = null;
            if (ConfigurationManager.Settings.TargetSystemOptions.DbType.IsIn(DbTypeEnum.Oracle, DbTypeEnum.OracleManaged) && filterOracle != null)
            {
                webUser = db.Single(db.From<WEB_WBLOGINS>().Where(filterOracle));
            }
            else
            {
                webUser = db.Single(db.From<WEB_WBLOGINS>().Where(filter));
            }
            if (webUser != null && webUser.tnr.HasValue)
            {
                var teiln = db.Single(db.From<TEILNEHM>().Where(t => t.NR == webUser.tnr));
                if (teiln != null)
                {
                    var login = ToWebLogin(webUser);
                    // A login that ToWebLogin already reports as inactive stays inactive.
                    // Otherwise it becomes inactive when a TEILNEHM2 row with the same NR has
                    // INAKTIV equal to "W". This check exists only here, so logins from GetLogins
                    // or CreateLogin are not checked.
                    if (!login.Inactive)
                    {
                        login.Inactive = db.Exists<TEILNEHM2>(t2 => t2.NR == teiln.NR && t2.INAKTIV == "W");
                    }
                    return login;
                }
                else
                {
                    throw new cyvivanConnectException("UserAccountCorrupted", Booking.UserAccountCorruptedBody);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns every WEB_WBLOGINS row of the account, or an empty list when there is none.
        /// Unlike getLogin, it neither checks the TEILNEHM row nor the TEILNEHM2 inactive flag.
        /// </summary>
        public IList<WebLogin> GetLogins(IOrmLiteDbContext DbContext, GlobalId userAccountId)
        {
            var userId = userAccountId.LocalId.ToInt();
            return
                DbContext.Connection.Select<WEB_WBLOGINS>(x => x.tnr == userId).Select(x => ToWebLogin(x))
                .ToList();
        }

        /// <summary>
        /// Loads the row by existingLogin.Id. When no row exists nothing is written, and the
        /// unchanged input is returned either way. Hash, salt, secret, expiry and mail flag are
        /// copied over, the row is updated, and then the matching "Web-Login" KOMMUNIKATION value
        /// is brought in line with the user name.
        /// </summary>
        public override WebLogin UpdateLogin(IOrmLiteDbContext DbContext, WebLogin existingLogin)
        {
            string userTnr;
            var weblogin = DbContext.Connection.SingleById<WEB_WBLOGINS>(existingLogin.Id);

            if (weblogin != null)
            {
                //Benutzername
                if (!string.IsNullOrWhiteSpace(existingLogin.UserName)) weblogin.login = existingLogin.UserName;

                //Passwörter
                weblogin.password = existingLogin.PasswordHash;
                weblogin.salt = existingLogin.Salt;

                //+ Benutzernamen ebenfalls in WebLogin eintragen
                weblogin.login = existingLogin.UserName;
                weblogin.item_secret = existingLogin.Secret;
                weblogin.item_expiredate = existingLogin.SecretExpireDate;
                weblogin.item_verifiedMail = existingLogin.MailVerified;

                //UpdateWeblogin-Tabelle
                DbContext.Connection.Update(weblogin);


                //UpdateKommunikationen
                KOMMUNIKATION kommunikation = null;
                // Uses the KOMMUNIKATION id stored on the login when it is positive. Otherwise it
                // falls back to the person's entry with this type code and Bezeichner "Web-Login",
                // which is the same shape that createWebUser writes.
                if (weblogin.item_komm_id > 0)
                {
                    kommunikation = DbContext.Connection.SingleById<KOMMUNIKATION>(weblogin.item_komm_id);
                }
                else
                {
                    userTnr = weblogin.tnr.ToString();
                    kommunikation = DbContext.Connection.Single<KOMMUNIKATION>(x => x.NR == userTnr && x.Typ == this.PrivoriaEntityTypeCode && x.Bezeichner == "Web-Login");
                }
                // Written only when the stored value differs. The value is truncated to 100
                // characters, as in createWebUser, so both places keep the same column limit.
                if (kommunikation != null && kommunikation.Wert != existingLogin.UserName)
                {
                    kommunikation.Wert = UserAccountMapping.Truncate(existingLogin.UserName, 100, false);
                    DbContext.Connection.Update(kommunikation);
                }
            }

            return existingLogin;
        }

        /// <summary>
        /// Deletes every login row whose lowered login equals the lowered user name, whatever its
        /// tnr. The Web-Login KOMMUNIKATION entry is left in place; DeleteUserAccountById is the
        /// path that removes both.
        /// </summary>
        public void DeleteLoginByUserName(IOrmLiteDbContext dbContext, WebLogin login)
        {
            var db = dbContext.Connection;
            db.Delete(db.From<WEB_WBLOGINS>().Where(x => x.login.ToLower() == login.UserName.ToLower()));
        }

        /// <summary>
        /// Maps a stored login row to WebLogin. The account id is globalized from tnr, and every
        /// login gets the single role User. Inactive is not set here; only getLogin fills it from
        /// TEILNEHM2.
        /// </summary>
        private WebLogin ToWebLogin(WEB_WBLOGINS w)
        {
            return new WebLogin
            {
                Id = w.id,
                UserAccountId = State.GlobalizePersonId(w.tnr),
                UserName = w.login,
                PasswordHash = w.password,
                Salt = w.salt,
                Secret = w.item_secret,
                SecretExpireDate = w.item_expiredate,
                MailVerified = w.item_verifiedMail,
                Roles = new List<UserAccountRole> { UserAccountRole.User }
            };
        }

        
        #endregion

        #region Factory methods

        /// <summary>
        /// Returns the result of checking the password against the stored hash and salt. When the
        /// stored salt is empty, the login gets a fresh hash and salt computed from the given
        /// password, but only in memory. Nothing is saved here, so the caller has to write the
        /// login back, for example with UpdateLogin.
        /// </summary>
        public bool VerifyHashString(WebLogin existingLogin, string password)
        {
            //Existierende Logins auf den neuen HashCode prüfen
            var ret = HashProvider.VerifyHashString(password, existingLogin.PasswordHash, existingLogin.Salt);

            //Existierende Logins auf den neuen HashCode upgraden.
            if (string.IsNullOrEmpty(existingLogin.Salt))
            {
                ComputeHash(password, ref existingLogin);
            }

            return ret;
        }

        /// <summary>
        /// Overwrites PasswordHash and Salt with a newly generated pair from HashProvider and
        /// always returns true. The ref parameter lets a caller also replace its variable.
        /// </summary>
        public bool ComputeHash(string password, ref WebLogin login)
        {
            HashProvider.GetHashAndSaltString(password, out string hashCode, out string salt);

            login.PasswordHash = hashCode;
            login.Salt = salt;

            return true;
        }

        /// <summary>
        /// Counts the person's existing KOMMUNIKATION entries of type "T" so that the new Web-Login
        /// entry sorts after them. For example, with 3 entries the login entry gets Sort 4. The
        /// login needs mail verification when the request carries a BaseLink.
        /// </summary>
        public WebLogin CreateLogin(IOrmLiteDbContext dbContext, AddLogin addLogin)
        {
            var contactsCount = dbContext.Connection.Count<KOMMUNIKATION>(x => (x.NR == addLogin.UserAccountId.LocalId) && x.Typ == "T");
            var login = createWebUser(dbContext, addLogin.UserName, addLogin.UserAccountId.LocalId.ToInt(), addLogin.Password, !addLogin.BaseLink.IsNullOrEmpty(), (int)contactsCount);
            return this.ToWebLogin(login);
        }

        /// <summary>
        /// Marks the person as insert, persists it through CreateAndPopulatePerson and returns the
        /// same instance, whose Id has by then been filled from the new TEILNEHM row. A protocol
        /// entry naming the staff id is written only when staffId is given.
        /// </summary>
        public Person CreatePerson(IOrmLiteDbContext dbContext, Person person, string staffId)
        {
            person.DbChangeAction = DbChangeAction.insert; //Explizit setzen, da für einen Webuser automatisch ein Eintrag in TEILNEHM und KOMMUNIKATION angelegt wird!

            // Person initial anlegen
            var personEntity = CreateAndPopulatePerson(dbContext, person);

            //Optional Protokoll anlegen
            if (!string.IsNullOrEmpty(staffId))
            {
                dbContext.AddProtocol(personEntity.NR, "TEILNEHM", null, null, "Anlage über Portal", "Von Mitarbeiter (" + staffId + ") über das Portal angelegt.");
            }
            return person;
        }

        /// <summary>
        /// Registration: builds a Person from the request, persists it with its contact entries,
        /// optionally adds the WebLoginMarker row, then creates the web login. The returned
        /// UserAccount carries the new person id and the stored login name, with empty billing
        /// recipient and bank account lists.
        /// </summary>
        public UserAccount Create(IOrmLiteDbContext dbContext, RegisterUserAccount req)
        {
            //Login für Passen des Profiles vormerken
            var person = new Person()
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

            //Kontaktdaten
            if (!string.IsNullOrWhiteSpace(req.Phone)) person.ContactInformation.Add(new ContactEntry { Type = ContactEntryType.phone, Value = req.Phone, SortIndex = 1, DbChangeAction = DbChangeAction.insert });
            // Contact entries get fixed sort indexes: phone 1, mobile 3, fax 4, email 5. An entry
            // is added only when the field is not blank.
            if (!string.IsNullOrWhiteSpace(req.Mobile)) person.ContactInformation.Add(new ContactEntry { Type = ContactEntryType.mobil, Value = req.Mobile, SortIndex = 3, DbChangeAction = DbChangeAction.insert });
            if (!string.IsNullOrWhiteSpace(req.Fax)) person.ContactInformation.Add(new ContactEntry { Type = ContactEntryType.fax, Value = req.Fax, SortIndex = 4, DbChangeAction = DbChangeAction.insert });
            // The email entry takes Email when it is a valid address, otherwise UserName when that
            // is valid, otherwise no email entry is added. For example, an invalid Email together
            // with a user name that is a valid address puts the user name into the email entry.
            var emailAddress = req.Email.IsValidEmail() ? req.Email : (req.UserName.IsValidEmail() ? req.UserName : null);
            if (!string.IsNullOrWhiteSpace(emailAddress)) person.ContactInformation.Add(new ContactEntry { Type = ContactEntryType.email, Value = emailAddress, SortIndex = 5, DbChangeAction = DbChangeAction.insert });

            //Person persistieren
            var teilnehmer = CreateAndPopulatePerson(dbContext, person);

            // The marker row is written only when WebLoginMarker is configured and greater than
            // zero. NR holds the person number as text and nr_int holds the same number as an
            // integer.
            if (ConfigurationManager.Settings.UserAccountOptions.WebLoginMarker != null && ConfigurationManager.Settings.UserAccountOptions.WebLoginMarker.Value > 0)
            {
                var marker = new KENNZ_AD { NR = teilnehmer.NR.ToString(), TYP = this.PrivoriaEntityTypeCode, nr_int = teilnehmer.NR, KENNZ = ConfigurationManager.Settings.UserAccountOptions.WebLoginMarker.Value };
                dbContext.Connection.Insert(marker);
            }
            //Webuser persistieren
            var userName = String.IsNullOrEmpty(req.UserName) ? req.Email : req.UserName;
            // The user name falls back to Email when UserName is null or empty.
            // ContactInformation.Count is read after CreateAndPopulatePerson has replaced the list
            // with the merged one, so default entries are counted too and the Web-Login entry
            // sorts after all of them.
            var login = createWebUser(dbContext, userName, teilnehmer.NR, req.Password, !req.BaseLink.IsNullOrEmpty(), person.ContactInformation.Count);

            //Antwort-Pakete
            return new UserAccount
            {
                Id = person.Id,
                UserName = login.login,
                PersonList = new List<Person> { person },
                BillingRecipients = new List<BillingRecipient>(),
                BankAccounts = new List<BankAccount>()
            };
        }

        /// <summary>
        /// Order matters here. CreateEntity builds the row without saving, the person fields are
        /// mapped onto it, and Save inserts it. The new ids are then copied back to the Person, so
        /// contact entries can be tied to it. Default contact entries are inserted from
        /// HLKOMMUNIKATION, and finally the person's own entries are merged with them and
        /// persisted.
        /// </summary>
        private TEILNEHM CreateAndPopulatePerson(IOrmLiteDbContext dbContext, Person newPerson)
        {
            //Person persistieren
            var teilnehmer = CreateEntity(dbContext, false, newPerson);
            PopulatePrivoriaEntityWithPerson(teilnehmer, newPerson);
            dbContext.Connection.Save(teilnehmer);

            // Rückschlüssel Person.Id auf AnmelderId
            PopulatePersonWithPrivoriaEntity(dbContext, newPerson, teilnehmer);

            // KOMMUNIKATION-Einträge vom Typ T erzeugen
            var defCt = CreateDefaultContactEntries(dbContext, teilnehmer);

            // Save communication entries, replace the list with what's in the DB
            if (!newPerson.ContactInformation.IsNullOrEmpty() || !defCt.IsNullOrEmpty())
            {
                // Passed to MergeContactEntries only as context. MergeFrom is null because the
                // default entries are handed in as a separate list.
                var mergeInfo = new MergeFieldInfo<Person>
                {
                    HeaderTemplate = "Merge default contact entries",
                    BodyTemplate = "Merge default contact entries",
                    RoutingKey = "register.merge.default",
                    MergeInto = newPerson,
                    MergeFrom = null
                };

                //Unveränderte ContactEntries auf insert setzen
                newPerson.ContactInformation.SetDbChangeAction(false, (x => DbChangeAction.insert), x => !x.IsChanged(true));

                // Merges the default entries (already inserted and flagged inserted) with the
                // person's entries and replaces the person's list with the result, so the Person
                // reflects what is stored.
                newPerson.ContactInformation = new StatusContainer().MergeContactEntries(mergeInfo, defCt, newPerson.ContactInformation);

                // Only entries still marked as changed are written. The default entries were
                // inserted by CreateDefaultContactEntries and are not written a second time here.
                foreach (var ch in newPerson.ContactInformation.GetChangedEntries(true))
                {
                    persistContactEntry(dbContext, newPerson, ch);
                }
            }

            // Runs after all writes, whether or not any contact entries existed, and completes the
            // change state of the person.
            newPerson.CompleteAction();

            return teilnehmer;
        }

        /// <summary>
        /// Persists a guest account from an order. The person whose PersonId equals the account Id
        /// goes first (sort key 0, others 1). Each person is saved in its own transaction, and then
        /// the temporary ids in the account and the order are replaced by the stored ones. A bank
        /// account is written only when it is not empty and is marked insert. SetFirma runs last.
        /// </summary>
        public UserAccount CreateUser(IOrmLiteDbContext dbContext, InternalOrder internalOrder)
        {
            internalOrder.UserAccount.SetDbChangeAction(false, (x => DbChangeAction.insert));
            foreach (var person in internalOrder.UserAccount.PersonList.OrderBy(p => p.PersonId == internalOrder.UserAccount.Id ? 0 : 1).ToList())
            {
                // SetPerson replaces person.Id with the stored id, so the old value is kept here
                // to rewrite every reference to it in the account and the order.
                var oId = person.Id;
                // Person anlegen
                using (var transaction = dbContext.BeginTransaction(DbTransactionScope.Person))
                {
                    SetPerson(dbContext, internalOrder.UserAccount, person, null);
                    OnGuestUserCreated(dbContext, internalOrder.UserAccount, person);
                    transaction.Commit();
                }

                // Rückschlüssel Booking.PersonId auf Person.Id
                internalOrder.UserAccount.ChangePersonId(oId, person.Id);
                internalOrder.ChangePersonId(oId, person.Id);
                // After saving, the person and its children are set to none, so a later save of
                // the same account does not insert them again.
                person.SetDbChangeAction(true, (x => DbChangeAction.none));
            }

            // Rückschlüssel Booking.UserAccount.BankAccountId auf UserAccount.BankAccountId
            if (!internalOrder.BankAccount.IsEmpty() && internalOrder.BankAccount.DbChangeAction == DbChangeAction.insert)
            {
                // The bank account id before saving, needed to rewrite the order's reference once
                // SetBankAccount has assigned the stored id.
                var oId = internalOrder.BankAccount.Id;
                var ba = internalOrder.BankAccount;
                var accountHolder = internalOrder.UserAccount.GetBankAccountHolder(internalOrder.BankAccount);

                // Persist bank account
                using (var transaction = dbContext.BeginTransaction(DbTransactionScope.Person))
                {
                    SetBankAccount(dbContext, internalOrder.UserAccount, ba, accountHolder);
                    transaction.Commit();
                }

                internalOrder.ChangeBankAccountId(oId, ba.Id);
            }

            SetFirma(dbContext, internalOrder.UserAccount);




            return internalOrder.UserAccount;
        }

        /// <summary>
        /// Same flow as CreateUser, but several orders share the UserAccount of the first order;
        /// First throws on an empty sequence. Person id changes are applied to every order. Only
        /// the first order with a non-empty bank account marked insert is persisted, and its id
        /// change is then applied to all orders.
        /// </summary>
        public void CreatePortalUser(IOrmLiteDbContext dbContext, IEnumerable<InternalOrder> internalOrders)
        {
            //User holen
            var user = internalOrders.First().UserAccount;
            user.SetDbChangeAction(false, (x => DbChangeAction.insert));

            //Person anlegen
            foreach (var person in user.PersonList.OrderBy(p => p.PersonId == user.Id ? 0 : 1).ToList())
            {
                var oId = person.Id;
                // Person anlegen
                using (var transaction = dbContext.BeginTransaction(DbTransactionScope.Person))
                {
                    SetPerson(dbContext, user, person, null);
                    OnGuestUserCreated(dbContext, user, person);
                    transaction.Commit();
                }

                // Rückschlüssel Booking.PersonId auf Person.Id
                user.ChangePersonId(oId, person.Id);
                foreach (var order in internalOrders)
                {
                    order.ChangePersonId(oId, person.Id);
                }
                person.SetDbChangeAction(true, (x => DbChangeAction.none));
            }

            // Rückschlüssel Booking.UserAccount.BankAccountId auf UserAccount.BankAccountId
            var internalOrderWithNewBank = internalOrders.FirstOrDefault(o => !o.BankAccount.IsEmpty() && o.BankAccount.DbChangeAction == DbChangeAction.insert);
            if (internalOrderWithNewBank != null)
            {
                var ba = internalOrderWithNewBank.BankAccount;
                var oId = ba.Id;
                var accountHolder = user.GetBankAccountHolder(ba);

                // Persist bank account
                using (var transaction = dbContext.BeginTransaction(DbTransactionScope.Person))
                {
                    SetBankAccount(dbContext, user, ba, accountHolder);
                    transaction.Commit();
                }
                foreach (var order in internalOrders)
                {
                    order.ChangeBankAccountId(oId, ba.Id);
                }
            }

            SetFirma(dbContext, user);
        }

        /// <summary>
        /// Adds a KENNZ_AD marker with GuestUserMarker for the person, but only when that setting
        /// is configured and greater than zero. Both CreateUser and CreatePortalUser call it inside
        /// the person's transaction, so the marker commits together with the person.
        /// </summary>
        public void OnGuestUserCreated(IOrmLiteDbContext dbContext, UserAccount user, Person person)
        {
            // Markierung setzen
            if (ConfigurationManager.Settings.UserAccountOptions.GuestUserMarker != null && ConfigurationManager.Settings.UserAccountOptions.GuestUserMarker.Value > 0)
            {
                var marker = new KENNZ_AD { NR = person.Id.LocalId, TYP = this.PrivoriaEntityTypeCode, nr_int = person.Id.LocalId.ToInt(), KENNZ = ConfigurationManager.Settings.UserAccountOptions.GuestUserMarker.Value };
                dbContext.Connection.Insert(marker);
            }
        }

        #endregion

        #region Suchmethoden

        /// <summary>
        /// Returns null when the GetNotifications template is missing or blank. Otherwise it runs
        /// the template with person_id set to the account's local id and returns each row as a
        /// dictionary.
        /// </summary>
        public List<IDictionary<string, object>> GetUserAccountNotifications(IOrmLiteDbContext dbContext, GlobalId userAccountId)
        {
            var sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "GetNotifications", SqlCommandType.Query);
            if (sqlTemplate != null && !string.IsNullOrWhiteSpace(sqlTemplate.Statement))
            {
                var sqlParams = new { person_id = userAccountId.LocalId.ToInt() };
                var res = dbContext.DynamicQuery(sqlTemplate.Statement, sqlParams, false);
                return res?.ToList();
            }
            return null;
        }

        /// <summary>
        /// Joins course days to bookings on course number, restricted to bookings of this person.
        /// The join yields one row per matching BELEGUNG, and the position index is passed to the
        /// mapping together with the vendor id.
        /// </summary>
        public List<CourseDate> GetUserAccountCourseDates(IOrmLiteDbContext dbContext, GlobalId mainUserAccountId)
        {
            var userId = mainUserAccountId.LocalId.ToInt();
            var q = dbContext.Connection.From<KURSTAGE>().Join<KURSTAGE, BELEGUNG>((t, b) => t.KNR == b.KNR && b.TNR == userId);

            return dbContext.Connection.Select(q).Select((KURSTAGE x, int i) => CourseMapping.ToCourseDate(x, i, State.VendorId)).ToList();
        }

        /// <summary>
        /// Bank duplicates are found in three steps. First, bank rows matching IBAN, account number
        /// or bank code are selected and expired ones dropped. Next, their account holders are
        /// loaded, and then their contacts in batches of 50. Only bank accounts whose holder was
        /// found are returned, each paired with that holder.
        /// </summary>
        public List<BankAccountSearchResult> GetBankAccountCandidates(IOrmLiteDbContext dbContext, UserAccount user, BankAccount account, Person accountHolder)
        {
            log.DebugFormat("Search for existing bank account records for '{0}'", account);

            #region Kontodubletten
            var parameters = ConfigurationManager.SqlTemplates.GetVariables("SearchBank");
            // When ExcludeLoginsFromSearch is switched off, that template variable is set to an
            // empty string, so whatever text it adds to the query drops out when the template is
            // evaluated.
            if (!ConfigurationManager.Settings.SearchOptions.ExcludeLoginsFromSearch)
            {
                parameters["ExcludeLoginsFromSearch"] = string.Empty;
            }

            var bstruct = new
            {
                IBAN = account.Iban.SafeTrim(),
                ACCOUNTNUMBER = account.AccountNumber.SafeTrim(),
                BANKCODE = account.BankCode.SafeTrim()
            };

            var bankTemplate = parameters["SearchBanks"];
            // With "*" the shared SearchBanks template selects whole STAMMBV rows. The later
            // queries set SEARCH_COLUMN to "NR" so that the same fragment can serve as a subselect
            // of ids.
            parameters["SEARCH_COLUMN"] = "*";
            var bankSql = parameters.Eval(bankTemplate.ToString());

            //abgelaufene Konten werden ignoriert
            var ret = dbContext.Connection.Select<STAMMBV>(bankSql, bstruct)
                .Where(x => x.NotExpired())
                .Select(x => ToBankAccount(dbContext, x));
    
            #endregion

            #region Kontoinhaberdubletten
            var command = ConfigurationManager.SqlTemplates.GetQuery("SearchBank", "SearchAccountHolder", SqlCommandType.Query);
            parameters["SEARCH_COLUMN"] = "NR";
            // Builds the column list from the OrmLite model of TEILNEHM, preferring aliases, so
            // that SqlList<TEILNEHM> can map every field of the result.
            parameters["SEARCH_ACCOUNTHOLDER_COLUMN"] = ModelDefinition<TEILNEHM>.Definition.FieldDefinitions.Select(x => string.IsNullOrEmpty(x.Alias) ? x.Name : x.Alias).ConcatStrings(", ");

            var sql = parameters.Eval(command.Statement);
            var personsDic = dbContext.Connection.SqlList<TEILNEHM>(sql, bstruct).Select(t =>
            {
                var p = new Person();
                PopulatePersonWithPrivoriaEntity(dbContext, p, t);
                return p;
            }).ToDictionary(x => x.Id.LocalId);

            var command2 = ConfigurationManager.SqlTemplates.GetQuery("SearchBank", "SearchAccountHolderContactEntries", SqlCommandType.Query);
            parameters["SEARCH_COLUMN"] = "NR";
            // The 50-id batches keep each parameter list bounded. bankSql was evaluated earlier,
            // so reusing the SearchBanks variable for the batch fragment does not affect the bank
            // query.
            foreach (var candBatch in personsDic.Keys.BatchesOf(50))
            {
                var param = dbContext.GetCourseIdsParameterDic(candBatch);
                parameters["SearchBanks"] = param.SqlFragment;
                var contactSql = parameters.Eval(command2.Statement);

                // Contacts are grouped by person number, and each group replaces that holder's
                // ContactInformation. Groups whose key is not a loaded holder are ignored.
                var kvz = dbContext.Connection.SqlList<KOMMUNIKATION>(contactSql, param).GroupBy(x => x.NR);
                foreach (var kommValue in kvz)
                {
                    if (personsDic.ContainsKey(kommValue.Key))
                        personsDic[kommValue.Key].ContactInformation = kommValue.Select(kv => UserAccountMapping.ToCommunicationEntry(kv)).ToList();
                }
            }
            #endregion

            // Drops bank accounts whose holder was not returned by the holder query. Each
            // remaining account is paired with its holder, contacts included.
            return ret.Where(b => personsDic.ContainsKey(b.AccountHolderId.LocalId))
                .Select(b => new BankAccountSearchResult(b, personsDic[b.AccountHolderId.LocalId]))
                .ToList();
        }

        /// <summary>
        /// Vergleich mit der Datenbank: Hinweis auf bereits bestehende Kunden
        /// </summary>
        /// <returns>
        /// Die bestehenden Personen der Datenbank, die als Dubletten in Frage kommen,
        /// mit ihren Kontaktdaten und Beziehungen.
        /// </returns>
        public List<PersonSearchResult> GetPersonCandidates(IOrmLiteDbContext dbContext, SearchPersons person, PersonSearchMode mode = PersonSearchMode.Guest)
        {
            // Branch mode switches all three person templates to their Staff variants; every other
            // mode uses the guest templates.
            log.DebugFormat("Search for existing person records for '{0}'", person);

            var parameters = ConfigurationManager.SqlTemplates.GetVariables("SearchPerson");
            if (!ConfigurationManager.Settings.SearchOptions.ExcludeLoginsFromSearch)
                parameters["ExcludeLoginsFromSearch"] = string.Empty;

            // Trimmed inputs are passed as named SQL parameters; which of them are used is up to
            // the chosen template.
            var pstruct = new
            {
                FIRSTNAME = person.FirstName.SafeTrim(),
                LASTNAME = person.LastName.SafeTrim(),
                POSTALCODE = person.PostalCode.SafeTrim(),
                SEARCHSTRING = person.SearchString.SafeTrim()
            };

            var template_id = mode == PersonSearchMode.Branch ? "StaffSearchPerson" : "SearchPerson";
            var command = ConfigurationManager.SqlTemplates.GetQuery("SearchPerson", template_id, SqlCommandType.Query);

            parameters["SEARCH_COLUMN"] = ModelDefinition<TEILNEHM>.Definition.FieldDefinitions.Select(x => string.IsNullOrEmpty(x.Alias) ? x.Name : x.Alias).ConcatStrings(", ");

            var sql = parameters.Eval(command.Statement);
            var personCandidates = dbContext.Connection.SqlList<TEILNEHM>(sql, pstruct);

            // Each candidate row becomes a Person through the same read mapping as a normal load,
            // keyed by local id. Keys must be unique for ToDictionary.
            var candidateDic = personCandidates.Select(c =>
            {
                var cp = new Person();
                PopulatePersonWithPrivoriaEntity(dbContext, cp, c);
                return new PersonSearchResult { Person = cp };
            }).ToDictionary(c => c.Person.Id.LocalId, c => c);

            var template_id_subselect = mode == PersonSearchMode.Branch ? "StaffSearchPersonContactInformation" : "SearchPersonContactInformation";
            var template_id_subselect_relations = mode == PersonSearchMode.Branch ? "StaffSearchPersonSubselect" : "SearchPersonSubselect";

            var command2 = ConfigurationManager.SqlTemplates.GetQuery("SearchPerson", template_id_subselect, SqlCommandType.Query);
            parameters["SEARCH_COLUMN"] = "NR";

            //teilnehmer mit ebenfalls batchen, auch wenn die wahrscheinlichkeit einer verletzung unwahrscheinlich erscheint
            foreach (var batch in candidateDic.Keys.BatchesOf(50))
            {
                var param = dbContext.GetCourseIdsParameterDic(batch);
                // The batch's id fragment is stored under the variable named after the relations
                // template id (SearchPersonSubselect or StaffSearchPersonSubselect), which is the
                // variable the contact template reads.
                parameters[template_id_subselect_relations] = param.SqlFragment;

                sql = parameters.Eval(command2.Statement);
                var kvz = dbContext.Connection.SqlList<KOMMUNIKATION>(sql, param).GroupBy(x => x.NR);
                foreach (var kommValue in kvz)
                {
                    PersonSearchResult psr;

                    // Contacts replace the candidate's list only when the person number belongs to
                    // a loaded candidate.
                    if (candidateDic.TryGetValue(kommValue.Key, out psr) && psr.Person != null)
                        psr.Person.ContactInformation = kommValue.Select(kv => UserAccountMapping.ToCommunicationEntry(kv)).ToList();
                }

                var q2 = ConfigurationManager.SqlTemplates.GetQuery("SearchPerson", "SearchPersonRelationIds", SqlCommandType.Query);

                // The relation lookup is optional per configuration. A blank statement leaves
                // Relationships unset for every candidate.
                if (!string.IsNullOrWhiteSpace(q2.Statement))
                {
                    parameters["SearchPersonSubselect"] = param.SqlFragment;
                    var rels = parameters.Eval(q2.Statement);
                    // This query always reads the SearchPersonSubselect variable, in both modes.
                    // Relations are grouped by the candidate id they belong to.
                    var relations = dbContext.Connection.SqlList<RelationInfo>(rels, param).GroupBy(x => x.SearchCandidateId);

                    foreach (var relationshipValue in relations)
                    {
                        PersonSearchResult psr;
                        if (candidateDic.TryGetValue(relationshipValue.Key, out psr) && psr.Person != null)
                            psr.Relationships = relationshipValue.Select(x => x.OtherPersonId).ToHashSet(StringComparer.OrdinalIgnoreCase);
                    }
                }
            }

            return candidateDic.Values.ToList();
        }

        public UserAccount GetUserAccountById(IOrmLiteDbContext dbContext, GlobalId userAccountId, string requiresLogin = null)
        {
            return base.GetAccountById(dbContext, userAccountId, requiresLogin);
        }

        public Person GetPersonById(IOrmLiteDbContext dbContext, GlobalId personId)
        {
            // Calls the base overload with a person-type GlobalId of the current vendor as the
            // third argument.
            return GetPersonById(dbContext, personId, new GlobalId(State.VendorId, GlobalId.PersonType, string.Empty));
        }

        /// <summary>
        /// Runs after a person is read. The optional GetDynamicData template fills DynamicData with
        /// its first row, or null when there is none. The optional AdditionalDiscounts template
        /// adds user-specific discounts.
        /// </summary>
        public override void OnPersonRead(IOrmLiteDbContext dbContext, Person person)
        {
            var sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "GetDynamicData", SqlCommandType.Query);
            if (sqlTemplate != null && !string.IsNullOrWhiteSpace(sqlTemplate.Statement))
            {
                var sqlParams = new { person_id = person.Id.LocalId.ToInt() };
                person.DynamicData = dbContext.DynamicQuery(sqlTemplate.Statement, sqlParams, false).FirstOrDefault();
            }

            sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "AdditionalDiscounts", SqlCommandType.Query);
            if (sqlTemplate != null && !string.IsNullOrWhiteSpace(sqlTemplate.Statement))
            {
                try
                {
                    var sqlParams = new { person_id = person.Id.LocalId.ToInt() };
                    var discounts = dbContext.Connection.SqlList<UserDiscount>(sqlTemplate.Statement, sqlParams);
                    // Discounts is replaced only when at least one row comes back. Ids that the
                    // discount repository cannot resolve are skipped with a warning.
                    if (discounts.NotNullOrEmpty())
                    {
                        person.Discounts = new List<DiscountDetails>();
                        foreach (var userDiscount in discounts)
                        {
                            if (DiscountDetailsRepository.TryGetDiscountByNameOrId(dbContext, userDiscount.DiscountId, out var discount))
                                person.Discounts.Add(discount);
                            else
                                log.Warn("DiscountDetailsRepository could not find user specific discount '" + userDiscount.DiscountId + "'. => Skip!");
                        }
                    }
                }

                catch (Exception err)
                {
                    // Errors from the discount query or lookup are logged and swallowed, so that
                    // reading the person still succeeds without the extra discounts.
                    log.Error("Could not load user specific discounts", err);
                }
            }
        }

        #endregion

        #region Profile

        /// <summary>
        /// A stored URL wins over stored image data. Stored bytes that are ASCII text of valid
        /// Base64 are returned as is, and any other bytes are Base64-encoded.
        /// SetUserAccountProfileImage stores Base64 text, so its images come back without being
        /// encoded twice.
        /// </summary>
        public GetUserAccountProfileImageResponse GetUserAccountProfileImage(IOrmLiteDbContext dbContext, GlobalId userAccountId)
        {
            var ret = new GetUserAccountProfileImageResponse();

            var image = dbContext.Connection.Single<FOTO>(f => f.TYP == "T" && f.NR == userAccountId.ToInt());
            if (image != null)
            {
                ret.ImageDescription = image.UNTERTITEL6;

                if (!string.IsNullOrEmpty(image.BEZUGSQUELLE6))
                {
                    ret.ImageUrl = image.BEZUGSQUELLE6;
                }
                else if (image.GRAFIK6 != null && image.GRAFIK6.Length > 0)
                {
                    try
                    {
                        var str = System.Text.Encoding.ASCII.GetString(image.GRAFIK6);
                        // Used only as a check: FromBase64String throws when the text is not valid
                        // Base64, which sends control to the catch that encodes the raw bytes.
                        Convert.FromBase64String(str);
                        ret.ImageData = str;
                    }
                    catch
                    {
                        ret.ImageData = Convert.ToBase64String(image.GRAFIK6);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The GetInvoiceData template is required and throws BadConfigException when blank. The
        /// registration id is substituted into the statement text by Eval instead of being passed
        /// as a parameter. The resulting path must exist, or FileNotFoundException is thrown.
        /// </summary>
        public DocumentFile GetInvoiceDocument(IOrmLiteDbContext db, int internalRegistrationId)
        {
            var sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "GetInvoiceData", SqlCommandType.Query);
            if (string.IsNullOrWhiteSpace(sqlTemplate.Statement)) throw new BadConfigException("SQL template GetInvoiceData not configured.");

            var vars = new Dictionary<string, object>
            {
                {"InternalRegristrationId", internalRegistrationId},
            };
            var invoiceDataSql = vars.Eval(sqlTemplate.Statement);
            var invoiceData = db.Connection.Single<InvoiceData>(invoiceDataSql, (object)null);

            var fi = new FileInfo(Path.Combine(invoiceData.DocPath,invoiceData.DocFileName));
            if (!fi.Exists) throw new FileNotFoundException($"Datei kann nicht gefunden werden. '{fi.FullName}'");

            // SizeKb uses integer division, so 1500 bytes gives 1. Filetype is the extension
            // upper-cased without its dot, so "a.pdf" gives "PDF". The whole file is returned
            // Base64-encoded.
            return new DocumentFile
            {
                SizeKb = fi.Length / 1024,
                Data = Convert.ToBase64String(File.ReadAllBytes(fi.FullName)),
                Filename = fi.Name,
                Name = fi.Name,
                Filetype = Path.GetExtension(fi.Name).ToUpper().Substring(1)
            };
        }


    /// <summary>
    /// When there is no FOTO row and the request has neither ImageData64 nor ImageUrl, nothing is
    /// written. Otherwise a new row is created with creation date and user, and every image field
    /// is overwritten with the request values, including null ones.
    /// </summary>
    public void SetUserAccountProfileImage(IOrmLiteDbContext dbContext, SetUserAccountProfileImage request)
        {
            var entity = dbContext.Connection.Single<FOTO>(f => f.TYP == "T" && f.NR == request.UserAccountId.ToInt());
            if (entity == null)
            {
                if (string.IsNullOrEmpty(request.ImageData64) && string.IsNullOrEmpty(request.ImageUrl))
                {
                    return;
                }
                else
                {
                    entity = new FOTO { TYP = "T", NR = request.UserAccountId.ToInt(), ERFASSTAM6 = DateTime.Today, ERFASSTVON6 = ConfigurationManager.Settings.TargetSystemOptions.UserId };
                }
            }
            entity.BEARBDATUM6 = DateTime.Today;
            entity.BEARBEITER6 = ConfigurationManager.Settings.TargetSystemOptions.UserId;
            entity.UNTERTITEL6 = request.ImageDescription;
            // The image bytes are stored as the ASCII bytes of their Base64 text, which is the
            // form GetUserAccountProfileImage recognizes and returns directly.
            entity.GRAFIK6 = request.ImageData == null ? null : System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(request.ImageData));
            entity.BEZUGSQUELLE6 = request.ImageUrl;
            entity.BRSTATUS6 = request.ImageData.IsNullOrEmpty() ? "D" : "S";

            dbContext.Connection.Save(entity);
        }

        #endregion

        #region Set user and accounts
        public UserAccount SetUserAccount(IOrmLiteDbContext dbContext, UserAccount userAccount, SetAccountOptions options)
        {
            return base.SetAccount(dbContext, userAccount, options);
        }

        protected override bool CanHandleBillingRecipient
        {
            get { return true; }
        }

        /// <summary>Adds, updates or remove billing recipients.</summary>
        /// <remarks>at the moment CYVIVAN Connect supports only one billing recipient</remarks>
        public override void SetBillingRecipient(IOrmLiteDbContext dbContext, UserAccount userAccount, BillingRecipient recipient, bool clearEmpty, bool save, object context = null)
        {
            //anmelder does not have to be stored as billing recipient, it is stored as rchg person in teilnehm
            if (userAccount.Id == recipient.PersonId) return;

            // Insert creates a BEZIEHUNG row linking the recipient (NR1) to the account holder
            // (NR2) with the configured billing relation id. The incoming Id is kept as
            // ExternalId, and Id becomes the new row id. Update changes only the sort order in
            // PRIO2 and marks the recipient updated even when the row is missing. Delete runs only
            // for ids above 0, and otherwise the action stays delete.
            switch (recipient.DbChangeAction)
            {
                case DbChangeAction.insert:
                    var newBillingRecipient = new BEZIEHUNG
                    {
                        TYP1 = this.PrivoriaEntityTypeCode, //sponsor
                        NR1 = recipient.PersonId.LocalId.ToInt(), //sponsor nr

                        TYP2 = this.PrivoriaEntityTypeCode, //anmelder typ
                        NR2 = userAccount.Id.LocalId.ToInt(), //anmelder nr

                        BEZID = GlobalInfos.BillingRelationId, //Beziehungs-Id Rechnungsempfänger
                        GUELTIG_VON = Constants.MINDATE,
                        GUELTIG_BIS = Constants.MINDATE,
                        BEMERKUNG = UserAccountMapping.Truncate("Verknüpfung durch cyvivan.Connect.", 255, false),

                        PRIO1 = 0, //das sind ja nur Strukturnummer
                        PRIO2 = recipient.SortIndex, //reihenfolge
                        vorschlag = "F" //ist keine Anmeldung generiert
                    };

                    //extern id merken für ack
                    if (!recipient.Id.IsNullOrEmpty()) recipient.ExternalId = recipient.Id;

                    recipient.Id = dbContext.Connection.Insert(newBillingRecipient, true).ToString();
                    recipient.DbChangeAction = DbChangeAction.inserted;
                    break;

                case DbChangeAction.update:
                    var modelen = dbContext.Connection.SingleById<BEZIEHUNG>(recipient.Id);
                    if (modelen != null)
                    {
                        modelen.PRIO2 = recipient.SortIndex;//reihenfolge
                        dbContext.Connection.Update(modelen);
                    }
                    recipient.DbChangeAction = DbChangeAction.updated;
                    break;

                case DbChangeAction.delete:
                    if (recipient.Id.ToInt() > 0) //Es werden keine "erzwungenen" Löschungen mit 0 unterstützt
                    {
                        dbContext.Connection.DeleteById<BEZIEHUNG>(recipient.Id);
                        recipient.DbChangeAction = DbChangeAction.deleted;
                    }
                    break;
            }

            //Adresse in TEILNEHM (für Rechnungen) setzen
            if (ConfigurationManager.Settings.BookingOptions.OverwriteMainBillingRecipient)
            {
                // The TEILNEHM row can be handed in through context, in which case it is not
                // loaded again and an unsaved change stays on the caller's object.
                var anmelder = (context as TEILNEHM) ?? dbContext.Connection.SingleById<TEILNEHM>(userAccount.Id.LocalId);
                if (userAccount.BillingRecipients.NotNullOrEmpty() && userAccount.BillingRecipients.Any(x => x.Id != userAccount.Id.LocalId && !x.IsDeleted()))
                {
                    // The address is written only when this recipient is the first one by
                    // SortIndex whose Id is not the account id. For example, with A at SortIndex 2
                    // and B at SortIndex 1, B's address goes into TEILNEHM, and the call for A
                    // changes nothing.
                    var otherRec = userAccount.BillingRecipients.OrderBy(x => x.SortIndex).First(x => x.Id != userAccount.Id.LocalId).PersonId;
                    if (otherRec == recipient.PersonId)
                    {
                        var rechPersonInfo = userAccount.GetPerson(otherRec);
                        anmelder.rchg_adr_nr = rechPersonInfo.Id.LocalId.ToInt();
                        // The name line, the street line and the postal code/city line are each
                        // truncated to 35 characters; the remaining address lines are cleared.
                        anmelder.RCHG_ADR_1 = UserAccountMapping.Truncate(rechPersonInfo.ToBillingRecipientString(), 35, false);
                        anmelder.RCHG_ADR_2 = string.Empty;
                        anmelder.RCHG_ADR_3 = string.Empty;
                        anmelder.RCHG_ADR_4 = string.Empty;
                        anmelder.RCHG_ADR_5 = UserAccountMapping.Truncate($"{rechPersonInfo.Street} {rechPersonInfo.StreetNumber}", 35, false);
                        anmelder.RCHG_ADR_6 = UserAccountMapping.Truncate($"{rechPersonInfo.PostalCode} {rechPersonInfo.City}", 35, false);
                        anmelder.RCHG_ADR_7 = string.Empty;
                        if (save)
                            dbContext.Connection.Save(anmelder);
                    }
                }
                else
                {
                    // With no other active recipient, the billing address is cleared only when
                    // clearEmpty is set, and it is written only when save is set.
                    if (clearEmpty)
                    {
                        anmelder.rchg_adr_nr = null;
                        anmelder.RCHG_ADR_1 = string.Empty;
                        anmelder.RCHG_ADR_2 = string.Empty;
                        anmelder.RCHG_ADR_3 = string.Empty;
                        anmelder.RCHG_ADR_4 = string.Empty;
                        anmelder.RCHG_ADR_5 = string.Empty;
                        anmelder.RCHG_ADR_6 = string.Empty;
                        anmelder.RCHG_ADR_7 = string.Empty;
                        if (save)
                            dbContext.Connection.Save(anmelder);
                    }
                }
            }
        }
        #endregion

        #region UserAccount-bezogene Funktionen


        #region Newsletter, Agreements

        /// <summary>
        /// Only DynamicData keys without ":" are passed to the SetDynamicData statement. Both
        /// SetDynamicData and DynamicDataParamsList must be configured. Every name in that comma
        /// list that has no value is sent as null. For example, data {a:1, "x:y":2} with list "a,
        /// b" yields a=1 and b=null, plus person_id.
        /// </summary>
        protected override void OnPersonWrite(IOrmLiteDbContext dbContext, UserAccount user, Person person, SetAccountOptions options = null)
        {
            if (!person.DynamicData.IsNullOrEmpty() && person.DynamicData.Any(dynData => !dynData.Key.Contains(":")))
            {
                var sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "SetDynamicData", SqlCommandType.Query);
                var sqlTemplateParams = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "DynamicDataParamsList", SqlCommandType.Query);
                if (sqlTemplate != null && !sqlTemplate.Statement.IsNullOrEmpty() && sqlTemplateParams != null && !sqlTemplateParams.Statement.IsNullOrEmpty())
                {
                    // Case-insensitive keys, so names that differ only in case collide, and the
                    // later value wins.
                    var sqlParams = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (var dynData in person.DynamicData.Where(dynData => !dynData.Key.Contains(":")))
                    {
                        sqlParams[dynData.Key] = dynData.Value;
                    }
                    //Sicherstellen, dass alle Parameter in Liste vorhanden sind.
                    foreach (var dynamicKeyName in sqlTemplateParams.Statement.Split(',').Select(x => x.Trim()))
                    {
                        if (!sqlParams.ContainsKey(dynamicKeyName))
                        {
                            sqlParams[dynamicKeyName] = null;
                        }
                    }
                    // Set last, so it overrides any DynamicData entry with the same name.
                    sqlParams["person_id"] = person.Id.LocalId.ToInt();

                    dbContext.Connection.ExecuteNonQuery(sqlTemplate.Statement, sqlParams);
                }
            }
        }

        #region Mapping

        /// <summary>
        /// Expects "&lt;Id&gt;.pdf" in the Attachments temp directory. It inserts a DAT_DOC row,
        /// builds the archive path from the current time and the new document id (for id 42,
        /// "&lt;date&gt;_&lt;time&gt;_42.pdf"), links the path in emailanhang and moves the file
        /// last. The rows are therefore written before the file is moved.
        /// </summary>
        public void PersistAttachment(IOrmLiteDbContext dbContext, AttachmentInfo attachment)
        {
            var tempDir = new DirectoryInfo(Path.Combine(PathHelper.CyvivanConnect_TempDir, "Attachments"));
            var file = new FileInfo(Path.Combine(tempDir.FullName, attachment.Id + ".pdf"));
            if (!file.Exists) throw new FileNotFoundException(attachment.Id + ".pdf coult not be found!");

            var info = "Angelegt durch cyvivan.Connect\r\nUrsprünglicher Dateiname: " + attachment.FileName
                + (string.IsNullOrEmpty(attachment.Note) ? "" : "\r\nNotiz:\r\n" + attachment.Note)
                + (string.IsNullOrEmpty(attachment.OcrText) ? "" : "\r\nOCR Text:\r\n " + attachment.OcrText);

            var doc = new DAT_DOC
            {
                Knr = attachment.CourseId.LocalId,
                Nr = attachment.PersonId.LocalId,
                Typ = "E_T",
                Beschreibung = attachment.Purpose ?? "",
                INFO = info,
                TypTxt = "eMail",
                ERFASSTAM = DateTime.Now,
                angebotsid = -1,
                ansprechid = -1
            };
            var docId = dbContext.Connection.Insert(doc, true);

            attachment.FullPath = PathProvider.GetPath(string.Format("{0:yyyyMMdd_HHmm_}{1}.pdf", DateTime.Now, docId), PathStrategy.None, "Attachment",
                new[] { StringHelper.WithDefault(ConfigurationManager.Settings.BookingOptions.AttachmentDirectory, "AttachmentsArchive") });

            // Insert with selectIdentity returns a long; the attachment row stores it as an int.
            var anhang = new emailanhang { FilePath = attachment.FullPath, EmailId = (int)docId };
            dbContext.Connection.Insert(anhang);

            file.MoveTo(attachment.FullPath);
        }

        /// <summary>
        /// Runs after the base mapping and writes only the columns handled here. Place and country
        /// of birth are written only when given, so they are never cleared. The barred flag is
        /// written as "W", "N" or "" only when BarredByTeilKz is off, because with it on the read
        /// side takes the flag from KZ_TEXT.
        /// </summary>
        protected override void PopulatePrivoriaEntityWithPerson(TEILNEHM teiln, Person person, SetAccountOptions options = null)
        {
            base.PopulatePrivoriaEntityWithPerson(teiln, person, options);

            teiln.BUNDESLAND = UserAccountMapping.Truncate(person.State, 25, false);
            MapDateOfBirth2Privoria(teiln, person.DateOfBirth, options?.AllowDeleteOfDateOfBirth);

            // Survey consent goes into KRIT1 as "ja"/"nein", but only under the PrivoriaTnKrit1
            // mapping and only when it is not None. This matches what
            // PopulatePersonWithPrivoriaEntity and SaveSurvey use.
            if (person.Survey != SurveyEnum.None && ConfigurationManager.Settings.UserAccountOptions.SurveyPermissionMapping == SurveyPermissionMapping.PrivoriaTnKrit1)
                teiln.KRIT1 = person.Survey == SurveyEnum.Allowed ? "ja" : "nein";

            if (!ConfigurationManager.Settings.BookingOptions.BarredByTeilKz)
                teiln.anm_sperre = person.Barred.HasValue ? (person.Barred.Value ? "W" : "N") : "";

            // The debtor number is stored only when that option is on and the value parses to a
            // positive number.
            if (ConfigurationManager.Settings.BookingOptions.StoreDebtorNumberInPerson && StringHelper.ToLong(person.DebtorNumber) > 0)
                teiln.PERS_NR = person.DebtorNumber;

            teiln.KZ_TEXT = UserAccountMapping.Truncate(person.BarredDueTo, 60, false);
            teiln.FIRMA_TEL = UserAccountMapping.Truncate(person.GetContactValue(x => x.Type == ContactEntryType.phone && x.Label == "Dienstlich", 1), 35, false);
            teiln.sprache = UserAccountMapping.Truncate(person.Language, 50, false);
            teiln.STAATSANG = UserAccountMapping.Truncate(person.Nationality, 50, false);

            if (!person.PlaceOfBirth.IsNullOrEmpty()) teiln.GEBURTSORT = person.PlaceOfBirth;
            if (!person.CountryOfBirth.IsNullOrEmpty()) teiln.GEBURTSLAND = person.CountryOfBirth;
            if (!person.NativeLanguage.IsNullOrEmpty() && ConfigurationManager.Settings.UserAccountOptions.NativeLanguageMapping == NativeLanguageMapping.PrivoriaMfMutterspr)
                teiln.MF_MUTTERSPR = person.NativeLanguage;

            // Discount columns are filled when the person has a discount, or when options allow
            // deleting discount details, so that an absent discount can clear them.
            if (person.HasDiscount() || options?.AllowDeleteOfDiscountDetails == true)
                UserAccountMapping.PopulateWithDiscount(teiln, person.DefaultDiscountDetail, ConfigurationManager.Settings.BookingOptions.FallbackDiscountMonths);
        }

        private void MapDateOfBirth2Privoria(TEILNEHM teiln, DateTime? dateOfBirth, bool? canDelete = null)
        {
            // Only dates after Constants.MINDATE count as real. MINDATE is the stored "no date"
            // value, and the read side in PopulatePersonWithPrivoriaEntity treats it the same way.
            if (dateOfBirth.HasValue && dateOfBirth.Value > Constants.MINDATE)
            {
                // Rounds to a local date. With SaveOnlyYear off, an existing GEBDAT is kept when
                // ContainsOnlySameYear holds for it and the new value; otherwise it is replaced.
                // The age group (1 character) and the birth year (4 characters) are always
                // recomputed.
                var localDate = DateTimeExtensions.RoundToLocalDate(dateOfBirth);
                if (!ConfigurationManager.Settings.UserAccountOptions.SaveOnlyYear)
                {
                    //Ein vorhandenes Datum desselben Jahres bleibt erhalten
                    if (!DateTimeExtensions.HasRealValue(teiln.GEBDAT) || !DateTimeExtensions.ContainsOnlySameYear(teiln.GEBDAT.Value, dateOfBirth.Value))
                        teiln.GEBDAT = localDate;
                }
                var age = UserAccountMapping.GetAge(localDate.Value);
                teiln.ALTERSKL = UserAccountMapping.Truncate(GlobalInfos.GetAgeGroup(age), 1, false);
                teiln.GEBJAHR = UserAccountMapping.Truncate(localDate.Value.Year.ToString(), 4, false);
                return;
            }

            // Without a real date, the stored value is reset to MINDATE with empty age group and
            // year, but only when nothing real is stored or deleting is allowed. CreateEntity
            // passes true, so a new row always starts from the reset state.
            if (!DateTimeExtensions.HasRealValue(teiln.GEBDAT) || canDelete.GetValueOrDefault())
            {
                teiln.GEBDAT = Constants.MINDATE;
                teiln.ALTERSKL = string.Empty;
                teiln.GEBJAHR = string.Empty;
            }
        }

        /// <summary>
        /// The read side of PopulatePrivoriaEntityWithPerson. The barred flag comes from KZ_TEXT
        /// when BarredByTeilKz is on, and from anm_sperre otherwise.
        /// </summary>
        protected override void PopulatePersonWithPrivoriaEntity(IOrmLiteDbContext dbContext, Person person, TEILNEHM teiln)
        {
            base.PopulatePersonWithPrivoriaEntity(dbContext, person, teiln);

            person.Language = teiln.sprache;
            person.Nationality = teiln.STAATSANG;

            if (ConfigurationManager.Settings.BookingOptions.BarredByTeilKz)
                person.Barred = !StringHelper.IsNullOrEmptyAfterTrim(teiln.KZ_TEXT);
            else
                person.Barred = StringHelper.ToBoolean(teiln.anm_sperre);

            if (ConfigurationManager.Settings.BookingOptions.StoreDebtorNumberInPerson && StringHelper.ToLong(teiln.PERS_NR) > 0)
                person.DebtorNumber = teiln.PERS_NR;

            person.BarredDueTo = teiln.KZ_TEXT;
            person.State = teiln.BUNDESLAND;
            person.CountryOfBirth = teiln.GEBURTSLAND;
            person.PlaceOfBirth = teiln.GEBURTSORT;

            if (ConfigurationManager.Settings.UserAccountOptions.NativeLanguageMapping == NativeLanguageMapping.PrivoriaMfMutterspr)
                person.NativeLanguage = teiln.MF_MUTTERSPR;

            //Geburtsdatum
            if (ConfigurationManager.Settings.UserAccountOptions.SaveOnlyYear)
            {
                // With SaveOnlyYear only the year is read back, as January 1st. For example, a
                // birth date of 1985-06-12 stored year-only reads back as 1985-01-01. Years of
                // 1900 or earlier and unparsable values leave DateOfBirth unchanged.
                if (!string.IsNullOrWhiteSpace(teiln.GEBJAHR) && int.TryParse(teiln.GEBJAHR, out var year) && year > 1900)
                    person.DateOfBirth = new DateTime(year, 1, 1);
            }
            else if (teiln.GEBDAT.HasValue && teiln.GEBDAT.Value != Constants.MINDATE)
            {
                person.DateOfBirth = teiln.GEBDAT.Value;
            }

            //Umfrage
            if (!teiln.KRIT1.IsNullOrEmpty() && ConfigurationManager.Settings.UserAccountOptions.SurveyPermissionMapping == SurveyPermissionMapping.PrivoriaTnKrit1)
                person.Survey = teiln.KRIT1.EqualsIgnoreCase("ja") ? SurveyEnum.Allowed : SurveyEnum.NotAllowed;
            else
                person.Survey = SurveyEnum.None;

            //Ermäßigung
            if (DiscountDetailsRepository.TryGetDiscountByNameOrId(dbContext, teiln.ERM_GRUND?.ToString(), out var discount))
            {
                var expiresAt = DateTimeExtensions.NullIf(teiln.ERM_ENDE, Constants.MINDATE);
                discount.ExpiresAt = expiresAt.HasValue ? DateTimeExtensions.IncludeDay(expiresAt.Value) : (DateTime?)null;
                if (teiln.ERM_ENDE?.Date == Constants.PENDING_DISCOUNT_EXPIRY)
                    discount.PendingReview = true;
                person.DefaultDiscountDetail = discount;
            }
        }

        /// <summary>
        /// After a bank sync, copies the bank row's ls_bis into the person's LAST_ERTEILT.
        /// </summary>
        protected override void syncBankToEntityPost(TEILNEHM personEntity, STAMMBV bankEntity)
        {
            personEntity.LAST_ERTEILT = bankEntity.ls_bis;
        }

        /// <summary>
        /// Always builds through the base without saving, then applies the birth-date mapping with
        /// deletion allowed and sets the internal note (the configured NewPersonInternalNote, or a
        /// default text). The row is inserted here only when save is true; CreateAndPopulatePerson
        /// passes false and saves it itself.
        /// </summary>
        protected override TEILNEHM CreateEntity(IOrmLiteDbContext dbContext, bool save, Person person)
        {
            var teiln = base.CreateEntity(dbContext, false, person);
            MapDateOfBirth2Privoria(teiln, person.DateOfBirth, true);
            teiln.INFO_INTERN = ConfigurationManager.Settings.BookingOptions.NewPersonInternalNote.IsNullOrEmpty()
                ? "Im Internet angelegt."
                : ConfigurationManager.Settings.BookingOptions.NewPersonInternalNote;

            if (save)
                dbContext.Connection.Insert(teiln);

            return teiln;
        }

        /// <summary>
        /// Creates one KOMMUNIKATION row per HLKOMMUNIKATION template with Vorschlag "J", leaving
        /// out "Web-Login". Ids are reserved as one range up front. Each row gets Sort i+1, so
        /// three templates give Sort 1 to 3. With no templates, no id is reserved and the list is
        /// empty.
        /// </summary>
        public static List<ContactEntry> CreateDefaultContactEntries(IOrmLiteDbContext dbContext, TEILNEHM teiln)
        {
            var defContact = new List<ContactEntry>();
            var defContactTypes = dbContext.Connection.Select<HLKOMMUNIKATION>(x => x.Vorschlag == "J" && x.Bezeichner != "Web-Login");
            if (defContactTypes.NotNullOrEmpty())
            {
                var idcollection = dbContext.GetNextIdRange<KOMMUNIKATION>(defContactTypes.Count);
                for (int i = 0; i < defContactTypes.Count; i++)
                {
                    var kontakt = new KOMMUNIKATION
                    {
                        ID = idcollection[i],
                        NR = teiln.NR.ToString(),
                        Typ = "T",
                        Bezeichner = UserAccountMapping.Truncate(defContactTypes[i].Bezeichner, 40, false),
                        Art = defContactTypes[i].Art,
                        Druck = defContactTypes[i].Druck,
                        Export = string.Empty,
                        Sort = i + 1,
                        wert_ziffern = string.Empty,
                        Wert = string.Empty
                    };
                    // The value comes from the TEILNEHM display field that matches the Art. For
                    // Art "T", "F" and "M" the digits are also extracted into wert_ziffern; any
                    // other Art keeps an empty value.
                    if (defContactTypes[i].Art == "E") kontakt.Wert = teiln.EMAIL_ANZEIGE;
                    else if (defContactTypes[i].Art == "T")
                    {
                        kontakt.Wert = teiln.TEL_ANZEIGE;
                        kontakt.wert_ziffern = UserAccountMapping.Truncate(StringHelper.ExtractNumbers(kontakt.Wert), 100, false);
                    }
                    else if (defContactTypes[i].Art == "F")
                    {
                        kontakt.Wert = teiln.FAX_ANZEIGE;
                        kontakt.wert_ziffern = UserAccountMapping.Truncate(StringHelper.ExtractNumbers(kontakt.Wert), 100, false);
                    }
                    else if (defContactTypes[i].Art == "M")
                    {
                        kontakt.Wert = teiln.MOBIL_ANZEIGE;
                        kontakt.wert_ziffern = UserAccountMapping.Truncate(StringHelper.ExtractNumbers(kontakt.Wert), 100, false);
                    }
                    kontakt.Wert = UserAccountMapping.Truncate(kontakt.Wert, 100, false);
                    dbContext.Connection.Insert(kontakt);

                    var contact = UserAccountMapping.ToCommunicationEntry(kontakt);
                    // Each row is inserted right away, so the returned entries are flagged
                    // inserted and are not written again by the merge in CreateAndPopulatePerson.
                    contact.DbChangeAction = DbChangeAction.inserted;
                    defContact.Add(contact);
                }
            }
            return defContact;
        }

        /// <summary>
        /// Reuses the person's first login row with a blank login if one exists. A new Web-Login
        /// KOMMUNIKATION entry is always inserted, with Sort contactsCount+1. The login row is then
        /// the reused one, else one already pointing at the new entry, else a new row. It receives
        /// hash, salt, verification flag and the entry id, and Save inserts or updates it.
        /// </summary>
        private WEB_WBLOGINS createWebUser(IOrmLiteDbContext dbContext, string userName, int tnr, string password, bool mustVerify, int contactsCount)
        {
            //Vorhandenen leeren Login des Teilnehmers wiederverwenden
            var emptyLogin = dbContext.Connection.Select<WEB_WBLOGINS>(x => x.tnr == tnr).Where(x => string.IsNullOrWhiteSpace(x.login)).FirstOrDefault();
            if (emptyLogin != null)
            {
                emptyLogin.login = userName;
                emptyLogin.tnr = tnr;
                dbContext.Connection.Update(emptyLogin);
            }

            //Web-Login als Kommunikationseintrag anlegen
            var komm = new KOMMUNIKATION
            {
                ID = dbContext.GetNextId<KOMMUNIKATION>(),
                NR = tnr.ToString(),
                Typ = "T",
                Bezeichner = "Web-Login",
                Art = UserAccountMapping.ToWebLoginArt(userName),
                Druck = "",
                Export = string.Empty,
                Sort = contactsCount + 1,
                wert_ziffern = string.Empty,
                Wert = UserAccountMapping.Truncate(userName, 100, false)
            };
            dbContext.Connection.Insert(komm);

            var webUser = emptyLogin ?? dbContext.Connection.Single<WEB_WBLOGINS>(x => x.item_komm_id == komm.ID);
            if (webUser == null)
            {
                webUser = new WEB_WBLOGINS { login = userName, tnr = tnr, item_komm_id = komm.ID };
            }

            HashProvider.GetHashAndSaltString(password, out var hash, out var salt);
            webUser.password = hash;
            webUser.salt = salt;
            // When verification is required, the mail flag starts as false; otherwise it stays
            // null.
            webUser.item_verifiedMail = mustVerify ? false : (bool?)null;
            webUser.item_komm_id = komm.ID;

            dbContext.Connection.Save(webUser);
            return webUser;
        }

        #endregion

        /// <summary>
        /// Loads TEILNEHM2 by local id, or creates it when missing. Consent sets the signed user,
        /// time and channel, and revocation sets the revoked ones. The fields of the other kind are
        /// kept, and GetAgreements decides by comparing the two dates.
        /// </summary>
        protected void SavePrivacyPolicy(IOrmLiteDbContext dbContext, GlobalId personId, bool value)
        {
            //Teilnehmer2 persistieren
            var teiln2 = dbContext.Connection.SingleById<TEILNEHM2>(personId.LocalId);
            bool isNew = false;
            if (teiln2 == null)
            {
                isNew = true;
                teiln2 = new TEILNEHM2() { NR = personId.ToInt() };
            }

            if (value)
            {
                teiln2.DSE_UNTERSCHRIEBEN_BEARBEITER = ConfigurationManager.Settings.TargetSystemOptions.UserId;
                teiln2.DSE_UNTERSCHRIEBEN_DATUM = DateTime.Now;
                teiln2.DSE_UNTERSCHRIEBEN_WEG = "I";
            }
            else
            {
                teiln2.DSE_WIDERRUFEN_BEARBEITER = ConfigurationManager.Settings.TargetSystemOptions.UserId;
                teiln2.DSE_WIDERRUFEN_DATUM = DateTime.Now; ;
                teiln2.DSE_WIDERRUFEN_WEG = "I";
            }

            if (isNew) dbContext.Connection.Insert(teiln2);
            else dbContext.Connection.Update(teiln2);
        }

        protected void SaveNewsletter(IOrmLiteDbContext dbContext, TEILNEHM teiln, string value)
        {
            if (teiln != null)
            {
                // Writes only on a real change between consent ("J" or "K") and refusal ("N"),
                // case-insensitively. For example, stored "K" and new "J" changes nothing, while
                // stored "J" and new "N" updates the row and writes a protocol entry with the old
                // value. Other values are never stored.
                if ((value.SafeToUpper().IsIn("J", "K") && !teiln.Newsl_Erlaubt.SafeToUpper().IsIn("J", "K"))
                 || (value.SafeToUpper() == "N" && teiln.Newsl_Erlaubt.SafeToUpper() != "N"))
                {
                    var oldNews = teiln.Newsl_Erlaubt;
                    teiln.Newsl_Erlaubt = value;
                    teiln.Newsl_Bemerk = "Aktualisierung durch Buchung oder Benutzer";
                    teiln.Newsl_Erlart = "I"; //Internet
                    teiln.Newsl_AnlBearb = ConfigurationManager.Settings.TargetSystemOptions.UserId;
                    teiln.Newsl_AnlDatum = DateTime.Now;

                    dbContext.Connection.Update(teiln);

                    dbContext.AddProtocol(teiln.NR, "TEILNEHM", "Newsl_Erlaubt".ToUpper(), oldNews, value, "Aktualisierung über cyvivan.Connect", "Newsletter Erlaubnis");
                }

                //optional teillog anzeigen!
                var sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "SetNewsletter", SqlCommandType.Query);
                // The optional SetNewsletter template runs whenever the person row exists, even
                // when nothing changed above. dses is "W" for "J"/"K" and "F" otherwise.
                if (sqlTemplate != null && !sqlTemplate.Statement.IsNullOrEmptyAfterTrim())
                {
                    var sqlParams = new { teilNr = teiln.NR, dses = value.SafeToUpper().IsIn("J", "K") ? "W" : "F", lula = "via Benutzerprofil/Buchung" };
                    dbContext.Connection.ExecuteNonQuery(sqlTemplate.Statement, sqlParams);
                }
            }
        }

        /// <summary>
        /// Acts only when no permission is stored yet and the person has contact entries. AllMails
        /// and AnyMail grant it when any email entry exists, and SocialName only for an email
        /// flagged PromotionalUse. Those strategies return true even when nothing was granted;
        /// others return false.
        /// </summary>
        private bool PopulateNewsletter(TEILNEHM teiln, Person person)
        {
            if (teiln.Newsl_Erlaubt.IsNullOrEmpty() && !person.ContactInformation.IsNullOrEmpty())
            {
                switch (ConfigurationManager.Settings.UserAccountOptions.PromotionalUseStrategy)
                {
                    case PromotionalUseStrategy.AllMails:
                    case PromotionalUseStrategy.AnyMail:
                        //Die Newsletter-Erlaubnis wird erteilt, sobald eine E-Mail-Adresse vorhanden ist.
                        if (person.ContactInformation.Any(e => e.Type == ContactEntryType.email))
                        {
                            teiln.Newsl_Erlaubt = "J";
                            teiln.Newsl_Bemerk = "Erteilt während Internetanmeldung";
                            teiln.Newsl_Erlart = "I"; //Internet
                            teiln.Newsl_AnlBearb = ConfigurationManager.Settings.TargetSystemOptions.UserId;
                            teiln.Newsl_AnlDatum = DateTime.Now;
                        }

                        return true;
                    case PromotionalUseStrategy.SocialName:
                        //The newsletter authorization(poe) is taken from the promotional use flag of an email address.
                        if (person.ContactInformation.Any(e => e.Type == ContactEntryType.email && e.PromotionalUse))
                        {
                            teiln.Newsl_Erlaubt = "J";
                            teiln.Newsl_Bemerk = "Erteilt während Internetanmeldung";
                            teiln.Newsl_Erlart = "I"; //Internet
                            teiln.Newsl_AnlBearb = ConfigurationManager.Settings.TargetSystemOptions.UserId;
                            teiln.Newsl_AnlDatum = DateTime.Now;
                        }
                        return true;
                    default:
                        return false;
                }
            }
            return false;
        }
        #endregion

        public void SetFirma(IOrmLiteDbContext dbContext, UserAccount userAccount)
        {
        }
        #endregion

        #region Benutzer löschen

        /// <summary>
        /// Deletes the login row that Single returns for the person, and its Web-Login
        /// KOMMUNIKATION entry when present. It throws when there is no login. The TEILNEHM row
        /// itself is kept.
        /// </summary>
        public override void DeleteUserAccountById(IOrmLiteDbContext dbContext, GlobalId userId)
        {
            var login = dbContext.Connection.Single<WEB_WBLOGINS>(x => x.tnr == userId.ToInt());
            login.ThrowIfNull("Fehler beim Abrufen des Logins");
            var kommunikation = dbContext.Connection.SingleById<KOMMUNIKATION>(login.item_komm_id);

            //Teilnehmer wird nie gelöscht in CYVIVAN-KIS, da Personenspeicher
            dbContext.Connection.Delete(login);
            if (kommunikation != null) dbContext.Connection.Delete(kommunikation);
        }

        protected override void GetUserBalance(UserAccount userAccount, TEILNEHM teilUser)
        {
            // The available balance is read straight from GUTHABEN of the person row.
            userAccount.AvailableBalance = teilUser.GUTHABEN;
        }

        #endregion
        /// <summary>
        /// Acts only under the PrivoriaTnKrit1 mapping and only for Allowed or NotAllowed, so None
        /// never changes anything. UpdateOnly writes KRIT1 alone, for the row whose NR is the
        /// person's local id.
        /// </summary>
        public void SaveSurvey(IOrmLiteDbContext dbContext, Person person, SurveyEnum value)
        {
            if (ConfigurationManager.Settings.UserAccountOptions.SurveyPermissionMapping == SurveyPermissionMapping.PrivoriaTnKrit1)
                if (value == SurveyEnum.Allowed || value == SurveyEnum.NotAllowed)
                    dbContext.Connection.UpdateOnly(
                        new TEILNEHM { KRIT1 = value == SurveyEnum.Allowed ? "ja" : "nein" },
                        p => p.KRIT1,
                        p => p.NR == person.Id.LocalId.ToInt());
        }

        public override void SaveAgreements(IOrmLiteDbContext dbContext, UserAccount user)
        {
            // Loads the person row fresh by id. When there is none, SaveNewsletter does nothing,
            // while the privacy policy is still saved.
            var teilnUser = dbContext.Connection.SingleById<TEILNEHM>(user.Id.LocalId); //note: nicht synchronisieren
            SaveAgreements(dbContext, user, teilnUser);
        }

        protected override void SaveAgreements(IOrmLiteDbContext dbContext, UserAccount user, TEILNEHM teiln)
        {
            // Runs only when the agreements are marked as changed. A null Newsletter or
            // PrivacyPolicy value is skipped, and the container is then marked updated.
            if (user.Agreements.IsChanged(true))
            {
                //Newsletter vermerken
                if (user.Agreements.Newsletter != null)
                    SaveNewsletter(dbContext, teiln, user.Agreements.Newsletter.Value ? "J" : "N");

                //DSE vermerken
                if (user.Agreements.PrivacyPolicy != null)
                    SavePrivacyPolicy(dbContext, user.Id, user.Agreements.PrivacyPolicy.Value);

                user.Agreements.DbChangeAction = DbChangeAction.updated;
            }
        }

        public AgreementsContainer GetAgreements(IOrmLiteDbContext dbContext, UserAccount userAccount)
        {
            // Loads the person row and delegates. A missing row yields a null newsletter state.
            var teilnUser = dbContext.Connection.SingleById<TEILNEHM>(userAccount.Id.LocalId);
            return GetAgreements(dbContext, userAccount, teilnUser);
        }

        /// <summary>
        /// Newsletter is null without a row or with a blank value, true for "J"/"K" in any case,
        /// and false for anything else. PrivacyPolicy is null without a TEILNEHM2 row. It is true
        /// when a signed date exists and is either unrevoked or later than the revocation. An equal
        /// or later revocation gives false.
        /// </summary>
        protected override AgreementsContainer GetAgreements(IOrmLiteDbContext dbContext, UserAccount userAccount, TEILNEHM teilUser)
        {
            var ret = new AgreementsContainer();
            //Agreements
            if (teilUser == null || string.IsNullOrWhiteSpace(teilUser.Newsl_Erlaubt)) ret.Newsletter = null;
            else if (teilUser.Newsl_Erlaubt.SafeToUpper().IsIn("J", "K")) ret.Newsletter = true;
            else ret.Newsletter = false;

            //Status letzte Prüzfung der Datenschutzbestimmungen
            var teil2 = dbContext.Connection.SingleById<TEILNEHM2>(userAccount.Id.LocalId);
            if (teil2 == null)
            {
                ret.PrivacyPolicy = null;
            }
            else
            {
                if (teil2.DSE_UNTERSCHRIEBEN_DATUM != null && (teil2.DSE_WIDERRUFEN_DATUM == null || teil2.DSE_UNTERSCHRIEBEN_DATUM > teil2.DSE_WIDERRUFEN_DATUM))
                {
                    ret.PrivacyPolicy = true;
                }
                else
                {
                    ret.PrivacyPolicy = false;
                }
            }
            return ret;
        }

    }
}
