/*
 * Defines the message contracts for fetching a booking's order. GetOrder looks an order up by
 * OrderId plus Token, and GetVirtualOrder looks one up by an internal registration id and a user
 * id. Both return a GetOrderResponse carrying the UserAccount and the Order. Both derive from
 * AuthenticatedRequest and are routed over HTTP and to the Order queue channel with oneWay false,
 * so the caller waits for the reply. GetOrder additionally implements IAuthenticatedByToken, while
 * GetVirtualOrder implements IHasOwnerId.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Return order object. Authenticated via session or one-time-token.
    /// </summary>
    [DataContract]
    [Route("/booking/order")]
    [Route("/booking/order/{OrderId}/{Token}")]
    [MqRequest(ChannelNames.Order, oneWay:false)]
    [Api(Description = "Return order object. Authenticated via session or one-time-token.")]
    public class GetOrder : AuthenticatedRequest<GetOrderResponse>, IAuthenticatedByToken
    {
        /// <summary>
        /// OrderId
        /// </summary>
        [DataMember, ApiMember(Name = "OrderId", DataType = "Guid", IsRequired = true, Description = "OrderId")]
        public string OrderId { get; set; }

        /// <summary>
        /// One-time-token.
        /// </summary>
        [DataMember, ApiMember(Name = "Token", DataType = "string", IsRequired = true, Description = "One-time-token.")]
        public string Token { get; set; }
    }

    /// <summary>
    /// Return order object. Authenticated via session.
    /// </summary>
    [DataContract]
    [Route("/booking/order/virt")]
    [Route("/booking/order/virt/{OrderId}/{Token}")]
    [MqRequest(ChannelNames.Order, oneWay: false)]
    [Api(Description = "Return virtual order object. Authenticated via session.")]
    public class GetVirtualOrder : AuthenticatedRequest<GetOrderResponse>, IHasOwnerId
    {
        /// <summary>
        /// Internal registration id (e.g. ANMELD_ID, BELEG_ID).
        /// </summary>
        [DataMember, ApiMember(Name = "InternalRegistrationId", DataType = "long", IsRequired = true, Description = "Internal registration id (e.g. ANMELD_ID, BELEG_ID)")]
        public long InternalRegistrationId { get; set; }

        /// <summary>
        /// User id.
        /// </summary>
        [DataMember, ApiMember(Name = "UserAccountId", DataType = "GlobalId", IsRequired = true, Description = "User id")]
        public GlobalId UserAccountId { get; set; }

        /// <summary>
        /// Explicit interface implementation, reachable only through IHasOwnerId, that returns
        /// UserAccountId, so whatever user id the request carries is the owner that code reading
        /// IHasOwnerId sees. IgnoreDataMember marks it as outside the data contract, leaving
        /// UserAccountId as the one serialized copy.
        /// </summary>
        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId => UserAccountId;
    }

    /// <summary>
    /// GetOrder response dto.
    /// </summary>
    [DataContract]
    public class GetOrderResponse : ResponseBase
    {
        /// <summary>
        /// UserAccount.
        /// </summary>
        [DataMember, ApiMember(Name = "UserAccount", DataType = "UserAccount", Description = "UserAccount")]
        public UserAccount UserAccount { get; set; }

        /// <summary>
        /// Order.
        /// </summary>
        [DataMember, ApiMember(Name = "Order", DataType = "Order", Description = "Order")]
        public Order Order { get; set; }
    }
}
