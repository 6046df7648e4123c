/*
 * Declares an order mail context that adds a read-only InternalOrderDetail.
 */
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IHasOrderDetailContext : IHasOrderContext, IMailContext
    {
        InternalOrderDetail OrderDetail { get; }
    }
}
