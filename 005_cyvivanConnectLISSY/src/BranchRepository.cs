/*
 * Backs web logins for branch accounts with rows of the LOG table, found by the Mail column or by
 * id. CreateLogin turns on web access for an existing row. The lookup methods map enabled rows to
 * a WebLogin with the Branch role, and UpdateLogin writes the credential fields back. Hashing and
 * checking passwords go to the injected HashProvider, and person ids are made global through
 * State. The lecturer and contract members always throw NotSupportedException, and deleting a
 * login always throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using ServiceStack;
using ServiceStack.Auth;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY {

    public partial class BranchRepository : IBranchRepository, IInternalLoginRepository, ILoginRepository
    {
        public ICourseRepository CourseRepository { get; set; }

        public cyvivanConnectState State { get; set; }

        public IHashProvider HashProvider { get; set; }

        public IConfigurationManager ConfigurationManager { get; set; }

        /// <summary>
        /// Reads sid as the LOG row id, enables that row for web use and returns a WebLogin without
        /// hash, salt or secret.
        /// </summary>
        public WebLogin CreateLogin(IOrmLiteDbContext DbContext, string username, string sid) {
            var login = createWebLogin(DbContext, username, sid.ToInt());
            return new WebLogin {
                Id = login.Id,
                UserName = login.Mail,
                UserAccountId = State.GlobalizePersonId(login.Id),
                MailVerified = login.WEB_VERIFIED
            };
        }

        /// <summary>
        /// Only flags an existing LOG row and never creates one, so a sid with no row throws
        /// cyvivanConnectException. Every call resets WEB_VERIFIED to false and stamps
        /// WEB_CREATED_AT with local time, so calling it again unverifies a login.
        /// </summary>
        private LOG createWebLogin(IOrmLiteDbContext dbContext, string userName, int sid) {
            userName.ThrowIfNullOrEmpty(nameof(userName));
            sid.ThrowIfNull(nameof(sid));

            var login = dbContext.Connection.SingleById<LOG>(sid);
            if (login == null) {
                throw new cyvivanConnectException("error.ws.auth.branch", "Could not create branch login.");
            }

            login.WEB_ENABLED = true;
            login.WEB_CREATED_AT = DateTime.Now;
            login.WEB_VERIFIED = false;
            dbContext.Connection.Update(login);
            return login;
        }

        /// <summary>
        /// Returns the id for any row with that mail, even when WEB_ENABLED is false, unlike
        /// GetLoginByUserName.
        /// </summary>
        public string GetIdByUserName(IOrmLiteDbContext DbContext, string username) {
            var login = getInternalLogin(DbContext, username);
            if (login != null) {
                return login.Id.ToString();
            }
            return null;
        }

        public WebLogin GetLoginByUserName(IOrmLiteDbContext dbContext, string userName) {
            var login = getInternalLogin(dbContext, userName);
            // A row with web access off is reported as null, the same as no row.
            if (login != null && login.WEB_ENABLED) {
                return ToWebLogin(login);
            }
            return null;
        }

        private LOG getInternalLogin(IOrmLiteDbContext DbContext, string username) {
            return DbContext.Connection.Single(DbContext.Connection.From<LOG>().Where(x => x.Mail == username));
        }

        public void DeleteLoginByUserName(IOrmLiteDbContext dbContext, WebLogin login) {
            throw new InvalidOperationException("Cannot delete branch login.");
        }

        /// <summary>
        /// Every login mapped here gets only the Branch role.
        /// </summary>
        private WebLogin ToWebLogin(LOG log) {
            return new WebLogin {
                Id = log.Id,
                UserName = log.Mail,
                PasswordHash = log.WEB_PASSWORD,
                Salt = log.WEB_SALT,
                UserAccountId = State.GlobalizePersonId(log.Id),
                Secret = log.WEB_SECRET,
                SecretExpireDate = log.WEB_EXPIREDATE,
                MailVerified = log.WEB_VERIFIED,
                Roles = new List<UserAccountRole> { UserAccountRole.Branch }
            };
        }

        /// <summary>
        /// Copies only the credential and verification fields onto the stored row. If no row has
        /// login.Id, nothing is written, and either way the given login is returned as passed.
        /// </summary>
        public WebLogin UpdateLogin(IOrmLiteDbContext dbContext, WebLogin login) {
            var existing = dbContext.Connection.SingleById<LOG>(login.Id);
            if (existing != null) {
                existing.WEB_PASSWORD = login.PasswordHash;
                existing.WEB_SALT = login.Salt;
                existing.WEB_SECRET = login.Secret;
                existing.WEB_EXPIREDATE = login.SecretExpireDate;
                existing.WEB_VERIFIED = login.MailVerified;
                dbContext.Connection.Update(existing);
            }
            return login;
        }

        public bool VerifyHashString(WebLogin existingLogin, string password) {
            return HashProvider.VerifyHashString(password, existingLogin.PasswordHash, existingLogin.Salt);
        }

        /// <summary>
        /// Puts a fresh hash and salt on the caller's login and always returns true.
        /// </summary>
        public bool ComputeHash(string password, ref WebLogin login) {
            string hash, salt;
            HashProvider.GetHashAndSaltString(password, out hash, out salt);
            login.PasswordHash = hash;
            login.Salt = salt;
            return true;
        }

        /// <summary>
        /// The lecturer and contract members below are not served for branch logins, and each
        /// throws NotSupportedException.
        /// </summary>
        public List<Lecturer> FindLecturers(IOrmLiteDbContext dbContext, string name, string vorname, int? lecturerId = null) {
            throw new NotSupportedException();
        }

        public void AssignLecturerToCourse(IOrmLiteDbContext dbContext, GlobalId courseId, GlobalId lecturerId) {
            throw new NotSupportedException();
        }

        public Person GetStafferPerson(IOrmLiteDbContext dbContext, GlobalId userAccountId) {
            throw new NotSupportedException();
        }

        public List<LecturerAssignment> GetCourseLecturerContracts(IOrmLiteDbContext dbContext) {
            throw new NotSupportedException();
        }

        public void ReleaseCourseLecturerContracts(IOrmLiteDbContext dbContext, List<int> lecturerAssignmentIds, GlobalId userId) {
            throw new NotSupportedException();
        }

        public void ReviewCourseLecturerContract(IOrmLiteDbContext dbContext, int lecturerAssignmentId, string reason) {
            throw new NotSupportedException();
        }
    }


}
