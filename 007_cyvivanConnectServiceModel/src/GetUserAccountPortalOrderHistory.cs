/*
 * Session-bound request for the portal order history of one user account, selected by
 * UserAccountId, which the second route can carry in its path.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request list of all portalattended courses. Can be filtered")]
    [Route("/useraccounts/courses")]
    [Route("/useraccounts/courses/{UserAccountId}")]
    [DataContract]
    [MqRequest("user", false, 15000, 5)]
    public class GetUserAccountPortalOrderHistory : AuthenticatedRequest<GetUserAccountPortalOrderHistoryResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }


        /// <summary>
        /// Public, read-only mirror of UserAccountId for IHasOwnerId. Unlike GetUserAccount, it can
        /// be read on the class itself.
        /// </summary>
        [IgnoreDataMember]
        public GlobalId OwnerId
        {
            get { return UserAccountId; }
        }
    }
}
