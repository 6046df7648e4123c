/*
 * Extension methods for the booking flow. They choose who gets the confirmation mail and which
 * mail, log and cyvivan template fits an order's kind. They count an attendant's booked submodule
 * courses and rate a course's seat availability. They also check an order detail's attendants
 * against the registrations that already exist. CheckExistingRegistrations changes the order
 * detail it is given: it adds validation errors and protocol entries, and it can rewrite attendant
 * registration levels, the detail Type and its ReservationMode. The callers supply the existing
 * registrations, grouped two ways, and the functions that read a registration's level and decide
 * whether it can be upgraded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.Model;
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;
using GlobalId = cyvivan.Connect.ServiceModel.GlobalId;

namespace cyvivan.Connect.ServiceInterface
{
    public static partial class BookingExtensions
    {
        /// <summary>
        /// Returns the mail address and the Person it belongs to as a pair. The debtor is tried
        /// only when the options ask for the debtor and the order has a user account, payment
        /// details and a debtor. The person stays null whenever the chosen address is blank after
        /// trimming.
        /// </summary>
        public static Tuple<string, Person> GetConfirmationMailRecipient(this InternalOrder internalOrder, NotificationOptions options)
        {
            string recipient = null;
            Person recipientPerson = null;

            if (options.ConfirmationMailRecipient == cyvivan.Connect.ServiceModel.ConfirmationMailRecipient.Debtor &&
                internalOrder.UserAccount != null && internalOrder.PaymentDetails != null && internalOrder.Debtor != null)
            {
                recipient = internalOrder.Debtor.GetNonEmptyContactValue();
                if (!recipient.IsNullOrEmptyAfterTrim())
                {
                    recipientPerson = internalOrder.Debtor;
                }
            }

            // The user account's mail is used when the debtor step was skipped or gave a null or
            // empty string. The debtor person is then replaced by the account's person.
            if (string.IsNullOrEmpty(recipient))
            {
                recipient = internalOrder.UserAccount.GetUserMail(internalOrder.Guest);
                if (!recipient.IsNullOrEmptyAfterTrim())
                {
                    recipientPerson = internalOrder.UserAccount.GetUserAccountPerson();
                }
            }

            return Tuple.Create<string, Person>(recipient, recipientPerson);
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins, so an order that matches
        /// several predicates gets the earliest template. When hasCancelledReservation is true, a
        /// reservation confirmation skips its own template and falls through to the later checks.
        /// If none of those match, it ends with booking_confirmation.tmpl.
        /// </summary>
        public static string GetConfirmationTemplate(this InternalOrder order, bool hasCancelledReservation = false)
        {
            if (order.IsReservationRequest())
            {
                return "reservation_request.tmpl";
            }

            if (order.IsReservationConfirmation() && !hasCancelledReservation)
            {
                return "reservation_confirmation.tmpl";
            }

            if (order.IsReservationCancellation())
            {
                return "reservation_cancellation.tmpl";
            }

            if (order.IsRegistrationCancellation())
            {
                return "registration_cancellation.tmpl";
            }

            if (order.IsWaitingListUpgrade())
            {
                return "booking_upgrade_wl_confirmation.tmpl";
            }

            return "booking_confirmation.tmpl";
        }

        /// <summary>
        /// Uses the same order of checks as GetConfirmationTemplate, without the
        /// cancelled-reservation override.
        /// </summary>
        public static string GetLogTemplate(this InternalOrder order)
        {
            if (order.IsReservationRequest())
            {
                return "reservation_request_log.tmpl";
            }

            if (order.IsReservationConfirmation())
            {
                return "reservation_confirmation_log.tmpl";
            }

            if (order.IsReservationCancellation())
            {
                return "reservation_cancellation_log.tmpl";
            }

            if (order.IsRegistrationCancellation())
            {
                return "registration_cancellation_log.tmpl";
            }

            if (order.IsWaitingListUpgrade())
            {
                return "booking_upgrade_wl_log.tmpl";
            }

            return "booking_log.tmpl";
        }

        /// <summary>
        /// Only requests and cancellations of reservations have their own variant; every other kind
        /// of order gets the confirmation template.
        /// </summary>
        public static string GetCyvivanTemplate(this InternalOrder order)
        {
            if (order.IsReservationRequest())
            {
                return "reservation_request_cyvivan.tmpl";
            }

            if (order.IsReservationCancellation())
            {
                return "reservation_cancellation_cyvivan.tmpl";
            }

            return "reservation_confirmation_cyvivan.tmpl";
        }

        /// <summary>
        /// Returns false when the main detail has no booked submodules. If the course defines its
        /// submodules, each one must reach its SubModulePickMax for this attendant, counting across
        /// every booked entry with that SubModuleId. Otherwise each booked submodule is checked
        /// against its own pick maximum. For example, with a pick maximum of 2, the attendant must
        /// hold a seat in at least 2 of that submodule's order details.
        /// </summary>
        public static bool ContainsAllSubModules<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> mainOd,
            TAtt mainAtt, bool skipWaitingList = true)
            where TOd : OrderDetailBase<TOd, TAtt> where TAtt : Attendant
        {
            if (mainOd.SubModules2.IsNullOrEmpty())
            {
                return false;
            }

            if (mainOd.Course != null && !mainOd.Course.SubModules.IsNullOrEmpty())
            {
                return mainOd.Course.SubModules.All(sub => mainOd.GetBookedSubmoduleCourseCount(mainAtt, sub, skipWaitingList) >= sub.SubModulePickMax);
            }

            return !mainOd.SubModules2.IsNullOrEmpty() && mainOd.SubModules2.All(subOd =>
                subOd.GetBookedSubmoduleCourseCount(mainAtt, skipWaitingList) >= subOd.SubModulePickMax);
        }

        /// <summary>
        /// Flattens the course ids of all order details under all booked submodules, passing over
        /// submodules with no details. The sequence is lazy, so it reads SubModules2 as it is at
        /// enumeration time.
        /// </summary>
        public static IEnumerable<GlobalId> GetSubModuleCourseIds<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> mainOd)
            where TOd : OrderDetailBase<TOd, TAtt> where TAtt : Attendant
        {
            if (mainOd.SubModules2.IsNullOrEmpty())
            {
                return Enumerable.Empty<GlobalId>();
            }

            return mainOd.SubModules2.Where(m => !m.OrderDetails.IsNullOrEmpty())
                .SelectMany(m => m.OrderDetails)
                .Select(x => x.CourseId);
        }

        /// <summary>
        /// Sums the per-submodule counts over every booked entry whose SubModuleId matches subInfo,
        /// so the same submodule booked in several entries adds up.
        /// </summary>
        public static int GetBookedSubmoduleCourseCount<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> mainOd, TAtt mainAtt,
            ISubModule subInfo, bool skipWaitingList = true)
            where TOd : OrderDetailBase<TOd, TAtt> where TAtt : Attendant
        {
            return mainOd.SubModules2.Safe()
                .Where((m) => m.SubModuleId == subInfo.SubModuleId && !m.OrderDetails.IsNullOrEmpty())
                .Sum(m => m.GetBookedSubmoduleCourseCount(mainAtt, skipWaitingList));
        }

        /// <summary>
        /// Counts order details, not attendants. A detail counts once if any of its attendants has
        /// the main attendant's PersonId and a registration level that RequiresSeat for that
        /// detail, which can leave waiting-list entries out depending on skipWaitingList.
        /// </summary>
        public static int GetBookedSubmoduleCourseCount<TOd, TAtt>(this OdSubModule<TOd, TAtt> subModule, TAtt mainAtt,
            bool skipWaitingList = true) where TOd : OrderDetailBase<TOd, TAtt> where TAtt : Attendant
        {
            return subModule.OrderDetails.Safe().Count(subOd => subOd.Attendants.Any(subAtt => subAtt.PersonId == mainAtt.PersonId
                && subAtt.RegistrationLevel.RequiresSeat(subOd, skipWaitingList)));
        }

        /// <summary>
        /// Total over all booked submodules, using the default skipWaitingList of true.
        /// </summary>
        public static int GetTotalBookedSubmoduleCourseCount<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> od, 
            TAtt att)
            where TOd : OrderDetailBase<TOd, TAtt> where TAtt : Attendant
        {
            return od.SubModules2.Safe().Sum(subModule => subModule.GetBookedSubmoduleCourseCount(att));
        }

        /// <summary>
        /// True only when submodules are booked and either the detail is a CourseMix or the main
        /// course itself appears among the submodule course ids.
        /// </summary>
        public static bool SkipMainCourseRegistration<TOd, TAtt>(this OrderDetailBase<TOd, TAtt> mainOd)
            where TOd : OrderDetailBase<TOd, TAtt> where TAtt : Attendant
        {
            return mainOd.SubModules2.NotNullOrEmpty() &&
                (mainOd.Type == OrderDetailType.CourseMix || GetSubModuleCourseIds(mainOd).Any(y => mainOd.CourseId == y));
        }

        /// <summary>
        /// Rates the course for a single requested seat, using its own few-seats threshold.
        /// </summary>
        public static AvailabilityEnum ComputeAvailability(this IConfigurationManager configurationManager,
            CourseDetails course, bool isSoldOut)
        {
            return configurationManager.ComputeAvailability(course.CurAttend,
                course.MaxAttend, course.FewsSeatsLeftThreshold, 1, isSoldOut);
        }

        /// <summary>
        /// Sold out wins first: either the flag is set or the request does not fit. The few-seats
        /// check ignores reqQty. The threshold comes from the argument, then the export settings
        /// default, then 3. Example: 9 of 10 taken with reqQty 1 gives 10 &gt; 10, which is false;
        /// 9 + 3 &gt;= 10 then gives FewSeatsLeft. With 5 of 10 taken, 5 + 3 = 8 &lt; 10 gives
        /// EnoughSeatsAvailable.
        /// </summary>
        public static AvailabilityEnum ComputeAvailability(this IConfigurationManager configurationManager,
            int curAtt, int maxAtt, int? fewSeatsThreshold, int reqQty = 1, bool soldOut = false)
        {
            if (soldOut || curAtt + reqQty > maxAtt)
            {
                return AvailabilityEnum.SoldOut;
            }

            if (curAtt + fewSeatsThreshold.GetValueOrDefault(configurationManager.Settings.ExportOptions
                .DefaultFewSeatsLeftThreshold.GetValueOrDefault(3)) >= maxAtt)
            {
                return AvailabilityEnum.FewSeatsLeft;
            }

            return AvailabilityEnum.EnoughSeatsAvailable;
        }

        /// <summary>
        /// Carries two entities of one type, a field name, header and body templates, and a routing
        /// key.
        /// </summary>
        public class MergeFieldInfo<TEntity>
        {
            public TEntity MergeInto { get; set; }
            public TEntity MergeFrom { get; set; }
            public string FieldName { get; set; }
            public string HeaderTemplate { get; set; }
            public string BodyTemplate { get; set; }
            public string RoutingKey { get; set; }
        }

        /// <summary>
        /// Validates each attendant against the registrations already stored for the same person.
        /// Cancellations and reservation confirmations must point at known registrations; other
        /// orders must not clash with what exists. Errors and protocol entries are added to the
        /// order detail. Attendants may be switched to Skip, and the later implicit-upgrade step
        /// may switch them to Normal.
        /// </summary>
        public static void CheckExistingRegistrations<TRegistration>(this InternalOrderDetail internalOrderDetail, ILookup<string, TRegistration> registrationByPersonId,
                IDictionary<string, TRegistration> registrationsByInternalId, Func<TRegistration, InternalOrderDetail, RegistrationLevel> getCurrentRegistrationLevel,
                Func<TRegistration, InternalAttendant, InternalOrderDetail, bool> isUpgradeable, int accessCodeReservationLimit)
            where TRegistration : IHasId<int>
        {
            // Messages use the course number when the course is loaded, else the local part of
            // CourseId.
            var courseNumber = internalOrderDetail.Course?.CourseNumber ?? internalOrderDetail.CourseId.LocalId;

            foreach (var att in internalOrderDetail.Attendants)
            {
                // Keyed by the person's local id; a person with no registrations gets an empty
                // array rather than a missing key.
                var currentRegistrations = registrationByPersonId.Contains(att.PersonId.LocalId)
                    ? registrationByPersonId[att.PersonId.LocalId].ToArray()
                    : new TRegistration[] {};

                // Attendants already marked Skip, whether on entry or earlier in this loop, get no
                // checks at all.
                if (att.RegistrationLevel == RegistrationLevel.Skip)
                {
                    continue;
                }

                if (internalOrderDetail.IsReservationConfirmation() || internalOrderDetail.IsReservationCancellation() ||
                         internalOrderDetail.IsRegistrationCancellation())
                {
                    var belegIds = att.GetBelegIds().ToArray();

                    // Every registration id the attendant names must exist among the known
                    // registrations; no ids at all is also an error. The message names the Person
                    // when it is loaded and the PersonId otherwise.
                    if (belegIds.Length == 0 || belegIds.Any(id => !registrationsByInternalId.ContainsKey(id)))
                    {
                        if (att?.Person != null)
                        {
                            internalOrderDetail.AddValidationError(ValidationErrorCode.ReservationMissing,
                                internalOrderDetail.CourseId, att.PersonId, nameof(InternalOrderDetail.CourseId),
                                Booking.ReservationMissing.Fmt(internalOrderDetail.Course, att.Person));
                        }
                        else
                        {
                            internalOrderDetail.AddValidationError(ValidationErrorCode.ReservationMissing,
                                internalOrderDetail.CourseId, att.PersonId, nameof(InternalOrderDetail.CourseId),
                                Booking.ReservationMissing.Fmt(internalOrderDetail.Course, att.PersonId));
                        }
                    }

                    // A ChangePerson attendant must not already hold any registration for this
                    // course.
                    if (att.RegistrationLevel == RegistrationLevel.ChangePerson && currentRegistrations.Length > 0)
                    {
                        internalOrderDetail.AddValidationError(ValidationErrorCode.ChangePersonRegistrationAlreadyExistsError,
                            internalOrderDetail.CourseId, att.PersonId, nameof(InternalOrderDetail.CourseId),
                            Booking.ChangePersonRegistrationAlreadyExistsError.Fmt(courseNumber, att?.Person?.ToString() ?? att.PersonId.ToString()));
                    }
                }
                else if (currentRegistrations.IsNullOrEmpty())
                {
                    // With no existing registrations, only a waiting-list upgrade is an error,
                    // since it has nothing to upgrade; a plain booking passes.
                    if (internalOrderDetail.IsWaitingListUpgrade())
                    {
                        internalOrderDetail.AddValidationError(ValidationErrorCode.InvalidUpgradeBaseRecordNotFound,
                            internalOrderDetail.CourseId, att.PersonId, nameof(InternalOrderDetail.CourseId),
                            Booking.UpgradeBaseRegistrationNotFoundBody.Fmt(courseNumber, att.Person));
                    }
                }
                else
                {
                    if (currentRegistrations.Length > 0)
                    {
                        // The requested quantity must equal the number of stored registrations,
                        // except for access-code reservation requests. For example, quantity 2
                        // with 1 stored registration gives InconsistentReservationQty.
                        if (!internalOrderDetail.IsReservationRequestAccessCode() && currentRegistrations.Length != att.Quantity)
                        {
                            internalOrderDetail.AddValidationError(ValidationErrorCode.InconsistentReservationQty,
                                internalOrderDetail.CourseId, att.PersonId,
                                nameof(InternalOrderDetail.CourseId), Booking.InconsistentReservationQty.Fmt(att.Person, att.Quantity, currentRegistrations.Length));
                        }

                        if (internalOrderDetail.IsWaitingListUpgrade())
                        {
                            // If every stored registration is already Normal and the attendant
                            // asks for Normal, there is nothing to upgrade. The attendant becomes
                            // Skip with a warning, and continue bypasses the remaining checks.
                            if (att.RegistrationLevel == RegistrationLevel.Normal && currentRegistrations.All(x =>
                                getCurrentRegistrationLevel(x, internalOrderDetail) == RegistrationLevel.Normal))
                            {
                                internalOrderDetail.AddProtocol(Booking.UpgradeSkipExistingPersonHeader,
                                    Booking.UpgradeSkipExistingPersonBody.Fmt(courseNumber, att.Person),
                                    "warn.booking.waitingList.upgrade.skip");
                                att.RegistrationLevel = RegistrationLevel.Skip;
                                continue;
                            }
                            
                            // An upgrade needs every stored registration to be on the waiting
                            // list; any other level is reported as inconsistent.
                            if (currentRegistrations.Any(x => getCurrentRegistrationLevel(x, internalOrderDetail) != RegistrationLevel.WaitingList))
                            {
                                internalOrderDetail.AddValidationError(ValidationErrorCode.UpgradeInconsistentRegistrationLevel,
                                    internalOrderDetail.CourseId, att.PersonId,
                                    nameof(InternalOrderDetail.CourseId), Booking.UpgradeInconsistentRegistrationLevel.Fmt(courseNumber, att.Person));
                            }
                        }
                        else if (internalOrderDetail.IsReservationRequestAccessCode())
                        {
                            // Stored plus requested reservations must stay within the limit. With
                            // a limit of 3, 2 stored and a quantity of 2, the total is 4 > 3,
                            // which is an error.
                            if (currentRegistrations.Count() + att.Quantity > accessCodeReservationLimit)
                            {
                                internalOrderDetail.AddValidationError(ValidationErrorCode.ReservationLimitExceeded,
                                    internalOrderDetail.CourseId, att.PersonId, nameof(InternalOrderDetail.CourseId),
                                    Booking.CompanyReservationLimitExceededBody.Fmt(att.Person, courseNumber));
                            }
                        }
                        else
                        {
                            // A main module whose stored registrations are all Normal is a
                            // repeated series booking. The attendant is skipped, a ModuleRepeat
                            // detail is turned into a plain Module, and a warning is logged
                            // instead of an error.
                            if (internalOrderDetail.IsMainModule && currentRegistrations
                                .Select(reg => getCurrentRegistrationLevel(reg, internalOrderDetail)).All(x => 
                                    x == RegistrationLevel.Normal))
                            {
                                att.RegistrationLevel = RegistrationLevel.Skip;
                                if (internalOrderDetail.Type == OrderDetailType.ModuleRepeat)
                                {
                                    internalOrderDetail.Type = OrderDetailType.Module;
                                }
                                internalOrderDetail.AddProtocol(Booking.RepeatedCourseSeriesRegistrationHeader,
                                    Booking.RepeatedCourseSeriesRegistrationBody.Fmt(att.Person, courseNumber),
                                    "warn.booking.courseseries.repeated");
                                continue;
                            }

                            // Any stored registration that the caller's isUpgradeable rejects
                            // means the person is already signed up. The message depends on the
                            // stored levels: all waiting list, any Attended or Basic, or otherwise
                            // the general text.
                            if (currentRegistrations.Any(x => !isUpgradeable(x, att, internalOrderDetail)))
                            {
                                var levels = currentRegistrations.Select(reg => getCurrentRegistrationLevel(reg, internalOrderDetail)).ToList();

                                string body = null;

                                if (levels.All(x => x == RegistrationLevel.WaitingList))
                                {
                                    body = Booking.AlreadySignedUpBodyWl.Fmt(att.Person, courseNumber);
                                }
                                else if (levels.Any(x => x.IsIn(RegistrationLevel.Attended, RegistrationLevel.Basic)))
                                {
                                    body = Booking.AlreadySignedUpBodyOther.Fmt(att.Person, courseNumber);
                                }
                                else
                                {
                                    body = Booking.AlreadySignedUpBody.Fmt(att.Person, courseNumber);
                                }

                                internalOrderDetail.AddValidationError(ValidationErrorCode.AlreadySignedUp, internalOrderDetail.CourseId,
                                    att.PersonId, nameof(InternalOrderDetail.CourseId), body);
                            }
                        }
                    }
                }
            }

            // After the loop, a detail with no reservation mode may still be an implicit upgrade:
            // this happens when every stored registration, across all persons in the lookup, is a
            // Reservation.
            if (internalOrderDetail.GetReservationMode() == ReservationMode.None)
            {
                var regValues = registrationByPersonId.SelectMany(x => x).ToArray();
                // An empty lookup never triggers the upgrade.
                if (!regValues.IsNullOrEmpty() && regValues.All(b => 
                    getCurrentRegistrationLevel(b, internalOrderDetail) == RegistrationLevel.Reservation))
                {
                    // Every attendant must request Normal or WaitingList, so one attendant turned
                    // to Skip above blocks the upgrade for the whole detail.
                    if (internalOrderDetail.Attendants.Safe().All(x => x.RegistrationLevel.IsIn(
                        RegistrationLevel.Normal, RegistrationLevel.WaitingList)))
                    {
                        // Stores the mode on the detail, so the mode GetReservationMode reported
                        // becomes an explicit value.
                        internalOrderDetail.ReservationMode = ReservationMode.None;
                        foreach (var att in internalOrderDetail.Attendants)
                        {
                            if (registrationByPersonId.Contains(att.PersonId.LocalId))
                            {
                                // Attendants with stored reservations become Normal, even if they
                                // asked for WaitingList, and are linked to those registrations by
                                // their ids. Attendants without stored registrations keep their
                                // level.
                                att.RegistrationLevel = RegistrationLevel.Normal;
                                att.InternalRegistrations = registrationByPersonId[att.PersonId.LocalId]
                                    .Select(b => new InternalRegistration(){ InternalId = b.Id}).ToList();
                            }
                        }
                        
                        internalOrderDetail.AddProtocol(Booking.ImplicitUpgradeReservationHeader, Booking.ImplicitUpgradeReservationHeader.Fmt(courseNumber),
                            "info.booking.validation.reservation.upgrade.implicit");
                    }
                }
            }
        }
    }
}
