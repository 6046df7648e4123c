/*
 * Status query for /admin/status: the request has no parameters, and the response wraps a single
 * cyvivanConnectState object.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    ///     Show state of webservice
    /// </summary>
    [Api("Show state of webservice")]
    [Route("/admin/status")]
    [DataContract]
    [MqRequest("maintenance")]
    public class GetStatus : RequestBase<GetStatusResponse>
    {
    }

    /// <summary>
    /// Without [DataContract] on this class, every public property, Status included, is serialized.
    /// </summary>
    public class GetStatusResponse : ResponseBase
    {
        [ApiMember(Name = "Status", DataType = "cyvivanConnectState", Description = "Object containing status informationen", IsRequired = true)]
        public cyvivanConnectState Status { get; set; }
    }
}
