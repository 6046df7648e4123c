/*
 * Defines an authenticated request for one organization account by its id, and the response
 * carrying that account.
 */
using System.Runtime.Serialization;

using ServiceStack;

using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    [Api (Description = "Request details for Organization Account record")]
    [DataContract]
    [MqRequest ( "etc", false, 15000, 5 )]
    public class GetOrganizationAccount : AuthenticatedRequest<GetOrganizationAccountResponse>
    {
        [DataMember]
        public GlobalId OrganizationAccountId { get; set; }
    }

    [DataContract]
    public class GetOrganizationAccountResponse : ResponseBase
    {
        /// <summary>
        /// Null when no account is returned; check ResponseBase for the outcome.
        /// </summary>
        [DataMember]
        public OrganizationAccount OrganizationAccount { get; set; }
    }
}
