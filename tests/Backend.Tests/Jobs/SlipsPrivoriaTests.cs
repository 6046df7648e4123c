/*
 * Checks a lecturer's course details and the queued automatic confirmation of a reservation
 * against running services on CreatePrivoria databases. SlipsPrivoriaTests uses the shared
 * PrivoriaJobHost fixture: a lecturer reads his own course, and asking for another lecturer's
 * course ends in status 500. SlipsPrivoriaQueueTests creates its own database and starts a
 * BookingJobHost on it twice. The first host places a reservation order and moves the queued
 * AutoConfirmReservation item's due date into the past. The second host's queue worker then
 * processes it at start, and the test polls until the item is acked before checking the
 * registration, its charges and the course's seat count.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>The lecturer's course details (job 33) on a running Privoria service.</summary>
    [Collection(ServiceHostTests.Collection)]
    public class SlipsPrivoriaTests : IClassFixture<PrivoriaJobHost>
    {
        private readonly PrivoriaJobHost _host;

        public SlipsPrivoriaTests(PrivoriaJobHost host)
        {
            _host = host;
        }

        [Fact]
        public void Job33_LecturerReadsTheDetailsOfOwnCourseOnly()
        {
            using (var db = _host.Open())
            {
                // Two lecturers, each assigned to a different course in the rows below, so the
                // second course belongs to someone else.
                db.ExecuteSql("insert into DOZENTEN (NR, NAME, VORNAME) values (3311, 'Lehrer', 'Lena'), (3312, 'Maler', 'Max')");
                db.ExecuteSql("insert into KURSE (NR, TITEL, TEIL_MAX, BEGINN_DAT) values ('K3311', 'Töpfern', 8, @start), ('K3312', 'Zeichnen', 8, @start)", new { start = DateTime.Today.AddMonths(1) });
                db.ExecuteSql("insert into DOZ_KURS (ID, KURS, DOZENT, TYP, LFDNR) values (3311, 'K3311', 3311, 'K', 1), (3312, 'K3312', 3312, 'K', 1)");
            }
            var lecturer = new GlobalId(BookingJobHost.Vendor, GlobalId.LecturerType, "3311");
            // The session belongs to lecturer 3311 only.
            var session = new SessionData { SessionId = JwtHelper.CreateLecturerSession(lecturer, BookingJobHost.Vendor, DateTime.Now.AddHours(1), "lena@example.org", "web") };

            var own = _host.Call(new GetLecturedCourseDetails { Session = session, CourseId = BookingJobHost.Course("K3311") }).Course;
            // Course K3312 is assigned to lecturer 3312, so this request must fail; the test
            // expects status 500.
            var (status, _) = _host.Send(new GetLecturedCourseDetails { Session = session, CourseId = BookingJobHost.Course("K3312") });

            Assert.Equal("Töpfern", own.Title);
            // Only the course's own lecturer assignment is returned, with local id 3311.
            Assert.Equal("3311", Assert.Single(own.Lecturers).Id.LocalId);
            Assert.Equal(500, status);
        }
    }

    /// <summary>
    /// Job 23 on Privoria: a reservation request queues its automatic confirmation (ITEM_JOBS); once due, the queue
    /// worker of the started service confirms the reserved registration. The worker polls at its start, so the test lets
    /// the due date pass and starts the service again.
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class SlipsPrivoriaQueueTests
    {
        /// <summary>
        /// Replaces the whole BookingOptions so that due reservations are confirmed; both hosts use
        /// it, and it is the second host's worker that acts on it.
        /// </summary>
        private static void Confirm(Settings settings) => settings.BookingOptions = new BookingOptions { RevisitReservationAction = AutoReservationMode.Confirm };

        [Fact]
        public void Job23_DueReservationIsConfirmedOnItsRegistration()
        {
            // Created once and used by both hosts, so the queued item and the seeded rows survive
            // the restart.
            var database = TestDatabases.CreatePrivoria("slips_queue");
            var user = BookingJobHost.Person(2311);
            using (var host = new BookingJobHost(database, configure: Confirm))
            {
                using (var db = host.Open())
                {
                    db.ExecuteSql("insert into TEILNEHM (NR, NAME, VORNAME) values (2311, 'Muster', 'Anna')");
                    db.ExecuteSql("insert into KURSE (NR, TITEL, TEIL_MAX, TEIL_AKT, BEGINN_DAT) values ('K2311', 'Aquarellmalen', 10, 0, @start)", new { start = DateTime.Today.AddMonths(2) });
                    // Fee of 80, which the assertions expect as the charge, open amount and debit
                    // sum.
                    db.ExecuteSql("insert into KURS_GEB (KNR, BEZEICHNUNG, GEBUEHR, SCHLUESSEL) values ('K2311', 'Kursgebühr', 80, 1)");
                }
                // The attendant is registered at the Reservation level with
                // ReservationMode.Request, which queues the automatic confirmation.
                var placed = host.Call(new PlaceOrder
                {
                    Session = BookingJobHost.Session(user),
                    Order = new Order
                    {
                        UserAccountId = user, BillToAddressId = user, PaymentDetails = new PaymentDetails { PaymentMethod = PaymentMethod.banktransfer },
                        OrderDetails = new List<OrderDetail> { new OrderDetail { CourseId = BookingJobHost.Course("K2311"), ReservationMode = ReservationMode.Request, Attendants = new List<Attendant> { new Attendant(user, RegistrationLevel.Reservation) } } },
                    },
                });
                // A null ResponseStatus means the order was accepted without an error.
                Assert.Null(placed.ResponseStatus);
                // The queued item's due date is set one minute in the past while the first host is
                // still running, so it is already due when the second host starts.
                using (var db = host.Open())
                    db.UpdateOnly(() => new SqlMessageQueueItem { DueDate = DateTime.Now.AddMinutes(-1) }, x => x.ContentType == typeof(AutoConfirmReservation));
            }

            // The second start on the same database lets the worker, which polls at its start,
            // pick up the now-due item.
            using (var host = new BookingJobHost(database, configure: Confirm))
            using (var db = host.Open())
            {
                // Polls at most 100 × 100 ms, about 10 s, until the item is acked; Single fails if
                // there is not exactly one such item.
                for (var i = 0; i < 100 && !db.Single<SqlMessageQueueItem>(x => x.ContentType == typeof(AutoConfirmReservation)).Acked; i++)
                    Thread.Sleep(100);
                // Asserted again after the loop, so a timeout fails here instead of passing
                // silently.
                Assert.True(db.Single<SqlMessageQueueItem>(x => x.ContentType == typeof(AutoConfirmReservation)).Acked);
                // The reserved registration is the one confirmed, and charged as a booking; the course keeps one seat taken.
                Assert.Equal("A", db.Scalar<string>("select STATUS_1 from BELEGUNG where KNR = 'K2311' and TNR = 2311"));
                // ENTGELT and BET_OFFEN both hold the full fee, since nothing has been paid yet.
                Assert.Equal(80m, db.Scalar<decimal>("select ENTGELT from BELEGUNG where KNR = 'K2311' and TNR = 2311"));
                Assert.Equal(80m, db.Scalar<decimal>("select BET_OFFEN from BELEGUNG where KNR = 'K2311' and TNR = 2311"));
                // The debit (SOLL_IST 'S') payment rows for this registration must add up to the
                // fee once.
                Assert.Equal(80m, db.Scalar<decimal>("select sum(BETRAG) from ZAHLUNG where KNR = 'K2311' and TNR = 2311 and SOLL_IST = 'S'"));
                // Only one seat is taken after the reservation is confirmed.
                Assert.Equal(1, db.Scalar<int>("select TEIL_AKT from KURSE where NR = 'K2311'"));
            }
        }
    }
}
