/*
 * Adapts the portal's course operations to the KURS, WEB, TERMINE, registration and cooperation
 * tables, by overriding hooks of CourseRepositoryBase. One path post-processes loaded course
 * details: it sets the discount mode from configuration, splits search text, and attaches
 * extra-field rows that it loads through metadata-built SQL. Another path writes data. It turns a
 * course request into a planned course with dates, content and registrations, saves organizer and
 * lecturer edits through SaveCourseData, and imports, publishes or refreshes cooperation courses.
 * Every write takes the caller's IOrmLiteDbContext, and most of them add a history entry. The
 * injected SqlTranslator and LocalNotifications properties must be set before the methods that use
 * them run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using cyvivan.Connect.ServiceInterface;
using static cyvivan.Connect.ServiceInterface.ScriptHelper;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.Logging;
using ServiceStack.OrmLite;

namespace cyvivan.Connect.LISSY
{
    public partial class CourseRepository : CourseRepositoryBase
    {
        /// <summary>
        /// Class-wide logger, created once for the type.
        /// </summary>
        private static readonly ILog s_log = LogManager.GetLogger(typeof(CourseRepository));
        /// <summary>
        /// Used as the SQL translation callback when CreateCourseRequest generates a course number
        /// and builds each registration. Building the AnmeldenParams delegate reads this property
        /// at once, so it must be set before that method is called.
        /// </summary>
        public ISqlTranslator SqlTranslator { get; set; }

        public FeesManager FeesManager { get; set; }

        public LecturerFeesManager LecturerFeesManager { get; set; }

        /// <summary>
        /// UpdateLecturedCourse sends its internal message to the course's staffer through this, in
        /// each of its three branches.
        /// </summary>
        public ILocalNotificationProcessor LocalNotifications { get; set; }

        /// <summary>
        /// The discount mode is set from BookingOptions.DisableDicounts before the base processing
        /// runs. Afterwards any free search text is moved into the SearchItems list.
        /// </summary>
        public override void PostProcessCourseDetails(CourseDetails course, bool explainStatus, ICustomCourseProcessor customPreProcessor, ICustomCourseProcessor customPostProcessor, ICourseStatusProcessingOptions customOptions = null)
        {
            // LISSY: Rabatt aussetzen
            if (ConfigurationManager.Settings.BookingOptions.DisableDicounts)
            {
                course.DiscountEvalDateMode = DiscountMode.Disabled;
            }
            else
            {
                course.DiscountEvalDateMode = DiscountMode.EvalAtCourseStart;
            }

            // The discount mode was assigned above, so it is already on the course while the base
            // processing runs.
            base.PostProcessCourseDetails(course, explainStatus, customPreProcessor, customPostProcessor, customOptions);

            // LISSY: Wenn im Suchfeld Text vorhanden ist, Textcontainer leeren und beachten
            if (!string.IsNullOrWhiteSpace(course.SearchItemText))
            {
                // An existing list is kept, and the split items are appended to it.
                if (course.SearchItems == null)
                {
                    course.SearchItems = new List<string>();
                }

                // The text is split on ';' and pieces that are blank after trimming are dropped.
                // For example "Yoga; Pilates;; " adds "Yoga" and "Pilates".
                foreach (var searchItem in course.SearchItemText.Split(';').Where(x => !x.Trim().IsNullOrEmpty()))
                {
                    course.SearchItems.Add(searchItem.Trim());
                }

                // Clearing the text means that running this method again on the same object does
                // not add the same items twice.
                course.SearchItemText = null;
            }
        }

        /// <summary>
        /// Builds the extra-field query from GetDynamicFieldsMetaData, evaluates it through
        /// ctx.Variables and runs it with ctx.Parameters. Each result row is then attached to the
        /// matching course in coursesDic. A row with no "courseId" value, an empty key or a key not
        /// in the dictionary is ignored. If two rows share a key, the later row replaces the
        /// earlier one.
        /// </summary>
        protected override void LoadDynamicFields(ICourseDetailsQueryContext ctx, Dictionary<string, CourseDetails> coursesDic)
        {
            DynamicDataMetaData<CourseDetails> meta = GetDynamicFieldsMetaData(ConfigurationManager);
            var sqlKeyName = "courseId";

            string sql;
            // If the context cannot build SQL for this metadata, the method returns and no course
            // gets DynamicData.
            if (ctx.DbContext.GetLoadDynamicDataSql(meta, out sql))
            {
                var sqlResult = ctx.Variables.Eval(sql);

                foreach (var row in ctx.DbContext.DynamicQuery(sqlResult, ctx.Parameters))
                {
                    if (row.TryGetValue(sqlKeyName, out var key))
                    {
                        var keyStr = key.ToString();
                        CourseDetails detail;
                        if (!keyStr.IsNullOrEmpty() && coursesDic.TryGetValue(keyStr, out detail))
                        {
                            // The whole row dictionary, key column included, becomes the course's
                            // DynamicData.
                            detail.DynamicData = row;
                        }
                    }
                }
            }
        }

        private static DynamicDataMetaData<CourseDetails> GetDynamicFieldsMetaData(IConfigurationManager configManager)
        {
            var dynamicFieldMeta = configManager.Shared.GetDynamicDataMeta(DynamicDataArea.Course).Where(x => x.MskId.IsIn(7)).ToArray();

            return new DynamicDataMetaData<CourseDetails>
            {
                Area = DynamicDataArea.Course,
                Columns = dynamicFieldMeta,
                SqlSelect = "select KURS.KURS_ID as CourseId, {0} from [KURS] left outer join [WEB] on [KURS].[KURS_ID] = [WEB].[SID] {1} where [KURS].[KURS_ID] in (@CourseId)",
                SqlDynamicFieldsJoinColumn = "KURS.KURS_ID",
                GetIdValue = c => c.CourseId.ToInt(),
                Tables = new List<DynamicDataTableMetaData<CourseDetails>>
                {
                    new DynamicDataTableMetaData<CourseDetails> { TableName = "KURS", MskId = Constants.Mask.KURS, SqlUpdateWhere = "[KURS_ID] = @id", GetIdValue = c => c.CourseId.ToInt() },
                    new DynamicDataTableMetaData<CourseDetails> { TableName = "WEB", MskId = Constants.Mask.KURS, SqlUpdateWhere = "[SID] = @id", GetIdValue = c => c.CourseId.ToInt() },
                    new DynamicDataTableMetaData<CourseDetails> { TableName = "ZUSATZFELD_VALUES", MskId = Constants.Mask.KURS, SqlUpdateWhere = "[SID] = @id", GetIdValue = c => c.CourseId.ToInt() },
                    new DynamicDataTableMetaData<CourseDetails> { TableName = "ZUSATZ_TEXT", MskId = Constants.Mask.KURS, SqlJoinColumnLongStaticFields = "KURS.KURS_ID", SqlUpdateWhere = "[SID] = @id", GetIdValue = c => c.CourseId.ToInt() }
                }
            };
        }

        /// <summary>
        /// Same shape as GetDynamicFieldsMetaData, but for the content fields. The columns come
        /// from the CourseContent metadata, also filtered on MskId 7. The select joins INHALT,
        /// NOTIZ and WEB on SID, and the updatable tables are those three. Area is set to Course
        /// here.
        /// </summary>
        private static DynamicDataMetaData<CourseDetails> GetCourseContentMetaData(IConfigurationManager configManager)
        {
            var dynamicFieldMeta = configManager.Shared.GetDynamicDataMeta(DynamicDataArea.CourseContent).Where(x => x.MskId.IsIn(7)).ToArray();

            return new DynamicDataMetaData<CourseDetails>
            {
                Area = DynamicDataArea.Course,
                Columns = dynamicFieldMeta,
                SqlSelect = "select KURS.KURS_ID as CourseId, {0} from [KURS] left outer join [INHALT] on [KURS].[KURS_ID] = [INHALT].[SID] left outer join [NOTIZ] on [KURS].[KURS_ID] = [NOTIZ].[SID] left outer join [WEB] on [KURS].[KURS_ID] = [WEB].[SID] {1} where [KURS].[KURS_ID] in (@CourseId)",
                SqlDynamicFieldsJoinColumn = "KURS.KURS_ID",
                GetIdValue = c => c.CourseId.ToInt(),
                Tables = new List<DynamicDataTableMetaData<CourseDetails>>
                {
                    new DynamicDataTableMetaData<CourseDetails> { TableName = "INHALT", MskId = Constants.Mask.KURS, SqlUpdateWhere = "[SID] = @id", GetIdValue = c => c.CourseId.ToInt() },
                    new DynamicDataTableMetaData<CourseDetails> { TableName = "NOTIZ", MskId = Constants.Mask.KURS, SqlUpdateWhere = "[SID] = @id", GetIdValue = c => c.CourseId.ToInt() },
                    new DynamicDataTableMetaData<CourseDetails> { TableName = "WEB", MskId = Constants.Mask.KURS, SqlUpdateWhere = "[SID] = @id", GetIdValue = c => c.CourseId.ToInt() }
                }
            };
        }

        /// <summary>
        /// Looks up a single KURS row by period (PERIODE) and course number (KNR), and returns its
        /// Id as a string. If no row is found it throws NotFoundException. For example period "P"
        /// and number "100" gives the message "Course P-100 could not be found in course
        /// database!".
        /// </summary>
        public override string GetCourseId(IOrmLiteDbContext dbContext, string semester, string courseNumber)
        {
            var course = dbContext.Connection.Single<KURS>(x => x.PERIODE == semester && x.KNR == courseNumber);
            if (course == null)
            {
                throw new NotFoundException("CourseNotFoundException", "Course {0}-{1} could not be found in course database!".Fmt(semester, courseNumber));
            }

            return course.Id.ToString();
        }

        public override CourseDetails CreateCourseRequest(IOrmLiteDbContext dbContext, CourseRequest courseRequest)
        {
            CourseRequestOptions options = ConfigurationManager.Settings.CourseRequestOptions;

            // The number comes from the configured sequence name, or from "KNR_ANFRAGE" when none
            // is set. Only when that yields a blank number is a second attempt made, and it uses
            // "KNR" only if no sequence name is configured. A configured name is simply tried
            // twice.
            string courseNumber = dbContext.GenerateNumber(options.NumberSequenceName.WithDefault("KNR_ANFRAGE"), "-1", x => SqlTranslator.Translate(x));
            if (string.IsNullOrWhiteSpace(courseNumber))
                courseNumber = dbContext.GenerateNumber(options.NumberSequenceName.WithDefault("KNR"), "-1", x => SqlTranslator.Translate(x));

            // The request is stored as a planned course ("geplant") with all participant counters
            // at zero, except TN_MAX. TN_MAX is the attendee count cast to short, or 0 when
            // Attendees is null. KNR falls back to "REQ" if both number attempts came back empty.
            // KENNUNG takes the configured marker, or "Kursanfrage" when none is set.
            var kurs = new KURS
            {
                Id = dbContext.GetNextId(3),
                PERIODE = options.TargetPeriod.WithDefault("P"),
                KNR = courseNumber.WithDefault("REQ"),
                TITEL1 = courseRequest.RequestedCourse.Title.Truncate(248), // wegen " (ab 21.01.15)"
                TITEL2 = "- Kursanfrage vom {0} -".Fmt(DateTime.Now.ToShortDateString()),
                ZUSATZ = "Anfrage durch {0}".Fmt(courseRequest.ContactPerson).Truncate(248), // wegen " (...)"
                TN_MIN = 0,
                TN_MAX = (short)(courseRequest.Attendees == null ? 0 : courseRequest.Attendees.Count),
                TN_IST = 0,
                TN_WL = 0,
                TN_INTERESSENT = 0,
                TN_PLAN = 0,
                TN_GRPIST = 0,
                TN_GRPMAX = 0,
                STATUS = "geplant",
                KENNUNG = options.Marker.WithDefault("Kursanfrage"),
                ANMELDEFORM = "Einzelanmeldung",
                SPERRE_E = "J",
                SPERRE_K = "J",
                KURS_EURO = "J",
                ROWID = Guid.NewGuid(),
                FELD19 = "N",
                FELD20 = "N"
            };

            // The KURS row is inserted first. Its Id is then written into the sid or SID column of
            // the WEB, TERMINE and OBJ2TERMIN rows created below.
            dbContext.Connection.Insert(kurs);

            // The companion WEB row starts with both anmeldung and freigabe set to "N". The
            // free-text date details and the notes go into termintext and hinweis.
            var web = new WEB
            {
                Id = dbContext.GetNextId(1),
                sid = kurs.Id,
                anmeldung = "N",
                freigabe = "N",
                termintext = courseRequest.RequestedCourse.DatesDetails,
                hinweis = courseRequest.RequestedCourse.Notes
            };

            dbContext.Connection.Insert(web);

            // With no requested dates, TAGE, UST and the begin and end fields stay unset, and the
            // KURS row is not updated again.
            if (!courseRequest.RequestedCourse.Dates.IsNullOrEmpty())
            {
                double totalUnits = 0;
                var termineList = new List<TERMINE>();
                foreach (var date in courseRequest.RequestedCourse.Dates)
                {
                    // Each requested date gets its own TERMINE id. Its INFO text is the course
                    // number and title, for example "REQ, Yoga".
                    var termin = new TERMINE
                    {
                        Id = dbContext.GetNextId(2),
                        SID = kurs.Id,
                        DBK = 1,
                        INFO = "{0}, {1}".Fmt(kurs.KNR, kurs.TITEL1),
                        INTERNAL = 0,
                        PAUSE = date.BreakTime,
                        ROWID = Guid.NewGuid()
                    };

                    // The start is converted to local time. A separate StartTime is added only
                    // when that local start falls exactly at 00:00. So a midnight start with
                    // StartTime 18:30 becomes 18:30 on that day, while a start already at 09:15
                    // keeps 09:15 and StartTime is ignored.
                    if (date.StartDate.HasRealValue())
                    {
                        termin.START = date.StartDate.Value.ToLocalTime();
                        if (date.StartTime != null && termin.START.Value.Hour == 0 && termin.START.Value.Minute == 0)
                        {
                            termin.START = termin.START.Value.AddHours(date.StartTime.Value.Hour).AddMinutes(date.StartTime.Value.Minute);
                        }
                    }

                    // The end is handled the same way as the start, using EndDate and EndTime.
                    if (date.EndDate.HasRealValue())
                    {
                        termin.END = date.EndDate.Value.ToLocalTime();
                        if (date.EndTime != null && termin.END.Value.Hour == 0 && termin.END.Value.Minute == 0)
                        {
                            termin.END = termin.END.Value.AddHours(date.EndTime.Value.Hour).AddMinutes(date.EndTime.Value.Minute);
                        }
                    }

                    dbContext.Connection.Insert(termin);

                    // Only dates that have both a start and an end count toward the total, which
                    // is the duration in minutes less the break. For example 18:00–21:00 with a
                    // BreakTime of 15 adds 165.
                    if (termin.START != null && termin.END != null)
                        totalUnits += (termin.END.Value - termin.START.Value).TotalMinutes - date.BreakTime;
                    termineList.Add(termin);

                    // Links the new date to the course through OBJ2TERMIN.
                    dbContext.Connection.Insert(new OBJ2TERMIN
                    {
                        SID = kurs.Id,
                        TID = termin.Id,
                        INTERNAL = 0,
                        ROWID = Guid.NewGuid()
                    });
                }

                // TAGE counts every requested date, including dates that had no start or end and
                // so added nothing to the total minutes.
                kurs.TAGE = courseRequest.RequestedCourse.Dates.Count;

                // The divisor for UST is the VALUE of the CONF2LOG row with CONFID 183. It falls
                // back to 45 when the row is missing, its value is empty, it does not parse as a
                // double or it is not positive. For example 165 minutes / 45 gives 3.67.
                var minUnitTimeConfig = dbContext.Connection.Select<CONF2LOG>(c2l => c2l.CONFID == 183).FirstOrDefault();
                double minUST;
                if (double.TryParse(minUnitTimeConfig?.VALUE.WithDefault("45"), out minUST) && minUST > 0)
                    kurs.UST = totalUnits / minUST;
                else
                    kurs.UST = totalUnits / 45;

                // Min and Max skip null starts and ends. If every date lacks one, the field is
                // null. The _D fields keep only the calendar day, while the _U fields keep the
                // full timestamp.
                kurs.BEGINN_D = termineList.Min(x => x.START)?.Date;
                kurs.BEGINN_U = termineList.Min(x => x.START);
                kurs.ENDE_D = termineList.Max(x => x.END)?.Date;
                kurs.ENDE_U = termineList.Max(x => x.END);

                // A second write is needed because the KURS row was inserted before the dates,
                // which provide these aggregates, were known.
                dbContext.Connection.Update(kurs);
            }

            // The content text is the summary, then a line break, then the requester block. The
            // contact person is written through string concatenation, so a null contact gives an
            // empty line.
            var content = new StringBuilder(courseRequest.RequestedCourse.Summary);
            content.AppendLine();
            content.AppendLine("Angefordert von:");
            content.AppendLine("" + courseRequest.ContactPerson);

            // The venue note is added only when VenueDetails has non-whitespace text.
            if (!courseRequest.RequestedCourse.VenueDetails.IsNullOrEmptyAfterTrim())
            {
                content.AppendLine();
                content.AppendLine("Anmerkung zum Kursort:");
                content.AppendLine(courseRequest.RequestedCourse.VenueDetails);
            }
            dbContext.SetInhalt2(kurs.Id, content.ToString());

            // The company address read here is used below to align the company of the contact
            // person and of each attendee.
            var org = dbContext.GetAdressById(courseRequest.Company.Id.ToInt());

            TEILNEHMER_DATA dozent;
            AnmeldenParams par;

            // The contact person becomes a participant and is registered with status
            // "Interessentenliste". Their FIRMA_ID is first set to the company's FIRMA_ID when the
            // two differ.
            if (courseRequest.ContactPerson != null)
            {
                var organizer = dbContext.GetAdressById(courseRequest.ContactPerson.Id.ToInt());
                dozent = dbContext.GetOrCreateTeilnehmer(organizer);

                // update company from dozent if necessary
                if (org.FIRMA_ID != null && (dozent.FIRMA_ID == null || dozent.FIRMA_ID != org.FIRMA_ID))
                {
                    dozent.FIRMA_ID = org.FIRMA_ID;
                    dbContext.Connection.Update(dozent);
                }

                // A participant with no FIRMA_ID is registered with firm 0 (GetValueOrDefault).
                par = new AnmeldenParams(kurs.Id, dozent.Id, 1, "Interessentenliste", null, "Persönlich", "Teilnehmer", 0, "Teilnehmer", 0, dozent.FIRMA_ID.GetValueOrDefault())
                {
                    Info = "Kursanfrage: Ansprechpartner",
                    TranslateSql = SqlTranslator.Translate
                };

                dbContext.Anmelden(par);
            }

            // Each attendee goes through the same steps as the contact person: find or create the
            // participant, align the company, then register. The difference is that attendees get
            // status "Angemeldet" and the info text "Kursanfrage: Teilnehmer".
            if (!courseRequest.Attendees.IsNullOrEmpty())
            {
                foreach (var person in courseRequest.Attendees)
                {
                    var attendee = dbContext.GetAdressById(person.Id.ToInt());
                    dozent = dbContext.GetOrCreateTeilnehmer(attendee);

                    // Firma de Dozenten auf die gewählte Firma setzen
                    
                    if (org.FIRMA_ID != null && (dozent.FIRMA_ID == null || dozent.FIRMA_ID != org.FIRMA_ID))
                    {
                        dozent.FIRMA_ID = org.FIRMA_ID;
                        dbContext.Connection.Update(dozent);
                    }
                    
                    par = new AnmeldenParams(kurs.Id, dozent.Id, 1, "Angemeldet", null, "Persönlich", "Teilnehmer", 0, "Teilnehmer", 0, dozent.FIRMA_ID.GetValueOrDefault())
                    {
                        Info = "Kursanfrage: Teilnehmer",
                        TranslateSql = SqlTranslator.Translate
                    };

                    dbContext.Anmelden(par);
                }
            }

            // The course is reloaded by id, so the result reflects every row written above.
            return this.GetCourseDetails(dbContext, kurs.Id.ToString());
        }

        /// <summary>
        /// Converts the local course id to int, resolves the course's staffer, and returns that
        /// staffer's mail address.
        /// </summary>
        public override string GetCourseStafferEMailByCourseId(IOrmLiteDbContext dbContext, GlobalId courseId)
        {
            var stafferId = dbContext.GetFbLeiter(courseId.LocalId.ToInt());
            return dbContext.GetFbLeiterMail(stafferId);
        }

        /// <summary>
        /// Saves the course under the requesting organization, then logs a "Kurs angelegt" history
        /// entry. The history entry reads course.CourseId after the save, so it uses whatever id
        /// the save left on the course.
        /// </summary>
        public override GlobalId CreateOrganizedCourse(IOrmLiteDbContext dbContext, CreateOrganizedCourse request)
        {
            var course = request.Course;
            SaveCourseData(dbContext, course, new CourseSaveOptions { OrgId = request.OrganizationId });
            dbContext.AddHistorie(course.CourseId.ToInt(), "Internet", "Kurs angelegt", "Veranstalter/Firma hat über Internet-Portal neuen Kurs angelegt", 1);
            return course.GlobalId;
        }

        /// <summary>
        /// Same steps as CreateOrganizedCourse, with a "Kurs bearbeitet" history entry.
        /// </summary>
        public override GlobalId UpdateOrganizedCourse(IOrmLiteDbContext dbContext, UpdateOrganizedCourse request)
        {
            var course = request.Course;
            SaveCourseData(dbContext, course, new CourseSaveOptions { OrgId = request.OrganizationId });
            dbContext.AddHistorie(course.CourseId.ToInt(), "Internet", "Kurs bearbeitet", "Veranstalter/Firma hat über Internet-Portal Kurs bearbeitet.", 1);
            return course.GlobalId;
        }

        /// <summary>
        /// Handles a lecturer's reply to a course offer. The course must have a staffer, and the
        /// session user's lecturer record must be assigned to the course through DOZENT2KURS.
        /// OfferAccepted true saves the course with the planning status. False removes the lecturer
        /// from the course. Null only forwards the note. Each branch sends an internal message to
        /// the staffer and writes a history entry. The same header and body are returned together
        /// with the staffer's mail address.
        /// </summary>
        public override CoursePlanningMailResult UpdateLecturedCourse(IOrmLiteDbContext dbContext, UpdateLecturedCourse request)
        {
            var course = request.Course;
            var kursId = course.Id.ToInt();
            var lecturerId = request.Session.UserAccountId.ToInt();
            var stafferId = dbContext.GetFbLeiter(kursId);

            // A course whose staffer id is null or empty stops here with the German error message.
            if (string.IsNullOrWhiteSpace(stafferId))
            {
                stafferId.ThrowIfNullOrEmpty("Nur Kurse mit FB-Leiter können bearbeitet werden.");
            }

            var adr = dbContext.GetAdressById(lecturerId);
            // The lecturer record is looked up, or created, from the session user's address. Its
            // Id is the one that the assignment lookup matches.
            var doz = dbContext.GetOrCreateDozent(adr);

            // Single gives null when no assignment row exists. The ThrowIfNull that follows then
            // stops the call with a message naming the lecturer and the course id.
            var assignment = dbContext.Connection.Single<DOZENT2KURS>(dk => dk.KURS_ID == kursId && dk.DOZENT_ID == doz.Id);
            assignment.ThrowIfNull($"Kursaktualisierung nicht möglich. Kursleitung {adr.VORNAME} {adr.NAME} ist dem Kurs {kursId} nicht zugeordnet.");

            string message = null;
            string header = null;

            if (request.OfferAccepted != null && request.OfferAccepted.Value)
            {
                // Lecturer accepted the assignment -> change state of course to "in Planung" and notification for staffer
                var opts = new CourseSaveOptions(true) { NoCreate = true, IgnoreContent = false, IgnoreDates = false, IgnoreExtraFields = false };
                // The status passed to the save is the configured
                // PlanningConfirmationCourseStatus, or "in Planung" when that setting is empty.
                SaveCourseData(dbContext, course, opts, ConfigurationManager.Settings.CourseRequestOptions.PlanningConfirmationCourseStatus.WithDefault("in Planung"));

                header = "cyvivan.Portal: Angebot abgegeben - " + course.CourseNumber + " / " + course.Period;
                message = "Das Kursangebot wurde von der Kursleitung aktualisiert." + Environment.NewLine
                          + "Kursleitung: " + adr.VORNAME + " " + adr.NAME + Environment.NewLine
                          + "Kurs: " + course.CourseNumber + " / " + course.Period + Environment.NewLine + Environment.NewLine
                          + "Nachricht der Kursleitung:" + Environment.NewLine
                          + request.Note;

                // The message topic is built from the vendor, the lecturer-assignment type and the
                // assignment row's Id, so the message is tied to this DOZENT2KURS row.
                LocalNotifications.SendInternalNotification(new SendInternalChatMessage
                {
                    Subject = header,
                    Message = message,
                    RecipientName = stafferId,
                    SenderName = "cyvivan.Portal-Kursleitung",
                    MskId = Constants.Mask.DOZENT2KURS,
                    TopicId = new GlobalId(State.VendorId, GlobalId.LecturerAssignmentType, assignment.Id)
                });

                dbContext.AddHistorie(course.CourseId.ToInt(), "Internet", "Kursangebot bearbeitet", "Kursleitung hat über das cyvivan.Portal den Kurs bearbeitet.", 1);
            }
            else if (request.OfferAccepted != null && !request.OfferAccepted.Value)
            {
                // Lecturer declined the assignment -> delete assignment and notification for staffer
                dbContext.RemoveLecturer(doz, kursId);

                // The assignment object was read before RemoveLecturer ran, so its Id is still
                // available for the message topic below.
                header = "cyvivan.Portal: Angebot abgelehnt - " + course.CourseNumber + " / " + course.Period;
                message = "Das Kursangebot wurde von der Kursleitung abgelehnt. Die Kursleitungs-Zuordnung zum Kurs wurde gelöst." + Environment.NewLine
                          + "Kursleitung: " + adr.VORNAME + " " + adr.NAME + Environment.NewLine
                          + "Kurs: " + course.CourseNumber + " / " + course.Period + Environment.NewLine + Environment.NewLine
                          + "Nachricht der Kursleitung:" + Environment.NewLine
                          + request.Note;

                LocalNotifications.SendInternalNotification(new SendInternalChatMessage
                {
                    Subject = header,
                    Message = message,
                    RecipientName = stafferId,
                    SenderName = "cyvivan.Portal-Kursleitung",
                    MskId = Constants.Mask.DOZENT2KURS,
                    TopicId = new GlobalId(State.VendorId, GlobalId.LecturerAssignmentType, assignment.Id)
                });

                dbContext.AddHistorie(course.CourseId.ToInt(), "Internet", "Kursangebot abgelehnt", "Kursleitung hat über das cyvivan.Portal sich aus dem Kurs ausgetragen und das Angebot abgelehnt.", 1);
            }
            else
            {
                // Reached when OfferAccepted is null. No course data is saved; only the note is
                // forwarded and logged.
                header = "cyvivan.Portal: Nachricht - " + course.CourseNumber + " / " + course.Period;
                message = adr.VORNAME + " " + adr.NAME + Environment.NewLine
                          + "Kurs: " + course.CourseNumber + " / " + course.Period + Environment.NewLine + Environment.NewLine
                          + "Nachricht der Kursleitung:" + Environment.NewLine
                          + request.Note;

                LocalNotifications.SendInternalNotification(new SendInternalChatMessage
                {
                    Subject = header,
                    Message = message,
                    RecipientName = stafferId,
                    SenderName = "cyvivan.Portal-Kursleitung",
                    MskId = Constants.Mask.DOZENT2KURS,
                    TopicId = new GlobalId(State.VendorId, GlobalId.LecturerAssignmentType, assignment.Id)
                });

                dbContext.AddHistorie(course.CourseId.ToInt(), "Internet", "Nachricht", "Kursleitung hat über das cyvivan.Portal eine Nachricht verschickt.", 1);
            }

            // The mail address is resolved once after the branches and returned as HpmMailTo,
            // together with the header and body built above.
            string mailTo = dbContext.GetFbLeiterMail(stafferId);

            return new CoursePlanningMailResult
            {
                CourseId = course.GlobalId,
                Body = message,
                Header = header,
                HpmMailTo = mailTo
            };
        }

        /// <summary>
        /// Loads TERMINE rows by id and splits each timestamp into a date part and a time part. The
        /// time is carried on DateTime's default day. For example START at 18:30 gives StartDate at
        /// 00:00 of that day and StartTime of 18:30. A null START or END gives a null date and a
        /// midnight time, and a null PAUSE becomes 0. Ids with no row produce no entry.
        /// </summary>
        public override List<CourseDate> GetCourseDatesByIds(IOrmLiteDbContext dbContext, List<int> courseDateIds)
        {
            var courseDates = dbContext.Connection.SelectByIds<TERMINE>(courseDateIds);
           
            var result = new List<CourseDate>();

            foreach (var date in courseDates)
            {
                result.Add(new CourseDate
                {
                    Id = date.Id,
                    CourseId = "" + date.SID,
                    StartDate = date.START?.Date,
                    StartTime = default(DateTime).Add(date.START?.TimeOfDay ?? TimeSpan.Zero),
                    EndDate = date.END?.Date,
                    EndTime = default(DateTime).Add(date.END?.TimeOfDay ?? TimeSpan.Zero),
                    BreakTime = date.PAUSE ?? 0,
                    DbChangeAction = DbChangeAction.none
                });
            }
            return result;
        }

        /// <summary>
        /// Rows are not deleted. The course's WEB row, if present, has anmeldung and freigabe set
        /// to "N". The history entry is written even when no WEB row exists.
        /// </summary>
        public override void DeleteOrganizedCourse(IOrmLiteDbContext dbContext, DeleteOrganizedCourse request)
        {
            int kursId = request.CourseId.LocalId.ToInt();
            // Update WEB table, set anmeldung = "N" and freigabe = "N"
            WEB web = dbContext.Connection.Single<WEB>(x => x.sid == kursId);
            if (web != null)
            {
                web.anmeldung = "N";
                web.freigabe = "N";
                dbContext.Connection.Update(web);
            }

            dbContext.AddHistorie(kursId, "Internet", "Kurs deaktivieren", "Veranstalter/Firma hat Kurs über Internet-Portal zur Löschung freigegeben.", 1);
        }

        public override void UpdateCourseDetails(IOrmLiteDbContext dbContext, UpdateCourseDetails request)
        {
            // Uses the same save options as the accepted-offer branch of UpdateLecturedCourse, but
            // passes no status.
            SaveCourseData(dbContext, request.Course, new CourseSaveOptions(true) { NoCreate = true, IgnoreContent = false, IgnoreDates = false, IgnoreExtraFields = false });
        }

        /// <summary>
        /// Returns null rather than an empty list.
        /// </summary>
        public override List<AttachmentTemplate> GetCourseMailFiles(IOrmLiteDbContext dbContext, List<GlobalId> courseIds)
        {
            return null;
        }

        /// <summary>
        /// Imports a partner's course as a new local cooperation course. It throws if the requested
        /// number and period are taken, or if this master course and vendor already have a
        /// cooperation record. It then points all fees at a shared cooperation fee template and
        /// folds lecturer, venue and executing-partner names into the content. Ids are reset and
        /// the course is saved. A cooperation record and an internal category link are added only
        /// when the save produced ids.
        /// </summary>
        public override GlobalId CreateCooperationCourse(IOrmLiteDbContext dbContext, ImportCooperationCourse request)
        {
            // The master course id is captured here because GlobalId is reset before the save. The
            // course number falls back to this id when the incoming course has none.
            var masterCourseId = request.Course.GlobalId.ToString();
            var masterCourseNumber = request.Course.CourseNumber ?? masterCourseId;
            // The executing partner is the first participant whose VendorId equals its
            // MasterVendorId. With no match, vhsname is null and the later texts show an empty
            // name.
            var org = request.CooperationParticipants.FirstOrDefault(cp => cp.VendorId == cp.MasterVendorId);
            var vhsname = org?.VendorName;

            // Check for course number preset
            if (dbContext.Connection.Exists<KURS>(c => c.KNR == request.CourseNumber  && c.PERIODE == request.Period))
            {
                // Die Kursnummer ist bereits vergeben
                throw new cyvivanConnectArgumentException($"Kooperationskurs kann nicht angelegt werden. Die Kursnummer {request.CourseNumber} in der Periode {request.Period} ist bereits vergeben.");
            }

            // Reject in case cooperation course already exists
            var cooperationCourse = dbContext.Connection.Single<cyvivan.Connect.ServiceModel.CooperationCourse>(c =>
                                       c.MasterCourseId == masterCourseId && c.MasterVendorId == request.MasterVendorId);
            // Rejects a second import of the same master course from the same vendor. The message
            // names the local course that already exists.
            if (cooperationCourse != null)
            {
                throw new cyvivanConnectArgumentException($"Kooperationskurs kann nicht angelegt werden. Der Kooperationskurs {masterCourseId} exisitert bereits mit der Kurs ID {cooperationCourse.CourseId}.");
            }

            // Assign preset course number and period
            request.Course.CourseNumber = request.CourseNumber;
            // The requested number and period are copied onto the course only after both checks
            // have passed.
            request.Course.Period = request.Period;

            // Get contribution fee based on preset course fee recommendation
            var newFee = dbContext.Connection.Single<ERTRAG>(e => e.ERTRAG_BEZ == "Kursgebühr (Kooperation)");
            // The fee template is found by its fixed name and created once if missing, as active
            // and with MWST_CODE "0". Later imports reuse it.
            if (newFee == null)
            {
                newFee = new ERTRAG
                {
                    Id = dbContext.GetNextId(1),
                    EBAS_ID = 0,
                    ERTRAG_BEZ = "Kursgebühr (Kooperation)",
                    ERTRAG_AKTIV = "J",
                    MWST_CODE = "0",
                    ROWID = Guid.NewGuid()
                };
                dbContext.Connection.Insert(newFee);
            }

            var feetemplateId = newFee.Id.ToString();
            // Every fee and alternate-group fee gets a null Id, so it is treated as new, and is
            // pointed at the shared template. Null fee lists and null groups are skipped.
            request.Course.Fees?.ForEach(fee =>
            {
                fee.Id = null;
                fee.FeeTemplateId = feetemplateId;
            });
            request.Course.AlternateFeeGroups?.ForEach(afg =>
            {
                afg?.Fees?.ForEach(f =>
                {
                    f.FeeTemplateId = feetemplateId;
                    f.Id = null;
                });
            });

            // set lecturer from contributing organisations as text into course description
            
            if (!request.Course.Lecturers.IsNullOrEmpty())
            {
                // Each lecturer's "First Last" is added to a ", "-separated list. The list is
                // appended to Content after a line break and "Kursleitung: ".
                var lecturers = "";
                request.Course.Lecturers.ForEach(l =>
                {
                    lecturers = StringHelper.JoinIfNotNullOrEmpty(", ", lecturers, l.FirstName + " " + l.LastName);
                });
                request.Course.Content = StringHelper.JoinIfNotNullOrEmpty("\r\nKursleitung: ", request.Course.Content, lecturers);

                // Stick kooperation lecturer strings from other organisations to course description
                if (string.IsNullOrWhiteSpace(request.Course.CustomLecturerText))
                {
                    // CustomLecturerText is filled with the list only when it is blank, so a text
                    // the partner supplied is kept.
                    request.Course.CustomLecturerText = lecturers;
                }
            }
            
            // set venues from contributing organisations as text 
            if (!request.Course.Venues.IsNullOrEmpty())
            {
                // Each venue's name parts are joined with ", " and the venues with "; ". The
                // result goes into Content and, if blank, into CustomVenueText, the same way as
                // the lecturers.
                var venues = "";
                request.Course.Venues.ForEach(v =>
                {
                    venues = StringHelper.JoinIfNotNullOrEmpty("; ", venues, StringHelper.JoinIfNotNullOrEmpty(", ", v.Name, v.Name2, v.Name3));
                });
                request.Course.Content = StringHelper.JoinIfNotNullOrEmpty("\r\nVeranstaltungsort: ", request.Course.Content, venues);

                // Stick kooperation venue strings from other organisations to course description
                if (string.IsNullOrWhiteSpace(request.Course.CustomVenueText))
                {
                    request.Course.CustomVenueText = venues;
                }
            }


            // append the executing organization's name to the course description
            request.Course.Content = StringHelper.JoinIfNotNullOrEmpty("\r\n", request.Course.Content, "Ausführende cyvivan: " + vhsname);

            // Reset date ID's to Zero for new courses
            request.Course.Dates?.ForEach(d => d.Id = 0);

            // Reset unmapped IDs to prevent update
            request.Course.CourseId = null;
            request.Course.GlobalId = GlobalId.Empty;

            // The stripping runs after all text has been appended, so the lecturer, venue and
            // partner lines pass through it too.
            request.Course.Content = request.Course.Content.StripHTML().StripMarkdown();

            // Categories, lecturers, venues and extra fields are excluded from the save; lecturers
            // and venues reach the course only as text. The master course number is passed along
            // with the options.
            SaveCourseData(dbContext, request.Course,
                new CourseSaveOptions
                {
                    IgnoreCategories = true,
                    IgnoreLecturer = true,
                    IgnoreVenues = true,
                    IgnoreExtraFields = true,
                    MasterCourseNumber = masterCourseNumber
                });

            // The link record and category assignment are written only if the save left both a
            // CourseId and a non-empty GlobalId on the course.
            if (!request.Course.CourseId.IsNullOrEmpty() && !request.Course.GlobalId.IsEmpty())
            {
                cooperationCourse = new cyvivan.Connect.ServiceModel.CooperationCourse
                {
                    CourseId = request.Course.CourseId,
                    MasterCourseId = masterCourseId,
                    MasterVendorId = request.MasterVendorId
                };
                // A tag starting with "v2g_split:" supplies MasterShare, taken from the last
                // number TryGetLastNumber finds in it. With no such tag, MasterShare is not set.
                var masterShareTag = request.Course.Tags?.FirstOrDefault(t => t?.StartsWith("v2g_split:") ?? false);
                if (masterShareTag != null && StringHelper.TryGetLastNumber(masterShareTag, out var masterShare))
                {
                    cooperationCourse.MasterShare = masterShare;
                }

                dbContext.Connection.Insert(cooperationCourse);
                
                // Find internal cooperation category
                var meta = dbContext.Connection.Select<KAT>(k => k.meta == "__internal__vhskoop");
                // The internal cooperation category is found by its meta value, or created once
                // and linked to the course mask through KAT2MSK. Its Id is then used for the
                // course assignment below.
                var masterKat = meta?.FirstOrDefault();
                if (masterKat == null)
                {
                    masterKat = new KAT
                    {
                        Id = dbContext.GetNextId(1),
                        MAIN_ID = 0,
                        TITEL = "cyvivanKOOP",
                        AKTIV = "J",
                        ORDER = 1,
                        meta = "__internal__vhskoop",
                        freigabe = "N",
                        ROWID = Guid.NewGuid()
                    };
                    dbContext.Connection.Insert(masterKat, selectIdentity: true);
                    dbContext.Connection.Insert(new KAT2MSK { KAT_ID = masterKat.Id, MSK_ID = Constants.Mask.KURS });
                }
                
                // Assign course to virtual master kategory 
                var kat2objMaster = new KAT2OBJ
                {
                    Id = dbContext.GetNextId(1),
                    HAUPT = "N",
                    KAT_ID = masterKat.Id,
                    SID = request.Course.GlobalId.ToInt(),
                    ROWID = Guid.NewGuid()
                };
                // The course is assigned to that category as a non-main category (HAUPT "N").
                dbContext.Connection.Insert(kat2objMaster);
            }

            // Logged for every import, naming the executing partner.
            dbContext.AddHistorie(request.Course.CourseId.ToInt(), "Internet", "Kurs angelegt", "Kurs wurde aus dem Kooperations Portal von dem Kooperations-Partner \"" + vhsname + "\" übernommen und als neuer Kurs angelegt", 1);
            return request.Course.GlobalId;
        }

        /// <summary>
        /// Publishes a local course for cooperation. If no record yet pairs this global id with its
        /// own local id, one is created with the course's hash and master share. Up to 1000
        /// registrations of the course are then copied as cooperation attendees. The return value
        /// is the current participation for the course.
        /// </summary>
        public override CooperationParticipant PublishCooperationCourse(IOrmLiteDbContext dbContext, GlobalId courseId)
        {
            // Store course to cooperation course table
            var cooperationCourse = dbContext.Connection.Single<cyvivan.Connect.ServiceModel.CooperationCourse>(cc =>
                cc.MasterCourseId == courseId.ToString() && cc.CourseId == courseId.LocalId);

            // The course details are loaded before the record is built because they supply the
            // hash and the tags.
            var courses = GetCourseDetails(dbContext, new List<string> { courseId.LocalId });
            var course = courses?.FirstOrDefault();

            if (cooperationCourse == null)
            {
                cooperationCourse = new cyvivan.Connect.ServiceModel.CooperationCourse
                {
                    CourseId = courseId.LocalId,
                    MasterCourseId = courseId.ToString(),
                    MasterVendorId = courseId.VendorId.ToLong(),
                    CourseHash = course?.GetCoopHashCode()
                };
                var masterShareTag = course.Tags?.FirstOrDefault(t => t?.StartsWith("v2g_split:") ?? false);
                if (masterShareTag != null && StringHelper.TryGetLastNumber(masterShareTag, out var masterShare))
                {
                    cooperationCourse.MasterShare = masterShare;
                }

                dbContext.Connection.Insert(cooperationCourse);
            }

            // Store course attendees (RegistrationId, CourseId, PersonId, RegistrationLevel)
            var q = dbContext.Connection.From<ANMELDUNG>()
                .Join<ADRESSEN>((anm, adr) => anm.TEILN_ID == adr.TEILN_ID && anm.TEILN_ID > 0)
                .Where<ANMELDUNG>(anm => anm.KURS_ID == courseId.LocalId.ToInt() && anm.KURS_ID > 0)
                .Select("ANMELDUNG.ANMELD_ID, ANMELDUNG.KURS_ID, ANMELDUNG.TEILN_ID, ADRESSEN.ADRESSEN_ID, ANMELDUNG.STATUS, ANMELDUNG.DATUM").Limit(1000);

            // Registrations are joined to addresses on TEILN_ID, with only positive ids allowed.
            // At most 1000 rows are read and mapped onto ANMELDUNG_IDS.
            foreach (var a in dbContext.Connection.Select<ANMELDUNG_IDS>(q))
            {
                var cca = new cyvivan.Connect.ServiceModel.CooperationCourseAttendee
                {
                    CourseId = courseId.LocalId,
                    PersonId = a.ADRESSEN_ID,
                    RegistrationId = a.ANMELD_ID,
                    RegistrationLevel = Extensions.ToRegistrationLevel(a.STATUS, null, true)
                };

                // Save rather than Insert lets OrmLite update a row whose primary key already
                // exists.
                dbContext.Connection.Save(cca);
            }

            return GetCooperationParticipation(dbContext, courseId);
        }

        /// <summary>
        /// For each course that has a cooperation record keyed by its global id, HasCourseUpdates
        /// is saved as false before the linked local course is updated. Courses without a record,
        /// or with a record lacking a local CourseId, are skipped for the update.
        /// </summary>
        public override void UpdateCooperationCourses(IOrmLiteDbContext dbContext, List<CourseDetails> courses)
        {
            foreach (var course in courses)
            {
                var cooperationCourse = dbContext.Connection.Single<cyvivan.Connect.ServiceModel.CooperationCourse>(cc => cc.MasterCourseId == course.GlobalId.ToString());
                if (cooperationCourse != null)
                {
                    cooperationCourse.HasCourseUpdates = false;
                    dbContext.Connection.Save(cooperationCourse);
                    if (!string.IsNullOrEmpty(cooperationCourse?.CourseId))
                        UpdateCooperationCourse(dbContext, course, cooperationCourse.CourseId);
                }
            }
        }
    }
}
