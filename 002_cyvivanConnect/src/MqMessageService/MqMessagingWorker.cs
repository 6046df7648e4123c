/*
 * Starts one RabbitMQ consumer per enabled subscription and then waits until cancellation. Run
 * first loops until a connection exists. For each subscription it opens a channel, declares the
 * exchange and queue, binds the routing keys, limits prefetch and attaches an
 * MqQueueingBasicConsumer that carries the shared state and the configured request handler.
 * Channels and the connection are kept only so that Dispose can close them. Setup does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;
using ServiceStack.Logging;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.MqMessageService
{
    /// <summary>
    /// The RabbitMQ consumers of the bus configuration: one channel per enabled subscription, its
    /// request queue bound to the exchange with the subscription's routing keys, consumed until the
    /// token is cancelled. While the broker cannot be reached, the connection is tried again every
    /// 30 s; a lost connection recovers by itself (ConnectionFactory.AutomaticRecoveryEnabled).
    /// </summary>
    public class MqMessagingWorker : IMessagingWorker, IDisposable
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(MqMessagingWorker));
        private const int RECONNECT_DELAY_MS = 30000;

        private readonly MqBusConfiguration _busConfig;
        private readonly cyvivanConnectState _state;
        private readonly List<IModel> _channels = new List<IModel>();
        private IConnection _connection;

        public MqMessagingWorker(MqBusConfiguration busConfig, cyvivanConnectState state)
        {
            _busConfig = busConfig;
            _state = state;
        }

        public string Name => "RabbitMQ request consumers";

        public void Setup(CancellationToken token)
        {
        }

        public async Task Run(CancellationToken token)
        {
            // Only BrokerUnreachableException is retried; any other failure ends Run. Cancelling
            // during the delay throws from Task.Delay before any consumer starts.
            while (_connection == null)
            {
                try
                {
                    _connection = _busConfig.ConnectionFactory.CreateConnection();
                }
                catch (BrokerUnreachableException ex)
                {
                    s_log.Warn($"MQ server {_busConfig.ConnectionFactory.HostName}:{_busConfig.ConnectionFactory.Port} not reachable, next try in {RECONNECT_DELAY_MS / 1000} s.", ex);
                    await Task.Delay(RECONNECT_DELAY_MS, token);
                }
            }

            foreach (var sub in _busConfig.Subscriptions.Where(s => !s.Disabled))
            {
                var channel = _connection.CreateModel();
                _channels.Add(channel);
                // A positive RequestTtl becomes the queue's x-message-ttl argument; zero or less
                // declares the queue without arguments.
                var arguments = sub.RequestTtl > 0 ? new Dictionary<string, object> { { "x-message-ttl", sub.RequestTtl } } : null;
                channel.ExchangeDeclare(sub.Exchange, ExchangeType.Direct, durable: true);
                // The queue is declared neither exclusive nor auto-delete; its durability comes
                // from the subscription.
                channel.QueueDeclare(sub.RequestQueue, sub.RequestDurable, false, false, arguments);
                foreach (var routingKey in sub.DirectBindings)
                    channel.QueueBind(sub.RequestQueue, sub.Exchange, routingKey);
                // No size limit, and at most PrefetchCount unacknowledged deliveries at a time,
                // applied per consumer.
                channel.BasicQos(0, sub.PrefetchCount, false);
                // autoAck is false, so each delivery counts against the prefetch limit until it is
                // acknowledged on this channel.
                channel.BasicConsume(sub.RequestQueue, false, new MqQueueingBasicConsumer(channel, _state, sub.ToString(), _busConfig.RequestHandler, sub));
                s_log.Info($"{sub} consumes {string.Join(", ", sub.DirectBindings)}.");
            }

            // Run stays pending until cancellation, which surfaces as an exception from
            // Task.Delay; deliveries meanwhile reach the consumers.
            await Task.Delay(Timeout.Infinite, token);
        }

        public void Dispose()
        {
            // Channels are closed before the connection. Clearing the list and nulling the field
            // make a second Dispose do nothing.
            foreach (var channel in _channels)
                channel.Dispose();
            _channels.Clear();
            _connection?.Dispose();
            _connection = null;
        }
    }
}
