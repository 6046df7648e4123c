/*
 * Request and empty response for approving a document as an authenticated caller. The request
 * names the document and its owner and adds a header, a note and signature data. It can also ask
 * for a follow-up action, given as an action kind plus a loosely typed parameter dictionary.
 */
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	[Api("Send approval (e.g. in case of contract)")]
	[MqRequest("etc", false, 15000, PriorityClass.MedHigh)]
	[DataContract]
	public class ApproveDocument : AuthenticatedRequest<ApproveDocumentResponse>, IHasOwnerId
	{
		[DataMember]
		public GlobalId DocumentId { get; set; }
		/// <summary>
		/// Satisfies IHasOwnerId for this request.
		/// </summary>
		[DataMember]
		public GlobalId OwnerId { get; set; }
		[DataMember]
		public string Header { get; set; }
		[DataMember]
		public string Note { get; set; }
		[DataMember]
		public string SignatureData64 { get; set; }
		/// <summary>
		/// Documented as ActionHint but serialized under the property name ActionKind.
		/// </summary>
		[DataMember, ApiMember(Name = "ActionHint", DataType = "ApproveDocumentAction", Description = "Perform additional action after approving the document.", IsRequired = true)]
		public ApproveDocumentAction ActionKind { get; set; }
		/// <summary>
		/// Values are typed as object, so each action's parameters can differ in shape.
		/// </summary>
		[DataMember, ApiMember(Name = "ActionParams", DataType = "Dictionary<string,object>", Description = "Parameters for optional action.", IsRequired = true)]
		public Dictionary<string, object> ActionParams { get; set; }

	}

	[DataContract]
	public class ApproveDocumentResponse : ResponseBase
	{
	}
}
