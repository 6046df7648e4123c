/*
 * Converts AMQP deliveries into ServiceStack messages and converts replies back into AMQP
 * messages. The consumer calls Deserialize, ProcessMessage and Serialize in that order.
 * Deserialize resolves the request type from the routing key and parses the JSON body, keeping any
 * parse error on the message. ProcessMessage runs the service and turns every failure, including
 * that stored error, into an ErrorResponse instead of throwing. Serialize writes JSON and adds a
 * type header that Spring AMQP consumers read.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using ServiceStack.Text;
using ServiceStack.Messaging;
using RabbitMQ.Client;
using System.Text;
using RabbitMQ.Client.Exceptions;
using ServiceStack.Logging;
using System.Runtime.Serialization;
using ServiceStack;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceInterface;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Collections.Generic;

namespace cyvivan.Connect.MqMessageService
{
    public class ServiceStackMqRequestHandler : IMqRequestHandler
    {
        /// <summary>
        /// Maps each request type to its IReturn&lt;T&gt; response type. Null results are cached
        /// too.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Type> _requestResponseMapper = new ConcurrentDictionary<Type, Type>();
        private static readonly ILog s_log = LogManager.GetLogger(typeof(ServiceStackMqRequestHandler));

        public MqRequestMessage Deserialize(
            ulong deliveryTag,      //Eindeutiger Zustellungszähler
            bool redelivered,       //Indikator für erneute Zustellung 
            string exchange,        //Name der Quell-Exchange
            string routingKey,      //Routingschlüssel der Nachricht
            IBasicProperties props, //Nachrichteneigenschaften
            ReadOnlyMemory<byte> body, // Der eigentliche Inhalt der Nachricht
            MqSubscriptionInfo sub)
        {
            // Throws before anything else if the routing key names no loadable type.
            var requestType = ResolveRequestType(routingKey, sub);
            // A missing MessageId becomes Guid.Empty, while a value that is not a GUID makes
            // Guid.Parse throw. The broker only reports a redelivery flag, so RetryAttempts is 0
            // or 1.
            var request = new MqRequestMessage
            {
                Id = props.MessageId == null ? Guid.Empty : Guid.Parse(props.MessageId),
                RoutingKey = routingKey,
                CreatedDate = ((int)props.Timestamp.UnixTime).FromUnixTime(),
                Priority = props.Priority,
                ReplyTo = props.ReplyTo,
                Tag = deliveryTag.ToString(),
                DeliveryTag = deliveryTag,
                RetryAttempts = redelivered ? 1 : 0,
                RequestType = requestType
            };

            // An empty body leaves Body null, which ProcessMessage rejects.
            if (!body.IsEmpty)
            {
                try
                {
                    string jsonBody = Encoding.UTF8.GetString(body.ToArray());
                    request.Body = JsonSerializer.DeserializeFromString(jsonBody, requestType);
                }
                catch (Exception ex)
                {
                    // The parse error is stored instead of thrown, so a reply can still be sent.
                    // ProcessMessage rethrows it and returns it as an ErrorResponse.
                    request.SerializationException = ex;
                }
            }

            // Runs after the body is parsed, because the session is attached to the body and
            // partly read from it.
            ExtractSessionFromMessage(props, request);

            // One-way is only decided when the sender gave no reply_to, so a message with an
            // explicit reply_to always gets a response. Example: an IReturnVoid body without
            // reply_to is one-way and no reply is published. IHasOneWay sets the flag itself.
            if (string.IsNullOrWhiteSpace(request.ReplyTo))
            {
                request.ReplyTo = sub.DefaultResponseQueue;
                if (request.Body != null)
                {
                    if (request.Body is IHasOneWay hasOneWay)
                    {
                        request.OneWay = hasOneWay.OneWay;
                    }
                    else if (request.Body is IReturnVoid)
                    {
                        request.OneWay = true;
                    }
                }
            }

            // ReplyTo is still blank here only when the subscription has no default response
            // queue. In that case a GUID CorrelationId becomes ReplyId, which Serialize writes
            // back as the reply's CorrelationId.
            if (string.IsNullOrWhiteSpace(request.ReplyTo) && !string.IsNullOrWhiteSpace(props.CorrelationId) && Guid.TryParse(props.CorrelationId, out var replyId))
            {
                request.ReplyId = replyId;
            }

            // The Error header holds a JSON ResponseStatus. Header values may arrive as byte
            // arrays, so those are decoded as UTF-8 first.
            if(props.Headers != null && props.Headers.TryGetValue("Error", out var error) && error != null){
                var strError = error is byte[] byteErr ? System.Text.Encoding.UTF8.GetString(byteErr) : error.ToString();
                request.Error =  strError.FromJson<ResponseStatus>();
            }

            return request;
        }

        /// <summary>
        /// Header that carries a JWT for the request's session.
        /// </summary>
        private static readonly string OAUTH_TOKEN_HEADER = "__OAuthBearerToken__";
        /// <summary>
        /// Header that Spring AMQP reads to pick the class a JSON message is converted into.
        /// </summary>
        private static readonly string SPRING_AMQP_TYPE_HEADER = "__TypeId__";
        /// <summary>
        /// Die Antwort wird als JSON serialisiert und die MQ-Properties der Antwortnachricht werden gesetzt.
        /// pipeline: JSON -> _Request -> IMessage&lt;Request&gt; -> invoke service -> IMessage&lt;Response&gt; -> _Response -> JSON
        /// </summary>
        /// <param name="message">Request-Nachricht</param>
        /// <param name="responseDto">Response Dto</param>
        /// <param name="props">MQ properties</param>
        /// <returns>MQResponse mit Properties</returns>
        public MqResponseMessage Serialize(MqRequestMessage message, object responseDto, IBasicProperties props)
        {
            var jsonBody = JsonSerializer.SerializeToString(responseDto);
            var response = new MqResponseMessage();
            response.ReplyToQueue = message.ReplyTo;
            response.ReplyToExchange = "";
            response.DeliveryTag = message.DeliveryTag;
            response.Body = Encoding.UTF8.GetBytes(jsonBody);
            response.Properties = props;

            // The properties may come without headers, so the dictionary is created before the
            // type header is written.
            if (props.Headers == null)
            {
                props.Headers = new Dictionary<string, object>();
            }

            // A null or error reply is labelled with the request's declared response type, so a
            // typed listener can still read it. Without IReturn<T> the label is "ErrorResponse".
            // Example: a failing request that implements IReturn<OrderResponse> is labelled
            // "OrderResponse" over an ErrorResponse body.
            if(responseDto == null || responseDto is ErrorResponse)
            {
                var responseType = ResolveResponseType(message.RequestType);
                if (responseType == null)
                {
                    var errorResponseTypeName = typeof(ErrorResponse).Name;
                    props.Headers[SPRING_AMQP_TYPE_HEADER] = errorResponseTypeName;
                    props.Type = errorResponseTypeName;
                }
                else
                {
                    var responseName = responseType.Name;
                    props.Headers[SPRING_AMQP_TYPE_HEADER] = responseName;
                    props.Type = responseName;
                }
            }
            else
            {
                var responseName = responseDto.GetType().Name ;
                props.Headers[SPRING_AMQP_TYPE_HEADER] = responseName;
                props.Type = responseName;
            }

            // The reply reuses the request's message id, creation time and priority, with the
            // priority cast to a byte.
            props.MessageId = message.Id.ToString();
            props.Timestamp = new AmqpTimestamp(message.CreatedDate.ToUnixTime());
            props.Priority = (byte)message.Priority;
            props.ContentType = "application/json";

            if (message.ReplyTo != null)
            {
                props.ReplyTo = message.ReplyTo;
            }

            if (message.ReplyId != null)
            {
                props.CorrelationId = message.ReplyId.ToString();
            }
            return response;
        }

        protected virtual Type ResolveRequestType(string routingKey, MqSubscriptionInfo sub)
        {
            // Expects routing keys of the form "mq:<TypeName>.inq", as bound by
            // RegisterRequestsFromAssembly. Example: "mq:CreateOrder.inq" with Namespace "X" loads
            // "X.CreateOrder, <AssemblyName>". A key that does not match gives an empty name, no
            // type and the exception below.
            var rx = new Regex("^mq:([^\\.]+).inq$");
            var m = rx.Match(routingKey);

            string type = m.Groups[1].Value;
            var requestType = Type.GetType($"{sub.Namespace}.{type}, {sub.AssemblyName}");
            if (requestType == null)
                throw new Exception("Could not extract request type from routing key of incoming message.");
            return requestType;
        }

        protected virtual Type ResolveResponseType(Type requestType)
        {
            return _requestResponseMapper.GetOrAdd(
                requestType,
                (t) =>
                {
                    // Covers a request type that is itself IReturn<T>. Otherwise the first
                    // IReturn<T> found among its interfaces decides, and a type with none maps to
                    // null.
                    if (t.IsInterface && t.IsGenericType &&
                     t.GetGenericTypeDefinition() == typeof(IReturn<>))
                    {
                        return t.GetGenericArguments()[0];
                    }

                    foreach (var iType in t.GetInterfaces())
                    {
                        if (iType.IsGenericType &&
                            iType.GetGenericTypeDefinition() == typeof(IReturn<>))
                        {
                            return iType.GetGenericArguments()[0];
                        }
                    }
                    return null;
                });
        }

        public object ProcessMessage(MqRequestMessage message)
        {
            try
            {
                // A body parse error from Deserialize is rethrown so the catch below turns it into
                // an ErrorResponse.
                if (message.SerializationException != null)
                {
                    throw message.SerializationException;
                }

                if (message.Body == null)
                {
                    throw new InvalidOperationException("Message body missing. Pass at least '{}' in case of empty request.");
                }

                //Aufruf des Services
                var response = HostContext.ServiceController
                  .ExecuteMessage(message);

                //Prüfen, ob die Antwort ein ErrorResponse object ist oder eine Exception
                if (response.IsErrorResponse())
                {
                    // A status with an error code is wrapped as it is. Otherwise an exception
                    // response gets a status built from its type name and message; for example,
                    // ArgumentException("bad id") gives ErrorCode "ArgumentException" and Message
                    // "bad id". Any other error response is returned unchanged.
                    var errorResponse = response.GetResponseStatus();
                    if (errorResponse != null && errorResponse.ErrorCode != null)
                    {
                        return new ErrorResponse
                        {
                            ResponseStatus = errorResponse
                        };
                    }
                    else
                    {
                        var error = response as Exception;
                        if (error != null)
                        {
                            var status = new ResponseStatus
                            {
                                ErrorCode = error.GetType().Name,
                                Message = error.Message
                            };
                            return new ErrorResponse
                            {
                                ResponseStatus = status
                            };
                        }
                    }
                }
                return response;
            }
            catch (Exception ex)
            {
                // Nothing is rethrown here: every failure leaves as an ErrorResponse built from
                // the exception, so the consumer always has a reply to send.
                s_log.Error("ERROR", ex);
                var responseStatus = ex.ToResponseStatus();
                return new ErrorResponse
                {
                    ResponseStatus = responseStatus
                };
            }
        }

        private static void ExtractSessionFromMessage(IBasicProperties props, MqRequestMessage message)
        {
            SessionData session = null;
            // Only a token stored as a byte array is decoded. It becomes the session and is
            // attached to bodies that implement IAuthenticatedRequest.
            if (props.Headers.IsNullOrEmpty() == false && props.Headers.TryGetValue(OAUTH_TOKEN_HEADER, out var jwtToken))
            {
                if (jwtToken is byte[] jwtBytes)
                {
                    session = JwtHelper.DecodeJwt(Encoding.UTF8.GetString(jwtBytes));
                    if (message != null)
                    {
                        if (message.Body is IAuthenticatedRequest request)
                        {
                            request.Session = session;
                        }
                    }
                }
            }

            // A body with client infos and a non-empty scope sets ClientId and Scope, on the JWT
            // session if there is one, otherwise on a new session.
            if (message.Body is IClientInfos clientInfosRequest && !clientInfosRequest.Scope.IsNullOrEmpty())
            {
                session = session ?? new SessionData();
                if (!string.IsNullOrWhiteSpace(clientInfosRequest.ClientId))
                {
                    session.ClientId = clientInfosRequest.ClientId;
                }
                if (!clientInfosRequest.Scope.IsNullOrEmpty())
                {
                    session.Scope = clientInfosRequest.Scope;
                }
            }
            // Called on every delivery, with null when neither source gives a session.
            AuthExtensions.SetSessionData(session);
        }
    }
}
