/*
 * Adds a payment status and its own payment error list on top of IHasOrderStatus.
 */
using System.Collections.Generic;
using ServiceStack;
namespace cyvivan.Connect.ServiceModel
{
    public interface IHasPaymentStatus : IHasOrderStatus, IHasStatus, IHasErrors
    {
        PaymentStatus PaymentStatus { get; set; }
        List<ResponseError> PaymentErrors { get; set; }
    }
}
