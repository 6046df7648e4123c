/*
 * Adds a booking status and a separate list of booking errors on top of IHasStatus.
 */
using System.Collections.Generic;
using ServiceStack;
namespace cyvivan.Connect.ServiceModel
{
    public interface IHasOrderStatus : IHasStatus, IHasErrors
    {
        BookingStatus BookingStatus { get; set; }
        List<ResponseError> BookingErrors { get; set; }
    }
}
