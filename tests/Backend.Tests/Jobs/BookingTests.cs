/*
 * Runs the booking jobs end to end through the class fixture, as the web platform would call them.
 * Each test seeds a participant and a course with raw SQL under a numeric id of its own, sends
 * requests through the host, and checks database rows, mail captured by the host, written files or
 * the raw response. Seed writes the data, OrderOf builds a one-course, one-attendant order for it,
 * and Place sends that order through PlaceOrder and fails on any reported error. The id (2001,
 * 2101, …) names the participant, the course ('K' plus the id) and the mail address, which keeps
 * tests apart in the fixture's single database. A second class runs on a database of its own,
 * configured with coupon options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.OrmLite;
using Backend.Tests.Service;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>The booking jobs (20-28) as the web platform calls them, on a running Privoria service.</summary>
    [Collection(ServiceHostTests.Collection)]
    public class BookingTests : IClassFixture<PrivoriaJobHost>
    {
        private readonly PrivoriaJobHost _host;

        public BookingTests(PrivoriaJobHost host)
        {
            _host = host;
        }

        /// <summary>A participant with a mail address and a course with one fee line, both with ids of their own.</summary>
        private (GlobalId User, GlobalId Course) Seed(int id, decimal fee = 80m)
        {
            using (var db = _host.Open())
            {
                db.ExecuteSql("insert into TEILNEHM (NR, NAME, VORNAME, GEBDAT) values (@id, 'Muster', 'Anna', @born)", new { id, born = new DateTime(1980, 5, 17) });
                db.ExecuteSql("insert into KOMMUNIKATION (ID, NR, Typ, Art, Wert) values (@id, @id, 'T', 'E', @mail)", new { id, mail = $"anna{id}@example.org" });
                // The course starts two months after today, so it lies in the future whenever the
                // test runs. It has room for 10 with nobody booked yet.
                db.ExecuteSql("insert into KURSE (NR, TITEL, TEIL_MAX, TEIL_AKT, BEGINN_DAT) values (@nr, 'Aquarellmalen', 10, 0, @start)", new { nr = "K" + id, start = DateTime.Today.AddMonths(2) });
                // One fee line, 80 by default. The 80 total, the 80,00 EUR in the mail and the 80
                // payment in later tests all come from this line.
                db.ExecuteSql("insert into KURS_GEB (KNR, BEZEICHNUNG, GEBUEHR, SCHLUESSEL) values (@nr, 'Kursgebühr', @fee, 1)", new { nr = "K" + id, fee });
            }
            // Returns GlobalIds built by BookingJobHost for the NR values written above.
            return (BookingJobHost.Person(id), BookingJobHost.Course("K" + id));
        }

        /// <summary>
        /// A new Guid as OrderId keeps orders apart. The user is at once account, bill-to address
        /// and the only attendant, and bank transfer is the default payment.
        /// </summary>
        private static Order OrderOf(GlobalId user, GlobalId course) => new Order
        {
            OrderId = Guid.NewGuid().ToString(),
            UserAccountId = user,
            BillToAddressId = user,
            PaymentDetails = new PaymentDetails { PaymentMethod = PaymentMethod.banktransfer },
            OrderDetails = new List<OrderDetail> { new OrderDetail { CourseId = course, RegistrationMode = RegistrationMode.Online, Attendants = new List<Attendant> { new Attendant(user) } } },
        };

        /// <summary>Seeds the participant and course of the id and books them through PlaceOrder.</summary>
        private (GlobalId User, GlobalId Course, Order Order) Place(int id, PaymentMethod payment = PaymentMethod.banktransfer)
        {
            var (user, course) = Seed(id);
            var order = OrderOf(user, course);
            // The payment method is set after OrderOf so that the epayment test reuses the same
            // order shape.
            order.PaymentDetails.PaymentMethod = payment;
            var placed = _host.Call(new PlaceOrder { Session = BookingJobHost.Session(user), Order = order });
            // A non-null ResponseStatus means the service reported an error. The returned order is
            // the service's copy, which carries what it filled in, such as the attendant's
            // InternalId that Job26 reads.
            Assert.Null(placed.ResponseStatus);
            return (user, course, placed.Order);
        }

        private int Scalar(string sql, object args = null) => Scalar<int>(sql, args);

        /// <summary>
        /// Opens a fresh connection for each query. The int overload above forwards here.
        /// </summary>
        private T Scalar<T>(string sql, object args = null)
        {
            using (var db = _host.Open())
                return db.Scalar<T>(sql, args);
        }

        [Fact]
        public void Job20_CreatedOrderIsValidatedWithTheCourseFees()
        {
            var (user, course) = Seed(2001);
            var session = BookingJobHost.Session(user);

            // CreateOrder builds the order from the course ids alone, and its result goes back
            // unchanged to ValidateOrder.
            var created = _host.Call(new CreateOrder { Session = session, CourseIds = new List<GlobalId> { course } });
            var validated = _host.Call(new ValidateOrder { Session = session, Order = created.Order });

            Assert.Equal(user, created.UserAccount.Id);
            Assert.Null(validated.ResponseStatus);
            // The total equals the single seeded fee line of 80.
            Assert.Equal(80m, validated.Order.TotalFees.TotalFee);
            // There is one status update, for the one course in the order.
            Assert.Equal(course, Assert.Single(validated.StatusUpdates).GlobalId);
        }

        [Fact]
        public void Job21_PlacedOrderIsBookedSavedAndConfirmedByMail()
        {
            var (user, course) = Seed(2101);

            var placed = _host.Call(new PlaceOrder { Session = BookingJobHost.Session(user), Order = OrderOf(user, course) });

            Assert.Null(placed.ResponseStatus);
            using (var db = _host.Open())
            {
                // The booking row links course K2101 to participant 2101. The stored order and one
                // queued confirmation mail job are checked alongside it.
                Assert.Equal("A", db.Scalar<string>("select STATUS_1 from BELEGUNG where KNR = 'K2101' and TNR = 2101"));
                Assert.Equal(1, db.Scalar<int>("select count(*) from ITEM_ORDERS where OrderId = @id", new { id = placed.Order.OrderId }));
                Assert.Equal(1, db.Scalar<int>("select count(*) from ITEM_JOBS_MAIL where TemplateName = 'booking_confirmation.tmpl'"));
            }
            // The confirmation to the participant and the booking log to the notification recipient.
            var confirmation = _host.Smtp.Mail("anna2101@example.org", "Buchungsbestätigung");
            Assert.Contains("Guten Tag Anna Muster", confirmation.TextBody);
            Assert.Contains("K2101 Aquarellmalen", confirmation.TextBody);
            Assert.Contains("Gesamtbetrag: 80,00 EUR", confirmation.TextBody);
            // Looks up the booking log by recipient, subject and the order id. The result is not
            // inspected further.
            _host.Smtp.Mail(BookingJobHost.LogRecipient, "Buchung: Anna Muster", placed.Order.OrderId);
        }
    
        [Fact]
        public void Job21_OneWayOrderFromTheBrokerIsBooked()
        {
            var (user, course) = Seed(2102);

            // Publish sends the request over the message queue instead of calling the service
            // directly, so the booking appears later, not on return.
            _host.Publish(new PlaceOneWayUserOrder { Session = BookingJobHost.Session(user), Order = OrderOf(user, course) });

            // Polls every 100 ms for at most 100 rounds, about 10 seconds, and stops as soon as
            // the booking row exists. If it never appears, the assertion below fails.
            for (var i = 0; i < 100 && Scalar("select count(*) from BELEGUNG where KNR = 'K2102' and TNR = 2102") == 0; i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal("A", Scalar<string>("select STATUS_1 from BELEGUNG where KNR = 'K2102' and TNR = 2102"));
        }

        [Fact]
        public void Job21_SupervisedOrderWritesTheXmlWithAFurtherAttendantWithoutPerson()
        {
            var (user, course) = Seed(2103);
            var order = OrderOf(user, course);
            // A further attendant that is none of the account's persons: a further registration without master data.
            order.OrderDetails[0].Attendants.Add(new Attendant(BookingJobHost.Person(2199)));
            // The XML goes to OrdersXml below the program folder, which keeps the files of earlier runs.
            var folder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OrdersXml");
            // Lists the files that already exist (none when the folder is missing) so that only
            // files written by this call are read below.
            var earlier = System.IO.Directory.Exists(folder) ? System.IO.Directory.GetFiles(folder) : new string[0];

            _host.Call(new PlaceOneWayUserSupervisedOrder { Session = BookingJobHost.Session(user), Order = order });

            // Exactly one of the new files must name course K2103. The predicate lets other new
            // files exist beside it.
            var xml = Assert.Single(System.IO.Directory.GetFiles(folder).Except(earlier).Select(System.IO.File.ReadAllText), x => x.Contains("<KURSNUMMER>K2103</KURSNUMMER>"));
            // The attendant without master data shows up as a WEITERANM element.
            Assert.Contains("<WEITERANM>", xml);
            // The order counts as completed, and its protocol holds no course error for the XML.
            Assert.Equal("Completed", Scalar<string>("select BookingStatus from ITEM_ORDERS where OrderId = @id", new { id = order.OrderId }));
            Assert.DoesNotContain("error.booking.xml.course", Scalar<string>("select Protocols from ITEM_ORDERS where OrderId = @id", new { id = order.OrderId }));
        }

        [Fact]
        public void Job22_PortalOrdersAreSavedAsPortalRegistrations()
        {
            var (user, course) = Seed(2201);
            // A portal session of person 1 with the PortalUser role, acting for the seeded user,
            // who is named as UserAccountId.
            var portal = BookingJobHost.Session(BookingJobHost.Person(1), UserAccountRole.PortalUser);
            // The platform's order names the course with its data (cmx: a course of the platform).
            var order = OrderOf(user, new GlobalId("9", GlobalId.CourseType, "cmx42"));
            // The course data travels inside the order. Its title shows up in the confirmation,
            // and its end date of 20 May 2031 goes with the BillingKey checked below.
            order.OrderDetails[0].Course = new CourseDetails { CourseId = "cmx42", Title = "Yoga online", RegularFee = 40m, EndDate = new DateTime(2031, 5, 20) };

            var saved = _host.Call(new SavePortalOrder { Session = portal, UserAccountId = user, Tan = "P2201", Orders = new List<Order> { order } });

            Assert.Equal(user, saved.UserAccountId);
            Assert.Equal(1, Scalar("select count(*) from ITEM_JOBS_MAIL where TemplateName = 'booking_confirmation_portal_overview.tmpl'"));
            Assert.Contains("Yoga online", _host.Smtp.Mail("anna2201@example.org", "Buchungsbestätigung").TextBody);
            Assert.Equal(1, Scalar("select count(*) from ITEM_PORTAL_ORDERS where OrderId = @id", new { id = order.OrderId }));
            // An end date in May 2031 is expected as BillingKey 2031Q2, May being in the second
            // quarter.
            Assert.Equal("2031Q2", Scalar<string>("select BillingKey from ITEM_PORTAL_REGS where OrderId = @id", new { id = order.OrderId }));
        }

        [Fact]
        public void Job24_EpaymentIsAcceptedForThePlacedOrder()
        {
            // Places an epayment order for the 80 fee from Seed.
            var (user, _, order) = Place(2401, PaymentMethod.epayment);

            // The accepted transaction covers the full 80 with no fee.
            var accepted = _host.Call(new AcceptPayment
            {
                OrderId = order.OrderId,
                Epayment = new EpaymentTransactionInfo { ProviderName = "PayOne", PaymentMethod = "CreditCard", TransactionId = "T2401", State = EpaymentTransactionState.Accepted, Amount = 80m, Fee = 0m },
            });

            Assert.Null(accepted.ResponseStatus);
            // Sums the payment rows with SOLL_IST 'I' joined to participant 2401's bookings.
            // Paying 80 against 80 due leaves BET_OFFEN at 0.
            Assert.Equal(80m, Scalar<decimal>("select sum(z.BETRAG) from ZAHLUNG z join BELEGUNG b on b.ID = z.BELEGID where b.TNR = 2401 and z.SOLL_IST = 'I'"));
            Assert.Equal(0m, Scalar<decimal>("select BET_OFFEN from BELEGUNG where TNR = 2401"));
            // The stored order keeps the payment.
            Assert.Equal("T2401", _host.Call(new GetOrder { Session = BookingJobHost.Session(user), OrderId = order.OrderId }).Order.PaymentDetails.EpaymentTransaction?.TransactionId);
            Assert.Equal("Completed", Scalar<string>("select PaymentStatus from ITEM_ORDERS where OrderId = @id", new { id = order.OrderId }));
        }

        [Fact]
        public void Job25_PlacedOrderIsFoundByTokenStatusAndHistory()
        {
            var (user, course, order) = Place(2501);
            var session = BookingJobHost.Session(user);

            var byId = _host.Call(new GetOrder { Session = session, OrderId = order.OrderId });
            var history = _host.Call(new GetUserAccountBookingHistory { Session = session });
            // The registration status is requested with the IntegrationService role, naming both
            // course and person.
            var status = _host.Call(new GetRegistrationStatus { Session = BookingJobHost.Session(user, UserAccountRole.IntegrationService), CourseId = course, PersonId = user });

            Assert.Equal(course, Assert.Single(byId.Order.OrderDetails).CourseId);
            // Participant 2501 has only this one order, so the history holds a single entry.
            Assert.Equal(order.OrderId, Assert.Single(history.Orders).OrderId);
            Assert.NotEmpty(status.Status);
        }

        [Fact]
        public void Job26_RegistrationCancellationIsMailedToUserAndOrganizerOnce()
        {
            var (user, _, order) = Place(2601);
            // The placed order returns the attendant's registration id as a string, which is
            // parsed to the int the cancellation request takes.
            var registration = int.Parse(order.OrderDetails[0].Attendants[0].InternalId);
            var request = new RegistrationCancellation { Session = BookingJobHost.Session(user), UserAccountId = user, InternalRegistrationId = registration, Note = "Umzug" };

            _host.Call(request);
            // The repeat goes through Send, which returns the HTTP status together with the body
            // instead of failing the test.
            var (status, again) = _host.Send(request);

            // Exactly one user cancellation mail job exists for this registration, even after two
            // requests.
            Assert.Equal(1, Scalar("select count(*) from ITEM_JOBS_MAIL where TemplateName = 'registration_cancellation_user.tmpl' and DataContextId = @registration", new { registration }));
            Assert.Contains("Aquarellmalen", _host.Smtp.Mail("anna2601@example.org", "Ihre Abmeldung").TextBody);
            _host.Smtp.Mail(BookingJobHost.LogRecipient, "Abmeldung: Anna Muster", $"(Anmeldung {registration})");
            // The second request is answered with status 500 and MailSendWithoutSuccess, which
            // matches the single mail job counted above.
            Assert.Equal(500, status);
            Assert.Equal("MailSendWithoutSuccess", again.ResponseStatus.ErrorCode);
        }

        /// <summary>A one-page PDF that shows the text (Helvetica), with its cross-reference table.</summary>
        private static string TextPdf(string text)
        {
            // The content stream draws the text at position 72, 720 in 12 pt font F1. Its length
            // is 31 characters plus the text, e.g. 53 for "Teilnahmenachweis 2701", and goes into
            // /Length.
            var content = $"BT /F1 12 Tf 72 720 Td ({text}) Tj ET";
            // Objects 1 to 5 in order: catalog, page tree, page, content stream and font. The
            // references 2 0 R, 3 0 R, 4 0 R and 5 0 R depend on this order.
            var objects = new[] { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var pdf = new System.Text.StringBuilder("%PDF-1.4\n");
            // Records each object's offset before appending it. The first object starts at 9, just
            // after the 9-character header.
            var offsets = objects.Select((o, i) => { var at = pdf.Length; pdf.Append($"{i + 1} 0 obj\n{o}\nendobj\n"); return at; }).ToList();
            var xref = pdf.Length;
            // The xref table has one free entry plus one entry per object (6 for 5 objects). Each
            // offset is padded to 10 digits, e.g. 0000000009.
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n").Append(string.Concat(offsets.Select(at => $"{at:D10} 00000 n \n")));
            // startxref points at the xref keyword, whose position was taken before the table was
            // appended.
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            // ASCII keeps one byte per character, so offsets counted in characters match byte
            // offsets. Characters outside ASCII would become '?'.
            return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(pdf.ToString()));
        }

        [Fact]
        public void Job27_UploadedAttachmentIsReadAndKeptUntilDeleted()
        {
            // No person or course K2701 is seeded, and the attachment call succeeds with these ids
            // as given.
            var user = BookingJobHost.Person(2701);

            // Ocr true asks for text recognition. The expected OcrText is exactly the string
            // TextPdf draws.
            var added = _host.Call(new AddAttachment { FileName = "Nachweis.pdf", PersonId = user, CourseId = BookingJobHost.Course("K2701"), Purpose = "Nachweis", Data64 = TextPdf("Teilnahmenachweis 2701"), Ocr = true });
            _host.Call(new DeleteAttachment { Id = added.Attachment.Id });

            Assert.Equal("Nachweis.pdf", added.Attachment.FileName);
            Assert.Equal("Teilnahmenachweis 2701", added.Attachment.OcrText);
            // After the delete, the attachment's file at FullPath no longer exists.
            Assert.False(System.IO.File.Exists(added.Attachment.FullPath));
        }

        [Fact]
        public void Job28_OrderStatisticsCountThePlacedOrders()
        {
            var (_, _, order) = Place(2801);
            var admin = BookingJobHost.Session(BookingJobHost.Person(1), UserAccountRole.ServiceManagement);

            // Statistics over the last day must include the completed order that Place just made.
            var stats = _host.Call(new GetOrderStats { Session = admin, ForLastNDays = 1 }).OrderStats;
            // The erroneous orders may come back null, hence the empty-list fallback below.
            var errors = _host.Call(new GetErroneousOrders()).Orders;

            Assert.Contains(stats, x => x.BookingStatus == BookingStatus.Completed && !x.Guest && x.Count > 0);
            Assert.DoesNotContain(errors ?? new List<ExtendedOrder>(), x => x.OrderId == order.OrderId);
        }

        [Fact]
        public void Job28_DebitOrderWithoutBankAccountIdIsRepairedFromItsMail()
        {
            var (user, course) = Seed(2802);
            using (var db = _host.Open())
                db.ExecuteSql("insert into STAMMBV (id, typ, nr, iban, lfd) values (2802, 'T', 2802, 'DE89370400440532013000', 1)");
            var order = OrderOf(user, course);
            order.PaymentDetails = new PaymentDetails { PaymentMethod = PaymentMethod.debit, BankAccountId = "2802" };
            _host.Call(new PlaceOrder { Session = BookingJobHost.Session(user), Order = order });
            // No debit code is configured: the registration is stored as L, which reads back as debit.
            Assert.Equal("L", Scalar<string>("select ZAHLART from BELEGUNG where KNR = 'K2802' and TNR = 2802"));
            // The stored order lost its account id; its confirmation mail still holds the account.
            using (var db = _host.Open())
                db.ExecuteSql("update ITEM_ORDERS set PaymentDetails = '{PaymentMethod:debit,BankAccountId:0}' where OrderId = @id", new { id = order.OrderId });

            _host.Call(new FixCorruptBankData());
            // The typed result of the call is not used. The raw body of the last response is
            // parsed instead.
            var fixedData = _host.LastBody.FromJson<FixCorruptBankDataResponse>();

            // One existing account was found and no errors occurred.
            Assert.Equal((1, 0), (fixedData.ExistingBankAccountsCount, fixedData.Errors));
            Assert.Equal("{PaymentMethod:debit,BankAccountId:2802}", Scalar<string>("select PaymentDetails from ITEM_ORDERS where OrderId = @id", new { id = order.OrderId }));
            // The order still has exactly one attendant row after the repair.
            Assert.Equal(1, Scalar("select count(*) from ITEM_ATTS a join ITEM_ORDERDETAILS d on d.Id = a.OrderDetailsId join ITEM_ORDERS o on o.Id = d.OrderId where o.OrderId = @id", new { id = order.OrderId }));
        }
    }

    /// <summary>Job 24 on a running Privoria service whose credit converts to vouchers of the course K2490.</summary>
    [Collection(ServiceHostTests.Collection)]
    public class BookingCouponTests : IClassFixture<BookingCouponTests.Host>
    {
        /// <summary>
        /// A host of its own on a separate database, so the coupon options (OrderRetentionYears 2
        /// and coupon course K2490) do not affect the other booking tests.
        /// </summary>
        public sealed class Host : BookingJobHost
        {
            public Host() : base(TestDatabases.CreatePrivoria("jobs_booking_coupon"), configure: s => s.UserAccountOptions = new UserAccountOptions { OrderRetentionYears = 2, BalanceConversionCouponCourseId = "K2490" }) { }
        }

        private readonly Host _host;

        public BookingCouponTests(Host host)
        {
            _host = host;
        }

        /// <summary>Job 24: 25 EUR of credit (TEILNEHM.GUTHABEN and its entry on the credit account) become a voucher whose registration the credit pays in full.</summary>
        [Fact]
        public void Job24_ConvertBalanceToCouponPaysTheVoucherWithTheCredit()
        {
            using (var db = _host.Open())
            {
                // Participant 2402 holds 25 of credit in GUTHABEN, matched by one 25 credit entry
                // in ZAHLUNG whose BELEGID 0 ties it to no booking.
                db.ExecuteSql("insert into TEILNEHM (NR, NAME, VORNAME, GUTHABEN) values (2402, 'Guthaben', 'Anna', 25)");
                db.ExecuteSql("insert into KOMMUNIKATION (ID, NR, Typ, Art, Wert) values (2402, 2402, 'T', 'E', 'anna2402@example.org')");
                db.ExecuteSql("insert into ZAHLUNG (ID, TNR, TYP, ART, SOLL_IST, BELEGID, TEXT, BETRAG, DP) values (SEQ_GEN_ZAHLUNG.nextval, 2402, 'T', 'G', '', 0, 'Guthaben aus Abmeldung', 25, 'F')");
                // K2490 is the coupon course named in the options, with ample room and a fee line
                // of 0.
                db.ExecuteSql("insert into KURSE (NR, TITEL, TEIL_MAX, TEIL_AKT) values ('K2490', 'Gutschein aus Guthaben', 999, 0)");
                db.ExecuteSql("insert into KURS_GEB (KNR, BEZEICHNUNG, GEBUEHR, SCHLUESSEL) values ('K2490', 'Gutschein', 0, 1)");
            }
            var user = BookingJobHost.Person(2402);

            // A portal-user session converts the participant's own balance.
            var coupon = _host.Call(new ConvertBalanceToCoupon { Session = BookingJobHost.Session(user, UserAccountRole.PortalUser), UserAccountId = user }).Coupon;

            // The coupon carries the full 25, and its booking of K2490 has nothing left open.
            Assert.Equal(25m, coupon.TotalCredit);
            using (var db = _host.Open())
                Assert.Equal(0m, db.Scalar<decimal>("select BET_OFFEN from BELEGUNG where KNR = 'K2490' and TNR = 2402"));
        }
    }
}
