using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Return specific mail template
    /// </summary>
    [DataContract]
    [Route("/config/template/mail")]
    [Route("/config/template/mail/{Culture}/{Name}")]
    [MqRequest(ChannelNames.Maintenance, oneWay: false, allowRetry: true, maxRetries: 5)]
    [Api(Description = "Return specific mail template")]
    public class GetMailTemplate : RequestBase<GetMailTemplateResponse>
    {
        /// <summary>
        /// Name of the template
        /// </summary>
        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// Response dto.
    /// </summary>
    [DataContract]
    public class GetMailTemplateResponse
    {
        /// <summary>
        /// Template.
        /// </summary>
        [DataMember]
        public EmailTemplate Template { get; set; }
    }
}
