/*
 * Splits and aggregates booking fee amounts and works out the tax contained in gross prices. It
 * also classifies orders and order details by reservation mode to decide on access tokens and
 * confirmation mails. An attendant's totals come from AggregatedFee.ComputeTotal, which sums its
 * detail fees and calls ComputeIncludedTaxes, which in turn applies CalculateIncludedTaxes to each
 * fee. Order-level predicates are true when any detail matches. Most detail predicates go through
 * GetReservationMode, which infers a mode from the registration mode when none is stored. The mail
 * decisions test request, then confirmation, then cancellation, and the first match wins.
 */
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static partial class BookingExtensions
    {
        #region Operation Fees

        /// <summary>
        /// Divides every amount by splitBy, for example TotalFee 100 split by 4 gives 25, while
        /// RegularFee, the unit price, is copied unchanged. A null fee or a splitBy of zero or less
        /// returns an empty TFee instead of dividing by zero.
        /// </summary>
        public static TFee SplitFee<TFee>(this BasicFee fee, int splitBy, bool roundTaxes = false)
            where TFee : BasicFee, new()
        {
            if (fee != null && splitBy > 0)
            {
                var result = new TFee
                {
                    RegularFeeTotal = fee.RegularFeeTotal / splitBy,
                    Quantity = fee.Quantity / splitBy,
                    RegularFee = fee.RegularFee,
                    AmountPaid = fee.AmountPaid / splitBy,
                    PaymentFee = fee.PaymentFee / splitBy,
                    Reduction = fee.Reduction / splitBy,
                    ReductionPending = fee.ReductionPending / splitBy,
                    TotalFee = fee.TotalFee / splitBy,
                    IncludedTaxes = fee.IncludedTaxes?.Select(t =>
                    {
                        // The division is written to the object returned by Clone rather than to
                        // t, so this loop does not assign to the source fee's tax entries.
                        var tax = t.Clone();
                        tax.Amount /= splitBy;
                        return tax;
                    }).ToList()
                };

                return result;
            }

            return new TFee();
        }

        /// <summary>
        /// A null attendant is ignored. When there are no fee details, Fees is replaced by an empty
        /// AggregatedFee, which discards any totals it held before.
        /// </summary>
        public static void ComputeTotal(this InternalAttendant attendant)
        {
            if (attendant == null)
            {
                return;
            }

            if (attendant.Fees != null && attendant.Fees.Details.NotNullOrEmpty())
            {
                attendant.Fees.ComputeTotal();
            }
            else
            {
                attendant.Fees = new AggregatedFee();
            }
        }

        /// <summary>
        /// Each amount is the sum of the non-null detail values. When Details is null or empty, the
        /// object is left exactly as it was and is not reset to zero.
        /// </summary>
        public static void ComputeTotal(this AggregatedFee aggFees)
        {
            if (aggFees.Details.NotNullOrEmpty())
            {
                aggFees.TotalFee = aggFees.Details.Where(x => x.TotalFee.HasValue).Sum(x => x.TotalFee);
                aggFees.AmountPaid = aggFees.Details.Where(x => x.AmountPaid.HasValue).Sum(x => x.AmountPaid);
                aggFees.Reduction = aggFees.Details.Where(x => x.Reduction.HasValue).Sum(x => x.Reduction);
                aggFees.ReductionPending = aggFees.Details.Where(x => x.ReductionPending.HasValue).Sum(x => x.ReductionPending);
                aggFees.PaymentFee = aggFees.Details.Where(x => x.PaymentFee.HasValue).Sum(x => x.PaymentFee);
                aggFees.RegularFeeTotal = aggFees.Details.Where(x => x.RegularFeeTotal.HasValue).Sum(x => x.RegularFeeTotal);
                // This guard means Min never runs on an empty sequence and the divisor below is
                // always positive. For example, details with RegularFeeTotal 30 (quantity 3) and
                // 20 (quantity 2) give a total of 50, a Quantity of 2 and a RegularFee of 25.
                if (aggFees.Details.Count(x => x.Quantity > 0) > 0)
                {
                    aggFees.Quantity = aggFees.Details.Where(x => x.Quantity > 0).Min(x => x.Quantity);
                    aggFees.RegularFee = aggFees.RegularFeeTotal / aggFees.Quantity;
                }
                else
                {
                    aggFees.Quantity = 0;
                    // With no positive quantity anywhere, the unit fees are summed directly
                    // instead of being derived from the total.
                    aggFees.RegularFee = aggFees.Details.Where(x => x.RegularFee.HasValue).Sum(x => x.RegularFee);
                }

                aggFees.IncludedTaxes = aggFees.Details.ComputeIncludedTaxes();
            }
        }

        /// <summary>
        /// Fees are grouped by the pair of tax rate id and percentage, so one rate id with two
        /// percentages yields two entries. The group's name is taken from its first fee, and Pos
        /// numbers the groups from 1 in the order they first appear. useRegularFee switches the
        /// base from the total to the unit fee. The later .Value calls cannot throw, because a
        /// lifted comparison with null is false, so the Where clause has already dropped those
        /// fees.
        /// </summary>
        public static List<IncludedTaxesInfo> ComputeIncludedTaxes(this List<CourseFee> fees, bool useRegularFee = false)
        {
            return fees.Safe()
                .Where(x => x.TaxPercentage > 0 && (useRegularFee ? x.RegularFee : x.TotalFee) > 0)
                .GroupBy(x => $"{x.TaxRateId}##{x.TaxPercentage}")
                .Select((x, idx) =>
                {
                    var @group = x.First();
                    return new IncludedTaxesInfo
                    {
                        Pos = idx + 1,
                        TaxRateId = @group.TaxRateId,
                        Percentage = @group.TaxPercentage.GetValueOrDefault(),
                        Name = @group.TaxName,
                        Amount = @x.Sum(y => CalculateIncludedTaxes((useRegularFee ? y.RegularFee : y.TotalFee).Value, y.TaxPercentage.Value)),
                    };
                })
                .ToList();
        }

        /// <summary>
        /// Rounds each amount in place to 2 decimals and returns the same list instance, so callers
        /// can chain the call or ignore its result.
        /// </summary>
        public static List<IncludedTaxesInfo> Round(this List<IncludedTaxesInfo> taxes)
        {
            foreach (var t in taxes.Safe())
            {
                t.Amount = Round(t.Amount, 2);
            }

            return taxes;
        }

        /// <summary>
        /// Extracts the tax portion already contained in a gross price. For example, price 119 at
        /// 19 percent gives 119 × (1 − 100/119) = 19. ComputeIncludedTaxes filters out percentages
        /// of zero or less, so it never reaches the zero branch.
        /// </summary>
        public static decimal CalculateIncludedTaxes(decimal price, decimal percent)
        {
            if (percent == 0)
            {
                return price;
            }

            return price * (1M - 100M / (100M + percent));
        }

        /// <summary>
        /// Only RegularFee is aggregated here, as the sum of the non-null unit fees. Other fields,
        /// and groups without fees, are left untouched.
        /// </summary>
        public static void ComputeTotal(this AlternateFeeGroup schedule)
        {
            if (schedule != null && schedule.Fees != null && schedule.Fees.NotNullOrEmpty())
            {
                schedule.RegularFee = schedule.Fees.Where(x => x.RegularFee.HasValue).Sum(x => x.RegularFee);
            }
        }

        #endregion

        public static bool IsReservation(this InternalOrder order)
        {
            if (order == null || order.OrderDetails.IsNullOrEmpty())
            {
                return false;
            }

            return order.OrderDetails.Any(od => od.IsReservation());
        }

        public static bool IsReservation<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> od)
            where TOd : OrderDetailBase<TOd, TAtt>
            where TAtt : Attendant
        {
            if (od == null)
            {
                return false;
            }

            // A stored mode of any kind counts, including cancellation and waiting-list modes. A
            // detail with no stored mode can still count when its registration mode implies a
            // request or a confirmation.
            return od.ReservationMode != ReservationMode.None || od.IsReservationRequest() || od.IsReservationConfirmation();
        }

        /// <summary>
        /// Unlike the other order predicates, a null or empty order counts as complete here.
        /// </summary>
        public static bool IsReservationComplete(this InternalOrder order)
        {
            if (order == null || order.OrderDetails.IsNullOrEmpty())
            {
                return true;
            }

            return !order.HasRegistrationLevel(OrderDetailType.Option, RegistrationLevel.Reservation, RegistrationLevel.Normal);
        }

        public static bool IsReservationConfirmation(this InternalOrder order)
        {
            if (order == null || order.OrderDetails.IsNullOrEmpty())
            {
                return false;
            }

            return order.OrderDetails.Any(x => x.IsReservationConfirmation());
        }

        public static bool IsReservationConfirmation<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> od)
            where TOd : OrderDetailBase<TOd, TAtt>
            where TAtt : Attendant
        {
            if (od == null)
            {
                return false;
            }

            // Uses the inferred mode, so ApplyWithOptionalReservation without a stored mode counts
            // as a confirmation.
            return od.GetReservationMode().IsIn(ReservationMode.Confirmation, ReservationMode.ConfirmationAccessCode);
        }

        public static bool IsWaitingListUpgrade<TOd, TAtt>(this OrderBase<TOd, TAtt> order)
            where TOd : OrderDetailBase<TOd, TAtt>
            where TAtt : Attendant
        {
            if (order == null || order.OrderDetails.IsNullOrEmpty())
            {
                return false;
            }

            return order.OrderDetails.Any(od => od.IsWaitingListUpgrade());
        }

        public static bool IsWaitingListUpgrade<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> od)
            where TOd : OrderDetailBase<TOd, TAtt>
            where TAtt : Attendant
        {
            // For a null detail, the lifted comparison of null with UpgradeWl is false.
            return od?.GetReservationMode() == ReservationMode.UpgradeWl;
        }

        public static bool IsReservationRequest(this InternalOrder order)
        {
            if (order == null || order.OrderDetails.IsNullOrEmpty())
            {
                return false;
            }

            return order.OrderDetails.Any(x => x.IsReservationRequest());
        }

        public static bool IsReservationRequest<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> od)
            where TOd : OrderDetailBase<TOd, TAtt>
            where TAtt : Attendant
        {
            if (od == null)
            {
                return false;
            }

            // Uses the inferred mode, so ApplyWithMandatoryReservation without a stored mode
            // counts as a request.
            return od.GetReservationMode().IsIn(ReservationMode.Request, ReservationMode.RequestAccessCode);
        }

        public static bool IsReservationRequestAccessCode<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> od)
            where TOd : OrderDetailBase<TOd, TAtt>
            where TAtt : Attendant
        {
            if (od == null)
            {
                return false;
            }

            // Only the access-code variant matches, whereas IsReservationRequest also accepts a
            // plain Request.
            return od.GetReservationMode().IsIn(ReservationMode.RequestAccessCode);
        }

        public static bool IsReservationCancellation(this InternalOrder order)
        {
            if (order == null || order.OrderDetails.IsNullOrEmpty())
            {
                return false;
            }

            return order.OrderDetails.Any(x => x.IsReservationCancellation());
        }

        public static bool IsRegistrationCancellation(this InternalOrder order)
        {
            if (order == null || order.OrderDetails.IsNullOrEmpty())
            {
                return false;
            }

            return order.OrderDetails.Any(x => x.IsRegistrationCancellation());
        }

        public static bool IsReservationCancellation<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> od)
            where TOd : OrderDetailBase<TOd, TAtt>
            where TAtt : Attendant
        {
            if (od == null)
            {
                return false;
            }

            // The stored mode is compared directly, because GetReservationMode never infers a
            // cancellation mode.
            return od.ReservationMode == ReservationMode.Cancellation;
        }

        public static bool IsRegistrationCancellation<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> od)
            where TOd : OrderDetailBase<TOd, TAtt>
            where TAtt : Attendant
        {
            if (od == null)
            {
                return false;
            }

            return od.ReservationMode == ReservationMode.RegistrationCancellation;
        }

        /// <summary>
        /// A stored mode always wins over inference. A null detail yields the enum's default value.
        /// </summary>
        public static ReservationMode GetReservationMode<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> od)
            where TOd : OrderDetailBase<TOd, TAtt>
            where TAtt : Attendant
        {
            if (od == null || od.ReservationMode != ReservationMode.None)
            {
                // This also covers the null case, because the null-conditional access produces a
                // null that GetValueOrDefault turns into the default value.
                return (od?.ReservationMode).GetValueOrDefault();
            }

            if (od.RegistrationMode == RegistrationMode.ApplyWithMandatoryReservation)
            {
                return ReservationMode.Request;
            }

            if (od.RegistrationMode == RegistrationMode.ApplyWithOptionalReservation)
            {
                return ReservationMode.Confirmation;
            }

            return ReservationMode.None;
        }

        /// <summary>
        /// The checks short-circuit, so session is only consulted for orders that are neither guest
        /// orders nor reservation requests.
        /// </summary>
        public static bool MustGenerateToken(this InternalOrder order, SessionData session)
        {
            return order != null && (
                       order.Guest ||
                       order.IsReservationRequest() ||
                       session.IsReadonlyUser());
        }

        /// <summary>
        /// Because of the check order, an order mixing request and confirmation details is governed
        /// by the request setting alone.
        /// </summary>
        public static bool ShouldSendConfirmationMail(this ServiceBase s, InternalOrder o)
        {
            var opt = s.ConfigurationManager.Settings.NotificationOptions;

            if (o.IsReservationRequest())
            {
                return !opt.SuppressReservationRequestMail;
            }

            if (o.IsReservationConfirmation())
            {
                return !opt.SuppressReservationConfirmationMail;
            }

            if (o.IsReservationCancellation())
            {
                return opt.ShouldSendConfirmationMail;
            }

            // When an e-payment is still pending on an order with fees, the mail goes out now only
            // if confirmation is not set to be sent at payment time. Otherwise the general setting
            // decides.
            return o.HasPendingEpayment && o.HasFees ? !opt.SendBookingConfirmationAtPayment : opt.ShouldSendConfirmationMail;
        }

        /// <summary>
        /// Any sub-attendee mode other than None enables the mail.
        /// </summary>
        public static bool ShouldSendConfirmationMailToSubAttendees(this ServiceBase s)
        {
            return s.ConfigurationManager.Settings.NotificationOptions.SendBookingConfirmationToSubAttendees !=
                   BookingConfirmationSubAttendeeMode.None;
        }

        /// <summary>
        /// An order without ConfirmationBy never gets an external mail. Cancellations and pending
        /// e-payments have no branch of their own here, so they fall through to the general
        /// setting.
        /// </summary>
        public static bool ShouldSendExternalConfirmationMail(this ServiceBase s, InternalOrder o)
        {
            if (o.ConfirmationBy.IsEmpty())
            {
                return false;
            }

            if (o.IsReservationRequest())
            {
                return !s.ConfigurationManager.Settings.NotificationOptions.SuppressReservationRequestMail;
            }

            if (o.IsReservationConfirmation())
            {
                return !s.ConfigurationManager.Settings.NotificationOptions.SuppressReservationConfirmationMail;
            }

            return s.ConfigurationManager.Settings.NotificationOptions.ShouldSendConfirmationMail;
        }
    }
}
