using System;
using System.Collections.Generic;
using System.Threading;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>
    /// Job 23: a reservation request queues its automatic confirmation in the SQL job queue (ITEM_JOBS); once due, the
    /// queue worker of the running service confirms it. The participant gets the reservation and its confirmation by mail. The worker polls at its start, then every 30 s, so the test
    /// lets the due date pass and starts the service again.
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class BookingQueueTests
    {
        private static void Confirm(Settings settings) => settings.BookingOptions = new BookingOptions { RevisitReservationAction = AutoReservationMode.Confirm };

        [Fact]
        public void Job23_DueReservationIsConfirmedByTheQueueWorker()
        {
            var database = TestDatabases.CreateLissy();
            var user = BookingJobHost.Person(2301);
            string orderId;
            using (var host = new BookingJobHost(database, configure: Confirm))
            {
                using (var db = host.Open())
                {
                    db.ExecuteSql("insert into ADRESSEN (ADRESSEN_ID, VORNAME, NAME, EMAIL) values (2301, 'Anna', 'Muster', 'anna2301@example.org')");
                    db.ExecuteSql("insert into KURS (KURS_ID, KNR, TITEL1, STATUS, TN_MAX, TN_IST, TN_WL, BEGINN_D) values (2301, '231-1', 'Aquarellmalen', 'geplant', 10, 0, 0, @start)", new { start = DateTime.Today.AddMonths(2) });
                    db.ExecuteSql("insert into WEB (web_id, sid, freigabe, anmeldung, titel) values (2301, 2301, 'J', 'J', 'Aquarellmalen')");
                    db.ExecuteSql("insert into ERTRAG (ERTRAG_ID, ERTRAG_BEZ, ERTRAG_TYP, ertrag_neutral, ERTRAG_AKTIV) values (10, 'Kursgebühr', 'G', 'N', 'J')");
                    db.ExecuteSql("insert into ERTRAG2KURS (ERTRAG2KURS_ID, KURS_ID, ERTRAG_ID, PREIS, EBAS, STATUS, LFD) values (23011, 2301, 10, 60, 1, 'Zugeordnet', 1)");
                }
                var order = new Order
                {
                    UserAccountId = user,
                    BillToAddressId = user,
                    OrderDetails = new List<OrderDetail>
                    {
                        new OrderDetail { CourseId = BookingJobHost.Course(2301), ReservationMode = ReservationMode.Request, Attendants = new List<Attendant> { new Attendant(user, RegistrationLevel.Reservation) } }
                    },
                };
                var placed = host.Call(new PlaceOrder { Session = BookingJobHost.Session(user), Order = order });
                Assert.Null(placed.ResponseStatus);
                orderId = placed.Order.OrderId;
                Assert.Contains("Aquarellmalen", host.Smtp.Mail("anna2301@example.org", "Ihre Reservierung").TextBody);
                using (var db = host.Open())
                {
                    var job = db.Single<SqlMessageQueueItem>(x => x.ContentType == typeof(AutoConfirmReservation));
                    Assert.True(job.DueDate > DateTime.Now.AddDays(7));
                    db.UpdateOnly(() => new SqlMessageQueueItem { DueDate = DateTime.Now.AddMinutes(-1) }, x => x.Id == job.Id);
                }
            }

            using (var host = new BookingJobHost(database, configure: Confirm))
            using (var db = host.Open())
            {
                for (var i = 0; i < 100 && !db.Single<SqlMessageQueueItem>(x => x.ContentType == typeof(AutoConfirmReservation)).Acked; i++)
                    Thread.Sleep(100);
                Assert.True(db.Single<SqlMessageQueueItem>(x => x.ContentType == typeof(AutoConfirmReservation)).Acked);
                // The order is saved again as confirmed; the seat stays the one registration.
                Assert.Equal("Confirmation", db.Scalar<string>("select d.ReservationMode from ITEM_ORDERDETAILS d join ITEM_ORDERS o on o.Id = d.OrderId where o.OrderId = @orderId order by d.Id desc", new { orderId }));
                Assert.Equal("Angemeldet", db.Scalar<string>("select a.STATUS from ANMELDUNG a join ADRESSEN d on d.TEILN_ID = a.TEILN_ID where a.KURS_ID = 2301 and d.ADRESSEN_ID = 2301"));
                Assert.Contains("231-1 Aquarellmalen", host.Smtp.Mail("anna2301@example.org", "Bestätigung Ihrer Reservierung").TextBody);
                // The request and the confirmation are saved under the order's id: GetOrders answers the confirmation,
                // with the course's fee once.
                var confirmed = Assert.Single(host.Call(new GetOrders { Session = BookingJobHost.Session(user), OrderIds = new List<string> { orderId } }).Orders);
                Assert.Equal(ReservationMode.Confirmation, confirmed.OrderDetails[0].ReservationMode);
                Assert.Equal(60m, confirmed.TotalFees.TotalFee);
            }
        }
    }
}
