/*
 * Writes course data into LISSY and reads or sets a course's cooperation, planning and billing
 * state. SaveCourseData is the central writer: it creates or updates the KURS row, then each
 * dependent table, passing dates to SaveCourseDates and fees to SaveCourseFees.
 * UpdateCooperationCourse reuses it with options that keep local parts untouched. Planning state
 * is stored as checked workflow steps of the course mask, read by IsWorkflowStepChecked and
 * written by SetWorkflowStep over a fixed order of three steps. The other overrides read lecturer
 * fees, online access and organized courses, write billed date changes through SaveCourseDates,
 * and validate the voucher course.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class CourseRepository
    {
        #region Save

        /// <summary>
        /// Writes the course into LISSY: KURS (new with status "geplant" unless NoCreate forbids
        /// creating it), then, unless the options say to ignore them, the web data (WEB), the
        /// content (INHALT), the dates (TERMINE with OBJ2TERMIN), tags (OBJ2TAG), categories
        /// (KAT2OBJ), extra fields, fees (ERTRAG2KURS by fee template), lecturers (DOZENT2KURS)
        /// and rooms (RAUM2KURS). The course gets its id; status, when given, becomes the course
        /// status.
        /// </summary>
        private void SaveCourseData(IOrmLiteDbContext dbContext, CourseDetails course, CourseSaveOptions options, string status = null)
        {
            // Null options mean every part is written and a missing course may be created.
            options = options ?? new CourseSaveOptions();
            // An empty CourseId means a new course; a set id that is not found is treated as new
            // as well.
            var kurs = course.CourseId.IsNullOrEmpty() ? null : dbContext.Connection.SingleById<KURS_ORG>(course.CourseId.ToInt());
            var isNew = kurs == null;
            if (isNew)
            {
                if (options.NoCreate)
                    throw new NotFoundException($"Kurs {course.CourseId} wurde nicht gefunden.");
                // A new course starts at status "geplant" with every participant counter at 0.
                kurs = new KURS_ORG
                {
                    Id = dbContext.GetNextId(3),
                    STATUS = "geplant",
                    TN_IST = 0, TN_WL = 0, TN_INTERESSENT = 0, TN_PLAN = 0, TN_GRPIST = 0, TN_GRPMAX = 0,
                    ANMELDEFORM = "Einzelanmeldung",
                    SPERRE_E = "N", SPERRE_K = "N",
                    KURS_EURO = "J",
                    FELD19 = "N", FELD20 = "N",
                    ROWID = Guid.NewGuid(),
                };
            }

            // The details are copied in first, so status, master number and organizer set below
            // take precedence over them.
            kurs.PopulateFromCourseDetails(course, options.IgnoreDates);
            if (!string.IsNullOrWhiteSpace(status))
                kurs.STATUS = status;
            if (!string.IsNullOrWhiteSpace(options.MasterCourseNumber))
                kurs.ZUG_KNR = options.MasterCourseNumber.Truncate(20, false);
            if (!options.OrgId.IsEmpty())
                kurs.ORGANISATOR_ADRESSEN_ID = options.OrgId.LocalId.ToInt();
            if (isNew)
                dbContext.Connection.Insert(kurs);
            else
                dbContext.Connection.Update(kurs);

            // The id and GlobalId are written back onto the course, so the caller sees the id of a
            // newly created one.
            course.CourseId = kurs.Id.ToString();
            course.GlobalId = State.GlobalizeCourseId(course.CourseId);

            if (!options.IgnoreWeb)
            {
                // WEB and INHALT are one row per course, found by course id and created with a new
                // id when missing.
                var web = dbContext.Connection.Single<WEB>(x => x.sid == kurs.Id) ?? new WEB { Id = dbContext.GetNextId(1), sid = kurs.Id };
                web.PopulateFromCourseDetails(course);
                dbContext.Connection.Save(web);
            }

            if (!options.IgnoreContent)
            {
                var inhalt = dbContext.Connection.Single<INHALT>(x => x.SID == kurs.Id) ?? new INHALT { Id = dbContext.GetNextId(1), SID = kurs.Id, ROWID = Guid.NewGuid() };
                inhalt.PopulateFromCourseDetails(course);
                dbContext.Connection.Save(inhalt);
            }

            // A null list leaves the dates alone; an empty list writes nothing and keeps the
            // course span.
            if (!options.IgnoreDates && course.Dates != null)
                SaveCourseDates(dbContext, kurs, course.Dates);

            if (!options.IgnoreTags && course.Tags != null)
            {
                // Tags are synced as text. For example, existing a, b with b, c given inserts c
                // and deletes a; blank tags are never inserted.
                var existing = dbContext.Connection.Select<OBJ2TAG>(x => x.SID == kurs.Id).Select(x => x.TAG).ToList();
                foreach (var tag in course.Tags.Where(x => !string.IsNullOrWhiteSpace(x)).Except(existing))
                    dbContext.Connection.Insert(new OBJ2TAG { SID = kurs.Id, TAG = tag });
                var removed = existing.Except(course.Tags).ToList();
                if (removed.Count > 0)
                    dbContext.Connection.Delete<OBJ2TAG>(x => x.SID == kurs.Id && removed.Contains(x.TAG));
            }

            if (!options.IgnoreCategories && course.CategoryIds != null)
            {
                // Category ids are GlobalId strings, and only positive local ids count. Missing
                // links are inserted with HAUPT "N", and links not listed are deleted by id.
                var katIds = course.CategoryIds.Select(x => x.ParseGlobalId().LocalId.ToInt()).Where(x => x > 0).ToList();
                var existing = dbContext.Connection.Select<KAT2OBJ>(x => x.SID == kurs.Id).ToList();
                foreach (var katId in katIds.Except(existing.Select(x => x.KAT_ID.GetValueOrDefault())))
                    dbContext.Connection.Insert(new KAT2OBJ { Id = dbContext.GetNextId(1), KAT_ID = katId, SID = kurs.Id, HAUPT = "N", ROWID = Guid.NewGuid() });
                var removed = existing.Where(x => !katIds.Contains(x.KAT_ID.GetValueOrDefault())).Select(x => x.Id).ToList();
                if (removed.Count > 0)
                    dbContext.Connection.DeleteByIds<KAT2OBJ>(removed);
            }

            if (!options.IgnoreExtraFields && !course.DynamicData.IsNullOrEmpty())
                dbContext.SaveDynamicData(course.DynamicData, GetDynamicFieldsMetaData(ConfigurationManager), course);

            if (!options.IgnoreFees && course.Fees != null)
                SaveCourseFees(dbContext, kurs, course.Fees);

            if (!options.IgnoreLecturer && course.Lecturers != null)
            {
                // Lecturers are only added here, never removed; an address without a positive
                // DOZENT_ID is skipped.
                var assigned = dbContext.GetAssignedLecturerIds(kurs.Id);
                foreach (var lecturer in course.Lecturers.Where(x => !assigned.Contains(x.Id.LocalId)))
                {
                    var adr = dbContext.GetAdressById(lecturer.Id.LocalId.ToInt());
                    if (adr?.DOZENT_ID > 0)
                        dbContext.AssignLecturer(dbContext.Connection.SingleById<DOZENTEN_DATA>(adr.DOZENT_ID.Value), kurs.Id, feesManager: LecturerFeesManager);
                }
            }

            if (!options.IgnoreVenues && course.Venues != null)
            {
                var assigned = dbContext.GetAssignedRoomIds(kurs.Id);
                // Rooms are only added; the third argument is true when GetAssignedRoomIds
                // returned no rooms for the course.
                foreach (var venue in course.Venues.Where(x => !x.VenueId.IsEmpty() && !assigned.Contains(x.VenueId.LocalId)))
                    dbContext.AssignRoom(kurs.Id, venue.VenueId.LocalId.ToInt(), assigned.Count == 0);
            }
        }

        /// <summary>Deletes the dates marked delete, inserts new dates (id 0), updates the others of the course and sets the course's begin, end and TAGE from the dates that stay.</summary>
        private static void SaveCourseDates(IOrmLiteDbContext dbContext, KURS kurs, List<CourseDate> dates)
        {
            var termine = new List<TERMINE>();
            foreach (var date in dates)
            {
                // A deletion removes the link first and then the date, both limited to this
                // course.
                if (date.DbChangeAction == DbChangeAction.delete)
                {
                    dbContext.Connection.Delete<OBJ2TERMIN>(x => x.SID == kurs.Id && x.TID == date.Id);
                    dbContext.Connection.Delete<TERMINE>(x => x.Id == date.Id && x.SID == kurs.Id);
                    continue;
                }
                // An id of 0, or one not found for this course, makes a new date whose INFO is the
                // course number and title.
                var termin = date.Id > 0 ? dbContext.Connection.Single<TERMINE>(x => x.Id == date.Id && x.SID == kurs.Id) : null;
                var isNew = termin == null;
                termin = termin ?? new TERMINE { Id = dbContext.GetNextId(2), SID = kurs.Id, DBK = 1, INTERNAL = 0, INFO = $"{kurs.KNR}, {kurs.TITEL1}".Truncate(248), ROWID = Guid.NewGuid() };
                termin.PopulateFromCourseDate(date);
                if (isNew)
                {
                    dbContext.Connection.Insert(termin);
                    dbContext.Connection.Insert(new OBJ2TERMIN { SID = kurs.Id, TID = termin.Id, INTERNAL = 0, ROWID = Guid.NewGuid() });
                    // The new id is written back onto the CourseDate.
                    date.Id = termin.Id;
                }
                else
                {
                    dbContext.Connection.Update(termin);
                }
                termine.Add(termin);
            }

            // The span comes only from the dates passed in this call. For example, day 1
            // 9:00–12:00 and day 8 9:00–12:00 give TAGE 2, begin day 1 9:00 and end day 8 12:00.
            // Without any START, the course keeps its values.
            if (termine.Any(x => x.START.HasValue))
            {
                kurs.TAGE = termine.Count;
                kurs.BEGINN_D = termine.Min(x => x.START)?.Date;
                kurs.BEGINN_U = termine.Min(x => x.START);
                kurs.ENDE_D = termine.Max(x => x.END)?.Date;
                kurs.ENDE_U = termine.Max(x => x.END);
                // Only these five columns are written, so other fields of the passed course are
                // not saved here.
                dbContext.Connection.UpdateOnly(kurs, x => new { x.TAGE, x.BEGINN_D, x.BEGINN_U, x.ENDE_D, x.ENDE_U }, x => x.Id == kurs.Id);
            }
        }

        /// <summary>
        /// Each fee with a fee template (the revenue type ERTRAG) becomes, or updates, the course's
        /// fee line of that type; the course's fee totals are computed afterwards.
        /// </summary>
        private void SaveCourseFees(IOrmLiteDbContext dbContext, KURS kurs, List<CourseFee> fees)
        {
            // Fees without a positive template id are ignored. There is one line per course and
            // template, so two fees with the same template end up with the later one's values.
            foreach (var fee in fees.Where(x => StringHelper.ToInt(x.FeeTemplateId) > 0))
            {
                var ertragId = StringHelper.ToInt(fee.FeeTemplateId);
                var e2k = dbContext.Connection.Single<ERTRAG2KURS>(x => x.KURS_ID == kurs.Id && x.ERTRAG_ID == ertragId)
                          ?? new ERTRAG2KURS { Id = dbContext.GetNextId(1), KURS_ID = kurs.Id, ERTRAG_ID = ertragId, STATUS = "Zugeordnet", AUTO = "N", ROWID = Guid.NewGuid() };
                e2k.PREIS = fee.RegularFee;
                // A quantity of 0 or less becomes 1.
                e2k.EBAS = fee.Quantity > 0 ? fee.Quantity : 1;
                e2k.DATUM = fee.Maturity;
                e2k.INFO = fee.Description.Truncate(50, true);
                e2k.MWST_CODE = fee.TaxRateId;
                // A percentage becomes a fraction, e.g. 7 becomes 0.07; null stays null.
                e2k.MWST_SATZ = (decimal?)fee.TaxPercentage / 100m;
                dbContext.Connection.Save(e2k);
            }
            (FeesManager ?? new FeesManager { SqlTranslator = SqlTranslator }).UpdateCalculationBase(dbContext, kurs.Id, true);
        }

        /// <summary>Takes the master's course data over into the local copy; its number, period, categories, lecturers, rooms, extra fields and fees stay local.</summary>
        private void UpdateCooperationCourse(IOrmLiteDbContext dbContext, CourseDetails course, string localCourseId)
        {
            // A missing local copy ends the update silently.
            var kurs = dbContext.Connection.SingleById<KURS>(localCourseId.ToInt());
            if (kurs == null)
                return;
            course.CourseId = localCourseId;
            course.CourseNumber = kurs.KNR;
            course.Period = kurs.PERIODE;
            // Every date id is reset and all local dates are deleted, so the master's dates are
            // inserted fresh instead of being matched to local ids.
            course.Dates?.ForEach(d => d.Id = 0);
            dbContext.Connection.Delete<OBJ2TERMIN>(x => x.SID == kurs.Id);
            dbContext.Connection.Delete<TERMINE>(x => x.SID == kurs.Id);
            // NoCreate makes a vanished course throw instead of being recreated. Categories,
            // lecturers, rooms, extra fields and fees stay local.
            SaveCourseData(dbContext, course, new CourseSaveOptions
            {
                NoCreate = true,
                IgnoreCategories = true,
                IgnoreLecturer = true,
                IgnoreVenues = true,
                IgnoreExtraFields = true,
                IgnoreFees = true,
            });
            dbContext.AddHistorie(kurs.Id, "Internet", "Kurs bearbeitet", "Kurs wurde aus dem Kooperations Portal aktualisiert.", 1);
        }

        #endregion

        #region Cooperation

        /// <summary>
        /// The course's part in a cooperation (ITEM_V2G_COURSES, as local copy or as the
        /// published master) with its local registrations; partners' registrations taken over
        /// (source cyvivanKOOP) are not counted. Null when the course is not part of one.
        /// </summary>
        public override CooperationParticipant GetCooperationParticipation(IOrmLiteDbContext dbContext, GlobalId courseId)
        {
            var masterId = courseId.ToString();
            // Matches either the local copy by its local id or the published master by its full
            // GlobalId string.
            var coop = dbContext.Connection.Single<CooperationCourse>(cc => cc.CourseId == courseId.LocalId || cc.MasterCourseId == masterId);
            if (coop == null)
                return null;

            // Partner registrations are excluded, and RegistrationCount counts only "Angemeldet".
            var registrations = dbContext.LoadExistingRegistrations(coop.CourseId.ToInt(), q => q.And<ANMELDUNG>(anm => anm.QUELLE == null || anm.QUELLE != "cyvivanKOOP"));
            return new CooperationParticipant
            {
                VendorId = State.VendorId.ToLong(),
                VendorName = ConfigurationManager.Institution?.Name,
                CourseId = State.GlobalizeCourseId(coop.CourseId),
                MasterVendorId = coop.MasterVendorId,
                MasterCourseId = GlobalId.Parse(coop.MasterCourseId),
                RegistrationCount = registrations.Count(x => x.STATUS == "Angemeldet"),
                ModifiedDate = DateTime.Now,
            };
        }

        #endregion

        #region Planning

        /// <summary>
        /// The planning state of the course from its workflow steps (workflow2obj checked "J"):
        /// completed, then response received, then enabled; the step codes are the workflow
        /// titles of the CourseRequestOptions.
        /// </summary>
        public override CoursePlanningState GetCoursePlanningState(IOrmLiteDbContext dbContext, GlobalId courseId)
        {
            var options = ConfigurationManager.Settings.CourseRequestOptions;
            // Steps are tested from the last to the first, so a checked later step wins even when
            // earlier ones are unchecked. Unset codes fall back to "PlanungOK", "vonDoz" and
            // "anDoz".
            if (IsWorkflowStepChecked(dbContext, courseId, options.PlanningCompletedStateCode.WithDefault("PlanungOK")))
                return CoursePlanningState.Finished;
            if (IsWorkflowStepChecked(dbContext, courseId, options.PlanningRequestStateCode.WithDefault("vonDoz")))
                return CoursePlanningState.ResponseRecieved;
            if (IsWorkflowStepChecked(dbContext, courseId, options.PlanningEnabledStateCode.WithDefault("anDoz")))
                return CoursePlanningState.Enabled;
            return CoursePlanningState.None;
        }

        /// <summary>Sets the step of the state and clears the later ones.</summary>
        public override void UpdateCoursePlanningState(IOrmLiteDbContext dbContext, GlobalId courseId, CoursePlanningState planningState)
        {
            var options = ConfigurationManager.Settings.CourseRequestOptions;
            var steps = new[]
            {
                options.PlanningEnabledStateCode.WithDefault("anDoz"),
                options.PlanningRequestStateCode.WithDefault("vonDoz"),
                options.PlanningCompletedStateCode.WithDefault("PlanungOK"),
            };
            // reached is the number of steps done, 0 to 3, in the order of the steps array.
            int reached;
            switch (planningState)
            {
                case CoursePlanningState.None: reached = 0; break;
                case CoursePlanningState.Enabled: reached = 1; break;
                case CoursePlanningState.ResponseRecieved: reached = 2; break;
                case CoursePlanningState.Finished: reached = 3; break;
                default: throw new NotImplementedException($"Planungsstatus {planningState} wurde noch nicht implementiert.");
            }
            // Walks down from the last step: steps at or beyond reached are unchecked, the step
            // just below is checked with a note, and earlier steps keep their state. For example,
            // ResponseRecieved unchecks "PlanungOK", checks "vonDoz" and leaves "anDoz" alone;
            // None unchecks all three.
            for (var i = steps.Length - 1; i >= 0; i--)
            {
                if (i >= reached)
                    SetWorkflowStep(dbContext, courseId, steps[i], false, null);
                else if (i == reached - 1)
                    SetWorkflowStep(dbContext, courseId, steps[i], true, "Planungsschritt wurde durch einen Mitarbeiter über das cyvivan.Portal gesetzt.");
            }
        }

        /// <summary>
        /// True only when the step exists in the course mask and the course has a link for it with
        /// CHECKED "J".
        /// </summary>
        private static bool IsWorkflowStepChecked(IOrmLiteDbContext dbContext, GlobalId courseId, string step)
        {
            var kursId = courseId.LocalId.ToInt();
            var wf = dbContext.Connection.Single<workflow>(x => x.TITEL == step && x.MSK_ID == Constants.Mask.KURS);
            return wf != null && dbContext.Connection.Exists<workflow2obj>(x => x.SID == kursId && x.WORKFLOW_ID == wf.Id && x.CHECKED == "J");
        }

        /// <summary>Checks or unchecks the workflow step (created in the course mask when missing) of the course.</summary>
        private void SetWorkflowStep(IOrmLiteDbContext dbContext, GlobalId courseId, string step, bool check, string note)
        {
            var kursId = courseId.LocalId.ToInt();
            var wf = dbContext.Connection.Single<workflow>(x => x.TITEL == step && x.MSK_ID == Constants.Mask.KURS);
            // Unchecking a step that does not exist writes nothing; checking one creates it in the
            // course mask.
            if (wf == null)
            {
                if (!check)
                    return;
                wf = new workflow { Id = dbContext.GetNextId(1), MSK_ID = Constants.Mask.KURS, TITEL = step };
                dbContext.Connection.Insert(wf);
            }
            var entry = dbContext.Connection.Single<workflow2obj>(x => x.SID == kursId && x.WORKFLOW_ID == wf.Id);
            // Unchecking writes nothing when the course has no link for the step.
            if (entry == null && !check)
                return;
            entry = entry ?? new workflow2obj { Id = dbContext.GetNextId(1), SID = kursId, WORKFLOW_ID = wf.Id };
            // DATUM is set only when a step becomes checked, so checking it again, or unchecking
            // it, keeps the earlier date.
            if (check && entry.CHECKED != "J")
                entry.DATUM = DateTime.Now;
            entry.CHECKED = check.ToJN();
            // The LISSY user and the note are written on every save; unchecking stores a null
            // note.
            entry.LOG_ID = ConfigurationManager.GetLissyUserId();
            entry.BEMERKUNG = note;
            dbContext.Connection.Save(entry);
        }

        #endregion

        #region Lecturers, online access, organized courses, billing

        /// <summary>The lecturer assignments (DOZENT2KURS) with their lecturer fees (KOSTEN2ANMELD); null when there is none.</summary>
        public override List<LecturerAssignment> GetLecturerAssignments(IOrmLiteDbContext dbContext, List<string> lecAssignIds)
        {
            // Null or non-positive ids drop out; no ids, or no rows found, give null rather than
            // an empty list.
            var ids = lecAssignIds.Safe().Select(x => x.ToInt()).Where(x => x > 0).ToList();
            if (ids.Count == 0)
                return null;
            var assignments = dbContext.Connection.SelectByIds<DOZENT2KURS>(ids);
            if (assignments.IsNullOrEmpty())
                return null;

            // The VALUE of the CONF2LOG row with CONFID 183 is used as minutes per unit, or 45
            // when it is missing or not positive.
            var minutes = StringHelper.ToInt(dbContext.Connection.Select<CONF2LOG>(c => c.CONFID == 183).FirstOrDefault()?.VALUE);
            return assignments.Select(d2k =>
            {
                // Cancelled fees are left out of units and total.
                var fees = dbContext.Connection.Select<KOSTEN2ANMELD>(x => x.DOZENT2KURS_ID == d2k.Id).Where(x => !x.IsCancelled()).ToList();
                // The unit fee is the total divided by the units, e.g. 10 units totalling 450 give
                // 45; with no units the fee is 0 instead of a division by zero.
                var units = (double)fees.Sum(x => x.KBAS.GetValueOrDefault());
                var total = (double)fees.Sum(x => x.ComputeTotal());
                // The lecturer is the address holding this DOZENT_ID; when there is none, null is
                // passed to GlobalizeLecturerId.
                var adrId = dbContext.Connection.Single<ADRESSEN>(x => x.DOZENT_ID == d2k.DOZENT_ID)?.Id;
                return new LecturerAssignment
                {
                    Id = d2k.Id,
                    CourseId = State.GlobalizeCourseId(d2k.KURS_ID.ToString()),
                    LecturerId = State.GlobalizeLecturerId(adrId),
                    ContractInfo = d2k.INFO,
                    MinutesPerUnitCount = (short)(minutes > 0 ? minutes : 45),
                    Fees = new LecturerAssignmentFees
                    {
                        LessonUnitCount = units,
                        LessonUnitFee = units > 0 ? total / units : 0,
                    },
                };
            }).ToList();
        }

        /// <summary>The online access data (WEB webinar fields) of the courses the persons are registered for.</summary>
        public override List<CourseOnlineAccessData> GetOnlineAccessInfos(IOrmLiteDbContext dbContext, List<CourseRegistrationContainer> courseRegistrationContainers)
        {
            var result = new List<CourseOnlineAccessData>();
            foreach (var container in courseRegistrationContainers.Safe())
            {
                var kursId = container.CourseId.LocalId.ToInt();
                var adrId = container.PersonId.LocalId.ToInt();
                // A positive registration id selects that registration; otherwise any registration
                // of the address counts. Only "Angemeldet" gives access.
                var regId = container.InternalRegistrationId.ToInt();
                var registered = dbContext.LoadExistingRegistrations(kursId)
                    .Any(x => (regId > 0 ? x.Id == regId : x.AdressenId == adrId) && x.STATUS == "Angemeldet");
                var web = registered ? dbContext.Connection.Single<WEB>(x => x.sid == kursId) : null;
                // A missing WEB row or an empty link skips the course, so only courses with a link
                // are listed.
                if (web == null || string.IsNullOrWhiteSpace(web.webinar_link))
                    continue;
                result.Add(new CourseOnlineAccessData
                {
                    CourseId = kursId.ToString(),
                    Url = web.webinar_link,
                    MeetingId = web.webinar_meetingid,
                    Password = web.webinar_passwort,
                    Phone = web.webinar_rufnummer,
                    AccessCode = web.webinar_tncode,
                    Provider = web.webinar_software,
                });
            }
            return result;
        }

        /// <summary>The courses the organization organizes (KURS.ORGANISATOR_ADRESSEN_ID), by start date within the range.</summary>
        public override List<string> GetOrganizedCourseIds(IOrmLiteDbContext dbContext, GetOrganizedCourses request)
        {
            var orgId = request.OrganizationId.LocalId.ToInt();
            var query = dbContext.Connection.From<KURS_ORG>().Where(k => k.ORGANISATOR_ADRESSEN_ID == orgId);
            // From and To bound the start date, both inclusively.
            if (request.From.HasValue)
                query.And(k => k.BEGINN_D >= request.From);
            if (request.To.HasValue)
                query.And(k => k.BEGINN_D <= request.To);
            var courseIds = request.CourseIds.Safe().Select(x => x.LocalId.ToInt()).ToList();
            // The course id filter is added only when ids are given.
            if (courseIds.Count > 0)
                query.And(k => courseIds.Contains(k.Id));
            // Newest start first, and the limit applies after ordering, e.g. a limit of 5 gives
            // the five latest-starting courses.
            query.OrderByDescending(k => k.BEGINN_D);
            if (request.Limit > 0)
                query.Limit(request.Limit.Value);
            return dbContext.Connection.Select(query).Select(k => k.Id.ToString()).ToList();
        }

        /// <summary>Writes the dates the lecturer changed while billing (Modified) back to the course's dates.</summary>
        public override void PersistBillableDateChanges(IOrmLiteDbContext dbContext, BillableCourse billableCourse)
        {
            var kurs = dbContext.Connection.SingleById<KURS>(billableCourse.CourseId.LocalId.ToInt());
            if (kurs == null)
                return;
            // Only dates marked Modified are written. A delete removes the link and the date, an
            // insert resets the id so a new row is made, and any other date updates its row.
            foreach (var date in billableCourse.BillableDates.Safe().Where(x => x.BillingState == BillingState.Modified))
            {
                if (date.DbChangeAction == DbChangeAction.delete)
                {
                    dbContext.Connection.Delete<OBJ2TERMIN>(x => x.SID == kurs.Id && x.TID == date.Id);
                    dbContext.Connection.Delete<TERMINE>(x => x.Id == date.Id && x.SID == kurs.Id);
                }
                else
                {
                    if (date.DbChangeAction == DbChangeAction.insert)
                        date.Id = 0;
                    // Each date is saved on its own, so the course's begin, end and TAGE are taken
                    // from that single date.
                    SaveCourseDates(dbContext, kurs, new List<CourseDate> { date });
                }
            }
        }

        /// <summary>The voucher course for converting a balance must be configured and exist.</summary>
        public override void ValidateConversionCouponCourse(IOrmLiteDbContext dbContext)
        {
            // A blank setting and an unknown course throw different messages; on success the
            // method returns without a result.
            var courseId = ConfigurationManager.Settings.UserAccountOptions.BalanceConversionCouponCourseId;
            if (string.IsNullOrWhiteSpace(courseId))
                throw new Exception("Es ist kein Gutscheinkurs zur Guthabenumwandlung hinterlegt.");
            var kursId = courseId.ToInt();
            if (!dbContext.Connection.Exists<KURS>(k => k.Id == kursId))
                throw new Exception("Gutscheinkurs zur Guthabenumwandlung wurde nicht gefunden.");
        }

        #endregion
    }
}
