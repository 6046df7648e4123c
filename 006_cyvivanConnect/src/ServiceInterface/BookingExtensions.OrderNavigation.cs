using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    ///     Extension methods for <see cref="Booking" />.
    /// <para />Assume that everything else is type <see cref="InternalOrder" />.
    /// </summary>
    public static partial class BookingExtensions
    {
        /// <summary>
        ///     Returns all conveniors in all orderdetails.
        ///     <para>It has to be <see cref="IEnumerable{T}" /> due to Linq-To-Objects. Do not break it!</para>
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns> System.Collections.Generic.IEnumerable&lt;GlobalId&gt;.</returns>
        public static IEnumerable<GlobalId> GetDistinctAttendantIds(this InternalOrder order)
        {
            // A detail with no attendants is skipped, and each person counts once even when booked
            // into several details.
            return order == null || order.OrderDetails.IsNullOrEmpty()
                ? Enumerable.Empty<GlobalId>()
                : order.OrderDetails
                    .Where(od => od.Attendants.NotNullOrEmpty())
                    .SelectMany(x => x.Attendants)
                    .Select(att => att.PersonId)
                    .Distinct();
        }

        /// <summary> Returns the attendants in all the order-details. </summary>
        /// <param name="orders"> The order's to get attendees from </param>
        /// <returns> Returns an <see cref="IEnumerable{InternalAttendant}" /> of all attendants related to <paramref name="orders" />. </returns>
        public static IEnumerable<InternalAttendant> GetAttendants(this IEnumerable<InternalOrder> orders)
        {
            if (orders.IsNullOrEmpty())
            {
                yield break;
            }

            foreach (var order in orders)
            {
                foreach (var att in order.GetAttendants())
                {
                    yield return att;
                }
            }
        }

        /// <summary>
        ///     Returns the attendants in all the order-details.
        ///     <br />
        ///     Excludes <see cref="InternalAttendant" />'s from <see cref="OdSubDetails" />.
        /// </summary>
        /// <param name="order"> The orderto get attendees from </param>
        /// <returns> Returns an <see cref="IEnumerable{InternalAttendant}" /> of all attendants related to <paramref name="order" />. </returns>
        public static IEnumerable<InternalAttendant> GetAttendants(this InternalOrder order)
        {
            if (order == null || order.OrderDetails.IsNullOrEmpty())
            {
                yield break;
            }

            // Only top-level details are read; attendants inside sub-modules are not included.
            var orderDetails = order.OrderDetails.Where(x => !x.Attendants.IsNullOrEmpty());
            foreach (var odAtts in orderDetails)
            {
                foreach (var att in odAtts.Attendants)
                {
                    yield return att;
                }
            }
        }

        /// <summary>
        ///     Take a single attendant from <see cref="InternalOrderDetail.Attendants" /> and returns the <see cref="GlobalId.PersonId" />..
        /// </summary>
        /// <param name="od"> The orderdetail to get attendant from </param>
        /// <returns> Returns the <see cref="GlobalId.PersonId" /> set in the <see cref="InternalAttendant" />. </returns>
        public static IEnumerable<GlobalId> GetDistinctAttendantIds(this InternalOrderDetail od)
        {
            return od != null && od.Attendants.NotNullOrEmpty()
                ? od.Attendants
                    .Select(att => att.PersonId)
                    .Distinct()
                : Enumerable.Empty<GlobalId>();
        }

        /// <summary>
        ///     Only for Parent-Child-Courses: takes a single attendant from <see cref="InternalOrderDetail.Attendants" /> and returns
        ///     only the (maybe multiple) adults.
        /// </summary>
        /// <param name="od"> The order-detail to get attendant from </param>
        /// <returns> Returns the (maybe multiple) adults (not marked as ech) set in the <see cref="InternalAttendant" />. </returns>
        public static IEnumerable<InternalAttendant> GetParentAtts(this InternalOrderDetail od)
        {
            // Any other registration mode throws instead of returning an empty result.
            if (od.RegistrationMode != RegistrationMode.ParentChild)
            {
                throw new InvalidOperationException("Only allowed for parent child courses");
            }

            // No null checks are made here, so Attendants and Course must be set on a parent-child
            // detail.
            return od.Attendants.Where(att => !od.Course.IsChild(att));
        }

        /// <summary>
        ///     Only for Parent-Child-Courses: takes the current user (from Order.PersonId) if exists in
        ///     <see cref="InternalOrderDetail.Attendants" />; if not, takes the first adult; if no adult exists the
        ///     result is <c>null</c> and false is returned.
        /// </summary>
        /// <param name="odInfo"> The order detail information. </param>
        /// <param name="att"> The attendant. </param>
        /// <returns> returns false if the result is <c>null</c>; in this case there is no adult in <see cref="InternalOrderDetail.Attendants" />. </returns>
        public static bool TryGetUserOrParentAttendee(this InternalOrderDetailInfo odInfo, out InternalAttendant att)
        {
            odInfo.ThrowIfNull(nameof(odInfo));
            odInfo.OrderDetail.ThrowIfNull(nameof(odInfo.OrderDetail));

            att = null;
            var od = odInfo.OrderDetail;

            if (od.RegistrationMode != RegistrationMode.ParentChild)
            {
                throw new InvalidOperationException("Only allowed for parent child courses");
            }

            if (od.Attendants.IsNullOrEmpty())
            {
                return false;
            }

            // The booking user is looked for only when the order carries a user account id;
            // otherwise the first adult is taken directly.
            if (!odInfo.Order.UserAccountId.IsEmpty())
            {
                att = od.Attendants.FirstOrDefault(x => x.PersonId == odInfo.Order.UserAccountId);
            }

            if (att == null)
            {
                // Fallback when the user is not among the attendees or is a child: the first
                // attendant the course does not count as a child.
                att = od.GetParentAtts().FirstOrDefault();
            }

            return att != null;
        }

        /// <summary>
        ///     Takes the current user (from Order.PersonId) if exists in
        ///     <see cref="InternalOrderDetail.Attendants" />; if not, takes the first attendee; if no attendee exists the
        ///     result is <c>null</c> and false is returned.
        /// </summary>
        /// <param name="odInfo"> The order detail information. </param>
        /// <param name="att"> The attendant. </param>
        /// <returns> returns false if the result is <c>null</c>; in this case there is no attendee in <see cref="InternalOrderDetail.Attendants" />. </returns>
        public static bool TryGetUserAttendeeOrFirst(this InternalOrderDetailInfo odInfo, out InternalAttendant att)
        {
            odInfo.ThrowIfNull(nameof(odInfo));
            odInfo.OrderDetail.ThrowIfNull(nameof(odInfo.OrderDetail));

            att = null;
            var od = odInfo.OrderDetail;

            if (od.Attendants.IsNullOrEmpty())
            {
                return false;
            }

            // The booking user takes priority; otherwise the first attendant in list order is
            // taken, adult or child.
            if (!odInfo.Order.UserAccountId.IsEmpty())
            {
                att = od.Attendants.FirstOrDefault(x => x.PersonId == odInfo.Order.UserAccountId);
            }

            if (att == null)
            {
                att = od.Attendants.FirstOrDefault();
            }

            return att != null;
        }

        /// <summary>
        ///     Only for Parent-Child-Courses: takes a single attendant from <see cref="InternalOrderDetail.Attendants" /> and returns
        ///     only the (maybe multiple) children.
        /// </summary>
        /// <param name="od"> The order-detail to get attendant from </param>
        /// <returns> Returns the (maybe multiple) children (not marked as ech) set in the <see cref="InternalAttendant" />. </returns>
        public static IEnumerable<InternalAttendant> GetChildAtts(this InternalOrderDetail od)
        {
            return od.Attendants.Where(att => od.Course.IsChild(att));
        }

        /// <summary>
        ///     Sees if a order takes part of a company order. That means it's not going to bill in the name of a company. If the
        ///     company does not participate in the event, the order is theirs na the company only has to pay.
        /// </summary>
        /// <param name="order"> The order to examine for a company order </param>
        /// <param name="companyPerson"> If the result is <c>true</c> the company <see cref="Person" /> is returned. </param>
        /// <returns> Returns <c>true</c> if the UserAccount- or the Billing-Person of <paramref name="order" /> is a company; <c>false</c> otherwise. </returns>
        public static bool IsCompanyOrder(this InternalOrder order, out Person companyPerson)
        {
            // The user-account person is checked before the billing person, so when both are
            // companies the user account's company is returned.
            companyPerson = new[]
                {
                    order.UserAccountPerson,
                    order.BillingRecipientPerson
                }
                .Where(p => p.IsCompany())
                .FirstOrDefault();

            return companyPerson != null;
        }

        /// <summary> Returns the order-details of the requested type. </summary>
        /// <param name="order"> The order to get order-details from </param>
        /// <param name="requestedType"> Flag of type <see cref="OrderDetailType" /> </param>
        /// <returns> Returns an <see cref="IEnumerable{OrderDetail}" /> of <see cref="OrderDetail" />s from type <paramref name="requestedType" />. </returns>
        public static IEnumerable<InternalOrderDetail> GetOrderDetailsOfType(
            this InternalOrder order,
            OrderDetailType requestedType)
        {
            return order != null && order.OrderDetails.NotNullOrEmpty()
                ? order.OrderDetails.Where(od => od.Type.HasFlag(requestedType))
                : Enumerable.Empty<InternalOrderDetail>();
        }

        /// <summary>
        ///     Checks whether an order has any order-detail of a specific type.
        /// </summary>
        /// <param name="order"> The order to examine </param>
        /// <param name="requestedType"> TYpe of order-detail. </param>
        /// <returns> Returns <c>true</c> if the order has at least one order-detail of type <paramref name="requestedType" />. </returns>
        public static bool HasOrderDetailOfType(this InternalOrder order, OrderDetailType requestedType)
        {
            return order != null
                   && order.OrderDetails.NotNullOrEmpty()
                   && order.OrderDetails.Any(od => od.Type.HasFlag(requestedType));
        }

        /// <summary>
        ///     Checks whether any course of the order-details of the specified <paramref name="order" /> has
        ///     <see cref="ValidationOptions">validation options</see>.
        /// </summary>
        /// <param name="order"> The order to examine </param>
        /// <returns> Returns <c>true</c> if the order has at least one course with <see cref="ValidationOptions">validation options</see>; otherwise <c>false</c>. </returns>
        public static bool HasCourseValidationOptions(this InternalOrder order)
        {
            if (order == null || !order.OrderDetails.NotNullOrEmpty())
            {
                return false;
            }

            // Null order-details and courses without options are skipped; the check is true as
            // soon as one course has any option.
            return order.OrderDetails
                .Where(c => c != null)
                .Any(od => od.Course?.CourseValidationOptions.NotNullOrEmpty() == true);
        }

        /// <summary>
        ///     Gets all <see cref="ValidationOptions">validation options</see> of all courses of all order-details of the
        ///     specified <paramref name="order" />.
        /// </summary>
        /// <param name="order"> The order to examine </param>
        /// <returns> Returns a <see cref="List{ValidationOptions}" /> if the order has at least one course with a <see cref="ValidationOptions">validation options</see>; otherwise and empty list. </returns>
        public static List<ValidationOptions> GetAllCourseValidationOptions(this InternalOrder order)
        {
            // Distinct collapses options repeated across courses; each detail's Course goes
            // through GetValidationOptions, so a course with no options adds nothing.
            return order != null && order.OrderDetails.NotNullOrEmpty()
                ? order.OrderDetails
                    .SelectMany(v => v.Course.GetValidationOptions())
                    .Distinct()
                    .ToList()
                : new List<ValidationOptions>();
        }

        /// <summary>
        ///     Gets the <see cref="ValidationOptions">validation options</see> of <paramref name="course" />.
        /// </summary>
        /// <param name="course"> The course to examine </param>
        /// <returns> Returns the <see cref="List{ValidationOptions}" /> of the course if set; otherwise and empty list. </returns>
        public static List<ValidationOptions> GetValidationOptions(this CourseDetails course)
        {
            // Returns the course's own list rather than a copy when one is set, so changing the
            // result changes the course.
            return course is { CourseValidationOptions: { } }
                ? course.CourseValidationOptions
                : new List<ValidationOptions>();
        }

        /// <summary>
        ///     Returns an <see cref="IEnumerable{OrderDetail}" /> of not-null <see cref="OrderDetail" />'s for both types
        ///     <see cref="OrderDetailType.Course" /> and <see cref="OrderDetailType.SubCourse" />.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns>System.Collections.Generic.IEnumerable&lt;OrderDetail&gt;.</returns>
        public static IEnumerable<InternalOrderDetailInfo> GetOrderDetailInfos(this InternalOrder order)
        {
            if (order == null || order.OrderDetails.IsNullOrEmpty())
            {
                yield break;
            }

            foreach (var od in order.OrderDetails)
            {
                // The main order-detail is always yielded before its sub-module details, so
                // callers see each parent first.
                yield return new InternalOrderDetailInfo(order, od, false);

                if (od.SubModules2.IsNullOrEmpty())
                {
                    continue;
                }

                // Sub-modules whose OrderDetails is null are skipped; the others each give one
                // info for every sub-detail.
                foreach (var subModule in od.SubModules2.Where(x => x.OrderDetails != null))
                {
                    foreach (var subOd in subModule.OrderDetails)
                    {
                        // Enumerating this method writes MainModule and SubModuleId back onto the
                        // sub-details, so each pass over the result sets these links again.
                        subOd.MainModule = od;
                        subOd.SubModuleId = subModule.Id;
                        // The true flag marks the info as coming from a sub-module rather than
                        // from a top-level detail.
                        yield return new InternalOrderDetailInfo(order, subOd, true);
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the sub order details.
        /// </summary>
        /// <param name="od">The od.</param>
        /// <returns>IEnumerable&lt;InternalOrderDetail&gt;.</returns>
        public static IEnumerable<InternalOrderDetail> GetSubOrderDetails(this InternalOrderDetail od)
        {
            if (od == null || od.SubModules2.IsNullOrEmpty())
            {
                yield break;
            }

            foreach (var subOd in od.SubModules2.Where(x => x.OrderDetails != null)
                         .SelectMany(subModule => subModule.OrderDetails))
            {
                yield return subOd;
            }
        }

        /// <summary> Returns the order-detail infos of all given orders. </summary>
        /// <param name="orders"> The orders to get OrderDetails from </param>
        /// <returns> Returns an <see cref="IEnumerable{OrderDetail}" /> of <see cref="OrderDetail" />s. </returns>
        public static IEnumerable<InternalOrderDetailInfo> GetOrderDetailInfos(this IEnumerable<InternalOrder> orders)
        {
            if (orders.IsNullOrEmpty())
            {
                yield break;
            }

            foreach (var order in orders)
            {
                foreach (var od in order.GetOrderDetailInfos())
                {
                    yield return od;
                }
            }
        }

        /// <summary>
        ///     Returns an <see cref="IEnumerable{AttendantInfo}" /> for a given set of <see cref="InternalOrder">order's</see>'
        ///     <see cref="InternalOrderDetail">order-detail's</see>' <see cref="InternalOrderDetail.Attendants" />.
        ///     <para />
        ///     <see cref="AttendantInfo" /> combines <see cref="Order" /> and <see cref="InternalOrderDetail" />.
        /// </summary>
        /// <param name="orders"> The orders </param>
        /// <returns> Returns an <see cref="IEnumerable{AttendantInfo}" /> for a given set of <paramref name="orders" />. </returns>
        public static IEnumerable<AttendantInfo> GetAttendantInfos(this IEnumerable<InternalOrder> orders)
        {
            if (orders.IsNullOrEmpty())
            {
                yield break;
            }

            foreach (var order in orders)
            {
                foreach (var attInfo in order.GetAttendantInfos())
                {
                    yield return attInfo;
                }
            }
        }

        /// <summary>
        ///     Gets the attendant infos.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns>IEnumerable&lt;AttendantInfo&gt;.</returns>
        public static IEnumerable<AttendantInfo> GetAttendantInfos(this InternalOrder order)
        {
            if (order == null || order.OrderDetails.IsNullOrEmpty())
            {
                yield break;
            }

            // This goes through GetOrderDetailInfos, so sub-module attendees are included here,
            // unlike GetAttendants, which reads only the top-level details.
            foreach (var odInfo in order.GetOrderDetailInfos().Where(x => !x.OrderDetail.Attendants.IsNullOrEmpty()))
            {
                foreach (var att in odInfo.OrderDetail.Attendants)
                {
                    yield return new AttendantInfo(odInfo, att);
                }
            }
        }

        /// <summary>
        ///     Splits the attendees in the order detail into sublists by their registration level.
        /// </summary>
        /// <param name="odInfo">The od information.</param>
        /// <param name="statusLookup">The status lookup.</param>
        public static void SplitAttendeesByRegistrationLevel(
            this InternalOrderDetailInfo odInfo,
            Func<InternalOrderDetail, string, RegistrationLevel> statusLookup)
        {
            // Snapshot the attendees first, so a null list becomes empty and the later
            // reassignment does not read the list it replaces.
            InternalAttendant[] safeAtteendees = odInfo.OrderDetail.Attendants.Safe().ToArray();

            // Local iterator that writes the looked-up level onto the attendant and yields it
            // once; the mapping is one-to-one and exists only to set the level as a side effect.
            IEnumerable<InternalAttendant> applyRegistrationLevel(InternalAttendant att)
            {
                // The lookup is called once for each attendant with the order-detail and the
                // attendant's InternalId, so it must accept every id in the list, including an
                // empty one.
                att.RegistrationLevel = statusLookup(odInfo.OrderDetail, att.InternalId);
                yield return att;
            }

            // Modify the original list of attendants
            odInfo.OrderDetail.Attendants = safeAtteendees.SelectMany(applyRegistrationLevel).ToList();
        }

        /// <summary>
        ///     For a list of attendees, remove the virtual attendees (<see cref="RegistrationLevel.Virtual" />) and add rebate to
        ///     the remaining attendees.
        /// </summary>
        /// <typeparam name="TAtt">The type of elements to split.</typeparam>
        /// <param name="atteendees">The attendees.</param>
        /// <returns>IEnumerable&lt;IAttendee&gt;.</returns>
        public static IEnumerable<TAtt> RemoveVirtualAttendees<TAtt>(this IEnumerable<TAtt> atteendees)
            where TAtt : Attendant
        {
            if (atteendees == null)
            {
                return Enumerable.Empty<TAtt>();
            }

            // Each filter enumerates the input again, so a lazy source is read twice; the real and
            // virtual partitions are fixed here as arrays.
            var realArray = atteendees.Where(x => x.RegistrationLevel != RegistrationLevel.Virtual).ToArray();
            var virtualAttendees = atteendees.Where(x => x.RegistrationLevel == RegistrationLevel.Virtual).ToArray();

            if (!virtualAttendees.IsNullOrEmpty())
            {
                // The fees of all virtual attendees are summed into one total before any of it is
                // handed to the real ones.
                var virtualFee = ComputeTotal(virtualAttendees.Select(x => x.Fees));
                // Only a positive regular total is spread; with a zero or negative total the real
                // attendees keep their fees unchanged.
                if (virtualFee.RegularFeeTotal > 0)
                {
                    // With no real attendee the share is null, and the loop below never runs; with
                    // one attendee that attendee takes the whole total, for example a virtual fee
                    // of 90 goes to a single attendee as 90; with three attendees SplitFee divides
                    // it by 3, giving 30 each if the split is even.
                    var virtSplit = realArray.Length == 0
                        ? null
                        : realArray.Length == 1
                            ? virtualFee
                            : virtualFee.SplitFee<AggregatedFee>(realArray.Length);

                    // Fees are written onto the real attendees themselves, so this call changes
                    // the objects the caller passed in.
                    foreach (var att in realArray)
                    {
                        att.Fees = att.Fees.AddFee(virtSplit);
                    }
                }
            }

            // Virtual attendees are left out of the result; only the real attendees, with their
            // fees raised, come back.
            return realArray;
        }

        /// <summary> Gets all registration infos. </summary>
        /// <param name="order"> This <see cref="Order" /> </param>
        /// <returns> Returns an <see cref="IEnumerable{RegistrationInfo}" /> for all <see cref="OrderDetail" />s. </returns>
        public static IEnumerable<InternalRegistrationInfo> GetInternalRegistrationInfos(this InternalOrder order)
        {
            return order != null && order.OrderDetails.NotNullOrEmpty()
                ? order.GetOrderDetailInfos()
                    .Where(x => x.OrderDetail.Attendants.NotNullOrEmpty())
                    .SelectMany(odInfo => odInfo.GetInternalRegistrationInfos())
                : Enumerable.Empty<InternalRegistrationInfo>();
        }

        /// <summary>
        ///     Gets all registration infos for this <see cref="OrderDetailInfo" />.
        /// </summary>
        /// <param name="odInfo"> This <see cref="OrderDetailInfo" /> </param>
        /// <returns> Returns an <see cref="IEnumerable{RegistrationInfo}" /> for each attendee and registration (includes conveners). </returns>
        public static IEnumerable<InternalRegistrationInfo> GetInternalRegistrationInfos(
            this InternalOrderDetailInfo odInfo)
        {
            // Attendants with an empty InternalId are skipped, so they produce no registration
            // info.
            foreach (var att in odInfo.OrderDetail.Attendants.Where(x => !string.IsNullOrEmpty(x.InternalId)))
            {
                // The index is the position of the registration id within this attendant's list,
                // starting at 0.
                foreach (var (item, index) in att.GetBelegIds().Select((item, index) => (item, index)))
                {
                    yield return new InternalRegistrationInfo(odInfo, att, item, index);
                }
            }
        }

        /// <summary>
        ///     Gets all registration infos for d given set of orders.
        /// </summary>
        /// <param name="orders"> The orders to retrieve registration info from </param>
        /// <returns> Returns an <see cref="IEnumerable{RegistrationInfo}" /> for each attendee and registration (includes conveners) in each order-detail in each order in <paramref name="orders" />. </returns>
        public static IEnumerable<InternalRegistrationInfo> GetInternalRegistrationInfos(
            this IEnumerable<InternalOrder> orders)
        {
            if (orders.IsNullOrEmpty())
            {
                yield break;
            }

            foreach (var order in orders)
            {
                foreach (var regInfo in order.GetInternalRegistrationInfos())
                {
                    yield return regInfo;
                }
            }
        }

        /// <summary>
        ///     Gets a string of all tags and attributes of an <see cref="InternalOrderDetail" /> seperated by
        ///     <see cref="ROUTINGKEY_SEP" />.
        /// </summary>
        /// <param name="od">The <see cref="InternalOrderDetail" /> to concat</param>
        /// <returns> Returns a combined string of all tags and atteributes. Omits comparisons to empty enumerations. </returns>
        public static string ConcatTags(this InternalOrderDetail od)
        {
            if (od == null)
            {
                return string.Empty;
            }

            if (od.Course == null)
            {
                // With no course loaded, the key is just the local course id, with no tags added.
                return od.CourseId.LocalId;
            }

            // The course number is preferred, and the local id of the course id is used only when
            // the number is empty.
            var courseId = od.Course.CourseNumber.IsNullOrEmpty()
                ? od.CourseId.LocalId
                : od.Course.CourseNumber;
            var routingKey = courseId;

            if (od.Course.Tags.NotNullOrEmpty())
            {
                routingKey += ROUTINGKEY_SEP + od.Course.Tags.ConcatStrings(ROUTINGKEY_SEP);
            }

            if (!od.Course.Staffer.IsNullOrEmpty())
            {
                routingKey += $"{ROUTINGKEY_SEP}SB={od.Course.Staffer}";
            }

            // A note on any attendant marks the detail with the prospective-buyer tag.
            if (od.Attendants.Safe().Any(x => !x.Note.IsNullOrEmpty()))
            {
                routingKey += $"{ROUTINGKEY_SEP}{HAS_PROSPECTIVE_BUYER}";
            }

            return routingKey;
        }

        /// <summary>
        ///     Gets a string of all tags and attributes of all <see cref="InternalOrderDetail" />'s seperated by
        ///     <see cref="ROUTINGKEY_SEP" />.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns> Returns a combined string of all tags and atteributes. Omits comparisons to empty enumerations. </returns>
        public static string ConcatTags(this InternalOrder order)
        {
            if (order == null || order.OrderDetails.IsNullOrEmpty())
            {
                // Returns null rather than an empty string when there are no order-details, unlike
                // the order-detail overload, which returns an empty string for a null detail.
                return null;
            }

            var tags = new List<string>();

            // Notes made only of whitespace add neither the marker nor the text.
            if (!order.Note.IsNullOrEmptyAfterTrim())
            {
                // Each marker is added right before its text, so the text follows its marker in
                // the joined key.
                tags.Add(NOTE_BY_CUSTOMER);
                tags.Add(order.Note);
            }

            if (!order.InternalNote.IsNullOrEmptyAfterTrim())
            {
                tags.Add(INTERNAL_NOTE_BY_CUSTOMER);
                tags.Add(order.InternalNote);
            }

            if (order.HasWaitingList)
            {
                tags.Add(HAST_WAITING_LIST);
            }

            if (order.HasProspectiveBuyerList)
            {
                tags.Add(HAS_PROSPECTIVE_BUYER);
            }

            if (order.Attachments.NotNullOrEmpty())
            {
                tags.Add(HAS_ATTACHMENT);
            }

            if (!order.PortalInvoiceName.IsNullOrEmpty())
            {
                tags.Add(order.PortalInvoiceName);
            }

            // Union drops duplicates, so a tag string shared by two details, or one equal to an
            // order note, appears only once; details without a course are left out.
            return tags.Union(order.OrderDetails
                    .Where(x => x.Course != null)
                    .Select(x => x.ConcatTags()))
                .ConcatStrings(ROUTINGKEY_SEP);
        }

        /// <summary>
        ///     Gets all iternal Ids.
        /// </summary>
        /// <param name="atts">The atts.</param>
        /// <returns>IEnumerable&lt;System.String&gt;.</returns>
        public static IEnumerable<string> GetInternalIds(this IEnumerable<InternalAttendant> atts)
        {
            if (atts.IsNullOrEmpty())
            {
                yield break;
            }

            foreach (var att in atts)
            {
                foreach (var belegid in att.GetBelegIds())
                {
                    yield return belegid;
                }
            }
        }

        /// <summary>
        ///     Gets for the given <see cref="InternalAttendant"/> all <see cref="InternalRegistration"/> Ids.
        /// </summary>
        /// <param name="att">The attendant.</param>
        /// <returns>IEnumerable&lt;System.String&gt;.</returns>
        public static IEnumerable<string> GetBelegIds(this InternalAttendant att)
        {
            if (att == null || att.InternalRegistrations.IsNullOrEmpty())
            {
                yield break;
            }

            foreach (var belegId in att.InternalRegistrations.Select(x => x.InternalId.ToString()))
            {
                yield return belegId;
            }
        }

        /// <summary>
        ///     Gets the internal ids.
        /// </summary>
        /// <param name="att">The att.</param>
        /// <returns>IEnumerable&lt;System.String&gt;.</returns>
        public static IEnumerable<string> GetInternalIds(this Attendant att)
        {
            return att != null && !att.InternalId.IsNullOrEmpty()
                ? att.InternalId.Split('|')
                : Enumerable.Empty<string>();
        }

        /// <summary>
        ///     Gets the internal ids.
        /// </summary>
        /// <param name="od">The od.</param>
        /// <returns>IEnumerable&lt;System.String&gt;.</returns>
        public static IEnumerable<string> GetInternalIds(this OrderDetail od)
        {
            return od != null && !od.Attendants.IsNullOrEmpty()
                ? od.Attendants
                    .SelectMany(x => x.GetInternalIds())
                : Enumerable.Empty<string>();
        }

        /// <summary>
        ///     Gets all internal ids.
        /// </summary>
        /// <param name="orderDetail">The order detail.</param>
        /// <returns>IEnumerable&lt;System.String&gt;.</returns>
        public static IEnumerable<string> GetBelegIds(this InternalOrderDetail orderDetail)
        {
            return orderDetail != null && orderDetail.Attendants.NotNullOrEmpty()
                ? orderDetail.Attendants
                    .SelectMany(att => att.GetBelegIds())
                : new string[] { };
        }
    }
}
