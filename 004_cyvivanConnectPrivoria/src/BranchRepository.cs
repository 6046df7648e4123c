/*
 * Looks up branch logins and staffer records through OrmLite and maps them to service models.
 * Login rows live in ITEM_LOGINS_INTERNAL, keyed by a BENUTZER id held in BranchId. CreateLogin
 * and UpdateLogin write those rows, and ToWebLogin turns them into WebLogin objects. Hashing and
 * password checks go through the injected HashProvider. Lecturer searches read DOZENTEN, while
 * contract lookups run a configured SQL constraint over DOZ_KURS and pass the matching ids on to
 * CourseRepository. Every database method works on the caller's IOrmLiteDbContext, and the
 * injected properties must be set before any method that uses them is called.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.Privoria.Entities;
using ServiceStack;
using ServiceStack.Auth;
using cyvivan.Connect.ServiceInterface.Configuration;

namespace cyvivan.Connect.Privoria
{
    public partial class BranchRepository : IBranchRepository, IInternalLoginRepository, ILoginRepository, IPrivoriaRepository
    {
        public IConfigurationManager ConfigurationManager { get; set; }
        public cyvivanConnectState State { get; set; }
        public GlobalInfos GlobalInfos { get; set; }
        public IHashProvider HashProvider { get; set; }
        public ICourseRepository CourseRepository { get; set; }

        public String GetIdByUserName(IOrmLiteDbContext DbContext, String username)
        {
            String res = null;
            var user = DbContext.Connection.Single<BENUTZER>(DbContext.Connection.From<BENUTZER>().Where(x => x.EMAIL.ToLower() == username.ToLower()));
            if (user != null)
            {
                res = user.ID.ToString();
            }
            return res;
        }

        public WebLogin CreateLogin(IOrmLiteDbContext dbContext, String userName, String branchId)
        {
            var local = createWebBranch(dbContext, userName, branchId);
            return ToWebLogin(local);
        }
        /// <summary>
        /// Finds the login row by branch id and creates one if none exists, so each branch has at
        /// most one row through this path.
        /// </summary>
        private ITEM_LOGINS_INTERNAL createWebBranch(IOrmLiteDbContext dbContext, String userName, String branchId)
        {
            var webUser = dbContext.Connection.Single<ITEM_LOGINS_INTERNAL>(webUsers => webUsers.BranchId == branchId.ToInt());
            if (webUser == null)
            {
                webUser = new ITEM_LOGINS_INTERNAL { BranchId = branchId.ToInt(), Login = userName };
            }
            else if (webUser.Login.ToLower() != userName.ToLower())
            {
                webUser.Login = userName;
            }
            // Both new and existing rows are reset to unverified before Save, so calling
            // CreateLogin again on an existing branch clears verification.
            webUser.Verified = false;
            dbContext.Connection.Save(webUser);
            return webUser;
        }

        public WebLogin GetLoginByUserName(IOrmLiteDbContext DbContext, String username)
        {
            ITEM_LOGINS_INTERNAL webUser = null;

            // For Oracle and Postgres both sides are lowered; for other database types the login
            // is compared as given, and any case handling is left to the database.
            if (ConfigurationManager.Settings.TargetSystemOptions.DbType.IsIn(DbTypeEnum.Oracle, DbTypeEnum.Postgres))
            {
                webUser = DbContext.Connection.Single<ITEM_LOGINS_INTERNAL>(DbContext.Connection.From<ITEM_LOGINS_INTERNAL>().Where(x => x.Login.ToLower() == username.ToLower()));
            }
            else
            {
                webUser = DbContext.Connection.Single<ITEM_LOGINS_INTERNAL>(DbContext.Connection.From<ITEM_LOGINS_INTERNAL>().Where(x => x.Login == username));
            }

            if (webUser != null)
            {
                // A login row with no BranchId is treated like a missing login and yields null.
                if (webUser.BranchId.HasValue)
                {
                    var branch = DbContext.Connection.Single<BENUTZER>(DbContext.Connection.From<BENUTZER>().Where(b => b.ID == webUser.BranchId.Value));

                    // Only a webnichtuebersicht value of "f" (any case) returns the login.
                    if (branch != null && branch.webnichtuebersicht != null && branch.webnichtuebersicht.ToLower() == "f")
                    {
                        return ToWebLogin(webUser);
                    }
                    else if (branch != null)
                    {
                        // A null value or "w" (any case) raises UnauthorizedException. A missing
                        // BENUTZER row or any other value, such as "x", falls through to the
                        // corrupted-account exception below.
                        if (branch.webnichtuebersicht == null || branch.webnichtuebersicht.ToLower() == "w")
                        {
                            throw new UnauthorizedException(ServiceInterface.Localization.Booking.UserAccountNotEnoughRights);
                        }
                    }

                    throw new cyvivanConnectException(ServiceInterface.Localization.Booking.UserAccountCorruptedHeader, ServiceInterface.Localization.Booking.UserAccountCorruptedBody);
                }
            }
            return null;
        }
        /// <summary>
        /// Copies the stored columns without checking them. Password and Token become PasswordHash
        /// and Secret, BranchId is globalized through State, and the role list is always just
        /// Branch.
        /// </summary>
        private WebLogin ToWebLogin(ITEM_LOGINS_INTERNAL w)
        {
            return new WebLogin
            {
                Id = w.Id,
                UserAccountId = State.GlobalizePersonId(w.BranchId),
                UserName = w.Login,

                PasswordHash = w.Password,
                Salt = w.Salt,
                Secret = w.Token,
                SecretExpireDate = w.TokenExpired,
                MailVerified = w.Verified,
                Roles = new List<UserAccountRole> { UserAccountRole.Branch },
            };
        }
        public WebLogin UpdateLogin(IOrmLiteDbContext DbContext, WebLogin existingLogin)
        {
            // The row is found by the login's own Id, not by user name. Only the credential, token
            // and verified fields are copied back; Login and BranchId stay unchanged.
            var webUser = DbContext.Connection.SingleById<ITEM_LOGINS_INTERNAL>(existingLogin.Id);
            if (webUser != null)
            {
                webUser.Password = existingLogin.PasswordHash;
                webUser.Salt = existingLogin.Salt;
                webUser.Token = existingLogin.Secret;
                webUser.TokenExpired = existingLogin.SecretExpireDate;
                webUser.Verified = existingLogin.MailVerified;
                DbContext.Connection.Update(webUser);
            }
            // The input is returned even when no row matched and nothing was written.
            return existingLogin;
        }

        public Boolean VerifyHashString(WebLogin existingLogin, String password)
        {
            return HashProvider.VerifyHashString(password, existingLogin.PasswordHash, existingLogin.Salt);
        }

        /// <summary>
        /// Writes a fresh hash and salt into the caller's login and always returns true; the values
        /// reach the database only when the caller passes the login to UpdateLogin.
        /// </summary>
        public Boolean ComputeHash(String password, ref WebLogin login)
        {
            String hash;
            String salt;
            HashProvider.GetHashAndSaltString(password, out hash, out salt);
            login.PasswordHash = hash;
            login.Salt = salt;
            return true;
        }

        public List<Lecturer> FindLecturers(IOrmLiteDbContext dbContext, string name, string vorname, int? lecturerId = null)
        {
            // Throws when both name fields are blank after trimming and lecturerId is zero or
            // negative.
            if (name.IsNullOrEmptyAfterTrim() && vorname.IsNullOrEmptyAfterTrim() && lecturerId <= 0)
            {
                throw new cyvivanConnectArgumentException("Es wurden keine Suchparameter übergeben.");
            }

            // At most 200 rows are returned; each filter below is ANDed in only when it is given.
            var sql = dbContext.Connection.From<DOZENTEN>().Limit(200).Where();

            if (!name.IsNullOrEmptyAfterTrim())
            {
                sql.And(d => d.NAME.Contains(name.Trim()));
            }

            if (!vorname.IsNullOrEmptyAfterTrim())
            {
                sql.And(d => d.VORNAME.Contains(vorname.Trim()));
            }

            // Zero counts as a real id here, so lecturerId 0 with name "Mei" requires NR == 0 and
            // a NAME containing "Mei".
            if (lecturerId != null && lecturerId >= 0)
            {
                sql.And(d => d.NR == lecturerId.Value);
            }

            var lecturers = dbContext.Connection.Select(sql);
            if (lecturers != null && lecturers.Count > 0)
            {
                return lecturers.Select(d =>
                    new Lecturer
                    {
                        FirstName = d.VORNAME,
                        LastName = d.NAME,
                        Id = State.GlobalizeLecturerId(d.NR),
                    }
                ).ToList();
            }
            // An empty list, not null, signals no matches.
            return new List<Lecturer>();

        }

        public Person GetStafferPerson(IOrmLiteDbContext dbContext, GlobalId stafferId)
        {
            // The GlobalId is turned into the BENUTZER primary key, and a missing row gives null
            // through BenutzerToPerson.
            var branch = dbContext.Connection.SingleById<BENUTZER>(stafferId.ToInt());
            return BenutzerToPerson(branch, stafferId);
        }


        /// <summary>
        /// The Person keeps the caller's id rather than one built from the row. It carries exactly
        /// one contact entry, the email, and takes its Title from KENNUNG.
        /// </summary>
        private Person BenutzerToPerson(BENUTZER staffer, GlobalId stafferId)
        {
            if (staffer == null) return null;
            return new Person
            {
                Id = stafferId,
                Title = staffer.KENNUNG,
                FirstName = staffer.VORNAME,
                LastName = staffer.NAME,
                ContactInformation = new List<ContactEntry>
                {
                    new ContactEntry
                    {
                        Value=staffer.EMAIL,
                        Type=ContactEntryType.email,
                    }
                },
            };
        }

        public List<LecturerAssignment> GetCourseLecturerContracts(IOrmLiteDbContext dbContext)
        {
            // A blank or empty configured statement skips the query and returns null.
            var cmd = ConfigurationManager.SqlTemplates.GetQuery("Staffer", "LecturerContractsConstraint");
            if (!cmd.Statement.IsNullOrEmptyAfterTrim())
            {
                // The joins let the configured constraint refer to columns of DOZ_KURS, KURSE and
                // DOZENTEN. Only DOZ_KURS.ID is selected, capped at 1000 rows.
                SqlExpression<DOZ_KURS> sql = dbContext.Connection
                .From<DOZ_KURS>()
                .Join<KURSE>((dk, k) => dk.KURS == k.NR)
                .Join<DOZENTEN>((dk, d) => dk.DOZENT == d.NR)
                .Limit(1000)
                .Select(dk => dk.ID);
                // The configured text is appended verbatim as an extra AND condition.
                sql.UnsafeAnd(cmd.Statement);

                var dozkursen = dbContext.Connection.Select(sql);
                // Ids are passed on as strings. An empty or null result returns null instead of
                // calling CourseRepository.
                var lens = dozkursen?.Select(dk => dk.ID.ToString())?.ToList();
                if (!lens.IsNullOrEmpty())
                {
                    return this.CourseRepository.GetLecturerAssignments(dbContext, lens);
                }
            }
            return null;
        }

        public void ReviewCourseLecturerContract(IOrmLiteDbContext dbContext, int lecturerAssignmentId, String reason)
        {
            // Ids of zero or below are ignored without error.
            if (lecturerAssignmentId > 0)
            {
                // Updates only the two Reklamation columns of the matching DOZ_KURS row, setting
                // the current time and the configured UserId.
                dbContext.Connection.UpdateOnly(new DOZ_KURS
                {
                    Reklamation_Dat = DateTime.Now,
                    Reklamation_Von = ConfigurationManager.Settings.TargetSystemOptions.UserId,

                }, k2a => new
                {
                    k2a.Reklamation_Dat,
                    k2a.Reklamation_Von,
                }, k2a => k2a.ID == lecturerAssignmentId);
                // Records the reason in the protocol, with the date written as dd.MM.yyyy, for
                // example 05.03.2024.
                dbContext.AddProtocol(lecturerAssignmentId, "DOZ_KURS", "Reklamation_Dat", null, DateTime.Now.ToString("dd.MM.yyyy"), reason, "Zurückweisung Vertrag im itm:PORTAL");
            }
        }
    }
}
