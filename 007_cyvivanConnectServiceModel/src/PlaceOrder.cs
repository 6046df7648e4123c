/*
 * Request that submits an Order for booking at /booking/placeorder and is answered with
 * PlaceOrderResponse unless OneWay asks for no reply.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [ApiAttribute("Place binding order")]
    [Route("/booking/placeorder")]
    [DataContract]
    [MqRequest("order", true, 60000, 1)]
    public class PlaceOrder : AuthenticatedRequest<PlaceOrderResponse>, IHasOneWay, IHasOwnerId
    {
        [ApiMember(Name = "OneWay", DataType = "bool", Description = "OneWay-Request (as opposed to RPC call). Server does not send response to tmp-queue.", IsRequired = false)]
        [DataMember]
        public bool OneWay { get; set; }

        [ApiMember(Name = "Order", DataType = "Order", Description = "Order object", IsRequired = true, ParameterType = "Body")]
        [DataMember]
        public Order Order { get; set; }

        /// <summary>
        /// The request's owner is the order's user account; without an order it returns
        /// GlobalId.Empty instead of dereferencing null.
        /// </summary>
        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId
        {
            get
            {
                if (Order == null)
                    return GlobalId.Empty;

                return Order.UserAccountId;
            }
        }
    }
}
