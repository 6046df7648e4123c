/*
 * Session-bound request for the coming course dates of one user account, selected by
 * UserAccountId, which the second route can carry in its path.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request list of coming course dates for single UserAccount.")]
    [Route("/useraccounts/dates")]
    [Route("/useraccounts/dates/{UserAccountId}")]
    [DataContract]
    [MqRequest("user", false, 15000, 5)]
    public class GetUserAccountCourseDates : AuthenticatedRequest<GetUserAccountCourseDatesResponse>
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }
    }
}
