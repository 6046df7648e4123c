using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Alter existing order, eg. for confirmation mode. Currenty only supports change of registration level
    /// </summary>
	[DataContract]
    [MqRequest(ChannelNames.Order, oneWay: true)]
    [Api(Description = "Alter existing order, eg. for confirmation mode. Currenty only supports change of registration level")]
    public class AlterOrder : RequestBase<PlaceOrderResponse>
    {
	    /// <summary>
	    /// SuppressResponse.
	    /// </summary>
	    [DataMember, ApiMember(Name = "OneWay", DataType = "bool", IsRequired = false, Description = "OneWay-Request (as opposed to RPC call). Server does not send response to tmp-queue.")]
	    public bool OneWay { get; set; }

	    /// <summary>
	    /// Order
	    /// </summary>
	    [DataMember, ApiMember(Name = "Order", DataType = "Order", Description = "Order")]
	    public Order Order { get; set; }
    }
}
