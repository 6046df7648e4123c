using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Return specific mail template
    /// </summary>
    [DataContract]
    [Route("/config/template/mail/{Culture}/{Name}/preview")]
    [Route("/config/template/mail/{Culture}/{Name}/preview/{ValidationStatus}/{BookingStatus}")]
    [Api(Description = "Return specific mail template")]
    public class GetMailPreview : RequestBase<string>, ITemplatePreviewRequest
    {
        /// <summary>
        /// Name of the template
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Email to send the preview to
        /// </summary>
        [DataMember]
        public string MailTo { get; set; }

        /// <summary>
        /// Courseid, userid or orderid - depends on TemplataName
        /// </summary>
        [DataMember]
        public string ContextId { get; set; }

        /// <summary>
        /// Id of mail to resend
        /// </summary>
        [DataMember, ApiMember(Name = "MailId", DataType = "int?", IsRequired = false, Description = "Id of mail to be resent")]
        public int? MailId { get; set; }

        /// <summary>
        /// Validation status for mailtemplate render
        /// </summary>
        [DataMember]
        public ValidationStatus ValidationStatus { get; set; }

        /// <summary>
        /// Booking status for mailtemplate render
        /// </summary>
        [DataMember]
        public BookingStatus BookingStatus { get; set; }

        /// <summary>
        /// Whether attachments should be included
        /// </summary>
        [DataMember]
        public bool IncludeAttachments { get; set; }

        /// <summary>
        /// Use last mailid
        /// </summary>
        [DataMember]
        public bool UseLastMailId { get; set; }
    }
}
