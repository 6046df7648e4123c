using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Place binding ONEWAY order for logged-in user(no response to homepage, session may be expired when request is processed).
    /// </summary>
	[DataContract]
    [MqRequest(ChannelNames.OrderOneway, oneWay: true, expiry: 0)]
    [Route("/booking/placeonewayorder")]
    [Api(Description = "Place binding ONEWAY order for logged-in user(no response to homepage, session may be expired when request is processed).")]
    public class PlaceOneWayUserOrder : PlaceOrder
    {
    }
}
