/*
 * Builds the proxy for outgoing HTTP. Missing settings or a blank host give the system default
 * proxy; otherwise it uses a proxy at host and port, and adds credentials only when a user name is
 * set.
 */
using System.Net;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>The HTTP proxy of the settings (RabbitMqConfig.ProxyHost/-Port/-Username/-Password), else the system's.</summary>
    public static class ProxyHelper
    {
        public static IWebProxy GetProxy(IConfigurationManager configurationManager)
        {
            var config = configurationManager?.Settings?.RabbitMqConfig;
            if (string.IsNullOrWhiteSpace(config?.ProxyHost))
                return WebRequest.DefaultWebProxy;
            var proxy = new WebProxy(config.ProxyHost, config.ProxyPort);
            if (!string.IsNullOrEmpty(config.ProxyUsername))
                proxy.Credentials = new NetworkCredential(config.ProxyUsername, config.ProxyPassword);
            return proxy;
        }
    }
}
