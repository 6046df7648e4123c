/*
 * Authenticated request and response pairs for deleting, listing and fetching documents, all with
 * the same queue attributes. Delete and fetch take lists of global ids. Listing filters by owner
 * type and id, an optional context id, a group and an optional month count, and returns
 * DocumentFile entries.
 */
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	[Api("Request files")]
	[MqRequest("etc", false, 15000, PriorityClass.MedHigh)]
	[DataContract]
	public class DeleteDocuments : AuthenticatedRequest<DeleteDocumentsResponse>
	{
		[DataMember]
		public List<GlobalId> DocumentIds { get; set; }
	}

	[DataContract]
	public class DeleteDocumentsResponse : ResponseBase
	{
	}

	[Api("Request file list")]
	[MqRequest("etc", false, 15000, PriorityClass.MedHigh)]
	[DataContract]
	public class ListDocuments : AuthenticatedRequest<ListDocumentsResponse>
	{
		[DataMember]
		public OwnerType OwnerType { get; set; }
		[DataMember]
		public GlobalId OwnerId { get; set; }

		[DataMember, ApiMember(Name = "ContextId", DataType = "GlobalId", Description = "Id of context (e.g. course id)", IsRequired = false)]
		public GlobalId ContextId { get; set; }

		[DataMember]
		public string Group { get; set; }
		/// <summary>
		/// Nullable, so leaving it out is distinct from sending zero.
		/// </summary>
		[DataMember]
		public int? Months { get; set; }
	}

	[DataContract]
	public class ListDocumentsResponse : ResponseBase
	{
		[DataMember]
		public List<DocumentFile> Documents { get; set; }
	}

	[Api("Request files")]
	[MqRequest("etc", false, 15000, PriorityClass.MedHigh)]
	[DataContract]
	public class GetDocuments : AuthenticatedRequest<GetDocumentsResponse>
	{
		[DataMember]
		public List<GlobalId> DocumentIds { get; set; }
	}

	[DataContract]
	public class GetDocumentsResponse : ResponseBase
	{
		/// <summary>
		/// Holds a single DocumentFile, while the matching request accepts a list of ids.
		/// </summary>
		[DataMember]
		public DocumentFile Document { get; set; }
	}
}
