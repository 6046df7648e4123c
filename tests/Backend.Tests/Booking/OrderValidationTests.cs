/*
 * Reaches BookingService's non-public checks through reflection and compares the error codes they
 * leave on the order or its detail. Each test builds its order through CreateOrder, so user,
 * person, detail and fees share one shape across tests. Codes reduces each code to its last
 * dot-separated segment and joins them with commas, so an expected value also fixes the order in
 * which the checks report. The fee test instead calls ComputeFees on the detail and compares the
 * attendant's total with the detail's total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using Xunit;

namespace Backend.Tests.Booking
{
    /// <summary>
    /// The validation and fee rules of an incoming order that need no course database: the
    /// BookingService checks run on an order built by InternalOrder.Create, as the booking
    /// requests build it.
    /// </summary>
    public class OrderValidationTests
    {
        /// <summary>
        /// The same id is used for the account, its only person and the default attendant of
        /// CreateOrder.
        /// </summary>
        private static readonly GlobalId UserId = new GlobalId("V1", GlobalId.PersonType, "1");
        private static readonly GlobalId CourseId = new GlobalId("V1", GlobalId.CourseType, "42");
        /// <summary>
        /// The age test counts birth dates back from this course start.
        /// </summary>
        private static readonly DateTime CourseStart = new DateTime(2030, 6, 1);

        /// <summary>
        /// Without a detail, the order gets one detail for CourseId with the user as its only
        /// attendant. TotalFees stays null unless a total is given, and the bank account list is
        /// empty rather than null when no bank is passed.
        /// </summary>
        private static InternalOrder CreateOrder(CourseDetails course, OrderDetail detail = null, PaymentDetails payment = null,
            decimal? total = null, bool oneWay = false, DateTime? dateOfBirth = null, DiscountDetails discount = null, BankAccount bank = null)
        {
            var person = new Person { Id = UserId, FirstName = "Anna", LastName = "Muster", DateOfBirth = dateOfBirth, DefaultDiscountDetail = discount };
            var user = new UserAccount
            {
                Id = UserId,
                PersonList = new List<Person> { person },
                BankAccounts = bank == null ? new List<BankAccount>() : new List<BankAccount> { bank }
            };
            var order = new Order
            {
                OrderDetails = new List<OrderDetail> { detail ?? new OrderDetail { CourseId = CourseId, Attendants = new List<Attendant> { new Attendant(UserId) } } },
                PaymentDetails = payment,
                TotalFees = total.HasValue ? new BasicFee { TotalFee = total } : null
            };
            return InternalOrder.Create(user, order, false, oneWay, course);
        }

        /// <summary>
        /// The method is found by name only, among static and instance non-public members, so an
        /// overload would make GetMethod throw. The target is null for static methods. An exception
        /// inside the method arrives wrapped in TargetInvocationException.
        /// </summary>
        private static object Invoke(object target, string method, params object[] args) =>
            typeof(BookingService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target, args);

        /// <summary>
        /// Null errors give "", so "" in the test data means no errors. For example, codes ending
        /// in ".AccountHolderIdMissing" and ".IbanMissing" become
        /// "AccountHolderIdMissing,IbanMissing".
        /// </summary>
        private static string Codes(IEnumerable<ResponseError> errors) =>
            string.Join(",", (errors ?? Enumerable.Empty<ResponseError>()).Select(e => e.ErrorCode.Split('.').Last()));

        [Theory]
        [InlineData(null, RegistrationMode.ParticipantMode, "AgeRequired")]
        [InlineData(30, RegistrationMode.ParticipantMode, "")]
        [InlineData(10, RegistrationMode.ParticipantMode, "MinAgeRequired")]
        [InlineData(70, RegistrationMode.ParticipantMode, "MaxAgeExceeded")]
        [InlineData(null, RegistrationMode.Waiting, "")]
        public void AttendeeAgeMustFitTheCourseAtItsStart(int? ageAtStart, RegistrationMode mode, string expectedErrors)
        {
            var course = new CourseDetails { CourseId = CourseId.LocalId, MinAge = 18, MaxAge = 65, UnitOfAge = UnitOfAge.Years, StartDate = CourseStart };
            // The birth date lies one extra day before the anniversary, so the age at the start is
            // exactly the given number. For example, 30 lies inside the course's 18 to 65, while
            // 10 and 70 fall below and above it. Without a birth date, the date of birth stays
            // null.
            var order = CreateOrder(course, dateOfBirth: ageAtStart.HasValue ? CourseStart.AddYears(-ageAtStart.Value).AddDays(-1) : (DateTime?)null);
            var od = order.OrderDetails[0];
            // The mode is set after InternalOrder.Create. The Waiting row expects no error even
            // without a birth date.
            od.RegistrationMode = mode;

            Invoke(null, "ValidateAge", od, od.Attendants);

            Assert.Equal(expectedErrors, Codes(od.ValidationErrors));
        }

        [Theory]
        [InlineData("missing", false, "PaymentDetailsMissing", "")]
        [InlineData("missing", true, "", "")]
        [InlineData("none", false, "PaymentMethodMissing", "")]
        [InlineData("debit-no-account", false, "BankAccountIdMissing", "")]
        [InlineData("debit-bad-iban", false, "AccountHolderIdMissing,IbanMissing", "")]
        [InlineData("debit-ok", false, "", "")]
        [InlineData("changed", false, "PaymentMethodChanged", "")]
        [InlineData("epayment-too-much", false, "", "InvalidAmount")]
        [InlineData("epayment-rejected", false, "", "EpaymentRejected")]
        public void PaymentDetailsMustFitAnOrderWithFees(string scenario, bool oneWay, string expectedErrors, string expectedPaymentErrors)
        {
            // "missing" leaves all three null: no payment details, no bank, no earlier order.
            PaymentDetails payment = null;
            BankAccount bank = null;
            InternalOrder existing = null;
            switch (scenario)
            {
                case "none": payment = new PaymentDetails { PaymentMethod = PaymentMethod.none }; break;
                case "debit-no-account": payment = new PaymentDetails { PaymentMethod = PaymentMethod.debit }; break;
                case "debit-bad-iban":
                    // The bank account matches the payment's BankAccountId but has a short IBAN
                    // and no holder, so two codes are expected in that order.
                    bank = new BankAccount { Id = "7", Iban = "12345" };
                    payment = new PaymentDetails { PaymentMethod = PaymentMethod.debit, BankAccountId = "7" };
                    break;
                case "debit-ok":
                    bank = new BankAccount { Id = "7", Iban = "DE89370400440532013000", AccountHolderId = UserId };
                    payment = new PaymentDetails { PaymentMethod = PaymentMethod.debit, BankAccountId = "7" };
                    break;
                case "changed":
                    payment = new PaymentDetails { PaymentMethod = PaymentMethod.cash };
                    // The earlier order paid by bank transfer and the new one by cash, so the test
                    // expects a changed-method error.
                    existing = CreateOrder(new CourseDetails(), payment: new PaymentDetails { PaymentMethod = PaymentMethod.banktransfer });
                    break;
                case "epayment-too-much":
                case "epayment-rejected":
                    // The approved transaction carries 80 against the order total of 50. Both
                    // e-payment rows expect their code in PaymentErrors, not in ValidationErrors.
                    payment = new PaymentDetails
                    {
                        PaymentMethod = PaymentMethod.epayment,
                        EpaymentTransaction = new EpaymentTransactionInfo
                        {
                            ProviderName = "pay", PaymentMethod = "card", TransactionId = "T1", Amount = 80, Fee = 0,
                            State = scenario == "epayment-rejected" ? EpaymentTransactionState.Rejected : EpaymentTransactionState.Approved
                        }
                    };
                    break;
            }

            // A total of 50 gives the order fees, which is what makes payment details required in
            // the other rows.
            var order = CreateOrder(new CourseDetails(), payment: payment, total: 50, oneWay: oneWay, bank: bank);

            Invoke(null, "ValidatePaymentDetails", order, existing, false);

            Assert.Equal(expectedErrors, Codes(order.ValidationErrors));
            Assert.Equal(expectedPaymentErrors, Codes(order.PaymentErrors));
            // For a one-way order without payment details, the test expects no error and cash
            // filled in.
            if (scenario == "missing" && oneWay)
                Assert.Equal(PaymentMethod.cash, order.PaymentDetails.PaymentMethod);
        }

        [Theory]
        [InlineData("no-course", "CourseNotFound")]
        [InlineData("no-attendants", "AttendantsMissing")]
        [InlineData("coupon-without-value", "InvalidCouponValue,CourseNotFound")]
        public void OrderDetailsNeedACourseAndAttendants(string scenario, string expectedErrors)
        {
            var detail = new OrderDetail { CourseId = CourseId, Attendants = new List<Attendant> { new Attendant(UserId) } };
            var course = new CourseDetails { CourseId = CourseId.LocalId, Title = "Yoga" };
            switch (scenario)
            {
                case "no-course": course = null; break;
                case "no-attendants": detail.Attendants = null; break;
                // A coupon of value 0 without a course expects two codes, the coupon one first.
                case "coupon-without-value": course = null; detail.Type = OrderDetailType.Coupon; detail.CouponValue = 0; break;
            }

            var order = CreateOrder(course, detail);
            // The method is an instance method, so it needs a target. GetUninitializedObject makes
            // one without running the constructor, and every field of it stays at its default.
            var service = (BookingService)FormatterServices.GetUninitializedObject(typeof(BookingService));

            // The order has one detail, and its info is what the method checks.
            Invoke(service, "ValidateOrderDetails", order.GetOrderDetailInfos().First());

            Assert.Equal(expectedErrors, Codes(order.OrderDetails[0].ValidationErrors));
        }

        /// <summary>
        /// The undiscounted rows expect 200 from a regular fee of 100. A relative 10 gives 190 and
        /// an absolute 30 gives 170, but only when the fee is discountable, evaluation is not
        /// Disabled and the discount expires in the future.
        /// </summary>
        [Theory]
        [InlineData(DiscountType.relative, 10, true, DiscountMode.EvalAtCurrentDate, 1, 190)]
        [InlineData(DiscountType.absolute, 30, true, DiscountMode.EvalAtCurrentDate, 1, 170)]
        [InlineData(DiscountType.relative, 10, false, DiscountMode.EvalAtCurrentDate, 1, 200)]
        [InlineData(DiscountType.relative, 10, true, DiscountMode.Disabled, 1, 200)]
        [InlineData(DiscountType.relative, 10, true, DiscountMode.EvalAtCurrentDate, -1, 200)]
        public void PersonalDiscountReducesOnlyDiscountableFeesWhileValid(DiscountType type, int rate, bool feeDiscountable,
            DiscountMode discountMode, int expiresInDays, decimal expectedTotal)
        {
            var course = new CourseDetails
            {
                CourseId = CourseId.LocalId,
                DiscountEvalDateMode = discountMode,
                Fees = new List<CourseFee> { new CourseFee { RegularFee = 100, DiscountApplicable = feeDiscountable } }
            };
            // ExpiresAt is relative to today, so -1 days makes the discount already expired.
            var discount = new DiscountDetails { Id = "D", Justification = "Ermäßigung", Type = type, Rate = rate, Status = DiscountStatus.AlwaysEnabled, ExpiresAt = DateTime.Today.AddDays(expiresInDays) };
            var detail = new OrderDetail { CourseId = CourseId, Attendants = new List<Attendant> { new Attendant(UserId, RegistrationLevel.Normal, 2) } };
            var order = CreateOrder(course, detail, discount: discount);
            var od = order.OrderDetails[0];

            // Cash payment and default booking options. With a single attendant, the attendant's
            // total and the detail's total must be equal.
            od.ComputeFees(order.UserAccount, new PaymentDetails { PaymentMethod = PaymentMethod.cash }, new BookingOptions());

            Assert.Equal(expectedTotal, od.Attendants[0].Fees.TotalFee);
            Assert.Equal(expectedTotal, od.Fees.TotalFee);
        }
    }
}
