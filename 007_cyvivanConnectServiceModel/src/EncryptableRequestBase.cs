using System.Runtime.Serialization;
using System.ComponentModel;
using ServiceStack;
using MessageQueue;
using cyvivan.ESP.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Request using one of the encryption providers for passwords and token contents. 
    /// </summary>
    /// <typeparam name="T">Response type of the service</typeparam>
    [DataContract]
    [MqRequest("etc")]
    public abstract class EncryptableRequestBase<T> : EncryptedBase, IReturn<T>, IHasCulture, IHasReplyToQueue
    {
        /// <summary>
        /// Cultur info
        /// </summary>
        [ApiMember(Name = "Culture", DataType = "string", Description = "Culture code, e.g. de-DE, en-US", IsRequired = false)]
        [DataMember]
        public string Culture { get; set; }

        /// <summary>
        /// ReplyToQueue
        /// </summary>
        [ApiMember(Name = "ReplyToQueue", DataType = "string", Description = "Name of replyTo queue, if specified", IsRequired = false)]
        [DataMember]
        public string ReplyToQueue { get; set; }
    }
}
