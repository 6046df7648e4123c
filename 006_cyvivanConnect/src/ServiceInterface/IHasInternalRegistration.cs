/*
 * Declares an attendant mail context that also carries a settable string InternalId.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IHasInternalRegistration : IHasAttendantContext, IHasOrderDetailContext, IHasOrderContext, IMailContext
    {
        string InternalId { get; set; }
    }
}
