using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using ServiceStack;
using ServiceStack.Text;

namespace cyvivan.Connect.MQ
{
    /// <summary>
    /// RabbitMQ client in the ServiceStack wire format that the service's consumers read: a request
    /// goes to the client's exchange(s) with routing key "mq:{RequestType}.inq", its reply comes back
    /// to the queue named in ReplyTo with the CorrelationId copied; a message addressed to a queue is
    /// sent through the default exchange. Bodies are text from the given serializer, sent as UTF-8.
    /// </summary>
    public class MqClient : IDisposable
    {
        private const string TYPE_HEADER = "__TypeId__";
        // Same buffer as ExportMessageExtensions.Rpc: the request expires 5 s before the caller stops
        // waiting, so no service answers a call nobody waits for any more.
        private const int API_TIMEOUT_BUFFER_MS = 5000;

        private readonly MqChannelFactory _factory;
        private readonly string[] _exchanges;
        private readonly Func<object, string> _serializer;
        private readonly Func<string, Type, object> _deserializer;
        private readonly object _publishLock = new object();
        private IModel _publishChannel;

        /// <param name="defaultExchange">Name of the exchange to use or empty to use the default exchange.</param>
        public MqClient(MqChannelFactory factory, string defaultExchange, Func<object, string> serializer, Func<string, Type, object> deserializer)
            : this(factory, new[] { defaultExchange ?? string.Empty }, serializer, deserializer)
        {
        }

        /// <param name="exchanges">Exchanges a request is sent to, each of them.</param>
        public MqClient(MqChannelFactory factory, string[] exchanges, Func<object, string> serializer, Func<string, Type, object> deserializer)
        {
            _factory = factory;
            _exchanges = exchanges;
            _serializer = serializer;
            _deserializer = deserializer;
            _publishChannel = factory.CreateChannel();
        }

        /// <summary>
        /// Sends a message to the queue <paramref name="replyTo"/>; without a queue, to the message
        /// type's in-queue "mq:{Type}.inq" on the client's exchanges.
        /// </summary>
        public void Publish(object response, string replyTo, string correlationId = null)
        {
            lock (_publishLock)
            {
                var props = CreateProperties(_publishChannel, response, null, correlationId, null);
                Send(_publishChannel, response, replyTo, props);
            }
        }

        /// <summary>
        /// Sends the request and waits for its reply on a temporary queue; throws a
        /// <see cref="TimeoutException"/> when none came within <paramref name="timeoutMs"/>.
        /// An error reply is returned as <typeparamref name="T"/> with its ResponseStatus.
        /// </summary>
        public async Task<T> RpcCall<T>(IReturn<T> request, int timeoutMs = 30000)
        {
            using (var channel = _factory.CreateChannel())
            {
                var reply = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                var consumer = new EventingBasicConsumer(channel);
                consumer.Received += (sender, e) =>
                {
                    try
                    {
                        reply.TrySetResult((T)_deserializer(Encoding.UTF8.GetString(e.Body.ToArray()), typeof(T)));
                    }
                    catch (Exception ex)
                    {
                        reply.TrySetException(ex);
                    }
                };

                // Server-named, exclusive and auto-deleted: gone with the channel.
                var replyQueue = channel.QueueDeclare().QueueName;
                channel.BasicConsume(replyQueue, true, consumer);

                int? expirationMs = timeoutMs > API_TIMEOUT_BUFFER_MS ? timeoutMs - API_TIMEOUT_BUFFER_MS : (int?)null;
                var props = CreateProperties(channel, request, replyQueue, Guid.NewGuid().ToString(), expirationMs);
                Send(channel, request, null, props);

                if (await Task.WhenAny(reply.Task, Task.Delay(timeoutMs)).ConfigureAwait(false) != reply.Task)
                {
                    throw new TimeoutException($"No reply to {request.GetType().Name} within {timeoutMs} ms.");
                }

                return await reply.Task.ConfigureAwait(false);
            }
        }

        private IBasicProperties CreateProperties(IModel channel, object dto, string replyTo, string correlationId, int? expirationMs)
        {
            var typeName = dto.GetType().Name;
            var props = channel.CreateBasicProperties();
            props.MessageId = Guid.NewGuid().ToString();
            props.Timestamp = new AmqpTimestamp(DateTime.Now.ToUnixTime());
            props.Priority = 0;
            props.ContentType = "application/json";
            props.Headers = new Dictionary<string, object> { [TYPE_HEADER] = typeName };
            props.Type = typeName;

            if (!string.IsNullOrEmpty(replyTo))
                props.ReplyTo = replyTo;
            if (correlationId != null)
                props.CorrelationId = correlationId;
            if (expirationMs.HasValue)
                props.Expiration = expirationMs.ToString();

            return props;
        }

        private void Send(IModel channel, object dto, string queue, IBasicProperties props)
        {
            var body = Encoding.UTF8.GetBytes(_serializer(dto));

            if (!string.IsNullOrEmpty(queue))
            {
                channel.BasicPublish(string.Empty, queue, props, body);
                return;
            }

            var routingKey = "mq:" + dto.GetType().Name + ".inq";
            foreach (var exchange in _exchanges.DefaultIfEmpty(string.Empty))
            {
                channel.BasicPublish(exchange, routingKey, props, body);
            }
        }

        public void Dispose()
        {
            lock (_publishLock)
            {
                _publishChannel?.Dispose();
                _publishChannel = null;
            }
        }
    }
}
