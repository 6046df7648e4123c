/*
 * Rolls fee figures up an order's hierarchy: each attendant's fees, plus the same person's fees in
 * sub-module details, add up into a detail total, and detail totals add up into the order total.
 * ComputeTotalFees calls ComputeTotal on every detail before summing, so callers need only invoke
 * it on the order. Tax lines at every level are merged by SumUpTaxes. The generic overloads add
 * arbitrary BasicFee-derived values field by field through AddFees.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface;

public static partial class BookingExtensions
{
    /// <summary>
    /// Computes the whole order overview
    /// </summary>
    public static void ComputeTotalFees(this InternalOrder order)
    {
        // An order that is null or has no details falls through to the reset below.
        if (order != null && order.OrderDetails.NotNullOrEmpty())
        {
            var total = new BasicFee();

            foreach (var od in order.OrderDetails)
            {
                // Detail fees are recomputed first so the order sums fresh values; Quantity and
                // RegularFee are not carried up to the order total.
                od.ComputeTotal();

                if (od.Fees != null)
                {
                    total.RegularFeeTotal += od.Fees.RegularFeeTotal;
                    total.Reduction += od.Fees.Reduction;
                    total.ReductionPending += od.Fees.ReductionPending;

                    total.PaymentFee += od.Fees.PaymentFee;

                    total.AmountPaid += od.Fees.AmountPaid;
                    total.TotalFee += od.Fees.TotalFee;
                }
            }

            // Redeemed coupons are only applied when no actual money has been paid
            if ((total.AmountPaid ?? 0) == 0)
            {
                foreach (var coupon in order.RedeemedCoupons.Safe())
                {
                    // The coupon counts as paid and lowers what is owed, e.g. AmountPaid 0 and
                    // TotalFee 50 with a 20 credit become AmountPaid 20 and TotalFee 30.
                    total.AmountPaid += coupon.AppliedCredit;
                    total.TotalFee -= coupon.AppliedCredit;
                }
            }

            // Tax amounts are rounded only at order level; detail totals keep them unrounded.
            total.IncludedTaxes = SumUpTaxes(order.OrderDetails.SelectMany(x => (x.Fees?.IncludedTaxes).Safe()), true);
            order.TotalFees = total;

            return;
        }

        // In all other cases, reset the TotalFees
        if (order != null)
            order.TotalFees = new BasicFee();
    }

    public static List<IncludedTaxesInfo> SumUpTaxes(this IEnumerable<IncludedTaxesInfo> taxes, bool round)
    {
        // Zero or negative percentages and amounts are dropped, and lines sharing both TaxRateId
        // and Percentage merge, e.g. two 19% lines of the same rate with 1.5 and 2 give one line
        // of 3.5. Name comes from the group's first entry, and Pos numbers the groups from 1 in
        // order of first appearance.
        return taxes.Safe().Where(x => x.Percentage > 0 && x.Amount > 0).GroupBy(x => $"{x.TaxRateId}##{x.Percentage}").Select((x, idx) =>
        {
            var first = x.First();             return new IncludedTaxesInfo
            {
                Pos = idx + 1,
                TaxRateId = first.TaxRateId,
                Percentage = first.Percentage,
                Name = first.Name,
                Amount = round ? Round(x.Sum(y => y.Amount), 2) : x.Sum(y => y.Amount)
            };
        }).ToList();
    }

    public static void ComputeTotal(this InternalOrderDetail orderDetail)
    {
        if (orderDetail != null && orderDetail.Attendants.NotNullOrEmpty())
        {
            var total = new BasicFee();

            // Fees are summed from values already on the attendants; nothing below attendant level
            // is recomputed.
            foreach (var att in orderDetail.Attendants)
            {
                // Upstream is already computed so that the top is already there. There is no need to recompute it.
                if (att?.Fees != null)
                {
                    total.Quantity += att.Fees.Quantity;
                    total.RegularFeeTotal += att.Fees.RegularFeeTotal;
                    total.Reduction += att.Fees.Reduction;
                    total.ReductionPending += att.Fees.ReductionPending;

                    total.PaymentFee += att.Fees.PaymentFee;

                    total.AmountPaid += att.Fees.AmountPaid;
                    total.TotalFee += att.Fees.TotalFee;
                }

                // Compute Sub modules, if any
                if (!orderDetail.SubModules2.IsNullOrEmpty())
                {
                    // For each attendant, the same person's fees from every sub-module detail are
                    // folded into this detail's total, matched by PersonId.
                    foreach (var sm in orderDetail.SubModules2.Where(x => !x.OrderDetails.IsNullOrEmpty()))
                    {
                        foreach (var od in sm.OrderDetails.Where(x => x.Attendants.NotNullOrEmpty()))
                        {
                            // Only the first attendant with that PersonId in each sub-module
                            // detail is counted.
                            var from = od.Attendants.FirstOrDefault(x => x.PersonId == att.PersonId);

                            // Upstream is already computed so that the top is already there. There is no need to recompute it.
                            if (from?.Fees != null)
                            {
                                // Sub-module quantities add to the count only for Travel details;
                                // other types count only their own attendants.
                                if (orderDetail.Type == OrderDetailType.Travel)
                                {
                                    total.Quantity += from.Fees.Quantity;
                                }

                                total.RegularFeeTotal += from.Fees.RegularFeeTotal;
                                total.Reduction += from.Fees.Reduction;
                                total.ReductionPending += from.Fees.ReductionPending;

                                total.PaymentFee += from.Fees.PaymentFee;

                                total.AmountPaid += from.Fees.AmountPaid;
                                total.TotalFee += from.Fees.TotalFee;
                            }
                        }
                    }
                }
            }

            orderDetail.Fees = total;

            // RegularFee is the average per unit, e.g. RegularFeeTotal 300 over Quantity 3 gives
            // 100; without a positive total and quantity it falls back to the first attendant's
            // RegularFee.
            if (orderDetail.Fees.RegularFeeTotal > 0 && orderDetail.Fees.Quantity > 0)
                orderDetail.Fees.RegularFee = orderDetail.Fees.RegularFeeTotal / orderDetail.Fees.Quantity;
            else if (orderDetail.Attendants[0].Fees != null)
                orderDetail.Fees.RegularFee = orderDetail.Attendants[0].Fees.RegularFee;
            else orderDetail.Fees.RegularFee = 0;

            // Taxes come only from this detail's own attendants, not from sub-module attendants.
            orderDetail.Fees.IncludedTaxes = SumUpTaxes(orderDetail.Attendants.SelectMany(x => (x.Fees?.IncludedTaxes).Safe()), false);
        }
        else
        {
            //reset in case it should have anything
            if (orderDetail != null)
                orderDetail.Fees = new BasicFee();
        }
    }

    public static TFee ComputeTotal<TFee>(this IEnumerable<TFee> fees, bool roundTaxes = false)
        where TFee : BasicFee, new()
    {
        return AddFees<TFee>(roundTaxes, fees.ToArray());
    }

    public static TFee AddFee<TFee>(this TFee fee, TFee other, bool roundTaxes = false)
        where TFee : BasicFee, new()
    {
        // The cast lets both values fit the params BasicFee array.
        return AddFees<TFee>(roundTaxes, fee, (BasicFee)other);
    }

    /// <summary>
    /// Each nullable field is summed over the non-null values, so an empty array gives zeros;
    /// RegularFee is summed rather than averaged, and Quantity is not set.
    /// </summary>
    private static TFee AddFees<TFee>(bool roundTaxes, params BasicFee[] fees)
        where TFee : BasicFee, new()
    {
        if (fees != null)
        {
            return new TFee
            {
                RegularFeeTotal = fees.Where(x => x.RegularFeeTotal != null).Sum(x => x.RegularFeeTotal),
                RegularFee = fees.Where(x => x.RegularFee != null).Sum(x => x.RegularFee),
                AmountPaid = fees.Where(x => x.AmountPaid != null).Sum(x => x.AmountPaid),
                PaymentFee = fees.Where(x => x.PaymentFee != null).Sum(x => x.PaymentFee),
                Reduction = fees.Where(x => x.Reduction != null).Sum(x => x.Reduction),
                ReductionPending = fees.Where(x => x.ReductionPending != null).Sum(x => x.ReductionPending),
                TotalFee = fees.Where(x => x.TotalFee != null).Sum(x => x.TotalFee),
                IncludedTaxes = fees.SelectMany(x => x.IncludedTaxes.Safe()).SumUpTaxes(roundTaxes)
            };
        }

        // A null array yields a fresh default fee.
        return new TFee();
    }
}
