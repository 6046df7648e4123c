/*
 * Request and empty response for deleting one user account, which the second route addresses by
 * UserAccountId in the path. The explicit IHasOwnerId implementation reports that same id as the
 * owner id.
 */
#region

using System.Runtime.Serialization;
using ServiceStack;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request details for UserAccount record")]
    [Route("/useraccounts")]
    [Route("/useraccounts/{UserAccountId}/delete")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class DeleteUserAccount : AuthenticatedRequest<DeleteUserAccountResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId
        {
            get { return UserAccountId; }
        }
    }

    [DataContract]
    public class DeleteUserAccountResponse : ResponseBase
    {
    }
}
