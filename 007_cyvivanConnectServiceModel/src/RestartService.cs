/*
 * Restart contract: the request names the service and supplies a RabbitMQ configuration with a
 * notification queue and a response queue. Each response carries one dated text message and an
 * IsLastMessage flag. Both types use [DataContract], so only their [DataMember] properties are
 * serialized.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    ///     Requests to restart the given service.
    /// </summary>
    [Api("Restart service")]
    [Route("/admin/restart")]
    [DataContract]
    [MqRequest("maintenance")]
    public class RestartService : RequestBase<RestartServiceResponse>
    {
        /// <summary>
        /// Name of service to restart
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ServiceName", IsRequired = true, Description = "Name of service to restart", DataType = "string")]
        public string ServiceName { get; set; }

        [DataMember]
        [ApiMember(Name = "RabbitMqConfig", IsRequired = true, Description = "Name of service to restart", DataType = "RabbitMqConfig")]
        public RabbitMqConfig RabbitMqConfig { get; set; }

        /// <summary>
        /// NotificationQueueName and ResponseQueueName are separate fields, so notifications and
        /// responses can be sent to different queues.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "NotificationQueueName", IsRequired = true, Description = "Queue name to receive notifications", DataType = "string")]
        public string NotificationQueueName { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseQueueName", IsRequired = true, Description = "Queue name to receive response", DataType = "string")]
        public string ResponseQueueName { get; set; }
    }

    [DataContract]
    public class RestartServiceResponse : ResponseBase
    {
        /// <summary>
        /// IsLastMessage is a plain bool, so a response that omits it reads as false.
        /// </summary>
        [DataMember]
        public bool IsLastMessage { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
