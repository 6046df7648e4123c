/*
 * Reply to the authenticated ping, holding a message text and the time it was sent.
 */
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	[DataContract]
	public class PingAuthenticatedResponse : ResponseBase
	{
		[DataMember]
		public string Message { get; set; }
		[DataMember]
		public DateTime SendAt { get; set; }
	}
}
