using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Place binding order without login
    /// </summary>
	[DataContract]
    [Route("/booking/placeguestorder")]
    [MqRequest(ChannelNames.Order, oneWay: true)]
    [Api(Description = "Place binding order without login")]
    public class PlaceGuestOrder : AuthenticatedRequest<PlaceOrderResponse>, IHasOneWay
    {
	    /// <summary>
	    /// SuppressResponse.
	    /// </summary>
	    [DataMember, ApiMember(Name = nameof(OneWay), DataType = "bool", IsRequired = false, Description = "OneWay-Request (as opposed to RPC call). Server does not send response to tmp-queue.")]
	    public bool OneWay { get; set; }

        /// <summary>
        /// User account object.
        /// </summary>
        [DataMember, ApiMember(Name = "UserAccount", DataType = "UserAccount", IsRequired = true, Description = "User object", ParameterType = "Body")]
        public UserAccount UserAccount { get; set; }

        /// <summary>
        /// Order
        /// </summary>
        [DataMember, ApiMember(Name = "Order", DataType = "Order", IsRequired = true, Description = "Order object", ParameterType = "Body")]
        public Order Order { get; set; }
    }
}
