using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Base class for requests.
    /// </summary>
    /// <typeparam name="T">Result type</typeparam>
    [DataContract, MqRequest("etc", false, 15000, 5), Api("Request course details for single course")]
    public abstract class RequestBase<T> : IReturn<T>, IHasCulture, IRequestExecutionStats, IHasReplyToQueue
    {
        /// <summary>
        /// Culture code, e.g. de-DE.
        /// </summary>
        [DataMember, ApiMember(Name = "Culture", DataType = "string", Description = "Culture code, e.g. de-DE, en-US", IsRequired = false)]
        public string Culture { get; set; }

        /// <summary>
        /// Request timeout in seconds.
        /// </summary>
        [DataMember, ApiMember(Name = "Timeout", IsRequired = false, Description = "Timeout in seconds", DataType = "long")]
        public long Timeout { get; set; }

        /// <summary>
        /// For internal use only: name of the reply-to queue, if specified.
        /// </summary>
        [ApiMember(Name = "ReplyToQueue", DataType = "string", Description = "For internal use only: Name of replyTo queue, if specified", IsRequired = false)]
        public string ReplyToQueue { get; set; }

        /// <summary>
        /// To switch on logging and other debugging features, enable the Debug flag
        /// </summary>
        [DataMember, ApiMember(Name = "Debug", IsRequired = true, Description = "Enable details logging and metrics", DataType = "bool?")]
        public bool? Debug { get; set; }
    }
}
