using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Place binding order with legacy xml (LISSY.Webservice). Request DTO is used only for internal purposes.
    /// </summary>
	[DataContract]
    [Route("/booking/placelegacyorder")]
    [Api(Description = "Place binding order with legacy xml (LISSY.Webservice). Request DTO is used only for internal purposes.")]
    public class PlaceLegacyOrder : RequestBase<List<PlaceOrderResponse>>, IHasOneWay
    {
	    /// <summary>
	    /// SuppressResponse.
	    /// </summary>
	    [DataMember, ApiMember(Name = "SuppressResponse", DataType = "bool", IsRequired = false, Description = "OneWay-Request (as opposed to RPC call). Server does not send response to tmp-queue.")]
	    public bool OneWay { get; set; }

        /// <summary>
        /// List of orderes
        /// </summary>
        [DataMember, ApiMember(Name = "UserAccount", DataType = "List of PlaceGuestOrders", IsRequired = true, Description = "List of guest orders", ParameterType = "Body")]
        public List<PlaceGuestOrder> GuestOrders { get; set; }
    }
}
