/*
 * Specializes the base course repository for a database built on the tables KURSE, KURSTAGE,
 * DOZ_KURS, DOZENTEN and BELEGUNG, plus related planning and cooperation tables. On the read side
 * it post-processes loaded CourseDetails (discount mode, search words, venue address parts, split
 * titles) and maps DOZ_KURS and KURSTAGE rows to LecturerAssignment and CourseDate objects. On the
 * write side, SaveCourseData serves both a lecturer's planning reply and a staff edit, syncing
 * submitted dates and header fields into KURSE. PersistBillableDateChanges turns billing edits
 * into KURSTAGE changes and recomputes DOZ_KURS fees and KURSE totals. Planning progress is a
 * three-step workflow whose step codes come from configuration, with fallbacks. GlobalInfos must
 * be assigned before the coupon, discount and fee paths run, since they read the coupon course,
 * discount mode and unit minutes from it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using ServiceStack;
using ServiceStack.Data;
using ServiceStack.DataAnnotations;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using static cyvivan.Connect.ServiceInterface.ScriptHelper;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class CourseRepository : CourseRepositoryBase
    {
        /// <summary>
        /// Shared logger for the class; PersistBillableDateChanges writes a summary line and
        /// ValidateConversionCouponCourse logs a missing coupon course.
        /// </summary>
        private static readonly ILog s_log = LogManager.GetLogger(typeof(CourseRepository));

        /// <summary>
        /// Settings source read by the coupon, discount and fee code; it is not set inside this
        /// class, so the caller must assign it before those paths run.
        /// </summary>
        public GlobalInfos GlobalInfos { get; set; }

        /// <summary>
        /// Coupon order lines that arrive with an empty CourseId get the course from
        /// GrundSys.Gutschein_GutscheinKurs, globalized with State, before the base loader runs, so
        /// the base call has a course to load for every coupon line. Lines of other types and
        /// coupon lines that already have a CourseId are left as they are. A null or empty sequence
        /// goes straight to the base call.
        /// </summary>
        public override void LoadCourseDetails<TOrderDetail, TAttendant>(IOrmLiteDbContext dbContext, IEnumerable<TOrderDetail> orderDetails, bool explainStatus = false)
        {
            if (orderDetails.IsNullOrEmpty() == false)
            {
                foreach (var od in orderDetails.Where(x => x.Type == OrderDetailType.Coupon))
                {
                    if (od.CourseId.IsEmpty())
                    {
                        od.CourseId = GlobalIdExtensions.GlobalizeCourseId(State, GlobalInfos.GrundSys.Gutschein_GutscheinKurs);
                    }
                }
            }

            base.LoadCourseDetails<TOrderDetail, TAttendant>(dbContext, orderDetails, explainStatus);
        }
        /// <summary>
        /// The base post-processing runs first, and this class then adds its own fields on top of
        /// the finished course. Discount mode is chosen by priority: the DisableDicounts booking
        /// setting wins over the course-start flag in GlobalInfos, and evaluation at the current
        /// date is the fallback.
        /// </summary>
        public override void PostProcessCourseDetails(CourseDetails course, bool explainStatus, ICustomCourseProcessor customPreProcessor, ICustomCourseProcessor customPostProcessor, ICourseStatusProcessingOptions customOptions = null)
        {
            base.PostProcessCourseDetails(course, explainStatus, customPreProcessor, customPostProcessor, customOptions);

            if (this.ConfigurationManager.Settings.BookingOptions.DisableDicounts)
                course.DiscountEvalDateMode = DiscountMode.Disabled; //No Discounts at all
            else if (this.GlobalInfos.GetDiscountEvalUseCourseStart())
                course.DiscountEvalDateMode = DiscountMode.EvalAtCourseStart; //Discounts based on the course start date
            else
                course.DiscountEvalDateMode = DiscountMode.EvalAtCurrentDate; //Discounts based on the registration time

            // Search words are appended to any existing SearchItems, not replacing them. Splitting
            // on the word boundary \b yields words and the runs between them. For "Yoga, Pilates"
            // the pieces are "Yoga", ", " and "Pilates"; the blank-only pieces are dropped, and
            // the rest are trimmed, so "Yoga", "," and "Pilates" are added.
            if (!string.IsNullOrEmpty(course.SearchItemText))
            {
                if (course.SearchItems == null)
                    course.SearchItems = new List<string>();

                var searchTerms = Regex.Split(course.SearchItemText, @"\b").Where(x => x.IsNullOrEmptyAfterTrim() == false);
                foreach (var item in searchTerms)
                {
                    course.SearchItems.Add(item.Trim());
                }
            }

            // For each venue, the postal code must be read from City before ParseCity overwrites
            // City; swapping these two lines would parse the postal code from the already-stripped
            // city text.
            if (course.Venues.NotNullOrEmpty())
            {
                foreach (var v in course.Venues)
                {
                    v.ParseStreet();
                    v.PostalCode = v.City.ParsePostalCode();
                    v.City = v.City.ParseCity();
                }
            }

            // The course title and every localized title are split the same way, so each language
            // gets its own Title, SubTitle and SubTitle2.
            this.SplitTitle(course);
            if (course.LocalizedContents.NotNullOrEmpty())
            {
                foreach (var localizedContent in course.LocalizedContents.Values)
                {
                    this.SplitTitle(localizedContent);
                }
            }
        }

        /// <summary>
        /// Splits a multi-line title into its parts, skipping blank lines. For "A\nB\n\nC\nD" the
        /// kept lines are A, B, C, D: Title becomes "A", SubTitle "B", and SubTitle2 "C" +
        /// Environment.NewLine + "D". With a single line only Title is rewritten and both subtitles
        /// keep their old values. A null or empty Title changes nothing.
        /// </summary>
        public void SplitTitle(IHasCourseTitle course)
        {
            if (!string.IsNullOrEmpty(course.Title))
            {
                var titleItems = Regex.Split(course.Title.Trim(), @"(\r\n)|(\n)").Where(x => x.IsNullOrEmptyAfterTrim() == false).ToArray();
                if (titleItems != null && titleItems.Length > 0)
                {
                    course.Title = titleItems[0];
                    if (titleItems.Length >= 2)
                    {
                        course.SubTitle = titleItems[1];
                        // SubTitle2 is reset before the loop appends to it, so a value from an
                        // earlier call does not survive; no separator follows the last line.
                        course.SubTitle2 = "";

                        for (int i = 2; i < titleItems.Length; i++)
                        {
                            course.SubTitle2 += $"{titleItems[i]}{(i == titleItems.Length - 1 ? "" : Environment.NewLine)}";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Course IDs here are the course number alone; the semester argument plays no part.
        /// </summary>
        public override string GetCourseId(IOrmLiteDbContext dbContext, string semester, string courseNumber)
        {
            return courseNumber;
        }

        public override CourseDetails CreateCourseRequest(IOrmLiteDbContext dbContext, CourseRequest courseRequest)
        {
            throw new NotImplementedException("Privoria implementation does not support course requests yet.");
        }

        public override List<string> GetOrganizedCourseIds(IOrmLiteDbContext dbContext, GetOrganizedCourses request)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Finds the HPM value for the course's local ID, then the e-mail address stored for that
        /// HPM.
        /// </summary>
        public override string GetCourseStafferEMailByCourseId(IOrmLiteDbContext dbContext, GlobalId courseId)
            => dbContext.GetHPMMail(dbContext.GetHPM(courseId.LocalId));

        public override GlobalId CreateOrganizedCourse(IOrmLiteDbContext dbContext, CreateOrganizedCourse request)
        {
            throw new NotImplementedException();
        }

        public override GlobalId UpdateOrganizedCourse(IOrmLiteDbContext dbContext, UpdateOrganizedCourse request)
        {
            throw new NotImplementedException();
        }

        public override void DeleteOrganizedCourse(IOrmLiteDbContext dbContext, DeleteOrganizedCourse request)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns null, not an empty list, both when no IDs are given and when none of them match
        /// a DOZ_KURS row.
        /// </summary>
        public override List<LecturerAssignment> GetLecturerAssignments(IOrmLiteDbContext dbContext, List<string> lecAssignIds)
        {
            if (lecAssignIds.IsNullOrEmpty())
                return null;

            List<DOZ_KURS> dozKurse = dbContext.Connection.SelectByIds<DOZ_KURS>(lecAssignIds);
            if (dozKurse.IsNullOrEmpty())
                return null;

            return dozKurse.Select(d => MapToLecturerAssignment(dbContext, d)).ToList();
        }

        /// <summary>
        /// Builds one LecturerAssignment from a DOZ_KURS row, reading unit minutes from
        /// BaseGRUNDSYS.USTDMIN (45 if unset). Missing numeric fee fields become 0. A ZURUECK
        /// without a real value becomes a null signature date. TravelDistance is the distance times
        /// FAHRTDOPPELT, so 30 km with FAHRTDOPPELT 2 gives 60.
        /// </summary>
        private LecturerAssignment MapToLecturerAssignment(IOrmLiteDbContext dbContext, DOZ_KURS dozKurs)
        {
            short ustdMinutes = this.GlobalInfos.BaseGRUNDSYS.USTDMIN ?? 45;

            LecturerAssignment ret = new LecturerAssignment()
            {
                Id = dozKurs.ID,
                CourseId = State.GlobalizeCourseId(dozKurs.KURS),
                LecturerId = State.GlobalizeLecturerId(dozKurs.DOZENT),
                MinutesPerUnitCount = ustdMinutes,
                ContractInfo = dozKurs.VERTRAG,
                ContractPrintDate = dozKurs.DRUCKDAT,
                ContractRejectionDate = dozKurs.Reklamation_Dat,
                ContractSignatureDate = dozKurs.ZURUECK.HasRealValue() == false ? (DateTime?)null : dozKurs.ZURUECK,
                ContractSendAtDate = dozKurs.vertrversand,
                Fees = new LecturerAssignmentFees()
                {
                    ExpensesReason = dozKurs.SPESEN_GRD,
                    LessonUnitCount = dozKurs.HONFAKTOR ?? 0,
                    LessonUnitFee = dozKurs.HONSATZ ?? 0,
                    TotalPaidFees = dozKurs.HONBEZAHLT ?? 0,
                    TravelDistance = (dozKurs.FAHRTENTFERNUNG ?? 0) * (dozKurs.FAHRTDOPPELT ?? 0),
                    TravelFee = dozKurs.FAHRTKMSATZ ?? 0,
                    TravelUnitCount = dozKurs.FAHRTFAKTOR ?? 0
                }
            };

            // Expenses is set before ComputeTotalFees runs, so the total is computed with every
            // fee field already filled.
            ret.Fees.Expenses = dbContext.GetSpesen(dozKurs);
            ret.Fees.ComputeTotalFees();
            return ret;
        }

        /// <summary>
        /// Handles a lecturer's reply to a planning request. The course must have an HPM, and the
        /// user must have a DOZ_KURS row with LFDNR 1 for it; otherwise it throws with a German
        /// message. Accepting sets the request workflow step with "Angenommen" and saves the
        /// submitted course data under this lecturer. Rejecting sets the same step with "Abgelehnt"
        /// and saves nothing. With no decision only a message is sent. In every case an appointment
        /// entry is added for the HPM, and the header, body and HPM mail address are returned so
        /// the caller can send the mail.
        /// </summary>
        public override CoursePlanningMailResult UpdateLecturedCourse(IOrmLiteDbContext dbContext, UpdateLecturedCourse request)
        {
            CourseDetails course = request.Course;
            string courseNumber = course.CourseId;
            string lecturerId = request.Session.UserAccountId.LocalId;

            // The HPM is looked up first because it is both a precondition and the addressee of
            // the appointment and of the returned mail.
            string hpm = dbContext.GetHPM(courseNumber);
            if(string.IsNullOrWhiteSpace(hpm))
                hpm.ThrowIfNullOrEmpty("Nur Kurse mit FB-Leiter können bearbeitet werden.");

            var kurs = dbContext.Connection.SingleById<KURSE>(courseNumber);
            var doz = dbContext.Connection.SingleById<DOZENTEN>(lecturerId);

            // Only the lecturer's row with LFDNR 1 qualifies; per the message this is the main
            // lecturer, so other assigned lecturers are rejected here.
            dbContext.Connection.Single<DOZ_KURS>(dk => dk.KURS == courseNumber && dk.DOZENT == lecturerId.ToInt() && dk.LFDNR == 1)
                .ThrowIfNull($"Kursaktualisierung nicht möglich. Kursleitung {doz.VORNAME} {doz.NAME} ist dem Kurs {courseNumber} entweder nicht zugeordnet oder kein Hauptdozent.");

                
            // This body text is used both for the appointment entry and for the returned mail, so
            // the two always match.
            string headTermText = $"Kursleitung: {doz.VORNAME} {doz.NAME}" +
                                  $"\r\nKurs: {course.GlobalId.LocalId}" +
                                  $"\r\nNachricht der Kursleitung:" +
                                  $"\r\n{request.Note}";

            string headTermHeader;
            if (request.OfferAccepted.HasValue && request.OfferAccepted.Value == true)
            {
                // The step code comes from PlanningRequestStateCode, or "vonDoz" when it is not
                // configured; GetCoursePlanningState reads the same code to report
                // ResponseRecieved.
                dbContext.ChangeWorkflowStep(courseNumber,
                    ConfigurationManager.Settings.CourseRequestOptions.PlanningRequestStateCode.WithDefault("vonDoz"),
                    true,
                    "Angenommen");

                // Course data is saved only on acceptance, and the lecturer's number is passed so
                // any newly inserted KURSTAGE rows are assigned to them.
                this.SaveCourseData(dbContext, course, kurs, lecturerId.ToInt());

                headTermHeader = $"cyvivan.Portal: Angebot abgegeben - {course.GlobalId.LocalId}";
            }
            else if (request.OfferAccepted.HasValue && request.OfferAccepted.Value == false)
            {
                dbContext.ChangeWorkflowStep(courseNumber,
                    ConfigurationManager.Settings.CourseRequestOptions.PlanningRequestStateCode.WithDefault("vonDoz"),
                    true,
                    "Abgelehnt");
                headTermHeader = $"cyvivan.Portal: Angebot abgelehnt - {course.GlobalId.LocalId}";
            }
            else
            {
                headTermHeader = $"cyvivan.Portal: Nachricht - {course.GlobalId.LocalId}";
            }

            // Records the reply as an appointment for the lecturer, carrying the HPM and course
            // number, so it appears in the database alongside the mail.
            dbContext.AddTermin(lecturerId,
                "D",
                headTermHeader,
                headTermText,
                $"{doz.VORNAME} {doz.NAME}",
                hpm,
                "CYVIVAN",
                courseNumber,
                "VP"
            );

            string hpmMail = dbContext.GetHPMMail(hpm);
            return new CoursePlanningMailResult()
            {
                CourseId = course.GlobalId,
                Header = headTermHeader,
                Body = headTermText,
                HpmMailTo = hpmMail
            };
        }
        /// <summary>
        /// Maps each found KURSTAGE row to a CourseDate whose start and end share the single DATUM
        /// and differ only in their times. IDs with no row are skipped, so the result can be
        /// shorter than the input. DbChangeAction is none, so SaveCourseData leaves these dates
        /// untouched unless the client changes the flag.
        /// </summary>
        public override List<CourseDate> GetCourseDatesByIds(IOrmLiteDbContext dbContext, List<int> courseDateIds)
        {
            List<CourseDate> ret = new List<CourseDate>();
            var kurstage = dbContext.Connection.SelectByIds<KURSTAGE>(courseDateIds).ToList();
            foreach (KURSTAGE courseDate in kurstage)
            {
                ret.Add(new CourseDate()
                {
                    Id = courseDate.ID,
                    CourseId = courseDate.KNR,
                    StartDate = courseDate.DATUM,
                    StartTime = courseDate.ZEIT_BEG,
                    EndDate = courseDate.DATUM,
                    EndTime = courseDate.ZEIT_ENDE,
                    LecturerId = this.State.GlobalizeLecturerId(courseDate.DNR),
                    BreakTime = (int)courseDate.PAUSE.Value,
                    Note = courseDate.TEXT,
                    VenueDescription = courseDate.ORT,
                    DbChangeAction = DbChangeAction.none
                });
            }

            return ret;
        }
        /// <summary>
        /// Staff edits go through the same SaveCourseData as lecturer replies, but with lecturer
        /// number 0, so inserted KURSTAGE rows get DNR 0. An unknown course throws
        /// NotFoundException before anything is written.
        /// </summary>
        public override void UpdateCourseDetails(IOrmLiteDbContext dbContext, UpdateCourseDetails request)
        {
            var kurs = dbContext.Connection.SingleById<KURSE>(request.Course.GlobalId.LocalId);
            if (kurs == null)
            {
                throw new NotFoundException($"Der Kurs {request.Course.GlobalId.LocalId} konnte nicht gefunden werden.");
            }
            SaveCourseData(dbContext, request.Course, kurs, 0);
        }

        /// <summary>
        /// Steps are checked from last to first: Finished, then ResponseRecieved, then Enabled. The
        /// first step that exists for the course with a real Eintragam date decides the state, so a
        /// completed step hides the earlier ones. Codes fall back to "PlanungOK", "vonDoz" and
        /// "anDoz" when they are not configured.
        /// </summary>
        public override CoursePlanningState GetCoursePlanningState(IOrmLiteDbContext dbContext, GlobalId courseId)
        {
            var step = GetCoursePlanningStep(dbContext, courseId, ConfigurationManager.Settings.CourseRequestOptions.PlanningCompletedStateCode.WithDefault("PlanungOK"));
            if (step != null && step.Eintragam.HasRealValue())
            {
                return CoursePlanningState.Finished;
            }
            
            step = GetCoursePlanningStep(dbContext, courseId, ConfigurationManager.Settings.CourseRequestOptions.PlanningRequestStateCode.WithDefault("vonDoz"));
            if (step != null && step.Eintragam.HasRealValue())
            {
                return CoursePlanningState.ResponseRecieved;
            }

            step = GetCoursePlanningStep(dbContext, courseId, ConfigurationManager.Settings.CourseRequestOptions.PlanningEnabledStateCode.WithDefault("anDoz"));
            if (step != null && step.Eintragam.HasRealValue())
            {
                return CoursePlanningState.Enabled;
            }

            return CoursePlanningState.None;
        }

        /// <summary>
        /// Each target state sets its own step with a note and clears the steps after it. Setting
        /// Enabled clears the completed and request steps; setting ResponseRecieved clears only the
        /// completed step and leaves the enabled step as it was. None clears all three, and
        /// Finished only sets the completed step. Any other value throws.
        /// </summary>
        public override void UpdateCoursePlanningState(IOrmLiteDbContext dbContext, GlobalId courseId, CoursePlanningState planningState)
        {
            switch (planningState)
            {
                case CoursePlanningState.None:
                    dbContext.ChangeWorkflowStep(courseId.LocalId,
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningCompletedStateCode.WithDefault("PlanungOK"),
                        false);
                    dbContext.ChangeWorkflowStep(courseId.LocalId,
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningRequestStateCode.WithDefault("vonDoz"),
                        false);
                    dbContext.ChangeWorkflowStep(courseId.LocalId,
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningEnabledStateCode.WithDefault("anDoz"),
                        false);
                    break;
                case CoursePlanningState.Enabled:
                    dbContext.ChangeWorkflowStep(courseId.LocalId,
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningCompletedStateCode.WithDefault("PlanungOK"),
                        false);
                    dbContext.ChangeWorkflowStep(courseId.LocalId,
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningRequestStateCode.WithDefault("vonDoz"),
                        false);
                    dbContext.ChangeWorkflowStep(courseId.LocalId,
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningEnabledStateCode.WithDefault("anDoz"),
                        true,
                        $"Planungsschritt wurde durch einen Mitarbeiter gesetzt über das cyvivan.Portal gesetzt.");
                    break;
                case CoursePlanningState.ResponseRecieved:
                    dbContext.ChangeWorkflowStep(courseId.LocalId,
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningCompletedStateCode.WithDefault("PlanungOK"),
                        false);
                    dbContext.ChangeWorkflowStep(courseId.LocalId,
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningRequestStateCode.WithDefault("vonDoz"),
                        true,
                        $"Planungsschritt wurde durch einen Mitarbeiter gesetzt über das cyvivan.Portal gesetzt.");
                    break;
                case CoursePlanningState.Finished:
                    dbContext.ChangeWorkflowStep(courseId.LocalId,
                        ConfigurationManager.Settings.CourseRequestOptions.PlanningCompletedStateCode.WithDefault("PlanungOK"),
                        true,
                        $"Planungsschritt wurde durch einen Mitarbeiter gesetzt über das cyvivan.Portal gesetzt.");
                    break;
                default:
                    throw new NotImplementedException($"Planungsstatus {planningState} wurde noch nicht implementiert.");
            }
        }

        /// <summary>
        /// Resolves a step code to its Hlkurs_Planung entry of type "K", then finds that step's
        /// Kurs_Planung row for the course. Returns null if the code is unknown or the course has
        /// no row for it.
        /// </summary>
        private Kurs_Planung GetCoursePlanningStep(IOrmLiteDbContext dbContext, GlobalId courseId, string shortCode)
        {
            var hlPlanung = dbContext.Connection.Single<Hlkurs_Planung>(h => h.Kuerzel == shortCode && h.Typ == "K");
            if (hlPlanung == null)
                return null;

            return dbContext.Connection.Single<Kurs_Planung>(kp => kp.Knr == courseId.LocalId && kp.Hlid == hlPlanung.Id);
        }

        /// <summary>
        /// Applies a submitted course to the loaded KURSE row in three stages: delete marked dates,
        /// insert new dates, then update the header fields. Submitted dates are marked in place
        /// (deleted, inserted, new Id), so the caller's Dates list reflects what was stored. Start
        /// and end default to the submitted StartDate and EndDate.
        /// </summary>
        private void SaveCourseData(IOrmLiteDbContext dbContext, CourseDetails newCourse, KURSE existingCourse, int lecturerId)
        {
            DateTime? miniDate = newCourse.StartDate;
            DateTime? maxiDate = newCourse.EndDate;

            if (newCourse.Dates.NotNullOrEmpty())
            {
                // Only dates with a positive Id marked delete are removed, and the KNR condition
                // keeps a date belonging to another course from being deleted. A date is marked
                // deleted only when a row was actually removed.
                foreach (var deletedDate in newCourse.Dates
                    .SafeWhere(d => d.DbChangeAction == DbChangeAction.delete && d.Id > 0))
                {
                    int deletedDateId = deletedDate.Id;
                    int deletedCount = dbContext.Connection.Delete<KURSTAGE>(kt => kt.ID == deletedDateId && kt.KNR == existingCourse.NR);
                    if (deletedCount > 0)
                    {
                        deletedDate.DbChangeAction = DbChangeAction.deleted;
                    }
                }

                // Only dates marked insert with no stored Id (Id of 0 or less) are created; each
                // gets the next KURSTAGE ID and the given lecturer number before
                // PopulateFromCourseDate copies the date fields in.
                foreach (var addedDate in newCourse.Dates
                    .SafeWhere(d => d.DbChangeAction == DbChangeAction.insert && d.Id <= 0))
                {
                    var entity = new KURSTAGE()
                    {
                        ID = dbContext.GetNextId<KURSTAGE>(),
                        KNR = existingCourse.NR,
                        DNR = lecturerId,
                        TEXT = $"Anlage durch cyvivan.Portal", // Zeige direkt, dass dieser Kurstag im cyvivan.Portal erstellt wurde.
                        keine_raum_ue = "F", // keine UE im Raum freihalten
                        AUSF = "",
                        HONORARBETRAG = 0,
                        HONORARUE = 0,
                        FachID = 0,
                        DeputatID = 0,
                        bestuhlungid = 0,
                        bestuhlung = "",
                    };
                    Privoria.Entities.CourseMapping.PopulateFromCourseDate(entity, addedDate);
                    dbContext.Connection.Insert<KURSTAGE>(entity);
                    // The new ID is written back so the caller's date now refers to the stored
                    // row.
                    addedDate.Id = entity.ID;
                    addedDate.DbChangeAction = DbChangeAction.inserted;
                }
                // Start and end are recalculated from the dates only when a row was really added
                // or deleted; otherwise the submitted StartDate and EndDate are used. DAUER
                // becomes the number of entries in Dates that were not deleted.
                if (newCourse.Dates.Any(d => d.DbChangeAction == DbChangeAction.inserted || d.DbChangeAction == DbChangeAction.deleted))
                {
                    // Example: the kept dates start on 3 May at 09:00 and on 10 May at 18:30 and
                    // end on 10 May at 21:00, with one deleted date not counted. Begin becomes 3
                    // May 09:00, end becomes 10 May 21:00, and DAUER becomes "2".
                    var keptDates = newCourse.Dates.Where(x => x.DbChangeAction != DbChangeAction.deleted).ToList();
                    miniDate = keptDates.Min(x => x.StartDate);
                    maxiDate = keptDates.Max(x => x.EndDate);
                    existingCourse.DAUER = keptDates.Count.ToString();
                }
            }

            // Date and time are stored in separate columns, the time as zero-padded "HH:mm" text;
            // 9:05 becomes "09:05". A null bound leaves the stored value unchanged.
            if (miniDate != null)
            {
                existingCourse.BEGINN_DAT = miniDate.Value.Date;
                existingCourse.BEGINN = $"{miniDate.Value.Hour:00}:{miniDate.Value.Minute:00}";
            }
            if (maxiDate != null)
            {
                existingCourse.ENDE_DAT = maxiDate.Value.Date;
                existingCourse.ENDE = $"{maxiDate.Value.Hour:00}:{maxiDate.Value.Minute:00}";
            }

            // TITEL joins Title and SubTitle with a newline, which SplitTitle later splits again.
            // SubTitle is omitted when blank. The content is written twice, as plain INFO and
            // converted by ToRVFBytes into Kursinfo.
            existingCourse.TITEL = newCourse.Title + (string.IsNullOrWhiteSpace(newCourse.SubTitle) ? "" : $"{Environment.NewLine}{newCourse.SubTitle}");
            existingCourse.INFO = newCourse.Content;
            existingCourse.Kursinfo = newCourse.Content.ToRVFBytes();

            dbContext.Connection.Update<KURSE>(existingCourse);
        }

        /// <summary>
        /// Applies billing edits to the stored course. Only dates in state Modified are considered,
        /// in three passes: added dates (Additional or Substitute) are inserted, cancelled dates
        /// are kept but flagged, and time differences are rewritten. The passes track the net
        /// change in days and in minutes. The lecturer assignment's fee, travel factor and notes,
        /// and the course's unit count and duration, are then recomputed from those deltas and from
        /// the total billable minutes.
        /// </summary>
        public override void PersistBillableDateChanges(IOrmLiteDbContext dbContext, BillableCourse billableCourse)
        {
            var allTageAngepasst = billableCourse.BillableDates
                .Where(bd => bd.BillingState == BillingState.Modified)
                .ToList();
            KURSTAGE newEntity = null;
            int durationAddedTage = 0;
            short minutenAddedTage = 0;
            foreach (var addedDate in allTageAngepasst.Where(b => b.DbChangeAction == DbChangeAction.insert && b.ExecutionState.IsIn(ExecutionState.Additional, ExecutionState.Substitute) ))
            {
                // The first KURSTAGE row for this course and lecturer is loaded once and used as a
                // template. The same object is repopulated and inserted with a fresh ID for every
                // added date, so fields that PopulateFromCourseDate does not set are inherited
                // from that row. With no such row, added dates are not stored.
                if (newEntity == null)
                {
                    newEntity = dbContext.Connection.Single<KURSTAGE>(kt => kt.KNR == billableCourse.CourseId.LocalId && kt.DNR == billableCourse.LecturerId.ToInt());
                }

                if (newEntity != null)
                {
                    string changeType = addedDate.ExecutionState == ExecutionState.Substitute ? "Vertretung" : "Zusatz";
                    newEntity.ID = dbContext.GetNextId<KURSTAGE>();
                    Privoria.Entities.CourseMapping.PopulateFromCourseDate(newEntity, addedDate);
                    newEntity.TEXT = $"Anlage durch Abrechnung im KL-Portal ({changeType}). {addedDate.Note}";
                    // AUSF "Z" marks rows added through billing; the MINUTEN of each inserted row
                    // are added to the running minute delta.
                    newEntity.AUSF = "Z"; // Auflistung Rechnung: Monatsblatt, 'Z' wird nicht im Monatsblatt angezeigt
                    dbContext.Connection.Insert<KURSTAGE>(newEntity);
                    addedDate.Id = newEntity.ID;
                    durationAddedTage++;
                    minutenAddedTage = (short)(minutenAddedTage + newEntity.MINUTEN.Value);
                }
            }
            // Cancelled dates are not deleted. The row is kept with AUSF "A" and an appended note,
            // and it counts as one day fewer and its minutes are subtracted. Rows that do not
            // belong to this course are skipped.
            foreach (var cKurstag in allTageAngepasst.Where(b => b.DbChangeAction == DbChangeAction.delete && b.ExecutionState == ExecutionState.Cancelled))
            {
                var kurstag = dbContext.Connection.SingleById<KURSTAGE>(cKurstag.Id);
                if (kurstag != null && kurstag.KNR == billableCourse.CourseId.LocalId)
                {
                    kurstag.AUSF = "A";
                    kurstag.TEXT += $"Ausfall durch Abrechnung über das KL-Portal. {cKurstag.Note}";
                    dbContext.Connection.Update(kurstag);
                    durationAddedTage--;
                    minutenAddedTage = (short)(minutenAddedTage - (kurstag.MINUTEN ?? 0));
                }
            }
            // Only the change in minutes counts here: a row that was 90 minutes and is now 120
            // adds 30, and the day count stays the same.
            foreach (var updatedDate in allTageAngepasst.Where(b => b.DbChangeAction == DbChangeAction.update && b.ExecutionState == ExecutionState.TimeDifference) )
            {
                var kurstag = dbContext.Connection.SingleById<KURSTAGE>(updatedDate.Id);
                if (kurstag != null && kurstag.KNR == billableCourse.CourseId.LocalId)
                {
                    var oldValue = kurstag.MINUTEN ?? 0;
                    Privoria.Entities.CourseMapping.PopulateFromCourseDate(kurstag, updatedDate);
                    minutenAddedTage = (short)(minutenAddedTage + (short)((kurstag.MINUTEN ?? 0) - oldValue));
                    kurstag.TEXT += $"Angepasst durch Abrechnung über das KL-Portal. {updatedDate.ChangeMessage} {updatedDate.Note}";
                    dbContext.Connection.Update(kurstag);
                }
            }

            // Totals billable minutes over every date except cancelled ones, whether or not it was
            // modified. 09:00 to 12:00 with a 15-minute break gives 165. A missing start uses the
            // end, so that date counts 0 minus its break; a missing end also counts 0 minus the
            // break.
            int billableDurationNeu = 0;
            foreach (var billableDate in billableCourse.BillableDates
                                         .Where(bd => bd.ExecutionState != ExecutionState.Cancelled)) // Wichtig: 'Entfällt' bedeutet nicht abzurechnen.
            {
                billableDurationNeu += (int) ((billableDate.EndDate?.Subtract(billableDate.StartDate ?? billableDate.EndDate.Value)
                                          .TotalMinutes ?? 0) - billableDate.BreakTime);
            }

            // Alle neuen Kurstage wenden sich auf den selben dozKurs
            int dozKurseId = allTageAngepasst.FirstOrDefault(d => d.LecturerAssignmentId > 0)?.LecturerAssignmentId ?? 0;

            // Both deltas are converted to teaching units of USTDMIN minutes (45 if unset),
            // rounded to five decimals. For example, 495 billable minutes give a totalNeu of 11,
            // and a 30-minute delta gives a minNeu of 0.66667.
            var minNeu = Math.Round((double) minutenAddedTage / (double) this.GlobalInfos.BaseGRUNDSYS.USTDMIN.GetValueOrDefault(45), 5);
            var totalNeu = Math.Round((double) billableDurationNeu / (double) this.GlobalInfos.BaseGRUNDSYS.USTDMIN.GetValueOrDefault(45), 5);
            // The fee update needs the assignment ID from the first modified date that carries
            // one, and it runs only when days or minutes actually changed.
            if (dozKurseId > 0)
            {
                var dozKurs = dbContext.Connection.SingleById<DOZ_KURS>(dozKurseId);
                string noteToMigrateMenga = ""; // Honorar _und_ Fahrtkosten-Berechnung beinhalten die Änderungen.
                if (dozKurs != null)
                {
                    if (durationAddedTage != 0 || minutenAddedTage != 0)
                    {
                        // Honorar, Fahrtkosten, Spesen neu Berechnen.
                        double fahrtkostenAlt = (dozKurs.FAHRTFAKTOR ?? 0) * (dozKurs.FAHRTENTFERNUNG ?? 0) * (dozKurs.FAHRTKMSATZ ?? 0) * (dozKurs.FAHRTDOPPELT ?? 0);
                        // The old travel cost multiplies all four travel fields, and the old fee
                        // is HONSATZ times HONFAKTOR. With HONSATZ 40 and HONFAKTOR 10 the old fee
                        // is 400; with a totalNeu of 11 the new fee is 440.
                        double honorarAlt = (dozKurs.HONSATZ ?? 0) * (dozKurs.HONFAKTOR ?? 0);
                        double spesenAlt = dbContext.GetSpesen(dozKurs);
                        noteToMigrateMenga = $"Honoraränderung am {DateTime.Now:dd.MM.yyyy}; die alten Werte waren:" + Environment.NewLine
                                             + $"Honorar: {honorarAlt:0.##} ({dozKurs.HONFAKTOR ?? 0:0.##}x{dozKurs.HONSATZ ?? 0:0.##}); "
                                             + $"Fahrtkosten: {fahrtkostenAlt:0.##} ({dozKurs.FAHRTFAKTOR ?? 0}x{dozKurs.FAHRTENTFERNUNG ?? 0}x{dozKurs.FAHRTKMSATZ ?? 0:0.##}x{dozKurs.FAHRTDOPPELT ?? 0}); "
                                             + $"Spesen: {spesenAlt:0.##}; Bearbeiter: KL-Portal";

                        var honorarNeu = totalNeu * (dozKurs.HONSATZ ?? 0);

                        // Protokoll schreiben
                        dbContext.AddProtocol(dozKurseId, "doz_kurs", "",
                            $"{honorarAlt:0.##} ({dozKurs.HONFAKTOR ?? 0:0.##} * {dozKurs.HONSATZ ?? 0:0.##})",
                            $"{honorarNeu:0.##} ({totalNeu:0.##} * {dozKurs.HONSATZ ?? 0:0.##})", "von cyvivan.Connect geändert", "honorar");
                        dbContext.AddProtocol(dozKurseId, "doz_kurs", "info", dozKurs.Info, dozKurs.Info + "\r\n" + noteToMigrateMenga, "von cyvivan.Connect geändert", "Details und Freitext-Info");

                        // DozKurs-Felder ändern
                        dozKurs.Info = noteToMigrateMenga + Environment.NewLine + dozKurs.Info;
                        // HONFAKTOR is replaced by the recomputed total units, not increased by
                        // the delta. The travel factor moves by the day delta only when it was
                        // already positive.
                        dozKurs.HONFAKTOR = totalNeu;
                        if ((dozKurs.FAHRTFAKTOR ?? 0) > 0 && durationAddedTage != 0)
                        {
                            dozKurs.FAHRTFAKTOR = (short)(dozKurs.FAHRTFAKTOR.Value + durationAddedTage);
                        }
    
                        dbContext.Connection.Update(dozKurs);

                        // KURSE-Felder ändern
                        var kurs = dbContext.Connection.SingleById<KURSE>(dozKurs.KURS);
                        if (kurs != null)
                        {
                            // STUNDENANZ is set to the new total only when the unit delta is
                            // nonzero. DAUER is adjusted by the day delta only when its stored
                            // text parses as an integer; otherwise it is left as it is.
                            if (minNeu != 0)
                            {
                                dbContext.AddProtocol(kurs.NR, "kurse", "stundenanz", kurs.STUNDENANZ.GetValueOrDefault(0).ToString("0.##"), totalNeu.ToString("0.##"), "von cyvivan.Connect geändert", "Unterrichtseinheiten");
                                kurs.STUNDENANZ = totalNeu;
                            }

                            if (durationAddedTage != 0 && int.TryParse(kurs.DAUER, out int dauerAlt))
                            {
                                dbContext.AddProtocol(kurs.NR, "kurse", "dauer", kurs.DAUER, (dauerAlt + durationAddedTage).ToString(), "von cyvivan.Connect geändert", "Kursdauer");
                                kurs.DAUER = (dauerAlt + durationAddedTage).ToString();
                            }
                            
                            dbContext.Connection.Update(kurs);
                        }
                    }
                }
            }

            // The counts in this summary cover all modified dates by state, including any that
            // were skipped above.
            s_log.Info($"Kursabrechnung - Kurstage/Kurse/Dozkurs angepasst. Änderung Kurstage (Neu/Aufall/Geändert) {allTageAngepasst.Count(d => d.ExecutionState.IsIn(ExecutionState.Additional, ExecutionState.Substitute))}/{allTageAngepasst.Count(d => d.ExecutionState== ExecutionState.Cancelled)}/{allTageAngepasst.Count(d => d.DbChangeAction== DbChangeAction.update)}. Die Tage haben sich um {durationAddedTage} geändert. Die UE haben sich um {minNeu:0.##} geändert.");
        }

        /// <summary>
        /// Finds the cooperation lecturer for a vendor by the ZUSATZ2 key built from vendorId and a
        /// fixed suffix, or creates one with the next DOZENTEN number. Infostream holds INFO
        /// converted by ToRVFBytes. Returns the lecturer's NR either way.
        /// </summary>
        private int getOrCreateCoopLecturer(IOrmLiteDbContext dbContext, string vendorId, string masterVendorName)
        {
            var l = dbContext.Connection.Single<DOZENTEN>(d => d.ZUSATZ2 == $"{vendorId}-cyvivanKoop");
            if (l == null)
            {
                l = new DOZENTEN()
                {
                    NR = dbContext.GetNextId<DOZENTEN>(),
                    ANSPRACHE = $"Guten Tag {masterVendorName}",
                    ZUSATZ = "cyvivanKOOP Kooperations Dozent. NICHT LÖSCHEN",
                    NAME = masterVendorName,
                    VORNAME = "",
                    GESCHLECHT = "F",
                    INAKTIV = "F",
                    ZUSATZ2 = $"{vendorId}-cyvivanKoop",
                    INFO = $"cyvivanKOOP Kooperations Dozent"
                };
                l.Infostream = l.INFO.ToRVFBytes();
                dbContext.Connection.Save(l);
            }

            return l.NR;
        }

        /// <summary>
        /// Publishes a course for cooperation. A CooperationCourse row matching both the full
        /// global ID string and the local ID is created only if missing, carrying the vendor, the
        /// course hash and, if the course has a "v2g_split:" tag, the master share taken from that
        /// tag's last number. Then every BELEGUNG row of the course is saved as an attendee, and
        /// the resulting participation is returned.
        /// </summary>
        public override CooperationParticipant PublishCooperationCourse(IOrmLiteDbContext dbContext, GlobalId courseId)
        {
            var coopCourse = dbContext.Connection.Single<CooperationCourse>(cc =>
                cc.MasterCourseId == courseId.ToString() && cc.CourseId == courseId.LocalId);

            var masterCourse = GetCourseDetails(dbContext, new List<string>() { courseId.LocalId })?.FirstOrDefault();

            if (coopCourse == null)
            {
                coopCourse = new CooperationCourse()
                {
                    CourseId = courseId.LocalId,
                    MasterCourseId = courseId.ToString(),
                    MasterVendorId = courseId.VendorId.ToLong(),
                    CourseHash = masterCourse?.GetCoopHashCode(),
                };
                var splitinfo = masterCourse?.Tags?.FirstOrDefault(t => t?.StartsWith("v2g_split:") ?? false);
                if (splitinfo != null && splitinfo.TryGetLastNumber(out var masterShare))
                {
                    coopCourse.MasterShare = masterShare;
                }
                dbContext.Connection.Insert(coopCourse);
            }

            // STATUS_1 "A" maps to a normal registration and any other value to cancelled. A
            // missing TNR becomes person 0.
            foreach (var beleg in dbContext.Connection.Select<BELEGUNG>(b => b.KNR == courseId.LocalId))
            {
                CooperationCourseAttendee cp = new CooperationCourseAttendee()
                {
                    CourseId = courseId.LocalId,
                    PersonId = beleg.TNR ?? 0,
                    RegistrationId = beleg.Id,
                    RegistrationLevel = beleg.STATUS_1 == "A" ? RegistrationLevel.Normal : RegistrationLevel.Cancelled,
                };
                dbContext.Connection.Save(cp);
            }

            return GetCooperationParticipation(dbContext, courseId);
        }

        /// <summary>
        /// Courses without a CooperationCourse row are skipped. For the others, HasCourseUpdates is
        /// cleared and saved before UpdateCooperationCourse runs; only rows with a non-empty
        /// CourseId are passed on.
        /// </summary>
        public override void UpdateCooperationCourses(IOrmLiteDbContext dbContext, List<CourseDetails> courses)
        {
            foreach (var course in courses)
            {
                var coop = dbContext.Connection.Single<CooperationCourse>(cc => cc.MasterCourseId == course.GlobalId.ToString());
                if (coop != null)
                {
                    coop.HasCourseUpdates = false;
                    dbContext.Connection.Save(coop);
                    if (!string.IsNullOrEmpty(coop?.CourseId))
                    {
                        UpdateCooperationCourse(dbContext, course, coop.CourseId);
                    }
                }
            }
        }

        /// <summary>
        /// Throws if no conversion coupon course is configured or if no KURSE row has that number;
        /// the second case is also logged with the configured number.
        /// </summary>
        public override void ValidateConversionCouponCourse(IOrmLiteDbContext dbContext)
        {
            if (string.IsNullOrWhiteSpace(ConfigurationManager.Settings.UserAccountOptions.BalanceConversionCouponCourseId))
                throw new Exception("Es ist kein Gutscheinkurs zur Guthabenumwandlung hinterlegt.");

            if (!dbContext.Connection.Exists<KURSE>(k => k.NR == ConfigurationManager.Settings.UserAccountOptions.BalanceConversionCouponCourseId))
            {
                s_log.Error($"Gutscheinkurs zur Guthabenumwandlung wurde nicht gefunden. KNR: {ConfigurationManager.Settings.UserAccountOptions.BalanceConversionCouponCourseId}");
                throw new Exception("Gutscheinkurs zur Guthabenumwandlung wurde nicht gefunden.");
            }
        }

    }
}
