/*
 * Runs two jobs against a database that assigns keys itself. The first covers newsletter sign-ups
 * that wait for a double opt-in, and the second covers lecturer assignments numbered per course.
 * The nested host turns on the double opt-in and its confirmation link, and all tests of the class
 * share that host and its rows.
 */
using System.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>Privoria jobs on a running service that rest on the stand-in database's Oracle behaviour (keys, sequences).</summary>
    [Collection(ServiceHostTests.Collection)]
    public class PrivoriaStandInTests : IClassFixture<PrivoriaStandInTests.StandInHost>
    {
        private readonly StandInHost _host;

        public PrivoriaStandInTests(StandInHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Created once for the class; it enables the newsletter double opt-in and gives it a
        /// confirmation URL, which Job42 relies on.
        /// </summary>
        public sealed class StandInHost : BookingJobHost
        {
            public StandInHost() : base(TestDatabases.CreatePrivoria("jobs_standin"), configure: s =>
            {
                s.NotificationOptions.EnableNewsletterDOI = true;
                s.ActionUrls = new ActionUrls { DoubleOptInUrl = "https://www.example.org/newsletter" };
            }) { }
        }

        /// <summary>Job 42: each sign-up gets its own confirmation (ITEM_CONFIRMATIONS keyed as the Oracle trigger keys it); the confirmed one becomes a contact.</summary>
        [Fact]
        public void Job42_TwoNewsletterSignUpsAreConfirmedOneByOne()
        {
            _host.Call(new SubscribeNewsletter { Email = "lena@example.org", FirstName = "Lena", LastName = "Berger" });
            _host.Call(new SubscribeNewsletter { Email = "tom@example.org", FirstName = "Tom", LastName = "Kraus" });
            using (var db = _host.Open())
            {
                // Ordered by the database-given key; the assertion below expects that order to
                // match the order of the two sign-ups.
                var confirmations = db.Select<Confirmation>().OrderBy(x => x.Id).ToList();
                Assert.Equal(new[] { "lena@example.org", "tom@example.org" }, confirmations.Select(x => x.DataContextId));
                // The key must come from the insert itself, since the request never supplies one.
                Assert.True(confirmations[0].Id > 0);
                // Each confirmation has exactly one DOI mail, whose DataContextId is that
                // confirmation's Id.
                Assert.Equal(confirmations.Select(x => x.Id), db.Select<SendEmail>(x => x.TemplateName == "newsletter_doi.tmpl").Select(x => x.DataContextId).OrderBy(x => x));

                // Only the second sign-up is confirmed, through its own token.
                _host.Call(new ConfirmNewsletterDOI { Token = confirmations[1].Token });

                Assert.Equal(ConfirmationState.Accepted, db.SingleById<Confirmation>(confirmations[1].Id).State);
                // The confirmed address becomes a contact with newsletter permission 'J', while
                // the unconfirmed one gets no person row at all.
                Assert.Equal(1, db.Scalar<int>("select count(*) from ADR_PERS where Email = 'tom@example.org' and Newsl_Erlaubt = 'J'"));
                Assert.Equal(0, db.Scalar<int>("select count(*) from ADR_PERS where Email = 'lena@example.org'"));
            }
        }

        /// <summary>Job 37: staff assign two lecturers to a course; each assignment takes its key from SEQ_GEN_DOZ_KURS.</summary>
        [Fact]
        public void Job37_StaffAssignLecturersToACourse()
        {
            using (var db = _host.Open())
                db.ExecuteSql("insert into KURSE (NR, TITEL, TEIL_AKT) values ('K3701', 'Yoga am Morgen', 0); " +
                              "insert into DOZENTEN (NR, NAME, VORNAME) values (3701, 'Lehrer', 'Lena'); insert into DOZENTEN (NR, NAME, VORNAME) values (3702, 'Kraus', 'Tom')");
            var staff = BookingJobHost.Session(BookingJobHost.Person(1), UserAccountRole.Branch);
            // Lecturer 3701 is assigned twice; the check below expects the repeat to add no second
            // row.
            foreach (var lecturer in new[] { "3701", "3702", "3701" })
                _host.Call(new AssignLecturerToCourse { Session = staff, CourseId = BookingJobHost.Course("K3701"), LecturerId = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, lecturer) });

            using (var db = _host.Open())
            {
                // LFDNR counts up per course from 1, so the two distinct lecturers get 1 and 2,
                // concatenated in SQL as "3701 1" and "3702 2".
                Assert.Equal(new[] { "3701 1", "3702 2" }, db.SqlList<string>("select DOZENT || ' ' || LFDNR from DOZ_KURS where KURS = 'K3701' order by LFDNR"));
                // Only 3702's assignment gets a print date, which makes it the single contract
                // listed below.
                db.ExecuteSql("update DOZ_KURS set DRUCKDAT = CURRENT_DATE where KURS = 'K3701' and DOZENT = 3702");
            }

            // The printed contract is listed with its lecturer (the service's lecturer repository, wired into a private setter).
            var contracts = _host.Call(new GetCourseLecturerContracts { Session = staff });
            Assert.Equal("3702", Assert.Single(contracts.Contracts).LecturerId.LocalId);
            Assert.Equal("3702", Assert.Single(contracts.LecturerData).Id.LocalId);
        }
    }
}
