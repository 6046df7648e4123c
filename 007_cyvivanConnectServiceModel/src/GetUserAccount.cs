/*
 * Session-bound request for one UserAccount record, selected by UserAccountId, which the second
 * route can carry in its path. The explicit IHasOwnerId.OwnerId exposes that same id, but only
 * through the interface.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
	[Api("Request details for UserAccount record")]
	[Route("/useraccounts")]
    [Route("/useraccounts/{UserAccountId}")]
	[DataContract]
	[MqRequest("user", false , 15000, 5)]
	public class GetUserAccount : AuthenticatedRequest<GetUserAccountResponse>, IHasOwnerId
	{
		[DataMember]
		public GlobalId UserAccountId { get; set; }


		[IgnoreDataMember]
		GlobalId IHasOwnerId.OwnerId
		{
			get { return UserAccountId; }
		}
	}
}
