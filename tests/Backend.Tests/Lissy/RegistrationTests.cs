/*
 * Covers registering for the course from CourseTests. PlaceOrder loads the course details, builds
 * an order for one attendant and runs it through BookingRepository.ProcessOrder. The tests then
 * read the ANMELDUNG and ERTRAG2ANMELD rows it created, along with the course's seat counters. The
 * discount theory calls DbContext.Anmelden directly and checks how a discount changes the copied
 * fee lines and the amount due (SOLL).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.LISSY;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Lissy
{
    /// <summary>
    /// Job 21 (book a course) on LISSY: the registration that IBookingRepository.ProcessOrder writes,
    /// and the fee lines (ERTRAG2ANMELD) a registration gets from the course's fee lines.
    /// </summary>
    [Collection(TestDatabases.Lissy)]
    public class RegistrationTests
    {
        /// <summary>
        /// Creates the bare person used as the attendant; this also creates the participant row
        /// that registrations point to.
        /// </summary>
        private static Person CreatePerson(LissyDatabase lissy)
        {
            var accounts = new UserAccountRepository { ConfigurationManager = lissy.ConfigManager, State = lissy.State };
            return accounts.CreatePerson(lissy.Db, new Person { FirstName = "Anna", LastName = "Muster", PostalCode = "70173", City = "Musterstadt" }, null);
        }

        private static InternalOrder PlaceOrder(LissyDatabase lissy, Person person, string courseId, int quantity)
        {
            // Single requires the course to exist; its details are handed to InternalOrder.Create.
            var course = new CourseRepository { ConfigurationManager = lissy.ConfigManager, State = lissy.State }.GetCourseDetails(lissy.Db, new[] { courseId }).Single();
            var user = new UserAccount { Id = person.Id, PersonList = new List<Person> { person }, BankAccounts = new List<BankAccount>() };
            var order = new Order
            {
                OrderDetails = new List<OrderDetail> { new OrderDetail { Type = OrderDetailType.Course, CourseId = new GlobalId("V1", GlobalId.CourseType, courseId), Attendants = new List<Attendant> { new Attendant(person.Id, RegistrationLevel.Normal, quantity) } } },
                PaymentDetails = new PaymentDetails { PaymentMethod = PaymentMethod.banktransfer },
            };
            var internalOrder = InternalOrder.Create(user, order, false, false, course);
            // This id is expected to be stored on the registration as WEB_TAN.
            internalOrder.Id = 4711;

            IBookingRepository bookings = new BookingRepository { ConfigurationManager = lissy.ConfigManager, State = lissy.State };
            // ProcessOrder fills in the order's registrations and booking status in place, so the
            // same object is returned for inspection.
            bookings.ProcessOrder(lissy.Db, internalOrder);
            return internalOrder;
        }

        [Fact]
        public void ProcessOrderRegistersTheAttendantWithTheCourseFees()
        {
            using (var lissy = new LissyDatabase())
            {
                CourseTests.InsertCourse(lissy);
                var person = CreatePerson(lissy);

                var order = PlaceOrder(lissy, person, "500", 1);

                var att = order.OrderDetails[0].Attendants[0];
                // Each internal registration holds the id of its ANMELDUNG row.
                var anm = lissy.Db.Connection.SingleById<ANMELDUNG>(att.InternalRegistrations.Single().InternalId);
                var teilnId = lissy.Scalar<int>("select TEILN_ID from ADRESSEN where ADRESSEN_ID = @id", new { id = person.Id.LocalId });
                Assert.Equal(RegistrationLevel.Normal, att.RegistrationLevel);
                Assert.Equal(BookingStatus.Completed, order.OrderDetails[0].BookingStatus);
                Assert.Equal("Angemeldet", anm.STATUS);
                Assert.Equal(teilnId, anm.TEILN_ID);
                // Bank transfer is stored as the payment form "Überweisung".
                Assert.Equal("Überweisung", anm.ZAHLFORM);
                Assert.Equal(4711, anm.WEB_TAN);
                Assert.Equal("cyvivan.Connect", anm.QUELLE);
                // SOLL of 120 is the charged fee line (60 × 2); the neutral line is not copied, so
                // only one fee line exists.
                Assert.Equal(120m, anm.SOLL);
                var fee = Assert.Single(lissy.Db.Connection.Select<ERTRAG2ANMELD>(x => x.ANMELD_ID == anm.Id));
                Assert.Equal(10, fee.ERTRAG_ID);
                Assert.Equal(60m, fee.PREIS);
                Assert.Equal(2m, fee.EBAS);
                // The fee line points back to the course line it came from (500 * 10 + 1).
                Assert.Equal(5001, fee.ERTRAG2KURS_ID);
            }
        }

        [Fact]
        public void ProcessOrderPutsTheSeatsBeyondTheCourseMaximumOnTheWaitingList()
        {
            using (var lissy = new LissyDatabase())
            {
                // Only one seat is free, but two are booked below.
                CourseTests.InsertCourse(lissy, tnMax: 1, tnIst: 0);
                var person = CreatePerson(lissy);

                var order = PlaceOrder(lissy, person, "500", 2);

                var att = order.OrderDetails[0].Attendants[0];
                var registrations = att.InternalRegistrations.Select(r => lissy.Db.Connection.SingleById<ANMELDUNG>(r.InternalId)).ToList();
                // The first seat is registered; the second goes on the waiting list with SOLL 0
                // and no fee line. Both the participant and waiting-list counters on the course
                // move to 1.
                Assert.Equal(new[] { "Angemeldet", "Warteliste" }, registrations.Select(r => r.STATUS));
                Assert.Equal(new decimal?[] { 120m, 0m }, registrations.Select(r => r.SOLL));
                // The attendant's level stays Normal even though one of its seats is
                // waiting-listed.
                Assert.Equal(RegistrationLevel.Normal, att.RegistrationLevel);
                Assert.Equal(1, lissy.Scalar<int>("select count(*) from ERTRAG2ANMELD"));
                Assert.Equal(1, lissy.Scalar<int>("select TN_IST from KURS where KURS_ID = 500"));
                Assert.Equal(1, lissy.Scalar<int>("select TN_WL from KURS where KURS_ID = 500"));
            }
        }

        /// <summary>
        /// Rows, traced from the 60 × 2 course line: 50% relative without a template halves the
        /// line to 30 × 2, so SOLL is 60. An absolute 20 adds a line of -20 × 1, so SOLL is 120 -
        /// 20 = 100. A relative 25% with template 12 adds -15 × 2 (25% of 60), so SOLL is 120 - 30
        /// = 90.
        /// </summary>
        [Theory]
        [InlineData(DiscountType.relative, 50, 0, "30.00|2.00", 60)]
        [InlineData(DiscountType.absolute, 20, 0, "60.00|2.00;-20.00|1.00", 100)]
        [InlineData(DiscountType.relative, 25, 12, "60.00|2.00;-15.00|2.00", 90)]
        public void RegistrationFeesApplyTheAttendantsDiscount(DiscountType type, int rate, int feeTemplateId, string expectedLines, decimal expectedSoll)
        {
            using (var lissy = new LissyDatabase())
            {
                CourseTests.InsertCourse(lissy);
                if (feeTemplateId > 0)
                {
                    // The discount's own fee line of the course: the template of the discount lines, not charged itself.
                    lissy.Exec("insert into ERTRAG (ERTRAG_ID, ERTRAG_BEZ, ertrag_neutral) values (@feeTemplateId, 'Ermäßigung', 'N')", new { feeTemplateId });
                    lissy.Exec("insert into ERTRAG2KURS (ERTRAG2KURS_ID, KURS_ID, ERTRAG_ID, PREIS, EBAS, STATUS, LFD) values (5003, 500, @feeTemplateId, 0, 1, 'Zugeordnet', 3)", new { feeTemplateId });
                }
                // Registrations point at the participant (TEILN_ID), not the address, so the id is
                // looked up from the person's new address.
                var teilnId = lissy.Scalar<int>("select TEILN_ID from ADRESSEN where ADRESSEN_ID = @id", new { id = CreatePerson(lissy).Id.LocalId });
                var discount = new DiscountDetails { Justification = "Schüler", Type = type, Rate = rate, FeeTemplateId = feeTemplateId == 0 ? (int?)null : feeTemplateId };

                // Registers directly on the context, without an order; a single seat gives a
                // single registration.
                var anm = lissy.Db.Anmelden(new AnmeldenParams(500, teilnId, discountDetails: discount)).Single();

                // Ordered by id so the copied course line comes first and any discount line last,
                // as expectedLines assumes.
                var lines = lissy.Db.Connection.Select<ERTRAG2ANMELD>(x => x.ANMELD_ID == anm.Id).OrderBy(x => x.Id).ToList();
                // Formatted invariantly so the decimal separator is always a dot.
                Assert.Equal(expectedLines, string.Join(";", lines.Select(x => FormattableString.Invariant($"{x.PREIS:0.00}|{x.EBAS:0.00}"))));
                Assert.Equal(expectedSoll, lissy.Db.Connection.SingleById<ANMELDUNG>(anm.Id).SOLL);
                if (feeTemplateId > 0)
                    Assert.Equal(feeTemplateId, lines.Last().ERTRAG_ID);
                if (type == DiscountType.relative && feeTemplateId == 0)
                    Assert.Equal("Schüler", lines.Single().ERMGRUPPE);
            }
        }
    }
}
