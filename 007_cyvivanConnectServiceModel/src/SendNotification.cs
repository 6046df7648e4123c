/*
 * Administrative notification request with an empty response. It is exposed on an HTTP route and
 * tagged for a notifications queue. It carries a routing key, a header and body, and an optional
 * mail object.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	[Api("Send notification to cyvivan.")]
	[MqRequest("notifications", true, 0, PriorityClass.Regular)]
	[DataContract]
	[Route("/admin/notify")]
	public class SendNotification : RequestBase<SendNotificationResponse>
	{
		/// <summary>
		/// Marked NotNull as well as required. The routing key is a dotted string such as
		/// error.payments.
		/// </summary>
		[DataMember, ApiMember(Name = "RoutingKey", DataType = "string", Description = "Routing key, e.g. error.payments", IsRequired = true), NotNull]
		public string RoutingKey { get; set; }
		[DataMember, ApiMember(Name = "Header", DataType = "string", Description = "Header (mapped to mail.subject)", IsRequired = true)]
		public string Header { get; set; }
		[DataMember, ApiMember(Name = "Body", DataType = "string", Description = "Body (mapped to mail body)", IsRequired = true)]
		public string Body { get; set; }
		/// <summary>
		/// Optional. Header and Body are still marked required even when a Mail object is given.
		/// </summary>
		[DataMember, ApiMember(Name = "Mail", DataType = "SendEmail", Description = "Object used to generate mail. Body and header will be ignored.", IsRequired = false)]
		public SendEmail Mail { get; set; }
	}

	[DataContract]
	public class SendNotificationResponse : ResponseBase
	{
	}
}
