/*
 * Exercises the Privoria repositories, resolved from a PrivoriaHost, against its
 * privoria_repositories database. The tests cover password hashing and the upgrade of unsalted
 * logins, person matching in SearchHelper, booking and cancelling an order, reading course
 * details, saving attendance, and numbering coupons. Each test gets a fresh host and one database
 * context opened in the constructor. Every repository call receives that context, so rows inserted
 * directly through its connection are what the repositories read. Dispose closes the context
 * before the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.Privoria;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Privoria
{
    /// <summary>
    /// The rules of the Privoria repositories that the jobs rest on, through the plug-in's classes (as the container
    /// builds them) against the stand-in Privoria database.
    /// </summary>
    public class PrivoriaRepositoryTests : IDisposable
    {
        private readonly PrivoriaHost _host = new PrivoriaHost("privoria_repositories");
        /// <summary>
        /// The context is opened once for each test instance and shared by every call in that test.
        /// </summary>
        private readonly IOrmLiteDbContext _db;

        public PrivoriaRepositoryTests()
        {
            _db = _host.CreateDbContext();
        }

        /// <summary>
        /// A new Person is built on each call, so the search test can change one instance's first
        /// name without touching the others.
        /// </summary>
        private static Person NewPerson() => new Person
        {
            FirstName = "Anna", LastName = "Muster", Gender = "W", DateOfBirth = new DateTime(1980, 5, 17),
            Street = "Lindenweg", StreetNumber = "3", PostalCode = "12345", City = "Musterstadt",
            ContactInformation = new List<ContactEntry> { new ContactEntry { Type = ContactEntryType.email, Value = "anna@example.org", SortIndex = 1 } },
            DbChangeAction = DbChangeAction.insert
        };

        [Fact]
        public void RegisteredUserLogsInWithSaltedHashAndUnsaltedLoginIsUpgraded()
        {
            // The repository is resolved by its concrete type rather than through
            // IUserAccountRepository, which resolves to CachedUserAccountRepository.
            var repository = _host.Resolve<UserAccountRepository>();
            var account = repository.Create(_db, new RegisterUserAccount { FirstName = "Anna", LastName = "Muster", UserName = "anna@example.org", Email = "anna@example.org", Password = "geheim" });

            // The lookup uses different letter case from the registered name and still finds the
            // login.
            var login = repository.GetLoginByUserName(_db, "Anna@Example.org");
            Assert.Equal(account.Id.LocalId, login.UserAccountId.LocalId);
            // The stored hash differs from the plain password. Verification accepts only the exact
            // password, with its letter case.
            Assert.NotEqual("geheim", login.PasswordHash);
            Assert.True(repository.VerifyHashString(login, "geheim"));
            Assert.False(repository.VerifyHashString(login, "Geheim"));

            // A login that Privoria wrote itself: no salt, the password as entered.
            _db.Connection.Insert(new WEB_WBLOGINS { login = "alt", tnr = account.Id.LocalId.ToInt(), password = "alt123" });
            var oldLogin = repository.GetLoginByUserName(_db, "alt");
            Assert.True(repository.VerifyHashString(oldLogin, "alt123"));
            // A successful verification of the unsalted login rewrites this same login object,
            // which now carries a salt and a hash instead of the plain text. The password still
            // verifies afterwards.
            Assert.False(string.IsNullOrEmpty(oldLogin.Salt));
            Assert.NotEqual("alt123", oldLogin.PasswordHash);
            Assert.True(repository.VerifyHashString(oldLogin, "alt123"));
            Assert.False(repository.VerifyHashString(oldLogin, "alt12"));
        }

        [Fact]
        public void PersonSearchFindsTheCreatedPersonInsteadOfCreatingItAgain()
        {
            // The threshold is set on the host's shared settings, which SearchHelper reads through
            // ConfigurationManager.
            _host.ConfigurationManager.Settings.SearchOptions.FindPersonThreshold = 80;
            // SearchHelper is built by hand with the repository that the interface resolves to.
            var helper = new SearchHelper { UserAccountRepository = _host.Resolve<IUserAccountRepository>(), ConfigurationManager = _host.ConfigurationManager };

            var created = helper.SearchOrCreatePerson(_db, null, new StatusContainer(), NewPerson());
            // The second call with identical data matches the person created by the first and
            // returns it instead of inserting again.
            var found = helper.SearchOrCreatePerson(_db, null, new StatusContainer(), NewPerson());
            var other = NewPerson();
            other.FirstName = "Berta";
            // At threshold 80, changing only the first name is enough for no match, so a new
            // person is created.
            var createdOther = helper.SearchOrCreatePerson(_db, null, new StatusContainer(), other);

            Assert.True(created.Id.LocalId.ToInt() > 0);
            Assert.Equal(created.Id.LocalId, found.Id.LocalId);
            Assert.Equal("anna@example.org", found.GetFirstEmail());
            Assert.NotEqual(created.Id.LocalId, createdOther.Id.LocalId);
            // Only two Muster rows exist, so the repeated search inserted nothing.
            Assert.Equal(2, _db.Connection.Count<TEILNEHM>(t => t.NAME == "Muster"));
        }

        [Fact]
        public void OrderIsBookedAsRegistrationWithDebitEntryAndCancelledAgain()
        {
            // TEIL_AKT starts at 0, so the counter checks below show one increment on booking and
            // one decrement on cancellation.
            _db.Connection.Insert(new KURSE { NR = "K100", TITEL = "Aquarellmalen", TEIL_AKT = 0 });
            var person = _host.Resolve<UserAccountRepository>().CreatePerson(_db, NewPerson(), null);
            var user = new UserAccount { Id = person.Id, PersonList = new List<Person> { person } };
            var courseId = new GlobalId("V1", GlobalId.CourseType, "K100");
            // A single fee of 80 makes the aggregated total, the booking's ENTGELT and the debit
            // BETRAG all equal 80.
            var fee = new CourseFee { Id = "1", Description = "Kursgebühr", Quantity = 1, RegularFee = 80m, RegularFeeTotal = 80m, TotalFee = 80m };
            var attendant = new Attendant(person.Id) { Fees = new AggregatedFee { Details = new List<CourseFee> { fee }, TotalFee = 80m } };
            var order = InternalOrder.Create(user, new Order
            {
                OrderDetails = new List<OrderDetail> { new OrderDetail { CourseId = courseId, Type = OrderDetailType.Course, Attendants = new List<Attendant> { attendant } } },
                PaymentDetails = new PaymentDetails { PaymentMethod = PaymentMethod.banktransfer }
            }, false, false, new CourseDetails { CourseId = "K100", Title = "Aquarellmalen" });
            var repository = _host.Resolve<IBookingRepository>();

            // ProcessOrder stores the new BELEGUNG id in the attendant's InternalId, which the
            // lookups below use.
            repository.ProcessOrder(_db, order);

            var od = order.OrderDetails[0];
            Assert.Equal(BookingStatus.Completed, od.BookingStatus);
            var belegung = _db.Connection.SingleById<BELEGUNG>(od.Attendants[0].InternalId.ToInt());
            Assert.Equal("K100", belegung.KNR);
            Assert.Equal(person.Id.LocalId.ToInt(), belegung.TNR);
            Assert.Equal("A", belegung.STATUS_1);
            Assert.Equal(80m, belegung.ENTGELT);
            // Payment by bank transfer is stored as ZAHLART "Ü".
            Assert.Equal("Ü", belegung.ZAHLART);
            // Single throws unless exactly one ZAHLUNG row references the booking.
            var debit = _db.Connection.Select<ZAHLUNG>(z => z.BELEGID == belegung.Id).Single();
            // The debit row has SOLL_IST "S", the fee amount, and the fee description as its text.
            Assert.Equal(("S", 80m, "Kursgebühr"), (debit.SOLL_IST, debit.BETRAG.Value, debit.TEXT));
            Assert.Equal(1, _db.Connection.SingleById<KURSE>("K100").TEIL_AKT);

            // Switching the detail's ReservationMode turns the same order into a cancellation,
            // which is validated before it is processed again.
            od.ReservationMode = ReservationMode.RegistrationCancellation;
            repository.ValidateOrderDetail(_db, order.GetOrderDetailInfos().Single());
            repository.ProcessOrder(_db, order);

            Assert.Equal(BookingStatus.Completed, od.BookingStatus);
            // The cancelled booking keeps its row with STATUS_1 "S", and the course counter drops
            // back to 0.
            Assert.Equal("S", _db.Connection.SingleById<BELEGUNG>(belegung.Id).STATUS_1);
            Assert.Equal(0, _db.Connection.SingleById<KURSE>("K100").TEIL_AKT);
            // An InternalId that matches no booking makes validation throw NotFoundException.
            od.Attendants[0].InternalId = "999999";
            Assert.Throws<NotFoundException>(() => repository.ValidateOrderDetail(_db, order.GetOrderDetailInfos().Single()));
        }

        [Fact]
        public void CourseQueryByIdSplitsTitleAndVenueAddressAndSumsTheFees()
        {
            // The course's ORT "7" refers to this venue by the string form of its NR.
            _db.Connection.Insert(new KURSORTE { NR = 7, BEZ = "Alte Schule", STRASSE = "Schulweg 5", ORT = "12345 Musterstadt" });
            // TITEL holds three CRLF-separated lines, which become the title, subtitle and second
            // subtitle.
            _db.Connection.Insert(new KURSE { NR = "K200", SEMESTER = "2030/1", TITEL = "Aquarell\r\nfür Anfänger\r\nmit Material", TEIL_MAX = 12, BEGINN_DAT = new DateTime(2030, 3, 4), ORT = "7" });
            // The fees of 60 and 15 sum to the RegularFee of 75.
            _db.Connection.Insert(new KURS_GEB { KNR = "K200", BEZEICHNUNG = "Kursgebühr", GEBUEHR = 60m, SCHLUESSEL = 1 });
            _db.Connection.Insert(new KURS_GEB { KNR = "K200", BEZEICHNUNG = "Material", GEBUEHR = 15m, SCHLUESSEL = 2 });
            // Two course dates a week apart, with ids drawn from GetNextId.
            foreach (var day in new[] { 4, 11 })
                _db.Connection.Insert(new KURSTAGE { ID = _db.GetNextId<KURSTAGE>(), KNR = "K200", DATUM = new DateTime(2030, 3, day) });

            var course = _host.Resolve<ICourseRepository>().GetCourseDetails(_db, new[] { "K200" }).Single();

            Assert.Equal(("K200", "Aquarell", "für Anfänger", "mit Material"), (course.CourseId, course.Title, course.SubTitle, course.SubTitle2));
            Assert.Equal((75m, 12), (course.RegularFee, course.MaxAttend));
            Assert.Equal(new[] { "Kursgebühr", "Material" }, course.Fees.Select(f => f.Description));
            Assert.Equal(2, course.Dates.Count);
            var venue = course.Venues.Single();
            // The venue's STRASSE and ORT are split at the space into street and number, and into
            // postal code and city.
            Assert.Equal(("Alte Schule", "Schulweg", "5", "12345", "Musterstadt"), (venue.Name, venue.Street, venue.StreetNumber, venue.PostalCode, venue.City));
            // An unknown course number yields an empty list rather than an exception.
            Assert.Empty(_host.Resolve<ICourseRepository>().GetCourseDetails(_db, new[] { "K999" }));
        }

        [Fact]
        public void AttendanceOfACourseDateIsWrittenOnceFromTypeOrReason()
        {
            var repository = _host.Resolve<IAttendanceRepository>();
            var courseId = new GlobalId("V1", GlobalId.CourseType, "K100");

            repository.SaveCourseAttendance(_db, new CourseDateAttendances
            {
                CourseId = courseId, CourseDateId = 7,
                AttendanceDetails = new Dictionary<int, Attendance>
                {
                    [101] = new Attendance { AttendanceType = AttendanceType.Present },
                    [102] = new Attendance { AttendanceType = AttendanceType.Absent, Reason = new AttendanceReason { Code = "KR" } },
                    [103] = new Attendance { AttendanceType = AttendanceType.None },
                }
            });
            // A second save for the same course date replaces person 101's entry with
            // AbsentExcused.
            repository.SaveCourseAttendance(_db, new CourseDateAttendances
            {
                CourseId = courseId, CourseDateId = 7,
                AttendanceDetails = new Dictionary<int, Attendance> { [101] = new Attendance { AttendanceType = AttendanceType.AbsentExcused } }
            });
            // Because Readonly is set, this save leaves 102 unchanged.
            repository.SaveCourseAttendance(_db, new CourseDateAttendances
            {
                CourseId = courseId, CourseDateId = 7, Readonly = true,
                AttendanceDetails = new Dictionary<int, Attendance> { [102] = new Attendance { AttendanceType = AttendanceType.Present } }
            });

            // Rows are limited to course date 7 and ordered by ABELEGID. 101 ends as E from the
            // second save, 102 keeps its reason code KR, and 103, saved with AttendanceType.None,
            // has no row. No entry appears twice.
            var rows = _db.Connection.Select<ANW>(a => a.AKTID == 7).OrderBy(a => a.ABELEGID).Select(a => $"{a.ABELEGID}:{a.ASTATUS}");
            Assert.Equal(new[] { "101:E", "102:KR" }, rows);
        }

        [Fact]
        public void CouponsAreNumberedAndCodedByTheVoucherSettingsAndFoundByNumber()
        {
            var repository = _host.Resolve<ICouponRepository>();

            var first = repository.CreateCoupon(_db, 50m, "Berta", "Guthabenumwandlung", 11, new GlobalId("V1", GlobalId.PersonType, "5"));
            var second = repository.CreateCoupon(_db, 20m, "Carla", "Guthabenumwandlung", 12, new GlobalId("V1", GlobalId.PersonType, "5"));

            // Settings without HLGRUNDSYS rows: numbers from 1000 with 9 digits, 6 characters of upper-case letters and digits.
            Assert.Equal(new[] { "000001000", "000001001" }, new[] { first.Number, second.Number });
            // The pattern admits only the digits 1 to 9 besides the letters.
            Assert.Matches("^[A-Z1-9]{6}$", first.VerificationCode);
            // Expiry is 36 months from today's date.
            Assert.Equal(DateTime.Today.AddMonths(36), first.ExpirationDate);

            // Coupons are looked up by the zero-padded number string, and a number that was never
            // issued returns null.
            var found = repository.GetCoupon(_db, "000001000");
            Assert.Equal((first.VerificationCode, 50m, 50m, "Berta"), (found.VerificationCode, found.TotalCredit, found.RemainingCredit, found.Recipient));
            Assert.Null(repository.GetCoupon(_db, "000009999"));
            // Each created coupon adds one GUTSCHEINEPROTOKOLL row.
            Assert.Equal(2, _db.Connection.Count<GUTSCHEINEPROTOKOLL>());
        }

        public void Dispose()
        {
            // The context is disposed before the host, so its connection closes before the host
            // shuts down.
            _db.Dispose();
            _host.Dispose();
        }
    }
}
