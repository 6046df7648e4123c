/*
 * Runs request handlers against a database with its own schema (KURS, TERMINE, ADRESSEN), seeding
 * rows directly with SQL and checking both the responses and the rows the handlers write.
 * SeedLecturer builds a course with one two-hour date and a main lecturer, all under the same id.
 * The tests pick distinct ids (1611 to 1613) because they share one host. Error cases go through
 * Send, which hands back the status or response instead of throwing, and each is checked next to
 * the successful call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>
    /// Shared by all tests of the class as a fixture; the promotional-use strategy is its only
    /// configuration change.
    /// </summary>
    public sealed class RequestHandlerLissyHost : RequestHandlerHost
    {
        // LISSY's person mapping takes no PromotionalUseStrategy.Ignore (the settings' default).
        public RequestHandlerLissyHost() : base(TestDatabases.CreateLissy(), s => s.UserAccountOptions = new UserAccountOptions { PromotionalUseStrategy = PromotionalUseStrategy.None }) { }
    }

    /// <summary>The requests of <see cref="RequestHandlerTests"/> whose repositories LISSY implements its own way, on a running LISSY service.</summary>
    [Collection(ServiceHostTests.Collection)]
    public class RequestHandlerLissyTests : IClassFixture<RequestHandlerLissyHost>
    {
        private readonly RequestHandlerLissyHost _host;

        public RequestHandlerLissyTests(RequestHandlerLissyHost host)
        {
            _host = host;
        }

        /// <summary>A lecturer (ADRESSEN with its mail) assigned to a course with a past date.</summary>
        private void SeedLecturer(int id, DateTime day)
        {
            using (var db = _host.Open())
            {
                // Gives the course KNR '261-' + id and a start at midnight of day, with room for
                // 10 and nobody enrolled yet.
                db.ExecuteSql("insert into KURS (KURS_ID, KNR, TITEL1, STATUS, TN_MAX, TN_IST, TN_WL, BEGINN_D) values (@id, @knr, 'Töpfern', 'geplant', 10, 0, 0, @day)", new { id, knr = "261-" + id, day = day.Date });
                // One two-hour date with no pause; its id equals the course id, so the billing
                // test can name it 1611.
                db.ExecuteSql("insert into TERMINE (ID, SID, [START], [END], PAUSE) values (@id, @id, @day, @end, 0)", new { id, day, end = day.AddHours(2) });
                db.ExecuteSql("insert into DOZENTEN_DATA (DOZENT_ID) values (@id)", new { id });
                // The lecturer's mail doz{id}@example.org is the one the lecturer session in
                // SaveLecturerImage is built with.
                db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, DOZENT_ID, VORNAME, NAME, EMAIL) values (@id, @id, 'Lena', 'Lehrer', @mail)", new { id, mail = $"doz{id}@example.org" });
                db.ExecuteSql("insert into DOZENT2KURS (DOZENT2KURS_ID, KURS_ID, DOZENT_ID, STATUS, HAUPT) values (@id, @id, @id, 'Zugeordnet', 'J')", new { id });
            }
        }

        [Fact]
        public void VerifyMail_VerifiesTheRegisteredLoginByItsKey()
        {
            // Register returns the verification key, read back with the given SQL.
            var key = _host.Register("vera@example.org", "select secret from WEB_LOGINS where USERNAME = @mail");

            // A wrong key is answered with Unauthorized before the correct key is sent.
            var (_, wrong) = _host.Send(new VerifyMail { UserName = "vera@example.org", VerificationKey = "falsch" });
            _host.Call(new VerifyMail { UserName = "vera@example.org", VerificationKey = key });

            Assert.Equal("Unauthorized", wrong.ResponseStatus.ErrorCode);
            // Verifying sets VerifiedMail and clears the stored secret.
            Assert.Equal(1, _host.Count("select count(*) from WEB_LOGINS where USERNAME = 'vera@example.org' and VerifiedMail = 1 and secret is null"));
            Assert.Equal(1, _host.Count("select count(*) from ITEM_JOBS_MAIL where TemplateName = 'verify_mail_confirmation.tmpl'"));
        }

        /// <summary>
        /// The billing request as SubmitBillingRequest saves it, written by the test with the date whose end the lecturer
        /// corrected: billing writes the correction to the course.
        /// </summary>
        [Fact]
        public void ConfirmPartialBillingRequest_BillsTheCourseDateAndAnswersTheLecturer()
        {
            // Seven days ago at 18:00, so the seeded date ends at 20:00.
            var day = DateTime.Today.AddDays(-7).AddHours(18);
            SeedLecturer(1611, day);
            // The lecturer shortens date 1611 to 1.5 hours, ending at 19:30; the Modified state
            // with an update action marks it as a change to write back.
            var billed = new BillableCourse
            {
                CourseId = BookingJobHost.Course(1611), LecturerId = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, "1611"), LecturerAssignmentId = 1611,
                CourseBillingMode = CourseBillingMode.Partial,
                BillableDates = new List<BillableCourseDate> { new BillableCourseDate { Id = 1611, StartDate = day, EndDate = day.AddHours(1.5), LessonUnits = 2, BillingState = BillingState.Modified, DbChangeAction = DbChangeAction.update } },
            };
            // DataContext carries the billed course as JSON, and the confirm request finds it by
            // the token.
            using (var db = _host.Open())
                db.Insert(new Confirmation { Token = "abrechnung-1611", DataContextType = ConfirmationContextType.BillableCourse, DataContextId = "1611", DataContext = billed.ToJson(),
                    CreatedAt = DateTime.Now, ExpiresAt = DateTime.Now.AddMonths(18), State = ConfirmationState.Pending });

            var (_, unknown) = _host.Send(new ConfirmPartialBillingRequest { Token = "unbekannt" });
            _host.Call(new ConfirmPartialBillingRequest { Token = "abrechnung-1611" });

            Assert.Equal("NotFoundException", unknown.ResponseStatus.ErrorCode);
            using (var db = _host.Open())
            {
                Assert.Equal("Accepted", db.Scalar<string>("select STATE from ITEM_CONFIRMATIONS where TOKEN = 'abrechnung-1611'"));
                // The date's end now reads 19:30 instead of the seeded 20:00.
                Assert.Equal(day.AddHours(1.5), db.Scalar<DateTime>("select [END] from TERMINE where ID = 1611"));
                Assert.Equal(1, db.Scalar<int>("select count(*) from ITEM_JOBS_MAIL where TemplateName = 'lecturer_billing_response.tmpl' and DataContextId = 1611"));
            }
        }

        [Fact]
        public void GetOrders_ListsTheUsersOrderWithItsCourse()
        {
            var user = BookingJobHost.Person(1612);
            using (var db = _host.Open())
            {
                db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, VORNAME, NAME) values (1612, 'Anna', 'Muster')");
                // The course starts two months ahead; its WEB row releases it for registration and
                // gives it a title of its own.
                db.ExecuteSql("insert into KURS (KURS_ID, KNR, TITEL1, STATUS, TN_MAX, TN_IST, TN_WL, BEGINN_D) values (1612, '271-1', 'Spanisch A1', 'geplant', 10, 0, 0, @start)", new { start = DateTime.Today.AddMonths(2) });
                db.ExecuteSql("insert into WEB (web_id, sid, freigabe, anmeldung, titel) values (1612, 1612, 'J', 'J', 'Spanisch für Anfänger')");
            }
            var placed = _host.Call(new PlaceOrder
            {
                Session = BookingJobHost.Session(user),
                Order = new Order
                {
                    UserAccountId = user, BillToAddressId = user,
                    OrderDetails = new List<OrderDetail> { new OrderDetail { CourseId = BookingJobHost.Course(1612), RegistrationMode = RegistrationMode.Online, Attendants = new List<Attendant> { new Attendant(user) } } },
                },
            }).Order;

            var orders = _host.Call(new GetOrders { Session = BookingJobHost.Session(user), OrderIds = new List<string> { placed.OrderId } });
            // Without a session, the same request is refused with 401.
            var (status, _) = _host.Send(new GetOrders { OrderIds = new List<string> { placed.OrderId } });

            Assert.Equal(user, orders.UserAccount.Id);
            // The title comes from the WEB row, not from TITEL1 of KURS.
            Assert.Equal("Spanisch für Anfänger", Assert.Single(orders.Orders).OrderDetails.Single().Course.Title);
            Assert.Equal(401, status);
        }

        [Fact]
        public void SaveLecturerImage_StoresThePictureOfTheLecturersOwnAccount()
        {
            SeedLecturer(1613, DateTime.Today.AddHours(18));
            var request = new SaveLecturerImage
            {
                LecturerAccountId = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, "1613"),
                ImageContainer = new ImageContainer { DbChangeAction = DbChangeAction.insert, ContentType = "image/png", ImageData64 = RequestHandlerTests.Png },
            };

            // A plain person session for the same id is refused with 403, and only the lecturer
            // session built from the seeded mail succeeds.
            request.Session = BookingJobHost.Session(BookingJobHost.Person(1613));
            var (status, _) = _host.Send(request);
            request.Session = RequestHandlerHost.Lecturer(1613, "doz1613@example.org");
            var saved = _host.Call(request).ImageContainer;

            Assert.Equal(403, status);
            // The picture row's ID is the returned ImageId, stored against SID 1613 with type PIC.
            Assert.Equal(1, _host.Count("select count(*) from OBJECT where ID = @id and SID = 1613 and TYPE = 'PIC'", new { id = int.Parse(saved.ImageId) }));
        }
    }
}
