/*
 * Declares a disposable producer that publishes DTOs to an exchange and queue, receives from a
 * queue with a timeout and a cancellation token, and creates temporary queues.
 */
using System;
using System.Threading;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IExportMessageProducer : IDisposable
    {
        /// <summary>
        /// compress defaults to false, and replyTo and expirationMs default to null. T must be a
        /// class with a parameterless constructor.
        /// </summary>
        void Publish<T>(string exchange, string queue, T dto, bool compress = false, string replyTo = null, int? expirationMs = null)
            where T: class, new();

        T Receive<T>(string queue, int timeoutMs, CancellationToken cancellationToken);

        /// <summary>
        /// forceCleanup defaults to true.
        /// </summary>
        string CreateTempQueue(bool forceCleanup = true);
    }
}
