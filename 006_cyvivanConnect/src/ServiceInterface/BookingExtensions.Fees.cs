/*
 * Works out the fee lines and totals for booking order details, per attendee. ComputeFees is the
 * entry point: it turns a course subscription's coupon value into a single fee, builds discount
 * options from the course's discount date mode, and passes them to ComputeBindingFees.
 * ComputeBindingFees prices each attendee on the detail and then the same person in every
 * submodule detail. For each attendee, GetEffectiveFees and EvalAlternateFeeGroups choose the fee
 * list, discounts and payment surcharges are applied, and the configured rounding mode is used.
 * Totals are recomputed after the attendee fees are replaced.
 */
namespace cyvivan.Connect.ServiceInterface
{
    using JetBrains.Annotations;
    using ServiceStack;
    using ServiceStack.Text;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using cyvivan.Connect.ServiceInterface.Localization;
    using cyvivan.Connect.ServiceModel;
    using UserAccount = cyvivan.Connect.ServiceModel.UserAccount;

    public static partial class BookingExtensions
    {        
        /// <summary>
        /// Flattens the ids of all order details into one sequence, and returns an empty array when
        /// the order is null or has no details.
        /// </summary>
        public static IEnumerable<string> GetBelegIds(this InternalOrder order)
        {
            if (order != null && order.OrderDetails.NotNullOrEmpty())
            {
                return order.OrderDetails.SelectMany(od => od.GetBelegIds());
            }
            return new string[] { };
        }
                      
        /// <summary>
        /// Throws if the account or detail is missing. Otherwise fees are rebuilt in place on the
        /// detail, and ComputeTotal runs even when the detail has no course.
        /// </summary>
        public static void ComputeFees(this InternalOrderDetail orderDetail, UserAccount userAccount, PaymentDetails pd, BookingOptions bookingOptions, List<DiscountDetails> allDiscounts = null)
        {
            if (userAccount == null)
            {
                throw new ArgumentException(Booking.UserAccountMissingBody);
            }

            orderDetail.ThrowIfNull("orderDetail");

            // A course subscription is priced from its coupon value alone. The first existing fee
            // object is kept as the template so its other fields survive, and every other fee is
            // dropped, leaving exactly one fee with TotalFee and RegularFee equal to CouponValue
            // and no reduction.
            if(orderDetail.Type == OrderDetailType.CourseSubscription)
            {
                if (orderDetail.Course == null)
                {
                    orderDetail.Course = new CourseDetails();
                }

                CourseFee feeBase = null;
                if (orderDetail.Course is null || orderDetail.Course.Fees is null)
                {
                    orderDetail.Course.Fees = new List<CourseFee>();
                }
                else
                {
                    feeBase = orderDetail.Course.Fees.FirstOrDefault();
                    orderDetail.Course.Fees.Clear();
                }

                var fee = feeBase ?? new CourseFee();
                fee.TotalFee = orderDetail.CouponValue;
                fee.RegularFee = orderDetail.CouponValue;
                fee.Reduction = 0;
                
                if (orderDetail.Course != null)
                {
                    fee.Description = orderDetail.Course.Title;
                }
                else
                {
                    fee.Description = "Gebühr Gutschein";
                }

                orderDetail.Course.Fees.Add(fee);
            }

            if (orderDetail.Course != null)
            {
                if (orderDetail.Attendants == null)
                {
                    orderDetail.Attendants = new List<InternalAttendant>();
                }

                // Discounts are judged at the course start only in the EvalAtCourseStart mode and
                // only when a start date exists; in every other case the current time is used.
                DateTime discountRefTimestamp = orderDetail.Course.DiscountEvalDateMode == DiscountMode.EvalAtCourseStart && orderDetail.Course.StartDate.HasValue ? orderDetail.Course.StartDate.Value : DateTime.Now;

                // The first flag is true only for the two explicit evaluation modes,
                // EvalAtCourseStart and EvalAtCurrentDate; any other DiscountDetails mode leaves
                // it false.
                var feeOptions = new ComputeFeeOptions(
                    orderDetail.Course.DiscountEvalDateMode == DiscountMode.EvalAtCourseStart
                    || orderDetail.Course.DiscountEvalDateMode == DiscountMode.EvalAtCurrentDate,
                    discountEvaluationDate: discountRefTimestamp,
                    roundingMode: bookingOptions.FeesRoudingMode,
                    allDiscounts: allDiscounts);

                ComputeBindingFees(orderDetail, feeOptions, pd);
            }

            ComputeTotal(orderDetail);
        }

        public static void ComputeBindingFees(this InternalOrderDetail orderDetail, ComputeFeeOptions feeOptions, PaymentDetails pd)
        {
            // Does nothing for a null detail or an empty attendee list. An attendant without a
            // resolved Person aborts the whole run with an exception, so persons must be attached
            // before fees are computed.
            if (orderDetail != null && orderDetail.Attendants.NotNullOrEmpty())
            {
                foreach (var att in orderDetail.Attendants)
                {
                    if (att.Person == null)
                    {
                        throw new InvalidOperationException(Booking.AttendantNotInPersonList.Fmt(att.PersonId));
                    }

                    orderDetail.ComputeAttendeeFees(att, feeOptions, pd);

                    // Each submodule detail is priced for the same person by matching PersonId,
                    // and the submodule is passed on so that GetEffectiveFees can pick package
                    // fees from the main module. Submodule details without this person are
                    // skipped.
                    if (!orderDetail.SubModules2.IsNullOrEmpty())
                    {
                        foreach (var sm in orderDetail.SubModules2.Where(x => !x.OrderDetails.IsNullOrEmpty()))
                        {
                            foreach (var smOd in sm.OrderDetails.Where(x => x.Attendants.NotNullOrEmpty()))
                            {
                                var smAtt = smOd.Attendants.FirstOrDefault(x => x.PersonId == att.PersonId);
                                if (smAtt != null)
                                {
                                    smOd.ComputeAttendeeFees(smAtt, feeOptions, pd, sm);
                                }
                            }
                        }
                    }
                }
            }
        }

        public static bool IsLegacyParentChildMode(this IConfigurationManager config, InternalOrderDetail od)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            if (od == null) throw new ArgumentNullException(nameof(od));

            if (od.RegistrationMode == RegistrationMode.Child
                && config.Settings.BookingOptions.ParentChildMode == ParentChildMode.Legacy)
            {
                // The legacy rule is overridden only when the course defines a "parentChildMode"
                // variation group. A null course makes the expression null, which is not true, so
                // the method then returns true.
                return od.Course?.TryGetVariationGroup("parentChildMode", out _) != true;
            }

            return false;
        }

        /// <summary>
        /// Any fee whose condition is not Overbooking is kept. An Overbooking fee is kept only when
        /// paying by credit card.
        /// </summary>
        private static bool IsFeeRequired(this CourseFee fee, PaymentDetails pd)
        {
            var condition = fee.Condition;
            return condition == FeeCondition.None
                || condition != FeeCondition.Overbooking
                || (pd != null && pd.PaymentMethod == PaymentMethod.CreditCard);
        }

        /// <summary>
        /// Only an Overbooking fee under a credit card payment counts as a payment fee; it is later
        /// moved into PaymentFee instead of the regular amount.
        /// </summary>
        private static bool IsPaymentFee(this CourseFee fee, PaymentDetails pd)
        {
            var condition = fee.Condition;
            return condition != FeeCondition.None
                && condition == FeeCondition.Overbooking
                && pd != null && pd.PaymentMethod == PaymentMethod.CreditCard;
        }

        /// <summary>
        /// Rounds half away from zero, so 2.345 becomes 2.35 instead of the banker's 2.34.
        /// </summary>
        public static decimal Round(this decimal d, int decimals = 2)
        {
            return Math.Round(d, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Leaves the fee untouched when it is null, has no total, or the mode is None.
        /// </summary>
        public static void Round(this BasicFee fee, FeesRoudingMode roundingMode)
        {
            if (fee != null)
            {
                if (fee.TotalFee.HasValue && roundingMode != FeesRoudingMode.None)
                {
                    fee.TotalFee = fee.TotalFee.Round(roundingMode);
                }
            }
        }

        /// <summary>
        /// A missing value rounds to 0, so callers always get a number back.
        /// </summary>
        public static decimal Round(this decimal? value, FeesRoudingMode roudingMode)
        {
            if (!value.HasValue)
            {
                return 0;
            }
            else
            {
                return value.Value.Round(roudingMode);
            }
        }

        /// <summary>
        /// Step modes scale the value, floor, round or ceil it, and scale it back. For example,
        /// Down010 on 12.37 gives Floor(123.7)/10 = 12.3, Up050 on 12.30 gives Ceiling(24.6)/2 =
        /// 12.5, and Round050 on 12.25 gives 25/2 = 12.5. Unknown modes return the value unchanged.
        /// </summary>
        public static decimal Round(this decimal value, FeesRoudingMode roudingMode)
        {
            switch (roudingMode)
            {
                case FeesRoudingMode.None:
                    return Math.Round(value, decimals: 2, mode: MidpointRounding.AwayFromZero);
                // zero decimals
                case FeesRoudingMode.Down010:
                    return Math.Floor(value * 10) / 10;
                case FeesRoudingMode.Round010:
                    return Math.Round(value, decimals: 1, mode: MidpointRounding.AwayFromZero);
                case FeesRoudingMode.Up010:
                    return Math.Ceiling(value * 10) / 10;
                // half
                case FeesRoudingMode.Down050:
                    return Math.Floor(value * 2) / 2;
                case FeesRoudingMode.Round050:
                    return Math.Round(value * 2, decimals: 0, mode: MidpointRounding.AwayFromZero) / 2;
                case FeesRoudingMode.Up050:
                    return Math.Ceiling(value * 2) / 2;
                // full
                case FeesRoudingMode.Down100:
                    return Math.Floor(value);
                case FeesRoudingMode.Round100:
                    return Math.Round(value, decimals: 0, mode: MidpointRounding.AwayFromZero);
                case FeesRoudingMode.Up100:
                    return Math.Ceiling(value);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Replaces attendee.Fees with a fresh AggregatedFee and then recomputes the attendee
        /// total. When no effective fees exist, the result is an empty aggregate, which still gets
        /// a total.
        /// </summary>
        private static void ComputeAttendeeFees(this InternalOrderDetail orderDetail, InternalAttendant attendee, ComputeFeeOptions feeOptions, PaymentDetails paymentDetails, ISubModule subModule = null)
        {

            var feesEnum = orderDetail.GetEffectiveFees(attendee, subModule);
            if (feesEnum.IsNullOrEmpty())
            {
                attendee.Fees = new AggregatedFee();
                ComputeTotal(attendee);
                return;
            }                        

            var discountToApply = ResolveValidDiscount(orderDetail, attendee, feeOptions);
            var fees = new List<CourseFee>();
            // An absolute discount's amount is the budget its fees draw on; other discount types
            // have none.
            var discountCtx = new AttendeeDiscountContext(orderDetail, attendee, discountToApply, discountToApply?.DiscountDetails?.Type == DiscountType.absolute ? discountToApply?.DiscountDetails?.Rate ?? 0 : 0);
            var discountApplied = false;
            // Each fee is copied so the course's own fee objects are not changed. Quantity is the
            // attendee quantity for the Normal level and 0 otherwise, times the fee quantity,
            // which counts as 1 when not positive; for example, attendee quantity 2 and fee
            // quantity 0 give 2.
            foreach (var f in feesEnum.Where(x => x.IsFeeRequired(paymentDetails)))
            {
                var fee = new CourseFee();
                fee.PopulateWith(f);
                fee.Quantity = ((attendee.RegistrationLevel == RegistrationLevel.Normal || attendee.RegistrationLevel == RegistrationLevel.Normal ? attendee.Quantity : 0) * (f.Quantity > 0 ? f.Quantity : 1));

                if(attendee.RegistrationLevel == RegistrationLevel.MinimumAttendance)
                {
                    //set regular fee to zero
                    fee.RegularFee = 0;
                }

                fee.RegularFeeTotal = fee.RegularFee * fee.Quantity;

                // A payment fee takes the whole regular amount as a surcharge and is never
                // discounted.
                if (fee.IsPaymentFee(paymentDetails))
                {
                    fee.PaymentFee = fee.RegularFeeTotal;
                    fee.RegularFee = 0;
                    fee.RegularFeeTotal = 0;
                    fee.TotalFee = fee.PaymentFee;
                    fee.Reduction = 0;
                    fee.DiscountApplicable = false;
                }
                else if (ApplyDiscount(fee, discountCtx))
                {
                    // Only a positive reduction marks the discount as applied and writes a
                    // user-visible protocol entry; the discount is reported on the aggregate only
                    // if at least one fee was actually reduced.
                    if (fee.Reduction > 0)
                    {
                        discountApplied = true;
                        orderDetail.AddProtocol(Discounts.AppliedHeader, Discounts.AppliedHeaderBody.Fmt(discountCtx.DiscountInfo.DiscountDetails?.Justification, attendee.Person, fee, orderDetail.Course, fee.Reduction), "info.booking.discount.applied", ProtocolRecipient.User);
                    }
                }
                else
                {
                    // Without a discount the fee is charged at its full regular total, and the
                    // discount markers are cleared.
                    fee.TotalFee = fee.RegularFeeTotal;
                    fee.Reduction = 0;
                    fee.DiscountApplicable = false;
                    fee.DiscountIdsAlwaysEnabled = null;
                }

                if (feeOptions.RoundingMode != FeesRoudingMode.None)
                {
                    fee.Round(feeOptions.RoundingMode);
                }

                fees.Add(fee);
            }

            attendee.Fees = new AggregatedFee
            {
                AppliedDiscount = discountApplied ? discountToApply : null,
                Details = fees
            };

            ComputeTotal(attendee);
        }

        private static IEnumerable<CourseFee> GetEffectiveFees(this InternalOrderDetail od, InternalAttendant att, ISubModule subModule)
        {
            // pseudo modules (which are submodules and mainmodule in one, e.g. cultural package) fees are directly assigned
            // to submodules, we shouldn't take fees from main module or its subcourse ..
            if (od.IsMainModule && od.Type.IsIn(new[] { OrderDetailType.MainModule, OrderDetailType.PackageMainModule }))
            {
                return null;
            }

            // Package pricing from the main module's course is used only for a submodule call,
            // when the main module carries the MainModule flag and the attendee has booked all of
            // its submodules; otherwise the detail's own course is used.
            var useMainModuleCourseDetails = od.MainModule?.Course != null && subModule != null && od.MainModule.Type.HasFlag(OrderDetailType.MainModule) && od.MainModule.ContainsAllSubModules(att, true);
            var effectiveCourse = useMainModuleCourseDetails ? od.MainModule.Course : od.Course;
            if (effectiveCourse == null)
            {
                return null;
            }

            IEnumerable<CourseFee> fees = EvalAlternateFeeGroups(att, effectiveCourse);

            // For package fees, we need to divide the package fees equally to mod count
            if (!fees.IsNullOrEmpty() && useMainModuleCourseDetails)
            {
                var subModuleCourseCount = od.MainModule.GetTotalBookedSubmoduleCourseCount(att);
                // Fees are copied before being divided, so the main module's fees keep their
                // amounts. For example, a regular fee of 100 across 3 booked submodule courses
                // becomes 33.33 on each.
                fees = fees.Select(x => new CourseFee().PopulateWith(x))
                    .Select(x =>
                    {
                        x.RegularFee = Math.Round((x.RegularFee ?? 0) * 1.0m / subModuleCourseCount, 2);
                        x.Reduction = Math.Round((x.Reduction ?? 0) * 1.0m / subModuleCourseCount, 2);
                        return x;
                    })
                    .ToList();
            }
            return fees;
        }

        public static InternalOrder GetFilteredInternalOrderForAttendee(this InternalOrder internalOrder, GlobalId personId)
        {
            // A JSON round trip makes a separate copy, so filtering does not change the caller's
            // order. Only this person's attendants stay, details left without attendants are
            // removed, and the totals are then recomputed for the reduced order.
            var filteredOrder = internalOrder.ToJson().FromJson<InternalOrder>();
            filteredOrder.OrderDetails.ForEach(od => od.Attendants.RemoveAll(att => att.PersonId != personId));
            filteredOrder.OrderDetails.RemoveAll(od => od.Attendants.IsNullOrEmpty());
            filteredOrder.RemoveUnusedPersons(filteredOrder.UserAccount);
            filteredOrder.ComputeTotalFees();
            return filteredOrder;
        }

        /// <summary>
        /// Picks the fee list from variation fees or alternate fee groups in the order the course's
        /// precedence mode sets, then falls back step by step to unconditional alternate fee groups
        /// and then to the course fees. Optional items are appended last.
        /// </summary>
        private static IEnumerable<CourseFee> EvalAlternateFeeGroups(this InternalAttendant att, CourseDetails course)
        {
            if (att == null || course == null)
            {
                return Enumerable.Empty<CourseFee>();
            }

            var result = new List<CourseFee>();

            var alternateFeesPrecedence = course.AlternateFeesPrecedenceMode ?? AlternateFeesPrecedenceMode.NotSpecified;

            switch (alternateFeesPrecedence)
            {
                case AlternateFeesPrecedenceMode.NotSpecified:
                case AlternateFeesPrecedenceMode.Default:
                default:
                    // In the default order, alternate fee groups are consulted only if no
                    // variation fees were added; AltFeeGroupFirst reverses this.
                    if (!AddVariationFees(att, course, result))
                    {
                        AddAltFeeGroupFees(att, course, result);
                    }

                    break;

                case AlternateFeesPrecedenceMode.AltFeeGroupFirst:

                    if (!AddAltFeeGroupFees(att, course, result))
                    {
                        AddVariationFees(att, course, result);
                    }

                    break;
            }

            // Exemption Logic - Fees are maintained as list but an exemption needs to bring a list with one fee with "RegularFee" = 0
            if (!result.IsNullOrEmpty())
            {
                // A result made up only of zero fees with the fixed exemption note means the
                // attendee pays nothing. An empty sequence is returned, so GetEffectiveFees
                // callers see no fees, and the fallbacks and optional items below are skipped.
                if (result.All(f => f.RegularFee == 0 && f?.ExtraNote == "keine Gebühren"))
                {
                    return Enumerable.Empty<CourseFee>();
                }
            }

            if (result.IsNullOrEmpty() && !course.AlternateFeeGroups.IsNullOrEmpty())
            {
                result.AddRange(
                    course.AlternateFeeGroups
                            .Where(x => x.Condition == FeeCondition.None)
                            .Where(x => x.Fees != null)
                            .SelectMany(x => x.Fees)
                            .Select(x => (CourseFee)x)
                    );
            }

            if (result.IsNullOrEmpty())
            {
                result.AddRange(course.Fees ?? new List<CourseFee>());
            }

            // Only optional items with a positive quantity add fees. A named fee group is matched
            // without regard to case, and the group's own fee objects are given the item quantity.
            // Without a matching group, the item is looked up by id among the course's optional
            // items and converted into a fee carrying the item title and quantity; items that
            // match neither add nothing.
            foreach (var item in att.OptionalItems.Safe().Where(i => i.Quantity > 0))
            {
                if (!item.FeeGroupName.IsNullOrEmptyAfterTrim() && course.AlternateFeeGroups.TryGetFirstOrDefault(x => x.Name.SafeToUpper() == item.FeeGroupName.SafeToUpper(), out var alternateFeeGroup))
                {
                    if (!alternateFeeGroup.Fees.IsNullOrEmpty())
                    {
                        result.AddRange(alternateFeeGroup.Fees.Select(fee =>
                        {
                            fee.Quantity = item.Quantity;
                            return fee;
                        }));
                    }
                }
                else
                {
                    if (!item.Id.IsNullOrEmpty())
                    {
                        var availableItem = course.OptionalItems.Safe().FirstOrDefault(x => x.Id.SafeToUpper() == item.Id.ToUpper());
                        if (availableItem != null)
                        {
                            var fee = availableItem.ConvertTo<CourseFee>();
                            fee.Description = item.Title;
                            fee.Quantity = item.Quantity;
                            result.Add(fee);
                        }
                    }
                }
            }

            return result;
        }
    }
}
