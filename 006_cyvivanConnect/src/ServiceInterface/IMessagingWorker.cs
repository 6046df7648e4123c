/*
 * A named worker with a synchronous Setup step and an asynchronous, cancellable Run.
 */
using System.Threading;
using System.Threading.Tasks;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IMessagingWorker
    {
        string Name { get; }
        void Setup(CancellationToken token);
        Task Run(CancellationToken token);
    }
}
