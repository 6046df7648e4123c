/*
 * Defines the RPC request that imports a flat list of PortalRegistration records, and a response
 * that adds nothing to ImportApiResponseBase.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    [Api (Description = "Request cancellation to a course for an attendee")]
    [DataContract]
    [MqRequest ( "user", false, 15000, 5 )]
    public class ImportPortalRegistrations: ApiRpcRequestBase< ImportPortalRegistrationsResponse >
    {
        [DataMember]
        public List<PortalRegistration> PortalRegistrations { get; set; }
    }

    [DataContract]
    public class ImportPortalRegistrationsResponse : ImportApiResponseBase
    {
    }
}
