/*
 * Runs the web platform's verification, billing-confirmation, order and lecturer-image requests
 * against a running service and checks both the answers and the stored rows. RequestHandlerHost
 * extends BookingJobHost with settings that send the verification confirmation mail and bill in
 * BillingMode Both, and adds helpers for lecturer and staff sessions, registration and scalar
 * counts. All tests share one host and database through IClassFixture, so each seeds its own rows
 * under a distinct id from 1601 to 1607 to avoid collisions. SubmitBilling builds a lecturer's
 * pending billing request and returns its token, which the confirmation tests then read, list,
 * deny or confirm. Each test pairs successful Call results with Send, whose (status, response)
 * pair lets it assert refused requests by HTTP status or ResponseStatus.ErrorCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>
    /// A running service whose settings send the mail verification's confirmation and bill a lecturer's confirmed
    /// billing request (BillingMode Both).
    /// </summary>
    public class RequestHandlerHost : BookingJobHost
    {
        /// <summary>
        /// The two fixed settings are applied before the caller's configure runs, so a derived
        /// host's callback can still override either of them.
        /// </summary>
        protected RequestHandlerHost(TargetSystemConfig database, Action<Settings> configure = null) : base(database, configure: settings =>
        {
            // Makes a successful VerifyMail queue the confirmation mail that the VerifyMail test
            // counts in ITEM_JOBS_MAIL.
            settings.NotificationOptions.ShouldSendVerificationConfirmationMail = true;
            settings.LecturerAccountOptions.BillingMode = BillingMode.Both;
            configure?.Invoke(settings);
        })
        {
        }

        /// <summary>
        /// xUnit creates the class fixture through this public parameterless constructor, on a
        /// database created under the name "jobs_handlers".
        /// </summary>
        public RequestHandlerHost() : this(TestDatabases.CreatePrivoria("jobs_handlers")) { }

        /// <summary>A session of the lecturer as the web platform signs it.</summary>
        public static SessionData Lecturer(int id, string login) => new SessionData
        {
            SessionId = JwtHelper.CreateLecturerSession(new GlobalId(Vendor, GlobalId.LecturerType, id.ToString()), Vendor, DateTime.Now.AddHours(1), login, "web")
        };

        /// <summary>A session of a staff member.</summary>
        public static SessionData Staff() => Session(new GlobalId(Vendor, GlobalId.StafferType, "1"), UserAccountRole.Branch);

        /// <summary>A registration with a verification link: the login and its key as the verify mail carries it.</summary>
        public string Register(string mail, string keySql)
        {
            // The fixed password is the one the VerifyMail test later uses to log in, both before
            // and after verification.
            Call(new RegisterUserAccount { Email = mail, Password = "Sommer2030", FirstName = "Berta", LastName = "Beispiel", BaseLink = "https://web.example/verify" });
            // The caller supplies the query that reads the key, and the registered mail is bound
            // to its @mail parameter.
            using (var db = Open())
                return db.Scalar<string>(keySql, new { mail });
        }

        /// <summary>
        /// Runs any scalar count query; args may stay null when the SQL has no parameters.
        /// </summary>
        public int Count(string sql, object args = null)
        {
            using (var db = Open())
                return db.Scalar<int>(sql, args);
        }
    }

    /// <summary>
    /// The requests that no service answered (VerifyMail, the billing confirmations, GetOrders, SaveLecturerImage) as the
    /// web platform calls them, on a running Privoria service.
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class RequestHandlerTests : IClassFixture<RequestHandlerHost>
    {
        /// <summary>
        /// Holds the shared fixture, so rows written by one test stay visible to every other test
        /// in the class.
        /// </summary>
        private readonly RequestHandlerHost _host;

        /// <summary>
        /// xUnit injects the single RequestHandlerHost instance that all tests in this class share.
        /// </summary>
        public RequestHandlerTests(RequestHandlerHost host)
        {
            _host = host;
        }

        /// <summary>A lecturer's billing request of a past course date (job 35) at 30 per unit: the lecturer's session, the course and the token of its confirmation.</summary>
        private (SessionData Lecturer, GlobalId Course, string Token) SubmitBilling(int id)
        {
            // The lecturer's login mail is also stored as a communication row, so the session's
            // login matches a mail address the database knows for that lecturer.
            var login = $"doz{id}@example.org";
            // Seven days ago at 18:00, so the course date already lies in the past when billing is
            // requested.
            var day = DateTime.Today.AddDays(-7).AddHours(18);
            using (var db = _host.Open())
            {
                db.ExecuteSql("insert into DOZENTEN (NR, NAME, VORNAME) values (@id, 'Lehrer', 'Lena')", new { id });
                db.ExecuteSql("insert into KOMMUNIKATION (ID, NR, Typ, Art, Wert) values (@id, @id, 'D', 'E', @login)", new { id, login });
                // BEGINN_DAT takes only the date part (midnight), while the course date row below
                // keeps the 18:00 start time.
                db.ExecuteSql("insert into KURSE (NR, TITEL, TEIL_MAX, BEGINN_DAT) values (@nr, 'Töpfern', 8, @day)", new { nr = "K" + id, day = day.Date });
                // HONSATZ 30 is the per-unit rate; the partial-confirmation test derives its
                // expected amount from it.
                db.ExecuteSql("insert into DOZ_KURS (ID, KURS, DOZENT, TYP, HONSATZ) values (@id, @nr, @id, 'K', 30)", new { id, nr = "K" + id });
                // The date runs two hours, from 18:00 to 20:00; at 45-minute units that is 120 /
                // 45 × 30 = 80, the amount the ConfirmPartialBillingRequest test expects.
                db.ExecuteSql("insert into KURSTAGE (ID, KNR, DATUM, ZEIT_BEG, ZEIT_ENDE) values (@id, @nr, @day, @day, @end)", new { id, nr = "K" + id, day, end = day.AddHours(2) });
            }
            var session = RequestHandlerHost.Lecturer(id, login);
            var course = BookingJobHost.Course("K" + id);
            // Assert.Single fails unless exactly one billable course comes back for this lecturer
            // and course.
            var billable = Assert.Single(_host.Call(new GetBillableCourses { Session = session, CourseId = course }).BillableCourses);
            // Submits every billable date of that course, so the request covers the whole seeded
            // date.
            _host.Call(new SubmitBillingRequest { Session = session, CourseId = course, BilledCourseDates = billable.BillableDates, InternalNote = "Alles gut" });
            // The confirmation is found by DATA_CONTEXT_ID, which holds the lecturer id as a
            // string; a distinct id per test keeps this to one row.
            using (var db = _host.Open())
                return (session, course, db.Scalar<string>("select TOKEN from ITEM_CONFIRMATIONS where DATA_CONTEXT_ID = @id", new { id = id.ToString() }));
        }

        [Fact]
        public void VerifyMail_VerifiesTheRegisteredLoginByItsKeyAndConfirmsByMail()
        {
            // The verification key is read from the item_secret column of the registered login.
            var key = _host.Register("vera@example.org", "select item_secret from WEB_WBLOGINS where login = @mail");

            // A wrong key is tried first, so the account is still unverified for the login attempt
            // that follows.
            var (_, wrong) = _host.Send(new VerifyMail { UserName = "vera@example.org", VerificationKey = "falsch" });
            // Logging in before verification must be refused, which the Unauthorized assertion
            // below checks.
            var (_, unverified) = _host.Send(new Login { UserName = "vera@example.org", Password = "Sommer2030" });
            // Call with the right key must succeed, after which the same password logs in.
            _host.Call(new VerifyMail { UserName = "vera@example.org", VerificationKey = key });

            Assert.Equal("Unauthorized", wrong.ResponseStatus.ErrorCode);
            Assert.Equal("Unauthorized", unverified.ResponseStatus.ErrorCode);
            Assert.Equal("vera@example.org", _host.Call(new Login { UserName = "vera@example.org", Password = "Sommer2030" }).UserName);
            // Exactly one confirmation mail must be queued for this address, even though
            // VerifyMail ran twice.
            Assert.Equal(1, _host.Count("select count(*) from ITEM_JOBS_MAIL where TemplateName = 'verify_mail_confirmation.tmpl' and DataContext like '%vera@example.org%'"));
        }

        [Fact]
        public void GetConfirmationsRequest_ListsTheLecturersBillingConfirmationsToHimAndToStaff()
        {
            // Id 1601 is used only here, so both listings below must contain exactly this one
            // confirmation.
            var (lecturer, course, token) = SubmitBilling(1601);

            // The lecturer sees his own request when filtering by the Pending state.
            var own = _host.Call(new GetConfirmationsRequest { Session = lecturer, ConfirmationStates = new List<ConfirmationState> { ConfirmationState.Pending } });
            // Staff find the same request by filtering on its course instead.
            var byCourse = _host.Call(new GetConfirmationsRequest { Session = RequestHandlerHost.Staff(), CourseIds = new List<GlobalId> { course } });
            // A plain person session with the same local id is neither lecturer nor staff and must
            // be refused with 403.
            var (status, _) = _host.Send(new GetConfirmationsRequest { Session = BookingJobHost.Session(BookingJobHost.Person(1601)) });

            Assert.Equal(token, Assert.Single(own.Content).Token);
            Assert.Equal(token, Assert.Single(byCourse.Content).Token);
            Assert.Equal(403, status);
        }

        [Fact]
        public void GetConfirmation_ReadsTheBillingRequestOfTheTokenWithItsCourse()
        {
            var (_, _, token) = SubmitBilling(1602);

            // Staff read the confirmation by token; DataContextType tells the service to treat the
            // data as a billable course.
            var confirmation = _host.Call(new GetConfirmation { Session = RequestHandlerHost.Staff(), Token = token, DataContextType = ConfirmationContextType.BillableCourse }).Confirmation;
            // A token that matches no confirmation must answer with NotFoundException.
            var (_, unknown) = _host.Send(new GetConfirmation { Session = RequestHandlerHost.Staff(), Token = "unbekannt", DataContextType = ConfirmationContextType.BillableCourse });

            Assert.Equal(ConfirmationState.Pending, confirmation.State);
            // DataContext carries the billing request as JSON and is deserialized back into a
            // BillableCourse to check the course title.
            Assert.Equal("Töpfern", confirmation.DataContext.FromJson<BillableCourse>().Course.Title);
            Assert.Equal("NotFoundException", unknown.ResponseStatus.ErrorCode);
        }

        [Fact]
        public void UpdateConfirmationState_StaffDeniesTheBillingRequestWithANote()
        {
            var (lecturer, _, token) = SubmitBilling(1603);

            // A lecturer may not change the state of his own request, so this attempt must return
            // 403.
            var (status, _) = _host.Send(new UpdateConfirmationState { Session = lecturer, Token = token, ConfirmationState = ConfirmationState.Accepted });
            var (_, unknown) = _host.Send(new UpdateConfirmationState { Session = RequestHandlerHost.Staff(), Token = "unbekannt", ConfirmationState = ConfirmationState.Denied });
            // Staff deny with a note; the lecturer then reads it back below, so the denial and its
            // note are both stored.
            _host.Call(new UpdateConfirmationState { Session = RequestHandlerHost.Staff(), Token = token, ConfirmationState = ConfirmationState.Denied, Note = "Termin fehlt" });

            var confirmation = _host.Call(new GetConfirmation { Session = lecturer, Token = token, DataContextType = ConfirmationContextType.BillableCourse }).Confirmation;
            Assert.Equal(403, status);
            Assert.Equal("NotFoundException", unknown.ResponseStatus.ErrorCode);
            Assert.Equal(ConfirmationState.Denied, confirmation.State);
            Assert.Equal("Termin fehlt", confirmation.Note);
        }

        [Fact]
        public void ConfirmPartialBillingRequest_BillsTheCourseDateAndAnswersTheLecturer()
        {
            var (_, _, token) = SubmitBilling(1604);

            // This request carries no session; the token alone identifies the confirmation, and an
            // unknown one yields NotFoundException.
            var (_, unknown) = _host.Send(new ConfirmPartialBillingRequest { Token = "unbekannt" });
            _host.Call(new ConfirmPartialBillingRequest { Token = token });

            Assert.Equal("NotFoundException", unknown.ResponseStatus.ErrorCode);
            using (var db = _host.Open())
            {
                // Confirming moves the stored state from Pending to Accepted.
                Assert.Equal("Accepted", db.Scalar<string>("select STATE from ITEM_CONFIRMATIONS where TOKEN = @token", new { token }));
                // Two hours in units of 45 minutes at 30.
                Assert.Equal(80.0, db.Scalar<double>("select BETRAG from ZAHL_AUS where ZAHLNR = 1604"), 2);
                // The answer mail to the lecturer is queued under the lecturer's id, as is the
                // payment row ZAHLNR 1604 checked above.
                Assert.Equal(1, db.Scalar<int>("select count(*) from ITEM_JOBS_MAIL where TemplateName = 'lecturer_billing_response.tmpl' and DataContextId = 1604"));
            }
        }

        [Fact]
        public void GetOrders_ListsTheUsersOrdersWithTheirCourses()
        {
            var user = BookingJobHost.Person(1605);
            using (var db = _host.Open())
            {
                // The buyer's participant row must exist before PlaceOrder can book under that
                // person.
                db.ExecuteSql("insert into TEILNEHM (NR, NAME, VORNAME) values (1605, 'Muster', 'Anna')");
                // Both courses start two months ahead with all 10 places free, so each online
                // registration can be booked.
                db.ExecuteSql("insert into KURSE (NR, TITEL, TEIL_MAX, TEIL_AKT, BEGINN_DAT) values ('K1605', 'Spanisch A1', 10, 0, @start), ('K1606', 'Yoga', 10, 0, @start)", new { start = DateTime.Today.AddMonths(2) });
            }
            // One order per course, each with a fresh Guid as its OrderId; the ids the service
            // returns are collected for GetOrders.
            var orderIds = new[] { "K1605", "K1606" }.Select(course => _host.Call(new PlaceOrder
            {
                Session = BookingJobHost.Session(user),
                Order = new Order
                {
                    OrderId = Guid.NewGuid().ToString(), UserAccountId = user, BillToAddressId = user,
                    PaymentDetails = new PaymentDetails { PaymentMethod = PaymentMethod.banktransfer },
                    OrderDetails = new List<OrderDetail> { new OrderDetail { CourseId = BookingJobHost.Course(course), RegistrationMode = RegistrationMode.Online, Attendants = new List<Attendant> { new Attendant(user) } } },
                },
            }).Order.OrderId).ToList();

            var orders = _host.Call(new GetOrders { Session = BookingJobHost.Session(user), OrderIds = orderIds });
            // Without a session the same lookup must be refused with 401.
            var (status, _) = _host.Send(new GetOrders { OrderIds = orderIds });

            Assert.Equal(user, orders.UserAccount.Id);
            // Titles are sorted before comparing because the test does not rely on the order in
            // which orders come back.
            Assert.Equal(new[] { "Spanisch A1", "Yoga" }, orders.Orders.Select(o => o.OrderDetails.Single().Course.Title).OrderBy(x => x));
            Assert.Equal(401, status);
        }

        [Fact]
        public void SaveLecturerImage_StoresThePictureOfTheLecturersOwnAccount()
        {
            // The lecturer row must exist before an image can be stored for the account.
            using (var db = _host.Open())
                db.ExecuteSql("insert into DOZENTEN (NR, NAME, VORNAME) values (1607, 'Lehrer', 'Lena')");
            var request = new SaveLecturerImage
            {
                LecturerAccountId = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, "1607"),
                ImageContainer = new ImageContainer { DbChangeAction = DbChangeAction.insert, ContentType = "image/png", ImageData64 = Png, Title = "Portrait" },
            };

            // The same request object is sent twice, changing only its session: first a plain
            // person session with the lecturer's id, which must get 403.
            request.Session = BookingJobHost.Session(BookingJobHost.Person(1607));
            var (status, _) = _host.Send(request);
            // Then the lecturer's own session for id 1607, which is allowed to save the image.
            request.Session = RequestHandlerHost.Lecturer(1607, "doz1607@example.org");
            var saved = _host.Call(request).ImageContainer;

            Assert.Equal(403, status);
            // The action comes back as inserted, after the insert action was sent.
            Assert.Equal(DbChangeAction.inserted, saved.DbChangeAction);
            // The picture is stored in FOTO under type D with the lecturer's number, the title as
            // UNTERTITEL1 and non-null image data.
            Assert.Equal(1, _host.Count("select count(*) from FOTO where TYP = 'D' and NR = 1607 and UNTERTITEL1 = 'Portrait' and GRAFIK is not null"));
        }

        /// <summary>A 4 x 3 pixel PNG.</summary>
        internal const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAADCAIAAAA7ljmRAAAAEElEQVR4nGP4z8AARww4OQD1MQv1NXv7ggAAAABJRU5ErkJggg==";
    }
}
