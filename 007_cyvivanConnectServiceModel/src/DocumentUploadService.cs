/*
 * Upload contract. The authenticated request carries the file name, its content as a string, the
 * owner, an optional context, a group and a mail notification switch. The response returns the
 * stored document as a DocumentFile. DocumentFile is also used by the listing and fetch responses,
 * and describes a file's metadata, content, preview and owner.
 */
using ServiceStack;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	[Api("upload document file")]
	[MqRequest("etc", false, 15000, PriorityClass.MedHigh)]
	[DataContract]
	public class UploadDocument : AuthenticatedRequest<UploadDocumentResponse>
	{
		[DataMember]
		public string Filename { get; set; }
		/// <summary>
		/// File content travels as a string inside the message body, so its size adds directly to
		/// the request payload.
		/// </summary>
		[DataMember]
		public string Filedata { get; set; }
		[DataMember]
		public OwnerType OwnerType { get; set; }
		[DataMember]
		public GlobalId OwnerId { get; set; }
		[DataMember, ApiMember(Name = "ContextId", DataType = "GlobalId", Description = "Id of context (e.g. course id)", IsRequired = false)]
		public GlobalId ContextId { get; set; }
		[DataMember]
		public string Group { get; set; }

		[DataMember]
		public bool NotifyByMail { get; set; }
	}

	[DataContract]
	public class UploadDocumentResponse : ResponseBase
	{
		[DataMember]
		public DocumentFile Document { get; set; }
	}

	/// <summary>
	/// Unlike the request types, this class has no DataContract attribute. Its DataMember marks
	/// therefore do not opt members in the way they do on those types.
	/// </summary>
	public class DocumentFile
	{
		[DataMember]
		public GlobalId Id { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public string Filename { get; set; }
		[DataMember]
		public string Description { get; set; }
		/// <summary>
		/// Stored as a double, so fractional kilobyte values are kept.
		/// </summary>
		[DataMember]
		public double SizeKb { get; set; }
		[DataMember]
		public string Filetype { get; set; }
		[DataMember]
		public string Data { get; set; }
		[DataMember]
		public string DataPreview { get; set; }
		[DataMember]
		public OwnerType OwnerType { get; set; }
		[DataMember]
		public GlobalId OwnerId { get; set; }
		/// <summary>
		/// Nullable, so a file without a known upload time can be described.
		/// </summary>
		[DataMember]
		public DateTime? UploadDate { get; set; }
		[DataMember]
		public string Group { get; set; }
		[DataMember]
		public string CourseId { get; set; }
		/// <summary>
		/// Excluded from serialization, so the local path stays with the process that set it.
		/// </summary>
		[IgnoreDataMember]
		public string FilePath { get; set; }
	}
}
