using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Return specific preview of html report
    /// </summary>
    [DataContract]
    [Route("/config/template/report/{Culture}/{Name}/preview")]
    [Route("/config/template/report/{Culture}/{Name}/preview/{ValidationStatus}/{BookingStatus}")]
    [Api(Description = "Return specific preview of html report")]
    public class GetReportPreview : RequestBase<string>, ITemplatePreviewRequest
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
        /// Validation status for mailtemplate render
        /// </summary>
        [DataMember]
        public ValidationStatus ValidationStatus { get; set; }

        /// <summary>
        /// Booking status for mailtemplate render
        /// </summary>
        [DataMember]
        public BookingStatus BookingStatus { get; set; }
    }
}
