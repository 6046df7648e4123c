using System;
using System.Collections.Generic;
using System.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>
    /// Course requests, the staff portal and the organization portal (jobs 36, 37, 39) on a running LISSY service: the
    /// Privoria plug-in leaves course requests and organized courses unimplemented.
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class BookingLissyTests : IClassFixture<LissyJobHost>
    {
        private readonly LissyJobHost _host;

        public BookingLissyTests(LissyJobHost host)
        {
            _host = host;
        }

        private static Person Contact(string firstName, string lastName, string mail) => new Person
        {
            FirstName = firstName, LastName = lastName, PostalCode = "12345", City = "Musterstadt",
            ContactInformation = new List<ContactEntry> { new ContactEntry { Type = ContactEntryType.email, Value = mail, SortIndex = 1 } },
            DbChangeAction = DbChangeAction.insert,
        };

        private int Scalar(string sql, object args = null)
        {
            using (var db = _host.Open())
                return db.Scalar<int>(sql, args);
        }

        [Fact]
        public void Job36_CourseRequestOfACompanyCreatesTheCourseAndMailsTheContact()
        {
            var response = _host.Call(new CourseRequest
            {
                RequestedCourse = new RequestedCourse { Title = "Excel für Fortgeschrittene", Summary = "Pivot-Tabellen", LecturerQualificationIds = new List<GlobalId> { new GlobalId(BookingJobHost.Vendor, "Q", "1") } },
                Company = new Person { LastName = "Muster GmbH", PostalCode = "12345", City = "Musterstadt", DbChangeAction = DbChangeAction.insert },
                ContactPerson = Contact("Carla", "Chef", "carla@muster.example"),
                UrlTemplatePublic = "https://web.example/anfrage/{requestId}",
                UrlTemplatePrivate = "https://web.example/anfrage/{requestId}/{lecturerId}/{token}",
            });

            Assert.False(string.IsNullOrEmpty(response.RequestId));
            Assert.Equal(1, Scalar("select count(*) from KURS where KURS_ID = @id and TITEL1 = 'Excel für Fortgeschrittene'", new { id = response.Course.CourseId }));
            Assert.Equal(1, Scalar("select count(*) from ITEM_JOBS_MAIL where TemplateName = 'course_request_confirmation.tmpl'"));
            Assert.Contains("https://web.example/anfrage/" + response.RequestId, _host.Smtp.Mail("carla@muster.example", "Ihre Kursanfrage: Excel für Fortgeschrittene").TextBody);
        }

        [Fact]
        public void Job37_StaffCreatesAPersonAndFindsIt()
        {
            var staff = BookingJobHost.Session(new GlobalId(BookingJobHost.Vendor, GlobalId.StafferType, "1"), UserAccountRole.Branch);

            var created = _host.Call(new CreatePerson { Session = staff, Person = Contact("Doris", "Dorfmann", "doris@example.org") }).Person;
            var found = _host.Call(new SearchPersons { Session = staff, LastName = "Dorfmann", FirstName = "Doris", PostalCode = "12345" });

            Assert.Equal(created.Id.LocalId, Assert.Single(found.Content).Id.LocalId);
        }

        [Fact]
        public void Job39_OrganizerCreatesACourseAndListsItsCourses()
        {
            using (var db = _host.Open())
                db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, NAME) values (3901, 'Kulturverein')");
            var organizer = new GlobalId(BookingJobHost.Vendor, GlobalId.OrganizationType, "3901");
            var session = BookingJobHost.Session(organizer, UserAccountRole.Organization);

            var account = _host.Call(new GetOrganizationAccount { Session = session, OrganizationAccountId = organizer }).OrganizationAccount;
            var created = _host.Call(new CreateOrganizedCourse
            {
                Session = session, OrganizationId = organizer,
                Course = new CourseDetails { Title = "Lesung im Park", StartDate = new DateTime(2030, 7, 1), EndDate = new DateTime(2030, 7, 1), MaxAttend = 40, DbChangeAction = DbChangeAction.insert },
            });
            var courses = _host.Call(new GetOrganizedCourses { Session = session, OrganizationId = organizer }).Courses;

            Assert.Equal("Kulturverein", account.GetUserAccountPerson().LastName);
            Assert.Equal("Lesung im Park", Assert.Single(courses).Title);
        }
    }
}
