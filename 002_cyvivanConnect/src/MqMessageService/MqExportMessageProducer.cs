/*
 * Publishes JSON messages to RabbitMQ exchanges and polls queues for JSON replies, using one
 * connection and channel opened in the constructor. Publish stamps each message with an id, a
 * timestamp, the type name and the user, and can gzip the body. CreateTempQueue declares
 * broker-named queues that a caller can pass as replyTo; queues kept for cleanup are deleted in
 * Dispose before the channel and connection close. The "v3_global" virtual host changes queue
 * auto-delete and the content-encoding property.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using RabbitMQ.Client;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.Text;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.MqMessageService
{
    internal class MqExportMessageProducer : IExportMessageProducer, IDisposable
    {
        private bool _isDisposed;
        private IConnection _connection;
        private string _virtualHost;
        private IModel _channel;
        private readonly List<string> _tempQueues = new List<string>();
        private readonly string _username;

        public MqExportMessageProducer(ConnectionFactory connectFactory)
        {
            this._connection = connectFactory.CreateConnection();
            this._virtualHost = connectFactory.VirtualHost;
            this._channel = _connection.CreateModel();
            this._username = connectFactory.UserName;
        }

        public void Publish<T>(string exchange, string routingKey, T dto, bool compress = false,
            string replyTo = null, int? expirationMs = null) where T : class, new()
        {
            var properties = _channel.CreateBasicProperties();
            properties.MessageId = Guid.NewGuid().ToString();
            properties.Timestamp = new AmqpTimestamp(DateTime.Now.ToUnixTime());
            properties.Priority = 0;
            properties.ContentType = "application/json";

            // A null or non-positive value leaves Expiration unset; 5000 becomes a per-message TTL
            // of "5000".
            if (expirationMs > 0)
                properties.Expiration = expirationMs.ToString();

            if (properties.Headers == null)
                properties.Headers = new Dictionary<string, object>();
            
            // Only the short type name goes out, without its namespace.
            var fqTypeName = typeof(T).Name;
            properties.Headers["__TypeId__"] = fqTypeName;
            properties.Headers["__User__"] = this._username;
            properties.Type = fqTypeName;

            if (!replyTo.IsNullOrEmpty())
                properties.ReplyTo = replyTo;

            properties.ContentType = "application/json";

            
            byte[] bytes;
            if (compress)
            {
                bytes = dto.ToCompressedJsonBytes();
                // The header is set on every compressed message, but ContentEncoding only on the
                // v3 virtual host.
                properties.Headers["__Gzip__"] = true;
                if (this.TargetsApiV3)
                    properties.ContentEncoding = "gzip:utf-8";
            }
            else
            {
                bytes = Encoding.UTF8.GetBytes(dto.ToJson());
            }

            _channel.BasicPublish(exchange, routingKey, properties, bytes);
        }

        public T Receive<T>(string queue, int timeoutMs, CancellationToken cancellationToken)
        {
            // Each poll is 100 ms apart, so the wait rounds up: a timeoutMs of 250 polls at i = 0,
            // 100 and 200. Zero or less skips polling and throws at once.
            for (var i = 0; i < timeoutMs; i += 100)
            {
                cancellationToken.ThrowIfCancellationRequested();

               // autoAck acknowledges the message on fetch, so it leaves the queue even if
               // FromJson fails.
               var result = _channel.BasicGet(queue, autoAck: true);
                if (result != null)
                {
                    return Encoding.UTF8.GetString(result.Body.ToArray()).FromJson<T>();
                }

                Thread.Sleep(100);
            }

            throw new TimeoutException();
        }

        private static readonly ILog s_log = LogManager.GetLogger(typeof(MqExportMessageProducer));

        public string CreateTempQueue(bool forceCleanup = true)
        {
            // The empty name makes the broker pick one, which is returned. On the v3 host the
            // queue does not auto-delete.
            var result = this.TargetsApiV3
                            ? _channel.QueueDeclare("", durable: false, exclusive: false, autoDelete: false, arguments: null)
                            : _channel.QueueDeclare("", durable: false, exclusive: false, autoDelete: true, arguments: null);

            if (forceCleanup)
                _tempQueues.Add(result);

            return result;
        }

        /// <summary>
        /// Dispose sets _isDisposed first, so a second call does nothing.
        /// </summary>
        ~MqExportMessageProducer()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;

                // A failed delete is logged and does not stop the other deletes or the close.
                foreach (var queue in _tempQueues)
                {
                    try
                    {
                        _channel.QueueDelete(queue, ifUnused: false, ifEmpty: false);
                    }
                    catch (Exception)
                    {
                        s_log.WarnFormat("Could not delete temp queue: {0}", queue);
                    }
                }

                try
                {
                    // The using statements hold the original channel and connection, so nulling
                    // the fields still disposes both, channel first.
                    using (_connection)
                    using(_channel)
                    {
                        _channel = null;
                        _connection = null;
                    }
                }
                catch (Exception e)
                {
                    s_log.Warn("Error while disposing of MqExportMessageProducer.", e);
                }
            }
        }

        private bool TargetsApiV3 => this._virtualHost == "v3_global";
    }
}
