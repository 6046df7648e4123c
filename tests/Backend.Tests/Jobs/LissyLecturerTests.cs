/*
 * Seeds two lecturers straight into the shared test database, each with a course, dates and a
 * registration, plus a company that organizes one course. Then it drives the lecturer,
 * staff-search and export requests through the running host and checks both the responses and the
 * rows the service writes. All tests in the class share one host fixture, so each test passes Seed
 * its own base id (3300, 3400, 3500, 3700, 1500) and the seeded keys, which run from id to id +
 * 15, never overlap. Seed must run before any request, because the session it returns is the only
 * lecturer login these tests use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>A running LISSY service whose course export may carry the organizations.</summary>
    public sealed class LissyOrganizationsJobHost : BookingJobHost
    {
        /// <summary>
        /// Built once for the whole test class through IClassFixture; the configure callback
        /// switches on the organizations part of the full export that Job15 reads and sets the
        /// promotional-use strategy to None.
        /// </summary>
        public LissyOrganizationsJobHost() : base(TestDatabases.CreateLissy(), configure: s =>
        {
            s.UserAccountOptions = new UserAccountOptions { PromotionalUseStrategy = PromotionalUseStrategy.None };
            s.ExportOptions = new ExportOptions { EnableOrganizationsExport = true };
        }) { }
    }

    /// <summary>
    /// The lecturer portal (jobs 33-35), the staff's course search (job 37) and the course export with organizations (job
    /// 15) on a running LISSY service, through the LISSY templates of Lecturers, Attendances, SearchCourse and Organizations.
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class LissyLecturerTests : IClassFixture<LissyOrganizationsJobHost>
    {
        private readonly LissyOrganizationsJobHost _host;

        public LissyLecturerTests(LissyOrganizationsJobHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Two lecturers (address id = id, lecturer id = id + 1) with a course each (number 'K' + id): a date a week ago and
        /// one in a week, one registration (id) of a participant; the first course is organized by a company (id + 2).
        /// </summary>
        private (GlobalId Course, SessionData Session) Seed(int id)
        {
            using (var db = _host.Open())
            {
                // The first tuple is the signed-in lecturer's own course with organizer id + 2;
                // the second, at id + 10 with organizer 0, belongs to a second lecturer and gives
                // the tests a course the session must not reach, e.g. for id 3300 courses 3300 and
                // 3310 with lecturers 3301 and 3311.
                foreach (var (adr, title, org) in new[] { (id, "Töpfern", id + 2), (id + 10, "Aquarell", 0) })
                {
                    // Both dates fall at 18:00, one seven days back and one seven days ahead, so
                    // exactly one date per course lies in the past; doz, the lecturer key, is one
                    // above the address key.
                    var args = new { adr, doz = adr + 1, org, knr = "K" + adr, title, past = DateTime.Today.AddDays(-7).AddHours(18), next = DateTime.Today.AddDays(7).AddHours(18) };
                    db.ExecuteSql("insert into DOZENTEN_DATA (DOZENT_ID) values (@doz)", args);
                    db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, DOZENT_ID, VORNAME, NAME) values (@adr, @doz, 'Lena', 'Lehrer')", args);
                    db.ExecuteSql("insert into KURS (KURS_ID, KNR, TITEL1, BEGINN_D, ORGANISATOR_ADRESSEN_ID) values (@adr, @knr, @title, @past, @org)", args);
                    // Date ids are adr for the past date and adr + 1 for the coming one, each two
                    // hours long with a 30-minute pause; the tests address dates by these ids,
                    // e.g. 3400 and 3401.
                    db.ExecuteSql("insert into TERMINE (ID, SID, [START], [END], PAUSE) values (@adr, @adr, @past, date_add(@past, interval 2 hour), 30), (@adr + 1, @adr, @next, date_add(@next, interval 2 hour), 30)", args);
                    db.ExecuteSql("insert into DOZENT2KURS (DOZENT2KURS_ID, KURS_ID, DOZENT_ID, STATUS, HAUPT) values (@adr, @adr, @doz, 'Zugeordnet', 'J')", args);
                    db.ExecuteSql("insert into TEILNEHMER_DATA (TEILN_ID) values (@adr)", args);
                    // The participant's address takes adr + 5, so it never collides with the
                    // lecturer's address adr.
                    db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, TEILN_ID, VORNAME, NAME) values (@adr + 5, @adr, 'Anna', 'Muster')", args);
                    db.ExecuteSql("insert into ANMELDUNG (ANMELD_ID, KURS_ID, TEILN_ID, STATUS) values (@adr, @adr, @adr, 'Angemeldet')", args);
                }
                // The company and its address id + 2 are written once, after the loop, and only
                // the first course points at that address.
                db.ExecuteSql("insert into FIRMA_DATA (FIRMA_ID) values (@id)", new { id });
                db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, FIRMA_ID, FIRMA1, NAME) values (@org, @id, 'Kulturverein', 'Kulturverein')", new { id, org = id + 2 });
            }
            // The lecturer's global id carries the address id as its local id, not the DOZENT_ID.
            var lecturer = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, id.ToString());
            // The token stays valid for an hour from now, which covers a single test.
            var session = new SessionData { SessionId = JwtHelper.CreateLecturerSession(lecturer, BookingJobHost.Vendor, DateTime.Now.AddHours(1), "lena", "web") };
            return (BookingJobHost.Course(id), session);
        }

        [Fact]
        public void Job33_LecturerListsAndOpensOwnCourses()
        {
            var (course, session) = Seed(3300);

            var courses = _host.Call(new GetLecturedCourses { Session = session }).Courses;
            var details = _host.Call(new GetLecturedCourseDetails { Session = session, CourseId = course }).Course;

            // Only the own course 3300 is listed; course 3310 belongs to the other lecturer.
            Assert.Equal("3300", Assert.Single(courses).CourseId);
            Assert.Equal("3300", Assert.Single(details.Lecturers).Id.LocalId);
            // Asking for the other lecturer's course 3310 ends in status 500 instead of a result.
            Assert.Equal(500, _host.Send(new GetLecturedCourseDetails { Session = session, CourseId = BookingJobHost.Course(3310) }).Status);
        }

        [Fact]
        public void Job34_AttendanceAndDateNoteAreSavedAndReadBack()
        {
            var (course, session) = Seed(3400);

            // Marks registration 3400 present on the past date 3400; AttendanceDetails is keyed by
            // registration id.
            _host.Call(new SaveCourseAttendance
            {
                Session = session,
                CourseDateAttendances = new CourseDateAttendances
                {
                    CourseId = course, CourseDateId = 3400,
                    AttendanceDetails = new Dictionary<int, Attendance> { [3400] = new Attendance { InternalRegistrationId = 3400, AttendanceType = AttendanceType.Present } }
                }
            });
            // The note goes to the coming date 3401, so the read-back below covers both dates of
            // the course.
            _host.Call(new SaveCourseDateData { Session = session, CourseId = course, DateId = 3401, DateData = new Dictionary<string, object> { ["note"] = "Schürze mitbringen" } });
            var sheet = _host.Call(new GetCourseAttendances { Session = session, CourseId = course });
            var dates = _host.Call(new GetCourseDateData { Session = session, CourseId = course }).DateData;

            Assert.Equal(new[] { 3400, 3401 }, sheet.CourseDates.Select(d => d.Id));
            Assert.Equal("Anna", Assert.Single(sheet.Attendees).FirstName);
            // Attendances is keyed first by date id, then by registration id.
            Assert.Equal(AttendanceType.Present, sheet.Attendances[3400].AttendanceDetails[3400].AttendanceType);
            Assert.Equal("Schürze mitbringen", dates[3401]["note"]);
            Assert.Equal(500, _host.Send(new GetCourseAttendances { Session = session, CourseId = BookingJobHost.Course(3410) }).Status);
        }

        [Fact]
        public void Job35_PastCourseDatesAreBilledByRequest()
        {
            var (course, session) = Seed(3500);

            // Only the past date 3500 is billable; date 3501 lies a week ahead.
            var billable = Assert.Single(_host.Call(new GetBillableCourses { Session = session }).BillableCourses);
            _host.Call(new SubmitBillingRequest { Session = session, CourseId = course, BilledCourseDates = billable.BillableDates, InternalNote = "Alles gut" });

            Assert.Equal(3500, Assert.Single(billable.BillableDates).Id);
            // Submitting the request queues exactly one mail from the billing-request template
            // with data context 3500.
            using (var db = _host.Open())
                Assert.Equal(1, db.Scalar<int>("select count(*) from ITEM_JOBS_MAIL where TemplateName = 'lecturer_billing_request.tmpl' and DataContextId = 3500"));
        }

        [Fact]
        public void Job37_StaffFindsACourseByNumber()
        {
            Seed(3700);
            var staff = BookingJobHost.Session(new GlobalId(BookingJobHost.Vendor, GlobalId.StafferType, "1"), UserAccountRole.Branch);

            // The lower-case search string still finds KNR 'K3710', the second seeded course, and
            // nothing else.
            var found = _host.Call(new SearchCourses { Session = staff, SearchString = "k3710" });

            Assert.Equal("3710", Assert.Single(found.Content).CourseId);
        }

        [Fact]
        public void Job15_CourseExportCarriesTheOrganizers()
        {
            Seed(1500);
            // The WEB rows release both courses with freigabe 'J', so the export includes them.
            using (var db = _host.Open())
                db.ExecuteSql("insert into WEB (web_id, sid, freigabe) values (1500, 1500, 'J'), (1510, 1510, 'J')");

            var export = _host.Call(new FullExport { ExportCourses = true, ExportOrganizations = true });

            // The organizer's local id 1502 is the company address id + 2 written in Seed.
            var organizer = Assert.Single(export.Organizations, o => o.Id.LocalId == "1502" && o.LastName == "Kulturverein").Id;
            Assert.Equal(organizer.ToString(), export.CourseDetails.Single(c => c.CourseId == "1500").OrganizerId.ToString());
            // Course 1510 was seeded with organizer 0 and therefore exports an empty organizer id.
            Assert.True(export.CourseDetails.Single(c => c.CourseId == "1510").OrganizerId.IsEmpty());
        }
    }
}
