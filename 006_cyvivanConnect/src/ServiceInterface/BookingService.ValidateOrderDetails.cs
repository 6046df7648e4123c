/*
 * Validates a single booking order detail in place: it records validation errors, protocol
 * warnings and registration-level downgrades on the detail, then sets its validation status.
 * Checks run in a fixed order: order-detail type, coupon value, course, unit-course submodules,
 * per-attendant fields and variations, and a repository check. The code then splits into a
 * cancellation branch and a booking branch, and the booking branch covers barred customers,
 * registration modes, age, reservation kinds, and seat and variation capacity. Early exits happen
 * when the course, submodules or attendants are missing. Configuration settings and the order's
 * one-way flag decide whether some problems become errors or only downgrades.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FluentMigrator.Runner;
using ServiceStack;
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceModel.Extensions;
using cyvivan.Connect.ServiceModel.Types;
using Coupon = cyvivan.Connect.ServiceInterface.Localization.Coupon;
using DateTime = System.DateTime;

namespace cyvivan.Connect.ServiceInterface {
   public partial class BookingService : ServiceBase {
      void ValidateOrderDetails(InternalOrderDetailInfo odInfo) {

         // Upper bound for a coupon value, exclusive at both ends: 999 passes, while 1000 and 0
         // both add InvalidCouponValue.
         var maxCouponValue = 1000;

         // Every later step reads odInfo.OrderDetail and odInfo.Order, so null input stops here
         // with an exception instead of a validation error.
         AssertExtensions.ThrowIfNull(odInfo, nameof(odInfo));

         var od = odInfo.OrderDetail;
         AssertExtensions.ThrowIfNull(od, "odInfo.OrderDetail");

         // An unset type is treated as a normal course booking, so it passes the supported-type
         // check that follows.
         if (od.Type == OrderDetailType.Unknown)
            od.Type = OrderDetailType.Course;

         // Only types carrying the Course or CouponRedemption flag are supported; anything else is
         // a programming error and throws rather than producing a validation error.
         if (!od.Type.HasFlag(OrderDetailType.Course)
             && !od.Type.HasFlag(OrderDetailType.CouponRedemption))
            throw new NotSupportedException($"Invalid OrderDetailType: {od.Type}");

         // Only the Coupon flag triggers the value range check, and the error is recorded without
         // stopping validation.
         if (od.Type.HasFlag(OrderDetailType.Coupon)
             && (od.CouponValue <= 0 || od.CouponValue >= maxCouponValue))
            od.AddValidationError(ValidationErrorCode.InvalidCouponValue, odInfo.OrderDetail.CourseId, nameof(od.CouponValue),
                                  nameof(Coupon.InvalidCouponValue).Localize().Fmt(od.CouponValue));

         // Everything below dereferences od.Course, so a missing course records a single error and
         // ends validation at once.
         if (od.Course == null) {
            od.AddValidationError(ValidationErrorCode.CourseNotFound, od.CourseId,
                                  nameof(od.CourseId), nameof(Booking.CourseNotFoundBody).Localize().Fmt(od.CourseId));
            return;
         }

         GlobalId cid = od.CourseId;
         // od.Course is known to be non-null here, so the fallback to the local part of the id
         // only applies when the course has no number.
         string courseNumber = od.Course?.CourseNumber ?? cid.LocalId;

         // A cancelled course is recorded as an error, but checks continue so that further
         // problems are reported in the same pass.
         if (od.Course.Cancelled)
            od.AddValidationError(ValidationErrorCode.CourseCancelled, od.CourseId, nameof(od.CourseId),
                                  nameof(Booking.CourseCancelledBody).Localize().Fmt(cid));

         // Submodule rules apply only to the parent unit course, not to order details that are
         // themselves a submodule of one.
         if (od.Type.HasFlag(OrderDetailType.UnitCourse) && !odInfo.IsSubModule) {
            // Without submodules there is nothing to count, so validation ends after this error.
            if (od.SubModules2.IsNullOrEmpty()) {
               od.AddValidationError(ValidationErrorCode.SubModuleMissing, odInfo.OrderDetail.CourseId, "SubModules",
                                     nameof(Booking.SubModulesMissing).Localize().Fmt(courseNumber));
               return;
            }

            // Confirming or cancelling a reservation skips the pick-count rules, so only new
            // selections are checked against the limits.
            if (!od.IsReservationConfirmation() && !od.IsReservationCancellation())
               foreach (var att in od.Attendants.Safe())
               foreach (var submod in od.SubModules2.Safe()) {
                  // The count is taken per attendant and per submodule; with SubModulePickMin 2
                  // and SubModulePickMax 3, a count of 1 adds SubModulesIncomplete and a count of
                  // 4 adds SubModulesOverBooked.
                  int cnt = submod.GetBookedSubmoduleCourseCount(att);
                  if (submod.SubModulePickMin.HasValue && cnt < submod.SubModulePickMin)
                     od.AddValidationError(ValidationErrorCode.SubModulesIncomplete, odInfo.OrderDetail.CourseId,
                                           "SubModules",
                                           nameof(Booking.SubModulesIncomplete).Localize().Fmt(courseNumber, submod.SubModuleName,
                                                  cnt, submod.SubModulePickMin));
                  if (submod.SubModulePickMax.HasValue && cnt > submod.SubModulePickMax)
                     od.AddValidationError(ValidationErrorCode.SubModulesOverBooked, odInfo.OrderDetail.CourseId, "SubModules",
                                           nameof(Booking.SubModulesOverBooked).Localize().Fmt(courseNumber, submod.SubModuleName, cnt,
                                                  submod.SubModulePickMax));
               }

            // Only an exact UnitCourse type finishes here and skips the attendant, seat and
            // repository checks; a type combining UnitCourse with other flags continues below.
            if (od.Type == OrderDetailType.UnitCourse) {
               if (od.ValidationErrors.IsNullOrEmpty()) {
                  od.ValidationStatus = ValidationStatus.Valid;
               } else {
                  od.ValidationStatus = ValidationStatus.Invalid;
               }

               return;
            }
         }

         // An order detail without attendants records one error and ends, because all following
         // checks iterate attendants.
         if (od.Attendants.IsNullOrEmpty()) {
            od.AddValidationError(ValidationErrorCode.AttendantsMissing, od.CourseId, nameof(od.Attendants),
                                  nameof(Booking.AttendantsMissing).Localize().Fmt(courseNumber));
            return;
         }


         // Every attendant is checked independently, and each problem adds its own error tagged
         // with the attendant's PersonId.
         foreach (var att in od.Attendants) {
            if (att.Quantity < 1)
               od.AddValidationError(ValidationErrorCode.QuantityMissing, od.CourseId, att.PersonId, "Attendant.Quantity",
                                     nameof(Booking.QuantityMissing).Localize().Fmt(att.PersonId, cid));

            if (att.Person == null)
               od.AddValidationError(ValidationErrorCode.PersonNotLinked, od.CourseId, att.PersonId, "Quantity",
                                     nameof(Booking.AttendantNotLinked).Localize().Fmt(att.PersonId, cid, odInfo.Order.UserAccountId));

            // When the course requires variations, an attendant without any gets a single error
            // and the per-group checks are skipped for that attendant.
            if (od.Course.RequiresVariations() && att.Variations.IsNullOrEmpty())
               od.AddValidationError(ValidationErrorCode.CourseVariationsRequired, od.CourseId, att.PersonId, nameof(att.Variations),
                                     nameof(Booking.CourseVariationsRequired).Localize().Fmt(od.Course));
            else if (!att.Variations.IsNullOrEmpty())
               foreach (var kvp in att.Variations) {
                  // Each entry maps a variation group key to the array of chosen variation ids
                  // within that group.
                  string group = kvp.Key;
                  // A blank key cannot be matched to a group, so the remaining checks for this
                  // entry are skipped.
                  if (string.IsNullOrWhiteSpace(group)) {
                     od.AddValidationError(ValidationErrorCode.CourseVariationGroupKeyMissing, od.CourseId, att.PersonId, "Variations",
                                           nameof(Booking.CourseVariationGroupKeyMissing).Localize().Fmt(od.Course));
                     continue;
                  }

                  // An unknown group key has no pick limits or variations to compare against, so
                  // the entry is skipped after the error.
                  if (!od.Course.TryGetVariationGroup(group, out var variationGroup)) {
                     od.AddValidationError(ValidationErrorCode.CourseVariationGroupNotFound, od.CourseId, att.PersonId, "Variations",
                                           nameof(Booking.CourseVariationGroupNotFound).Localize().Fmt(group, od.Course));
                     continue;
                  }

                  // If the id array is null, the lifted comparison is false and no minimum error
                  // is added; with PickMin 2 and one chosen id the error is added.
                  if (variationGroup.PickMin.HasValue && variationGroup.PickMin > kvp.Value?.Length)
                     od.AddValidationError(ValidationErrorCode.CourseVariationsRequired, od.CourseId, att.PersonId, "Variations",
                                           nameof(Booking.CourseVariationMinRequired).Localize().Fmt(od.Course, variationGroup.Name,
                                                  variationGroup.PickMin));

                  // With PickMax 1 and two chosen ids, the maximum error is added; a null array
                  // again yields no error.
                  if (variationGroup.PickMax.HasValue && variationGroup.PickMax < kvp.Value?.Length)
                     od.AddValidationError(ValidationErrorCode.CourseVariationMaxExceeded, od.CourseId, att.PersonId, "Variations",
                                           nameof(Booking.CourseVariationMaxExceeded).Localize().Fmt(od.Course, variationGroup.Name,
                                                  variationGroup.PickMax));

                  // Each chosen id that the group does not contain adds its own
                  // CourseVariationNotFound error.
                  foreach (string id in kvp.Value.Safe()
                                           .Where(id => !variationGroup.TryGetVariation(id, out _)))
                     od.AddValidationError(ValidationErrorCode.CourseVariationNotFound, od.CourseId, att.PersonId, "Variations",
                                           nameof(Booking.CourseVariationNotFound).Localize().Fmt(id, variationGroup.Name, od.Course));
               }

            // The attendant's alternate fee group must match one of the course's groups by name,
            // compared in upper case so case differences are ignored.
            if (!att.AlternateFeeGroup.IsNullOrEmpty()) {
               if (od.Course.AlternateFeeGroups.IsNullOrEmpty()
                   || !od.Course.AlternateFeeGroups.Any(x => x.Name.ToUpperSafe() == att.AlternateFeeGroup.ToUpperSafe())) {
                  // For a one-way order the unknown fee group does not block the booking; a
                  // user-facing protocol warning is added instead.
                  if (!odInfo.Order.OneWay)
                     od.AddValidationError(ValidationErrorCode.InvalidPaymentSchedule, od.CourseId, att.PersonId, "PaymentSchedule",
                                           nameof(Booking.InvalidPaymentSchedule).Localize().Fmt(att.AlternateFeeGroup, od.Course));
                  else
                     od.AddProtocol("InvalidPaymentSchedule",
                                    nameof(Booking.ChangedPaymentSchedule).Localize().Fmt(att.AlternateFeeGroup, od.Course),
                                    "warn.booking.validation.changed.paymentschedule", ProtocolRecipient.User);
               }
            }
         }

         // The repository check against the database runs only for types without the UnitCourse or
         // CouponRedemption flags, after the in-memory attendant checks.
         if (!od.Type.HasFlag(OrderDetailType.UnitCourse)
             && !od.Type.HasFlag(OrderDetailType.CouponRedemption))
            BookingRepository.ValidateOrderDetail(DbContext, odInfo);

         // The IgnoreBookable option makes a course count as bookable online even when the course
         // itself is not.
         bool isOnlineBookable = od.Course.IsBookableOnline() || od.ValidationOptions.HasFlag(ValidationOptions.IgnoreBookable);

         // Cancelling a registration is only allowed for attendants on the Normal or WaitingList
         // level; any other level adds a non-cancelable error.
         if (od.IsRegistrationCancellation()) {
            if (od.Attendants.Count(a => !a.RegistrationLevel.IsIn(RegistrationLevel.Normal, RegistrationLevel.WaitingList)) > 0)
               od.AddValidationError(ValidationErrorCode.CourseNotCancelable, od.CourseId, "Cancelable",
                                     "Fehler in den Registration Levels", true);

            // Cancellation terms matter only when a Normal registration is being cancelled; a pure
            // waiting-list cancellation passes this step.
            if (od.Attendants.Any(a => a.RegistrationLevel == RegistrationLevel.Normal))
               if (od.CancellationTerms == null) {
                  od.AddValidationError(ValidationErrorCode.CourseNotCancelable, od.CourseId, "Cancelable",
                                        nameof(Booking.RegistrationNotCancelable).Localize().Fmt(cid), true);
               } else {
                  // Each listed cancellation mode adds a CourseNotCancelable error and differs
                  // only in the message; modes not listed here add nothing.
                  switch (od.CancellationTerms.CancellationMode) {
                  case CancellationMode.None:
                     od.AddValidationError(ValidationErrorCode.CourseNotCancelable, od.CourseId, "Cancelable",
                                           nameof(Booking.RegistrationNotCancelable).Localize().Fmt(cid), true);
                     break;
                  case CancellationMode.OfflineCancelable:
                     od.AddValidationError(ValidationErrorCode.CourseNotCancelable, od.CourseId, "Cancelable",
                                           nameof(Booking.RegistrationOfflineWithdrawable).Localize().Fmt(cid), true);
                     break;
                  case CancellationMode.OfflineWithdrawable:
                     od.AddValidationError(ValidationErrorCode.CourseNotCancelable, od.CourseId, "Cancelable",
                                           nameof(Booking.RegistrationOfflineCancelable).Localize().Fmt(cid), true);
                     break;
                  case CancellationMode.NotAllowed:
                     od.AddValidationError(ValidationErrorCode.CourseNotCancelable, od.CourseId, "Cancelable",
                                           nameof(Booking.RegistrationNotCancelable).Localize().Fmt(cid), true);
                     break;
                  }
               }
         } else {
            // For a course that cannot be booked online, reservations are moved to the waiting
            // list unless the detail confirms an existing reservation.
            if (!isOnlineBookable && !od.IsReservationConfirmation()) {
               od.Attendants.Where(x => x.RegistrationLevel == RegistrationLevel.Reservation).ExecAll(attendant => {
                  od.ChangeRegistrationLevel(attendant, RegistrationLevel.WaitingList,
                                             nameof(Booking.RegistrationLevelChangedNotBookableHeader).Localize(),
                                             nameof(Booking.RegistrationLevelChangedNotBookableBody).Localize().Fmt(attendant.Person, od.Course,
                                                    attendant.RegistrationLevel.Localize(), RegistrationLevel.WaitingList.Localize()));
               });
               // One-way orders take the downgrade silently; other orders also get a
               // CourseNotBookable error.
               if (!odInfo.Order.OneWay)
                  od.AddValidationError(ValidationErrorCode.CourseNotBookable, od.CourseId, "Bookable",
                                        nameof(Booking.CourseNotBookable).Localize().Fmt(cid), true);
            } else {
               // The barred-customer, mode, age, reservation and seat checks run only when no
               // earlier step has recorded an error.
               if (od.ValidationErrors.IsNullOrEmpty()) {
                  // Barred-customer handling is switched on by configuration, and the same
                  // strategy setting applies to both the attendant's own and the main person's
                  // barred status.
                  if (od.Attendants.NotNullOrEmpty() && ConfigurationManager.Settings.BookingOptions.CheckBarredCustomers) {
                     foreach (var att in od.Attendants) {
                        // The attendant must be one of the persons of the ordering user account;
                        // otherwise an error is added and the barred checks are skipped for them.
                        var person = odInfo.Order.UserAccount.GetPerson(att.PersonId);
                        if (person == null) {
                           od.AddValidationError(ValidationErrorCode.AttendantNotInPersonList, od.CourseId, att.PersonId, "AttendantIds",
                                                 nameof(Booking.AttendantNotInPersonList).Localize().Fmt(att.PersonId), false);
                           continue;
                        }

                        // For a barred attendant, NormalRegistration ignores the flag, the
                        // downgrade strategy moves them to the waiting list, and
                        // DisallowRegistration or any unlisted value adds an error; each path
                        // skips the main-person check.
                        if (person.Barred == true) {
                           switch (ConfigurationManager.Settings.BookingOptions.BarredCustomersHandlingStrategy) {
                           case BarredCustomersHandlingStrategyEnum.NormalRegistration: continue;
                           case BarredCustomersHandlingStrategyEnum.DowngradToProspectiveBuyer:
                              od.ChangeRegistrationLevel(att, RegistrationLevel.WaitingList,
                                                         nameof(Booking.RegistrationLevelChangedBarredHeader).Localize(),
                                                         nameof(Booking.RegistrationLevelChangedBarredBody).Localize()
                                                                       .Fmt(person, od.Course));
                              continue;
                           case BarredCustomersHandlingStrategyEnum.DisallowRegistration:
                           default:
                              od.AddValidationError(ValidationErrorCode.AttendantBarred, od.CourseId, att.PersonId, "Barred",
                                                    nameof(Booking.AttendantBarred).Localize().Fmt(person, od.Course), false);
                              continue;
                           }
                        }

                        // An attendant other than the account holder inherits a barred status from
                        // the account person or the bank account holder unless the configuration
                        // ignores it; strategy values not listed fall through to the error below.
                        if (person.PersonId != odInfo.Order.UserAccountId) // Is not main person
                           if (odInfo.Order.UserAccountPerson?.Barred == true || odInfo.Order.BankAccountHolderPerson?.Barred == true)
                              if (!ConfigurationManager.Settings.BookingOptions.IgnoreMainPersonBarredStatus) {
                                 switch (ConfigurationManager.Settings.BookingOptions.BarredCustomersHandlingStrategy) {
                                 case BarredCustomersHandlingStrategyEnum.NormalRegistration: continue;
                                 case BarredCustomersHandlingStrategyEnum.DowngradToProspectiveBuyer:
                                    od.ChangeRegistrationLevel(att, RegistrationLevel.WaitingList,
                                                               nameof(Booking.RegistrationLevelChangedBarredHeader).Localize(),
                                                               nameof(Booking.RegistrationLevelChangedBarredByMainPersonBody).Localize()
                                                                             .Fmt(person, od.Course));
                                    continue;
                                 case BarredCustomersHandlingStrategyEnum.DisallowRegistration:
                                    break;
                                 }

                                 od.AddValidationError(ValidationErrorCode.AttendantBarredByMainPerson, od.CourseId, att.PersonId,
                                                       "Barred",
                                                       nameof(Booking.AttendantBarred).Localize().Fmt(person, od.Course), false);
                              }
                     }
                  }

                  // The registration mode sets extra rules on the attendant list, and modes not
                  // listed here add nothing.
                  if (od.Attendants.NotNullOrEmpty()) {
                     switch (od.RegistrationMode) {
                     // Examples: two attendants with quantity 1 each pass, three such attendants
                     // fail; one attendant with quantity 4 passes, with quantity 3 fails; two
                     // attendants with quantity 2 each fail.
                     case RegistrationMode.Pair:
                        // all attendant must have a quantity of 1
                        // or if only one attendant with quantity > 1 and quantity must be even
                        if ((od.Attendants.All(x => x.Quantity == 1) && od.Attendants.Count > 0 && od.Attendants.Count % 2 == 0)
                            || (od.Attendants.Count == 1 && od.Attendants.All(x => x.Quantity > 0 && x.Quantity % 2 == 0))) { }
                        else {
                           od.AddValidationError(ValidationErrorCode.EvenQuantityRequired, od.CourseId, "quantity",
                                                 nameof(Booking.InvalidRegistrationModePair).Localize().Fmt(od.RegistrationMode), false);
                        }

                        break;
                     case RegistrationMode.Firm:
                        // A firm registration needs the order to be a company order; the company
                        // itself is not used here.
                        if (!odInfo.Order.IsCompanyOrder(out _))
                           od.AddValidationError(ValidationErrorCode.CompanyMissing, od.CourseId, "RegistrationMode",
                                                 nameof(Booking.CompanyMissing).Localize().Fmt(od.Course), false);

                        break;
                     case RegistrationMode.MultiParentChild:
                     case RegistrationMode.ParentChild:
                        // Attendants are split into parents and children by the course's child
                        // rule, both keyed by PersonId.
                        Dictionary<GlobalId, InternalAttendant> parents = new Dictionary<GlobalId, InternalAttendant>();

                        Dictionary<GlobalId, InternalAttendant> children = new Dictionary<GlobalId, InternalAttendant>();

                        if (!od.Attendants.IsNullOrEmpty()) {
                           // If building the parents dictionary throws, both stay empty and
                           // ParentMissing and ChildMissing follow; if only the children step
                           // throws, ChildMissing follows as well.
                           try {
                              parents = od.Attendants.Where(att => (!od.Course.IsChild(att)))
                                          .ToSafeDictionary(x => x.PersonId);
                              children = od.Attendants.Where(att => (od.Course.IsChild(att)))
                                           .ToSafeDictionary(x => x.PersonId);
                           } catch (InvalidOperationException) {
                              // cannot convert to dictionary as the attendant with the same person id was added multiple times
                              od.AddValidationError(ValidationErrorCode.InvalidFeeGroup, od.CourseId,
                                                    nameof(Attendant.AlternateFeeGroup), Booking.InvalidFeeGroup);
                           }
                        }

                        if (parents.IsNullOrEmpty()) {
                           od.AddValidationError(ValidationErrorCode.ParentMissing, od.CourseId, "ParentMissing",
                                                 Booking.ParentMissing);
                        }

                        if (children.IsNullOrEmpty()) {
                           od.AddValidationError(ValidationErrorCode.ChildMissing, od.CourseId, "ChildMissing", Booking.ChildMissing);
                        }

                        // when there's child involved an order detail MaxPartner of the course must reflect
                        if (BookingExtensions.IsLegacyParentChildMode(ConfigurationManager, od)) {
                           // Children take partner seats in the legacy mode; with MaxPartner 10,
                           // CurPartner 9 and two children, 11 exceeds 10 and an error is added.
                           if (od.Course.MaxPartner.HasValue
                               && od.Course.CurPartner + children.Count > od.Course.MaxPartner.Value)
                              od.AddValidationError(ValidationErrorCode.NotEnoughFreePartnerSeats, od.CourseId,
                                                    nameof(Attendant.Quantity),
                                                    nameof(Booking.NoFreePartnerSeatsAvailable).Localize().Fmt(od.Course), true);
                        }

                        // check if one of the children's age doesn't match the course age restriction, if there's one
                        if (od.Course.HasAgeRestriction) {
                           // In parent-child modes only the children are checked against the
                           // course's age restriction.
                           ValidateAge(od, children.Values);
                        }

                        break;
                     }
                  }

                  // if it's not parent-child then each attendant has to match the restriction
                  if (od.RegistrationMode != RegistrationMode.ParentChild
                      && od.RegistrationMode != RegistrationMode.MultiParentChild
                      && od.Course.HasAgeRestriction)
                     ValidateAge(od, od.Attendants.Safe());

                  // The access-code check comes first because such a detail is also handled as a
                  // reservation request; the else-if order keeps the general rule from being
                  // applied to it.
                  if (od.IsReservationRequestAccessCode()) {
                     if (od.Attendants.Any(x => x.RegistrationLevel != RegistrationLevel.WaitingList))
                        od.AddValidationError(ValidationErrorCode.WaitingListNotAllowedForReservationAccessCode, od.CourseId, "RegistrationLevel",
                                              Booking.ReservationAccessCodeDoesNotAllowWaitingList);
                  }
                  else if (od.IsReservationRequest()) {
                     if (od.Attendants.Any(x =>
                         x.RegistrationLevel != RegistrationLevel.Reservation
                         && x.RegistrationLevel != RegistrationLevel.WaitingList
                         && x.RegistrationLevel != RegistrationLevel.Normal))
                        od.AddValidationError(ValidationErrorCode.InvalidRegistrationModeRequestReservation, od.CourseId,
                                              "RegistrationLevel", Booking.InvalidRegistrationModeRequestReservation);
                  } else if (od.IsReservationConfirmation()) {
                     // validation for access code is in the if above this one
                     if (od.Attendants.Any(x => x.RegistrationLevel != RegistrationLevel.Normal))
                        od.AddValidationError(ValidationErrorCode.InvalidRegistrationModeConfirmReservation, od.CourseId,
                                              "RegistrationLevel", Booking.InvalidRegistrationModeConfirmReservation);
                  } else if (od.IsWaitingListUpgrade()) {
                     if (!od.Attendants.Any(att => att.RegistrationLevel == RegistrationLevel.Normal)) {
                        od.AddValidationError(ValidationErrorCode.InvalidRegistrationLevelUpgradeWL, od.CourseId,
                                              "RegistrationLevel", Booking.InvalidRegistrationLevelUpgrade);
                     }
                  }

                  if (!od.Attendants.IsNullOrEmpty()) {
                     if (od.Type.HasFlag(OrderDetailType.Coupon)
                         || od.Type.HasFlag(OrderDetailType.CouponRedemption)) {
                        // A coupon or coupon redemption must have exactly one attendant, and that
                        // attendant must be the ordering account holder.
                        if (od.Attendants.Count != 1)
                           od.AddValidationError(ValidationErrorCode.InvalidQuantityCoupon, od.CourseId, "InvalidQuantityCoupon",
                                                 Coupon.InvalidQuantityCoupon);
                        else if (od.Attendants[0].PersonId != odInfo.Order.UserAccountId)
                           od.AddValidationError(ValidationErrorCode.InvalidAttendantCoupon, od.CourseId, "InvalidAttendantCoupon",
                                                 Coupon.InvalidAttendantCoupon);
                     }

                     // Attendants with no registration level cannot be placed, so their presence
                     // adds one error for the whole detail.
                     if (od.Attendants.Count(x => x.RegistrationLevel == RegistrationLevel.None) > 0)
                        od.AddValidationError(ValidationErrorCode.RegistrationLevelMissing, od.CourseId, "RegistrationLevel",
                                              nameof(Booking.RegistrationLevelMissing).Localize().Fmt(cid), false);

                     // In the legacy parent-child mode children do not take regular seats; the
                     // same flag decides the variation seat counts below.
                     bool isLegacyParentChildMode = BookingExtensions.IsLegacyParentChildMode(ConfigurationManager, od);

                     // Free seats are clamped at zero, so MaxAttend 20 with CurAttend 22 gives 0
                     // instead of -2.
                     int availableSeats = Math.Max(od.Course.MaxAttend - od.Course.CurAttend, 0);

                     // Required seats are the sum of Quantity over attendants whose level needs a
                     // seat; two attendants with quantities 1 and 3 need 4 seats.
                     int requiredBookingSeats = od.Attendants
                                                  .Where(att => (!isLegacyParentChildMode
                                                                 || !od.Course.IsChild(att))
                                                                && att.RegistrationLevel.RequiresSeat(od, true))
                                                  .Sum(att => att.Quantity);

                     // With the access-code limit unset, a course with 12 free seats offers only 5
                     // to this request.
                     if (od.IsReservationRequestAccessCode()) {
                        // but only the configured amount
                        availableSeats = Math.Min(availableSeats,
                                                  ConfigurationManager.Settings.BookingOptions.AccessCodeReservationLimit ?? 5);
                     }

                     // For a course open only to prospective buyers, every seat-requiring
                     // attendant is moved to the waiting list, except when a reservation is being
                     // confirmed.
                     if (od.Course.Bookable == BookableEnum.OnlyProspectiveBuyer
                         && requiredBookingSeats > 0
                         && !od.IsReservationConfirmation()) {
                        od.Attendants
                          .Where(x => x.RegistrationLevel.RequiresSeat(od, true))
                          .ExecAll(attendant => od.ChangeRegistrationLevel(attendant, RegistrationLevel.WaitingList));
                        if (!odInfo.Order.OneWay)
                           od.AddValidationError(ValidationErrorCode.DowngradeOnlyProspectiveBuyer, od.CourseId, "Quantity",
                                                 nameof(Booking.DowngradeOnlyProspectiveBuyer).Localize().Fmt(cid), true);
                     } else if (requiredBookingSeats > 0 && availableSeats == 0) {
                        // availableSeats is 0, course is full
                        // Jede Buchung wird auf Waitlist gesetzt.
                        od.Attendants
                          .Where(x => x.RegistrationLevel.RequiresSeat(od, true))
                          .ExecAll(attendant => od.ChangeRegistrationLevel(attendant, RegistrationLevel.WaitingList));

                        // Only orders that are not one-way also get an error, with a separate
                        // message for a waiting-list upgrade.
                        if (!odInfo.Order.OneWay) {
                           string msg =
                              od.IsWaitingListUpgrade() ?
                                 nameof(Booking.NoFreeSeatsAvailableUpgradeWL).Localize().Fmt(courseNumber) :
                                 nameof(Booking.NoFreeSeatsAvailable).Localize().Fmt(courseNumber);

                           od.AddValidationError(ValidationErrorCode.NotEnoughFreeSeats, od.CourseId, "Quantity", msg, true);
                        }
                     } else if (requiredBookingSeats > 0 && requiredBookingSeats > availableSeats) {
                        // edge case:
                        // Bei 2 verfügbaren Plätzen und einer Bestellung für 4 Plätze
                        // werden die verfügbaren Plätze den Teilnehmern aus der Bestellung von oben aufsteigend zugeordnet,
                        // die übrigen Teilnehmer werden auf Waiting List gesetzt.
                        od.Attendants
                          .Where(x => x.RegistrationLevel.RequiresSeat(od, true))
                          .Skip(availableSeats)
                          .ExecAll(attendant => od.ChangeRegistrationLevel(attendant, RegistrationLevel.WaitingList));

                        // The attendants beyond the first availableSeats seat-requiring ones in
                        // list order were just moved to the waiting list; non-one-way orders also
                        // get an error naming free and requested seats.
                        if (!odInfo.Order.OneWay) {
                           string msg = nameof(Booking.NotEnoughFreeSeats).Localize().Fmt(availableSeats, requiredBookingSeats,
                                                                                          courseNumber);
                           od.AddValidationError(ValidationErrorCode.NotEnoughFreeSeats, od.CourseId, "Quantity", msg, true);
                        }
                     }

                     // Free seats per variation, keyed as group id, two bars, variation id,
                     // clamped at zero; the map is a running budget that each attendant below
                     // draws from.
                     Dictionary<string, int> availableSeatsPerVariation = od.Course.Variations.Safe().SelectMany(vg =>
                                                                                vg.Details.Select(v => new {Group = vg, Variation = v}))
                                                                            .ToDictionary(x => x.Group.Id + "||" + x.Variation.Id,
                                                                                          y => Math.Max(
                                                                                              y.Variation.MaxAttend - y.Variation
                                                                                                 .CurAttend, 0));

                     // Only attendants who chose variations are checked, in list order, so earlier
                     // attendants claim variation seats first.
                     foreach (var att in od.Attendants.Where(x => !x.Variations.IsNullOrEmpty())) {
                        // Seats needed per chosen variation follow the same rule as the course
                        // seat count: the attendant's Quantity if the level needs a seat and the
                        // attendant is not a legacy-mode child, otherwise 0.
                        int requiredVariationSeats = (!isLegacyParentChildMode || !od.Course.IsChild(att))
                                                     && att.RegistrationLevel.RequiresSeat(od, true)
                                                        ? att.Quantity
                                                        : 0;

                        if (requiredVariationSeats > 0) {
                           // Within a group every chosen variation is checked and fitting ones are
                           // deducted even if another one is short, while Any stops at the first
                           // group that reports a shortage; ids missing from the map are not
                           // counted.
                           if (att.Variations.Where(x => !x.Value.IsNullOrEmpty()).Any(entry => {
                              bool exceeded = false;
                              foreach (var variationId in entry.Value) {
                                 var key = entry.Key + "||" + variationId;

                                 if (availableSeatsPerVariation.TryGetValue(key, out var current)) {
                                    // With 3 free seats, a first attendant needing 2 leaves 1, and
                                    // a second attendant needing 2 is then reported as exceeding.
                                    if (requiredVariationSeats > current) {
                                       log.Warn(
                                          $"Course variation {variationId} not available in course {od.Course}: req - {requiredVariationSeats}, av -  {availableSeatsPerVariation}");
                                       exceeded = true;
                                    } else {
                                       availableSeatsPerVariation[key] = current - requiredVariationSeats;
                                    }
                                 }
                              }

                              return exceeded;
                           })) {
                              string msg = nameof(Booking.CourseVariationNotAvailable)
                                 .Localize().Fmt(att.PersonId, od.CourseId);
                              // An attendant short of a variation seat is moved to the waiting
                              // list with a sold-out header, and non-one-way orders also get an
                              // error.
                              od.ChangeRegistrationLevel(
                                 att, RegistrationLevel.WaitingList,
                                 nameof(Booking.RegistrationLevelChangedSoldOutHeader).Localize(), msg);
                              if (!odInfo.Order.OneWay) {
                                 od.AddValidationError(ValidationErrorCode.CourseVariationRequiredQtyNotAvailable, od.CourseId,
                                                       nameof(Attendant.Variations), msg, true);
                              }
                           }
                        }
                     }
                  }
               }
            }
         }

         // The final status reflects all errors collected above, including those from the
         // repository check; the early returns leave the status unchanged.
         if (od.ValidationErrors.IsNullOrEmpty()) {
            od.ValidationStatus = ValidationStatus.Valid;
         } else {
            od.ValidationStatus = ValidationStatus.Invalid;
         }
      }
   }
}
