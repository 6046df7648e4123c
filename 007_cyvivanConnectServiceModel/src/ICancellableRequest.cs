/*
 * Lets a request carry a settable CancellationToken that work done for it can observe.
 */
using System.Threading;
namespace cyvivan.Connect.ServiceModel
{
    public interface ICancellableRequest
    {
        CancellationToken CancellationToken { get; set; }
    }
}
