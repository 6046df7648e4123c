/*
 * Adds request/reply messaging on export message producers and uses it to send the local settings
 * and a status summary to the "configs" queue. Rpc publishes with a reply queue and an expiry,
 * then blocks on that reply queue. ExportSettings builds the request and encrypts the settings
 * around the call.
 */
using System;
using System.Threading;
using ServiceStack;
using ServiceStack.Messaging;
using cyvivan.Connect.ServiceInterface.Migrations;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static class ExportMessageExtensions
    {
        private const int API_TIMEOUT_BUFFER_MS = 5000;

        public static TResponse Rpc<TRequest, TResponse>(this IExportMessageProducer prod, string exchange, string queue, TRequest dto, 
            CancellationToken cancellationToken, 
            int timeoutMs = 30000, 
            bool compress = false)
            where TRequest : RequestBase<TResponse>, new()
        {
            // A caller-supplied reply queue is reused; otherwise a temporary one is created for
            // this call.
            var replyTo = dto.ReplyToQueue.IsNullOrEmpty() ? prod.CreateTempQueue(true) : dto.ReplyToQueue;
            int? messageExpiresIn = null;
            // For example, the default 30000 ms gives an expiry of 25000 ms; at 5000 ms or less no
            // expiry is passed.
            if (timeoutMs > API_TIMEOUT_BUFFER_MS)
                // adds a timeout buffer of 5s as the original request socket io timeout does not match exactly the expires time!
                // a buffer prevents a receiving a response for a requests, for which the caller does not wait for anymore!
                messageExpiresIn = timeoutMs - API_TIMEOUT_BUFFER_MS;
            prod.Publish(exchange, queue, dto, compress, replyTo, messageExpiresIn);           
            // The wait still uses the full timeoutMs, not the shortened expiry.
            return prod.Receive<TResponse>(replyTo, timeoutMs, cancellationToken);
        }

        public static ConfigExportResponse ExportSettings(this IExportMessageFactory factory, Settings settings, SharedConfiguration sharedConfiguration, cyvivanConnectState state)
        {
            var dto = new ConfigExport
            {
                Username = settings.ExportOptions.UploadUserName,
                Password = settings.ExportOptions.UploadPassword,
                Settings = settings,
                Shared = sharedConfiguration,
                StatusSummary = new StatusSummary
                {
                    Version = state.Version,
                    DbmsVersion = state.DbmsVersion,
                    DbType = state.DbType,
                    TargetSystemType = state.TargetSystemType,
                    DbVersion = state.DbVersion
                }
            };
            try
            {
                // Decrypt sits in finally so it runs even when publishing or receiving throws.
                settings.Encrypt();
                using (var producer = factory.CreateProducer())
                {
                    return
                        producer.Rpc<ConfigExport, ConfigExportResponse>("", "configs", dto, dto.CancellationToken);
                }
            }
            finally
            {
                settings.Decrypt();
            }
        }
    }
}
