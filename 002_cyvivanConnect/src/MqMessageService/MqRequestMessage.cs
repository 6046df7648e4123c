/*
 * ServiceStack message extended with AMQP delivery data. DeliveryTag is used to ack, and
 * SerializationException carries a body parse failure on to ProcessMessage.
 */
using System;
using RabbitMQ.Client;
using ServiceStack;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.MqMessageService
{
    public class MqRequestMessage : ServiceStack.Messaging.Message
    {
        public Type RequestType { get; set; }

        public bool OneWay { get; set; }

        public string RoutingKey { get; set; }

        public ulong DeliveryTag { get; set; }

        public Exception SerializationException { get; set; }
    }
}
