/*
 * Runs staff-side booking jobs against a running service through the class fixture. Each test
 * seeds rows with raw SQL on a connection from the host, sends one or more service requests
 * through the host, and checks the outcome with SQL scalars or the mail the host captured.
 * Sessions, person ids and course ids come from the static helpers of BookingJobHost, so the
 * expected local numbers depend on its id scheme. Row ids are kept apart per test (the 37xx and
 * 38xx ranges and 4001) because xUnit gives the whole class one fixture instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>Course edits by staff, cooperation courses and document exchange (jobs 37, 38, 40) on a running Privoria service.</summary>
    [Collection(ServiceHostTests.Collection)]
    public class BookingStaffTests : IClassFixture<PrivoriaJobHost>
    {
        /// <summary>
        /// One fixture instance serves every test of the class, so rows seeded by one test stay
        /// visible to the others.
        /// </summary>
        private readonly PrivoriaJobHost _host;

        public BookingStaffTests(PrivoriaJobHost host)
        {
            _host = host;
        }

        private static Person Contact(string firstName, string lastName, string mail) => new Person
        {
            FirstName = firstName, LastName = lastName, PostalCode = "12345", City = "Musterstadt",
            ContactInformation = new List<ContactEntry> { new ContactEntry { Type = ContactEntryType.email, Value = mail, SortIndex = 1 } },
            DbChangeAction = DbChangeAction.insert,
        };

        /// <summary>
        /// Opens a fresh connection for each query and returns the first column of the first row as
        /// an int. The connection is closed before the caller asserts on the value.
        /// </summary>
        private int Scalar(string sql, object args = null)
        {
            using (var db = _host.Open())
                return db.Scalar<int>(sql, args);
        }

        [Fact]
        public void Job37_StaffDeletesTheFirstAndLastDatesAndTheCourseSpansTheRemainingOne()
        {
            using (var db = _host.Open())
            {
                // The course row starts with the span of all three dates and DAUER '3'. The test
                // checks that the service rewrites these values from the single date that is left.
                db.ExecuteSql("insert into KURSE (NR, TITEL, TEIL_MAX, TEIL_AKT, BEGINN_DAT, ENDE_DAT, DAUER) values ('K3703', 'Töpfern', 8, 0, '2030-03-04', '2030-03-18', '3')");
                // Each date id is 3700 plus the day. For example, day 4 gives 3704, from 18:00 to
                // 20:00 on 4 March 2030. Date below must build the same ids so that the update
                // finds these rows.
                foreach (var day in new[] { 4, 11, 18 })
                    db.ExecuteSql("insert into KURSTAGE (ID, KNR, DATUM, ZEIT_BEG, ZEIT_ENDE) values (@id, 'K3703', @start, @start, @end)", new { id = 3700 + day, start = new DateTime(2030, 3, day, 18, 0, 0), end = new DateTime(2030, 3, day, 20, 0, 0) });
            }
            // Rebuilds a KURSTAGE row as a CourseDate with the same id and times, tagged with the
            // change the request should apply to it.
            CourseDate Date(int day, DbChangeAction action) => new CourseDate { Id = 3700 + day, StartDate = new DateTime(2030, 3, day, 18, 0, 0), EndDate = new DateTime(2030, 3, day, 20, 0, 0), DbChangeAction = action };

            // A branch-role session of person 1 sends the edit. Days 4 and 18 are marked delete,
            // and day 11 is sent with none, so it stays as stored.
            _host.Call(new UpdateCourseDetails
            {
                Session = BookingJobHost.Session(BookingJobHost.Person(1), UserAccountRole.Branch),
                Course = new CourseDetails
                {
                    CourseId = "K3703", GlobalId = BookingJobHost.Course("K3703"), Title = "Töpfern", MaxAttend = 8,
                    Dates = new List<CourseDate> { Date(4, DbChangeAction.delete), Date(11, DbChangeAction.none), Date(18, DbChangeAction.delete) },
                },
            });

            // Start, end and DAUER follow the date that is left, not the deleted ones.
            Assert.Equal(1, Scalar("select count(*) from KURSTAGE where KNR = 'K3703'"));
            // The expected begin and end are both midnight of 11 March, and DAUER is '1'. So the
            // stored course dates carry no time of day, and DAUER counts the single remaining
            // date.
            using (var db = _host.Open())
                Assert.Equal((new DateTime(2030, 3, 11), new DateTime(2030, 3, 11), "1"), (db.Scalar<DateTime>("select BEGINN_DAT from KURSE where NR = 'K3703'"), db.Scalar<DateTime>("select ENDE_DAT from KURSE where NR = 'K3703'"), db.Scalar<string>("select DAUER from KURSE where NR = 'K3703'")));
        }

        [Fact]
        public void Job38_CooperationCourseOfAnotherVendorIsImported()
        {
            // The master course belongs to vendor 9, which is also the request's MasterVendorId
            // and its only cooperation participant.
            var master = new GlobalId("9", GlobalId.CourseType, "M3801");
            var imported = _host.Call(new ImportCooperationCourse
            {
                Course = new CourseDetails { CourseId = "M3801", GlobalId = master, Title = "Gitarre für Einsteiger", MaxAttend = 12 },
                CourseNumber = "V9-3801", Period = "2030", Visible = true, MasterVendorId = 9,
                CooperationParticipants = new List<CooperationParticipant> { new CooperationParticipant { VendorId = 9, VendorName = "VHS Nord", CourseId = master, MasterVendorId = 9, MasterCourseId = master } },
            });

            // The copy is stored under the CourseNumber V9-3801, not the master's M3801, and is
            // found with InternetAktiv 'J' after the import with Visible true.
            Assert.Equal(1, Scalar("select count(*) from KURSE where NR = 'V9-3801' and InternetAktiv = 'J'"));
            // The response's participant points at the local copy by its new number.
            Assert.Equal("V9-3801", imported.CooperationParticipant.CourseId.LocalId);
        }

        [Fact]
        public void Job38_PartnerParticipantsOfOurMasterCourseAreRegisteredAsLocalPersonsAndCancelled()
        {
            using (var db = _host.Open())
                db.ExecuteSql("insert into KURSE (NR, TITEL, TEIL_MAX, TEIL_AKT) values ('K3802', 'Töpfern', 12, 0)");
            var course = BookingJobHost.Course("K3802");
            // Publishes K3802 as a cooperation course before the partner vendor reports
            // registrations for it.
            _host.Call(new PublishCooperationCourse { Session = BookingJobHost.Session(BookingJobHost.Person(1), UserAccountRole.Branch), CourseId = course });
            CooperationRegistration Reg(int nr, string name, RegistrationLevel level) => new CooperationRegistration
            {
                PersonId = new GlobalId("8", GlobalId.PersonType, (900 + nr).ToString()), RegistrationId = new GlobalId("8", GlobalId.InternalRegistrationsType, (5000 + nr).ToString()),
                RegistrationLevel = level, FirstName = "Anna", LastName = name, Email = name + "@sued.example",
            };
            ProcessMasterCourseRegistrations Report(params CooperationRegistration[] registrations) => new ProcessMasterCourseRegistrations
            {
                CooperationParticipants = new List<CooperationParticipant> { new CooperationParticipant { VendorId = 8, VendorName = "VHS Süd", MasterVendorId = 7, MasterCourseId = course, Registrations = registrations.ToList() } },
            };

            // The first report lists both persons as Normal. The second repeats Albers unchanged
            // and turns Brandt to Cancelled, so the repeat must not book Albers a second time.
            _host.Call(Report(Reg(1, "Albers", RegistrationLevel.Normal), Reg(2, "Brandt", RegistrationLevel.Normal)));
            _host.Call(Report(Reg(1, "Albers", RegistrationLevel.Normal), Reg(2, "Brandt", RegistrationLevel.Cancelled)));

            // Joins each booking to its participant by the display mail. Each partner person must
            // end up with exactly one local booking carrying the given STATUS_1.
            const string registered = "select count(*) from BELEGUNG b join TEILNEHM t on t.NR = b.TNR where b.KNR = 'K3802' and t.EMAIL_ANZEIGE = @mail and b.STATUS_1 = @status";
            Assert.Equal(1, Scalar(registered, new { mail = "Albers@sued.example", status = "A" }));
            Assert.Equal(1, Scalar(registered, new { mail = "Brandt@sued.example", status = "S" }));
            // Two bookings, one of them cancelled, leave one counted attendee, so TEIL_AKT is 1.
            Assert.Equal(1, Scalar("select TEIL_AKT from KURSE where NR = 'K3802'"));
        }

        [Fact]
        public void Job40_DocumentUploadedForALecturerIsListedAndReadBack()
        {
            using (var db = _host.Open())
                db.ExecuteSql("insert into DOZENTEN (NR, NAME, VORNAME) values (4001, 'Lehrer', 'Lena')");
            // The lecturer id is scoped to the host's own vendor so that the document belongs to
            // the seeded DOZENTEN row 4001.
            var lecturer = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, "4001");
            var staff = BookingJobHost.Session(BookingJobHost.Person(1), UserAccountRole.Admin);
            // A few bytes shaped like a PDF, base64-encoded as Filedata expects. The read-back
            // must return exactly this string.
            var data = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("%PDF-1.4\n%%EOF\n"));

            // NotifyByMail asks for the upload notice that the last assertion finds in the
            // captured mail.
            var uploaded = _host.Call(new UploadDocument { Session = staff, Filename = "Vertrag 2030.pdf", Filedata = data, OwnerType = OwnerType.Lecturer, OwnerId = lecturer, Group = "Verträge", NotifyByMail = true }).Document;
            var listed = _host.Call(new ListDocuments { Session = staff, OwnerType = OwnerType.Lecturer, OwnerId = lecturer });
            var read = _host.Call(new GetDocuments { Session = staff, DocumentIds = new List<GlobalId> { uploaded.Id } }).Document;

            // Assert.Single also shows that lecturer 4001 holds no other document.
            Assert.Equal(uploaded.Id, Assert.Single(listed.Documents).Id);
            Assert.Equal(data, read.Data);
            Assert.Contains("Vertrag 2030.pdf", _host.Smtp.Mail(BookingJobHost.LogRecipient, "Kursleitung hat Dokument hochgeladen").TextBody);
        }
    }
}
