/*
 * Declares the request and response message contracts for booking, payment, registration status
 * and staff course administration. Requests carry REST routes where a Route attribute is present,
 * plus queue settings from MqRequest. Most requests derive from AuthenticatedRequest parameterised
 * with their response class, and every response class here derives from ResponseBase. Helper
 * holders such as RegistrationStatus and AttendeeDynamicDataContainer travel inside those
 * messages. On classes marked DataContract, only members tagged DataMember are serialized, while
 * Api and ApiMember only add metadata for generated docs. Several one-way variants reuse an
 * existing request by inheritance and differ only in attributes, using routing key "order_oneway"
 * with Timeout 0 where their bases use "order" or have none.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using cyvivan.Connect.ServiceModel.Types;

namespace cyvivan.Connect.ServiceModel
{
    #region booking

    /// <summary>
    /// Adds only a fixed OneWay flag to AcceptPaymentBase; the queue settings send it under
    /// "order_oneway" with Timeout 0, unlike the "order" key used by the booking requests that get
    /// a reply.
    /// </summary>
    [Api("Accept (e)payment for existing order (ONEWAY)"), DataContract]
    [MqRequest(RoutingKey = "order_oneway", SingleUse = true, Timeout = 0)]
    public class AcceptPaymentOneWay : AcceptPaymentBase, IHasOneWay
    {
        /// <summary>
        /// Always true and marked IgnoreDataMember, so the flag is never written to the message;
        /// code that checks IHasOneWay gets true from the type itself, not from the payload.
        /// </summary>
        [IgnoreDataMember]
        public bool OneWay { get { return true; } }
    }

    [Api("Response: Accept payment for order"), DataContract]
    public class AcceptPaymentResponse : ResponseBase
    {
        /// <summary>
        /// The whole order is returned, so the caller sees the state after the payment was applied
        /// without a second lookup.
        /// </summary>
        [ApiMember(Name = "Order", DataType = "Order", Description = "Complete order object", IsRequired = true), DataMember]
        public Order Order { get; set; }
    }

    /// <summary>
    /// The {OrderId} placeholder in the route binds that URL segment to the OrderId property on
    /// REST calls; the reply reuses PlaceOrderResponse instead of a dedicated response class.
    /// </summary>
    [Api("Change payment method"), Route("/orders/{OrderId}/changePayment"), DataContract]
    [MqRequest(RoutingKey = "order", SingleUse = true)]
    public class ChangePaymentDetails : AuthenticatedRequest<PlaceOrderResponse>, IHasOwnerId
    {
        /// <summary>
        /// Held as a plain string, so deserialization accepts any text here.
        /// </summary>
        [ApiMember(Name = "OrderId", DataType = "Guid", IsRequired = true, Description = "OrderId"), DataMember]
        public string OrderId { get; set; }

        /// <summary>
        /// Also exposed as the owner through the explicit IHasOwnerId implementation below.
        /// </summary>
        [DataMember, ApiMember(Name = "UserAccountId", IsRequired = true, Description = "UserAccountId", DataType ="GlobalId")]
        public GlobalId UserAccountId { get; set; }
        [DataMember, ApiMember(Name = "PaymentDetails", IsRequired = true, Description = "New payments details", DataType = "PaymentDetails")]
        public PaymentDetails PaymentDetails { get; set; }

        /// <summary>
        /// Explicit interface implementation: OwnerId is reachable only through an IHasOwnerId
        /// reference and simply returns UserAccountId. IgnoreDataMember keeps the same value from
        /// being serialized twice.
        /// </summary>
        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId => UserAccountId;
    }

    /// <summary>
    /// The Tan is the only input; the response bundles the account, the order and the related mails
    /// in one reply.
    /// </summary>
    [Api("Return order and mail objects for given tan."), DataContract]
    [MqRequest(RoutingKey = "order")]
    public class GetOrderStatus : AuthenticatedRequest<GetOrderStatusResponse>
    {
        [ApiMember(Name = "Tan", DataType = "string", IsRequired = true, Description = "Tan"), DataMember]
        public string Tan { get; set; }
    }

    [DataContract]
    public class GetOrderStatusResponse : ResponseBase
    {
        [ApiMember(Name = "UserAccount", DataType = "UserAccount", Description = "UserAccount"), DataMember]
        public UserAccount UserAccount { get; set; }

        /// <summary>
        /// The property type is ExtendedOrder; since DataMember sets no Name, the wire name stays
        /// Order.
        /// </summary>
        [ApiMember(Name = "Order", DataType = "Order", Description = "Order"), DataMember]
        public ExtendedOrder Order { get; set; }

        /// <summary>
        /// Null or empty when no mail exists for the order, since nothing here initialises the
        /// list.
        /// </summary>
        [ApiMember(Name = "Mails", DataType = "List<SendEmail>", Description = "List of all mails regarding given order."), DataMember]
        public List<SendEmail> Mails { get; set; }
    }

    /// <summary>
    /// The reply reuses GetOrderResponse. Mode decides which of the course fields matter, and
    /// ConditionalCourseLookupOptions applies to the ConditionalCourseLookup mode.
    /// </summary>
    [Api("Create pre-filled order."), DataContract]
    [MqRequest(RoutingKey = "order")]
    public class CreatePreFilledOrder : AuthenticatedRequest<GetOrderResponse>
    {
        [DataMember, ApiMember(Name = "Mode", IsRequired = true, Description = "Mode", DataType = "PreFilledOrderMode")]
        public PreFilledOrderMode Mode { get; set; }

        /// <summary>
        /// Together with CourseId this names the single person and course the order is pre-filled
        /// for.
        /// </summary>
        [DataMember, ApiMember(Name = "PersonId", IsRequired = true, Description = "PersonId to be be used for course registrations", DataType = "GlobalId")]
        public GlobalId PersonId { get; set; }

        [DataMember, ApiMember(Name = "CourseId", IsRequired = true, Description = "CourseId to be used for course registrations", DataType = "GlobalId")]
        public GlobalId CourseId { get; set; }

        /// <summary>
        /// Stored with the order so it can be fetched again later by this code.
        /// </summary>
        [DataMember, ApiMember(Name = "AccessCode", IsRequired = true, Description = "Access code to retrieve order", DataType = "string")]
        public string AccessCode { get; set; }

        [DataMember, ApiMember(Name = "ConditionalCourseLookupOptions", IsRequired = true, Description = "Options for conditional course lookup during mode 'ConditionalCourseLookup'.", DataType = "ConditionalCourseLookup")]
        public ConditionalCourseLookup ConditionalCourseLookupOptions { get; set; }
    }

    /// <summary>
    /// Carries a single CourseId and a CourseIds list for one PersonId. Both are serialized, and
    /// each returned RegistrationStatus repeats its CourseId, so results can be matched back to
    /// courses.
    /// </summary>
    [Api("Get state of single registration"), DataContract]
    [MqRequest(RoutingKey = "order")]
    public class GetRegistrationStatus : AuthenticatedRequest<GetRegistrationStatusResponse>
    {
        [DataMember, ApiMember(Name = "CourseId", DataType = "GlobalId", IsRequired = true, Description = "CourseId")]
        public GlobalId CourseId { get; set; }

        /// <summary>
        /// ApiMember labels this as GlobalId, but the property is a list of GlobalId values.
        /// </summary>
        [DataMember, ApiMember(Name = "CourseIds", DataType = "GlobalId", IsRequired = true, Description = "List of CourseIds")]
        public List<GlobalId> CourseIds { get; set; }

        [DataMember, ApiMember(Name = "PersonId", DataType = "GlobalId", IsRequired = true, Description = "PersonId")]
        public GlobalId PersonId { get; set; }
    }

    /// <summary>
    /// Combines several persons and several courses in one message and shares
    /// GetRegistrationStatusResponse with the single variant, so callers read both the same way.
    /// </summary>
    [Api("Get state of multiple registrations"), DataContract]
    [MqRequest(RoutingKey = "order")]
    public class GetRegistrationStatusBulk : AuthenticatedRequest<GetRegistrationStatusResponse>
    {
        [DataMember, ApiMember(Name = "CourseIds", DataType = "GlobalId", IsRequired = true, Description = "List of CourseIds")]
        public List<GlobalId> CourseIds { get; set; }

        [DataMember, ApiMember(Name = "PersonIds", DataType = "GlobalId", IsRequired = true, Description = "List of PersonIds")]
        public List<GlobalId> PersonIds { get; set; }
    }

    /// <summary>
    /// One response can hold several statuses, while Date is a single nullable value; null means no
    /// enrollment date was supplied.
    /// </summary>
    [DataContract]
    public class GetRegistrationStatusResponse : ResponseBase
    {
        [DataMember, ApiMember(Name = "Date", IsRequired = false, Description = "Date of enrollment", DataType = "DateTime?")]
        public DateTime? Date { get; set; }

        /// <summary>
        /// DataMember sets no Name, so the serialized member is Status, taken from the property;
        /// the ApiMember name and type only label the docs.
        /// </summary>
        [DataMember, ApiMember(Name = "State", IsRequired = false, Description = "Status information. Can be list since user can buy multiple seats...", DataType = "List<RegistrationState>")]
        public List<RegistrationStatus> Status { get; set; }
    }

    /// <summary>
    /// Not marked DataContract, so the DataMember opt-in rule does not apply here. Serializers that
    /// follow data-contract conventions treat all of its public read/write properties as
    /// serializable.
    /// </summary>
    public class RegistrationStatus
    {
        public RegistrationLevel Level { get; set; }

        /// <summary>
        /// A seat count at this Level for the PersonId and CourseId pair, since one buyer may hold
        /// more than one seat.
        /// </summary>
        public int Quantity { get; set; }

        public GlobalId PersonId { get; set; }

        public GlobalId CourseId { get; set; }
    }

    /// <summary>
    /// SingleUse is set and the reply carries the resulting Coupon. Neither field has ApiMember
    /// metadata, so the generated docs give them no description.
    /// </summary>
    [Api("request to convert credit balance to coupon"), Route("/booking/ConvertBalanceToCoupon"),DataContract]
    [MqRequest(RoutingKey = "order", SingleUse = true)]
    public class ConvertBalanceToCoupon : AuthenticatedRequest<ConvertBalanceToCouponResponse>
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        public string Email { get; set; }
    }

    [DataContract]
    public class ConvertBalanceToCouponResponse : ResponseBase
    {
        [DataMember]
        public Coupon Coupon { get; set; }
    }

    /// <summary>
    /// Unlike AcceptPaymentOneWay, OneWay here is an ordinary settable property, false unless the
    /// sender sets it. The type itself routes to "order" without Timeout 0.
    /// </summary>
    [Api("SaveMultiVendorOneWayOrder  ONEWAY order (no response to homepage, guest)"), Route("/booking/saveonewayportalorders"), DataContract]
    [MqRequest(RoutingKey = "order", SingleUse = true)]
    public class SavePortalOrder: AuthenticatedRequest<SavePortalOrderResponse>, IHasOneWay
    {
        /// <summary>
        /// When true, the server sends no reply to a temporary queue, so a caller waiting for
        /// SavePortalOrderResponse would not get one.
        /// </summary>
        [ApiMember(Name = "OneWay", DataType = "bool", Description = "OneWay-Request (as opposed to RPC call). Server does not send response to tmp-queue.", IsRequired = false),DataMember]
        public bool OneWay { get; set; }

        [ApiMember(Name = "UserAccountId", DataType = "GlobalId", Description = "UserAccountId", IsRequired = true, ParameterType="Body"), DataMember]
        public GlobalId UserAccountId { get; set; }

        [ApiMember(Name = "UserAccount", DataType = "UserAccount", Description = "UserAccount object", IsRequired = false), DataMember]
        public UserAccount UserAccount { get; set; }

        /// <summary>
        /// Holds a list of orders; the ApiMember name is singular, but the wire name is Orders.
        /// </summary>
        [ApiMember(Name = "Order", DataType = "Order", Description = "Order object", IsRequired = true, ParameterType = "Body"), DataMember]
        public List<Order> Orders { get; set; }

        [ApiMember(Name = "Tan", DataType = "string", Description = "Tan string", IsRequired = false), DataMember]
        public string Tan { get; set; }

        [ApiMember(Name = "Guest", DataType = "bool", Description = "Flag if it's a guest order", IsRequired = false), DataMember]
        public bool Guest { get; set; }

        /// <summary>
        /// Optional link to a parent order, kept as a string id.
        /// </summary>
        [ApiMember(Name = "ParentOrderId", DataType = "string", Description = "OrderId of parent order", IsRequired = false), DataMember]
        public string ParentOrderId { get; set; }
    }

    /// <summary>
    /// Carries back only the UserAccountId, which matters when a guest order leads to an account
    /// being created or resolved.
    /// </summary>
    [DataContract]
    public class SavePortalOrderResponse : ResponseBase
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }
    }

    #endregion
    #region Oneway Supervised Order

    /// <summary>
    /// Inherits every member of SavePortalOrder, including the settable OneWay that still defaults
    /// to false. Only the MqRequest settings differ: "order_oneway" and Timeout 0.
    /// </summary>
    [Api("SaveMultiVendorOneWayOrder  ONEWAY order (no response to homepage, guest)"), Route("/booking/saveonewayportalorders"), DataContract]
    [MqRequest(RoutingKey = "order_oneway", SingleUse = true, Timeout = 0)]
    public class SavePortalOneWayOrder : SavePortalOrder
    {
    }

    /// <summary>
    /// Same base, route and attributes as PlaceOneWayOrder; only the type name tells them apart, so
    /// each can have its own handler.
    /// </summary>
    [Api("Place binding ONEWAY order (no response to homepage, guest)"), Route("/booking/placeonewayorder"), DataContract]
    [MqRequest(RoutingKey = "order_oneway", SingleUse = true, Timeout = 0)]
    public class PlaceOneWaySupervisedOrder : PlaceGuestOrder
    {
    }

    /// <summary>
    /// Built on PlaceOrder rather than PlaceGuestOrder, so it carries the logged-in user's request
    /// shape while still going through the one-way queue.
    /// </summary>
    [Api("Place binding ONEWAY order for logged-in user(no response to homepage, session may be expired when request is processed)."), Route("/booking/placeonewayorder"), DataContract]
    [MqRequest(RoutingKey = "order_oneway", SingleUse = true, Timeout = 0)]
    public class PlaceOneWayUserSupervisedOrder : PlaceOrder
    {
    }

    #endregion

    /// <summary>
    /// Identical in base and attributes to PlaceOneWaySupervisedOrder above.
    /// </summary>
    [Api("Place binding ONEWAY order (no response to homepage, guest)"), Route("/booking/placeonewayorder"), DataContract]
    [MqRequest(RoutingKey = "order_oneway", SingleUse = true, Timeout = 0)]
    public class PlaceOneWayOrder : PlaceGuestOrder
    {
    }

    /// <summary>
    /// Routed to the "user" key with a 15000 timeout and priority 5. The registration is identified
    /// by its internal integer id, not by a person and course GlobalId pair.
    /// </summary>
    [Api("Request cancellation to a course for an attendee"), DataContract]
    [MqRequest(RoutingKey = "user", Timeout = 15000, Priority = 5)]
    public class RegistrationCancellation : AuthenticatedRequest<RegistrationCancellationResponse>
    {
        [DataMember]
        public int InternalRegistrationId { get; set; }

        [DataMember]
        public GlobalId UserAccountId { get; set; }

        /// <summary>
        /// Free-text note sent along with the cancellation.
        /// </summary>
        [DataMember]
        public string Note { get; set; }
    }

    /// <summary>
    /// Has no members of its own, so the outcome is carried only by what ResponseBase provides.
    /// </summary>
    [DataContract]
    public class RegistrationCancellationResponse : ResponseBase
    {
    }

    /// <summary>
    /// Only the raw code string is sent; its details come back in CodeInfo.
    /// </summary>
    [Api("Check if promotion code is valid."), DataContract]
    [MqRequest(RoutingKey = "order")]
    public class ValidatePromotionCode : AuthenticatedRequest<ValidatePromotionCodeResponse>
    {
        [DataMember]
        public string Code { get; set; }
    }

    [DataContract]
    public class ValidatePromotionCodeResponse : ResponseBase
    {
        [ApiMember(Name = "CodeInfo", IsRequired = true, Description = "promotion code", DataType = "PromotionCode"), DataMember]
        public PromotionCode CodeInfo { get; set; }
    }

    /// <summary>
    /// Sends many attendee entries in one message with a 30000 timeout. The response reuses the
    /// same container class for entries that could not be stored.
    /// </summary>
    [Api("Get planning workflow steps of a course"), Route("/staff/attendees/data"), DataContract]
    [MqRequest(RoutingKey = "course", Timeout = 30000, Priority = 5)]
    public class SetBulkDynamicData : AuthenticatedRequest<SetBulkDynamicDataResponse>
    {
        [DataMember, ApiMember(Name = "DynamicAttendeeData", IsRequired = true, Description = "DynamicBookingData", DataType = "List")]
        public List<AttendeeDynamicDataContainer> DynamicAttendeeData { get; set; }
    }

    [DataContract]
    public class SetBulkDynamicDataResponse : ResponseBase
    {
        /// <summary>
        /// Each entry can carry its own ErrorMessage, so the caller can tell which attendees failed
        /// and why.
        /// </summary>
        [DataMember, ApiMember(Name = "ErroneousAttendeeData", IsRequired = true, Description = "ErroneousAttendeeData", DataType = "List")]
        public List<AttendeeDynamicDataContainer> ErroneousAttendeeData { get; set; }
    }

    [DataContract]
    public class AttendeeDynamicDataContainer
    {
        /// <summary>
        /// Nullable, so an entry can leave it unset and carry only CourseId and PersonId.
        /// </summary>
        [DataMember]
        public int? InternalRegistrationId { get; set; }

        [DataMember]
        public GlobalId CourseId { get; set; }

        [DataMember]
        public GlobalId PersonId { get; set; }

        /// <summary>
        /// Values are typed as object, so their concrete types on arrival depend on how the
        /// serializer reads them.
        /// </summary>
        [DataMember]
        public IDictionary<string, object> DynamicData { get; set; }

        /// <summary>
        /// Used in the response's ErroneousAttendeeData to carry a per-entry failure text.
        /// </summary>
        [DataMember]
        public String ErrorMessage { get; set; }
    }

    /// <summary>
    /// Acts on one lecturer assignment by its integer id together with a required reason text.
    /// </summary>
    [Api("Get planning workflow steps of a course"), Route("/staff/courses/lecturer/contracts/review"), DataContract]
    [MqRequest(RoutingKey = "course", Timeout = 15000, Priority = 5)]
    public class ReviewCourseLecturerContract : AuthenticatedRequest<ReviewCourseLecturerContractResponse>
    {
        [DataMember, ApiMember(Name = "LecturerAssignmentId", IsRequired = true, Description = "LecturerAssignmentId", DataType = "int")]
        public int LecturerAssignmentId { get; set; }

        [DataMember, ApiMember(Name = "Reason", IsRequired = true, Description = "Reason", DataType = "string")]
        public String Reason { get; set; }
    }

    [DataContract]
    public class ReviewCourseLecturerContractResponse : ResponseBase
    {
    }

    /// <summary>
    /// Takes a list of assignment ids, so several contracts are released in one message.
    /// </summary>
    [Api("Get planning workflow steps of a course"), Route("/staff/courses/lecturer/contracts/release"), DataContract]
    [MqRequest(RoutingKey = "course", Timeout = 15000, Priority = 5)]
    public class ReleaseCourseLecturerContracts : AuthenticatedRequest<ReleaseCourseLecturerContractsResponse>
    {
        [DataMember, ApiMember(Name = "LecturerAssignmentIds", IsRequired = true, Description = "LecturerAssignmentIds", DataType = "List")]
        public List<int> LecturerAssignmentIds { get; set; }
    }

    [DataContract]
    public class ReleaseCourseLecturerContractsResponse : ResponseBase
    {
    }


    /// <summary>
    /// Has no filter members; the response returns contracts alongside separate course and lecturer
    /// detail lists.
    /// </summary>
    [Api("Get planning workflow steps of a course"), Route("/staff/courses/lecturer/contracts"), DataContract]
    [MqRequest(RoutingKey = "course", Timeout = 15000, Priority = 5)]
    public class GetCourseLecturerContracts : AuthenticatedRequest<GetCourseLecturerContractsResponse>
    {
    }

    [DataContract]
    public class GetCourseLecturerContractsResponse : ResponseBase
    {
        [DataMember, ApiMember(Name = "Contracts", IsRequired = true, Description = "Contracts", DataType = "List")]
        public List<LecturerAssignment> Contracts { get; set; }

        /// <summary>
        /// A flat list kept separate from Contracts; entries are not nested inside each contract.
        /// </summary>
        [DataMember, ApiMember(Name = "CourseData", IsRequired = true, Description = "CourseData", DataType = "List")]
        public List<CourseDetails> CourseData { get; set; }

        [DataMember, ApiMember(Name = "LecturerData", IsRequired = true, Description = "LecturerData", DataType = "List")]
        public List<LecturerAccount> LecturerData { get; set; }
    }

    /// <summary>
    /// IncludeLecturer controls whether lecturer information is part of the result for the listed
    /// courses.
    /// </summary>
    [Api("Get planning workflow steps of a course"), Route("/staff/courses/attendees"), DataContract]
    [MqRequest(RoutingKey = "course", Timeout = 15000, Priority = 5)]
    public class GetCourseAttendees : AuthenticatedRequest<GetCourseAttendeesResponse>
    {
        [DataMember, ApiMember(Name = "CourseIds", IsRequired = true, Description = "CourseIds", DataType = "List")]
        public List<GlobalId> CourseIds { get; set; }

        [DataMember, ApiMember(Name = "IncludeLecturer", IsRequired = true, Description = "Include lecturers in result", DataType = "Boolean")]
        public bool IncludeLecturer { get; set; }
    }

    [DataContract]
    public class GetCourseAttendeesResponse : ResponseBase
    {
        /// <summary>
        /// One container per course, holding that course's attendees and lecturer ids. The Person
        /// and Lecturer details sit in the flat lists below.
        /// </summary>
        [DataMember, ApiMember(Name = "AttendeeContainers", IsRequired = true, Description = "AttendeeContainers", DataType = "List")]
        public List<CourseAttendeesContainer> AttendeeContainers { get; set; }

        [DataMember, ApiMember(Name = "AttendeeData", IsRequired = true, Description = "AttendeeData", DataType = "List")]
        public List<Person> AttendeeData { get; set; }

        [DataMember, ApiMember(Name = "LecturerData", IsRequired = true, Description = "LecturerData", DataType = "List")]
        public List<Lecturer> LecturerData { get; set; }

        /// <summary>
        /// Optional list pairing a person and owner with a disputed user name.
        /// </summary>
        [DataMember, ApiMember(Name = "DisputedUserNames", IsRequired = false, Description = "list of disputed usernames", DataType = "List")]
        public List<DisputedUserNameContainer> DisputedUserNames { get; set; }
    }

    [DataContract]
    public class CourseAttendeesContainer
    {
        [DataMember]
        public GlobalId CourseId { get; set; }

        [DataMember]
        public List<CourseAttendee> Attendees { get; set; }

        [DataMember]
        public List<GlobalId> LecturerIds { get; set; }

        /// <summary>
        /// Carried per course alongside the attendees.
        /// </summary>
        [DataMember]
        public string MoodleSelfEnrollmentToken { get; set; }
    }

    [DataContract]
    public class DisputedUserNameContainer
    {
        [DataMember]
        public GlobalId PersonId { get; set; }

        [DataMember]
        public GlobalId OwnerId { get; set; }

        [DataMember]
        public string DisputedUserName { get; set; }
    }

    /// <summary>
    /// Reads the same CoursePlanningState type that UpdateCoursePlanningState writes, so a state
    /// can be fetched, changed and sent back.
    /// </summary>
    [Api("Get planning workflow steps of a course"), Route("/staff/courses/planningstate"), DataContract]
    [MqRequest(RoutingKey = "course", Timeout = 15000, Priority = 5)]
    public class GetCoursePlanningState : AuthenticatedRequest<GetCoursePlanningStateResponse>
    {
        [DataMember, ApiMember(Name = "CourseId", IsRequired = true, Description = "CourseId", DataType = "GlobalId")]
        public GlobalId CourseId { get; set; }
    }

    [DataContract]
    public class GetCoursePlanningStateResponse : ResponseBase
    {
        [DataMember, ApiMember(Name = "PlanningState", IsRequired = true, Description = "PlanningState", DataType = "CoursePlanningState")]
        public CoursePlanningState PlanningState { get; set; }
    }

    /// <summary>
    /// The full PlanningState object is sent with the CourseId; the empty response reports the
    /// result only through ResponseBase.
    /// </summary>
    [Api("update planning workflow step of a course"), Route("/staff/courses/planningstate/update"), DataContract]
    [MqRequest(RoutingKey = "course", Timeout = 15000, Priority = 5)]
    public class UpdateCoursePlanningState : AuthenticatedRequest<UpdateCoursePlanningStateResponse>
    {
        [DataMember, ApiMember(Name = "CourseId", IsRequired = true, Description = "CourseId", DataType = "GlobalId")]
        public GlobalId CourseId { get; set; }

        [DataMember, ApiMember(Name = "PlanningState", IsRequired = true, Description = "PlanningState", DataType = "CoursePlanningState")]
        public CoursePlanningState PlanningState { get; set; }
    }

    [DataContract]
    public class UpdateCoursePlanningStateResponse : ResponseBase
    {
    }

    /// <summary>
    /// Links one lecturer to one course by their GlobalIds.
    /// </summary>
    [Api("Assign lecturer to course"), Route("/staff/lecturers/assign"), DataContract]
    [MqRequest(RoutingKey = "course", Timeout = 15000, Priority = 5)]
    public class AssignLecturerToCourse : AuthenticatedRequest<AssignLecturerToCourseResponse>
    {
        [DataMember, ApiMember(Name = "LecturerId", IsRequired = true, Description = "LecturerId", DataType = "GlobalId")]
        public GlobalId LecturerId { get; set; }

        [DataMember, ApiMember(Name = "CourseId", IsRequired = true, Description = "CourseId", DataType = "GlobalId")]
        public GlobalId CourseId { get; set; }
    }

    [DataContract]
    public class AssignLecturerToCourseResponse : ResponseBase
    {
    }

    /// <summary>
    /// Each criterion can be left empty: the names are strings and LecturerId is nullable, so null
    /// means no id filter, even though ApiMember marks all three as required.
    /// </summary>
    [Api("Search lecturers by name/firstname/id"), Route("/staff/lecturers/search"), DataContract]
    [MqRequest(RoutingKey = "course", Timeout = 15000, Priority = 5)]
    public class SearchLecturers : AuthenticatedRequest<SearchLecturersResponse>
    {
        [DataMember, ApiMember(Name = "Firstname", IsRequired = true, Description = "Firstname", DataType = "String")]
        public string Firstname { get; set; }

        [DataMember, ApiMember(Name = "Lastname", IsRequired = true, Description = "Lastname", DataType = "String")]
        public string Lastname { get; set; }

        [DataMember, ApiMember(Name = "LecturerId", IsRequired = true, Description = "LecturerId", DataType = "Int32")]
        public int? LecturerId { get; set; }

    }

    [DataContract]
    public class SearchLecturersResponse : ResponseBase
    {
        [DataMember, ApiMember(Name = "Lecturers", IsRequired = true, Description = "Lecturers", DataType = "List")]
        public List<Lecturer> Lecturers { get; set; }
    }

    /// <summary>
    /// Sends a whole CourseDetails object, and the response returns the course again as updated.
    /// </summary>
    [Api("Update Course Details (used in staff portal)"), Route("/staff/courses/update"), DataContract]
    [MqRequest(RoutingKey = "course", Timeout = 15000, Priority = 5)]
    public class UpdateCourseDetails : AuthenticatedRequest<UpdateCourseDetailsResponse>
    {
        [DataMember, ApiMember(Name = "Course", IsRequired = true, Description = "Course", DataType = "CourseDetails")]
        public CourseDetails Course { get; set; }
    }

    [DataContract]
    public class UpdateCourseDetailsResponse : ResponseBase
    {
        /// <summary>
        /// The caller receives the stored state after the update rather than only an
        /// acknowledgement.
        /// </summary>
        [DataMember, ApiMember(Name = "Course", IsRequired = true, Description = "Updated Course", DataType = "CourseDetails")]
        public CourseDetails Course { get; set; }
    }
}
