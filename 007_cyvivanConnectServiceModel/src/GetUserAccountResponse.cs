/*
 * Reply holding the requested UserAccount plus the inherited ResponseStatus.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	[DataContract]
	public class GetUserAccountResponse : ResponseBase
	{
		[DataMember]
		public UserAccount UserAccount { get; set; }
	}
}
