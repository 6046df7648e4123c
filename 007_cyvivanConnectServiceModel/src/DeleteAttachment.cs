/*
 * Defines the request that deletes one attachment by its string id, and an empty response. Success
 * is reported through ResponseBase alone.
 */
using System;
using System.Runtime.Serialization;

using ServiceStack;

using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    [Api (Description = "Request for deleting an attachment")]
    [Route ( "/booking/attachment/delete" )]
    [DataContract]
    [MqRequest ( "order", false, 15000, 5 )]
    public class DeleteAttachment : RequestBase<DeleteAttachmentResponse>
    {
        /// <summary>
        /// Matches the string Id of AttachmentInfo returned by an upload.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "Id", DataType = "string", Description = "id of attachment", IsRequired = true)]
        public String               Id { get; set; }
    }

    [DataContract]
    public class DeleteAttachmentResponse : ResponseBase
    {
    }

}
