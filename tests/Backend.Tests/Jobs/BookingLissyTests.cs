/*
 * Exercises the booking service end to end through a shared host: each test seeds rows straight
 * into the database, sends service requests through the host, then checks the response, the stored
 * rows and the mail that the host's SMTP capture received. xUnit's class fixture gives all tests
 * in the class one host and one database, so each test seeds its own id range to stay apart from
 * the others. Scalar opens a fresh connection per query, so its reads see what the preceding
 * service call committed. Contact builds the person payload that several requests share.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
        /// <summary>
        /// One instance, created by the class fixture, is shared by every test here; it opens
        /// database connections, sends requests and holds the captured outgoing mail.
        /// </summary>
        private readonly LissyJobHost _host;

        public BookingLissyTests(LissyJobHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Builds a new person marked for insertion, with a fixed postal code and city and a single
        /// e-mail entry; the staff search test filters on that postal code, so changing it there
        /// breaks the match.
        /// </summary>
        private static Person Contact(string firstName, string lastName, string mail) => new Person
        {
            FirstName = firstName, LastName = lastName, PostalCode = "12345", City = "Musterstadt",
            ContactInformation = new List<ContactEntry> { new ContactEntry { Type = ContactEntryType.email, Value = mail, SortIndex = 1 } },
            DbChangeAction = DbChangeAction.insert,
        };

        /// <summary>
        /// Opens and disposes its own connection for each query, so counts reflect the state left
        /// by the last service call; parameters come as an anonymous object whose property names
        /// match the @ placeholders.
        /// </summary>
        private int Scalar(string sql, object args = null)
        {
            using (var db = _host.Open())
                return db.Scalar<int>(sql, args);
        }

        [Fact]
        public void Job36_CourseRequestOfACompanyCreatesTheCourseAndMailsTheContact()
        {
            // The request must store the course and record a mail job; the response carries the
            // new request id and the course id that the checks below use.
            var response = _host.Call(new CourseRequest
            {
                RequestedCourse = new RequestedCourse { Title = "Excel für Fortgeschrittene", Summary = "Pivot-Tabellen", LecturerQualificationIds = new List<GlobalId> { new GlobalId(BookingJobHost.Vendor, "Q", "1") } },
                Company = new Person { LastName = "Muster GmbH", PostalCode = "12345", City = "Musterstadt", DbChangeAction = DbChangeAction.insert },
                ContactPerson = Contact("Carla", "Chef", "carla@muster.example"),
                UrlTemplatePublic = "https://web.example/anfrage/{requestId}",
                UrlTemplatePrivate = "https://web.example/anfrage/{requestId}/{lecturerId}/{token}",
            });

            Assert.False(string.IsNullOrEmpty(response.RequestId));
            // Counting on both course id and title proves the course row was stored under the
            // requested title.
            Assert.Equal(1, Scalar("select count(*) from KURS where KURS_ID = @id and TITEL1 = 'Excel für Fortgeschrittene'", new { id = response.Course.CourseId }));
            Assert.Equal(1, Scalar("select count(*) from ITEM_JOBS_MAIL where TemplateName = 'course_request_confirmation.tmpl'"));
            // The public URL template's {requestId} placeholder must appear in the contact's mail
            // filled with the response's request id.
            Assert.Contains("https://web.example/anfrage/" + response.RequestId, _host.Smtp.Mail("carla@muster.example", "Ihre Kursanfrage: Excel für Fortgeschrittene").TextBody);

            // A lecturer's token for request A does not assign the lecturer to request B.
            using (var db = _host.Open())
            {
                // Seeds a lecturer, an address row pointing to it and a category link that ties it
                // to the qualification id the requests below ask for, so this lecturer receives
                // the request mail with the private link.
                db.ExecuteSql("insert into DOZENTEN_DATA (DOZENT_ID) values (3602)");
                db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, DOZENT_ID, VORNAME, NAME, EMAIL) values (3601, 3602, 'Lena', 'Lehrer', 'lena3601@example.org')");
                db.ExecuteSql("insert into KAT2OBJ (ID, KAT_ID, SID) values (3603, 3604, 3602)");
            }
            // Both requests share company, contact and qualification and differ only in title; the
            // private template puts the token in a query parameter so the regex below can cut it
            // out after "&token=".
            CourseRequestResponse Request(string title) => _host.Call(new CourseRequest
            {
                RequestedCourse = new RequestedCourse { Title = title, Summary = "Grundlagen", LecturerQualificationIds = new List<GlobalId> { new GlobalId(BookingJobHost.Vendor, "Q", "3604") } },
                Company = new Person { LastName = "Muster GmbH", PostalCode = "12345", City = "Musterstadt", DbChangeAction = DbChangeAction.insert },
                ContactPerson = Contact("Carla", "Chef", "carla@muster.example"),
                UrlTemplatePublic = "https://web.example/anfrage/{requestId}",
                UrlTemplatePrivate = "https://web.example/anfrage/{requestId}?dozent={lecturerId}&token={token}",
            });
            var a = Request("Word für Einsteiger");
            var b = Request("PowerPoint für Einsteiger");
            // Reads the token from the lecturer's mail for request A: the regex takes the run of
            // non-whitespace characters after "&token=".
            var tokenA = System.Text.RegularExpressions.Regex.Match(_host.Smtp.Mail("lena3601@example.org", "Kursanfrage: Word für Einsteiger").TextBody, @"&token=(\S+)").Groups[1].Value;

            // Pairs A's course and A's token with B's request id; Send returns the status instead
            // of throwing, so the rejection can be checked.
            var (status, _) = _host.Send(new AssignLecturer { CourseId = a.Course.GlobalId, RequestId = b.RequestId, LecturerId = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, "3601"), Token = tokenA });

            // The mismatch surfaces as status 500 with the error text in the host's last response
            // body.
            Assert.Equal(500, status);
            Assert.Contains("Invalid token.", _host.LastBody);
            // The rejected call must leave no lecturer linked to B's course.
            Assert.Equal(0, Scalar("select count(*) from DOZENT2KURS where KURS_ID = @id", new { id = b.Course.CourseId }));
        }

        [Fact]
        public void Job37_StaffCreatesAPersonAndFindsIt()
        {
            // The host helper builds a staff session with the Branch role directly, without a
            // login call.
            var staff = BookingJobHost.Session(new GlobalId(BookingJobHost.Vendor, GlobalId.StafferType, "1"), UserAccountRole.Branch);

            var created = _host.Call(new CreatePerson { Session = staff, Person = Contact("Doris", "Dorfmann", "doris@example.org") }).Person;
            var found = _host.Call(new SearchPersons { Session = staff, LastName = "Dorfmann", FirstName = "Doris", PostalCode = "12345" });

            // Assert.Single fails unless the search returns exactly one match, so these names must
            // stay unique in the shared database; the found local id must equal the created one.
            Assert.Equal(created.Id.LocalId, Assert.Single(found.Content).Id.LocalId);
        }

        [Fact]
        public void Job37_StaffDeletesADateAndAddsAnotherAndTheCourseBeginsWithTheNewOne()
        {
            using (var db = _host.Open())
            {
                // The course starts on its only seeded date, which the update below removes, so
                // the start column can only change if the service recomputes it.
                db.ExecuteSql("insert into KURS (KURS_ID, KNR, TITEL1, STATUS, TN_MAX, TN_IST, TN_WL, BEGINN_D) values (5103, '5103-1', 'Weihnachtsbacken', 'geplant', 10, 0, 0, '2030-12-24')");
                db.ExecuteSql("insert into TERMINE (ID, SID, DBK, START, END, INTERNAL) values (5114, 5103, 1, '2030-12-24 10:00', '2030-12-24 12:00', 0)");
                db.ExecuteSql("insert into OBJ2TERMIN (SID, TID, INTERNAL) values (5103, 5114, 0)");
            }
            var staff = BookingJobHost.Session(new GlobalId(BookingJobHost.Vendor, GlobalId.StafferType, "1"), UserAccountRole.Branch);

            // The old date is referenced by id alone and marked delete; the new date has no id and
            // is marked insert; the same call also renames the course.
            var course = _host.Call(new UpdateCourseDetails
            {
                Session = staff,
                Course = new CourseDetails
                {
                    CourseId = "5103", GlobalId = BookingJobHost.Course(5103), Title = "Silvesterbacken", MaxAttend = 10, Dates = new List<CourseDate>
                    {
                        new CourseDate { Id = 5114, DbChangeAction = DbChangeAction.delete },
                        new CourseDate { StartDate = new DateTime(2030, 12, 31, 10, 0, 0), EndDate = new DateTime(2030, 12, 31, 13, 0, 0), DbChangeAction = DbChangeAction.insert },
                    },
                },
            }).Course;

            // After the delete and the insert exactly one date remains; ToLocalTime converts its
            // returned start before the day is compared.
            Assert.Equal(new DateTime(2030, 12, 31), Assert.Single(course.Dates).StartDate?.ToLocalTime().Date);
            // The date row and its link row must both be gone; the sum is zero only when each
            // count is zero.
            Assert.Equal(0, Scalar("select count(*) from TERMINE where ID = 5114") + Scalar("select count(*) from OBJ2TERMIN where TID = 5114"));
            // The course's day count and start column must be derived from the remaining date: one
            // day, starting on the new date.
            Assert.Equal(1, Scalar("select count(*) from KURS where KURS_ID = 5103 and TAGE = 1 and BEGINN_D = '2030-12-31'"));
        }

        [Fact]
        public void Job39_OrganizerCreatesACourseAndListsItsCourses()
        {
            // The organization's address row; its id is the local part of the organizer's global
            // id built next.
            using (var db = _host.Open())
                db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, NAME) values (3901, 'Kulturverein')");
            var organizer = new GlobalId(BookingJobHost.Vendor, GlobalId.OrganizationType, "3901");
            var session = BookingJobHost.Session(organizer, UserAccountRole.Organization);

            // The account's person must carry the seeded name as last name, as asserted below.
            var account = _host.Call(new GetOrganizationAccount { Session = session, OrganizationAccountId = organizer }).OrganizationAccount;
            var created = _host.Call(new CreateOrganizedCourse
            {
                Session = session, OrganizationId = organizer,
                Course = new CourseDetails { Title = "Lesung im Park", StartDate = new DateTime(2030, 7, 1), EndDate = new DateTime(2030, 7, 1), MaxAttend = 40, DbChangeAction = DbChangeAction.insert },
            });
            // The organization had no courses before, so the list must hold exactly the one just
            // created.
            var courses = _host.Call(new GetOrganizedCourses { Session = session, OrganizationId = organizer }).Courses;

            Assert.Equal("Kulturverein", account.GetUserAccountPerson().LastName);
            Assert.Equal("Lesung im Park", Assert.Single(courses).Title);

            // Saving the course with a room whose assignment was removed assigns it again as the main room (the course has no other).
            var course = created.Course;
            // Seeds an assignment of room 3903 to the new course with the removed status and the
            // main flag set to N.
            using (var db = _host.Open())
                db.ExecuteSql("insert into RAUM2KURS (RAUM2KURS_ID, KURS_ID, VERRAUM_ID, STATUS, HAUPT) values (3902, @id, 3903, 'Zuordnung aufgehoben', 'N')", new { id = course.CourseId });
            // Replaces the course's venues with only that room, so the update must revive the
            // existing assignment row rather than leave it removed.
            course.Venues = new List<CourseVenue> { new CourseVenue { VenueId = new GlobalId(BookingJobHost.Vendor, GlobalId.VenuesType, "3903") } };
            _host.Call(new UpdateOrganizedCourse { Session = session, OrganizationId = organizer, Course = course });

            // Status and main flag are joined with a space so one string check covers both
            // columns.
            using (var db = _host.Open())
                Assert.Equal("Zugeordnet J", db.Scalar<string>("select concat(STATUS, ' ', HAUPT) from RAUM2KURS where RAUM2KURS_ID = 3902"));
        }

        /// <summary>Job 29: an organization login whose user name is no e-mail address gets its reset mail at the organization's e-mail; the link sets the password.</summary>
        [Fact]
        public void Job29_ResetMailOfAnOrganizationLoginGoesToItsStoredMail()
        {
            using (var db = _host.Open())
            {
                // The organization's address holds the mail the reset goes to; the login row
                // refers to it through SID, and its user name is no mail address.
                db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, FIRMA_ID, FIRMA1, NAME, EMAIL) values (2901, 2901, 'Kulturverein', 'Kulturverein', 'verein@example.org')");
                db.ExecuteSql("insert into WEB_LOGINS (ID, SID, USERNAME) values (2901, 2901, 'kulturverein')");
            }

            // BaseLink starts the link in the reset mail; Param below reads query parameters from
            // that link.
            _host.Call(new ResetPassword { UserName = "kulturverein", Role = UserAccountRole.Organization, BaseLink = "https://web.example/reset" });
            var link = _host.Smtp.Mail("verein@example.org", "Neues Passwort für das Veranstalterportal").TextBody;
            // Finds the named parameter after ? or & in a link under the base host, takes its
            // value up to the next & or whitespace and unescapes it.
            string Param(string name) => Uri.UnescapeDataString(System.Text.RegularExpressions.Regex.Match(link, @"https://web\.example/\S*[?&]" + name + @"=([^&\s]+)").Groups[1].Value);
            // Using user name and token read from the mail proves the mailed link carries a
            // working reset key.
            _host.Call(new ChangePassword { UserName = Param("username"), Role = UserAccountRole.Organization, Password = "Winter2030", ResetKey = Param("token") });

            Assert.Equal("kulturverein", Param("username"));
            // The password must be set and the secret column cleared on the login row.
            Assert.Equal(1, Scalar("select count(*) from WEB_LOGINS where ID = 2901 and PASSWORD is not null and secret is null"));
        }

        /// <summary>Job 24: 25 EUR on the credits account (GUTHABEN_TN) become a voucher of the conversion course 2490 that validates with its credit; a person without credit gets none.</summary>
        [Fact]
        public void Job24_ConvertBalanceToCouponPaysTheVoucherWithTheCredit()
        {
            using (var db = _host.Open())
            {
                // Two participants: the first gets a credit, the second none, so the second
                // conversion must fail.
                db.ExecuteSql("insert into TEILNEHMER_DATA (TEILN_ID) values (2401), (2402)");
                db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, TEILN_ID, VORNAME, NAME, EMAIL) values (2401, 2401, 'Anna', 'Guthaben', 'anna@example.org'), (2402, 2402, 'Bernd', 'Ohne', 'bernd@example.org')");
                // An internal credits course; the registration on it with IST 25 and REST -25
                // holds the credit that conversion must bring to zero, as checked at the end.
                db.ExecuteSql("insert into KURS (KURS_ID, KNR, PERIODE, TITEL1) values (2480, 'GUTHABEN_TN', '#intern', 'Guthaben TN')");
                db.ExecuteSql("insert into ANMELDUNG (ANMELD_ID, KURS_ID, TEILN_ID, FIRMA_ID, KONTO_ID, RECHNUNG_ID, STATUS, DEBITOR, IST, REST) values (2481, 2480, 2401, 0, 0, 0, 'Angemeldet', 'Teilnehmer', 25, -25)");
                db.ExecuteSql("insert into BUCH2ANMELD (BUCH2ANMELD_ID, ANMELD_ID, BETRAG) values (2482, 2481, 25)");
                // The voucher course with a fee assignment priced 0; the number range starts its
                // sequence at 100, so the first voucher issued is number 101.
                db.ExecuteSql("insert into KURS (KURS_ID, KNR, TITEL1, KURSTYP, TN_MAX, TN_IST) values (2490, 'GS-1', 'Gutschein aus Guthaben', 'Gutschein', 999, 0)");
                db.ExecuteSql("insert into ERTRAG (ERTRAG_ID, ERTRAG_BEZ, ertrag_neutral) values (2491, 'Gutschein', 'N')");
                db.ExecuteSql("insert into ERTRAG2KURS (ERTRAG2KURS_ID, KURS_ID, ERTRAG_ID, PREIS, EBAS, STATUS) values (2492, 2490, 2491, 0, 1, 'Zugeordnet')");
                db.ExecuteSql("insert into NR (NR_ID, NR_NAME, NR_SEQ) values (2493, 'Gutscheinnummer', 100)");
            }
            // Session and account belong to the same person, logged in as a portal user.
            ConvertBalanceToCoupon Convert(int person) => new ConvertBalanceToCoupon { Session = BookingJobHost.Session(BookingJobHost.Person(person), UserAccountRole.PortalUser), UserAccountId = BookingJobHost.Person(person) };

            var coupon = _host.Call(Convert(2401)).Coupon;
            var validated = _host.Call(new ValidateCoupon { CouponNumber = coupon.Number, CouponCode = coupon.VerificationCode }).Coupon;
            // Send rather than Call because this conversion fails; its error text is read from
            // LastBody.
            _host.Send(Convert(2402));

            // Tuples compare number and credit in one assertion.
            Assert.Equal(("101", 25m), (coupon.Number, coupon.TotalCredit));
            Assert.Equal((25m, 25m), (validated.TotalCredit, validated.RemainingCredit));
            Assert.Contains("Es gibt kein Guthaben zur Umwandlung.", _host.LastBody);
            Assert.Equal(0, Scalar("select REST from ANMELDUNG where ANMELD_ID = 2481"));
            // The issued voucher's registration on the voucher course must be fully settled.
            Assert.Equal(0, Scalar("select REST from ANMELDUNG where KURS_ID = 2490 and TEILN_ID = 2401 and STATUS = 'Ausgestellt'"));
        }

        /// <summary>Job 21: a voucher of 100 EUR, bought with an order, pays an 80 EUR course and 20 EUR of a 120 EUR one; then it has no credit left.</summary>
        [Fact]
        public void Job21_AVoucherPaysNoMoreThanItsCredit()
        {
            using (var db = _host.Open())
            {
                db.ExecuteSql("insert into TEILNEHMER_DATA (TEILN_ID) values (2101)");
                db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, TEILN_ID, VORNAME, NAME, EMAIL) values (2101, 2101, 'Anna', 'Gutschein', 'anna2101@example.org')");
                // Three courses, all starting two months ahead: the voucher course and two
                // bookable courses; their WEB rows set freigabe and anmeldung to J.
                db.ExecuteSql("insert into KURS (KURS_ID, KNR, TITEL1, KURSTYP, STATUS, TN_MAX, TN_IST, TN_WL, BEGINN_D) values (2110, 'GS-100', 'Gutschein', 'Gutschein', 'geplant', 99, 0, 0, @start), (2180, '21-80', 'Töpfern', null, 'geplant', 9, 0, 0, @start), (2120, '21-120', 'Yoga', null, 'geplant', 9, 0, 0, @start)", new { start = DateTime.Today.AddMonths(2) });
                db.ExecuteSql("insert into WEB (web_id, sid, freigabe, anmeldung) values (2110, 2110, 'J', 'J'), (2180, 2180, 'J', 'J'), (2120, 2120, 'J', 'J')");
                db.ExecuteSql("insert into ERTRAG (ERTRAG_ID, ERTRAG_BEZ, ertrag_neutral) values (2111, 'Kursgebühr', 'N')");
                // Prices: 100 for the voucher, 80 and 120 for the two courses.
                db.ExecuteSql("insert into ERTRAG2KURS (ERTRAG2KURS_ID, KURS_ID, ERTRAG_ID, PREIS, EBAS, STATUS) values (2112, 2110, 2111, 100, 1, 'Zugeordnet'), (2182, 2180, 2111, 80, 1, 'Zugeordnet'), (2122, 2120, 2111, 120, 1, 'Zugeordnet')");
                // Above job 24's range (2493), as of two ranges of one name the lower id is read; other numbers than job 24's voucher.
                db.ExecuteSql("insert into NR (NR_ID, NR_NAME, NR_SEQ) values (2599, 'Gutscheinnummer', 200)");
            }
            var user = BookingJobHost.Person(2101);
            // With a value the detail buys a voucher of that value, without one it books the
            // course; the coupon list is redeemed against the order, which pays by bank transfer.
            PlaceOrder Order(int course, List<Coupon> coupons, decimal? value = null) => new PlaceOrder { Session = BookingJobHost.Session(user), Order = new Order
            {
                UserAccountId = user, BillToAddressId = user, PaymentDetails = new PaymentDetails { PaymentMethod = PaymentMethod.banktransfer }, RedeemedCoupons = coupons,
                OrderDetails = new List<OrderDetail> { new OrderDetail { CourseId = BookingJobHost.Course(course), Type = value == null ? OrderDetailType.Course : OrderDetailType.Coupon, CouponValue = value, Attendants = new List<Attendant> { new Attendant(user) } } },
            } };

            // Buys the 100 voucher with no coupons redeemed.
            _host.Call(Order(2110, null, 100));
            cyvivan.Connect.LISSY.Entities.GUTSCHEIN bought;
            // Reads number and code of the voucher from its row, joined to the purchase
            // registration on the voucher course.
            using (var db = _host.Open())
                bought = db.Single<cyvivan.Connect.LISSY.Entities.GUTSCHEIN>("select g.* from GUTSCHEIN g join ANMELDUNG a on a.ANMELD_ID = g.KAUF_ANMELD_ID where a.KURS_ID = 2110");
            var voucher = new ValidateCoupon { CouponNumber = bought.NR, CouponCode = bought.CODE };
            var coupons = new List<Coupon> { new Coupon { Number = bought.NR, VerificationCode = bought.CODE } };
            // The 80 course is paid in full from the voucher: 100 - 80 leaves 20.
            _host.Call(Order(2180, coupons));
            var left = _host.Call(voucher).Coupon.RemainingCredit;
            // The voucher covers only its remaining 20 of the 120 fee; the assertions expect
            // AmountPaid 20 and TotalFee 100, that is 120 minus the 20 covered.
            var second = _host.Call(Order(2120, coupons)).Order.TotalFees;
            // The voucher now has no credit, so validation fails; Send keeps the error body for
            // the check below.
            _host.Send(voucher);

            Assert.Equal(20m, left);
            Assert.Equal(0, Scalar("select REST from ANMELDUNG where KURS_ID = 2180"));
            Assert.Equal(new decimal?[] { 20m, 100m }, new[] { second.AmountPaid, second.TotalFee });
            Assert.Contains("CouponNoFundsLeft", _host.LastBody);
        }

        /// <summary>An administrator's hook file SqlTemplates/Hooks/LISSY/MSSQL/QUERY_01_OnPlaceOrder.sql runs after each order with its id (@Id).</summary>
        [Fact]
        public void PlaceOrderRunsTheOnPlaceOrderHookFile()
        {
            // The hook path lies under the test's base directory; the file exists only while this
            // test runs.
            var hook = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlTemplates", "Hooks", "LISSY", "MSSQL", "QUERY_01_OnPlaceOrder.sql");
            var user = BookingJobHost.Person(2501);
            using (var db = _host.Open())
            {
                db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, VORNAME, NAME) values (2501, 'Anna', 'Muster')");
                db.ExecuteSql("insert into KURS (KURS_ID, KNR, TITEL1, STATUS, TN_MAX, TN_IST, TN_WL, BEGINN_D) values (2501, '251-1', 'Spanisch A1', 'geplant', 10, 0, 0, @start)", new { start = DateTime.Today.AddMonths(2) });
                db.ExecuteSql("insert into WEB (web_id, sid, freigabe, anmeldung, titel) values (2501, 2501, 'J', 'J', 'Spanisch für Anfänger')");
            }
            try
            {
                // The hook statement marks the order row matched by the @Id parameter.
                File.WriteAllText(hook, "update ITEM_ORDERS set InternalNote = 'Hook OnPlaceOrder' where Id = @Id");
                // Clears the service's cached SQL templates so the new hook file is picked up
                // before the order is placed.
                _host.Call(new ResetSqlTemplatesCache());
                var placed = _host.Call(new PlaceOrder
                {
                    Session = BookingJobHost.Session(user),
                    Order = new Order
                    {
                        UserAccountId = user, BillToAddressId = user,
                        OrderDetails = new List<OrderDetail> { new OrderDetail { CourseId = BookingJobHost.Course(2501), RegistrationMode = RegistrationMode.Online, Attendants = new List<Attendant> { new Attendant(user) } } },
                    },
                }).Order;

                // The note on the placed order must carry the hook's text, which proves the hook
                // ran with that order's id.
                using (var db = _host.Open())
                    Assert.Equal("Hook OnPlaceOrder", db.Scalar<string>("select InternalNote from ITEM_ORDERS where OrderId = @id", new { id = placed.OrderId }));
            }
            finally
            {
                // Deleting the file and clearing the cache again keeps later tests on the shared
                // host from running the hook.
                File.Delete(hook);
                _host.Call(new ResetSqlTemplatesCache());
            }
        }
    }
}
