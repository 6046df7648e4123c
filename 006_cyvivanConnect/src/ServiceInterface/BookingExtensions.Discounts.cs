/*
 * Resolves which discount an attendee gets and turns it into a reduction on their course fees, as
 * part of the booking fee computation. The fee helpers append alternate-group fees to a
 * caller-supplied list, chosen either by the attendant's own group or by the groups named on their
 * chosen variations. Discount resolution dispatches on the attendant's discount source to a course
 * promotion, a registration discount taken from the fee options, or the person's own discounts.
 * Each personal or registration candidate passes through ValidateDiscount, which checks the global
 * switch, status, evaluation date and per-course overrides, and writes a protocol entry on the
 * order detail for every rejection. ApplyDiscount then applies the chosen discount to one fee at a
 * time, drawing absolute amounts from a remaining amount on the shared context, so fees handled
 * later only get what is left.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static partial class BookingExtensions
    {
        #region FEE_COMPUTATION_PIPELINE_HELPERS

        /// <summary>
        /// Upper-cases both names before comparing them. Returns true whenever a matching group
        /// exists, even one with no fees, so the caller can tell a matched group from no match.
        /// Returns false when the attendant has no group name or no course group matches.
        /// </summary>
        private static bool AddAltFeeGroupFees(InternalAttendant att, CourseDetails course, List<CourseFee> fees)
        {
            if (!att.AlternateFeeGroup.IsNullOrEmpty()
                && course.AlternateFeeGroups.TryGetFirstOrDefault(x =>
                    x.Name.SafeToUpper() == att.AlternateFeeGroup.SafeToUpper(), out var altFeeGroup)
                )
            {
                if (!altFeeGroup.Fees.IsNullOrEmpty())
                {
                    // Each alternate fee is cast to CourseFee and appended to the caller's list,
                    // which is changed in place.
                    fees.AddRange(altFeeGroup.Fees.Select(x => (CourseFee) x));
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Skips variation groups with an empty selection, then looks up each chosen variation on
        /// the course. Returns true once any chosen variation is found, even if it adds no fees.
        /// Each matching variation appends its group's fees, so two variations naming the same
        /// group add that group's fees twice.
        /// </summary>
        private static bool AddVariationFees(InternalAttendant att, CourseDetails course, List<CourseFee> fees)
        {
            var hasVariation = false;

            foreach (var variationAtt in att.Variations.Safe().Where(x => x.Value.Length != 0))
            {
                if (CourseUtils.TryGetVariationGroup(course, variationAtt.Key, out var variationGroup))
                {
                    foreach (var variationId in variationAtt.Value)
                    {
                        if (CourseUtils.TryGetVariation(variationGroup, variationId, out var variation))
                        {
                            // Unlike AddAltFeeGroupFees, this match uses EqualsIgnoreCase. A blank
                            // FeeGroupName skips the lookup, but the variation still counts as
                            // found.
                            if (!string.IsNullOrWhiteSpace(variation.FeeGroupName)
                                && course.AlternateFeeGroups.TryGetFirstOrDefault(x =>
                                    x.Name.EqualsIgnoreCase(variation.FeeGroupName), out var altFeeGroup))
                            {
                                if (!altFeeGroup.Fees.IsNullOrEmpty())
                                {
                                    fees.AddRange(altFeeGroup.Fees.Select(x => (CourseFee) x));
                                }
                            }

                            hasVariation = true;
                        }
                    }
                }
            }

            return hasVariation;
        }

        private static AppliedDiscountInfo ResolveValidDiscount(InternalOrderDetail od, InternalAttendant att, ComputeFeeOptions feeOptions)
        {
            switch (att.DiscountSource)
            {
                case DiscountSource.CoursePromotion:
                    return ResolveCoursePromotion(od, att, feeOptions);
                case DiscountSource.Gratis:
                    return null;
                case DiscountSource.Registration:
                    return ResolveRegistrationDiscount(od, att, feeOptions);
                // Any source not listed above, including the person's default, falls back to
                // searching the person's own discounts.
                default:
                    return ResolvePersonalDiscount(od, att, feeOptions);
            }
        }

        /// <summary>
        /// Promotions bypass ValidateDiscount, so feeOptions.DiscountsEnabled and
        /// DiscountEvaluationDate do not apply to them. Their dates are compared with DateTime.Now,
        /// including the time of day, rather than by date only.
        /// </summary>
        private static AppliedDiscountInfo ResolveCoursePromotion(InternalOrderDetail od, InternalAttendant att, ComputeFeeOptions feeOptions)
        {
            if (string.IsNullOrEmpty(att.DiscountName))
            {
                return null;
            }

            // The name must match exactly, including case. An unknown name falls through to the
            // warning entry at the end.
            if (od.Course.Promotions.TryGetFirstOrDefault(x => att.DiscountName == x.Name, out var promotion))
            {
                if (!promotion.Active)
                {
                    OrderStatusExtensions.AddProtocol(od, Localization.Promotions.DisabledHeader, Localization.Promotions.DisabledBody.Fmt(att.DiscountName), "info.booking.promotion.ignored");

                    return null;
                }

                if (promotion.ValidFrom.HasRealValue() && DateTime.Now < promotion.ValidFrom)
                {
                    OrderStatusExtensions.AddProtocol(od, Localization.Promotions.PromotionNotStartedYetHeader, Localization.Promotions.PromotionNotStartedYetBody.Fmt(att.DiscountName, promotion.ValidFrom), "info.booking.promotion.ignored");

                    return null;
                }

                if (promotion.ValidTo.HasRealValue() && DateTime.Now > promotion.ValidTo)
                {
                    OrderStatusExtensions.AddProtocol(od, Localization.Promotions.PromotionExpiredHeader, Localization.Promotions.PromotionExpiredBody.Fmt(att.DiscountName, promotion.ValidTo), "info.booking.promotion.ignored");

                    return null;
                }

                // A promotion is marked AlwaysEnabled and carries its own force flag, which can
                // push the discount onto fees that otherwise exclude discounts (see
                // CanApplyDiscountOnFee).
                return new AppliedDiscountInfo(new DiscountDetails
                {
                    Justification = promotion.Name,
                    Rate = promotion.DiscountRate,
                    Type = promotion.DiscountType,
                    ExpiresAt = promotion.ValidTo,
                    FeeTemplateId = promotion.FeeTemplateId,
                    Status = DiscountStatus.AlwaysEnabled
                }, promotion.DiscountForce, DiscountSource.CoursePromotion);
            }

            OrderStatusExtensions.AddProtocol(od, Localization.Promotions.NotFoundHeader, Localization.Promotions.NotFoundBody.Fmt(att.DiscountName, od.Course), "warn.booking.promotion.not_found");

            return null;
        }

        private static AppliedDiscountInfo ResolvePersonalDiscount(InternalOrderDetail od, InternalAttendant att, ComputeFeeOptions feeOptions)
        {
            if (att.Person == null)
            {
                return null;
            }

            // Candidates come from AllDiscounts, explicit discounts first and the default last.
            // The first one that ValidateDiscount accepts wins.
            return att.Person.AllDiscounts().Select(d => ValidateDiscount(od, att.Person, d, DiscountSource.PersonDefault, feeOptions)).FirstNonDefault();
        }

        private static AppliedDiscountInfo ResolveRegistrationDiscount(InternalOrderDetail od, InternalAttendant att, ComputeFeeOptions feeOptions)
        {
            if (att.Person == null || string.IsNullOrWhiteSpace(att.DiscountName))
            {
                return null;
            }

            // Match by ID or justification

            if (!feeOptions.Discounts.TryGetFirstOrDefault(d => d.Id == att.DiscountName || d.Justification == att.DiscountName, out var discountDetails))
            {
                return null;
            }

            return ValidateDiscount(od, att.Person, discountDetails, DiscountSource.Registration, feeOptions);
        }

        /// <summary>
        /// The checks run in a fixed order, and each rejection logs an info entry and returns null.
        /// A course-level entry for the discount's Id takes precedence over the discount's own
        /// status, except AlwaysDisabled, which is rejected before it is consulted.
        /// </summary>
        private static AppliedDiscountInfo ValidateDiscount(InternalOrderDetail od, Person person, DiscountDetails discount, DiscountSource discountSource, ComputeFeeOptions feeOptions)
        {
            if (person == null || !discount.NotEmpty())
            {
                return null;
            }

            // Discounts globally disabled?

            if (!feeOptions.DiscountsEnabled)
            {
                OrderStatusExtensions.AddProtocol(od, Discounts.GloballyDisabledHeader, Discounts.GloballyDisabledBody.Fmt(discount, person), "info.booking.discount.ignored");

                return null;
            }

            // Discount from a group is disabled

            if (discount.Status == DiscountStatus.AlwaysDisabled)
            {
                OrderStatusExtensions.AddProtocol(od, Discounts.DiscountGroupDisabledHeader, Discounts.DiscountGroupDisabledBody.Fmt(discount, person), "info.booking.discount.ignored");

                return null;
            }

            // Discount expired?

            if (discount.IsDiscountExpired(feeOptions.DiscountEvaluationDate))
            {
                OrderStatusExtensions.AddProtocol(od, Discounts.DiscountExpiredHeader, Discounts.DiscountExpiredBody.Fmt(discount, person, discount.ExpiresAt, feeOptions.DiscountEvaluationDate), "info.booking.discount.ignored");

                return null;
            }

            // Overwrite with CourseDiscounts?

            if (od.Course.CourseCustomDiscounts.TryGetFirstOrDefault(x => discount.Id == x.DiscountId, out var courseDiscount))
            {
                if (!courseDiscount.Enable)
                {
                    OrderStatusExtensions.AddProtocol(od, Discounts.DisabledByCourseHeader, Discounts.DisabledByCourseBody.Fmt(discount, person, od.Course), "info.booking.discount.ignored");

                    return null;
                }

                // The adjustments below are made on the result of Clone rather than on the
                // incoming discount.
                var discountDetails = discount.Clone();

                if (courseDiscount.AdjustRate)
                {
                    discountDetails.Rate = courseDiscount.Rate;
                    discountDetails.Type = courseDiscount.Type;
                }

                // Only the bounds the course actually sets replace the discount's own, and expiry
                // is re-checked with the adjusted dates. For example, a discount whose ExpiresAt
                // has passed can become valid again when the course sets a later ValidTo.
                if (courseDiscount.AdjustValidity)
                {
                    if (courseDiscount.ValidFrom.HasRealValue())
                    {
                        discountDetails.ValidFrom = courseDiscount.ValidFrom;
                    }

                    if (courseDiscount.ValidTo.HasRealValue())
                    {
                        discountDetails.ExpiresAt = courseDiscount.ValidTo;
                    }

                    if (discountDetails.IsDiscountExpired(feeOptions.DiscountEvaluationDate))
                    {
                        OrderStatusExtensions.AddProtocol(od, Discounts.DiscountExpiredHeader, Discounts.DiscountExpiredBody.Fmt(discount, person, discount.ExpiresAt, feeOptions.DiscountEvaluationDate), "info.booking.discount.ignored");

                        return null;
                    }
                }

                // An overridden discount is tagged CoursePromotion whatever source it came from,
                // and it takes the course's force flag.
                return new AppliedDiscountInfo(discountDetails, courseDiscount.Force, DiscountSource.CoursePromotion);
            }

            // This check is reached only when the course has no entry for the discount. An
            // OverwritableDisabled discount therefore applies only through an enabled course
            // override.
            if (discount.Status == DiscountStatus.OverwritableDisabled)
            {
                OrderStatusExtensions.AddProtocol(od, Discounts.DiscountGroupDisabledNotOverwrittenByCourseHeader, Discounts.DiscountGroupDisabledNotOverwrittenByCourseBody.Fmt(discount, person), "info.booking.discount.ignored");

                return null;
            }

            // A discount with no override is never forced and keeps the caller's source.
            return new AppliedDiscountInfo(discount, false, discountSource);
        }

        #endregion

        #region PERSONAL_DISCOUNTS

        /// <summary>
        /// Returns an enumerator over all discounts of the person, provided a Person is set. Otherwise nothing.
        /// </summary>
        /// <param name="person">The person to check.</param>
        /// <returns>An enumerator over all 'default' and additional discounts there might be.</returns>
        private static IEnumerable<DiscountDetails> AllDiscounts(this Person person)
        {
            // A null person yields an empty sequence. Otherwise DefaultDiscountDetail is yielded
            // last, which gives it the lowest priority in ResolvePersonalDiscount.
            if (person != null)
            {
                foreach (var discount in person.Discounts.Safe())
                {
                    yield return discount;
                }

                yield return person.DefaultDiscountDetail;
            }
        }

        #endregion

        public static bool CanApplyDiscountOnFee(AppliedDiscountInfo discountInfo, CourseFee fee)
        {
            // Any one of these is enough. For example, a fee with DiscountApplicable false still
            // takes an unforced discount whose Id appears in DiscountIdsAlwaysEnabled.
            return fee.DiscountApplicable || discountInfo.ForceDiscount || (!fee.DiscountIdsAlwaysEnabled.IsNullOrEmpty() && fee.DiscountIdsAlwaysEnabled.Contains(discountInfo.DiscountDetails.Id));
        }

        /// <summary>
        /// Returns false and leaves the fee untouched when RegularFeeTotal is zero or null, when no
        /// discount is set, or when CanApplyDiscountOnFee refuses it.
        /// </summary>
        private static bool ApplyDiscount(CourseFee attendeeFee, AttendeeDiscountContext ctx)
        {
            // Treats Rate as a percentage. For example, a RegularFee of 200 with Rate 10 gives 200
            // * 10 / 100 = 20.
            var hlfFactor = 100;

            // Fee::Reduction = Regular Fee * Discount Factor
            // Nachlass = Regulärer Preis  * Rabattfaktor

            if (attendeeFee.RegularFeeTotal > 0 && ctx.DiscountInfo != null && CanApplyDiscountOnFee(ctx.DiscountInfo, attendeeFee))
            {
                switch (ctx.DiscountInfo.DiscountDetails.Type)
                {
                    case DiscountType.absolute:
                        if (ctx.RemainingAbsoluteDiscount > 0)
                        {
                            // The absolute amount is shared across the attendee's fees through the
                            // context. For example, with 50 remaining and fees of 30 and 40, the
                            // first gets 30 and leaves 20, the second gets 20 and leaves 0, and
                            // any later fee gets 0.
                            attendeeFee.Reduction = Math.Min(ctx.RemainingAbsoluteDiscount, attendeeFee.RegularFeeTotal ?? 0);

                            ctx.RemainingAbsoluteDiscount -= attendeeFee.Reduction ?? 0;
                        }
                        else
                        {
                            attendeeFee.Reduction = 0;
                        }

                        break;

                    case DiscountType.relative:
                        // The relative case uses RegularFee, while the absolute case and the caps
                        // below use RegularFeeTotal. A null RegularFee gives a null Reduction.
                        attendeeFee.Reduction = attendeeFee.RegularFee * ctx.DiscountInfo.DiscountDetails.Rate / hlfFactor;

                        break;

                    default:
                        attendeeFee.Reduction = 0;

                        break;
                }

                // A discount pending review is recorded in ReductionPending, and the effective
                // Reduction becomes 0, so TotalFee stays at the full regular total.
                if (ctx.DiscountInfo.DiscountDetails?.PendingReview == true)
                {
                    attendeeFee.ReductionPending = attendeeFee.Reduction;
                    attendeeFee.Reduction = 0;
                }

                if (attendeeFee.ReductionPending > attendeeFee.RegularFeeTotal)
                {
                    OrderStatusExtensions.AddProtocol(ctx.OrderDetail, Discounts.PendingReductionHeader, Discounts.PendingReductionBody.Fmt(ctx.Attendee.Person.DefaultDiscountDetail, ctx.Attendee.Person, attendeeFee, ctx.OrderDetail.Course, attendeeFee.Reduction), "info.booking.discount.applied");

                    attendeeFee.ReductionPending = attendeeFee.RegularFeeTotal;
                }
                else if (attendeeFee.Reduction > attendeeFee.RegularFeeTotal)
                {
                    OrderStatusExtensions.AddProtocol(ctx.OrderDetail, Discounts.CompleteReductionHeader, Discounts.CompleteReductionBody.Fmt(ctx.Attendee.Person.DefaultDiscountDetail, ctx.Attendee.Person, attendeeFee, ctx.OrderDetail.Course, attendeeFee.Reduction), "info.booking.discount.applied");

                    attendeeFee.Reduction = attendeeFee.RegularFeeTotal;

                    attendeeFee.TotalFee = 0;
                }
                else
                {
                    // With nullable arithmetic, a null Reduction makes TotalFee null.
                    attendeeFee.TotalFee = attendeeFee.RegularFeeTotal - attendeeFee.Reduction;
                }

                return true;
            }

            return false;
        }

        public static bool IsDiscounted(this InternalAttendant att)
        {
            // Only an effective Reduction counts, so a fee whose whole reduction is still pending
            // review is not reported as discounted.
            return att != null && att.Fees != null && att.Fees.Reduction > 0 && att.Fees.AppliedDiscount != null && att.Fees.AppliedDiscount.DiscountDetails != null;
        }

        /// <summary>
        /// Checks if a discount has expired at a discount evaluation date:
        /// If the date provided is NULL, no date based validation is done.
        /// Otherwise the evaluation date is compared with discount.ExpiresAt and discount.ValidFrom (where set).
        /// </summary>
        /// <param name="discount">The discount details to evaluate.</param>
        /// <param name="discountEvaluationDate">The date at which the discount should be evaluated.</param>
        /// <returns>
        /// TRUE if the evaluation date lies after the expiry date or before the start date;
        /// on all other cases FALSE.
        /// </returns>
        public static bool IsDiscountExpired(this DiscountDetails discount, DateTime? discountEvaluationDate)
        {
            // If the evaluation date has no real value, date checks are skipped and the discount
            // counts as valid.
            if (!discountEvaluationDate.HasRealValue())
            {
                return false;
            }

            if (discount.ExpiresAt.HasRealValue())
            {
                // Only the date parts are compared, so both bounds are inclusive. For example,
                // evaluating later on the same day as ExpiresAt still counts as valid.
                if (discountEvaluationDate.Value.Date > discount.ExpiresAt.Value.Date)
                {
                    return true;
                }
            }

            if (discount.ValidFrom.HasRealValue())
            {
                if (discountEvaluationDate.Value.Date < discount.ValidFrom.Value.Date)
                {
                    return true;
                }
            }

            return false;
        }

        public static void ComputeTotalFees(this IEnumerable<InternalOrder> orders)
        {
            // A null or empty sequence is left alone. Otherwise each order's own ComputeTotalFees
            // is called in turn.
            if (!orders.IsNullOrEmpty())
            {
                orders.ExecAll(x => x.ComputeTotalFees());
            }
        }
    }
}
