/*
 * Defines the messages for uploading a file attachment and the record describing a stored
 * attachment. A client sends AddAttachment, or AddUserAttachment with session data, carrying the
 * file as a base64 string plus its metadata. The Attachment property turns those request fields
 * into an AttachmentInfo. AddAttachmentResponse returns that AttachmentInfo, which has further
 * fields (Id, OcrText, FullPath, validation status) that the request itself does not carry.
 */
using System;
using System.Runtime.Serialization;

using ServiceStack;

using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Metadata of one attachment as returned by the service. It holds no file content, only where
    /// the archived copy lives (FullPath) and any extracted text.
    /// </summary>
    public class AttachmentInfo
    {
        [DataMember]
        [ApiMember (Name = "AttachmentInfo", DataType = "AttachmentInfo", Description = "attachment id", IsRequired = true)]
        public String               Id { get; set; }

        [DataMember]
        [ApiMember (Name = "FileName", DataType = "string", Description = "FileName of source file", IsRequired = true)]
        public String               FileName { get; set; }

        [DataMember]
        [ApiMember (Name = "PersonId", DataType = "GlobalId", Description = "person id", IsRequired = true)]
        public GlobalId             PersonId { get; set; }

        [DataMember]
        [ApiMember (Name = "CourseId", DataType = "GlobalId", Description = "CourseId", IsRequired = false)]
        public GlobalId             CourseId { get; set; }

        [DataMember]
        [ApiMember (Name = "Purpose", DataType = "string", Description = "purpose", IsRequired = true)]
        public String               Purpose { get; set; }

        [DataMember]
        [ApiMember (Name = "Note", DataType = "string", Description = "note", IsRequired = false)]
        public String               Note { get; set; }

        [DataMember]
        [ApiMember (Name = "OcrText", DataType = "string", Description = "ocr result text", IsRequired = false)]
        public String               OcrText { get; set; }

        /// <summary>
        /// Set to ValidationStatus.Unknown when built from an AddAttachment request.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "ValidationStatus", DataType = "ValidationStatus", Description = "ValidationStatus", IsRequired = false)]
        public ValidationStatus     ValidationStatus { get; set; }

        [DataMember]
        [ApiMember (Name = "Path", IsRequired = true, Description = "Full path of archived file", DataType = "string")]
        public String               FullPath { get; set; }

        /// <summary>
        /// Computed from FileName and kept out of serialization. GetExtension returns the last
        /// extension with its dot, so "scan.tar.gz" becomes ".gz" and then "gz". A name without an
        /// extension gives "". FileName must not be null, because GetExtension then returns null
        /// and the Replace call throws.
        /// </summary>
        [IgnoreDataMember]
        public String               FileExtension { get { return System.IO.Path.GetExtension(FileName).Replace(".", "" );} }
    }

    /// <summary>
    /// Request to upload a file
    /// </summary>
    [Api (Description = "Request for uploading an attachment")]
    [Route ( "/user/attachment/upload" )]
    [DataContract]
    [MqRequest ( "user", false, 60000, 5 )]
    public class AddUserAttachment : AddAttachment, IAuthenticatedRequest
    {
        /// <summary>
        /// The only member this subclass adds. The rest of the upload, and the Attachment mapping,
        /// come from AddAttachment.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "Session", DataType = "SessionData", Description = "Authenfication-Data for current request. Contains sessionId and UserAccountId.", IsRequired = true)]
        public SessionData          Session { get; set; }
    }


    /// <summary>
    /// Request to upload a file
    /// </summary>
    [Api (Description = "Request for uploading an attachment")]
    [Route ( "/booking/attachment/upload" )]
    [DataContract]
    [MqRequest ( "order", false, 60000, 5 )]
    public class AddAttachment : RequestBase<AddAttachmentResponse>, IHasOneWay
    {
        [DataMember]
        [ApiMember (Name = "FileName", DataType = "string", Description = "FileName of source file", IsRequired = true)]
        public String               FileName { get; set; }

        [DataMember]
        [ApiMember (Name = "PersonId", DataType = "GlobalId", Description = "person id", IsRequired = true)]
        public GlobalId             PersonId { get; set; }

        [DataMember]
        [ApiMember (Name = "CourseId", DataType = "GlobalId", Description = "CourseId", IsRequired = false)]
        public GlobalId             CourseId { get; set; }

        [DataMember]
        [ApiMember (Name = "Purpose", DataType = "string", Description = "purpose", IsRequired = true)]
        public String               Purpose { get; set; }

        [DataMember]
        [ApiMember (Name = "Note", DataType = "string", Description = "note", IsRequired = false)]
        public String               Note { get; set; }

        /// <summary>
        /// Only a request flag. The Attachment mapping does not copy it; results would show up in
        /// AttachmentInfo.OcrText.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "Ocr", DataType = "bool", Description = "Do ocr?", IsRequired = true)]
        public Boolean              Ocr { get; set; }

        /// <summary>
        /// The file content. It is the one part of the request that the Attachment mapping leaves
        /// out.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "Data64", DataType = "string", Description = "base64 encoded data", IsRequired = true)]
        public String               Data64 { get; set; }

        /// <summary>
        /// Implements IHasOneWay. When true, the caller does not expect a reply.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "OneWay", DataType = "bool", Description = "OneWay-Request (as opposed to RPC call). Server does not send response to tmp-queue.", IsRequired = false)]
        public Boolean OneWay       { get; set; }


        /// <summary>
        /// Builds a new AttachmentInfo on each read, so edits to the returned object never flow
        /// back into the request. Id, OcrText and FullPath stay null; the caller or service fills
        /// them in.
        /// </summary>
        [IgnoreDataMember]
        public AttachmentInfo       Attachment
        {
            get
            {
                return new AttachmentInfo
                {
                    FileName = FileName,
                    Note = Note,
                    PersonId = PersonId,
                    Purpose = Purpose,
                    CourseId = CourseId,
                    ValidationStatus = ValidationStatus.Unknown
                };
            }
        }
    }

    /// <summary>
    /// Carries the AttachmentInfo of the stored file back to the caller.
    /// </summary>
    [DataContract]
    public class AddAttachmentResponse : ResponseBase
    {
        [DataMember]
        [ApiMember (Name = "Attachment", DataType = "AttachmentInfo", Description = "Attachment", IsRequired = true)]
        public AttachmentInfo               Attachment { get; set; }
    }

}
