/*
 * Declares a mail context that holds one settable InternalOrder.
 */
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IHasOrderContext : IMailContext
    {
        InternalOrder Order { get; set; }
    }
}
