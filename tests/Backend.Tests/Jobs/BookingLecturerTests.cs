/*
 * Runs the lecturer portal jobs end to end against a live service through the shared job host
 * fixture. Seed writes a lecturer with a login, one course taught by that lecturer with a single
 * date a week in the past, and one booked participant, all keyed by the test's id. It then builds
 * a lecturer session token that is valid for one hour. Each test calls the portal requests with
 * that session and checks the returned account, courses, attendance sheet or billing data. The
 * billing test also checks the queued mail job and the mail that was sent.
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
    /// <summary>The lecturer portal jobs (33-35) as the web platform calls them, on a running Privoria service.</summary>
    [Collection(ServiceHostTests.Collection)]
    public class BookingLecturerTests : IClassFixture<PrivoriaJobHost>
    {
        private readonly PrivoriaJobHost _host;

        public BookingLecturerTests(PrivoriaJobHost host)
        {
            _host = host;
        }

        /// <summary>A lecturer with a web login, teaching a course with one date and one participant.</summary>
        private (GlobalId Lecturer, GlobalId Course, SessionData Session) Seed(int id)
        {
            // The login name contains the id, so every seeded lecturer has a distinct login and
            // mail recipient.
            var login = $"doz{id}@example.org";
            using (var db = _host.Open())
            {
                db.ExecuteSql("insert into DOZENTEN (NR, NAME, VORNAME) values (@id, 'Lehrer', 'Lena')", new { id });
                // Stores the login as the lecturer's communication entry. The billing mail later
                // goes to this value.
                db.ExecuteSql("insert into KOMMUNIKATION (ID, NR, Typ, Art, Wert) values (@id, @id, 'D', 'E', @login)", new { id, login });
                // The internal login is marked verified and linked to the lecturer through
                // lecturer_id.
                db.ExecuteSql("insert into ITEM_LOGINS_INTERNAL (id, login, lecturer_id, verified) values (@id, @login, @id, 1)", new { id, login });
                // The course number is the id prefixed with K. The course began seven days ago, so
                // its date lies in the past.
                db.ExecuteSql("insert into KURSE (NR, TITEL, TEIL_MAX, BEGINN_DAT) values (@nr, 'Töpfern', 8, @start)", new { nr = "K" + id, start = DateTime.Today.AddDays(-7) });
                db.ExecuteSql("insert into DOZ_KURS (ID, KURS, DOZENT, TYP) values (@id, @nr, @id, 'K')", new { id, nr = "K" + id });
                // The single date runs from 18:00 to 20:00 seven days ago, which is 120 minutes.
                // The billing test expects exactly that lesson time.
                db.ExecuteSql("insert into KURSTAGE (ID, KNR, DATUM, ZEIT_BEG, ZEIT_ENDE) values (@id, @nr, @day, @day, @end)", new { id, nr = "K" + id, day = DateTime.Today.AddDays(-7).AddHours(18), end = DateTime.Today.AddDays(-7).AddHours(20) });
                db.ExecuteSql("insert into TEILNEHM (NR, NAME, VORNAME) values (@id, 'Muster', 'Anna')", new { id });
                // Books the participant on the course, which makes them appear in the attendance
                // sheet.
                db.ExecuteSql("insert into BELEGUNG (ID, KNR, TNR, STATUS_1) values (@id, @nr, @id, 'A')", new { id, nr = "K" + id });
            }
            var lecturer = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, id.ToString());
            // The session token carries the lecturer id and login and expires one hour from now.
            // The requests below are authorised by it.
            var session = new SessionData { SessionId = JwtHelper.CreateLecturerSession(lecturer, BookingJobHost.Vendor, DateTime.Now.AddHours(1), login, "web") };
            return (lecturer, BookingJobHost.Course("K" + id), session);
        }

        [Fact]
        public void Job33_LecturerSeesAccountAndLecturedCourses()
        {
            var (lecturer, course, session) = Seed(3301);

            var account = _host.Call(new GetLecturerAccount { Session = session, LecturerAccountId = lecturer }).LecturerAccount;
            var courses = _host.Call(new GetLecturedCourses { Session = session }).Courses;

            Assert.Equal("Lehrer", account.GetUserAccountPerson().LastName);
            // Only the seeded course is taught by this lecturer, so exactly one course is listed.
            Assert.Equal("K3301", Assert.Single(courses).CourseId);
        }

        [Fact]
        public void Job34_AttendanceOfACourseDateIsSavedAndListed()
        {
            var (_, course, session) = Seed(3401);

            // The date id and the attendee key are both the seed id, because Seed uses the id for
            // the course date and the participant.
            _host.Call(new SaveCourseAttendance
            {
                Session = session,
                CourseDateAttendances = new CourseDateAttendances
                {
                    CourseId = course, CourseDateId = 3401,
                    AttendanceDetails = new Dictionary<int, Attendance> { [3401] = new Attendance { AttendanceType = AttendanceType.Present } }
                }
            });
            var sheet = _host.Call(new GetCourseAttendances { Session = session, CourseId = course });

            Assert.Equal(3401, Assert.Single(sheet.CourseDates).Id);
            Assert.Equal("Anna", Assert.Single(sheet.Attendees).FirstName);
            // Attendances are keyed first by course date id and then by participant id. Both are
            // the seed id.
            Assert.Equal(AttendanceType.Present, sheet.Attendances[3401].AttendanceDetails[3401].AttendanceType);
        }
    
        [Fact]
        public void Job35_PastCourseDatesAreBilledByRequest()
        {
            var (_, course, session) = Seed(3501);

            // The course date lies in the past, so the course is billable and returned once.
            var billable = Assert.Single(_host.Call(new GetBillableCourses { Session = session }).BillableCourses);
            // Submits exactly the dates the service reported as billable, together with a note.
            _host.Call(new SubmitBillingRequest { Session = session, CourseId = course, BilledCourseDates = billable.BillableDates, InternalNote = "Alles gut" });

            Assert.Equal(3501, Assert.Single(billable.BillableDates).Id);
            // 18:00 to 20:00 gives 120 minutes.
            Assert.Equal(120, billable.BillableDates[0].LessonTime);
            // The billing request queues one mail job with the billing template, keyed by the seed
            // id.
            using (var db = _host.Open())
                Assert.Equal(1, db.Scalar<int>("select count(*) from ITEM_JOBS_MAIL where TemplateName = 'lecturer_billing_request.tmpl' and DataContextId = 3501"));
            // The note written in the request appears in the mail to the lecturer's stored login.
            Assert.Contains("Alles gut", _host.Smtp.Mail("doz3501@example.org", "Ihre Abrechnung zu Kurs K3501").TextBody);
        }

        /// <summary>An admin names the lecturer (LecturerAccountId, a GlobalId? in the request).</summary>
        [Fact]
        public void Job35_AdminListsALecturersBillableCourses()
        {
            var (lecturer, course, _) = Seed(3502);
            // An admin session belongs to person 1 rather than to the lecturer. The lecturer is
            // therefore named explicitly in the request.
            var admin = BookingJobHost.Session(BookingJobHost.Person(1), UserAccountRole.Admin);

            // The admin sees the seeded lecturer's single billable course.
            Assert.Equal(course, Assert.Single(_host.Call(new GetBillableCourses { Session = admin, LecturerAccountId = lecturer }).BillableCourses).CourseId);
        }
    }
}
