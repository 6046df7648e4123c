using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    ///     Sets or archives a mail template in database correspodinding to user input.
    /// </summary>
    [Api("Save mail template")]
    [Route("/config/template/mail/set")]
    [Route("/config/template/mail/set/{Culture}/{Name}")]
    [DataContract]
    [MqRequest("maintenance")]
    public class SetMailTemplate : RequestBase<SetMailTemplateResponse>
    {
        /// <summary>
        /// Template name (filename without extension)
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// EmailTemplate
        /// </summary>
        [DataMember]
        public EmailTemplate Template { get; set; }

        /// <summary>
        /// DbChangeAction
        /// </summary>
        [DataMember]
        public DbChangeAction DbChangeAction { get; set; }

    }


    /// <summary>
    /// Carries no data. The caller only learns whether the call returned.
    /// </summary>
    [DataContract]
    public class SetMailTemplateResponse
    {
    }
}
