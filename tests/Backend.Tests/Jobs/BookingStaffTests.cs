/*
 * Runs the cooperation-course and lecturer-document operations end to end against a running
 * service host that the xUnit class fixture shares, seeding rows with raw SQL and checking
 * database rows, responses and captured mails. Because every test of the class works on the same
 * fixture database, each test uses its own course or lecturer number. The job 38 tests import a
 * partner's course and process partner registrations for a course of ours; the job 40 test uploads
 * a lecturer document, lists it and reads it back.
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
    /// <summary>Cooperation courses and document exchange (jobs 38, 40) on a running Privoria service.</summary>
    [Collection(ServiceHostTests.Collection)]
    public class BookingStaffTests : IClassFixture<PrivoriaJobHost>
    {
        /// <summary>
        /// Shared by all tests of the class, so rows written by one test stay visible to the
        /// others.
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
        /// Opens and disposes a connection per query, so each count sees what the service has
        /// committed by the time of the call.
        /// </summary>
        private int Scalar(string sql, object args = null)
        {
            using (var db = _host.Open())
                return db.Scalar<int>(sql, args);
        }

        [Fact]
        public void Job38_CooperationCourseOfAnotherVendorIsImported()
        {
            // Global id of the course in vendor 9's numbering; the import gives it the local
            // number passed as CourseNumber.
            var master = new GlobalId("9", GlobalId.CourseType, "M3801");
            var imported = _host.Call(new ImportCooperationCourse
            {
                Course = new CourseDetails { CourseId = "M3801", GlobalId = master, Title = "Gitarre für Einsteiger", MaxAttend = 12 },
                CourseNumber = "V9-3801", Period = "2030", Visible = true, MasterVendorId = 9,
                CooperationParticipants = new List<CooperationParticipant> { new CooperationParticipant { VendorId = 9, VendorName = "VHS Nord", CourseId = master, MasterVendorId = 9, MasterCourseId = master } },
            });

            // The course is stored under the supplied CourseNumber, and Visible = true shows as
            // InternetAktiv 'J'.
            Assert.Equal(1, Scalar("select count(*) from KURSE where NR = 'V9-3801' and InternetAktiv = 'J'"));
            Assert.Equal("V9-3801", imported.CooperationParticipant.CourseId.LocalId);
        }

        [Fact]
        public void Job38_PartnerParticipantsOfOurMasterCourseAreRegisteredAsLocalPersonsAndCancelled()
        {
            // K3802 starts with TEIL_AKT 0, so the final count shows how many of the reported
            // registrations the service counts.
            using (var db = _host.Open())
                db.ExecuteSql("insert into KURSE (NR, TITEL, TEIL_MAX, TEIL_AKT) values ('K3802', 'Töpfern', 12, 0)");
            var course = BookingJobHost.Course("K3802");
            // Makes K3802 a published cooperation course before any partner report refers to it as
            // master course.
            _host.Call(new PublishCooperationCourse { Session = BookingJobHost.Session(BookingJobHost.Person(1), UserAccountRole.Branch), CourseId = course });
            // Builds a partner registration with ids in vendor 8's numbering derived from nr: nr 1
            // gives person 901 and registration 5001. The mail is the last name plus a fixed
            // domain, which the asserts use to find the local participant.
            CooperationRegistration Reg(int nr, string name, RegistrationLevel level) => new CooperationRegistration
            {
                PersonId = new GlobalId("8", GlobalId.PersonType, (900 + nr).ToString()), RegistrationId = new GlobalId("8", GlobalId.InternalRegistrationsType, (5000 + nr).ToString()),
                RegistrationLevel = level, FirstName = "Anna", LastName = name, Email = name + "@sued.example",
            };
            // Wraps the registrations in a single report entry from vendor 8 for our master
            // course.
            ProcessMasterCourseRegistrations Report(params CooperationRegistration[] registrations) => new ProcessMasterCourseRegistrations
            {
                CooperationParticipants = new List<CooperationParticipant> { new CooperationParticipant { VendorId = 8, VendorName = "VHS Süd", MasterVendorId = 7, MasterCourseId = course, Registrations = registrations.ToList() } },
            };

            _host.Call(Report(Reg(1, "Albers", RegistrationLevel.Normal), Reg(2, "Brandt", RegistrationLevel.Normal)));
            // The second report repeats both registrations with Brandt now cancelled; one row per
            // mail below shows the persons are matched again, not inserted twice.
            _host.Call(Report(Reg(1, "Albers", RegistrationLevel.Normal), Reg(2, "Brandt", RegistrationLevel.Cancelled)));

            // Counts bookings of K3802 whose participant has the given display mail and booking
            // status.
            const string registered = "select count(*) from BELEGUNG b join TEILNEHM t on t.NR = b.TNR where b.KNR = 'K3802' and t.EMAIL_ANZEIGE = @mail and b.STATUS_1 = @status";
            Assert.Equal(1, Scalar(registered, new { mail = "Albers@sued.example", status = "A" }));
            Assert.Equal(1, Scalar(registered, new { mail = "Brandt@sued.example", status = "S" }));
            // Of two reported registrations one is cancelled, so TEIL_AKT counts only the
            // remaining one.
            Assert.Equal(1, Scalar("select TEIL_AKT from KURSE where NR = 'K3802'"));
        }

        [Fact]
        public void Job40_DocumentUploadedForALecturerIsListedAndReadBack()
        {
            using (var db = _host.Open())
                db.ExecuteSql("insert into DOZENTEN (NR, NAME, VORNAME) values (4001, 'Lehrer', 'Lena')");
            var lecturer = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, "4001");
            var staff = BookingJobHost.Session(BookingJobHost.Person(1), UserAccountRole.Admin);
            // The file content travels base64-encoded, and the read-back is compared with this
            // exact string.
            var data = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("%PDF-1.4\n%%EOF\n"));

            // NotifyByMail makes the service mail the log recipient about the upload; the last
            // assert finds that mail by subject and file name.
            var uploaded = _host.Call(new UploadDocument { Session = staff, Filename = "Vertrag 2030.pdf", Filedata = data, OwnerType = OwnerType.Lecturer, OwnerId = lecturer, Group = "Verträge", NotifyByMail = true }).Document;
            var listed = _host.Call(new ListDocuments { Session = staff, OwnerType = OwnerType.Lecturer, OwnerId = lecturer });
            var read = _host.Call(new GetDocuments { Session = staff, DocumentIds = new List<GlobalId> { uploaded.Id } }).Document;

            // Single fails unless lecturer 4001 has exactly one document, which holds because no
            // other test uses that number.
            Assert.Equal(uploaded.Id, Assert.Single(listed.Documents).Id);
            Assert.Equal(data, read.Data);
            Assert.Contains("Vertrag 2030.pdf", _host.Smtp.Mail(BookingJobHost.LogRecipient, "Kursleitung hat Dokument hochgeladen").TextBody);
        }
    }
}
