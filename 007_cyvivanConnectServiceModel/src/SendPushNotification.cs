/*
 * Push notification job used both as a queued request and as a database row; the Alias attribute
 * maps it to the table in TABLE_NAME. Its serialized and stored fields describe the template,
 * culture, data context and processing outcome. Priority, due date, attempt state and the computed
 * members carry Ignore and IgnoreDataMember, so they appear in neither form. It declares
 * ResponseBase as its return type, while a separate response type holds message id, context id,
 * template and push result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
	[Api("Send push notification. FOR INTERNAL USE ONLY!!!")]
	[MqRequest("etc", false, 15000, PriorityClass.MedHigh)]
	[DataContract]
	[Alias(TABLE_NAME)]
	public class SendPushNotification : IReturn<ResponseBase>, INotificationContent, IHasId<int>, IHasCulture, IHasDueDate, IHasContextId, IBatchableRequest
	{
		public const string TABLE_NAME = "ITEM_JOBS_PUSH";
		public const string ID_SEQ_NAME = "ITEM_JOBS_PUSH_ID_GEN";

		[DataMember]
		[ApiMember(Name = "Id", DataType = "int", Description = "MessageId", IsRequired = true)]
		[AutoIncrement]
		public int Id { get; set; }
		[DataMember]
		[ApiMember(Name = "TemplateName", DataType = "string", Description = "Template name", IsRequired = true)]
		public string TemplateName { get; set; }
		/// <summary>
		/// Serialized as Culture but stored in the column CultureName because of the Alias
		/// attribute.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Culture", DataType = "string", Description = "Culture name", IsRequired = true)]
		[Alias("CultureName")]
		public string Culture { get; set; }
		[DataMember]
		[ApiMember(Name = "DataContextId", DataType = "long", Description = "DataContextId", IsRequired = true)]
		public long DataContextId { get; set; }
		/// <summary>
		/// Holds a System.Type that describes the kind of object kept in DataContext.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "DataContextType", DataType = "type", Description = "Type of data context for generation of push notification text", IsRequired = true)]
		public Type DataContextType { get; set; }
		/// <summary>
		/// Typed as object and stored as VARCHAR(MAX) through CustomField, so the context is
		/// written as text without a length limit.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "DataContext", DataType = "object", Description = "Data context for push notification generation", IsRequired = true)]
		[CustomField("VARCHAR(MAX)")]
		public object DataContext { get; set; }
		[DataMember]
		[ApiMember(Name = "ProcessedAt", DataType = "DateTime", Description = "This push notification was processed at this time.", IsRequired = true)]
		public DateTime? ProcessedAt { get; set; }
		[DataMember]
		[ApiMember(Name = "Success", DataType = "bool", Description = "Has push notification been sent successfully?", IsRequired = true)]
		public bool Success { get; set; }
		[DataMember]
		[ApiMember(Name = "Status", DataType = "string", Description = "Status of message", IsRequired = true)]
		public string Status { get; set; }
		[DataMember]
		public string BatchId { get; set; }

		/// <summary>
		/// These members are neither serialized nor stored as columns; they live only in memory on
		/// the instance.
		/// </summary>
		[IgnoreDataMember, Ignore]
		public byte? Priority { get; set; }
		[IgnoreDataMember, Ignore]
		public DateTime? DueDate { get; set; }
		[IgnoreDataMember, Ignore]
		public bool? IsLastAttempt { get; set; }
		/// <summary>
		/// Id rendered as text, for example Id 42 gives "42". An unsaved job has Id 0 and gives
		/// "0".
		/// </summary>
		[IgnoreDataMember, Ignore]
		public string Sid => Id.ToString();
		/// <summary>
		/// Fixed values: this job is never internal and always uses SendCondition.None.
		/// </summary>
		[IgnoreDataMember, Ignore]
		public bool Internal => false;
		[IgnoreDataMember, Ignore]
		public SendCondition Condition => SendCondition.None;
	}
	/// <summary>
	/// Response holding the job's message id, its data context id, its template name and a
	/// PushNoticationResult status.
	/// </summary>
	[DataContract]
	public class SendPushNotificationResponse : ResponseBase
	{
		[DataMember]
		public int MessageId { get; set; }
		[DataMember]
		public long DataContextId { get; set; }
		[DataMember]
		public string TemplateName { get; set; }
		[DataMember]
		public PushNoticationResult Status { get; set; }
	}
}
