/*
 * Request for the invoice document of one registration of a user account, returned as a
 * DocumentFile; unlike most requests here it declares no [Route] of its own.
 */
#region

using System.Runtime.Serialization;
using ServiceStack;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request details for invoice document")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class GetInvoiceDocument : AuthenticatedRequest<GetInvoiceDocumentResponse>
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        public int InternalRegistrationId { get; set; }
    }

    [DataContract]
    public class GetInvoiceDocumentResponse : ResponseBase
    {
        [DataMember]
        public DocumentFile DocumentFile { get; set; }
    }
}
