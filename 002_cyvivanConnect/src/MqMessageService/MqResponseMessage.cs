/*
 * Reply built by Serialize. The consumer publishes Body with Properties to ReplyToQueue through
 * ReplyToExchange.
 */
using RabbitMQ.Client;

namespace cyvivan.Connect.MqMessageService
{
    public class MqResponseMessage
    {
        public string ReplyToExchange { get; set; }

        public string ReplyToQueue { get; set; }

        public ulong DeliveryTag { get; set; }

        public byte[] Body { get; set; }

        public IBasicProperties Properties { get; set; }
    }
}
