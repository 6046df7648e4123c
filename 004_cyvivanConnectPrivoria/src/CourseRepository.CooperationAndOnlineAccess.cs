/*
 * Serves a course repository's cooperation and online-access data. GetOnlineAccessInfos and
 * GetCourseMailFiles read the course's online meetings and web documents for registrations and
 * mails. CreateCooperationCourse, GetCooperationParticipation and UpdateCooperationCourse keep a
 * local course tied to another vendor's master course through a CooperationCourse row. That row's
 * CourseId is the local course number, and its MasterCourseId and MasterVendorId pair identifies
 * the master. SaveCourseData writes course details both at creation and on later updates from the
 * master.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class CourseRepository
    {
        /// <summary>
        /// The online meetings (ONLINEMEETINGS) of the courses, for registrations that hold a seat; the attendee gets
        /// the participant code.
        /// </summary>
        public override List<CourseOnlineAccessData> GetOnlineAccessInfos(IOrmLiteDbContext dbContext, List<CourseRegistrationContainer> courseRegistrationContainers)
        {
            var result = new List<CourseOnlineAccessData>();
            // Each container is checked on its own with one registration query and one meeting
            // query, so two containers for the same course both add that course's meetings.
            foreach (var container in courseRegistrationContainers.Safe())
            {
                var registrationId = container.InternalRegistrationId.ToInt();
                var courseNumber = container.CourseId.LocalId;
                var personNumber = container.PersonId.ToInt();
                // The registration must match id, course and person together, so a registration id
                // paired with a different course or person is treated as absent.
                var belegung = dbContext.Connection.Single<BELEGUNG>(b => b.Id == registrationId && b.KNR == courseNumber && b.TNR == personNumber);
                // Missing registrations and those whose status does not require a seat get no
                // access data; the meetings are not loaded for them.
                if (belegung == null || !belegung.STATUS_1.RequiresSeat())
                    continue;

                // Every meeting of the course becomes one entry, so a course with two meetings
                // gives a seated attendee two entries.
                result.AddRange(dbContext.Connection.Select<Onlinemeetings>(m => m.Kursnr == courseNumber).Select(m => new CourseOnlineAccessData
                {
                    CourseId = container.CourseId.ToString(),
                    Id = m.Id.ToString(),
                    Type = "meeting",
                    Url = m.Link,
                    MeetingId = m.Meetingid,
                    Password = m.Passwort,
                    Phone = m.Rufnummer,
                    AccessCode = m.Tncode,
                }));
            }

            // Empty or null input gives an empty list.
            return result;
        }

        /// <summary>
        /// The documents of the courses (DOKUMENTEWEB) as files to attach to course mails.
        /// </summary>
        public override List<AttachmentTemplate> GetCourseMailFiles(IOrmLiteDbContext dbContext, List<GlobalId> courseIds)
        {
            // Only the local part of each id is compared with the document's course number.
            var courseNumbers = courseIds.Safe().Select(c => c.LocalId).ToList();
            // Rows whose Internet path is blank or whitespace are dropped, because a file without
            // a path cannot be attached.
            return dbContext.Connection.Select<Dokumenteweb>(d => courseNumbers.Contains(d.Knr))
                .Where(d => !d.Internet.IsNullOrEmptyAfterTrim())
                .Select(d => new AttachmentTemplate
                {
                    Type = AttachmentType.course_mail_file,
                    Path = d.Internet,
                    FileNameTemplate = d.Bezeichnung,
                    Scope = AttachmentScope.orderdetail
                })
                .ToList();
        }

        /// <summary>
        /// Creates the local copy of another vendor's cooperation course: the course (KURSE, number and period of the
        /// request) with the master's dates, held by the vendor's cooperation lecturer, and its ITEM_V2G_COURSES row.
        /// </summary>
        public override GlobalId CreateCooperationCourse(IOrmLiteDbContext dbContext, ImportCooperationCourse request)
        {
            var masterCourseId = request.Course.GlobalId.ToString();
            // The local number falls back via WithDefault from the requested number, to the master
            // course's number, to the master's local id.
            var courseNumber = request.CourseNumber.WithDefault(request.Course.CourseNumber).WithDefault(request.Course.GlobalId.LocalId);
            // Both checks run before anything is written, so a refused request leaves no partial
            // course behind.
            if (dbContext.Connection.Exists<KURSE>(k => k.NR == courseNumber))
                throw new cyvivanConnectArgumentException($"Kooperationskurs kann nicht angelegt werden. Die Kursnummer {courseNumber} ist bereits vergeben.");

            // A master course is copied at most once per master vendor; the error names the local
            // course that already holds it.
            var existing = dbContext.Connection.Single<CooperationCourse>(c => c.MasterCourseId == masterCourseId && c.MasterVendorId == request.MasterVendorId);
            if (existing != null)
                throw new cyvivanConnectArgumentException($"Kooperationskurs kann nicht angelegt werden. Der Kooperationskurs {masterCourseId} exisitert bereits mit der Kurs ID {existing.CourseId}.");

            // The lecturer is named after the master vendor's participant entry, or after the
            // vendor id when that vendor is not among the participants.
            var vendorName = request.CooperationParticipants.Safe().FirstOrDefault(cp => cp.VendorId == request.MasterVendorId)?.VendorName;
            var lecturerId = getOrCreateCoopLecturer(dbContext, request.MasterVendorId.ToString(), vendorName.WithDefault(request.MasterVendorId.ToString()));

            // The course starts with no attendees and takes its number from the fallback above and
            // its period from the request; the master title is cut to 50 characters.
            var kurs = new KURSE
            {
                NR = courseNumber,
                SEMESTER = request.Period,
                KURZBEZ = request.Course.Title.Truncate(50),
                TEIL_MAX = request.Course.MaxAttend,
                TEIL_AKT = 0,
                InternetAktiv = request.Visible ? Constants.JA : Constants.NEIN,
                InternetVon = request.VisibleFrom,
                InternetBis = request.VisibleTo,
            };
            dbContext.Connection.Insert(kurs);

            // Every date of the master is new here.
            foreach (var date in request.Course.Dates.Safe())
            {
                // This mutates the request's own date objects: with id 0 and an insert action,
                // SaveCourseData stores them as new rows instead of matching them to the master's
                // ids.
                date.Id = 0;
                date.DbChangeAction = DbChangeAction.insert;
            }
            // The cooperation lecturer obtained above is handed over here, so the new course is
            // held by that lecturer.
            SaveCourseData(dbContext, request.Course, kurs, lecturerId);

            // The link row is written last, after the course and its data; its hash is taken from
            // the master course as received.
            dbContext.Connection.Insert(new CooperationCourse
            {
                CourseId = courseNumber,
                MasterCourseId = masterCourseId,
                MasterVendorId = request.MasterVendorId,
                CourseHash = request.Course.GetCoopHashCode(),
            });

            return State.GlobalizeCourseId(courseNumber);
        }

        /// <summary>
        /// This institution's part in a cooperation course: its registrations (BELEGUNG) with seat counts, null when
        /// the course is no cooperation course.
        /// </summary>
        public override CooperationParticipant GetCooperationParticipation(IOrmLiteDbContext dbContext, GlobalId courseId)
        {
            // A course without a link row is no cooperation course and yields null before any
            // registration is read.
            var courseNumber = courseId.LocalId;
            var coopCourse = dbContext.Connection.Single<CooperationCourse>(c => c.CourseId == courseNumber);
            if (coopCourse == null)
                return null;

            // Persons linked to any cooperation vendor; registrations whose company or participant
            // is such a person are left out, so only this institution's own registrations are
            // reported.
            var vendorPersons = dbContext.Connection.Select<CooperationVendor>().Where(v => v.PersonId.HasValue).Select(v => v.PersonId.Value).ToHashSet();
            var belegungen = dbContext.Connection.Select<BELEGUNG>(b => b.KNR == courseNumber)
                .Where(b => !vendorPersons.Contains(b.FIRMA.GetValueOrDefault()) && !vendorPersons.Contains(b.TNR.GetValueOrDefault()))
                .ToList();
            // All registrations, not only seated ones, are listed, so their participants are
            // loaded in one query keyed by number.
            var personIds = belegungen.Select(b => b.TNR.GetValueOrDefault()).Distinct().ToList();
            var persons = dbContext.Connection.SelectByIds<TEILNEHM>(personIds).ToDictionary(t => t.NR);
            // Only seated registrations count; with three seats of which one has NURONLINE "W",
            // RegistrationCount is 2 and RegistrationOnlineCount is 1.
            var seats = belegungen.Where(b => b.STATUS_1.RequiresSeat()).ToList();

            return new CooperationParticipant
            {
                VendorId = State.VendorId.ToLong(),
                CourseId = courseId,
                MasterVendorId = coopCourse.MasterVendorId,
                MasterCourseId = GlobalId.Parse(coopCourse.MasterCourseId),
                RegistrationCount = seats.Count(b => b.NURONLINE != "W"),
                RegistrationOnlineCount = seats.Count(b => b.NURONLINE == "W"),
                ModifiedDate = coopCourse.LastRegistrationImportAt,
                Registrations = belegungen.Select(b =>
                {
                    // A participant missing from TEILNEHM leaves the name and gender fields null
                    // rather than failing.
                    persons.TryGetValue(b.TNR.GetValueOrDefault(), out var person);
                    return new CooperationRegistration
                    {
                        PersonId = State.GlobalizePersonId(b.TNR),
                        RegistrationId = new GlobalId(null, null, b.Id.ToString()),
                        RegistrationLevel = b.STATUS_1 != null ? b.STATUS_1.ToRegistrationLevel() : RegistrationLevel.WaitingList,
                        OnlineSeat = b.NURONLINE == "W",
                        FirstName = person?.VORNAME,
                        LastName = person?.NAME,
                        Gender = person?.GESCHLECHT,
                    };
                }).ToList()
            };
        }

        /// <summary>
        /// Takes the master's title, content, begin and end into the local copy of a cooperation course.
        /// </summary>
        private void UpdateCooperationCourse(IOrmLiteDbContext dbContext, CourseDetails course, string courseId)
        {
            // The local copy is found by its course number; a deleted local course only logs a
            // warning, so changes from the master are dropped without error.
            var kurs = dbContext.Connection.SingleById<KURSE>(courseId);
            if (kurs == null)
            {
                s_log.Warn($"v2g - Kooperationskurs {courseId} nicht gefunden, Änderungen von {course.GlobalId} werden nicht übernommen.");
                return;
            }

            // Here 0 is passed as the lecturer instead of the cooperation lecturer used at
            // creation.
            SaveCourseData(dbContext, course, kurs, 0);
        }
    }
}
