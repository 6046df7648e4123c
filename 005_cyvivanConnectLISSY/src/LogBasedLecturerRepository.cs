/*
 * Maps lecturer web logins onto rows of the LOG table, linking each LOG row to a person in
 * ADRESSEN where LOG.MIT_ID equals ADRESSEN.DOZENT_ID. Lookups by user name or by person id read a
 * LOG row and its ADRESSEN row and merge them into one WebLogin through ToWebLogin. Creating a
 * login reuses an existing LOG row and switches on its web flags. Updating writes credentials back
 * into that row. Deleting is refused. Passwords use CreateLISSYHash with the fixed argument "ID"
 * and no salt, so hashing and verifying must use the same call.
 */
using System;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public class LogBasedLecturerRepository
        : LecturerRepository
    {
        /// <summary>
        /// Does not insert a new row: it enables the existing LOG row whose id is the numeric sid,
        /// then resolves the lecturer's person. If no ADRESSEN row matches, UserAccountId stays the
        /// default GlobalId and the login is still returned.
        /// </summary>
        public override WebLogin CreateLogin(IOrmLiteDbContext DbContext, string username, string sid)
        {
            var login = createWebLogin(DbContext, username, sid.ToInt());
            var person = DbContext.Connection.Single<ADRESSEN>("select top 1 * from [ADRESSEN] where [DOZENT_ID]=@id", new { id = login.MIT_ID });
            return new WebLogin
            {
                Id = login.Id,
                UserName = login.LOG_NAME,
                Email = login.Mail,
                UserAccountId = person != null ? State.GlobalizePersonId(person.Id) : default(GlobalId),
                MailVerified = login.WEB_VERIFIED
            };
        }

        /// <summary>
        /// Throws cyvivanConnectException when no LOG row has this id, so a lecturer login can only
        /// be created for an existing LOG row. WEB_VERIFIED is reset to false, so the mail address
        /// must be verified again after each creation.
        /// </summary>
        LOG createWebLogin(IOrmLiteDbContext dbContext, string userName, int sid)
        {
            userName.ThrowIfNullOrEmpty(nameof(userName));
            sid.ThrowIfNull(nameof(sid));

            var log = dbContext.Connection.SingleById<LOG>(sid);
            if(log == null)
            {
                throw new cyvivanConnectException("error.ws.auth.lecturer", "Could not create lecturer login.");
            }

            log.WEB_ENABLED = true;
            log.WEB_CREATED_AT = DateTime.Now;
            log.WEB_VERIFIED = false;
            dbContext.Connection.Update(log);
            return log;
        }

        /// <summary>
        /// Returns the LOG row id as a string, or null when no matching row exists.
        /// </summary>
        public override string GetIdByUserName(IOrmLiteDbContext DbContext, string username)
        {
            var login = getInternalLogin(DbContext, username);
            return login != null ? login.Id.ToString() : null;
        }

        public override WebLogin GetLoginByUserName(IOrmLiteDbContext dbContext, string userName)
        {
            var log = getInternalLogin(dbContext, userName);
            if (log != null)
            {
                // A missing ADRESSEN row yields null, and then no login is returned.
                var person = dbContext.Connection.Single<ADRESSEN>("select top 1 * from [ADRESSEN] where [DOZENT_ID]=@id", new { id = log.MIT_ID });
                return person != null ? ToWebLogin(person, log) : null;
            }
            return null;
        }

        /// <summary>
        /// Only rows with MIT_ID &gt; 0 count, so LOG rows that are not linked to a lecturer are
        /// never found by user name.
        /// </summary>
        LOG getInternalLogin(IOrmLiteDbContext DbContext, string username)
        {
            return DbContext.Connection.Single(
                   DbContext.Connection.From<LOG>().Where(x => x.LOG_NAME == username && x.MIT_ID > 0)
               );
        }

        /// <summary>
        /// The person id is the local part of the GlobalId. With a blank userName, any LOG row of
        /// that person's lecturer matches. Otherwise the LOG_NAME must also equal userName. Returns
        /// null unless both the LOG row and the ADRESSEN row exist.
        /// </summary>
        public override WebLogin GetLogin(IOrmLiteDbContext dbContext, GlobalId userId, string userName)
        {
            var personId = userId.LocalId.ToInt();

            LOG log = null;
            if (string.IsNullOrWhiteSpace(userName))
            {
                log = dbContext.Connection.Single<LOG>("select top 1 l.* from [LOG] l inner join [ADRESSEN] ad on l.MIT_ID = ad.DOZENT_ID where ad.[ADRESSEN_ID]=@id and ad.[DOZENT_ID]>0", new { id = personId });                
            }
            else
            {
                log = dbContext.Connection.Single<LOG>("select top 1 l.* from [LOG] l inner join [ADRESSEN] ad on l.MIT_ID = ad.DOZENT_ID where ad.[ADRESSEN_ID]=@id and l.[LOG_NAME]=@u and ad.[DOZENT_ID]>0",
                    new { id = personId, u = userName });
            }
            // Loaded separately from the join so that ToWebLogin gets the full address row for the
            // email fallback and the account id.
            var person = dbContext.Connection.Single<ADRESSEN>("select top 1 ad.* from [ADRESSEN] ad where ad.[ADRESSEN_ID]=@id", new { id = personId });
            if (log != null && person != null)
            {
                return ToWebLogin(person, log);
            }
            return null;
        }

        /// <summary>
        /// Email is log.Mail, with the address's EMAIL as the default. Salt is null because the
        /// LISSY hash takes no salt. Inactive is the negation of WEB_ENABLED. Every login built
        /// here has only the Lecturer role.
        /// </summary>
        WebLogin ToWebLogin(ADRESSEN adresse, LOG log)
        {
            return new WebLogin {
                Id = log.Id,
                UserName = log.LOG_NAME,
                Email = StringHelper.WithDefault(log.Mail, adresse.EMAIL),
                PasswordHash = log.LOG_PASSWD,
                Salt = null,
                UserAccountId = State.GlobalizePersonId(adresse.Id),
                Secret = log.WEB_SECRET,
                SecretExpireDate = log.WEB_EXPIREDATE,
                MailVerified = log.WEB_VERIFIED,
                Inactive = !log.WEB_ENABLED,
                Roles = new System.Collections.Generic.List<UserAccountRole>() { UserAccountRole.Lecturer }
            };
        }

        public override void DeleteLoginByUserName(IOrmLiteDbContext dbContext, WebLogin login)
        {
            throw new InvalidOperationException("Cannot delete login from LOG-based lecturer repository.");
        }

        /// <summary>
        /// Copies password hash, secret, expiry and verification flag into the LOG row. The name is
        /// changed only when a non-blank one is given. The passed login is returned unchanged, even
        /// when no LOG row has its id and nothing is written.
        /// </summary>
        public override WebLogin UpdateLogin(IOrmLiteDbContext dbContext, WebLogin login)
        {
            var log = dbContext.Connection.SingleById<LOG>(login.Id);
            if (log != null)
            {
                log.LOG_PASSWD = login.PasswordHash;
                log.WEB_SECRET = login.Secret;
                log.WEB_EXPIREDATE = login.SecretExpireDate;
                log.WEB_VERIFIED = login.MailVerified;
                if (!string.IsNullOrWhiteSpace(login.UserName))
                {
                    log.LOG_NAME = login.UserName;
                }
                dbContext.Connection.Update(log);
            }
            return login;
        }

        /// <summary>
        /// Replaces the hash on the caller's login and clears Salt, keeping it consistent with what
        /// ToWebLogin returns.
        /// </summary>
        public override bool ComputeHash(string password, ref WebLogin login)
        {
            login.PasswordHash = password.CreateLISSYHash("ID");
            login.Salt = null;
            return true;
        }

        public override bool VerifyHashString(WebLogin existingLogin, string password)
        {
            // Recomputes the hash with the same "ID" argument as ComputeHash and compares strings.
            // A null existingLogin gives false.
            var hashWouldBe = password.CreateLISSYHash("ID");
            return existingLogin != null && existingLogin.PasswordHash == hashWouldBe;
        }
    }
}
