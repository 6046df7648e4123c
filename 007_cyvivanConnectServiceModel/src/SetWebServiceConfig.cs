/*
 * Configuration contract: GetConfig on /config/settings returns the current Settings, and
 * SetConfig on /admin/config/set sends a Settings object to the service. Both responses derive
 * from ResponseBase, and SetConfigResponse adds nothing to it.
 */
using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    ///     Requests current webservice configuration
    /// </summary>
    [Api("Show configuration of webservice")]
    [Route("/config/settings")]
    [DataContract]
    [MqRequest("maintenance")]
    public class GetConfig : RequestBase<GetConfigResponse>
    {
    }

    /// <summary>
    /// Without [DataContract] on this class, every public property is serialized, so Configuration
    /// is sent even without a [DataMember].
    /// </summary>
    public class GetConfigResponse : ResponseBase
    {
        [ApiMember(Name = "Settings", DataType = "cyvivanConnectConfig", Description = "Setting object")]
        public Settings Configuration { get; set; }
    }

    /// <summary>
    ///     Sets new webservice configuration
    /// </summary>
    [Api("Save configuration of webservice")]
    [Route("/admin/config/set")]
    [DataContract]
    [MqRequest("maintenance")]
    public class SetConfig : RequestBase<SetConfigResponse>
    {
        /// <summary>
        ///     Value-object containing new configuration
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Settings", DataType = "cyvivanConnectConfig", Description = "Setting object", IsRequired = true)]
        public Settings Configuration { get; set; }
    }

    public class SetConfigResponse : ResponseBase
    {
    }
}
