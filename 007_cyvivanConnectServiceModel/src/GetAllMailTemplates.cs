using System.Collections.Generic;
using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Return list of all mail templates
    /// </summary>
    [DataContract]
    [Route("/config/template/mail/all")]
    [Route("/config/template/mail/all/{Culture}")]
    [MqRequest(ChannelNames.Maintenance, oneWay: false, allowRetry: true, maxRetries: 5)]
    [Api(Description = "Return list of all mail templates")]
    public class AllMailTemplates : RequestBase<AllMailTemplatesResponse>
    {
    }

    /// <summary>
    /// Response dto
    /// </summary>
    [DataContract]
    public class AllMailTemplatesResponse 
    {
        /// <summary>
        /// Templates
        /// </summary>
        [DataMember]
        public List<EmailTemplate> Templates { get; set; }
    }
}
