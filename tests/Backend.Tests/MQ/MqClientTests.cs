/*
 * Tests the MQ client against a real broker whose address comes from CYVIVAN_TEST_MQ. For the RPC
 * test the tests play the remote service themselves, answering on a separate connection. Publishes
 * are checked by polling a private queue with Next, because a publish returns before the message
 * is routed. The proxy test starts a small HTTP CONNECT tunnel on a local port and points the
 * client's socket factory at it. It then checks both that the message arrives and that the CONNECT
 * request names the broker and carries Basic credentials.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using cyvivan.Connect.MQ;
using cyvivan.Connect.ServiceModel;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using ServiceStack.Text;
using Xunit;

namespace Backend.Tests.MQ
{
    /// <summary>
    /// The MQ client against the private broker of scripts/mq.sh (CYVIVAN_TEST_MQ); the tests play
    /// the service on the far side, as 002's consumers do: exchange mx.servicestack, routing key
    /// mq:{Dto}.inq, reply to ReplyTo with the CorrelationId copied.
    /// </summary>
    public class MqClientTests
    {
        /// <summary>
        /// The exchange name passed to the client and bound by the fake service; the two must match
        /// for RPC requests to arrive.
        /// </summary>
        private const string EXCHANGE = "mx.servicestack";

        /// <summary>
        /// A new factory on every call; a missing variable fails the test with a clear message
        /// instead of connecting to a default host.
        /// </summary>
        private static ConnectionFactory Broker() => new ConnectionFactory
        {
            Uri = new Uri(Environment.GetEnvironmentVariable("CYVIVAN_TEST_MQ")
                          ?? throw new InvalidOperationException("CYVIVAN_TEST_MQ is not set; run scripts/test.sh")),
        };

        // The client as the updater builds it (JsonMqClient: ServiceStack.Text JSON).
        private static MqClient JsonClient(MqChannelFactory factory) => new MqClient(factory, new[] { EXCHANGE },
            obj => JsonSerializer.SerializeToString(obj), (s, t) => JsonSerializer.DeserializeFromString(s, t));

        /// <summary>
        /// Message bodies are UTF-8 JSON.
        /// </summary>
        private static string Text(BasicGetResult msg) => Encoding.UTF8.GetString(msg.Body.ToArray());

        // Waits up to 5 s for the next message: a publish returns before the broker has routed it.
        private static BasicGetResult Next(IModel channel, string queue)
        {
            // Fifty tries with 100 ms between them; autoAck removes each message as it is read, so
            // consecutive calls return consecutive messages.
            for (var i = 0; i < 50; i++, Thread.Sleep(100))
            {
                var msg = channel.BasicGet(queue, autoAck: true);
                if (msg != null)
                    return msg;
            }
            throw new TimeoutException("nothing arrived in " + queue);
        }

        [Fact]
        public async Task RpcCallGetsTheServicesReplyAndTimesOutWithoutOne()
        {
            using (var service = Broker().CreateConnection())
            using (var channel = service.CreateModel())
            using (var factory = new MqChannelFactory(Broker(), CancellationToken.None))
            using (var client = JsonClient(factory))
            {
                // Declared here so the binding below exists before the client publishes.
                channel.ExchangeDeclare(EXCHANGE, ExchangeType.Direct, durable: true);
                // Exclusive and auto-delete, so the queue disappears with the service connection.
                var queue = channel.QueueDeclare("ping.req", durable: false, exclusive: true, autoDelete: true).QueueName;
                // Requests for Ping arrive under this routing key.
                channel.QueueBind(queue, EXCHANGE, "mq:Ping.inq");
                var consumer = new EventingBasicConsumer(channel);
                // The fake service echoes Wait and the __TypeId__ header into its reply, so "pong
                // 7 Ping" proves both the body and the type header reached it. The RabbitMQ client
                // delivers string header values as byte arrays.
                consumer.Received += (s, e) =>
                {
                    var ping = JsonSerializer.DeserializeFromString<Ping>(Encoding.UTF8.GetString(e.Body.ToArray()));
                    var props = channel.CreateBasicProperties();
                    // Copying the correlation id lets the client match this reply to its pending
                    // call.
                    props.CorrelationId = e.BasicProperties.CorrelationId;
                    var typeId = Encoding.UTF8.GetString((byte[])e.BasicProperties.Headers["__TypeId__"]);
                    var reply = new PingResponse { Message = $"pong {ping.Wait} {typeId}" };
                    // Publishing to the default exchange ("") routes by queue name, so the reply
                    // goes straight to the client's ReplyTo queue.
                    channel.BasicPublish("", e.BasicProperties.ReplyTo, props, Encoding.UTF8.GetBytes(JsonSerializer.SerializeToString(reply)));
                };
                channel.BasicConsume(queue, true, consumer);

                var response = await client.RpcCall(new Ping { Wait = 7 });
                Assert.Equal("pong 7 Ping", response.Message);
                // No ResponseStatus means the call completed without an error.
                Assert.Null(response.ResponseStatus);

                // With the binding removed, the next Ping reaches no consumer, so RpcCall must
                // give up after its one-second timeout.
                channel.QueueUnbind(queue, EXCHANGE, "mq:Ping.inq");
                await Assert.ThrowsAsync<TimeoutException>(() => client.RpcCall(new Ping(), timeoutMs: 1000));
            }
        }

        [Fact]
        public void PublishSendsToTheNamedQueueWithCorrelationId()
        {
            using (var reader = Broker().CreateConnection())
            using (var channel = reader.CreateModel())
            using (var factory = new MqChannelFactory(Broker(), CancellationToken.None))
            using (var client = JsonClient(factory))
            {
                // An empty name makes the broker generate a unique queue name.
                var queue = channel.QueueDeclare("", durable: false, exclusive: true, autoDelete: true).QueueName;

                // The type property is expected to carry the DTO's class name, and the correlation
                // id to be passed through unchanged.
                client.Publish(response: new UpdateServiceResponse { Message = "Files backed up." }, replyTo: queue, correlationId: "c-1");
                // With no correlation id given, the property is expected to be absent rather than
                // empty.
                client.Publish(new RestartServiceResponse { IsLastMessage = true, Message = "restarted" }, queue);

                // The assertions expect the messages in the order they were published.
                var first = Next(channel, queue);
                Assert.Equal("c-1", first.BasicProperties.CorrelationId);
                Assert.Equal("UpdateServiceResponse", first.BasicProperties.Type);
                Assert.Equal("Files backed up.", JsonSerializer.DeserializeFromString<UpdateServiceResponse>(Text(first)).Message);

                var second = Next(channel, queue);
                Assert.False(second.BasicProperties.IsCorrelationIdPresent());
                Assert.True(JsonSerializer.DeserializeFromString<RestartServiceResponse>(Text(second)).IsLastMessage);
            }
        }

        [Fact]
        public void ConnectionGoesThroughTheHttpProxyTunnel()
        {
            // Port 0 lets the OS choose a free port, which is read back below.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            string connectRequest = null;
            // Minimal HTTP proxy: it reads the request header byte by byte up to the blank line
            // and keeps it for the assertions. It connects to the host:port named in the CONNECT
            // line, answers 200, then copies bytes both ways until either side stops.
            var tunnel = Task.Run(async () =>
            {
                using (var inbound = await proxy.AcceptTcpClientAsync())
                using (var outbound = new TcpClient())
                {
                    var client = inbound.GetStream();
                    var header = new StringBuilder();
                    while (!header.ToString().EndsWith("\r\n\r\n"))
                        header.Append((char)client.ReadByte());
                    connectRequest = header.ToString();
                    // "CONNECT host:port HTTP/1.1" split on spaces gives "host:port", which is
                    // split again into host and port.
                    var target = connectRequest.Split(' ')[1].Split(':');
                    await outbound.ConnectAsync(target[0], int.Parse(target[1]));
                    var ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                    await client.WriteAsync(ok, 0, ok.Length);
                    var broker = outbound.GetStream();
                    // WhenAny ends the tunnel as soon as either direction finishes, which disposes
                    // both sockets.
                    await Task.WhenAny(client.CopyToAsync(broker), broker.CopyToAsync(client));
                }
            });

            var viaProxy = Broker();
            var proxyPort = ((IPEndPoint)proxy.LocalEndpoint).Port;
            // Only the socket factory changes: the URI still names the broker, and every
            // connection is opened to the local proxy, which tunnels it onwards.
            viaProxy.SocketFactory = family => new TunneledTcpClient(
                NetworkHelper.EnsureValidIPvXAddressFamiliy(family, "127.0.0.1", false), "127.0.0.1", proxyPort, "proxyuser", "secret");

            // The reading side connects directly, so only the client's traffic goes through the
            // tunnel.
            using (var reader = Broker().CreateConnection())
            using (var channel = reader.CreateModel())
            {
                var queue = channel.QueueDeclare("", durable: false, exclusive: true, autoDelete: true).QueueName;
                using (var factory = new MqChannelFactory(viaProxy, CancellationToken.None))
                using (var client = JsonClient(factory))
                {
                    client.Publish(new RestartServiceResponse { Message = "via proxy" }, queue);
                    Assert.Equal("via proxy", JsonSerializer.DeserializeFromString<RestartServiceResponse>(Text(Next(channel, queue))).Message);
                }
            }

            proxy.Stop();
            // The CONNECT target must be the broker's host and port from the test URI.
            Assert.StartsWith($"CONNECT {Broker().HostName}:{Broker().Port} HTTP/1.1\r\n", connectRequest);
            // HTTP Basic credentials are the Base64 of "user:password" in UTF-8.
            Assert.Contains("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("proxyuser:secret")), connectRequest);
        }
    }
}
