/*
 * Normalises one course record after loading and fills in every value it derives: its global id,
 * seat totals for variation groups, booking mode, the settings it inherits, bookability with its
 * reasons, availability, age limits, fee groups, dates, and the organizer id. Per-course values
 * win over values from customOptions, and those win over the global ConfigurationManager settings.
 * Not-bookable reasons are gathered in NotBookableReasons and, once the final Bookable state is
 * decided, moved into BookableExplanations sorted by priority. Sub-module courses go through the
 * same method recursively before the parent's bookability is adjusted from theirs. The custom
 * pre-processor runs first and the post-processor runs last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	public abstract partial class CourseRepositoryBase : ICourseRepository
	{
        public virtual void PostProcessCourseDetails(CourseDetails course, bool explainStatus, ScriptHelper.ICustomCourseProcessor customPreProcessor, ScriptHelper.ICustomCourseProcessor customPostProcessor, ICourseStatusProcessingOptions customOptions = null)
        {
            // An empty GlobalId is built from the numeric Id, and an incomplete one is rebuilt
            // from its own integer value, so everything after this line can rely on a globalized
            // id.
            if (course.GlobalId.IsEmpty())
            {
                course.GlobalId = State.GlobalizeCourseId(course.Id);
            }
            else if (!course.GlobalId.IsComplete())
            {
                course.GlobalId = State.GlobalizeCourseId((int)course.GlobalId);
            }
            // Runs after the id is fixed but before any seat, booking or availability logic, so
            // changes it makes to the raw fields feed into every derived value below.
            customPreProcessor?.ProcessCourse(course);

            if (!course.Variations.IsNullOrEmpty())
            {
                // Only groups that require at least one pick and have details are aggregated, and
                // a group with fewer details than PickMin keeps its existing seat counts.
                foreach (var vg in course.Variations.Where(vg => vg.PickMin > 0 && vg.Details != null))
                {
                    if (vg.Details.Count >= vg.PickMin)
                    {
                        if (vg.PickMin > 1)
                        {
                            if (vg.PickMin == vg.Details.Count)
                                vg.MaxAttend = vg.Details.Sum(v => v.MaxAttend) / (vg.PickMin ?? 1);
                            else
                                vg.MaxAttend = AlgHelpers.PickMaxSeatsGreedy(vg.Details.Select(x => x.MaxAttend).ToArray(), vg.PickMin ?? 1);
                        }
                        else
                            vg.MaxAttend = vg.Details.Select(x => x.MaxAttend).OrderByDescending(x => x).Sum();
                        // Attendance is summed and divided by PickMin with integer division, e.g.
                        // 5 + 4 attendees with PickMin 2 gives 4.
                        vg.CurAttend = vg.Details.Sum(x => x.CurAttend) / (vg.PickMin ?? 1);
                    }
                }
                // The course capacity is raised to the smallest group capacity when that is
                // larger, since the tightest group limits how many full bookings fit; with no
                // qualifying group, DefaultIfEmpty leaves MaxAttend as it was.
                course.MaxAttend = Math.Max(course.MaxAttend, course.Variations.Where(x => x.PickMin > 0 && x.Details != null).Select(vg => vg.MaxAttend).DefaultIfEmpty(course.MaxAttend).Min());
                // Attendance is raised to the highest group attendance, so the course never shows
                // fewer attendees than its fullest group.
                course.CurAttend = Math.Max(course.CurAttend, course.Variations.Where(x => x.PickMin > 0 && x.Details != null).Select(vg => vg.CurAttend).DefaultIfEmpty(course.CurAttend).Max());
            }

            if (explainStatus && !course.Visible)
            {
                if (course.NotVisibleReasons == null)
                    course.NotVisibleReasons = new ListOfReasons();
                if (course.NotVisibleReasons.Reasons == null)
                    course.NotVisibleReasons.Reasons = new List<Reason>();

                // A generic hidden reason is added only when no more specific reason is already
                // present.
                if (course.NotVisibleReasons.Reasons.Count == 0)
                    course.NotVisibleReasons.Reasons.AddError("CourseHidden", Localization.CourseNotVisibleReasons.CourseHidden, 1);
            }

            if (course.ArticleType == OrderDetailType.Unknown)
                course.ArticleType = OrderDetailType.Course;
            // The ExternalOrder flag overrides any booking mode already set; otherwise a mode is
            // derived from OrderType, or the CYVIVAN mode is used when OrderType is empty.
            if (course.ArticleType.HasFlag(OrderDetailType.ExternalOrder))
            {
                course.BookingMode = RegistrationMode.Extern;
            }
            else if (course.BookingMode == RegistrationMode.None)
            {
                if (!course.OrderType.IsNullOrEmpty())
                    course.BookingMode = course.OrderType.ToRegistrationMode();
                else
                    course.BookingMode = RegistrationMode.CYVIVAN;
            }

            // Course value first, then custom options, then global settings; the same chain is
            // used for DisableWaitingList on the next line.
            course.IgnoreRegistrationDeadline = course.IgnoreRegistrationDeadline ?? customOptions?.IgnoreRegistrationDeadlines ?? ConfigurationManager.Settings.BookingOptions.IgnoreRegistrationDeadlines;

            course.DisableWaitingList = course.DisableWaitingList ?? customOptions?.DisableWaitingList ?? ConfigurationManager.Settings.BookingOptions.DisableWaitingList;
            if (!course.BookableAfterDeadline.HasValue)
            {
                var stateAfterDeadline = customOptions?.DefaultStateAfterRegistrationDeadline ?? ConfigurationManager.Settings.ExportOptions.DefaultStateAfterRegistrationDeadline;
                var defaultState = customOptions?.DefaultBookingState ?? ConfigurationManager.Settings.ExportOptions.DefaultBookingState;
                // A NotSpecified state falls through to the next source, ending at
                // ExternalPartner, so after this block BookableAfterDeadline always has a value
                // and the .Value read further down can rely on it.
                course.BookableAfterDeadline = stateAfterDeadline != BookableEnum.NotSpecified ? stateAfterDeadline : defaultState != BookableEnum.NotSpecified ? defaultState : BookableEnum.ExternalPartner;
            }
            // The setting is phrased negatively, so it is inverted here to get whether
            // waiting-list entries occupy seats.
            var waitingListBlocksSeats = !(customOptions?.WaitingListDoesNotBlockFreeSeats ?? ConfigurationManager.Settings.BookingOptions.WaitingListDoesNotBlockFreeSeats);
            // Sold-out is computed once, from the seat counts after the variation aggregation
            // above, and is reused for the bookability decision and for availability.
            var soldOut = course.IsSoldOut(waitingListBlocksSeats, GetMinQty(course, false));

            if (course.NotBookableReasons == null)
                course.NotBookableReasons = new ListOfReasons();
            if (course.NotBookableReasons.Reasons == null)
                course.NotBookableReasons.Reasons = new List<Reason>();
            
            // A cancelled course adds its reason but still runs through the other checks, so
            // several reasons can be collected together.
            if (course.Cancelled)
            {
                int? errorCode;
                errorCode = ConfigurationManager.Settings.BookingOptions.ErrorPriorityCouseCancelled;
                course.NotBookableReasons.Reasons.AddError("CourseCancelled", Localization.CourseNotBookableReasons.CourseCancelled, errorCode.GetValueOrDefault(99));
            }
            if (course.HasFinished())
            {
                int? errorCode;
                errorCode = ConfigurationManager.Settings.BookingOptions.ErrorPriorityCourseCompleted;
                course.NotBookableReasons.Reasons.AddError("CourseCompleted", Localization.CourseNotBookableReasons.CourseCompleted, errorCode.GetValueOrDefault(2));
            }
            else
            {
                // A capacity of zero makes the course not bookable right away, besides adding the
                // reason.
                if (course.MaxAttend == 0)
                {
                    course.Bookable = BookableEnum.NotBookable;
                    int? errorCode;
                    errorCode = ConfigurationManager.Settings.BookingOptions.ErrorPriorityNoParticipantsAllowed;
                    course.NotBookableReasons.Reasons.AddError("NoParticipantsAllowed", Localization.CourseNotBookableReasons.NoParticipantsAllowed, errorCode.GetValueOrDefault(98));
                }


                // The start-of-registration and deadline checks are skipped only when deadlines
                // are explicitly ignored; a null value counts as not ignored.
                if (!course.IgnoreRegistrationDeadline.GetValueOrDefault(false))
                {
                    bool registrationNotBegun = course.HasRegistrationNotBegun();
                    if (registrationNotBegun)
                    {
                        int? errorCode = ConfigurationManager.Settings.BookingOptions.ErrorPriorityRegistrationNotBegun;
                        course.NotBookableReasons.Reasons.AddError("RegistrationNotBegun", Localization.CourseNotBookableReasons.RegistrationNotOpenYet, errorCode.GetValueOrDefault(5));
                    }

                    bool deadlineExpired = course.HasRegistrationDeadlineExpired();
                    if (deadlineExpired)
                    {
                        int? errorCode = ConfigurationManager.Settings.BookingOptions.ErrorPriorityRegistrationDeadlineExpired;
                        course.NotBookableReasons.Reasons.AddError("RegistrationDeadlineExpired", Localization.CourseNotBookableReasons.DeadlineExpired, errorCode.GetValueOrDefault(6));
                    }
                }

                if (soldOut && course.DisableWaitingList.GetValueOrDefault(false))
                {
                    // The priority is 10 or 1 depending on the setting, not a configured value
                    // with a fallback.
                    int? errorCode = ConfigurationManager.Settings.BookingOptions.WaitingListOverBookingPeriodExpiredError ? 10 : 1;
                    course.NotBookableReasons.Reasons.AddError("SoldOutNoWaitingList", Localization.CourseNotBookableReasons.SoldOutNoWaitingList, errorCode);
                }
                // Started courses are locked only while they are running and either have no real
                // BookableTo date or deadlines are ignored.
                if (
                    (course.LockStartedCourses ?? ConfigurationManager.Settings.BookingOptions.LockStartedCourses)
                    && course.HasStarted()
                    && !course.HasFinished()
                    && (!course.BookableTo.HasRealValue() || course.IgnoreRegistrationDeadline.Value)
                )
                {
                    int? errorCode = ConfigurationManager.Settings.BookingOptions.ErrorPriorityDisabledAfter1stDate;
                    course.NotBookableReasons.Reasons.AddError("DisabledAfter1stDate", Localization.CourseNotBookableReasons.CourseAlreadyStarted, errorCode.GetValueOrDefault(4));
                }
            }

            // Online bookability is read before Bookable may be changed below, and the later
            // branches compare against this earlier value.
            bool isBookableOnline = course.IsBookableOnline();
            bool isBookable = course.Bookable.IsBookableGenerally();
            // The online reason is added only as a last resort, when no other reason exists and
            // the course has not finished.
            if (!isBookableOnline && !course.HasFinished() && course.NotBookableReasons.Reasons.IsNullOrEmpty())
            {
                int? errorCode;
                errorCode = ConfigurationManager.Settings.BookingOptions.ErrorPriorityNotBookableOnline;
                course.NotBookableReasons.Reasons.AddError("NotBookableOnline", Localization.CourseNotBookableReasons.BookingDisabled, errorCode.GetValueOrDefault(1));
            }

            // Exactly one reason means a milder fallback state; any combination of reasons makes
            // the course not bookable.
            if (course.NotBookableReasons.Reasons.Count > 0)
            {
                if (course.NotBookableReasons.Reasons.Count == 1 && course.NotBookableReasons.Reasons[0].ErrorCode == "NotBookableOnline")
                {
                    // A lone online reason switches to the default booking state, or
                    // ExternalPartner when that is unspecified.
                    if (!course.Bookable.IsBookableGenerally() || isBookableOnline)
                    {
                        var def = customOptions?.DefaultBookingState ?? ConfigurationManager.Settings.ExportOptions.DefaultBookingState;
                        course.Bookable = def != BookableEnum.NotSpecified ? def : BookableEnum.ExternalPartner;
                    }
                }
                else if (course.NotBookableReasons.Reasons.Count == 1 && course.NotBookableReasons.Reasons[0].ErrorCode == "RegistrationDeadlineExpired")
                {
                    // A lone expired deadline applies the state chosen for after the deadline,
                    // e.g. still bookable through a partner.
                    if (!isBookable || isBookableOnline)
                    {
                        course.Bookable = course.BookableAfterDeadline.Value;
                    }
                }
                else
                {
                    course.Bookable = BookableEnum.NotBookable;
                }

                isBookable = course.Bookable.IsBookableGenerally();
            }
            else
            {
                // Without reasons an unspecified state becomes Bookable, and a sold-out online
                // course turns into a waiting list.
                if (course.Bookable == BookableEnum.NotSpecified)
                    course.Bookable = BookableEnum.Bookable;
                if (course.IsBookableOnline() && soldOut)
                {
                    // Started, sold-out courses can have their waiting list closed by the option,
                    // which makes them not bookable with its own reason.
                    if (course.HasStarted() && (customOptions?.DisableWaitingListForStartedCourses ?? ConfigurationManager.Settings.BookingOptions.DisableWaitingListForStartedCourses))
                    {
                        course.Bookable = BookableEnum.NotBookable;
                        course.NotBookableReasons.Reasons.RemoveAll(x => x.ErrorCode == "CourseAlreadyStarted");
                        course.NotBookableReasons.Reasons.AddError("NotWaitingListForStartedCourses", Localization.CourseNotBookableReasons.NotWaitingListForStartedCourses, 1);
                    }
                    else if (course.Bookable == BookableEnum.Bookable)
                        course.Bookable = BookableEnum.WaitingList;

                }
            }

            // Added after the Bookable state is decided, so a running course that is still
            // bookable gets this reason only as a priority-0 note and it does not count towards
            // the reason checks above.
            if (course.HasStarted() && !course.HasFinished())
            {
                course.NotBookableReasons.Reasons.AddError("CourseAlreadyStarted", Localization.CourseNotBookableReasons.CourseAlreadyStarted, 0);
            }

            if (course.Bookable == BookableEnum.NotRequired)
                course.BookingAvailability = AvailabilityEnum.EnoughSeatsAvailable;
            else if (!course.Variations.IsNullOrEmpty())
            {
                // Availability uses the minimum quantity from GetMinQty with true, while the
                // sold-out check above used false.
                var minQty = GetMinQty(course, true);
                var availAll = course.Variations.Safe().Where(vg => !vg.Details.IsNullOrEmpty()).Select(
                    variationGroup =>
                    {
                        foreach (var x in variationGroup.Details)
                        {
                            if (x.Availability == AvailabilityEnum.None)
                            {
                                // Only details with no availability yet are computed, so values
                                // already set on a detail are kept.
                                var soldOuTest = course.IsSoldOut(waitingListBlocksSeats, minQty, x.CurAttend, x.MaxAttend);
                                x.Availability = ConfigurationManager.ComputeAvailability(x.CurAttend, x.MaxAttend, course.FewsSeatsLeftThreshold, minQty, soldOuTest);
                            }
                        }

                        int availableCount = variationGroup.Details.Select(x => x.Availability).Count(av => av.IsIn(AvailabilityEnum.EnoughSeatsAvailable));
                        int fewCount = variationGroup.Details.Select(x => x.Availability).Count(av => av.IsIn(AvailabilityEnum.FewSeatsLeft));
                        if (variationGroup.PickMin > 0)
                        {
                            // Example: PickMin 2 with details Enough, Few and SoldOut gives 1 + 1
                            // = 2, which is not below 2, and one few-seats detail makes the group
                            // FewSeatsLeft.
                            if (availableCount + fewCount < variationGroup.PickMin)
                                return AvailabilityEnum.SoldOut;
                            else if (fewCount > 0)
                                return AvailabilityEnum.FewSeatsLeft;
                            else
                                return AvailabilityEnum.EnoughSeatsAvailable;
                        }
                        else
                            return AvailabilityEnum.None;
                    }).Where(av => av != AvailabilityEnum.None).ToArray();
                // Any sold-out group makes the course sold out; otherwise the highest enum value
                // among the groups is used, and None when no group has PickMin above zero.
                course.BookingAvailability = availAll.Any(av => av.IsIn(AvailabilityEnum.SoldOut)) ? AvailabilityEnum.SoldOut : availAll.Length > 0 ? availAll.Max() : AvailabilityEnum.None;
            }
            else
            {
                course.BookingAvailability = ConfigurationManager.ComputeAvailability(course, soldOut);
            }

            // Reasons are moved into BookableExplanations with the highest priority first, and
            // NotBookableReasons is cleared afterwards, so code from here on must use
            // BookableExplanations.
            course.BookableExplanations = course.NotBookableReasons.Reasons.OrderByDescending(x => x.Priority).ToList();
            if (!explainStatus)
                course.BookableExplanations.ExecAll(x => x.Message = null);
            course.NotBookableReasons = null;
            if (course.SubModules.NotNullOrEmpty())
            {
                foreach (var module in course.SubModules)
                {
                    foreach (var od in module.Courses.Safe())
                    {
                        // Each sub-course is processed fully with the same processors and options
                        // before the parent reads its Bookable and availability values.
                        PostProcessCourseDetails(od, explainStatus, customPreProcessor, customPostProcessor, customOptions);
                    }
                }
                if (!course.ArticleType.HasFlag(OrderDetailType.CourseSet))
                    course.ArticleType = course.SubModules.SelectMany(subOd => subOd.Courses.Safe()).Select(x => x.ArticleType).FirstOrDefault(t => t.HasFlag(OrderDetailType.CourseSet));
                if (course.ArticleType != OrderDetailType.CombinedOrder || course.Bookable.IsBookableOnline())
                {
                    // Any module with fewer online-bookable courses than it requires makes the
                    // whole set unavailable.
                    if (course.SubModules.Any(module =>
                    module.Courses.Safe().Count(c => c.IsBookableOnline()) < module.SubModulePickMin))
                    {
                        int? errorCode = ConfigurationManager.Settings.BookingOptions.ErrorPrioritySubmodulesNotAvailable;
                        // Added after the sort above, so this explanation is appended at the end
                        // regardless of its priority.
                        course.BookableExplanations.AddError("SubmodulesNotAvailable", Localization.CourseNotBookableReasons.SubmodulesNotAvailable, errorCode.GetValueOrDefault(99));
                        // If all sub-courses share one Bookable state the parent takes it; mixed
                        // states make the parent not bookable.
                        var bookableList = course.SubModules.SelectMany(x => x.Courses.Safe()).Select(x => x.Bookable).Distinct().ToArray();
                        if (bookableList.Length == 1)
                            course.Bookable = bookableList[0];
                        else
                            course.Bookable = BookableEnum.NotBookable;
                    }
                    else if (course.SubModules.Any(module => module.Courses.Safe().Where(c => c.IsBookableOnline()).All(c => c.Bookable == BookableEnum.WaitingList)))
                    {
                        course.Bookable = BookableEnum.WaitingList;
                        course.BookingAvailability = AvailabilityEnum.SoldOut;
                    }
                    else if (course.BookingAvailability == AvailabilityEnum.EnoughSeatsAvailable)
                    {
                        // Downgrades to few seats when every online-bookable course in some module
                        // has few seats left.
                        if (course.SubModules.Any(x => x.Courses.Safe().Where(c => c.IsBookableOnline()).All(c => c.BookingAvailability == AvailabilityEnum.FewSeatsLeft)))
                        {
                            course.BookingAvailability = AvailabilityEnum.FewSeatsLeft;
                        }
                    }
                }
                else if (course.ArticleType == OrderDetailType.CombinedOrder && !course.Bookable.IsBookableOnline())
                {
                    // A combined order that cannot be booked online passes its own Bookable state
                    // down to every sub-course.
                    course.SubModules
                        .Where(m => m.Courses.NotNullOrEmpty() && !course.Bookable.IsBookableOnline())
                        .ExecAll(mod => mod.Courses.ExecAll(c => c.Bookable = course.Bookable));
                }
            }
            if (course.BookingMode.IsIn(RegistrationMode.VHSsOnlyFamiliesEvent, RegistrationMode.CYVIVANOnlyCyviVan2OnlyFamiliesEvent))
            {
                // For the two families-event modes, a missing age limit defaults to an age
                // restriction of 18 years.
                if (course.MaxAge <= 0)
                {
                    course.HasAgeRestriction = true;
                    course.MaxAge = 18;
                    course.UnitOfAge = UnitOfAge.Years;
                }
            }
            if (course.BookingMode == RegistrationMode.VHSsOnlyFamiliesEvent)
            {
                if (course.AlternateFeeGroups == null)
                    course.AlternateFeeGroups = new List<AlternateFeeGroup>();
                // A zero-fee group tied to having children is added only when no group for one or
                // many children exists yet, so repeated runs do not add it twice.
                if (!course.AlternateFeeGroups.Any(fg => fg.Condition.IsIn(FeeCondition.WhenHasChildren, FeeCondition.WhenHasManyChildren)))
                {
                    var fee = course.Fees?.FirstOrDefault();
                    course.AlternateFeeGroups.Add(new AlternateFeeGroup { Id = "-2", Name = "Gebühren für weitere Kinder", Condition = FeeCondition.WhenHasChildren, RegularFee = 0, Fees = new List<AlternateCourseFee> { new AlternateCourseFee() { Id = "-1", Description = "Keine zusätzliche Gebühr für Kinder", ExtraNote = "keine Gebühren", RegularFee = 0, RegularFeeTotal = 0 } } });
                }
            }
            // Negative maximum quantities are clamped to zero.
            if (course.MaxQuantity < 0)
                course.MaxQuantity = 0;
            if (course.AlternateFeeGroups.NotNullOrEmpty())
            {
                foreach (var alternateFeeGroup in course.AlternateFeeGroups)
                {
                    // Totals are computed after the fee group above may have been added, so the
                    // new group gets its totals too.
                    alternateFeeGroup.ComputeTotal();
                }
            }

            // A course with start and end but no date list gets one date covering that span,
            // tagged with TAG_EXPORT_DUMMY_DATE, unless the export options suppress this.
            if (!ConfigurationManager.Settings.ExportOptions.SuppressFillInCourseDate && course.Dates.IsNullOrEmpty() && course.StartDate.HasRealValue() && course.EndDate.HasRealValue())
            {
                course.Dates = new List<CourseDate> { new CourseDate { StartDate = course.StartDate, EndDate = course.EndDate } };
                if (course.DateCount <= 0)
                    course.DateCount = 1;
                if (course.Tags == null)
                    course.Tags = new List<string> { TAG_EXPORT_DUMMY_DATE };
                else
                    course.Tags.Add(TAG_EXPORT_DUMMY_DATE);
            }

            if (course.Dates.NotNullOrEmpty())
            {
                foreach (var date in course.Dates)
                {
                    if (date.StartDate.HasValue)
                    {
                        // .NET numbers Sunday as 0, so it is mapped to 7, giving Monday 1 through
                        // Sunday 7.
                        date.DayOfWeek = date.StartDate.Value.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)date.StartDate.Value.DayOfWeek;
                        date.StartTime = date.StartDate.NormalizeTimeOfDay();
                    }
                    if (date.EndDate.HasValue)
                    {
                        date.EndTime = date.EndDate.NormalizeTimeOfDay();
                    }
                }

            }
            if (course.ContentType.IsNullOrEmpty())
                course.ContentType = "text/plain";
            // The organizer id gets the upper-cased type code only when both an id and a non-blank
            // type code are present.
            if (!GlobalIdExtensions.IsEmpty(course.OrganizerId) && !StringHelper.IsNullOrEmptyAfterTrim(course.OrganizerTypeCode))
            {
                course.OrganizerId = GlobalIdExtensions.AssertType(course.OrganizerId, course.OrganizerTypeCode.ToUpper());
            }
            // Runs last, after all derived values and sub-courses are final.
            customPostProcessor?.ProcessCourse(course);
        }
    }
}
