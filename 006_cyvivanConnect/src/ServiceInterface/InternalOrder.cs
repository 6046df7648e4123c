/*
 * Maps an order between its incoming request shape and a stored row in the ITEM_ORDERS table, and
 * answers questions about its contents and status. Create builds the row from an Order plus the
 * owning UserAccount and hands every detail the same lazily created StatusManager. ToOrder and
 * ToExtendedOrder copy the fields back out through PopulateOrder, and PopulateExtOrder adds the
 * status fields for the extended form. Members marked Ignore and IgnoreDataMember are computed on
 * each read and are neither stored nor serialized. The Aggregate methods roll per-detail results
 * up into order-level statuses, and GetAllValidationErrors and ToResponseStatus also recompute
 * ValidationStatus as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Alias binds the class to the ITEM_ORDERS table, and TABLE_NAME holds the same string as a
    /// constant.
    /// </summary>
    [Alias("ITEM_ORDERS")]
    public class InternalOrder : ExtendedOrderBase<InternalOrderDetail, InternalAttendant>, IHasId<long>, IHasPaymentStatus, IHasOrderStatus, IHasStatus, IHasErrors
    {
        /// <summary>
        /// Read once when the type initializes, from the executing assembly's version; Create
        /// stamps it into WS_Version on every new order.
        /// </summary>
        public static readonly string wsVersion =
            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public const string TABLE_NAME = "ITEM_ORDERS";

        /// <summary>
        /// Backing field for StatusManager, filled on first access rather than in a constructor.
        /// </summary>
        private StatusManager _statusManager;

        [DataMember]
        [AutoIncrement]
        public long Id { get; set; }

        [Ignore]
        [IgnoreDataMember]
        public StatusManager StatusManager
        {
            get
            {
                // Creating the instance on first use means every detail registered in Create
                // receives this same instance, and SetProtocolCount writes into it.
                if (_statusManager == null)
                {
                    _statusManager = new StatusManager();
                }

                return _statusManager;
            }
        }

        [Ignore]
        [IgnoreDataMember]
        public IHasStatus MainModule
        {
            // The order itself never has a main module, so this always returns null.
            get { return null; }
        }

        /// <summary>
        /// DataMember together with Ignore means Link travels in API payloads but has no column in
        /// the table.
        /// </summary>
        [DataMember]
        [Ignore]
        [ApiMember(Name = "Link", IsRequired = true, Description = "Link to order on homepage", DataType = "string")]
        public override string Link { get; set; }

        [Ignore]
        [IgnoreDataMember]
        public Person UserAccountPerson
        {
            get { return UserAccount.GetUserAccountPerson<Person>(); }
        }

        [Ignore]
        [IgnoreDataMember]
        public BankAccount BankAccount
        {
            get
            {
                // A bank account is looked up only for debit payments that name a BankAccountId;
                // any other payment method, or a missing id, gives null.
                if (PaymentDetails != null && PaymentDetails.PaymentMethod == PaymentMethod.debit &&
                    !string.IsNullOrEmpty(PaymentDetails.BankAccountId))
                {
                    return UserAccount.GetBankAccount(this);
                }

                return null;
            }
        }

        [Ignore]
        [IgnoreDataMember]
        public Person Debtor
        {
            // Prefers the bank account holder and falls back to the account's own person. Each
            // read evaluates the BankAccount getter twice, and each evaluation calls into
            // UserAccount again.
            get { return BankAccountHolderPerson ?? UserAccountPerson; }
        }

        [Ignore]
        [IgnoreDataMember]
        public Person BankAccountHolderPerson
        {
            get
            {
                if (BankAccount != null)
                {
                    return UserAccount.GetBankAccountHolder(BankAccount);
                }

                return null;
            }
        }

        [Ignore]
        [IgnoreDataMember]
        public Person BillingRecipientPerson
        {
            // Resolves the billing recipient from BillToAddressId on each read; nothing is cached.
            get { return UserAccount.GetBillingRecipient(BillToAddressId); }
        }

        [Ignore]
        [IgnoreDataMember]
        public Person ConfirmReservationPerson
        {
            get
            {
                // An empty ConfirmationBy short-circuits to null without asking UserAccount.
                if (!ConfirmationBy.IsEmpty())
                {
                    return UserAccount.GetPerson(ConfirmationBy);
                }

                return null;
            }
        }

        /// <summary>
        /// Builds a new row from an incoming order. The passed order is changed in place: a missing
        /// OrderDate becomes the local DateTime.Now and an empty OrderId becomes a new GUID string,
        /// so the caller sees the same values that are stored. courseDetails are matched to the
        /// details by position.
        /// </summary>
        public static InternalOrder Create(UserAccount userAccount, Order order, bool guest = false, bool oneway = false,
            params CourseDetails[] courseDetails)
        {
            if (!order.OrderDate.HasValue)
            {
                order.OrderDate = DateTime.Now;
            }

            if (string.IsNullOrEmpty(order.OrderId))
            {
                order.OrderId = Guid.NewGuid().ToString();
            }

            var internalOrder = new InternalOrder
            {
                OrderId = order.OrderId,
                OrderDate = order.OrderDate,
                Culture = order.Culture,
                Rollback = order.Rollback,
                Token = order.Token,
                ConfirmationBy = order.ConfirmationBy,
                ConfirmationBaseLink = order.ConfirmationBaseLink,
                Tan = order.Tan,
                UserAccountId = userAccount.Id,
                BillToAddressId = order.BillToAddressId,
                Guest = guest,
                OneWay = oneway,
                PaymentDetails = order.PaymentDetails,
                RedeemedCoupons = order.RedeemedCoupons,
                RedeemedPromotions = order.RedeemedPromotions,
                TotalFees = order.TotalFees,
                Note = order.Note.Truncate(7500, true),
                InternalNote = order.InternalNote.Truncate(7500, true),
                UserAccount = userAccount,
                WS_Version = wsVersion,
                IPv4 = order.IPv4.Truncate(15),
                Newsletter = order.Newsletter,
                PrivacyPolicy = order.PrivacyPolicy,
                NewsletterPostal = order.NewsletterPostal,
                Survey = order.Survey,
                Attachments = order.Attachments,
                Link = order.Link,
                Referrer = order.Referrer.Truncate(100),
                SubmittedBy = order.SubmittedBy,
                Channel = order.Channel,
                PortalInvoiceName = order.PortalInvoiceName
            };

            // When the incoming OrderDetails is null, the new order's OrderDetails keeps whatever
            // value the base class gives it.
            if (order.OrderDetails != null)
            {
                // Null entries are dropped before conversion, so indexes shift. For details [A,
                // null, B] with courseDetails [c1, c2], A gets c1 and B gets c2.
                internalOrder.OrderDetails =
                    order.OrderDetails.Where(x => x != null).Select(orderDetail =>
                        InternalOrderDetail.Create(userAccount, orderDetail)).ToList();

                for (var i = 0; i < internalOrder.OrderDetails.Count; i++)
                {
                    // Every detail shares the order's single StatusManager.
                    internalOrder.OrderDetails[i].RegisterStatusManager(internalOrder.StatusManager);

                    // Extra course details are ignored. When fewer are passed than there are
                    // details, the later details keep their Course unset.
                    if (i < courseDetails.Length)
                    {
                        internalOrder.OrderDetails[i].Course = courseDetails[i];
                    }
                }
            }

            return internalOrder;
        }

        /// <summary>
        /// Pushes the order's UserAccount down into each detail. It does nothing when there are no
        /// details or no account.
        /// </summary>
        public void SetUserAccount()
        {
            if (OrderDetails.NotNullOrEmpty() && UserAccount != null)
            {
                foreach (var orderDetail in OrderDetails)
                {
                    orderDetail.SetUserAccount(UserAccount);
                }
            }
        }

        public Order ToOrder(bool includeCourseDetails = false)
        {
            var o = new Order();
            // ToOrder differs from ToExtendedOrder only in that the caller chooses whether course
            // details are included.
            PopulateOrder(o, includeCourseDetails);
            return o;
        }

        public ExtendedOrder ToExtendedOrder()
        {
            var extOrder = new ExtendedOrder();
            // The extended form always omits course details, then PopulateExtOrder adds the
            // status, error and version fields.
            PopulateOrder(extOrder, false);
            PopulateExtOrder(extOrder);

            return extOrder;
        }

        /// <summary>
        /// Copies the fields shared by both output shapes. Details are converted with
        /// ToOrderDetail(includeCourseDetails, true).
        /// </summary>
        private void PopulateOrder(OrderBase<OrderDetail, Attendant> o, bool includeCourseDetails = false)
        {
            o.OrderId = OrderId;
            o.OrderDate = OrderDate;
            o.Culture = Culture;
            o.Rollback = Rollback;
            o.Guest = Guest;
            o.Tan = Tan;

            o.UserAccountId = UserAccountId;
            o.BillToAddressId = BillToAddressId;
            o.PaymentDetails = PaymentDetails;
            o.RedeemedCoupons = RedeemedCoupons;
            o.RedeemedPromotions = RedeemedPromotions;
            o.TotalFees = TotalFees;

            o.Note = Note;
            o.InternalNote = InternalNote;
            o.Token = Token;
            o.ConfirmationBy = ConfirmationBy;
            o.ConfirmationBaseLink = ConfirmationBaseLink;
            // An empty detail list is written out as null, not as an empty list.
            o.OrderDetails = OrderDetails.NotNullOrEmpty()
                ? OrderDetails.Select(x => x.ToOrderDetail(includeCourseDetails, true)).ToList()
                : null;

            o.IPv4 = IPv4;
            o.Newsletter = Newsletter;
            o.NewsletterPostal = NewsletterPostal;
            o.Attachments = Attachments;
            o.PrivacyPolicy = PrivacyPolicy;
            o.Survey = Survey;
            o.Referrer = Referrer;
            o.SubmittedBy = SubmittedBy;
            o.Channel = Channel;
        }

        /// <summary>
        /// Copies the fields that exist only on ExtendedOrder, including the three error lists and
        /// the web service version and instance id.
        /// </summary>
        private void PopulateExtOrder(ExtendedOrder extOrder)
        {
            extOrder.OneWay = OneWay;
            extOrder.UserAccount = UserAccount;
            extOrder.ValidationStatus = ValidationStatus;
            extOrder.BookingStatus = BookingStatus;
            extOrder.PaymentStatus = PaymentStatus;
            extOrder.Protocols = Protocols;
            extOrder.ValidationErrors = ValidationErrors;
            extOrder.BookingErrors = BookingErrors;
            extOrder.PaymentErrors = PaymentErrors;
            extOrder.MandateCreated = MandateCreated;
            extOrder.MandateRequested = MandateRequested;

            extOrder.WS_Version = WS_Version;
            extOrder.WS_InstanceId = WS_InstanceId;
        }

        /// <summary>
        /// Sums Quantity over all attendants of all details, skipping details with no attendants.
        /// For example, details with attendant quantities [2, 1] and [3] give 6, and no details
        /// gives 0.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public int TotalRequiredQty =>
            OrderDetails.NotNullOrEmpty()
                ? OrderDetails
                    .Where(x => x.Attendants.NotNullOrEmpty()).Sum(od => od.Attendants.Sum(x => x.Quantity))
                : 0;

        [Ignore]
        [IgnoreDataMember]
        public int TotalBookedQty =>
            OrderDetails.NotNullOrEmpty()
                ? OrderDetails
                    .Where(x => x.Attendants.NotNullOrEmpty()).Sum(od =>
                        od.Attendants.Where(x => x.RegistrationLevel == RegistrationLevel.Normal).Sum(x => x.Quantity))
                : 0;

        [Ignore]
        [IgnoreDataMember]
        public bool HasCoupon => OrderDetails.Safe().Any(od => od.Type.HasFlag(OrderDetailType.Coupon));

        /// <summary>
        /// All returns true on an empty sequence, so with an empty detail list every HasOnly
        /// property based on All reports true.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyCoupon => OrderDetails.Safe().All(od => od.Type.HasFlag(OrderDetailType.Coupon));

        [Ignore]
        [IgnoreDataMember]
        public bool HasCourse => OrderDetails.Safe().Any(od => od.Type.HasFlag(OrderDetailType.Course));

        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyCourse => OrderDetails.Safe().All(od => od.Type.HasFlag(OrderDetailType.Course));

        [Ignore]
        [IgnoreDataMember]
        public bool HasProduct => OrderDetails.Safe().Any(od => od.Type.HasFlag(OrderDetailType.Product));

        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyProduct => OrderDetails.Safe().All(od => od.Type.HasFlag(OrderDetailType.Product));

        /// <summary>
        /// A null or empty levels array returns false before any detail is checked. Each detail
        /// decides itself how articleType and levels match.
        /// </summary>
        public bool HasRegistrationLevel(OrderDetailType articleType, params RegistrationLevel[] levels)
        {
            if (levels.IsNullOrEmpty())
            {
                return false;
            }

            return OrderDetails.Safe().Any(od => od.HasRegistrationLevel(articleType, levels));
        }

        /// <summary>
        /// Every detail must pass its own HasOnlyRegistrationLevel check. An empty detail list
        /// passes because All is true on empty input.
        /// </summary>
        public bool HasOnlyRegistrationLevel(OrderDetailType articleType, params RegistrationLevel[] levels)
        {
            if (levels.IsNullOrEmpty())
            {
                return false;
            }

            return OrderDetails.Safe().All(od => od.HasOnlyRegistrationLevel(articleType, levels));
        }

        /// <summary>
        /// The properties below are fixed-argument shortcuts over the two registration level
        /// checks.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasNormalRegistration => HasRegistrationLevel(OrderDetailType.Course, RegistrationLevel.Normal);

        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyRegularRegistrations =>
            HasOnlyRegistrationLevel(OrderDetailType.Course, RegistrationLevel.Normal);

        [Ignore]
        [IgnoreDataMember]
        public bool HasWaitingList => HasRegistrationLevel(OrderDetailType.Course, RegistrationLevel.WaitingList);

        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyWaitingList =>
            HasOnlyRegistrationLevel(OrderDetailType.Course, RegistrationLevel.WaitingList);

        [Ignore]
        [IgnoreDataMember]
        public bool HasProspectiveBuyerList =>
            HasRegistrationLevel(OrderDetailType.Course, RegistrationLevel.ProspectiveBuyer);

        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyProspectiveBuyerList =>
            HasOnlyRegistrationLevel(OrderDetailType.Course, RegistrationLevel.ProspectiveBuyer);

        [Ignore]
        [IgnoreDataMember]
        public bool HasReservation => HasRegistrationLevel(OrderDetailType.Course, RegistrationLevel.Reservation);

        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyReservation =>
            HasOnlyRegistrationLevel(OrderDetailType.Course, RegistrationLevel.Reservation);

        [Ignore]
        [IgnoreDataMember]
        public bool HasProductBuy => HasRegistrationLevel(OrderDetailType.Product, RegistrationLevel.Normal);

        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyProductBuy =>
            HasOnlyRegistrationLevel(OrderDetailType.Product, RegistrationLevel.Normal);

        [Ignore]
        [IgnoreDataMember]
        public bool HasCouponBuy =>
            HasRegistrationLevel(OrderDetailType.Coupon, RegistrationLevel.Normal);

        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyCouponBuy =>
            HasOnlyRegistrationLevel(OrderDetailType.Coupon, RegistrationLevel.Normal);

        /// <summary>
        /// True when any person id collected by GetAllPersonIds(false, true) differs from the
        /// order's UserAccountId.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasSubAttendees =>
            this.GetAllPersonIds(false, true)
                .Any(pid => UserAccountId.Equals(pid) == false);

        /// <summary>
        /// A person is a sub-attendee only if they are not the account owner and UsedAsAttendee
        /// finds them on this order.
        /// </summary>
        public bool IsSubAttendee(GlobalId personId) =>
            !UserAccountId.Equals(personId) && this.UsedAsAttendee(personId);

        /// <summary>
        /// A null TotalFees, a null TotalFee or a zero or negative total all give false.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasFees => TotalFees != null && (TotalFees.TotalFee.HasValue &&
                                                     TotalFees.TotalFee.Value > 0);

        /// <summary>
        /// True if any attendant of any detail carries at least one optional item.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasOptionalItems => OrderDetails.NotNullOrEmpty() &&
                                        OrderDetails.Any(x => x.Attendants.NotNullOrEmpty()
                                                              && x.Attendants.Any(y => y.OptionalItems.NotNullOrEmpty()));

        /// <summary>
        /// Adds to TotalFee, for each detail with attendants, the amount its optional items raise
        /// the regular fee. For example, TotalFee 100 and one detail at 130 with items against a
        /// regular total of 120 gives 110.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public decimal? TotalFeesWithOptionalItems
        {
            get
            {
                if (OrderDetails.NotNullOrEmpty() && TotalFees != null && TotalFees.TotalFee != null)
                {
                    return TotalFees.TotalFee + OrderDetails
                               .Where(od => od.Attendants.NotNullOrEmpty())
                               .Sum(o =>
                                   o.RegularFeeTotalWithOptionalItems - o.Fees.RegularFeeTotal);
                }
                else
                {
                    // With no details or no total fee, the result is 0, not null.
                    return 0;
                }
            }
        }

        /// <summary>
        /// Looks for a protocol whose RoutingKey contains both "changed" and "paymentmethod".
        /// string.Contains compares case-sensitively.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool PaymentMethodChanged =>
            Protocols.NotNullOrEmpty() && Protocols.Any(x =>
                x.RoutingKey.Contains("changed") && x.RoutingKey.Contains("paymentmethod"));

        [Ignore]
        [IgnoreDataMember]
        public bool HasAnyCustomFeeText => OrderDetails.Safe().Any(od => od.HasCustomFeeText);

        public bool ContainsCustomFeeText(string value) => OrderDetails.Safe().Any(od => od.ContainsCustomFeeText(value));

        [Ignore]
        [IgnoreDataMember]
        public bool HasTaxes => !(TotalFees?.IncludedTaxes.IsNullOrEmpty() ?? true);

        [Ignore]
        [IgnoreDataMember]
        public DateTime? HoldReservationTill
        {
            get
            {
                if (OrderDetails.NotNullOrEmpty())
                {
                    // Returns the first detail in list order that has a hold date, not the
                    // earliest date among them.
                    return OrderDetails
                        .Where(x => x.HoldReservationTill.HasValue)
                        .Select(x => x.HoldReservationTill).FirstOrDefault();
                }

                return null;
            }
        }

        [Ignore]
        [IgnoreDataMember]
        public bool HasEpayment =>
            PaymentDetails != null && PaymentDetails.PaymentMethod == PaymentMethod.epayment;

        /// <summary>
        /// A pending e-payment is one with no transaction yet, or a transaction whose state is the
        /// enum default or Pending.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasPendingEpayment =>
            HasEpayment && (PaymentDetails.EpaymentTransaction == null ||
                            PaymentDetails.EpaymentTransaction.State.IsIn(default(EpaymentTransactionState), EpaymentTransactionState.Pending));

        [Ignore]
        [IgnoreDataMember]
        public bool HasIncomingEpayment =>
            HasEpayment && PaymentDetails.EpaymentTransaction != null &&
            PaymentDetails.EpaymentTransaction.State == EpaymentTransactionState.Incoming;

        /// <summary>
        /// Repeats the e-payment method check inline instead of using HasEpayment, and requires the
        /// Accepted state.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasAcceptedEpayment =>
            PaymentDetails != null && PaymentDetails.PaymentMethod == PaymentMethod.epayment &&
            PaymentDetails.EpaymentTransaction != null &&
            PaymentDetails.EpaymentTransaction.State == EpaymentTransactionState.Accepted;

        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyValidAttachments
        {
            get
            {
                // No attachments counts as not valid, so this returns false and not true.
                if (Attachments.IsNullOrEmpty())
                {
                    return false;
                }

                return !Attachments.Any(a => a.ValidationStatus != ValidationStatus.Valid);
            }
        }

        public bool HasTag(string testTag)
        {
            // A blank tag is never matched. HaveAllTag below also returns true for an empty detail
            // list once the tag is non-blank.
            return !string.IsNullOrWhiteSpace(testTag) &&
                   OrderDetails.Safe().Any(od => od.HasTag(testTag));
        }

        public bool HaveAllTag(string testTag)
        {
            return !string.IsNullOrWhiteSpace(testTag) &&
                   OrderDetails.Safe().All(od => od.HasTag(testTag));
        }

        /// <summary>
        /// A null OrderDetails reports false in this property and in HasAttendantNote.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasAttendantDynamicData => OrderDetails?.Any(od => od.HasAttendantDynamicData) ?? false;

        [Ignore]
        [IgnoreDataMember]
        public bool HasAttendantNote => OrderDetails?.Any(od => od.HasAttendantNote) ?? false;

        /// <summary>
        /// Null Protocols and OrderDetails are replaced with empty lists, so calling this,
        /// including through the AllProtocols getter, changes the order. Union drops entries that
        /// compare equal, and the result is ordered by SortIndex.
        /// </summary>
        public List<OrderProtocol> GetAllProtocols(ProtocolRecipient recipient = ProtocolRecipient.All)
        {
            if (Protocols == null)
            {
                Protocols = new List<OrderProtocol>();
            }

            if (OrderDetails == null)
            {
                OrderDetails = new List<InternalOrderDetail>();
            }

            return this
                .GetProtocols(recipient)
                .Union(OrderDetails.SelectMany(x => x.GetProtocols(recipient)))
                .OrderBy(x => x.SortIndex)
                .ToList();
        }

        [Ignore]
        [IgnoreDataMember]
        public bool HasProtocols
        {
            get
            {
                // Order-level protocols are checked first, then any detail with protocols of its
                // own.
                if (!Protocols.IsNullOrEmpty())
                {
                    return true;
                }

                if (!OrderDetails.IsNullOrEmpty())
                {
                    if (OrderDetails.Any(x => !x.Protocols.IsNullOrEmpty()))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Counts order and detail protocols directly, without the duplicate removal done by
        /// GetAllProtocols. When there are no protocols, ProtocolCounter is left unchanged.
        /// </summary>
        public void SetProtocolCount()
        {
            if (HasProtocols)
            {
                var count = 0;
                if (Protocols != null)
                {
                    count = Protocols.Count;
                }

                if (!OrderDetails.IsNullOrEmpty())
                {
                    count += OrderDetails.Sum(x => x.Protocols != null ? x.Protocols.Count : 0);
                }

                StatusManager.ProtocolCounter = count;
            }
        }

        /// <summary>
        /// Concatenates validation, booking and payment errors in that order through SafeConcat.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public IEnumerable<ResponseError> AllErrors =>
            ValidationErrors
                .SafeConcat(BookingErrors)
                .SafeConcat(PaymentErrors);

        [Ignore]
        [IgnoreDataMember]
        public IEnumerable<OrderProtocol> AllProtocols => GetAllProtocols();

        public IEnumerable<InternalOrderDetail> GetOrderDetails(bool showSubmodules, bool showMainModule)
        {
            // A sub-module detail is returned only when showSubmodules is set and it has
            // attendants. A main-module detail is returned only when showMainModule is set.
            // Results are yielded lazily, so the filter runs on enumeration.
            foreach (var oInfo in this.GetOrderDetailInfos()
                .Where(x =>
                    (!x.IsSubModule || x.IsSubModule && showSubmodules && x.OrderDetail.HasAttendants) &&
                    (!x.OrderDetail.IsMainModule || showMainModule)))
            {
                yield return oInfo.OrderDetail;
            }
        }

        /// <summary>
        /// Null lists are replaced with empty ones, so the order is changed by this call. Union
        /// drops duplicate errors. AggregateValidationStatus then recomputes ValidationStatus
        /// before the list is returned.
        /// </summary>
        public List<ResponseError> GetAllValidationErrors()
        {
            if (ValidationErrors == null)
            {
                ValidationErrors = new List<ResponseError>();
            }

            if (OrderDetails == null)
            {
                OrderDetails = new List<InternalOrderDetail>();
            }

            var errors = ValidationErrors
                .Union(OrderDetails
                    .Where(x => x.ValidationErrors.NotNullOrEmpty())
                    .SelectMany(x => x.ValidationErrors))
                .ToList();

            AggregateValidationStatus();

            return errors;
        }

        /// <summary>
        /// Any order-level booking error, or having no details, gives Failed at once.
        /// GetOrderDetailInfos is enumerated twice, once for the total and once for the booked
        /// count.
        /// </summary>
        public void AggregateBookingStatus()
        {
            if (OrderDetails.NotNullOrEmpty() && BookingErrors.IsNullOrEmpty())
            {
                var totalOrderDetails = this.GetOrderDetailInfos().Count();

                // Because && binds tighter than ||, a detail counts as booked if it is a main
                // module still at the default status, or if its status is Completed.
                var bookedOrderDetails = this.GetOrderDetailInfos()
                    .Count(x => x.OrderDetail.IsMainModule && x.OrderDetail.BookingStatus == default(BookingStatus) ||
                                x.OrderDetail.BookingStatus == BookingStatus.Completed);

                // Booked counts for three details: 3 gives Completed, 1 or 2 gives
                // PartiallyFailed, and 0 gives Failed.
                if (bookedOrderDetails > 0 && bookedOrderDetails == totalOrderDetails)
                {
                    BookingStatus = BookingStatus.Completed;
                }
                else if (bookedOrderDetails > 0)
                {
                    BookingStatus = BookingStatus.PartiallyFailed;
                }
                else
                {
                    BookingStatus = BookingStatus.Failed;
                }
            }
            else
            {
                BookingStatus = BookingStatus.Failed;
            }
        }

        /// <summary>
        /// Order-level validation or payment errors, or having no details, give Invalid. Otherwise
        /// all clean details give Valid, some clean give PartiallyInvalid, and none clean give
        /// Invalid.
        /// </summary>
        public void AggregateValidationStatus()
        {
            if (OrderDetails.NotNullOrEmpty() && ValidationErrors.IsNullOrEmpty() && PaymentErrors.IsNullOrEmpty())
            {
                if (OrderDetails.All(x => x.ValidationErrors.IsNullOrEmpty()))
                {
                    ValidationStatus = ValidationStatus.Valid;
                }
                else if (OrderDetails.Any(x => x.ValidationErrors.IsNullOrEmpty()))
                {
                    ValidationStatus = ValidationStatus.PartiallyInvalid;
                }
                else
                {
                    ValidationStatus = ValidationStatus.Invalid;
                }
            }
            else
            {
                ValidationStatus = ValidationStatus.Invalid;
            }
        }

        /// <summary>
        /// Because this calls GetAllValidationErrors, it also recomputes ValidationStatus and may
        /// set null lists to empty ones.
        /// </summary>
        public ResponseStatus ToResponseStatus()
        {
            var status = new ResponseStatus {Errors = GetAllValidationErrors().SafeConcat(BookingErrors).SafeConcat(PaymentErrors).ToList()};

            // The first error's code and message are lifted to the top level. When there are no
            // errors at all, null is returned instead of an empty status.
            if (status.Errors.NotNullOrEmpty())
            {
                status.ErrorCode = status.Errors[0].ErrorCode;
                status.Message = status.Errors[0].Message;

                return status;
            }

            return null;
        }
    }
}
