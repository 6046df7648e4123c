/*
 * Writes course bookings and their ZAHLUNG entries into the BELEGUNG tables through OrmLite, and
 * reads them back as virtual orders. Per order detail, CreateOrderDetailsHelperContext decides who
 * pays and which fees are pooled, CreateAttendeeHelperContext derives per-attendee flags from
 * that, and PopulatePaymentMethod turns both into bank columns; ChangePayment chains these three.
 * AcceptPayment spreads an epayment amount over the open debit entries of each BELEGUNG and can
 * number an invoice. PayRegistrationWithUserBalance and SignupVariableCouponCourse move stored
 * GUTHABEN into bookings. The cooperation methods keep BELEGUNG rows in line with participant
 * counts reported by other vendors, and State's V5 check decides which columns are filled
 * throughout.
 */
using ServiceStack;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using static cyvivan.Connect.ServiceInterface.ScriptHelper;
using cyvivan.Connect.ServiceModel;
using CooperationCourse = cyvivan.Connect.ServiceModel.CooperationCourse;
using CooperationVendor = cyvivan.Connect.ServiceModel.CooperationVendor;
using Person = cyvivan.Connect.ServiceModel.Person;
using RegistrationMode = cyvivan.Connect.ServiceModel.RegistrationMode;
using CourseType = cyvivan.Connect.ServiceModel.OrderDetailType;
using ServiceStack.OrmLite;

namespace cyvivan.Connect.Privoria
{
    public partial class BookingRepository : OrmLiteOrderRepositoryBase<BELEGUNG>, IPrivoriaRepository, IBookingRepository
    {
        /// <summary>
        /// Supplies the GrundSys values read for the invoice Belegnummer prefix and suffix and for
        /// the Gutschein_Kto and Gutschein_Kostenstelle of balance debit entries. It must be set
        /// before AcceptPayment creates an invoice or SignupVariableCouponCourse runs, because both
        /// dereference it without a null check.
        /// </summary>
        public GlobalInfos GlobalInfos { get; set; }
        /// <summary>
        /// IsDiscounted uses this repository to resolve a discount id found in a ZAHLUNG text into
        /// its type and rate.
        /// </summary>
        public IDiscountDetailsRepository DiscountsDetailsRepository { get; set; }
        public ITaxRateRepository TaxRateRepository { get; set; }
        public ICouponRepository CouponRepository { get; set; }
        public IUserAccountRepository UserAccountRepository { get; set; }

        #region Private / Protected

        /// <summary>
        /// Holds the payer decisions made once per order detail: which model applies (legacy
        /// parent-child, company or explicitly linked), who the single payer is, and which fees are
        /// booked on that payer instead of on each attendee.
        /// </summary>
        private class OrderDetailsHelperContext
        {
            public OrderDetailsHelperContext(InternalOrder order)
            {
                Order = order;
            }

            public InternalOrder Order { get; }

            public bool IsPrivoriaV5 { get; set; }

            /// <summary>
            /// True only outside V5 when configuration reports the legacy model for the order
            /// detail; AggregatedFees then holds the fee details of the children.
            /// </summary>
            public bool LegacyParentChildMode { get; set; }

            /// <summary>
            /// Set for company orders, and also forced on outside V5 when a virtual payer attendee
            /// has to be created.
            /// </summary>
            public bool CompanyMode { get; set; }
            public Person CompanyPerson { get; set; }

            /// <summary>
            /// When true, a single payer carries the bank and billing data for the whole order
            /// detail instead of each attendee; PopulatePaymentMethod and
            /// CreateAttendeeHelperContext compare attendees against this payer.
            /// </summary>
            public bool ExplicitlyLinked { get; set; }
            public Person ExplicitlyLinkedPayer { get; set; }
            /// <summary>
            /// Yields GlobalId.Empty when no payer is set, so callers can compare attendee ids
            /// against it without null checks.
            /// </summary>
            public GlobalId ExplicitlyLinkedPayerId => ExplicitlyLinkedPayer?.PersonId ?? GlobalId.Empty;

            /// <summary>
            /// Fee details of other attendees that the payer books. HasAggregatedFees is also set
            /// when a virtual payer carries the pooled fees in its own Fees, so the flag can be
            /// true while this list is empty.
            /// </summary>
            public List<CourseFee> AggregatedFees { get; } = new List<CourseFee>();
            public bool HasAggregatedFees { get; set; }

            /// <summary>
            /// A clone of the first attendee that stands in for a payer who is not among the
            /// attendees; set only by the virtual-payer branch of CreateOrderDetailsHelperContext.
            /// </summary>
            public InternalAttendant VirtualPayerAttendee { get; set; }

            /// <summary>
            /// Yields zero or one attendee, depending on whether a virtual payer exists.
            /// </summary>
            public IEnumerable<InternalAttendant> VirtualAttendees
            {
                get
                {
                    if (VirtualPayerAttendee != null)
                    {
                        yield return VirtualPayerAttendee;
                    }
                }
            }
        }

        /// <summary>
        /// Per-attendee flags derived from the order detail context by CreateAttendeeHelperContext;
        /// every flag starts false.
        /// </summary>
        private class AttendeeHelperContext
        {
            public bool DifferentAccountHolder { get; set; } = false;
            public bool DifferentBillingReicpient { get; internal set; } = false;
            public bool IsExplicitlyLinkedPayer { get; internal set; } = false;
            public bool SubPerson { get; internal set; } = false;
            public bool HandlesOwnFees { get; internal set; } = false;
        }

        /// <summary>
        /// Returns the configured cancellation status override, or the literal "S" when no rest sum
        /// remains and "Z" when one does; WithDefault uses the literal whenever the matching
        /// setting is empty.
        /// </summary>
        private string GetCancellationStatus(bool hasRestSum)
        {
            if (!hasRestSum)
            {
                return StringHelper.WithDefault(ConfigurationManager.Settings.BookingOptions.OverrideCancellationStatus, "S");
            }
            return StringHelper.WithDefault(ConfigurationManager.Settings.BookingOptions.OverrideCancellationStatusWithFees, "Z");
        }

        /// <summary>
        /// Fills or clears the bank columns of a BELEGUNG. Outside V5 there are three outcomes:
        /// full bank data for a direct debit, only the account holder text for a sub-person paying
        /// another way, or empty values. Under V5 every bank column and BETRAG is set to null.
        /// </summary>
        private void PopulatePaymentMethod(BELEGUNG belegung, OrderDetailsHelperContext odCtx, AttendeeHelperContext attCtx, bool isFirstBeleg)
        {
            if (!odCtx.IsPrivoriaV5)
            {
                // A null PaymentDetails counts as "not debit" here, so such an order falls through
                // to the second or third branch.
                var isDirectDebit = odCtx.Order.PaymentDetails?.PaymentMethod == PaymentMethod.debit;
                // Bank data goes only on the first BELEGUNG of the order detail (isFirstBeleg),
                // and only when the account holder differs from the attendee or configuration asks
                // to save the account on every registration. Under explicit linking only the
                // payer's row qualifies.
                if (isDirectDebit && isFirstBeleg
                    && (attCtx.DifferentAccountHolder || ConfigurationManager.Settings.BookingOptions.SaveBankAccountToRegistration)
                    && (!odCtx.ExplicitlyLinked || attCtx.IsExplicitlyLinkedPayer))
                {
                    // The debit amount BETRAG is taken straight from the fee ENTGELT, so the row
                    // must already have its fee set before this is called.
                    belegung.BETRAG = belegung.ENTGELT;
                    belegung.BLZ = odCtx.Order.BankAccount.BankCode;
                    belegung.KONTO = odCtx.Order.BankAccount.AccountNumber;
                    belegung.BIC = odCtx.Order.BankAccount.Bic;
                    belegung.IBAN = odCtx.Order.BankAccount.Iban;
                    // The bank name is cut to 30 characters with an ellipsis; KONTO_INH is cut to
                    // 30 below, but the other bank columns are copied unchanged.
                    belegung.BANK = odCtx.Order.BankAccount.BankName.Truncate(30, addEllipsis: true);
                    // The sepa flag is set only when an IBAN is present; otherwise it keeps
                    // whatever value the row already had.
                    if (!odCtx.Order.BankAccount.Iban.IsNullOrEmpty())
                    {
                        belegung.sepa = "S";
                    }

                    // Runs after the bank columns are already written into the object, so when it
                    // throws the row is left half filled in memory; ChangePayment then never
                    // reaches its Update call.
                    if (odCtx.Order.BankAccountHolderPerson == null)
                    {
                        throw new InvalidOperationException("Account holder missing! Provide AccountHolderId in bank account object.");
                    }
                    belegung.KONTO_INH = odCtx.Order.BankAccountHolderPerson.ToAccountHolderStringWithNr();
                }
                else if (isFirstBeleg && attCtx.SubPerson && odCtx.Order.PaymentDetails != null && odCtx.Order.PaymentDetails.PaymentMethod != PaymentMethod.debit
                    && (!odCtx.ExplicitlyLinked || attCtx.IsExplicitlyLinkedPayer))
                {
                    belegung.KONTO_INH = odCtx.Order.BillingRecipientPerson.ToAccountHolderStringWithNr();
                }
                else
                {
                    // Every other case clears the bank data and sets BETRAG to 0 instead of null.
                    belegung.BETRAG = 0.0m;
                    belegung.KONTO_INH = string.Empty;
                    belegung.BLZ = string.Empty;
                    belegung.KONTO = string.Empty;
                    belegung.BIC = string.Empty;
                    belegung.IBAN = string.Empty;
                    belegung.BANK = string.Empty;
                }
                // Applied after all three branches, so the holder text from
                // ToAccountHolderStringWithNr in the first two branches is cut to 30 characters as
                // well.
                belegung.KONTO_INH = belegung.KONTO_INH.Truncate(30);
            }
            else
            {
                // Under V5 these columns are set to null, not to empty strings.
                belegung.BANK = null;
                belegung.BLZ = null;
                belegung.KONTO = null;
                belegung.KONTO_INH = null;
                belegung.BETRAG = null;
                belegung.BIC = null;
                belegung.IBAN = null;
            }
        }

        /// <summary>
        /// Decides in a fixed order: the legacy parent-child model first (outside V5 only), then a
        /// company order, then explicit linking. Under explicit linking it either creates a virtual
        /// payer that carries all pooled fees or moves the real payer to the front and pools the
        /// others' fees on it. It mutates orderDetail.Attendants and, outside V5, adds a protocol
        /// entry, so each call has effects beyond the returned context.
        /// </summary>
        private static OrderDetailsHelperContext CreateOrderDetailsHelperContext(IConfigurationManager configManager, InternalOrderDetailInfo odInfo, bool isPrivoriaV5)
        {
            var orderDetail = odInfo.OrderDetail;
            var internalOrder = odInfo.Order;
            var ctx = new OrderDetailsHelperContext(internalOrder);
            ctx.IsPrivoriaV5 = isPrivoriaV5;

            //Legacy Parent-Child Model (single Registration object with child)
            ctx.LegacyParentChildMode = !isPrivoriaV5 && configManager.IsLegacyParentChildMode(orderDetail);
            if (ctx.LegacyParentChildMode)
            {
                // Children are the attendees the course classifies as child; their non-empty fee
                // detail lists are pooled so the parent's registration can book them.
                var children = orderDetail.Attendants.Where(att => orderDetail.Course.IsChild(att));

                ctx.AggregatedFees.AddRange(children.Where(att => att.Fees != null && !att.Fees.Details.IsNullOrEmpty())
                    .SelectMany(x => x.Fees.Details));
                ctx.HasAggregatedFees = OperationsExtensions.NotNullOrEmpty(ctx.AggregatedFees);
            }
            //Company Modell
            var isCompanyOrder = internalOrder.IsCompanyOrder(out var company);
            if (isCompanyOrder)
            {
                ctx.CompanyMode = true;
                ctx.CompanyPerson = company;
                ctx.ExplicitlyLinked = true;
                ctx.ExplicitlyLinkedPayer = company;
            }

            //Explicitly Linked Model 
            if (!ctx.LegacyParentChildMode && !ctx.CompanyMode)
            {
                // Because && binds tighter than ||, this reads: V5, or (owner mode
                // UserAccountHolder and not OpenEnrollment), or owner mode AttendeeHolder.
                if (isPrivoriaV5 || (configManager.Settings.BookingOptions.MultipleRegistrationsOwnerMode == MultipleRegistrationsOwnerMode.UserAccountHolder && orderDetail.RegistrationMode != RegistrationMode.OpenEnrollment || configManager.Settings.BookingOptions.MultipleRegistrationsOwnerMode == MultipleRegistrationsOwnerMode.AttendeeHolder))
                {
                    // Attendees with an empty PersonId count as the account owner. Linking starts
                    // when any attendee is someone else or any attendee books more than one place.
                    // Example: the owner alone with quantity 1 is not linked; the owner plus a
                    // child, or the owner with quantity 2, is linked with the owner as payer.
                    if (orderDetail.Attendants.Select(att => att.PersonId.IsEmpty() ? internalOrder.UserAccountId : att.PersonId).Any(id => id != internalOrder.UserAccountId) || orderDetail.Attendants.Any(att => att.Quantity > 1))
                    {
                        ctx.ExplicitlyLinked = true;
                        ctx.ExplicitlyLinkedPayer = internalOrder.UserAccount.GetPerson(internalOrder.UserAccountId);
                    }
                }
            }

            // Under V5 only company mode may produce a virtual payer; outside V5 any explicit
            // linking may.
            var accounts = isPrivoriaV5 ? ctx.CompanyMode : ctx.ExplicitlyLinked;
            // True when the payer is not among the attendees (empty ids again count as the owner).
            // Example: a company order where the company person does not attend gives true; an
            // owner who books for self plus a child gives false.
            var missingAccounts = orderDetail.Attendants.Select(att => att.PersonId.IsEmpty() ? internalOrder.UserAccountId : att.PersonId).All(id => id != ctx.ExplicitlyLinkedPayerId);
            if (ctx.ExplicitlyLinked)
            {
                if (accounts && missingAccounts)
                {
                    // Clones the first attendee, so at least one attendee must exist; the clone
                    // gets the payer's id and drops the DynamicData copied from that attendee.
                    var payerAttendee = orderDetail.Attendants[0].Clone();
                    payerAttendee.PersonId = ctx.ExplicitlyLinkedPayerId;
                    payerAttendee.DynamicData = null;

                    //Aggregate all fees
                    var aggregatedFee = new AggregatedFee
                    {
                        Details = orderDetail.Attendants
                            .SelectMany(att => (att?.Fees?.Details).Safe())
                            .GroupBy(f => $"{f.Id}-{f.Description}-{f.TotalFee}")
                            .Select(group =>
                            {
                                //Populate props
                                var fee = new CourseFee();
                                // Copies all other properties from the first fee of the group;
                                // only the three sums below are recomputed.
                                fee.PopulateWith(group.First());

                                // Sum
                                fee.Quantity = group.Sum(f => f.Quantity);
                                fee.RegularFeeTotal = group.Sum(f => f.RegularFeeTotal);
                                fee.TotalFee = group.Sum(f => f.TotalFee);
                                return fee;
                            })
                            .ToList()
                    };
                    aggregatedFee.ComputeTotal();
                    payerAttendee.Fees = aggregatedFee;

                    //Re-submit attendants count as quantity
                    payerAttendee.Quantity = orderDetail.Attendants.Count;

                    ctx.HasAggregatedFees = true;
                    ctx.VirtualPayerAttendee = payerAttendee;
                    // Outside V5 a virtual payer always switches on company mode, even when the
                    // order was not a company order.
                    if (!ctx.CompanyMode && !isPrivoriaV5)
                    {
                        ctx.CompanyMode = true;
                    }
                }
                else
                {
                    // The payer is among the attendees. Moving it to index 0 makes it the first
                    // BELEGUNG, which PopulatePaymentMethod treats as isFirstBeleg; if the payer
                    // is not found (-1), nothing is pooled.
                    var payerIndex = orderDetail.Attendants.FindIndex(att => att.PersonId == ctx.ExplicitlyLinkedPayerId);
                    if (payerIndex > 0)
                    {
                        orderDetail.Attendants.MoveItemAtIndexToFront(payerIndex);
                    }

                    if (payerIndex >= 0)
                    {
                        // Pools the non-empty fee details of everyone but the payer.
                        // HasAggregatedFees becomes true even when that yields no details.
                        ctx.AggregatedFees.AddRange(orderDetail.Attendants
                            .Where(att => att.PersonId != ctx.ExplicitlyLinkedPayerId)
                            .Where(att => att.Fees != null && !att.Fees.Details.IsNullOrEmpty())
                            .SelectMany(x => x.Fees.Details));
                        ctx.HasAggregatedFees = true;
                    }
                }

                // Only outside V5 is the switch to company-style handling recorded as a protocol
                // entry.
                if (!isPrivoriaV5)
                {
                    internalOrder.AddProtocol(Localization.Booking.TreatMainPersonAsCompanyHeader,
                        Localization.Booking.TreatMainPersonAsCompanyBody.Fmt(internalOrder.UserAccount, orderDetail.Course),
                        routingKey: "info.booking.mode.company");                    
                }
            }

            return ctx;
        }

        /// <summary>
        /// Derives the per-attendee flags from the order detail context; it reads the order's bank
        /// account and BillToAddressId, so those must be loaded whenever debit or a billing address
        /// applies.
        /// </summary>
        private static AttendeeHelperContext CreateAttendeeHelperContext(OrderDetailsHelperContext odCtx, InternalOrderDetailInfo odInfo, InternalAttendant attendee)
        {
            var ctx = new AttendeeHelperContext();

            var order = odInfo.Order;
            var orderDetail = odInfo.OrderDetail;

            if (order.PaymentDetails?.PaymentMethod == PaymentMethod.debit)
            {
                // Since && binds tighter than ||: the holder differs when (not linked and the
                // attendee is not the holder) or (linked and the payer is not the holder), or in
                // any case when the bank account's SortIndex is above 1.
                ctx.DifferentAccountHolder =
                    !odCtx.ExplicitlyLinked
                        && !attendee.Person.IsAccountHolder(order.BankAccount)
                        || odCtx.ExplicitlyLinked
                            && !odCtx.ExplicitlyLinkedPayer.IsAccountHolder(order.BankAccount)
                        || order.BankAccount.SortIndex > 1;
            }
            else
            {
                ctx.DifferentAccountHolder = false;
            }

            // Only a complete BillToAddressId can differ; it is compared against the attendee
            // without linking and against the payer with linking.
            ctx.DifferentBillingReicpient = order.BillToAddressId.IsComplete()
                        && (
                            (!odCtx.ExplicitlyLinked && !attendee.Person.IsEqual(order.BillToAddressId))
                            ||
                            (odCtx.ExplicitlyLinked && !odCtx.ExplicitlyLinkedPayer.IsEqual(order.BillToAddressId))
                        );
            // A sub-person exists only without linking, as any attendee other than the account
            // owner.
            ctx.SubPerson = !odCtx.ExplicitlyLinked && attendee.PersonId != order.UserAccountId;
            ctx.IsExplicitlyLinkedPayer = odCtx.ExplicitlyLinked && attendee.PersonId == odCtx.ExplicitlyLinkedPayerId;
            // Fees are handled by the attendee only at Normal level, not for a main-module Course,
            // and, when fees are pooled under linking, only by the payer.
            ctx.HandlesOwnFees = attendee.RegistrationLevel == RegistrationLevel.Normal
                && (!orderDetail.IsMainModule || orderDetail.Type != CourseType.Course)
                && (!(odCtx.ExplicitlyLinked && odCtx.HasAggregatedFees) || ctx.IsExplicitlyLinkedPayer);

            return ctx;
        }

        /// <summary>
        /// Yields one or more bookings for one fee, always the same ZAHLUNG instance with its
        /// fields changed between yields, so a caller must save or copy each item before advancing
        /// the enumerator.
        /// </summary>
        static IEnumerable<ZAHLUNG> EvalDiscounts(ZAHLUNG zahlung, InternalAttendant attendee, CourseFee fee)
        {
            // Turns the reduction into a negative amount for the separate discount line.
            var negativeFactor = -1;
            // With quantity above 1, the row states the unit price and factor before any branch
            // runs.
            if (attendee.Quantity > 1)
            {
                SetRegularFee(zahlung, attendee.Quantity, fee.RegularFee);
            }
            if (attendee.IsDiscounted() == true && BookingExtensions.CanApplyDiscountOnFee(attendee.Fees.AppliedDiscount, fee))
            {
                // A restrictive discount whose source is the default value or PersonDefault is
                // booked as a discounted amount. Example with quantity 3, RegularFee 40, TotalFee
                // 100: first BETRAG 80 with FAKTOR 2, then BETRAG 20 with FAKTOR and EINZELPREIS
                // cleared and the discount marker appended to TEXT.
                if (attendee.Fees.AppliedDiscount.DiscountDetails.Type == DiscountType.Restrictive && attendee.DiscountSource.IsIn(default(DiscountSource), DiscountSource.PersonDefault))
                {
                    // manual discount => book as one Discount

                    var remainingTotal = fee.TotalFee;
                    if (attendee.Quantity > 1)
                    {
                        //Book fee for attendee
                        zahlung.BETRAG = fee.RegularFee * (attendee.Quantity - 1);
                        remainingTotal -= zahlung.BETRAG;
                        SetRegularFee(zahlung, attendee.Quantity - 1, fee.RegularFee);
                        yield return zahlung;
                        SetRegularFee(zahlung, 1, fee.RegularFee);
                    }
                    // The "(erm. id)" marker is what IsDiscounted later searches for to
                    // reconstruct the original amount; the text is kept within 60 characters.
                    zahlung.TEXT = StringHelper.AppendIfNotEmpty(zahlung.TEXT, $"(erm. {attendee.Fees.AppliedDiscount.DiscountDetails.Id})", delimiter: " ").Truncate(60);
                    zahlung.BETRAG = remainingTotal;
                    yield return zahlung;
                }
                else
                {
                    // automatic discount => book as positive and negative valued fee
                    zahlung.BETRAG = fee.RegularFeeTotal;
                    yield return zahlung;

                    if (fee.Reduction > 0)
                    {
                        zahlung.BETRAG = negativeFactor * fee.Reduction;
                        zahlung.TEXT = "Rabatt " + zahlung.TEXT;
                        zahlung.BELEG = "Nachl.";
                        yield return zahlung;
                    }
                }
            }
            else
            {
                // Without an applicable discount, one line with the fee's TotalFee is yielded.
                zahlung.BETRAG = fee.TotalFee;
                yield return zahlung;
            }
        }

        /// <summary>
        /// Sets factor and unit price only for a quantity above 1; 1 or less clears both, so a
        /// single item carries no factor.
        /// </summary>
        private static void SetRegularFee(ZAHLUNG z, int qty, decimal? regularFee)
        {
            if (qty > 1)
            {
                z.FAKTOR = qty;
                z.EINZELPREIS = regularFee;
            }
            else
            {
                z.FAKTOR = null;
                z.EINZELPREIS = null;
            }
        }
        #endregion Private / Protected

        #region IBookingRepository Methods

        /// <summary>
        /// Serializes the order into XML documents and returns those that succeeded. One combined
        /// document (no order detail) is built when the main person attends any detail that is not
        /// a main-module publication; then one document per such detail where the main person does
        /// not attend. Each failure is logged and protocolled without stopping the others.
        /// </summary>
        public List<string> ProcessSupervisedOrder(IOrmLiteDbContext dbContext, InternalOrder internalOrder)
        {
            internalOrder.ThrowIfNull(nameof(internalOrder));
            // UserAccountPerson is read right after this, so both the order and its UserAccount
            // are required.
            internalOrder.UserAccount.ThrowIfNull(nameof(internalOrder.UserAccount));

            var xmlOrders = new List<string>();
            var mainPerson = internalOrder.UserAccountPerson;


            //Main Registration (Belegung)
            if (internalOrder.GetOrderDetailInfos().Any(x => !(x.OrderDetail.IsMainModule && x.OrderDetail.Type == CourseType.Publication) &&
            x.OrderDetail.HasAttendants && x.OrderDetail.Attendants.Any(a => a.PersonId == mainPerson.PersonId)))
            {
                try
                {
                    var xmlOrder = new XmlAnmeldung(internalOrder, null);
                    var xml = ProcessXmlOrderContent(xmlOrder);
                    xmlOrders.Add(xml);
                }
                catch (Exception ex)
                {
                    OrmLiteOrderRepositoryBase<BELEGUNG>.log.Error($"XML Anmeldung für Benutzer(main) {internalOrder.UserAccount} konnte nicht angelegt werden.", ex);
                    internalOrder.AddProtocol("XML Anmeldung", $"XML Anmeldung für Benutzer(main) {internalOrder.UserAccount} konnte nicht angelegt werden.",
                        routingKey: "error.booking.xml.course", recipient: ProtocolRecipient.All);
                }
            }

            //Attendants (additional)
            foreach (var odInfo in internalOrder.GetOrderDetailInfos().Where(x => !(x.OrderDetail.IsMainModule && x.OrderDetail.Type == CourseType.Publication) &&
            x.OrderDetail.HasAttendants && !x.OrderDetail.Attendants.Any(a => a.PersonId == mainPerson.PersonId)))
            {
                try
                {
                    var xmlOrder = new XmlAnmeldung(internalOrder, odInfo);
                    var xml = ProcessXmlOrderContent(xmlOrder);
                    xmlOrders.Add(xml);
                }
                catch (Exception ex)
                {
                    OrmLiteOrderRepositoryBase<BELEGUNG>.log.Error($"XML Anmeldung für Benutzer(abw) {internalOrder.UserAccount} zu Kurs {odInfo.OrderDetail.Course} konnte nicht angelegt werden.", ex);
                    internalOrder.AddProtocol("XML Anmeldung", $"XML Anmeldung für Benutzer(abw) {internalOrder.UserAccount} zu Kurs {odInfo.OrderDetail.Course} konnte nicht angelegt werden.",
                        routingKey: "error.booking.xml.course", recipient: ProtocolRecipient.All);
                    // Only a per-detail failure marks its order detail as failed; a failure of the
                    // combined document leaves every status unchanged.
                    odInfo.OrderDetail.BookingStatus = BookingStatus.Failed;
                }
            }
            return xmlOrders;
        }

        /// <summary>
        /// Serializes the XML order, strips schema attributes and writes a copy to a file named by
        /// the current Unix time in milliseconds under the configured directory or "OrdersXml". A
        /// failed write is only logged and the XML is still returned; a null order or empty content
        /// throws instead.
        /// </summary>
        string ProcessXmlOrderContent(XmlAnmeldung xmlOrder)
        {
            if (xmlOrder != null)
            {
                var xml = StripXmlSchemaInfos(xmlOrder.ToXml());
                if (!xml.IsNullOrEmptyAfterTrim())
                {
                    var timestamp = DateTimeExtensions.GetCurrentUnixTimestampMillis();
                    var filePath = PathProvider.GetPath($"{timestamp}.xml", PathStrategy.None, "ConfirmationOrder", ConfigurationManager.Settings.BookingOptions.OrderXmlDirectory ?? "OrdersXml");

                    try
                    {
                        System.IO.File.WriteAllText(filePath, xml);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Xml-Order: Couldn't save xml order to disk", ex);
                    }
             
                    return xml;
                }
                throw new Exception("Xml Content is null or empty");
            }
            throw new Exception("Xml Order is null or empty");
        }

        /// <summary>
        /// Removes every nil marker attribute and the exact namespace declaration string shown; the
        /// replacement matches only this literal text, so output with other attribute order or
        /// spacing keeps its namespaces. Null input returns null.
        /// </summary>
        string StripXmlSchemaInfos(string content)
        {
            if (content == null) return null;
            // Remove container attributes to avoid problems with the client
            //e.g. from: <XmlAnmeldung xmlns:i="http://www.w3.org/2001/XMLSchema-instance" xmlns="http://schemas.datacontract.org/2004/07/cyvivan.Connect.Privoria.Entities">
            //to: <XmlAnmeldung>
            return content.Replace("i:nil=\"true\"", "").Replace(" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://schemas.datacontract.org/2004/07/cyvivan.Connect.Privoria.Entities\"", "");
        }

        /// <summary>
        /// Chooses the extra-field value: the TAN, the literal "Gast" or "User" by guest flag, or
        /// an empty string for Other, None and any unknown mode.
        /// </summary>
        private static string setExtraField(PrivoriaBelegungExtraFieldUsageMode mode, string tan, bool isGuest)
        {
            switch (mode)
            {
                case PrivoriaBelegungExtraFieldUsageMode.Tan:
                    return tan;

                case PrivoriaBelegungExtraFieldUsageMode.BookingType:
                    return isGuest ? "Gast" : "User";

                case PrivoriaBelegungExtraFieldUsageMode.Other:
                case PrivoriaBelegungExtraFieldUsageMode.None:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Accept direct debit order either by receiving an epayment.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="epaymentTransactionInfo"></param>
        /// <returns></returns>
        public void AcceptPayment(IOrmLiteDbContext dbContext, InternalOrder order, EpaymentTransactionInfo epaymentTransactionInfo)
        {
            // Orders without details are ignored entirely, so no EPAYMENT row is written for them.
            if (!order.OrderDetails.IsNullOrEmpty())
            {
                var orderRegistrations = order.GetInternalRegistrationInfos().ToList();
                var zahlart = this.GetZahlart(order);

                // Amount must hold a value; reading .Value on an empty nullable throws before
                // anything is written.
                decimal remainingAmount = epaymentTransactionInfo.Amount.Value;

                // The EPAYMENT row is inserted once per call before any BELEGUNG is touched, and
                // its generated Id is stored on every BELEGUNG processed below.
                var epayment = new EPAYMENT
                {
                    amount = remainingAmount,
                    ordertime = DateTime.Now,
                    feeamount = epaymentTransactionInfo.Fee,
                    tid = epaymentTransactionInfo.TransactionId,
                    payerid = epaymentTransactionInfo.PayerId,
                    captures = 1,
                    payment_complete = "W"
                };

                var creditCardInfo = epaymentTransactionInfo.CreditCardInfo;
                if (creditCardInfo != null)
                {
                    epayment.type = epaymentTransactionInfo.PaymentMethod;
                    epayment.institution = creditCardInfo.Type.Truncate(100, addEllipsis: true);
                    if (!creditCardInfo.LastName.IsNullOrEmpty())
                    {
                        epayment.cardholder = "{0} {1}".Fmt(creditCardInfo.FirstName, creditCardInfo.LastName);
                    }
                    if (creditCardInfo.ExpireMonth > 0 && creditCardInfo.ExpireYear > 0)
                    {
                        epayment.expiry = "{0}/{1}".Fmt(creditCardInfo.ExpireMonth, creditCardInfo.ExpireYear);
                    }
                }
                dbContext.Connection.InsertRetrieveIdentity(epayment);
                
                // Works through one BELEGUNG per registration id; once the epayment amount is used
                // up the method returns at once.
                foreach (var belegGroup in orderRegistrations.GroupBy(x => x.InternalRegistrationId))
                {
                    if (remainingAmount <= 0)
                    {
                        // nothing to do anymore
                        return;
                    }

                    var orderDetail = belegGroup.First().OrderDetail;
                    var belegId = belegGroup.Key;
                    // Only the debit entries ("S") of the BELEGUNG are loaded into Zahlungen;
                    // every later step works on that list.
                    var belegung = dbContext.Connection.SingleById<BELEGUNG>(belegId);
                    if (belegung != null)
                    {
                        belegung.Zahlungen = dbContext.Connection.Select<ZAHLUNG>(x => x.BELEGID == belegId.ToInt() && x.SOLL_IST == "S");
                    }
                    if (belegung != null && belegung.Zahlungen.NotNullOrEmpty())
                    {                        
                        // A BELEGUNG with nothing open is skipped and keeps its epayment_id
                        // unchanged.
                        if (belegung.BET_OFFEN > 0)
                        {                            
                            // Negative debit entries, such as the discount lines EvalDiscounts
                            // yields, are collected first so they can be netted against positive
                            // entries.
                            var zahlungen = belegung.Zahlungen.Where(x => x.BETRAG < 0).ToArray();

                            //Create Invoice
                            var createInvoice = ConfigurationManager.Settings.BookingOptions.CreateInvoicesOnAcceptPayment && State.IsPrivoriaV5() && !dbContext.IsOracle();
                            // The invoice recipient is the billing recipient, else the account
                            // person whose id matches TNR, else the account owner.
                            var person = order.BillingRecipientPerson
                                ?? order?.UserAccount?.PersonList?.FirstOrDefault(x => x.Id.ToInt() == belegung.TNR)
                                ?? order.UserAccountPerson;
                            var nextRechnungsNr = 0;
                            var nextBelegNr = 0;
                            if (createInvoice)
                            {
                                // An existing invoice number on the BELEGUNG or on any of its
                                // entries blocks a second invoice; the payment itself is still
                                // booked.
                                if (belegung.RCHGNR > 0 || belegung.Zahlungen.Any(z => (z.Zahlnummer ?? 0) > 0))
                                {
                                    log.Warn($"Rechnung konnte nicht erstellt werden da es bereits eine Rechnung existiert. Belegung: {belegung.Id} (Tan: {order.Tan}, TN: {belegung.TNR}, KNR: {belegung.KNR})");
                                    order.AddProtocol("Rechnung nicht erstellt", $"Rechnung konnte nicht erstellt werden da es bereits eine Rechnung existiert. (Tan: {order.Tan}, TN: {belegung.TNR}, KNR: {belegung.KNR})",
                                                routingKey: "warn.booking.invoice.created");
                                    createInvoice = false;
                                }
                                else if (person == null)
                                {
                                    log.Error($"Rechnung konnte nicht erstellt werden da ZPF nicht gefunden wurde. Belegung: {belegung.Id} (Tan: {order.Tan}, TN: {belegung.TNR}, KNR: {belegung.KNR})");
                                    order.AddProtocol("Rechnung nicht erstellt", $"Rechnung konnte nicht erstellt werden da ZPF nicht gefunden wurde (Tan: {order.Tan}, TN: {belegung.TNR}, KNR: {belegung.KNR})",
                                                routingKey: "error.booking.invoice.created");
                                    createInvoice = false;
                                }
                                else
                                {
                                    // Both numbers are drawn inside one transaction and committed
                                    // only when both are nonzero; otherwise the transaction is
                                    // disposed without commit and no invoice is made.
                                    using (var transaction = dbContext.BeginTransaction())
                                    {
                                        nextRechnungsNr = dbContext.GetNextRechNr();
                                        nextBelegNr = dbContext.GetNextBelegNrRechnung(GlobalInfos);

                                        if (nextBelegNr == 0 || nextRechnungsNr == 0)
                                        {
                                            nextRechnungsNr = 0;
                                            nextBelegNr = 0;
                                            createInvoice = false;
                                            log.Error($"Rechnung konnte nicht erstellt werden da Zahl oder Belegnummer nicht geladen werden konnten. Belegung: {belegung.Id} (Tan: {order.Tan}, TN: {belegung.TNR}, KNR: {belegung.KNR})");
                                            order.AddProtocol("Rechnung nicht erstellt", $"Rechnung konnte nicht erstellt werden da Zahl oder Belegnummer nicht geladen werden konnten. (Tan: {order.Tan}, TN: {belegung.TNR}, KNR: {belegung.KNR})",
                                                routingKey: "error.booking.invoice.created");
                                        }
                                        else
                                        {
                                            transaction.Commit();
                                        }
                                    }
                                }
                            }
                            //End Rechnung

                            foreach (var discountedFee in zahlungen)
                            {
                                // merge the negative entry into another invoice entry with the same fee type that outweighs it
                                ZAHLUNG regularInvoice = belegung.Zahlungen.FirstOrDefault(x => x.GEB_ART == discountedFee.GEB_ART
                                        && x.ID != discountedFee.ID
                                        && x.BETRAG > discountedFee.BETRAG * -1.0m
                                );
                                // The partner entry needs the same GEB_ART, another ID and a
                                // BETRAG strictly above the discount's absolute value. Example:
                                // -15 merges into 100, leaving 85. Without an invoice the merge
                                // changes only the in-memory list used for allocation, and neither
                                // entry is written back.
                                if (regularInvoice != null)
                                {
                                    regularInvoice.BETRAG += discountedFee.BETRAG;
                                    belegung.Zahlungen.Remove(discountedFee);
                                    if (createInvoice)
                                    {
                                        dbContext.Connection.DeleteById<ZAHLUNG>(discountedFee.ID);
                                    }
                                }
                            }

                            foreach (var sollZahlung in belegung.Zahlungen)
                            {
                                // The booked amount is capped by BET_OFFEN, the entry and what is
                                // left of the payment. Example: BET_OFFEN 85, entries 85 and 10,
                                // payment 50 gives 50 for the first entry; the second then gets 0
                                // and is skipped.
                                decimal betrag = Math.Min(belegung.BET_OFFEN.Value, Math.Min(sollZahlung.BETRAG.Value, remainingAmount));
                                var kontoNr = GetKontoNr(order, sollZahlung);
                                var defaultBelegnr = this.GetDefaultBelegnr(order);

                                // With an invoice, every remaining debit entry gets the invoice
                                // number, even one that receives no money in this call.
                                if (createInvoice)
                                {
                                    sollZahlung.Zahlnummer = nextRechnungsNr;
                                    dbContext.Connection.Update(sollZahlung);
                                }

                                // Amounts of 0.001 or less, including negative entries that found
                                // no partner, produce no payment row.
                                if (betrag > 0.001m)
                                {
                                    // create invoice item
                                    var zahlung_gs = new ZAHLUNG_GS
                                    {
                                        ID = dbContext.GetNextId<ZAHLUNG>(),
                                        KNR = belegung.KNR,
                                        TNR = belegung.TNR,
                                        TYP = "T",
                                        BELEGID = belegId.ToInt(),
                                        ZAHL_AUS_ID = 0,
                                        DATUM = DateTime.Now.Date,
                                        UHRZEIT = DateTime.Now.ToString("HH:mm"),
                                        BELEG = defaultBelegnr.Truncate(12),
                                        BETRAG = Math.Round(betrag, 2),
                                        FAKTOR = 0.0m,
                                        EINZELPREIS = 0.0m,
                                        ABW_NR = sollZahlung.ABW_NR,
                                        ABW_TYP = sollZahlung.ABW_TYP,
                                        ZBJahr = "",
                                        ZBLfdNr = 0,
                                        ZBDruckID = 0,
                                        Zahlnummer = sollZahlung.Zahlnummer,
                                        Status = "    ",
                                        preiskat = -1,//int
                                        org_zahlid = State.IsPrivoriaV5() ? sollZahlung.ID : 0,
                                        kasse_id = 0,
                                        intern = "F",
                                        zpf = sollZahlung.zpf,
                                        rchg_info = "",
                                        rchg_sort = 0,
                                        asvg = " ",
                                        belegid_tn = 0,
                                        konto2 = "",
                                        zahlart = zahlart.Truncate(2),
                                        gutscheinid = 0,
                                        ART = sollZahlung.ART,
                                        GEB_ART = sollZahlung.GEB_ART,
                                        SOLL_IST = "I",
                                        TEXT = $"{sollZahlung.TEXT.Truncate(51)} Epayment".Truncate(60),
                                        FAELLIGKEIT = Constants.MINDATE,
                                        MWST = sollZahlung.MWST,
                                        DP = sollZahlung.DP,
                                        KONTO = kontoNr.Truncate(12),
                                        KOSTENST = sollZahlung.KOSTENST
                                    };

                                    // The payment row takes its ID from the ZAHLUNG sequence and
                                    // links back to the debit entry through org_zahlid under V5
                                    // only.
                                    dbContext.Connection.Save(zahlung_gs);
                                    // The extra third-party row is written only when an id is
                                    // configured and the database version is at least the one
                                    // given; Version.Parse throws when DbVersion cannot be parsed.
                                    if (ConfigurationManager.Settings.BookingOptions.EpaymentThirdPartyId != null && Version.Parse(State.DbVersion) >= Version.Parse("4.20.62.03"))
                                    {
                                        var zahlung_ext = new ZAHLUNG_EXT
                                        {
                                            zahlung_id = zahlung_gs.ID,
                                            drittanbieter_id = ConfigurationManager.Settings.BookingOptions.EpaymentThirdPartyId.Value
                                        };
                                        dbContext.Connection.Insert(zahlung_ext);
                                    }
                                    //Decrease offene Beträge
                                    belegung.BET_OFFEN -= betrag;
                                    // BET_OFFEN is rounded to cents after each deduction, so the
                                    // next entry's cap reads the rounded value.
                                    belegung.BET_OFFEN = Math.Round(belegung.BET_OFFEN.Value, 2);
                                    remainingAmount -= betrag;

                                    // Spreads the booked amount over this group's attendees with
                                    // fees still open, in order, moving it from TotalFee to
                                    // AmountPaid. Example: 50 over attendees owing 30 and 40
                                    // leaves them owing 0 and 20.
                                    var betraggut = betrag;
                                    //Decrease offene Beträge on all Attendants
                                    foreach (var regReg in belegGroup.Where(x => x.Attendant.Fees != null && x.Attendant.Fees.TotalFee > 0))
                                    {
                                        if (betraggut > 0)
                                        {
                                            var amount = Math.Min(regReg.Attendant.Fees.TotalFee.Value, betraggut);
                                            betraggut -= amount;

                                            regReg.Attendant.Fees.AmountPaid = regReg.Attendant.Fees.AmountPaid + amount;
                                            regReg.Attendant.Fees.TotalFee = regReg.Attendant.Fees.TotalFee - amount;
                                        }
                                    }
                                    // A remainder is then spread over every attendee of the order
                                    // detail that still owes something.
                                    if (betraggut > 0)
                                    {
                                        foreach (var reg in orderDetail.Attendants.Where(att => att.Fees != null && att.Fees.TotalFee > 0))
                                        {
                                            if (betraggut > 0)
                                            {
                                                var amount = Math.Min(reg.Fees.TotalFee.Value, betraggut);
                                                betraggut -= amount;

                                                reg.Fees.AmountPaid = reg.Fees.AmountPaid + amount;
                                                reg.Fees.TotalFee = reg.Fees.TotalFee - amount;
                                            }
                                        }
                                    }

                                    order.AddProtocol(Localization.Epayment.PaymentRecordedHeader,
                                        Localization.Epayment.PaymentRecordedBody.Fmt(betrag, epaymentTransactionInfo.TransactionId, orderDetail.Course),
                                        routingKey: "sucess.booking.payment.recorded", recipient: ProtocolRecipient.All);
                                }
                            }

                            // The epayment link is stored even when no invoice is created.
                            belegung.epayment_id = epayment.Id;
                            if (createInvoice)
                            {
                                belegung.RCHG_DATUM = DateTime.Today;
                                belegung.RCHGNR = nextRechnungsNr;

                                // Sums the debit entries left after merging, so a netted discount
                                // is already included. Example: 100 and -15 merged give 85.
                                var belegGesamtSoll = belegung.Zahlungen.Where(z => z.SOLL_IST == "S").Sum(z => z.BETRAG.GetValueOrDefault());

                                // Builds the invoice header from the recipient person; a Gender of
                                // "W" or "M" maps to the salutation shown, and any other value
                                // gives an empty one.
                                var rechnung = new Rechnung
                                {
                                    Id = dbContext.GetNextId<Rechnung>(),
                                    Zahlnummer = nextRechnungsNr,
                                    Belegid = belegung.Id,
                                    Typ = "R",
                                    Betrag = (double?)belegGesamtSoll,
                                    Datum = DateTime.Today,
                                    Bemerkung = null,
                                    Gebucht = "W",
                                    Mwstbetrag = 0.00,
                                    Refrchg = 0,
                                    Belegnummer = $"{GlobalInfos.GrundSys.BelegNrRchgPrae}{nextBelegNr}{GlobalInfos.GrundSys.BelegNrRchgSuff}",
                                    Fibu_Betrag = (double?)belegGesamtSoll,
                                    Fibu = "W",
                                    Abw_Nr = 0,
                                    Zpf = person.Id.ToInt(),
                                    Anrede = person.Gender?.ToUpper() == "W" ? "Frau" : person.Gender?.ToUpper() == "M" ? "Herrn" : "",
                                    Name1 = person.FirstName + " " + person.LastName,
                                    Name2 = "",
                                    Name3 = "",
                                    Strasse = person.Street + " " + person.StreetNumber,
                                    Ort = person.PostalCode + " " + person.City,
                                    Nation = "",
                                    Pers_Nr = "",
                                    Kassenz = $"{belegung.KASSENZ}"
                                };
                                dbContext.Connection.Insert(rechnung);
                                log.Info($"Rechnung erstellt Id: {rechnung.Id}, Beleg:{rechnung.Belegnummer} (Tan: {order.Tan}, TN: {belegung.TNR}, KNR: {belegung.KNR})");
                                order.AddProtocol(Localization.Epayment.InvoiceCreatedHeader,
                                      Localization.Epayment.InvoiceCreatedBody.Fmt(belegung.KNR, belegung.TNR, nextRechnungsNr, nextBelegNr),
                                      routingKey: "sucess.booking.invoice.created");
                            }
                            
                            // Persists BET_OFFEN, epayment_id and, with an invoice, RCHGNR and
                            // RCHG_DATUM in one update.
                            dbContext.Connection.Update(belegung);
                        }
                    }
                }
                //Update Total
                order.ComputeTotalFees();             
            }
        }

        /// <summary>
        /// Picks the account number for an epayment row by the configured strategy: the configured
        /// default, the debit entry's KONTO, or one with the other as fallback when empty. Empty
        /// and unknown strategies return an empty string.
        /// </summary>
        private string GetKontoNr(InternalOrder order, ZAHLUNG soll)
        {
            switch (ConfigurationManager.Settings.BookingOptions.EpaymentAccountNumberHandlingStrategy)
            {
                case EpaymentAccountNumberHandlingStrategyEnum.Config:
                    return this.GetDefaultEpayKontoNr(order);
                case EpaymentAccountNumberHandlingStrategyEnum.ConfigOrExisting:
                    return StringHelper.WithDefault(this.GetDefaultEpayKontoNr(order), soll.KONTO);
                case EpaymentAccountNumberHandlingStrategyEnum.Existing:
                    return soll.KONTO;
                case EpaymentAccountNumberHandlingStrategyEnum.ExistingOrConfig:
                    return StringHelper.WithDefault(soll.KONTO, this.GetDefaultEpayKontoNr(order));
                default:
                case EpaymentAccountNumberHandlingStrategyEnum.Empty:
                    return string.Empty;
            }
        }



        /// <summary>
        /// For each booking with a positive id whose BELEGUNG has a fee or debit amount, it
        /// rewrites ZAHLART, BELEGNR and the bank columns, then optionally the open debit entries.
        /// The booking at Idx 0 is the one treated as the first BELEGUNG.
        /// </summary>
        public void ChangePayment(IOrmLiteDbContext dbContext, InternalOrder internalOrder, PaymentDetails newPaymentDetails)
        {
            var zahlart = this.GetZahlart(internalOrder);
            var defaultBelegnr = this.GetDefaultBelegnr(internalOrder);
            var isPrivoriaV5 = State.IsPrivoriaV5();
            var bookings = internalOrder.GetInternalRegistrationInfos();

            foreach (var booking in bookings)
            {
                var belegId = booking.InternalRegistrationId.ToInt();
                if (belegId > 0)
                {
                    var belegung = dbContext.Connection.SingleById<BELEGUNG>(belegId);
                    if (belegung != null && (belegung.ENTGELT > 0 || belegung.BETRAG > 0))
                    {
                        var oldBelegnr = belegung.BELEGNR;

                        belegung.ZAHLART = zahlart.Truncate(1);
                        belegung.BELEGNR = defaultBelegnr.Truncate(12);
                        // The contexts are rebuilt for every booking, so attendee reordering and,
                        // outside V5, the protocol entry from CreateOrderDetailsHelperContext
                        // happen once per booking.
                        var odCtx = CreateOrderDetailsHelperContext(ConfigurationManager, booking, isPrivoriaV5);
                        var attCtx = CreateAttendeeHelperContext(odCtx, booking, booking.Attendant);
                        PopulatePaymentMethod(belegung, odCtx, attCtx, booking.Idx == 0);
                        dbContext.Connection.Update(belegung);

                        // Update account holder, payer and receipt number on the open debit entries
                        if (internalOrder.PaymentDetails?.PaymentMethod == PaymentMethod.debit && attCtx.DifferentAccountHolder
                            || oldBelegnr != belegung.BELEGNR
                            || isPrivoriaV5)
                        {
                            // Touches only open debit entries of this BELEGUNG whose DP is not "S"
                            // and which are not linked to another entry through org_zahlid.
                            foreach (var zahlung in dbContext.Connection.Select<ZAHLUNG>(x => x.BELEGID == belegId && x.SOLL_IST == "S" && x.DP != "S" && (x.org_zahlid == null || x.org_zahlid == 0)))
                            {
                                if (attCtx.DifferentAccountHolder)
                                {
                                    // The payer deviation points at the account holder with type
                                    // "T"; without a different holder it is reset to 0 and an
                                    // empty type.
                                    zahlung.ABW_NR = internalOrder.BankAccount.AccountHolderId.LocalId.ToInt();
                                    zahlung.ABW_TYP = "T";
                                }
                                else
                                {
                                    zahlung.ABW_NR = 0;
                                    zahlung.ABW_TYP = string.Empty;
                                }

                                if (isPrivoriaV5)
                                {
                                    // Under V5 the payer is the billing recipient or, failing
                                    // that, the account owner; bankid is the parsed BankAccountId
                                    // for a direct debit and 0 otherwise, including when parsing
                                    // fails.
                                    zahlung.zpf = (internalOrder.BillingRecipientPerson ?? internalOrder.UserAccountPerson).Id.LocalId.ToInt();
                                    zahlung.bankid = internalOrder.PaymentDetails?.PaymentMethod == PaymentMethod.debit ? (int.TryParse(internalOrder.PaymentDetails?.BankAccountId, out var bid) ? bid : 0) : 0;
                                }
                                // BELEG receives the full default number, while BELEGNR on the
                                // BELEGUNG was limited to 12 characters above.
                                zahlung.BELEG = defaultBelegnr;
                                dbContext.Connection.Update(zahlung);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports registrations of other vendors for a cooperation course. It returns early when
        /// the course is unknown (logged) or no participant comes from another vendor. All existing
        /// BELEGUNG rows of the local course are loaded once and handed to the master or anonymous
        /// path, and the import time is stamped unless skipImportDate is set.
        /// </summary>
        public void ProcessExternalCooperationRegistrations(IOrmLiteDbContext dbContext, GlobalId masterCourseId, List<CooperationParticipant> cooperationParticipants, bool masterSignup, bool skipImportDate)
        {
            // get master course from cooperation
            var coopCourse = dbContext.Connection.Single<CooperationCourse>(cc => cc.MasterCourseId == masterCourseId.ToString());
            if (coopCourse == null)
            {
                log.Error($"v2g - Kooperationskurs {masterCourseId} konnte nicht gefunden werden. Referenz Anmeldungen können nicht importiert werden.");
                return;
            }
            // A participant counts only when its VendorId differs from this system's vendor id.
            if (cooperationParticipants == null || !cooperationParticipants.Any(cp => cp.VendorId.ToString() != State.VendorId))
            {
                return;
            }

            var existingBelegs = dbContext.Connection.Select<BELEGUNG>(b => b.KNR == coopCourse.CourseId);
            
            if (masterSignup)
            {
                // master registrations (Mehrfachanmeldungskurs)
                ProcessMasterCooperationRegistrations(dbContext, masterCourseId.LocalId, cooperationParticipants, existingBelegs);
            }
            else
            {
                ProcessAnonymousCooperationRegistrations(dbContext, coopCourse.CourseId, cooperationParticipants, existingBelegs);
            }

            if (!skipImportDate)
            {
                coopCourse.LastRegistrationImportAt = DateTime.Now;
                dbContext.Connection.Save(coopCourse);
            }
        }

        /// <summary>
        /// Throws unless the stored GUTHABEN is positive and matches the balance derived from
        /// ZAHLUNG within 0.01 after rounding both to 5 decimals. Example: GUTHABEN 20.00 against
        /// 19.995 passes, against 19.98 fails; a missing account counts as zero GUTHABEN.
        /// </summary>
        public void ValidateUserBalance(IOrmLiteDbContext dbContext, GlobalId userAccountId)
        {
            var guthaben = dbContext.Connection.Single<TEILNEHM>(dbContext.Connection.From<TEILNEHM>()
                .Select(t => t.GUTHABEN)
                .Where(t => t.NR == userAccountId.ToInt()))?.GUTHABEN;
            if (guthaben.GetValueOrDefault() <= 0d)
            {
                throw new Exception("Es ist kein Guthaben zur Umwandlung vorhanden.");
            }

            var balance = GetUserBalanceByZahlung(dbContext, userAccountId);
            if (balance.GetValueOrDefault() <= 0.0m || Math.Abs(Math.Round(balance.Value, 5) - StringHelper.ToDecimal(Math.Round(guthaben.Value, 5))) >= 0.01m)
            {
                log.Error($"Die Summe der Zahlungen stimmt nicht mit dem Guthaben überein. Zahlung: {balance}, Teilnehmer ({userAccountId.LocalId}): {guthaben}");
                throw new Exception("Die Summe der Zahlungen stimmt nicht mit dem Guthaben überein.");
            }
        }

        /// <summary>
        /// Sets dynamic data per item through SQL templates and returns only the failed items, each
        /// with an ErrorMessage. Checks run in this order: identifiers, data present, templates
        /// present, allowed keys, BELEGUNG lookup, update count. Successful items are not returned
        /// but may get InternalRegistrationId filled in.
        /// </summary>
        public List<AttendeeDynamicDataContainer> BulkSetAttendeeDynamicData(IOrmLiteDbContext dbContext, List<AttendeeDynamicDataContainer> dynamicAttendeeData)
        {
            var failed = new List<AttendeeDynamicDataContainer>();
            foreach (var data in dynamicAttendeeData)
            {
                var hasRegistrationId = data.InternalRegistrationId.HasValue && data.InternalRegistrationId.Value > 0;
                // An item needs either a positive registration id or both a complete CourseId and
                // PersonId.
                if (!hasRegistrationId && (!data.CourseId.IsComplete() || !data.PersonId.IsComplete()))
                {
                    data.ErrorMessage = "Weder BelegId noch PersonId+CourseId wurden angegeben.";
                    failed.Add(data);
                    continue;
                }

                if (OperationsExtensions.IsNullOrEmpty(data.DynamicData))
                {
                    data.ErrorMessage = "Keine dynamischen Daten zum Setzen vorhanden.";
                    failed.Add(data);
                    continue;
                }

                // Both templates are fetched again for every item; a missing template fails each
                // item rather than the whole call.
                var setQuery = ConfigurationManager.SqlTemplates.GetQuery("Booking", "SetDynamicData", default(SqlCommandType));
                var paramsQuery = ConfigurationManager.SqlTemplates.GetQuery("Booking", "DynamicDataParamsList", default(SqlCommandType));
                if (setQuery == null || setQuery.Statement.IsNullOrEmpty() || paramsQuery == null || paramsQuery.Statement.IsNullOrEmpty())
                {
                    data.ErrorMessage = "Fehlende SQL-Templates für das Setzen der dynamischen Daten.";
                    failed.Add(data);
                    continue;
                }

                // The allowed names come from a comma-separated template statement and compare
                // case-insensitively. Example: allowed "a, b" with data {A: 1} binds A = 1 and b =
                // null, while data {c: 1} fails the item.
                var expectedParams = new HashSet<string>(paramsQuery.Statement.Split(',').Select(x => x.Trim()), StringComparer.OrdinalIgnoreCase);
                var unexpectedParams = data.DynamicData.Keys.Where(key => !expectedParams.Contains(key)).ToList();
                if (unexpectedParams.Any())
                {
                    data.ErrorMessage = "Unerwartete Parameter in DynamicData: " + string.Join(", ", unexpectedParams) + ".";
                    failed.Add(data);
                    continue;
                }

                var sqlParams = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var item in data.DynamicData)
                {
                    sqlParams[item.Key] = item.Value;
                }
                // Every allowed name the data omits is bound as null, so the template always gets
                // a full parameter set.
                foreach (var param in expectedParams)
                {
                    if (!sqlParams.ContainsKey(param))
                    {
                        sqlParams[param] = null;
                    }
                }

                int belegId;
                if (hasRegistrationId)
                {
                    belegId = data.InternalRegistrationId.Value;
                }
                else
                {
                    // Finds the BELEGUNG by course and person; if several rows match, Single takes
                    // the first one returned.
                    var query = dbContext.Connection.From<BELEGUNG>()
                        .Select(b => b.Id)
                        .Where(b => b.KNR == data.CourseId.LocalId && b.TNR == data.PersonId.ToInt());
                    var belegung = dbContext.Connection.Single(query);
                    if (belegung == null)
                    {
                        data.ErrorMessage = "Belegung wurde nicht gefunden.";
                        failed.Add(data);
                        continue;
                    }
                    data.InternalRegistrationId = belegung.Id;
                    belegId = belegung.Id;
                }

                // booking_id is set last, so it wins over a DynamicData key of the same name.
                sqlParams["booking_id"] = belegId;
                // Exactly one updated row counts as success; zero or more than one makes the item
                // fail, though any update already ran.
                if (dbContext.Connection.ExecuteNonQuery(setQuery.Statement, sqlParams) != 1)
                {
                    data.ErrorMessage = "Es wurde beim Speichern kein Datensatz aktualisiert.";
                    failed.Add(data);
                }
            }
            return failed;
        }

        /// <summary>
        /// For each participant from another vendor, the vendor and its person are fetched or
        /// created when either count is positive, and offline and online registrations are
        /// reconciled separately.
        /// </summary>
        private void ProcessAnonymousCooperationRegistrations(IOrmLiteDbContext dbContext, string courseId, List<CooperationParticipant> cooperationParticipants, List<BELEGUNG> existingBelegs)
        {
            foreach (var participant in cooperationParticipants.Where(cp => cp.VendorId.ToString() != State.VendorId))
            {
                var hasRegistrations = participant.RegistrationCount > 0;
                var hasRegistrationsOnline = participant.RegistrationOnlineCount > 0;

                //Creating vendor or booking person when count > 0, skip anonymous booking when count is zero
                var nonOnlineCreateVendor = hasRegistrations;
                var onlineCreateVendor = hasRegistrationsOnline;
                var createPerson = hasRegistrations || hasRegistrationsOnline;
                var vendor = GetCooperationVendor(dbContext, participant.VendorId, participant.VendorName, nonOnlineCreateVendor || onlineCreateVendor, createPerson);
                // Without a person nothing is reconciled. So a vendor reporting zero in both
                // counts has its registrations cleared only if it already has a person.
                if (vendor != null && vendor.PersonId.HasValue)
                {
                    ProcessCooperationRegistrationCounts(dbContext, participant, vendor, existingBelegs, courseId, hasRegistrations, false);
                    ProcessCooperationRegistrationCounts(dbContext, participant, vendor, existingBelegs, courseId, hasRegistrationsOnline, true);
                }
            }
        }

        private void ProcessCooperationRegistrationCounts(IOrmLiteDbContext dbContext, CooperationParticipant participant, CooperationVendor vendor, List<BELEGUNG> existingBelegs, string courseId, bool hasRegistrations, bool online)
        {
            // Counts this vendor's existing rows of the requested kind: NURONLINE "W" for online,
            // anything else otherwise. The list is the one loaded before any signups, and both
            // calls read it.
            int currentBelegungCount = online ? 
                existingBelegs?.Count(b => b.TNR == vendor.PersonId.Value && b.NURONLINE == "W") ?? 0 : 
                existingBelegs?.Count(b => b.TNR == vendor.PersonId.Value && b.NURONLINE != "W") ?? 0;
            // Example: reported 5 with 3 existing signs up 2; reported 1 with 3 existing signs out
            // 2; equal counts change nothing.
            if (hasRegistrations)
            {
                int cooperationCount = online ? participant.RegistrationOnlineCount : participant.RegistrationCount;

                if (cooperationCount > currentBelegungCount)
                {
                    int signupCount = cooperationCount - currentBelegungCount;

                    SignupAnonymousCooperationRegistrations(dbContext, courseId, vendor, signupCount, online);

                    log.Info($"v2g - {signupCount} Neue{(online ? " Online" : "")} Referenz Anmeldungen zum Kurs {courseId} für {vendor.VendorName}");

                }
                else if (cooperationCount < currentBelegungCount)
                {
                    int signoutDiff = currentBelegungCount - cooperationCount;

                    SignoutAnonymousCooperationRegistrations(dbContext, courseId, existingBelegs, vendor, signoutDiff, online);

                    log.Info($"v2g - {signoutDiff} entfernte{(online ? " Online" : "")} Referenz Anmeldungen zum Kurs {courseId} für {vendor.VendorName}");
                }
            }
            else if (vendor != null)
            {
                // clear registrations
                if (vendor.PersonId.HasValue && currentBelegungCount > 0)
                {
                    SignoutAnonymousCooperationRegistrations(dbContext, courseId, existingBelegs, vendor, currentBelegungCount, online);

                    log.Info($"v2g - {currentBelegungCount} entfernte{(online ? " Online" : "")} Referenz Anmeldungen zum Kurs {courseId} für {vendor.VendorName}");
                }
            }
        }

        /// <summary>
        /// Inserts signupCount identical anonymous BELEGUNG rows for the vendor person, each with a
        /// status entry, then raises the course's TEIL_AKT by the same count.
        /// </summary>
        private void SignupAnonymousCooperationRegistrations(IOrmLiteDbContext dbContext, string courseId, CooperationVendor vendor, int signupCount, bool online)
        {
            //turnover for signin to course
            var reg = new BELEGUNG(true, State.IsPrivoriaV5())
            {
                KNR = courseId,
                TNR = vendor.PersonId.Value,
                STATUS_1 = CourseMapping.ToStatus1(RegistrationLevel.Normal),
                FIRMA = vendor.PersonId.Value,
                BEMERKUNG = ("Mehrfachanmeldung; cyvivanKOOP Anmeldung von " + vendor.VendorName).Truncate(255),
                NURONLINE = online ? "W" : "F",
            };
            if (State.IsPrivoriaV5())
            {
                reg.BEZUG = 2; //BelegungBezug.ZusatzImport 
            }

            // One object is reused; assigning a fresh Id before each Save makes every iteration
            // store a new row rather than update the previous one.
            for (int i = 0; i < signupCount; i++)
            {
                reg.Id = dbContext.GetNextId<BELEGUNG>();
                dbContext.Connection.Save(reg);
                CreateStatusEntry(dbContext, reg.KNR, reg.TNR.Value, reg.Id, "18", "Mehrfachanmeldung cyvivanKOOP", "", "");
            }

            //update overall course participation
            var course = dbContext.Connection.SingleById<KURSE>(courseId);

            // TEIL_AKT is raised only when it already has a value, and only that column is written
            // back.
            if (course.TEIL_AKT.HasValue)
            {
                course.TEIL_AKT += signupCount;
                dbContext.Connection.UpdateOnly(course, p => new { p.TEIL_AKT }, x => x.NR == courseId);
            }
        }

        /// <summary>
        /// Creates one BELEGUNG for a named person attached to the vendor through FIRMA and writes
        /// its status entry; under V5 it is also linked to the vendor's own registration through
        /// FIRMABELEGID. Returns the new id.
        /// </summary>
        private int SignupMasterCooperationRegistration(IOrmLiteDbContext dbContext, string courseId, CooperationVendor vendor, int personId, int vendorRegistrationId, bool online, RegistrationLevel regLevel)
        {
            var belegung = new BELEGUNG(true, State.IsPrivoriaV5())
            {
                Id = dbContext.GetNextId<BELEGUNG>(),
                KNR = courseId,
                TNR = personId,
                FIRMA = vendor.PersonId.Value,
                BEMERKUNG = ("Mehrfachanmeldung; cyvivanKOOP Anmeldung von " + vendor.VendorName).Truncate(255),
                NURONLINE = online ? "W" : "F",
                STATUS_1 = CourseMapping.ToStatus1(regLevel),
            };
            if (State.IsPrivoriaV5())
            {
                belegung.BEZUG = 2; //BelegungBezug.ZusatzImport 
                belegung.FIRMABELEGID = vendorRegistrationId;
            }
            dbContext.Connection.Save(belegung);
            CreateStatusEntry(dbContext, belegung.KNR, belegung.TNR.Value, belegung.Id, "18", "Mehrfachanmeldung cyvivanKOOP", "", "");

            return belegung.Id;
        }

        /// <summary>
        /// Reads the vendor by id; with neither flag set it returns that result as is, possibly
        /// null. Otherwise it creates the vendor and, if asked, a TEILNEHM person for it, and saves
        /// the vendor only when one of these was created.
        /// </summary>
        private CooperationVendor GetCooperationVendor(IOrmLiteDbContext dbContext, long vendorId, string vendorName = null, bool createVendor = false, bool createPerson = false)
        {
            var vendor = dbContext.Connection.SingleById<CooperationVendor>(vendorId);
            if (createVendor || createPerson)
            {
                bool saveVendor = false;
                if (vendor == null)
                {
                    vendor = new CooperationVendor() { VendorId = vendorId, VendorName = vendorName };
                    saveVendor = true;
                }

                if (createPerson)
                {
                    // A person is created once per vendor; a vendor that already has a PersonId
                    // keeps it.
                    if (!vendor.PersonId.HasValue)
                    {
                        //create person for vendor
                        var teilnehm = new cyvivan.Connect.Privoria.Entities.TEILNEHM
                        {
                            NR = dbContext.GetNextId<cyvivan.Connect.Privoria.Entities.TEILNEHM>(),
                            NAME = vendorName,
                            ZUSATZ = "NICHT LÖSCHEN - cyvivanKOOP",
                            GESCHLECHT = "F",
                        };
                        dbContext.Connection.Insert(teilnehm);
                        vendor.PersonId = teilnehm.NR;
                        saveVendor = true;
                    }
                }
                if (saveVendor)
                {
                    dbContext.Connection.Save(vendor);
                }
            }
            return vendor;
        }

        /// <summary>
        /// Grants access when the BELEGUNG belongs to the user as participant or as FIRMA, or when
        /// any ZAHLUNG of it names the user as zpf or ABW_NR.
        /// </summary>
        public override bool CanAccessRegistration(IOrmLiteDbContext dbContext, GlobalId userAccountId, int registrationId)
        {
            return dbContext.Connection.Exists<BELEGUNG>(
                    b => b.Id == registrationId && (b.TNR == userAccountId.LocalId.ToInt() || b.FIRMA == userAccountId.LocalId.ToInt()))
                || dbContext.Connection.Exists<ZAHLUNG>(
                    z => z.BELEGID == registrationId && (z.zpf == userAccountId.LocalId.ToInt() || z.ABW_NR == userAccountId.LocalId.ToInt()));
        }

        protected override InternalOrder CreateVirtualOrder(IOrmLiteDbContext dbContext, long internalRegistrationId)
        {
            var registration = dbContext.Connection.Single<BELEGUNG>(b => b.Id == internalRegistrationId.ToInt());
            if (registration == null)
            {
                // An unknown id throws NotFoundException instead of returning null.
                throw new NotFoundException($"Could not retrieve data context for id={internalRegistrationId}");
            }
            return MapToVirtualOrder(dbContext, registration);
        }

        protected override InternalOrder MapToVirtualOrder(IOrmLiteDbContext dbContext, BELEGUNG belegung)
        {
            // Also loads the entries of the parent registration when FIRMABELEGID is set, so a
            // participant under a company booking sees the company's payments.
            var zahlungen = dbContext.Connection.Select<ZAHLUNG>(z => z.BELEGID == belegung.Id || (belegung.FIRMABELEGID > 0 && z.BELEGID == belegung.FIRMABELEGID));
            return MapToVirtualOrderWithZahlungen(belegung, zahlungen);
        }

        private InternalOrder MapToVirtualOrderWithZahlungen(BELEGUNG belegung, List<ZAHLUNG> zahlungen)
        {
            // Builds a non-virtual attendee summary, wraps it in a single order detail and then in
            // an order.
            var att = MapToAttendeeSummary(belegung, zahlungen, false);
            var od = CreateVirtualOrderDetails(belegung.KNR, att);
            return CreateVirtualOrder(od, att);
        }

        protected override InternalOrder CreateVirtualOrder(InternalOrderDetail od, AttendeeSummary att)
        {
            var io = new InternalOrder();
            io.UserAccountId = State.GlobalizePersonId(att.PersonId);
            // Without a stored OrderId a synthetic offline-cart id is built from person and
            // registration id. Example: person 12 and registration 345 give the local part
            // "12-345".
            io.OrderId = string.IsNullOrEmpty(att.OrderId) ? new GlobalId(State.VendorId, GlobalId.CartOfflineType, $"{att.PersonId}-{att.InternalId}").ToString() : att.OrderId;
            io.OrderDate = att.RegistrationDate;
            io.OrderDetails = new List<InternalOrderDetail> { od };
            io.PaymentDetails = new PaymentDetails
            {
                PaymentMethod = (this as IPrivoriaRepository).ToPaymentMethod(att.PaymentMethod),
                BankAccountId = att.BankAccountId
            };
            // With no billing recipient the person is billed.
            io.BillToAddressId = State.GlobalizePersonId(att.BillingRecipientId.WithDefault(att.PersonId));
            return io;
        }

        /// <summary>
        /// Loads the BELEGUNG rows of all orders in one query and passes the dictionary to the
        /// per-detail overload, so each detail needs no query of its own.
        /// </summary>
        public override void LoadCancellationTerms(IOrmLiteDbContext dbContext, List<InternalOrder> orders)
        {
            if (orders.IsNullOrEmpty())
            {
                return;
            }
            var ids = orders.GetInternalRegistrationInfos().Select(x => x.InternalRegistrationId).ToArray();
            var anmDic = dbContext.Connection.SelectByIds<BELEGUNG>(ids).ToDictionary(x => x.Id.ToString());

            if (ids.IsNullOrEmpty())
            {
                return;
            }
            foreach (var order in orders)
            {
                if (!order.OrderDetails.IsNullOrEmpty())
                {
                    foreach (var orderDetail in order.OrderDetails)
                    {
                        LoadCancellationTerms(dbContext, order, orderDetail, anmDic);
                    }
                }
            }
        }

        /// <summary>
        /// Starts each detail as withdrawable, lets the "05-CancellationTerms" script adjust it
        /// when one is compiled, and computes the cancellation fee only if it is still
        /// withdrawable. With an empty dictionary it queries this detail's rows itself.
        /// </summary>
        private void LoadCancellationTerms(IOrmLiteDbContext dbContext, InternalOrder order, InternalOrderDetail orderDetail, Dictionary<string, BELEGUNG> anmDic = null)
        {
            var ids = orderDetail.Attendants.GetInternalIds().ToList();
            if (anmDic.IsNullOrEmpty())
            {
                anmDic = dbContext.Connection.SelectByIds<BELEGUNG>(ids).ToDictionary(x => x.Id.ToString());
            }
            var anms = anmDic.TryGetValues(ids).ToList();
            // The script is told whether any of these rows has ANMELDEART "P".
            var otherUsersHaveBookedTogether = anms != null && anms.Any(a => a.ANMELDEART == "P");

            orderDetail.CancellationTerms = new OrderDetailCancellationTerms { CancellationMode = CancellationMode.Withdrawable };
            var customTermsProcessor = ConfigurationManager.GetCompiledScript<ICustomCancellationTermsProcessor>("05-CancellationTerms");
            customTermsProcessor?.ProcessOrderDetail(order, orderDetail, otherUsersHaveBookedTogether);

            if (orderDetail.CancellationTerms.CancellationMode == CancellationMode.Withdrawable)
            {
                orderDetail.CancellationTerms.CancellationFee = CalculateTotalCancellationFees(dbContext, orderDetail, anms);
            }
        }

        /// <summary>
        /// Turns a balance into a course booking: a BELEGUNG whose fee and open amount equal the
        /// balance, plus one debit ZAHLUNG for it, and returns the new BELEGUNG id. The first fee
        /// definition of the course supplies fee type (1 when none), text, due date and tax.
        /// </summary>
        public int SignupVariableCouponCourse(IOrmLiteDbContext dbContext, string courseId, decimal balance, GlobalId userAccountId)
        {
            // The user account's int id is held in belegId and stored as TNR of both rows.
            var belegId = userAccountId.ToInt();

            var kursGebs = dbContext.Connection.Select<KURS_GEB>(x => x.KNR == courseId);

            //turnover
            var isPrivoriaV5 = State.IsPrivoriaV5();
            decimal kmpWert = balance;
            var reg = new BELEGUNG(true, isPrivoriaV5)
            {
                Id = dbContext.GetNextId<BELEGUNG>(),
                KNR = courseId,
                TNR = belegId,
                BELEGNR = "",
                STATUS_1 = "A",
                ANMELDEART = string.IsNullOrEmpty(ConfigurationManager.Settings.BookingOptions.BookingSource) ? "I" : ConfigurationManager.Settings.BookingOptions.BookingSource,
                BEZUG = 1,
                BEMERKUNG = "Guthabenumwandlung mit SamplePortal".Truncate(255, addEllipsis: true),
                Erm_Grund = -1,
                DGFHDGH = "I",
                ENTGELT = kmpWert,
                BET_OFFEN = kmpWert,
                ZAHLART = "",
                NURONLINE = "F",
            };
            dbContext.Connection.Insert(reg);

            //debit entry for the balance
            KURS_GEB kursGeb = kursGebs?.FirstOrDefault();
            ZAHLUNG z = new ZAHLUNG(true)
            {
                KNR = reg.KNR,
                TNR = reg.TNR,
                TYP = "T",
                BELEGID = reg.Id,
                BELEG = reg.BELEGNR,
                zpf = isPrivoriaV5 ? reg.TNR : 0,
                SOLL_IST = "S",
                ART = "1",
                GEB_ART = kursGeb?.GEBART ?? 1,
                TEXT = kursGeb?.BEZEICHNUNG.Truncate(60),
                FAELLIGKEIT = kursGeb?.FAELLIGKEIT.GetValueOrDefault(Constants.MINDATE),
                MWST = kursGeb?.MWST,
                DP = "F",
                KONTO = GlobalInfos.GrundSys.Gutschein_Kto,
                KOSTENST = GlobalInfos.GrundSys.Gutschein_Kostenstelle,
                BETRAG = balance,
            };
            // The fee definition id is linked only under V5 and only when it is positive.
            if (isPrivoriaV5 && kursGeb?.ID > 0)
            {
                z.kursgeb_id = kursGeb.ID;
            }

            z.ID = dbContext.GetNextId<ZAHLUNG>();
            dbContext.Connection.Insert(z);
            return reg.Id;
        }

        /// <summary>
        /// Pays the open debit entries of one BELEGUNG from the user's GUTHABEN. Each entry gets a
        /// linked payment entry, the BELEGUNG's BET_OFFEN falls, a negative balance entry is
        /// booked, and GUTHABEN is recomputed from ZAHLUNG. It throws when entries are missing,
        /// when their sum disagrees with BET_OFFEN, or on short balance unless partial payment is
        /// allowed.
        /// </summary>
        public void PayRegistrationWithUserBalance(IOrmLiteDbContext dbContext, GlobalId userAccountId, int internalRegId, bool allowPartialPayment = false)
        {
            var registration = dbContext.Connection.SingleById<BELEGUNG>(internalRegId);
            if (registration == null)
            {
                throw new Exception($"Bezahlung von der Belegung {internalRegId} nicht möglich. Belegung wurde nicht gefunden.");
            }

            // Nothing open means nothing is written, not even the balance entry.
            if (registration.BET_OFFEN.GetValueOrDefault() <= 0)
            {
                // no open balance
                return;
            }

            // Entries with ART "G", with DP "S", or whose text carries either balance marker are
            // left out of the list the open amounts are computed from.
            var zahlungen = dbContext.Connection.Select<ZAHLUNG>(z => z.BELEGID == internalRegId && z.TYP=="T" && z.ART!="G" && z.DP!="S" && !z.TEXT.Contains("Guthaben-Anrechnung") && !z.TEXT.Contains("Guthaben-Buchung"));
            if (zahlungen.IsNullOrEmpty() || !zahlungen.Any(z => z.SOLL_IST == "S" && OffenerSollBetrag(z, zahlungen) > 0))
            {
                throw new Exception($"Bezahlung von der Belegung {internalRegId} nicht möglich. Es sind keine (offenen) soll Stellungen vorhanden.");
            }

            var totalBelegungKursKostenBetrag = 0.0m;
            foreach (var sollZahlung in zahlungen.Where(z => z.SOLL_IST == "S"))
            {
                totalBelegungKursKostenBetrag += OffenerSollBetrag(sollZahlung, zahlungen);
            }
            // The open amounts must add up to BET_OFFEN exactly. Example: entries of 60 and 40
            // with 10 already paid against the first give 90, so BET_OFFEN must be 90.
            if (totalBelegungKursKostenBetrag != registration.BET_OFFEN)
            {
                throw new Exception($"Bezahlung von der Belegung {internalRegId} nicht möglich. Offener Betrag der Belegung stimmt nicht mit den offenen Soll Stellungen überein.");
            }

            var userAccount = dbContext.Connection.SingleById<TEILNEHM>(userAccountId.ToInt());
            var balance = StringHelper.ToDecimal(userAccount?.GUTHABEN ?? 0.0d);
            // With allowPartialPayment a short or zero balance is spent as far as it goes instead
            // of throwing.
            if (balance == 0 || StringHelper.ToDecimal(balance) < totalBelegungKursKostenBetrag)
            {
                if (!allowPartialPayment)
                {
                    throw new Exception($"Bezahlung von der Belegung {internalRegId} nicht möglich. Nicht genügend Guthaben ({balance}) für offene Soll Stellungen ({totalBelegungKursKostenBetrag}) vorhanden.");
                }
            }

            decimal totalBelegungKursKostenBetragGut = 0.0m;
            foreach (var sollZahlung in zahlungen.Where(z => z.SOLL_IST == "S" && OffenerSollBetrag(z, zahlungen) > 0))
            {
                // The cap is the amount still open on the debit entry, so earlier partial
                // payments on the same entry are subtracted here.
                decimal amountGut = Math.Min(OffenerSollBetrag(sollZahlung, zahlungen), balance);
                // Once the balance is used up the cap is 0 and later entries are skipped. Example:
                // balance 70 with open 50 and 40 pays 50 and then 20.
                if (amountGut > 0.001m)
                {
                    // The payment entry is a clone of the debit entry, turned into an "I" entry
                    // with the balance markers in BELEG and zahlart. It links back through
                    // org_zahlid under V5 only.
                    var sollZahlungAmtGut = sollZahlung.Clone();
                    sollZahlungAmtGut.ID = dbContext.GetNextId<ZAHLUNG>();
                    sollZahlungAmtGut.SOLL_IST = "I";
                    sollZahlungAmtGut.org_zahlid = State.IsPrivoriaV5() ? sollZahlung.ID : 0;
                    sollZahlungAmtGut.TEXT = "Guthaben-Anrechnung " + sollZahlungAmtGut.TEXT;
                    sollZahlungAmtGut.BELEG = "Guthaben";
                    sollZahlungAmtGut.FAKTOR = 0.0m;
                    sollZahlungAmtGut.EINZELPREIS = 0.0m;
                    sollZahlungAmtGut.ABW_TYP = "T";
                    sollZahlungAmtGut.kursgeb_id = 0;
                    sollZahlungAmtGut.rchg_sort = 0;
                    sollZahlungAmtGut.zahlart = "G";
                    sollZahlungAmtGut.BETRAG = Math.Round(amountGut, 2);
                    sollZahlungAmtGut.FAELLIGKEIT = Constants.MINDATE;
                    dbContext.Connection.Save(sollZahlungAmtGut);

                    totalBelegungKursKostenBetragGut += amountGut;
                    balance -= amountGut;
                    // The changed BET_OFFEN of the registration is saved after the loop.
                    registration.BET_OFFEN -= amountGut;
                    registration.BET_OFFEN = Math.Round(registration.BET_OFFEN.Value, 2);
                }
            }

            // The balance entry is booked for the unrounded total, and GUTHABEN is rewritten from
            // ZAHLUNG afterwards rather than by subtracting here.
            dbContext.Connection.Update(registration);
            CreateGuthabenEntry(dbContext, userAccountId, registration.KNR, totalBelegungKursKostenBetragGut);
            UpdateUserBalance(dbContext, userAccountId);
        }

        /// <summary>
        /// Recomputes GUTHABEN from the ZAHLUNG rows, treating a missing result as 0, rounds it to
        /// cents and updates only that column.
        /// </summary>
        private void UpdateUserBalance(IOrmLiteDbContext dbContext, GlobalId userAccountId)
        {
            var userBalance = GetUserBalanceByZahlung(dbContext, userAccountId).GetValueOrDefault();
            dbContext.Connection.UpdateOnly(new TEILNEHM { GUTHABEN = (Math.Round((double)userBalance, 2)) }, t => new { t.GUTHABEN }, t => t.NR == userAccountId.ToInt());
        }

        /// <summary>
        /// Returns 0 for a null entry, an entry that is not "S", or a BETRAG of 0.001 or less.
        /// Otherwise it subtracts the cent-rounded "I" entries linked to it through org_zahlid from
        /// the full list passed in. Example: 100 with linked 30.004 and 20 leaves 50.
        /// </summary>
        private decimal OffenerSollBetrag(ZAHLUNG sollZahlung, List<ZAHLUNG> zahlungen)
        {
            if (sollZahlung == null || sollZahlung.SOLL_IST != "S" || sollZahlung.BETRAG.GetValueOrDefault() <= 0.001m)
            {
                return 0.0m;
            }

            decimal betrag = sollZahlung.BETRAG.Value;
            // Habenzahlungen mit orgzahl.Id = Sollzahlung.Id abziehen
            foreach (var z in zahlungen.Where(z => z.org_zahlid == sollZahlung.ID && z.SOLL_IST == "I"))
            {
                betrag -= Math.Round(z.BETRAG.GetValueOrDefault(), 2);
            }

            return betrag;
        }

        /// <summary>
        /// Books the negative side of a balance transfer: no BELEGUNG link, blank course number,
        /// ART "G", the amount negated and the course named in TEXT. Example: amount 50 gives
        /// BETRAG -50.
        /// </summary>
        private ZAHLUNG CreateGuthabenEntry(IOrmLiteDbContext dbContext, GlobalId userAccountId, string courseId, decimal amount)
        {
            ZAHLUNG bug = new ZAHLUNG() //BuchungUmGutSoll
            {
                ID = dbContext.GetNextId<ZAHLUNG>(),
                KNR = "      ",
                TNR = userAccountId.ToInt(),
                TYP = "T",
                ART = "G",
                GEB_ART = 0,
                SOLL_IST = "",
                BELEGID = 0,
                ZAHL_AUS_ID = 0,
                DATUM = DateTime.Today,
                UHRZEIT = DateTime.Now.ToString("HH:mm"),
                TEXT = "ausgebucht für Kurs " + courseId + " (Guthabenumwandlung)",
                BELEG = "      ",
                BETRAG = amount * -1.0m,
                KONTO = "",
                KOSTENST = "",
                KOSTENTR = null,
                FAELLIGKEIT = Constants.MINDATE,

                FAKTOR = 0.0m,
                EINZELPREIS = 0.0m,
                MWST = 0,
                ABW_NR = 0,
                ABW_TYP = string.Empty,
                DP = "F",
                ZBJahr = "",
                ZBLfdNr = 0,
                ZBDruckID = 0,
                Zahlnummer = 0,
                Status = "    ",
                preiskat = -1,//int
                kursgeb_id = null,
                org_zahlid = 0,
                kasse_id = 0,
                rchg_info = "",
                rchg_sort = 0,
                intern = "F",
                asvg = "",
                belegid_tn = 0,
                konto2 = "",
                zahlart = "",
                zpf = userAccountId.ToInt(),
                bankid = null,//int?
                matid = null,//int?
                ih_honart = null,
                ih_dkid = null,//int?
                ih_rpid = null,//int?
                quittung_id = null,//int?
            };
            dbContext.Connection.Insert(bug);
            return bug;
        }

        /// <summary>
        /// Inserts a zero-amount "N" entry attached to a BELEGUNG, carrying the given ART, text and
        /// status; the cooperation signups use it with ART "18".
        /// </summary>
        private static ZAHLUNG CreateStatusEntry(IOrmLiteDbContext dbContext, string knr, int tnr, int belegId, string art, string text, string beleg, string status, int? abwNr = 0, string abwTyp = null)
        {
            ZAHLUNG bug = new ZAHLUNG()
            {
                ID = dbContext.GetNextId<ZAHLUNG>(),
                KNR = knr,
                TNR = tnr,
                TYP = "T",
                ART = art,
                GEB_ART = 0,
                SOLL_IST = "N",
                BELEGID = belegId,
                ZAHL_AUS_ID = 0,
                DATUM = DateTime.Today,
                UHRZEIT = DateTime.Now.ToString("HH:mm"),
                TEXT = text,
                BELEG = beleg,
                BETRAG = 0.0m,
                KONTO = "",
                KOSTENST = "",
                KOSTENTR = null,
                FAELLIGKEIT = Constants.MINDATE,

                FAKTOR = 0.0m,
                EINZELPREIS = 0.0m,
                MWST = 0,
                ABW_NR = abwNr.GetValueOrDefault(),
                ABW_TYP = abwTyp ?? string.Empty, 
                DP = "F",
                ZBJahr = "",
                ZBLfdNr = 0,
                ZBDruckID = 0,
                Zahlnummer = 0,
                Status = status,
                preiskat = -1,//int
                kursgeb_id = null,
                org_zahlid = 0,
                kasse_id = 0,
                rchg_info = "",
                rchg_sort = 0,
                intern = "F",
                asvg = "",
                belegid_tn = 0,
                konto2 = "",
                zahlart = "",
                zpf = null,//int?
                bankid = null,//int?
                matid = null,//int?
                ih_honart = null,
                ih_dkid = null,//int?
                ih_rpid = null,//int?
                quittung_id = null,//int?
            };
            dbContext.Connection.Insert(bug);
            return bug;
        }
        static AttendeeSummary MapToAttendeeSummary(BELEGUNG b, List<ZAHLUNG> zahlungen, bool isVirtual = false)
        {
            // The first entry with a positive zpf names the billing recipient; without one, TNR is
            // used, and the same applies to the bank id from bankid.
            var billingRecipient = zahlungen?.FirstOrDefault(z => (z.zpf != null && z.zpf > 0))?.zpf?.ToString() ?? b.TNR?.ToString();
            var bankAccountId = zahlungen?.FirstOrDefault(z => (z.bankid != null && z.bankid > 0))?.bankid?.ToString();
            
            // A virtual summary always gets level Virtual; otherwise STATUS_1 is mapped, and a
            // null STATUS_1 gives WaitingList.
            var registrationLevel = !isVirtual ? b.STATUS_1 != null ? CourseMapping.ToRegistrationLevel(b.STATUS_1) : RegistrationLevel.WaitingList : RegistrationLevel.Virtual;
            
            return new AttendeeSummary
            {
                CourseId = b.KNR,
                InternalId = b.Id,
                InvoiceNumber = b.KASSENZ.HasValue ? b.KASSENZ.Value.ToString() : null,
                PersonId = b.TNR?.ToString(),
                RegistrationDate = b.ANM_DATUM,
                RegistrationLevel = registrationLevel,
                RegularFee = b.ENTGELT,
                DiscountId = b.Erm_Grund != null ? b.Erm_Grund.ToString() : null,
                PaymentMethod = b.ZAHLART,
                BankAccountId = bankAccountId,
                BillingRecipientId = StringHelper.WithDefault(billingRecipient, b.TNR?.ToString()),
            };
        }

        /// <summary>
        /// Reconstructs the undiscounted amount of an entry written with the "(erm. id)" marker. It
        /// needs a positive id, that marker in TEXT and a discount found under that id; any other
        /// case reports no discount with the full BETRAG as original.
        /// </summary>
        private bool IsDiscounted(IOrmLiteDbContext dbContext, int? discountId, ZAHLUNG e, out decimal originalAmount, out decimal reduction)
        {
            if (discountId > 0 && !string.IsNullOrWhiteSpace(e.TEXT) && e.TEXT.Contains($"(erm. {discountId})") && DiscountsDetailsRepository.TryGetDiscountByNameOrId(dbContext, discountId.ToString(), out var c))
            {
                // A subsequent discount counts only as a negative line: its reduction is the
                // negated amount and the original is 0; a positive line of that kind reports no
                // discount.
                if (e.TEXT.StartsWith("Nachträgl. Erm"))
                {
                    if (e.BETRAG < 0)
                    {
                        reduction = (-1.0m) * e.BETRAG.GetValueOrDefault();
                        originalAmount = 0.0m;
                        return true;
                    }

                    originalAmount = e.BETRAG.GetValueOrDefault();
                    reduction = 0.0m;
                    return false;
                }

                // An absolute discount adds its rate back. Example: BETRAG 85 with rate 15 gives
                // an original of 100 and a reduction of 15.
                if (c.Type == DiscountType.absolute)
                {
                    originalAmount = e.BETRAG.GetValueOrDefault() + c.Rate;
                    reduction = originalAmount - e.BETRAG.GetValueOrDefault();

                    return true;
                }

                // A percentage between 0 and 100 is divided back out. Example: BETRAG 80 at rate
                // 20 gives 100 and a reduction of 20; a rate of 0 or 100 and above falls through
                // to no discount.
                if (c.Rate > 0 && c.Rate < 100)
                {
                    originalAmount = e.BETRAG.GetValueOrDefault() * 100.0m / (100.0m - c.Rate);
                    reduction = originalAmount - e.BETRAG.GetValueOrDefault();
                    return true;
                }
            }

            originalAmount = e.BETRAG.GetValueOrDefault();
            reduction = 0;
            return false;
        }

        /// <summary>
        /// The interface property reads and writes the base class's ConfigurationManager, so both
        /// views always share one instance.
        /// </summary>
        IConfigurationManager IPrivoriaRepository.ConfigurationManager
        {
            get
            {
                return base.ConfigurationManager;
            }
            set
            {
                base.ConfigurationManager = value;
            }
        }
        #endregion IBookingRepository Methods
    }
}
