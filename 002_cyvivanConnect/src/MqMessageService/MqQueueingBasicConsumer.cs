/*
 * RabbitMQ consumer that runs each delivered message through an IMqRequestHandler: Deserialize,
 * then ProcessMessage, then Serialize and publish the reply unless the request is one-way. Every
 * path ends in BasicAck, including failures, so no delivery goes back to the queue. It also
 * reports consume start and channel shutdown to the shared cyvivanConnectState as a connected flag
 * and a consumer count.
 */
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using ServiceStack.Logging;
using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.MqMessageService
{
    public class MqQueueingBasicConsumer : DefaultBasicConsumer
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(MqQueueingBasicConsumer));
        private readonly IMqRequestHandler _mqRequestHandler;
        private readonly MqSubscriptionInfo _subInfo;
        private cyvivanConnectState _state;
        /// <summary>
        /// Null until the first state change, so the first SetConnectionState call always applies.
        /// </summary>
        private bool? _connected;

        public bool IsConnected => _connected.HasValue && _connected.Value;

        public string Name { get; private set; }

        public MqQueueingBasicConsumer(IModel channel, cyvivanConnectState state, string name, IMqRequestHandler requestHandler, MqSubscriptionInfo sub) : base(channel)
        {
            _state = state;
            Name = name;
            _mqRequestHandler = requestHandler;
            _subInfo = sub;
        }

        public override void HandleBasicConsumeOk(string consumerTag)
        {
            base.HandleBasicConsumeOk(consumerTag);
            SetConnectionState(connected: true);
        }

        public override void HandleBasicDeliver(string consumerTag,  //Der für den Delivery verantwortliche Comsumer 
            ulong deliveryTag,       //Eindeutiger Zustellungszähler
            bool redelivered,        //Indikator für erneute Zustellung
            string exchange,         //Name der Quell-Exchange
            string routingKey,       //Routingschlüssel der Nachricht
            IBasicProperties properties, //Nachrichteneigenschaften
            ReadOnlyMemory<byte> body)   // Der eigentliche Inhalt der Nachricht

        {
            try
            {
                // Per-delivery request items carry the message id. EndRequest in the finally block
                // clears them even when processing fails.
                ServiceStack.RequestContext.Instance.Items = new Dictionary<object, object> {
                  { "msgId", properties.MessageId }
                };


                //Nachricht deserialisieren -> der Inhalt der Nachricht wird deserialisiert
                var request = _mqRequestHandler.Deserialize(deliveryTag, redelivered, exchange, routingKey, properties, body, _subInfo);
                //Nachricht verarbeiten -> der Request wird an den MqRequestHandler weitergeleitet und dort verarbeitet. Die Antwort wird in response gespeichert
                var response = _mqRequestHandler.ProcessMessage(request);

                if (!request.OneWay)
                {
                    //Nachricht bestätigen
                    lock (Model)
                    {
                        try
                        {
                            var respProps = this.Model.CreateBasicProperties();
                            // The incoming CorrelationId is copied first, and Serialize overwrites
                            // it only when the request carries a ReplyId.
                            respProps.CorrelationId = properties.CorrelationId;
                            var mqResponse = _mqRequestHandler.Serialize(request, response, respProps);
                            // With an empty exchange name, the default exchange routes the reply
                            // to the queue named ReplyToQueue. Mandatory is false, so a reply that
                            // cannot be routed is dropped.
                            this.Model.BasicPublish(mqResponse.ReplyToExchange, mqResponse.ReplyToQueue, false, respProps, mqResponse.Body);
                            this.Model.BasicAck(request.DeliveryTag, false);
                        }
                        catch (Exception ex)
                        {
                            s_log.Error("Could not send response to mq server!", ex);
                            // A failed reply still acks the request, so it is not redelivered. The
                            // return still runs the outer finally block.
                            Model.BasicAck(request.DeliveryTag, false);
                            return;
                        }
                    }
                }
                else
                {
                    s_log.Debug("OneWay message -> skip sending response to mq server.");
                    lock (Model)
                    {
                        Model.BasicAck(deliveryTag, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Deserialize throws when the routing key names no known type, so such messages
                // end up here and are acked and dropped.
                s_log.Error("An unexpected error occured while processing mq message.", ex);
                lock (Model)
                {
                    Model.BasicAck(deliveryTag, false);
                }
            }
            finally
            {
                ServiceStack.RequestContext.Instance.EndRequest();
            }
        }

        private void SetConnectionState(bool connected)
        {
            // Only a real change is applied, so repeated shutdown events decrement the consumer
            // count once. MqServerConnected holds the state of whichever consumer changed last.
            if (!_connected.HasValue || _connected.Value != connected)
            {
                _state.MqServerConnected = connected;
                _connected = connected;
                if (connected)
                    _state.IncrementMqConsumers();
                else
                    _state.DecrementMqConsumers();
            }
        }

        public override void HandleModelShutdown(object model, ShutdownEventArgs reason)
        {
            SetConnectionState(false);
            base.HandleModelShutdown(model, reason);
        }
    }
}
