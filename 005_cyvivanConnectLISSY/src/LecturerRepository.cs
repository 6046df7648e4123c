/*
 * Reads and writes lecturer accounts over the LISSY address tables. The generic account base does
 * the main work, and the overrides add dynamic fields and a vita text whose storage location is
 * picked by the LissyDozVitaMapping setting. Logins are stored as WEB_LOGINS rows. When a login is
 * looked up, it is flagged inactive if the lecturer's DOZENTEN row is blocked. Course methods take
 * the global id's local part as an ADRESSEN id and work through its DOZENT_ID to list assigned
 * courses, read template-driven billable dates and notifications, and assign the lecturer to an
 * unfilled course.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServiceStack;
using ServiceStack.Text;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// Repository für Dozenten
    /// </summary>
    public partial class LecturerRepository : AccountRepositoryBase<Lecturer, LecturerAccount>, ILecturerRepository, IInternalLoginRepository, ILoginRepository
    {
        /// <summary>
        /// GetLecturedCourses uses this to load course details, but only after the id query has
        /// returned at least one course id.
        /// </summary>
        public ICourseRepository CourseRepository { get; set; }
        /// <summary>
        /// ApplyToCourse passes this on to AssignLecturer unchanged.
        /// </summary>
        public LecturerFeesManager LecturerFeesManager { get; set; }
        
        /// <summary>
        /// Legt einen Login für einen bereits angelegten TN an. 
        /// </summary>
        /// <param name="DbContext"></param>
        /// <param name="username"></param>
        /// <param name="sid"></param>
        /// <returns></returns>
        public virtual WebLogin CreateLogin(IOrmLiteDbContext DbContext, string username, string sid)
        {
            // sid is converted with ToInt. The saved row is then mapped to a WebLogin whose
            // account id is the SID globalized as a person id, so a new login always starts with
            // an unverified mail.
            var webLogin = createWebLogin(DbContext, username, sid.ToInt());

            return new WebLogin
            {
                Id = webLogin.Id,
                UserName = webLogin.USERNAME,
                UserAccountId = State.GlobalizePersonId(webLogin.SID),
                MailVerified = webLogin.verifiedMail
            };
        }
        
        /// <summary>
        /// Builds a WEB_LOGINS row stamped with the local current time and verifiedMail false,
        /// saves it and returns the same object, from which CreateLogin reads Id, USERNAME and SID.
        /// </summary>
        private WEB_LOGINS createWebLogin(IOrmLiteDbContext dbContext, string userName, int sid)
        {
            userName.ThrowIfNullOrEmpty(nameof(userName));
            sid.ThrowIfNull(nameof(sid));

            var result = new WEB_LOGINS
            {
                USERNAME = userName,
                CREATED_AT = DateTime.Now,
                SID = sid,
                verifiedMail = false
            };
            dbContext.Connection.Save(result);
            return result;
        }

        /// <inheritdoc cref="ILoginRepository.GetLoginByUserName"/>
        public override WebLogin GetLoginByUserName(IOrmLiteDbContext dbContext, string userName)
        {
            // The base lookup runs first. The block check is skipped for a missing login, for one
            // already inactive and for one without an account id, so it can only switch Inactive
            // from false to true.
            var login = base.GetLoginByUserName(dbContext, userName);
                
            //Sperre prüfen.
            if (login != null && !login.Inactive && !login.UserAccountId.IsEmpty())
            {
                // The local id is treated as an ADRESSEN id and matched against ADR_ADRESSEN_ID. A
                // non-numeric id leaves Inactive unchanged. A DOZENTEN row with WEB_PORTAL_SPERRE
                // true or ASPERRE "J" marks the login inactive.
                if (int.TryParse(login.UserAccountId.LocalId, out int dozId))
                {
                    login.Inactive = dbContext.Connection.Exists<DOZENTEN>(d =>
                        d.ADR_ADRESSEN_ID == dozId && (d.WEB_PORTAL_SPERRE == true || d.ASPERRE == "J"));
                }
            }

            return login;
        }
        

        /// <summary>
        /// Ermittelt die Account Id für einen angegebenen Benutzernamen.
        /// Durchsucht E-Mail-Adressen und Anmeldenamen
        /// </summary>
        /// <param name="DbContext"></param>
        /// <param name="username"></param>
        /// <returns></returns>
        public virtual string GetIdByUserName(IOrmLiteDbContext DbContext, string username)
        {
            // The result is the ADRESSEN id as a string, or null when neither the primary nor the
            // secondary mail lookup finds an address.
            string accountId = null;
            // The primary EMAIL column is searched only among addresses that have a DOZENT_ID
            // above zero. Ordering by Id makes Single return the lowest matching address id.
            var adr = DbContext.Connection.Single(DbContext.Connection.From<ADRESSEN>()
                .Where(x => x.EMAIL == username && x.DOZENT_ID > 0).OrderBy(x => x.Id));
            if (adr == null)
            {
                // As a fallback, EMAIL2 and EMAIL3 in KOMMUNIKATION_DATA are searched. The sort
                // happens in memory after the select, so the lowest SID wins, and no DOZENT_ID
                // check is applied on this path.
                var sids = DbContext.Connection.Select(DbContext.Connection.From<KOMMUNIKATION_DATA>()
                    .Where(k => k.EMAIL2 == username || k.EMAIL3 == username))
                    .OrderBy(k => k.SID).Select(k => k.SID).ToList();

                // With no match FirstOrDefault gives 0, and the sid > 0 test then leaves adr null.
                int sid = sids.FirstOrDefault();
                if (sid > 0)
                    adr = DbContext.Connection.SingleById<ADRESSEN>(sid);
            }
            if (adr != null)
                accountId = adr.Id.ToString();
            return accountId;
        }

        #region Account

        /// <inheritdoc />
        public LecturerAccount GetLecturerAccountById(IOrmLiteDbContext DbContext, GlobalId lecturerId, string requiredLogin = null)
        {
            // Pending profile changes are looked up only when public data use moderated save mode.
            // Otherwise the flag stays as the base returned it.
            var userAccount = GetAccountById(DbContext, lecturerId, requiredLogin);
            if (userAccount != null && ConfigurationManager.Settings.LecturerAccountOptions.PublicDataSaveMode == SaveMode.Moderated)
                userAccount.HasPendingProfileChanges = HasPendingProfileChanges(DbContext, lecturerId);
            return userAccount;
        }

        /// <inheritdoc cref="AccountRepositoryBase{TPerson,TAccount}.OnPersonRead"/>
        protected override void OnPersonRead(IOrmLiteDbContext dbContext, Lecturer person, ADRESSEN ad,
            KOMMUNIKATION_DATA komm)
        {
            // Dynamic fields are loaded on every read. The vita is loaded only for addresses with
            // a DOZENT_ID above zero, from the store chosen by the mapping setting, and any other
            // mapping value leaves Vita unset.
            var dynamicFieldsMeta = GetDynamicFieldsMetaData();
            person.DynamicData = dbContext.LoadDynamicData(dynamicFieldsMeta, ad);
            
            switch (ConfigurationManager.Settings.LecturerAccountOptions.LissyDozVitaMapping)
            {
                case LissyDozVitaMapping.NotizPlain:
                    if (ad.DOZENT_ID.GetValueOrDefault(0) > 0)
                    person.Vita =
                        dbContext.GetNotizPlain(ad.DOZENT_ID.Value);
                    break;
                case LissyDozVitaMapping.NotizRtf:
                    if (ad.DOZENT_ID.GetValueOrDefault(0) > 0)
                        person.Vita =
                            dbContext.GetNotizRtf(ad.DOZENT_ID.Value);
                    break;
                case LissyDozVitaMapping.Webtext:
                    if (ad.DOZENT_ID.GetValueOrDefault(0) > 0)
                        person.Vita =
                            dbContext.GetWebtext(ad.DOZENT_ID.Value);
                    break;
            }
        }
        
        /// <inheritdoc cref="AccountRepositoryBase{TPerson,TAccount}.OnPersonWrite"/>
        protected override void OnPersonWrite(IOrmLiteDbContext dbContext, Lecturer person, ADRESSEN ad,
            SetAccountOptions options = null)
        {
            // Dynamic data are written only when present, so an empty collection leaves the stored
            // fields untouched.
            if (!person.DynamicData.IsNullOrEmpty())
            {
                /*Update für DynamicFields (definierbare Zusatzfelder*/
                var dynamicFieldsMeta = GetDynamicFieldsMetaData();
                dbContext.SaveDynamicData(person.DynamicData, dynamicFieldsMeta, ad);
            }
            // Discount details apply only to non-company persons who already have a Teilnehmer
            // row. They are saved when a justification text is given or when the options allow
            // deleting discount details, using the fallback month count from the booking options.
            if (!person.IsCompany())
            {
                var tn = dbContext.GetTeilnehmer(ad);
                if (tn != null)
                {
                    if ((person.DefaultDiscountDetail != null &&
                        !string.IsNullOrWhiteSpace(person.DefaultDiscountDetail.Justification)) ||
                        options?.AllowDeleteOfDiscountDetails == true)
                        SaveDiscountDetails(dbContext, person, tn,
                            ConfigurationManager.Settings.BookingOptions.FallbackDiscountMonths);
                }
            }

            // An empty vita is never written, so this path cannot clear an existing vita text.
            // Writing also needs a DOZENT_ID above zero and goes to the same store that
            // OnPersonRead reads from.
            if (!person.Vita.IsNullOrEmpty())
            {
                if (ad.DOZENT_ID.GetValueOrDefault(0) > 0)
                {
                    switch (ConfigurationManager.Settings.LecturerAccountOptions.LissyDozVitaMapping)
                    {
                        case LissyDozVitaMapping.NotizPlain:
                            dbContext.SetNotizPlain(ad.DOZENT_ID.Value, person.Vita);
                            break;
                        case LissyDozVitaMapping.NotizRtf:
                            dbContext.SetNotizRtf(ad.DOZENT_ID.Value, person.Vita);
                            break;
                        case LissyDozVitaMapping.Webtext:
                            dbContext.SetWebtext(ad.DOZENT_ID.Value, person.Vita);
                            break;
                    }
                }
            }

        }
        
        /// <inheritdoc />
        public LecturerAccount SetLecturerAccount(IOrmLiteDbContext DbContext, LecturerAccount userAccount, SetAccountOptions options = null)
        {
            return base.SetAccount(DbContext, userAccount, options);
        }

        #endregion
        
        /// <summary>
        /// Gibt Kurse zurück, den der Dozent angehört.
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="lecturerAccountId"></param>
        /// <returns></returns>
        public List<CourseDetails> GetLecturedCourses(IOrmLiteDbContext dbContext, GlobalId lecturerAccountId, string courseConstraintTemplate = null, GetLecturedCourses filter = null)
        {
            // An unknown address, an address id of 0 or an address without DOZENT_ID all raise
            // UserAccountNotFoundException, because every later step needs the DOZENT_ID.
            var adr = dbContext.GetAdressById(lecturerAccountId.LocalId.ToInt());
            if (adr == null || adr.Id == 0 || adr.DOZENT_ID.GetValueOrDefault(0) == 0)
                throw new UserAccountNotFoundException("UserAccount not found!");
            var dozentId = adr.DOZENT_ID.Value;
            // Only course ids are selected, joined to DOZENT2KURS rows for this lecturer with
            // status "Zugeordnet". Full details are loaded later by CourseRepository.
            var query = dbContext.Connection.From<KURS>().Join<DOZENT2KURS>((k, d2k) => k.Id == d2k.KURS_ID && d2k.DOZENT_ID == dozentId && d2k.STATUS == "Zugeordnet").Select(x => x.Id);

            if (filter != null)
            {
                // From and To bound BEGINN_D inclusively. For example, From and To on the same day
                // keep only courses starting on that day.
                if (filter.From.HasValue)
                    query.And(x => x.BEGINN_D >= filter.From.Value);
                if (filter.To.HasValue)
                    query.And(x => x.BEGINN_D <= filter.To.Value);

                if (filter.Limit.HasValue)
                {
                    // Only a positive Limit is applied, so 0 or a negative value returns all
                    // matching ids.
                    if (filter.Limit.Value > 0)
                        query.Limit(filter.Limit.Value);
                }
            }
            var defaultVariables = ConfigurationManager.GetDefaultVariables(State);
            
            // The optional constraint comes from the "Lecturers" section of the SQL templates.
            // Before substitution, the planning status variable is set, falling back to "in
            // Planung", and the resulting raw SQL fragment is appended to the WHERE clause.
            if (!string.IsNullOrWhiteSpace(courseConstraintTemplate))
            {
                var lecturersCommand =
                    ConfigurationManager.SqlTemplates.GetQuery("Lecturers", courseConstraintTemplate, SqlCommandType.Query);
                if(!lecturersCommand.Statement.IsNullOrEmptyAfterTrim())
                {
                    defaultVariables[nameof(ConfigurationManager.Settings.CourseRequestOptions.PlanningConfirmationCourseStatus)] =
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningConfirmationCourseStatus.WithDefault("in Planung");
                    var constraint2 = defaultVariables.Eval(lecturersCommand.Statement);
                    query.UnsafeAnd(constraint2);
                }
            }

            // The complete statement goes through variable substitution and then a Velocity pass
            // before it runs, so placeholders in the appended fragment are resolved as well.
            var sql = defaultVariables.Eval(query.ToSelectStatement());
            sql = defaultVariables.EvalVelocity(sql);
            var courseIds = dbContext.Connection.Select<string>(sql);
            // An empty id list returns an empty list rather than null, and so does an empty detail
            // result below.
            if (courseIds.IsNullOrEmpty())
                return new List<CourseDetails>();
            // Details are loaded for the found ids, optionally restricted to the filter's article
            // types, sorted by StartDate newest first and pruned to IncludeFields.
            var courses = CourseRepository.GetLecturerCourses(dbContext, courseIds.AsEnumerable(), dozentId.ToString());
            if (!courses.IsNullOrEmpty())
                return filter != null && !filter.ArticleTypes.IsNullOrEmpty()
                    ? courses.Where(x => x.ArticleType.IsIn(filter.ArticleTypes.ToArray())).OrderByDescending(x => x.StartDate).Select(x => x.GetPrunedCopy(filter?.IncludeFields)).ToList()
                    : courses.OrderByDescending(x => x.StartDate).Select(x => x.GetPrunedCopy(filter?.IncludeFields)).ToList();
            return new List<CourseDetails>();
        }

        /// <summary>
        /// Gibt die Informationen zu abrechenbaren Terminen bzw zum Status der Abrechnung bezogen auf einen Kurs bzw einzelner Termine.
        /// Verwendet den sql-Template string im Abschnitt Lecturers.BillableDates
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="userAccountId"></param>
        /// <param name="courseId"></param>
        /// <returns></returns>
        public List<BillableCourseDate> GetBillableCourseDates(IOrmLiteDbContext dbContext, GlobalId userAccountId, string courseId)
        {
            // The result is null, not an empty list, when the BillableDates template is missing or
            // blank. courseId and the lecturer's local id string are bound as named parameters.
            List<BillableCourseDate> billableDates = null;
            var sqlStatement = ConfigurationManager.SqlTemplates.GetQuery("Lecturers", "BillableDates");
            if (sqlStatement != null && !sqlStatement.Statement.IsNullOrEmptyAfterTrim())
            {
                var parameters = new
                {
                    courseId,
                    lecturerAccountId = userAccountId.LocalId
                };
                billableDates = dbContext.Connection.Select<BillableCourseDate>(sqlStatement.Statement, parameters);
            }
            return billableDates;
        }
        
        /// <inheritdoc />
        public Lecturer ApplyToCourse(IOrmLiteDbContext dbContext, CourseDetails course, GlobalId lecturerId)
        {
            // k is loaded before the check because its Id is needed for the assignment.
            var kursId = course.CourseId.ToInt();
            var k = dbContext.Connection.SingleById<KURS>(kursId);
            // Any DOZENT2KURS row for the course, whatever its status, counts as filled. So only
            // the first applicant is assigned, and later ones get a PositionFilled exception.
            if (dbContext.Connection.Count<DOZENT2KURS>(x => x.KURS_ID == kursId) > 0)
                throw new cyvivanConnectException("PositionFilled","The position was already been filled.");
            var adr = dbContext.GetAdressById(lecturerId.LocalId.ToInt());
            // The communication and lecturer records are fetched or created here. Payment is fixed
            // to bank transfer, and the bank account id falls back to 0 when the address has none.
            var komm = dbContext.GetOrCreateKommunikation(adr.Id);

            /* Zahlung */
            var paymentModeDescriptor = "Überweisung";
            var dzi = dbContext.GetOrCreateDozent(adr);
            var bankKto = dbContext.GetMainOrFirstBankAccount(adr);
            dbContext.AssignLecturer(dzi, k.Id, paymentModeDescriptor, "Dozent", bankKto != null ? bankKto.KontoId : 0, "Dozent", adr.Id, true, "Bewerbung auf Kursanfrage", LecturerFeesManager);
            // The returned person is built from the same rows and passed through OnPersonRead, so
            // it carries dynamic data and the vita.
            var person = ToPerson(adr, komm, null);
            OnPersonRead(dbContext, person, adr, komm);
            return person;
        }

        /// <summary>
        /// The metadata are rebuilt on each call. Columns are restricted to the address and
        /// lecturer masks, ADRESSEN and DOZENTEN rows are keyed by address id and DOZENT_ID, and
        /// ZUSATZ_TEXT rows by SID for each of these. An address without DOZENT_ID yields id 0 for
        /// the lecturer tables.
        /// </summary>
        private DynamicDataMetaData<ADRESSEN> GetDynamicFieldsMetaData()
        {
            return new DynamicDataMetaData<ADRESSEN>
            {
                Area = DynamicDataArea.UserAccount,
                Columns = ConfigurationManager.Shared.GetDynamicDataMeta(DynamicDataArea.UserAccount).Where(
                    x => x.MskId.IsIn((int)MskContext.Adress, (int)MskContext.Lecturer)).ToArray(),
                SqlSelect = $"select {{0}} from [ADRESSEN] left outer join [DOZENTEN] on [ADRESSEN].[DOZENT_ID] = [DOZENTEN].[DOZENT_ID] {{1}} where [ADRESSEN].[ADRESSEN_ID] = @id",
                SqlDynamicFieldsJoinColumn = "[ADRESSEN].[ADRESSEN_ID]",
                GetIdValue = (adr) => adr.Id,
                Tables = new List<DynamicDataTableMetaData<ADRESSEN>>
                {
                    new ()
                    {
                        TableName = "ADRESSEN",
                        MskId = (int) MskContext.Adress,
                        SqlUpdateWhere = "[ADRESSEN_ID] = @id",
                        GetIdValue = (adr) => adr.Id
                    },
                    new()
                    {
                        TableName = "ZUSATZ_TEXT",
                        MskId = (int) MskContext.Adress,
                        SqlJoinColumnLongStaticFields = "ADRESSEN.ADRESSEN_ID",
                        SqlUpdateWhere = "[SID] = @id",
                        GetIdValue = (adr) => adr.Id
                    },
                    new DynamicDataTableMetaData<ADRESSEN>
                    {
                        TableName = "DOZENTEN",
                        MskId = (int) MskContext.Lecturer,
                        SqlUpdateWhere = "[DOZENT_ID] = @id",
                        GetIdValue = (adr) => adr.DOZENT_ID.GetValueOrDefault(0)
                    },
                    new DynamicDataTableMetaData<ADRESSEN>
                    {
                        TableName = "ZUSATZ_TEXT",
                        MskId = (int) MskContext.Lecturer,
                        SqlJoinColumnLongStaticFields = "[ADRESSEN].[DOZENT_ID]",
                        SqlUpdateWhere = "[SID] = @id",
                        GetIdValue = (adr) => adr.DOZENT_ID.GetValueOrDefault(0)
                    }
                }
            };
        }

        /// <summary>
        /// Gibt die Notizen zurück, die einem Dozent zugeordnet sind.
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="lecturerId"></param>
        /// <returns></returns>
        public List<IDictionary<string, object>> GetLecturerNotifications(IOrmLiteDbContext dbContext, GlobalId lecturerId)
        {
            // The result is null when the GetNotifications template is missing or blank. The
            // lecturer's local id is converted to int and bound as @id.
            var sqlStatement = ConfigurationManager.SqlTemplates.GetQuery("Lecturers", "GetNotifications");
            if (sqlStatement != null && !sqlStatement.Statement.IsNullOrEmptyAfterTrim())
            {
                var parameters = new
                {
                    id = lecturerId.LocalId.ToInt()
                };
                var result = dbContext.DynamicQuery(sqlStatement.Statement, parameters);
                return result?.ToList();
            }

            return null;
        }
    }
}
