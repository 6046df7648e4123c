/*
 * Manages lecturer accounts stored in Privoria tables through OrmLite. It extends the shared
 * account repository by mapping lecturer-only DOZENTEN columns and keeping web logins as a
 * KOMMUNIKATION row paired with an ITEM_LOGINS_INTERNAL record. It also reads and writes
 * newsletter and privacy agreements, lists lectured and billable courses, and books complete
 * billings into DOZ_KURS, ZAHL_AUS, ZAHLUNG and KURSTAGE. Billable courses are built by merging
 * SQL-template rows with pending or errored confirmations, then deriving lesson minutes and units
 * per date. CourseRepository and ConfirmationRepository are injected properties, and the course
 * and billing methods call through them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceInterface.Localization;
using UserAccount = cyvivan.Connect.ServiceModel.UserAccount;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class LecturerRepository : AccountRepositoryBase<Lecturer, LecturerAccount, DOZENTEN>, ILecturerRepository
    {
        /// <summary>
        /// Used by GetLecturedCourses, GetBillableCourses and PerformCompleteBilling to load
        /// courses and lecturer assignments; it must be set before any of them runs.
        /// </summary>
        public ICourseRepository CourseRepository { get; set; }

        /// <summary>
        /// Only GetBillableCourses uses this, to fetch pending and errored billing confirmations.
        /// </summary>
        public IConfirmationRepository ConfirmationRepository { get; set; }

        /// <summary>
        /// Type code handed to the base repository; the same "D" literal filters KOMMUNIKATION rows
        /// and tags receipts and payments in this class.
        /// </summary>
        protected override string PrivoriaEntityTypeCode { get { return "D"; } }

        /// <summary>
        /// Reports to the base class that billing recipients are not handled here;
        /// SetBillingRecipient below throws on every call.
        /// </summary>
        protected override bool CanHandleBillingRecipient { get { return false; } }

        public override void SetBillingRecipient(IOrmLiteDbContext dbContext, LecturerAccount userAccount, BillingRecipient recipient, bool clearEmpty, bool save, object context = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Intentionally empty: lecturers get no extra processing after the base bank sync.
        /// </summary>
        protected override void syncBankToEntityPost(DOZENTEN personEntity, STAMMBV bankEntity)
        {
        }

        protected override void PopulatePrivoriaEntityWithPerson(
            DOZENTEN doz,
            Lecturer person,
            SetAccountOptions options = null)
        {
            // The base copies the shared person fields first; the lecturer-specific columns are
            // set afterwards.
            base.PopulatePrivoriaEntityWithPerson(doz, person, options);

            doz.KUENSTLERNAME = person.Alias;
            doz.BERUF = person.Job;
            doz.STEUERNR = person.TaxNumber;
            doz.USTIDNR = person.VATId;
            doz.GEBURTSTAG = person.DateOfBirth;

            // The configured mapping decides which column receives the vita. In Info mode both the
            // INFO text and its Infostream byte form are written. For any other mapping value, the
            // vita is not stored.
            switch (ConfigurationManager.Settings.LecturerAccountOptions.PrivoriaVitaMapping)
            {
                case PrivoriaDozVitaMapping.Profil:
                    doz.PROFIL = person.Vita;
                    break;
                case PrivoriaDozVitaMapping.Info:
                    doz.INFO = person.Vita;
                    doz.Infostream = person.Vita.ToRVFBytes();
                    break;
            }
        }

        protected override void PopulatePersonWithPrivoriaEntity(IOrmLiteDbContext dbContext, Lecturer person, DOZENTEN doz)
        {
            base.PopulatePersonWithPrivoriaEntity(dbContext, person, doz);

            person.Alias = doz.KUENSTLERNAME;
            person.Job = doz.BERUF;
            person.TaxNumber = doz.STEUERNR;
            person.VATId = doz.USTIDNR;
            person.DateOfBirth = doz.GEBURTSTAG;

            // Reads from the column chosen by the same setting as the write path. If the setting
            // changes between saving and loading, the vita is read from the other column.
            switch (ConfigurationManager.Settings.LecturerAccountOptions.PrivoriaVitaMapping)
            {
                case PrivoriaDozVitaMapping.Profil:
                    person.Vita = doz.PROFIL;
                    break;
                case PrivoriaDozVitaMapping.Info:
                    person.Vita = doz.INFO;
                    break;
            }
        }

        /// <summary>
        /// Resolves a lecturer number from an e-mail contact (Typ 'D', Art 'E') whose value matches
        /// the user name case-insensitively. The inner join skips contacts without a DOZENTEN row.
        /// A null user name binds a null parameter, which matches no row, so null is returned.
        /// </summary>
        public virtual string GetIdByUserName(IOrmLiteDbContext dbContext, string username)
        {
            // The parameter prefix comes from the context so the inline placeholder fits the
            // connected database dialect.
            var paramPrefix = dbContext.GetParamPrefix();

            var cmd =
            "select k.* from KOMMUNIKATION k inner join DOZENTEN d on k.NR = d.NR " +
                   " where k.Typ = 'D' " +
                   " and k.Art = 'E' " +
                   $" and lower(k.Wert) = {paramPrefix}login" + " order by d.NR asc";
            // The ordering puts the lowest lecturer number first when several lecturers share the
            // address.
            var matching = dbContext.Connection.Single<cyvivan.Connect.Privoria.Entities.KOMMUNIKATION>(cmd, new { login = username?.ToLower() });

            return matching?.NR;
        }

        /// <summary>
        /// Creates a new web login contact and its login record for an existing lecturer. The
        /// current contact count sets the sort position: with 3 existing 'D' contacts, the new row
        /// gets Sort 4.
        /// </summary>
        public WebLogin CreateLogin(IOrmLiteDbContext dbContext, string userName, string lecturerId)
        {
            long contactsCount = dbContext.Connection.Count<cyvivan.Connect.Privoria.Entities.KOMMUNIKATION>(x => x.NR == lecturerId && x.Typ == "D");

            var w = CreateWebLecturer(dbContext, userName, lecturerId, contactsCount.ToInt());

            return ToWebLogin(w);
        }

        /// <summary>
        /// Inserts the KOMMUNIKATION contact first, because its fresh ID is the key that links the
        /// ITEM_LOGINS_INTERNAL record. Art is derived from the user name, and the stored value is
        /// cut to 100 characters.
        /// </summary>
        private cyvivan.Connect.ServiceInterface.ITEM_LOGINS_INTERNAL CreateWebLecturer(IOrmLiteDbContext dbContext, string userName, string lecturerId, int contactsCount)
        {
            var komm = new cyvivan.Connect.Privoria.Entities.KOMMUNIKATION
            {
                ID = dbContext.GetNextId<cyvivan.Connect.Privoria.Entities.KOMMUNIKATION>(),
                NR = lecturerId,
                Typ = "D",
                Bezeichner = "Web-Login",
                Art = UserAccountMapping.ToWebLoginArt(userName),
                Druck = "",
                Export = string.Empty,
                Sort = (int?)(contactsCount + 1),

                //mandatory
                wert_ziffern = string.Empty,
                Wert = userName.Truncate(100),
            };
            dbContext.Connection.Insert(komm);

            // Looks up a login record already tied to the new contact ID. If none exists, one is
            // built with the lecturer number converted to int.
            var w = dbContext.Connection.Single(dbContext.Connection.From<cyvivan.Connect.ServiceInterface.ITEM_LOGINS_INTERNAL>().Where(x => x.LecturerKommmId == komm.ID));
            if(w == null)
            {
                w = new cyvivan.Connect.ServiceInterface.ITEM_LOGINS_INTERNAL
                {
                    LecturerKommmId = komm.ID,
                    LecturerId = lecturerId.ToInt(),
                    Login = userName,
                };
            }
            else if(w.Login?.Length < userName.Length)
            {
                // Only a stored login shorter than the new name is replaced. A null stored login
                // compares as false, so it is kept.
                w.Login = userName; //just in case user name has changed this fix
                dbContext.Connection.Update(w);
            }

            // Every login created or reused here starts unverified, so mail verification has to
            // happen again. Save then inserts or updates the record as needed.
            w.Verified = false;
            dbContext.Connection.Save(w);

            return w;
        }

        /// <summary>
        /// Builds the service-level login from the stored record. The account id is globalized from
        /// LecturerId, and the role list holds only Lecturer. Inactive is not set here; getLogin
        /// adds it.
        /// </summary>
        private WebLogin ToWebLogin(cyvivan.Connect.ServiceInterface.ITEM_LOGINS_INTERNAL w)
        {
            return new WebLogin
            {
                Id = w.Id,
                UserAccountId = State.GlobalizePersonId(w.LecturerId),
                UserName = w.Login,
                PasswordHash = w.Password,
                Salt = w.Salt,
                Secret = w.Token,
                SecretExpireDate = w.TokenExpired,
                MailVerified = w.Verified,
                Roles = new List<UserAccountRole> { UserAccountRole.Lecturer },
            };
        }

        /// <summary>
        /// Passes both an exact filter and a lowercase filter so getLogin can pick one by database
        /// type. The user name must not be null, because ToLower runs before any query.
        /// </summary>
        public override WebLogin GetLoginByUserName(IOrmLiteDbContext dbContext, string username)
        {
            var lowerUserName = username.ToLower();
            return getLogin(
                dbContext,
                x => x.Login == username,
                x => x.Login.ToLower() == lowerUserName);
        }

        /// <summary>
        /// With a blank user name, the lecturer's login is found by lecturer number alone. No
        /// Oracle variant is passed in that case, so the exact filter is used on every database.
        /// </summary>
        public override WebLogin GetLogin(IOrmLiteDbContext dbContext, GlobalId userAccountId, string userName)
        {
            int id = userAccountId.LocalId.ToInt();

            if(userName.IsNullOrWhiteSpace())
            {
                return getLogin(
                    dbContext,
                    x => x.LecturerId == id);
            }

            var lowerUsername = userName.ToLower();
            return getLogin(
                dbContext,
                x => x.LecturerId == id && x.Login == userName,
                x => x.LecturerId == id && x.Login.ToLower() == lowerUsername);
        }

        /// <summary>
        /// Central login lookup. On Oracle, when a lowercase filter is supplied, that filter is
        /// used so matching ignores case; otherwise the exact filter applies. A login is returned
        /// only when its lecturer still exists in DOZENTEN. A record without LecturerId yields
        /// null, like a missing record.
        /// </summary>
        private WebLogin getLogin(
            IOrmLiteDbContext DbContext,
            Expression<Func<ITEM_LOGINS_INTERNAL, bool>> filter,
            Expression<Func<ITEM_LOGINS_INTERNAL, bool>> filterOracle = null)
        {
            ITEM_LOGINS_INTERNAL webUser = null;
            if(ConfigurationManager.Settings.TargetSystemOptions.DbType.IsOracle() && filterOracle != null)
            {
                webUser = DbContext.Connection.Single(DbContext.Connection.From<ITEM_LOGINS_INTERNAL>().Where(filterOracle));
            }
            else
            {
                webUser = DbContext.Connection.Single(DbContext.Connection.From<ITEM_LOGINS_INTERNAL>().Where(filter));
            }

            if(webUser != null)
            {
                //check if the web_user exists in the lecturer table
                if(webUser.LecturerId.HasValue)
                {
                    // A login pointing at a missing lecturer is treated as corrupted data and
                    // raises a localized exception instead of returning null.
                    var lecUser = DbContext.Connection.Single(DbContext.Connection.From<DOZENTEN>().Where(d => d.NR == webUser.LecturerId.Value));

                    if(lecUser != null)
                    {
                        var login = ToWebLogin(webUser);
                        // The inactive flag is copied from the lecturer row, so deactivating a
                        // lecturer shows up on the login without changing the login record.
                        login.Inactive = lecUser.INAKTIV.ToBool();
                        return login;
                    }
                    else
                    {
                        throw new cyvivanConnectException(Booking.UserAccountCorruptedHeader, Booking.UserAccountCorruptedBody);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the login's credential fields back onto the stored record found by Id. A blank
        /// user name keeps the stored login; hash, salt, secret, expiry and verification are
        /// overwritten even with null. If no record exists, nothing is written. The input object is
        /// returned in both cases.
        /// </summary>
        public override WebLogin UpdateLogin(IOrmLiteDbContext DbContext, WebLogin existingLogin)
        {
            var w = DbContext.Connection.SingleById<cyvivan.Connect.ServiceInterface.ITEM_LOGINS_INTERNAL>(existingLogin.Id);
            if(w != null)
            {
                if(!existingLogin.UserName.IsNullOrWhiteSpace())
                    w.Login = existingLogin.UserName;
                w.Password = existingLogin.PasswordHash;
                w.Salt = existingLogin.Salt;
                w.Token = existingLogin.Secret;
                w.TokenExpired = existingLogin.SecretExpireDate;
                w.Verified = existingLogin.MailVerified;
                DbContext.Connection.Update(w);
            }

            return existingLogin;
        }

        public bool VerifyHashString(WebLogin existingLogin, string password)
        {
            // Checks the clear-text password against the stored hash and salt through
            // HashProvider.
            return HashProvider.VerifyHashString(password, existingLogin.PasswordHash, existingLogin.Salt);
        }

        /// <summary>
        /// Generates a fresh hash and salt for the password and stores both on the login. It
        /// returns true in every case, and nothing is persisted until UpdateLogin runs.
        /// </summary>
        public bool ComputeHash(string password, ref WebLogin login)
        {
            HashProvider.GetHashAndSaltString(password, out var hash, out var salt);

            login.PasswordHash = hash;
            login.Salt = salt;

            return true;
        }

        /// <summary>
        /// Loads the account through the base class. Only when public data changes are moderated
        /// does it also flag pending profile changes. A null account is returned unchanged.
        /// </summary>
        public LecturerAccount GetLecturerAccountById(IOrmLiteDbContext DbContext, GlobalId userAccountId, string requiredLogin = null)
        {
            var userAccount = GetAccountById(DbContext, userAccountId, requiredLogin);

            //additional, repository implementation related loads follow
            if(userAccount != null)
            {
                if(ConfigurationManager.Settings.LecturerAccountOptions.PublicDataSaveMode == SaveMode.Moderated)
                {
                    userAccount.HasPendingProfileChanges = HasPendingProfileChanges(DbContext, userAccountId);
                }
            }

            return userAccount;
        }

        /// <summary>
        /// Thin public entry point to the base SetAccount.
        /// </summary>
        public LecturerAccount SetLecturerAccount(
            IOrmLiteDbContext DbContext,
            LecturerAccount userAccount,
            SetAccountOptions options = null)
        {
            return SetAccount(DbContext, userAccount, options);
        }

        /// <summary>
        /// Lists courses linked to the lecturer through DOZ_KURS. An optional SQL template can
        /// narrow the list, and optional filters can restrict dates, count and article types.
        /// Results are sorted newest start first and pruned to the requested fields.
        /// </summary>
        public List<CourseDetails> GetLecturedCourses(IOrmLiteDbContext dbContext, GlobalId lecturerAccountId, string courseConstraintTemplate = null, GetLecturedCourses filter = null)
        {
            // An unknown lecturer raises NotFoundException before any course query is built.
            var dozent = dbContext.Connection.SingleById<cyvivan.Connect.Privoria.Entities.DOZENTEN>(lecturerAccountId.LocalId);
            if(dozent == null)
                throw new NotFoundException($"Lecturer {lecturerAccountId} could not be found in local database.!");

            var coursesQuery = dbContext.Connection.From<cyvivan.Connect.Privoria.Entities.KURSE>()
                .Join<cyvivan.Connect.Privoria.Entities.DOZ_KURS>((k, d2k) =>
                    k.NR == d2k.KURS &&
                    d2k.DOZENT ==
                    dozent.NR)
                .Select<string>(x =>
                    x.NR);

            // From and To are inclusive bounds on the course start date. The limit applies to
            // course numbers before the article-type filter, so with Limit 10 fewer than 10
            // courses can be returned. A limit of zero or less means no limit.
            if(filter != null)
            {
                if(filter.From.HasValue)
                    coursesQuery.And(x => x.BEGINN_DAT >= filter.From.Value);

                if(filter.To.HasValue)
                    coursesQuery.And(x => x.BEGINN_DAT <= filter.To.Value);

                if(filter.Limit.HasValue)
                {
                    if(filter.Limit.Value > 0)
                        coursesQuery.Limit(filter.Limit.Value);
                }
            }

            var vars = ConfigurationManager.GetDefaultVariables(State);
            string cmd;

            if(!string.IsNullOrWhiteSpace(courseConstraintTemplate))
            {
                // The named template from the "Lecturers" group is evaluated with default
                // variables plus three planning state codes. Each code falls back to its default
                // when not configured. The result is appended to the WHERE clause as raw SQL text.
                var template = ConfigurationManager.SqlTemplates.GetQuery("Lecturers", courseConstraintTemplate, SqlCommandType.Query);
                if(!template.Statement.IsNullOrEmptyAfterTrim())
                {
                    vars["PlanningEnabledStateCode"] =
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningEnabledStateCode.WithDefault("anDoz");
                    vars["PlanningRequestStateCode"] =
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningRequestStateCode.WithDefault("vonDoz");
                    vars["PlanningCompletedStateCode"] =
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningCompletedStateCode.WithDefault("PlanungOK");


                    string courseConstraint = vars.Eval(template.Statement);
                    coursesQuery.UnsafeAnd(courseConstraint);
                }
            }

            // Variable substitution and Velocity evaluation run over the whole generated
            // statement, after the template constraint has been added.
            cmd = vars.Eval(coursesQuery.ToSelectStatement());

            cmd = vars.EvalVelocity(cmd);

            List<string> entityIds = dbContext.Connection.Select<string>(cmd);

            if(!entityIds.IsNullOrEmpty())
            {
                // Full course data is loaded only for the selected numbers. An empty list, rather
                // than null, is returned when no numbers or no courses come back.
                var courses = CourseRepository.GetLecturerCourses(dbContext, entityIds, lecturerAccountId.LocalId);

                if(!courses.IsNullOrEmpty())
                {
                    if(filter != null && !filter.ArticleTypes.IsNullOrEmpty())
                    {
                        return courses
                            .Where(x => x.ArticleType.IsIn(filter.ArticleTypes.ToArray()))
                            .OrderByDescending(x => x.StartDate)
                            .Select(x => x.GetPrunedCopy(filter?.IncludeFields))
                            .ToList();
                    }

                    return courses
                        .OrderByDescending(x => x.StartDate)
                        .Select(x => x.GetPrunedCopy(filter?.IncludeFields))
                        .ToList();
                }
            }

            return new List<CourseDetails>();
        }

        /// <summary>
        /// Runs the configured "BillableDates" template with the course and lecturer numbers. The
        /// course number may be null when all courses are wanted. Null is returned, not an empty
        /// list, when the template is missing or blank.
        /// </summary>
        public List<BillableCourseDate> GetBillableCourseDates(IOrmLiteDbContext dbContext, GlobalId userAccountId, string courseId)
        {
            List<BillableCourseDate> dates = null;

            var query = ConfigurationManager.SqlTemplates.GetQuery("Lecturers", "BillableDates");
            if(query != null && !query.Statement.IsNullOrEmptyAfterTrim())
            {
                var param = new
                {
                    courseId,
                    lecturerId = userAccountId.LocalId
                };

                dates = dbContext.Connection.Select<BillableCourseDate>(query.Statement, param);
            }

            return dates;
        }

        public List<BillableCourse> GetBillableCourses(IOrmLiteDbContext dbContext, GlobalId lecturerId, GlobalId? courseId, bool withCourseDetails)
        {
            //--get all properly completed compensations (ExecutionState=Complete; BillingState=Ready) that not yet got billed
            List<BillableCourseDate> coursesDates = GetBillableCourseDates(dbContext, lecturerId, courseId?.LocalId);
            // Groups billable dates into one BillableCourse per lecturer assignment. First, stored
            // dates are overlaid with the dates carried by pending or errored confirmations. Then
            // minutes and units are computed per date. Null is returned when there are no dates or
            // no assignments.
            if(coursesDates?.Count > 0)
            {
                //--having all billable lecturer assignments staged query related course details and confirmation states:
                //we need the confirmation state, i.e. to prevent rebill of confirmed, handshaken billable courses (that have lecturer assignment entries with billing "OK" and payment "NOT YET".
                var assignmentIds = coursesDates
                    .Where(c => c.LecturerAssignmentId > 0)
                    .Select(c => c.LecturerAssignmentId.ToString()).Distinct().ToList();

                var lecturerAssignments = CourseRepository.GetLecturerAssignments(dbContext, assignmentIds);

                var existingConfirmations = ConfirmationRepository.GetConfirmationsByDataContextIds(dbContext,
                    ConfirmationContextType.BillableCourse, assignmentIds,
                    new List<ConfirmationState> {ConfirmationState.Pending, ConfirmationState.Error});

                // Mutates coursesDates in place, so the grouping below already sees confirmation
                // dates instead of the stored ones.
                UpdateBillingDatesConfirmationStates(coursesDates, existingConfirmations);

                List<CourseDetails> courses = null;
                if(withCourseDetails)
                    courses = CourseRepository.GetCourseDetails(dbContext,
                        lecturerAssignments.Select(l => l.CourseId.LocalId).Distinct());

                if(lecturerAssignments?.Count() > 0)
                {
                    return lecturerAssignments.Select(la =>
                    {
                        var course = courses?.FirstOrDefault(c => c.GlobalId == la.CourseId);
                        // The first date of the assignment supplies the confirmation recipient and
                        // the billing mode for the whole course.
                        var bcd = coursesDates.FirstOrDefault(d => d.LecturerAssignmentId == la.Id);

                        var billableCourse = new BillableCourse
                        {
                            Course = course,
                            CourseId = la.CourseId,
                            LecturerId = lecturerId,
                            LecturerAssignmentId = la.Id,
                            ConfirmationRecipient = bcd?.ConfirmationRecipient,
                            LecturerAssignment = la,
                            BillableDates = coursesDates.Where(cd => cd.LecturerAssignmentId == la.Id)
                                .OrderBy(d => d.StartDate).ToList(),
                            CourseBillingMode = bcd.CourseBillingMode
                        };

                        billableCourse.BillableDates.ForEach(bd =>
                        {
                            // Cancelled dates count as zero time and zero units regardless of
                            // stored values.
                            if(bd.ExecutionState == ExecutionState.Cancelled)
                            {
                                bd.LessonTime = 0;
                                bd.BreakTime = 0;
                                bd.LessonUnits = 0;
                            }
                            else
                            {
                                // Lesson minutes are the span from start to end minus the break.
                                // For 09:00 to 11:00 with a 15-minute break: 120 - 15 = 105. A
                                // missing end date yields null, and the short cast drops
                                // fractional minutes.
                                bd.LessonTime = (short?) bd.EndDate?.Subtract(bd.StartDate.Value).TotalMinutes -
                                                bd.BreakTime;

                                // Units are left as they are when there is no lesson time, no
                                // assignment or it has no positive minutes per unit. Example:
                                // 150 / 45 = 3.33333.
                                if(bd.LessonTime != null && billableCourse.LecturerAssignment?.MinutesPerUnitCount > 0)
                                {
                                    bd.LessonUnits = Math.Round(
                                        (double)bd.LessonTime / billableCourse.LecturerAssignment.MinutesPerUnitCount,
                                        5);
                                }
                            }
                        });

                        return billableCourse;
                    }).ToList();
                }
            }

            return null;
        }

        /// <summary>
        /// Applies confirmations, oldest first, onto the billable date list. Each confirmation's
        /// JSON data context is deserialized into a BillableCourse. The dates it carries replace
        /// stored dates with the same positive Id and are then appended. Dates with Id zero or less
        /// are never removed, only added. Confirmations in other states, or with context that is
        /// not a BillableCourse, change nothing.
        /// </summary>
        private void UpdateBillingDatesConfirmationStates(List<BillableCourseDate> coursesDates,
            List<Confirmation> existingConfirmations)
        {
            if(existingConfirmations.IsNullOrEmpty())
                return;

            //patch DataContext...
            existingConfirmations.ForEach(c => { c.DataContextObject = c.DataContext.FromJson<BillableCourse>(); });

            //...and update date confirmations states:
            foreach(var c in
                existingConfirmations.OrderBy(c => c.CreatedAt)) //compensations and their billing dates with penetrating effect
            {
                var confirmedData = c.DataContextObject;
                if(confirmedData is BillableCourse confirmedBillableCourse)
                {
                    if(c.State.IsIn(ConfirmationState.Pending, ConfirmationState.Error))
                    {
                        //...assign all already stacked (=persisted) dates in this data context to the same course
                        confirmedBillableCourse.BillableDates.ForEach(bd =>
                        {
                            // Confirmation dates get the confirmed course's local id so they line
                            // up with the course they were confirmed for.
                            bd.CourseId = confirmedBillableCourse.CourseId.LocalId;
                        });
                    }

                    if(c.State == ConfirmationState.Pending)
                    {
                        // Example: stored dates 5 and 6 with a pending confirmation holding 5.
                        // Date 5 is replaced by the confirmation's copy marked Billable, and date
                        // 6 stays as loaded.
                        coursesDates.RemoveAll(cd =>
                            confirmedBillableCourse.BillableDates.Any(bd =>
                                bd.Id == cd.Id && bd.Id > 0)); //remove all already stacked
                        confirmedBillableCourse.BillableDates.ForEach(bd =>
                            bd.BillingState =
                                BillingState.Billable); //actually a "None"-State but display on FE as "Ready"
                        coursesDates.AddRange(confirmedBillableCourse.BillableDates);
                    }
                    else if(c.State == ConfirmationState.Error)
                    {
                        coursesDates.RemoveAll(cd =>
                            confirmedBillableCourse.BillableDates.Any(bd =>
                                bd.Id == cd.Id && bd.Id > 0)); //remove all already stacked
                        confirmedBillableCourse.BillableDates.ForEach(bd =>
                        {
                            bd.BillingState = BillingState.Error;
                            // Errored dates keep their earlier note after the prefixed error text.
                            bd.Note = $"Bei der Abrechnung ist ein Fehler aufgetreten. {bd.Note}";
                        });
                        coursesDates.AddRange(confirmedBillableCourse.BillableDates);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the lecturer row by local id and delegates. A missing row gives a null newsletter
        /// value.
        /// </summary>
        public AgreementsContainer GetAgreements(IOrmLiteDbContext dbContext, LecturerAccount lec)
        {
            var doz = dbContext.Connection.SingleById<DOZENTEN>(lec.Id.LocalId);

            return GetAgreements(dbContext, lec, doz);
        }

        /// <summary>
        /// Newsletter is null when there is no lecturer row or the flag is blank. It is true for
        /// "J" or "K" in any case, and false for anything else. PrivacyPolicy is null without a
        /// DOZENTEN2 row. It is true only when a signing date exists and either no revocation
        /// exists or the signing is later than the revocation. Equal dates count as revoked.
        /// </summary>
        protected override AgreementsContainer GetAgreements(IOrmLiteDbContext dbContext, LecturerAccount lec,
            DOZENTEN doz)
        {
            var ac = new AgreementsContainer();
            if(doz == null || string.IsNullOrWhiteSpace(doz.Newsl_Erlaubt))
            {
                ac.Newsletter = null;
            }
            else if(StringHelper.SafeToUpper(doz.Newsl_Erlaubt).IsIn("J", "K"))
            {
                ac.Newsletter = true;
            }
            else
            {
                ac.Newsletter = false;
            }

            var doz2 = dbContext.Connection.SingleById<DOZENTEN2>(lec.Id.LocalId);
            if(doz2 == null)
            {
                ac.PrivacyPolicy = null;
            }
            else
            {
                if(doz2.DSE_UNTERSCHRIEBEN_DATUM != null)
                {
                    if(doz2.DSE_WIDERRUFEN_DATUM == null ||
                       doz2.DSE_UNTERSCHRIEBEN_DATUM > doz2.DSE_WIDERRUFEN_DATUM)
                    {
                        ac.PrivacyPolicy = true;
                    }
                    else
                    {
                        ac.PrivacyPolicy = false;
                    }
                }
                else
                {
                    ac.PrivacyPolicy = false;
                }
            }

            return ac;
        }

        /// <summary>
        /// Loads the lecturer row and hands it to the protected overload.
        /// </summary>
        public override void SaveAgreements(IOrmLiteDbContext dbContext, LecturerAccount lec)
        {
            var doz = dbContext.Connection.SingleById<DOZENTEN>(lec.Id.LocalId);

            SaveAgreements(dbContext, lec, doz);
        }

        /// <summary>
        /// Nothing is written unless the agreements report a change. A null value leaves that
        /// agreement untouched. Newsletter true is stored as "J" and false as "N". The agreements
        /// are then marked as updated.
        /// </summary>
        protected override void SaveAgreements(IOrmLiteDbContext dbContext, LecturerAccount user, DOZENTEN doz)
        {
            if(user.Agreements.IsChanged())
            {
                if(user.Agreements.Newsletter != null)
                {
                    SaveNewsletter(dbContext, doz, user.Agreements.Newsletter.Value ? "J" : "N");
                }

                if(user.Agreements.PrivacyPolicy != null)
                {
                    SavePrivacyPolicy(dbContext, user.Id, user.Agreements.PrivacyPolicy.Value);
                }

                user.Agreements.DbChangeAction = DbChangeAction.updated;
            }
        }

        /// <summary>
        /// Creates the DOZENTEN2 row when missing. Consent stamps the signing fields and withdrawal
        /// stamps the revocation fields, each with the configured user id, the current time and
        /// channel "I". The opposite pair is left as is, so GetAgreements decides by comparing the
        /// two dates.
        /// </summary>
        protected void SavePrivacyPolicy(IOrmLiteDbContext dbContext, GlobalId personId, bool value)
        {
            var doz2 = dbContext.Connection.SingleById<DOZENTEN2>(personId.LocalId);
            var insertIntoDb = false;
            if(doz2 == null)
            {
                insertIntoDb = true;
                doz2 = new DOZENTEN2
                {
                    NR = personId.ToInt()
                };
            }

            if(value)
            {
                doz2.DSE_UNTERSCHRIEBEN_BEARBEITER = ConfigurationManager.Settings.TargetSystemOptions.UserId;
                doz2.DSE_UNTERSCHRIEBEN_DATUM = DateTime.Now;
                doz2.DSE_UNTERSCHRIEBEN_WEG = "I";
            }
            else
            {
                doz2.DSE_WIDERRUFEN_BEARBEITER = ConfigurationManager.Settings.TargetSystemOptions.UserId;
                doz2.DSE_WIDERRUFEN_DATUM = DateTime.Now;
                doz2.DSE_WIDERRUFEN_WEG = "I";
            }

            if(insertIntoDb)
            {
                dbContext.Connection.Insert(doz2);
            }
            else
            {
                dbContext.Connection.Update(doz2);
            }
        }

        /// <summary>
        /// Does nothing without a lecturer row. The row is only rewritten, with a protocol entry
        /// holding the old and new value, when consent actually flips. Stored "K" with new value
        /// "J" counts as no change. Any value other than "J", "K" or "N" never updates the row.
        /// </summary>
        protected void SaveNewsletter(IOrmLiteDbContext dbContext, DOZENTEN doz, string value)
        {
            if(doz != null)
            {
                if((StringHelper.SafeToUpper(value).IsIn("J", "K") &&
                    !StringHelper.SafeToUpper(doz.Newsl_Erlaubt).IsIn("J", "K")) ||
                   (StringHelper.SafeToUpper(value) == "N" && StringHelper.SafeToUpper(doz.Newsl_Erlaubt) != "N"))
                {
                    var old_Newsl_Erlaubt = doz.Newsl_Erlaubt;
                    doz.Newsl_Erlaubt = value;
                    doz.Newsl_Bemerk = "Aktualisierung durch Benutzer";
                    doz.Newsl_Erlart = "I"; //automatisch 
                    doz.Newsl_AnlBearb = ConfigurationManager.Settings.TargetSystemOptions.UserId;
                    doz.Newsl_AnlDatum = DateTime.Now;

                    dbContext.Connection.Update(doz);
                    dbContext.AddProtocol(doz.NR, "DOZENTEN", "Newsl_Erlaubt".ToUpper(), old_Newsl_Erlaubt, value,
                        "Aktualisierung über cyvivan.Connect", "Newsletter Erlaubnis");
                }

                // The optional "SetNewsletterLecturer" template runs even when the flag did not
                // change. It receives "W" for consent ("J" or "K") and "F" for anything else.
                var query = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "SetNewsletterLecturer");
                if(query != null && !query.Statement.IsNullOrEmptyAfterTrim())
                {
                    var param = new
                    {
                        kommNr = doz.NR,
                        wert = value.SafeToUpper().IsIn("J", "K") ? "W" : "F",
                        bezeichner = "via Benutzerprofil/Buchung",
                    };
                    dbContext.Connection.ExecuteNonQuery(query.Statement, param);
                }
            }
        }

        public List<Lecturer> SearchByQualificationIds(
            IOrmLiteDbContext dbContext, List<GlobalId> qualificationIds)
        {
            // Always throws; qualification search is not provided by this repository.
            throw new NotImplementedException("Privoria implementation does not support qualifications yet");
        }

        public Lecturer ApplyToCourse(IOrmLiteDbContext DbContext, CourseDetails course, GlobalId lecturerId)
        {
            // Always throws for every call.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts each global id to an int lecturer number. A null or empty list returns null
        /// rather than an empty list.
        /// </summary>
        public List<Lecturer> GetCourseLecturersByIds(IOrmLiteDbContext dbContext, List<GlobalId> lecturerIds)
        {
            if(!lecturerIds.IsNullOrEmpty())
            {
                var dozIds = lecturerIds.Select(l => l.ToInt()).ToList();

                return GetLecturerPersonByIds(dbContext, dozIds);
            }

            return null;
        }

        /// <summary>
        /// Complete mode books the whole assignment. Any other mode, including Partial, goes to
        /// PerformPartialBilling.
        /// </summary>
        public BillingResult PerformBilling(IOrmLiteDbContext dbContext, BillableCourse billedCourse, bool executeBilling = false)
        {
            switch(billedCourse.CourseBillingMode)
            {
                default:
                case CourseBillingMode.Partial:
                    return PerformPartialBilling(dbContext, billedCourse, executeBilling);

                case CourseBillingMode.Complete:
                    return PerformCompleteBilling(dbContext, billedCourse, executeBilling);
            }
        }

        /// <summary>
        /// Recomputes the totals from the freshly loaded assignment fees and books them only when
        /// executeBilling is set and at least 0.01 remains. Example: 10 units at 40 gives 400. A
        /// travel distance of 50 at 0.3 for 2 units gives 30. With 12.5 expenses and 100 already
        /// paid, TotalFees is 342.5.
        /// </summary>
        private BillingResult PerformCompleteBilling(IOrmLiteDbContext dbContext, BillableCourse billedCourse, bool executeBilling)
        {
            var la = CourseRepository.GetLecturerAssignments(dbContext, new List<string>(){billedCourse.LecturerAssignmentId.ToString()})?.FirstOrDefault();
            // The reloaded assignment replaces the one on the passed course, and an unknown
            // assignment raises NotFoundException.
            billedCourse.LecturerAssignment = la ?? throw new NotFoundException("Lecturer Assignment not found " + billedCourse.LecturerAssignmentId);

            var fees = la.Fees;
            var tallyRes = new BillingResult() //don't change the keys (they are used in db extension functions!)
            {
                TotalUnitCount = fees.LessonUnitCount,
                FeePerUnitCount = fees.LessonUnitFee,
                FeeTotal = Math.Round(fees.LessonUnitCount * fees.LessonUnitFee, 5),
                TravelCostTotal = Math.Round(fees.TravelDistance * fees.TravelFee * fees.TravelUnitCount, 5),
                ExpensesTotal = Math.Round(fees.Expenses, 5),
            };

            // Already paid fees are subtracted only from the grand total. The component totals
            // stay gross.
            tallyRes.TotalFees = Math.Round(tallyRes.FeeTotal + tallyRes.ExpensesTotal + tallyRes.TravelCostTotal - fees.TotalPaidFees, 5);

            if(executeBilling && tallyRes.TotalFees >= 0.01)
            {
                var dozent = dbContext.Connection.SingleById<DOZENTEN>(billedCourse.LecturerAssignment.LecturerId.ToInt());
                var course = dbContext.Connection.SingleById<KURSE>(billedCourse.CourseId.LocalId);

                var lecturerAssignment = dbContext.Connection.SingleById<DOZ_KURS>(billedCourse.LecturerAssignment.Id);

                // Missing paid and advance amounts count as zero before the new total is added.
                // The info note is prefixed and cut to 3000 characters.
                lecturerAssignment.HONBEZAHLT = (lecturerAssignment.HONBEZAHLT ?? 0) + tallyRes.TotalFees;
                lecturerAssignment.HONVORSCH = (lecturerAssignment.HONVORSCH ?? 0) + tallyRes.TotalFees;
                lecturerAssignment.Info = $"Gesamtabrechnung über das KL-Portal\r\n{lecturerAssignment.Info}"
                        .Truncate(3000);
                dbContext.Connection.Save(lecturerAssignment);

                // A single receipt carries the net TotalFees. Its text fields are truncated to the
                // lengths shown. Person number comes from the assignment's lecturer, while the
                // ZAHLUNG rows use the billed course's lecturer id.
                var receipt = new ZAHL_AUS
                {
                    ID = dbContext.GetNextId<ZAHL_AUS>(),
                    ZAHLNR = billedCourse.LecturerAssignmentId,
                    PERSTYP = "D",
                    PERSNR = billedCourse.LecturerAssignment.LecturerId.ToInt(),
                    KURS = billedCourse.CourseId.LocalId,

                    NAME_0 = $"{dozent.NAME} {dozent.VORNAME}".Truncate(35),
                    VERWENZW_0 = $"Honorar für Kurs {billedCourse.CourseId.LocalId}".Truncate(27),
                    VERWENZW_1 = $"{course.KURZBEZ}".Truncate(27),
                    VERWENZW_2 = $"Beginn: {course.BEGINN_DAT:dd.MM.yyyy}",

                    Vwz_Sepa = $"Zahlung fuer cyvivan-Veranstaltung: {billedCourse.CourseId.LocalId}\r\n{course.KURZBEZ}\r\nBeginn: {course.BEGINN_DAT:dd.MM.yyyy}\r\n{tallyRes.TotalFees:0.00} Honorar".Truncate(140),

                    BETRAG = tallyRes.TotalFees,

                    //additional fields for sepa support:
                    Iban = dozent.IBAN,
                    Bic = dozent.BIC,
                    Sepa = "W",
                    GEN_DAT = DateTime.Now,
                    TYP = "H",
                    Netto = tallyRes.TotalFees,
                    bankbez = dozent.BANKBEZ?.Truncate(30),
                };

                dbContext.Connection.Insert(receipt);

                // One payment row per component of at least 0.01: ART "2" for fees, "3" for travel
                // and "4" for expenses. Each uses the course's matching account and cost centre
                // and links back to the receipt. With the example above, the receipt holds 342.5
                // while the payments hold 400, 30 and 12.5.
                if(tallyRes.FeeTotal >= 0.01)
                {
                    var payment = new ZAHLUNG
                    {
                        ID = dbContext.GetNextId<ZAHLUNG>(),
                        KNR = billedCourse.CourseId.LocalId,
                        TNR = billedCourse.LecturerId.ToInt(),
                        TYP = "D",
                        ART = "2",
                        GEB_ART = (int)PaymentOption.Regular,
                        SOLL_IST = "I",
                        BELEGID = billedCourse.LecturerAssignmentId,
                        ZAHL_AUS_ID = receipt.ID,
                        DATUM = DateTime.Today,
                        UHRZEIT = DateTime.Now.ToString("HH:mm"),
                        TEXT = $"Normale Honorarzahlung (Überweisung)",
                        BELEG = $"Auszug ???",
                        BETRAG = tallyRes.FeeTotal.ToDecimal(),
                        KONTO = course.FIBUKTO_1,
                        KOSTENST = course.FIBUKOST_1,
                        FAELLIGKEIT = Constants.MINDATE,
                        DP = "F",
                        preiskat = -1,
                        intern = "F",
                        zahlart = "U",
                        zpf = billedCourse.LecturerId.ToInt(),
                    };
                    dbContext.Connection.Insert(payment);
                }

                if(tallyRes.TravelCostTotal >= 0.01)
                {
                    var payment = new ZAHLUNG
                    {
                        ID = dbContext.GetNextId<ZAHLUNG>(),
                        KNR = billedCourse.CourseId.LocalId,
                        TNR = billedCourse.LecturerId.ToInt(),
                        TYP = "D",
                        ART = "3",
                        GEB_ART = (int)PaymentOption.Regular,
                        SOLL_IST = "I",
                        BELEGID = billedCourse.LecturerAssignmentId,
                        ZAHL_AUS_ID = receipt.ID,
                        DATUM = DateTime.Today,
                        UHRZEIT = DateTime.Now.ToString("HH:mm"),
                        TEXT = $"Normale Honorarzahlung (Fk.) (Überweisung)",
                        BELEG = $"Auszug ???",
                        BETRAG = tallyRes.TravelCostTotal.ToDecimal(),
                        KONTO = course.FIBUKTO_2,
                        KOSTENST = course.FIBUKOST_2,
                        FAELLIGKEIT = Constants.MINDATE,
                        DP = "F",
                        preiskat = -1,
                        intern = "F",
                        zahlart = "U",
                        zpf = billedCourse.LecturerId.ToInt(),
                    };
                    dbContext.Connection.Insert(payment);
                }

                if(tallyRes.ExpensesTotal >= 0.01)
                {
                    var payment = new ZAHLUNG
                    {
                        ID = dbContext.GetNextId<ZAHLUNG>(),
                        KNR = billedCourse.CourseId.LocalId,
                        TNR = billedCourse.LecturerId.ToInt(),
                        TYP = "D",
                        ART = "4",
                        GEB_ART = (int)PaymentOption.Regular,
                        SOLL_IST = "I",
                        BELEGID = billedCourse.LecturerAssignmentId,
                        ZAHL_AUS_ID = receipt.ID,
                        DATUM = DateTime.Today,
                        UHRZEIT = DateTime.Now.ToString("HH:mm"),
                        TEXT = $"Normale Honorarzahlung (Sp.) (Überweisung)",
                        BELEG = $"Auszug ???",
                        BETRAG = tallyRes.ExpensesTotal.ToDecimal(),
                        KONTO = course.FIBUKTO_3,
                        KOSTENST = course.FIBUKOST_3,
                        FAELLIGKEIT = Constants.MINDATE,
                        DP = "F",
                        preiskat = -1,
                        intern = "F",
                        zahlart = "U",
                        zpf = billedCourse.LecturerId.ToInt(),
                    };
                    dbContext.Connection.Insert(payment);
                }
            }


            // Stamps the receipt date on every course date of this course and lecturer. This
            // happens whenever billing is executed, even if nothing was booked, and also in
            // receipt-only mode without execution.
            if(executeBilling || ConfigurationManager.Settings.LecturerAccountOptions.BillingMode == BillingMode.ReceiptOnly)
            {
                dbContext.Connection.UpdateOnly(new KURSTAGE() { rechnungseingang = System.DateTime.Now },
                            onlyFields: kt => new { kt.rechnungseingang },
                            where: kt => kt.KNR == billedCourse.CourseId.LocalId && kt.DNR == billedCourse.LecturerId.ToInt()); //stamp date of receipt onto all billable course dates...
            }

            return tallyRes;
        }

        /// <summary>
        /// Runs the configured "GetNotifications" template with the lecturer number as int and
        /// returns each row as a column dictionary. Null is returned when the template is missing
        /// or blank, or when the query yields null.
        /// </summary>
        public List<IDictionary<string, object>> GetLecturerNotifications(
            IOrmLiteDbContext dbContext, GlobalId lecturerId)
        {
            var query = ConfigurationManager.SqlTemplates.GetQuery("Lecturers", "GetNotifications");
            if(query != null && !string.IsNullOrWhiteSpace(query.Statement))
            {
                var param = new {dozId = lecturerId.LocalId.ToInt()};
                var notifications = dbContext.DynamicQuery(query.Statement, param);

                if(notifications == null)
                    return null;

                return notifications.ToList();
            }

            return null;
        }

        /// <summary>
        /// Intentionally empty: no balance is loaded for lecturers.
        /// </summary>
        protected override void GetUserBalance(LecturerAccount userAccount, cyvivan.Connect.Privoria.Entities.DOZENTEN teilUser)
        {
            //NOP Privoria
        }
    }
}
