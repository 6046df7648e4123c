/*
 * Declares the three steps a RabbitMQ request handler supplies: building a request from a
 * delivered message and its subscription, processing it into a response object, then serializing
 * that response.
 */
using System;
using ServiceStack.Configuration;

namespace cyvivan.Connect.MqMessageService
{
    public interface IMqRequestHandler
    {
         MqRequestMessage Deserialize(ulong deliveryTag, bool redelivered, string exchange, string routingKey,
            RabbitMQ.Client.IBasicProperties props, ReadOnlyMemory<byte> body, MqSubscriptionInfo sub);

         object ProcessMessage(MqRequestMessage message);

         MqResponseMessage Serialize(MqRequestMessage message, object responseDto, RabbitMQ.Client.IBasicProperties props);
    }
}
