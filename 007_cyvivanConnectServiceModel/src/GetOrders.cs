using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Return orders object. Authenticated via session or one-time-token.
    /// </summary>
    [DataContract]
    [Route("/booking/order")]
    [Route("/booking/order/{OrderIds}")]
    [MqRequest(ChannelNames.Order, oneWay: false)]
    [Api(Description = "Return orders object. Authenticated via session or one-time-token.")]
    public class GetOrders : AuthenticatedRequest<GetOrdersResponse>
    {
        /// <summary>
        /// OrderId
        /// </summary>
        [DataMember, ApiMember(Name = "OrderId", DataType = "Guid", IsRequired = true, Description = "OrderId")]
        public List<string> OrderIds { get; set; }

        /// <summary>
        /// OrderSource
        /// </summary>
        [DataMember, ApiMember(Name = "OrderSource", DataType = "OrderSource", IsRequired = false, Description = "Controls from which source orders are evaluated")]
        public OrderSource OrderSource { get; set; }
    }

    /// <summary>
    /// GetOrders response dto.
    /// </summary>
    [DataContract]
    public class GetOrdersResponse : ResponseBase
    {
        /// <summary>
        /// UserAccount.
        /// </summary>
        [DataMember, ApiMember(Name = "UserAccount", DataType = "UserAccount", Description = "UserAccount")]
        public UserAccount UserAccount { get; set; }

        /// <summary>
        /// Orders.
        /// </summary>
        [DataMember, ApiMember(Name = "Orders", DataType = "List<Order>", Description = "Orders")]
        public List<Order> Orders { get; set; }
    }
}
