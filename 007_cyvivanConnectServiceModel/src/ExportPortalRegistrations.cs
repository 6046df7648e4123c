/*
 * Defines the RPC request that exports portal registrations and its response. Registrations arrive
 * grouped in lists under string keys, and the response reports one boolean result per string key.
 */
using System;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    [Api (Description = "Request to export local registrations from portal orders")]
    [DataContract]
    [MqRequest ( "requests", false, 0, 5 )]
    public class ExportPortalRegistrations: ApiRpcRequestBase< ExportPortalRegistrationsResponse >
    {
        /// <summary>
        /// Each string key maps to a list of PortalRegistration records.
        /// </summary>
        [DataMember]
        public Dictionary<String,List<PortalRegistration>> PortalRegistrations { get; set; }
    }

    [DataContract]
    public class ExportPortalRegistrationsResponse : ImportApiResponseBase
    {
        [DataMember]
        public Dictionary<String,bool> ExportResults { get; set; }
    }
}
