/*
 * Contract for a service that is started with a cancellation token and stopped by an explicit
 * call.
 */
using System.Threading;

namespace cyvivan.Connect.ServiceInterface
{
    public interface ICyvivanConnectMessageService
    {
        void Start(CancellationToken token);
        void Stop();
    }
}
