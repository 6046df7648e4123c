/*
 * Serializable error record tying an exception to its vendor, client, time of occurrence and
 * web-service version, together with the request and response involved.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class ExceptionInfo
    {
        [DataMember]
        [ApiMember(Name = "VendorId", IsRequired = true, Description = "Vendor id", DataType = "string")]
        public string VendorId { get; set; }

        [ApiMember(Name = "ClientId", DataType = "string", Description = "client id", IsRequired = true)]
        [DataMember]
        public string ClientId { get; set; }

        /// <summary>
        /// Non-nullable DateTime, so an unset value is DateTime.MinValue.
        /// </summary>
        [ApiMember(Name = "Date", DataType = "DateTime", Description = "Date of occurence", IsRequired = true)]
        [DataMember]
        public DateTime Date { get; set; }

        [ApiMember(Name = "WsVersion", DataType = "string", Description = "version of webservice under which error occured.", IsRequired = true)]
        [DataMember]
        public string WsVersion { get; set; }

        /// <summary>
        /// Typed as object, like Request and Response, so any value can be attached; the ApiMember
        /// DataType only documents the expected kind and is not enforced.
        /// </summary>
        [ApiMember(Name = "Exception", DataType = "Exception", Description = "exception", IsRequired = true)]
        [DataMember]
        public object Exception { get; set; }

        [ApiMember(Name = "Request", DataType = "object", Description = "request object", IsRequired = true)]
        [DataMember]
        public object Request { get; set; }

        [ApiMember(Name = "Response", DataType = "object", Description = "response object.", IsRequired = true)]
        [DataMember]
        public object Response { get; set; }

    }
}
