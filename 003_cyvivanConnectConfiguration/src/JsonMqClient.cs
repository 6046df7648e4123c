/*
 * Provides a RabbitMQ client that sends and reads messages as JSON, plus a static helper that
 * turns a RabbitMqConfig into a RabbitMQ ConnectionFactory. Both constructors hand the MqClient
 * base a pair of ServiceStack JsonSerializer delegates, one for outgoing objects and one for
 * incoming strings with their target type. ToMqMessageFactory copies host and credentials, fills
 * in defaults for timeout and port, applies TLS settings, logs what it chose and, when a proxy
 * host is set, installs a socket factory that tunnels through that proxy.
 */
using RabbitMQ.Client;
using System;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using cyvivan.Connect.MQ;
using cyvivan.Connect.ServiceModel;
using ServiceStack.Text;
using cyvivan.Connect.ServiceInterface;
using ServiceStack.Logging;

namespace cyvivan.Connect.MQ
{
    /// <summary>
    /// Specialized RabbitMQ client for json.
    /// </summary>
    public class JsonMqClient : MqClient
    {
        /// <summary>
        /// Shared by every instance and by the static factory method, which traces each resolved
        /// setting at Debug level.
        /// </summary>
        private static ILog s_log = LogManager.GetLogger(typeof(JsonMqClient));

        /// <summary>
        /// Proxy hosts are lowercased before these prefixes are compared, so a scheme in any letter
        /// case is matched.
        /// </summary>
        private const string HTTP_PREFIX = "http://";
        private const string HTTPS_PREFIX = "https://";

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="factory">A <see cref="IModel"/> channel factory object.</param>
        /// <param name="defaultExchange">Name of the exchange to use or empty to use the default exchange.</param>
        public JsonMqClient(MqChannelFactory factory, string defaultExchange)
            : base(factory, defaultExchange, obj => JsonSerializer.SerializeToString(obj), (s, t) => JsonSerializer.DeserializeFromString(s, t))
        {
        }

        /// <summary>
        /// Creates a new instance that sends requests to each of the given exchanges.
        /// </summary>
        public JsonMqClient(MqChannelFactory factory, string[] exchanges)
            : base(factory, exchanges, obj => JsonSerializer.SerializeToString(obj), (s, t) => JsonSerializer.DeserializeFromString(s, t))
        {
        }

        /// <summary>
        /// Converts <see cref="RabbitMqConfig"/> to an <see cref="ConnectionFactory"/> object.
        /// </summary>
        public static ConnectionFactory ToMqMessageFactory(RabbitMqConfig mqConfig)
        {
            // With automatic recovery on, the client tries to reconnect every 5 seconds after a
            // network failure.
            var factory = new ConnectionFactory
            {
                ClientProvidedName = typeof(JsonMqClient).Namespace,
                HostName = mqConfig.Host,
                UserName = mqConfig.Username,
                Password = mqConfig.Password,
                AutomaticRecoveryEnabled = true,
                NetworkRecoveryInterval = new TimeSpan(0, 0, 5)
            };

            // A null or empty virtual host keeps the factory's own default.
            if (!String.IsNullOrEmpty(mqConfig.VirtualHost))
            {
                factory.VirtualHost = mqConfig.VirtualHost;
            }

            // Values are in seconds, so 30 becomes a 30-second heartbeat; zero or negative keeps
            // the library default.
            if (mqConfig.HeartBeatInterval > 0)
            {
                factory.RequestedHeartbeat = TimeSpan.FromSeconds(mqConfig.HeartBeatInterval);
            }

            // Zero or negative falls back to 15 seconds instead of the library default.
            if (mqConfig.ConnectionTimeout > 0)
            {
                factory.RequestedConnectionTimeout = TimeSpan.FromSeconds(mqConfig.ConnectionTimeout);
            }
            else
            {
                factory.RequestedConnectionTimeout = TimeSpan.FromSeconds(15);
            }

            // An explicit port wins; otherwise TLS uses 5671 and plain connections leave the
            // choice to the library through UseDefaultPort.
            if (mqConfig.Port > 0)
            {
                factory.Port = mqConfig.Port;
            }
            else
            {
                if (mqConfig.EnableSSL)
                {
                    factory.Port = 5671;
                }
                else
                {
                    factory.Port = AmqpTcpEndpoint.UseDefaultPort  ;
                }
              
            }

            factory.Ssl.Enabled = mqConfig.EnableSSL;
            // The server name is only overridden when given, otherwise the factory's value stays.
            if (!string.IsNullOrEmpty(mqConfig.SSLServerName))
            {
                factory.Ssl.ServerName = mqConfig.SSLServerName;
            }

            // None means a certificate with any policy error is refused.
            factory.Ssl.AcceptablePolicyErrors = SslPolicyErrors.None;

            s_log.Debug("MQ-Host: " + factory.HostName);
            s_log.Debug("MQ-VirtualHost: " + factory.VirtualHost);
            s_log.Debug("MQ-Username: " + factory.UserName);
            s_log.Debug(String.Format("MQ-Port: {0}", factory.Port));
            s_log.Debug(String.Format("MQ-SSL: {0}", factory.Ssl.Enabled));
            s_log.Debug(String.Format("MQ-ConnectionTimeout: {0}", factory.RequestedConnectionTimeout));

            // Without a proxy host, the factory's normal sockets connect straight to the broker.
            if (!OperationsExtensions.IsNullOrEmpty<char>(mqConfig.ProxyHost))
            {
                if (mqConfig.ProxyHost.ToLower().StartsWith(HTTP_PREFIX))
                {
                    s_log.Debug("Removing prefix from proxy host: " + mqConfig.ProxyHost);
                    mqConfig.ProxyHost = mqConfig.ProxyHost.Substring(HTTP_PREFIX.Length);
                    s_log.Debug("Result: " + mqConfig.ProxyHost);
                }
                else if (mqConfig.ProxyHost.ToLower().StartsWith(HTTPS_PREFIX))
                {
                    s_log.Debug("Removing prefix from proxy host: " + mqConfig.ProxyHost);
                    mqConfig.ProxyHost = mqConfig.ProxyHost.ToLower().Substring(HTTPS_PREFIX.Length);
                    s_log.Debug("Result: " + mqConfig.ProxyHost);
                }

                s_log.Debug("MQ-Proxy-Host: " + mqConfig.ProxyHost);
                s_log.Debug(String.Format("MQ-Proxy-Port: {0}", mqConfig.ProxyPort));
                s_log.Debug("MQ-Proxy-Username: " + mqConfig.ProxyUsername);
                s_log.Debug(String.Format("MQ-Proxy-Port: {0}", mqConfig.ProxyPort));
                s_log.Debug(String.Format("MQ-Proxy-ProxyEnableIPv6: {0}", mqConfig.ProxyEnableIPv6));

                // The lambda captures mqConfig itself, so it reads the proxy settings each time a
                // socket is made, not when the factory is built.
                factory.SocketFactory = (family) =>
                {
                    // The helper adjusts the requested family using the proxy host and IPv6 flag;
                    // the log below shows the requested family, not the adjusted one.
                    AddressFamily ifamily = NetworkHelper.EnsureValidIPvXAddressFamiliy(family, mqConfig.ProxyHost, mqConfig.ProxyEnableIPv6);
                    s_log.Debug(String.Format("MQ-Proxy: Connecting to http proxy ({0}): Creating socket factory (address family = {1})", mqConfig.ProxyHost, family));

                    return new TunneledTcpClient(ifamily, mqConfig.ProxyHost, mqConfig.ProxyPort, mqConfig.ProxyUsername, mqConfig.ProxyPassword);
                };
            }
            else
            {
                s_log.Debug("MQ-Proxy: --");
            }

            // Callers open connections from this factory; it holds no connection itself.
            return factory;
        }
    }
}
