/*
 * Describes the client that issued an order: its frontend name and version, plus the versions of
 * the API and web service that processed it. All four members are optional strings, documented for
 * ServiceStack API metadata.
 */
using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Client who issues the order to REST-Service
    /// </summary>
    [DataContract]
    public class OrderChannel
    {
        /// <summary>
        /// Free-text name; the listed values come only from the API description and are not
        /// enforced.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FrontendName", DataType = "string", Description = "Name of the  frontend (web,spa,kiosk,monitor)", IsRequired = false)]
        public string FrontendName { get; set; }


        [DataMember]
        [ApiMember(Name = "FrontendVersion", DataType = "string", Description = "Version of the issuing frontend (spa,cms,monitor)", IsRequired = false)]
        public string FrontendVersion { get; set; }


        [DataMember]
        [ApiMember(Name = "ApiVersion", DataType = "string", Description = "Version of the processing api", IsRequired = false)]
        public string ApiVersion { get; set; }


        [DataMember]
        [ApiMember(Name = "WsVersion", DataType = "string", Description = "Version of the processing webservice", IsRequired = false)]
        public string WsVersion { get; set; }
    }
}
