/*
 * Declares a mail context that adds an InternalAttendant to the order and order-detail contexts it
 * extends.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IHasAttendantContext : IHasOrderDetailContext, IHasOrderContext, IMailContext
    {
        InternalAttendant Attendant { get; }
    }
}
