/*
 * Declares the accept-payment request. The abstract base carries the order id, the e-payment
 * transaction and two optional flags. AcceptPayment is the concrete message, marked for the order
 * routing key and as single-use.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// The e-payment of an existing order; a retrial is enqueued at most once.
    /// </summary>
    [DataContract]
    public abstract class AcceptPaymentBase : RequestBase<AcceptPaymentResponse>
    {
        [ApiMember(Name = "OrderId", DataType = "string", IsRequired = true, Description = "OrderId"), DataMember]
        public string OrderId { get; set; }

        [ApiMember(Name = "Epayment", DataType = "EpaymentTransactionInfo", IsRequired = true, Description = "E-payment transaction"), DataMember]
        public EpaymentTransactionInfo Epayment { get; set; }

        [ApiMember(Name = "ConfirmReservation", DataType = "bool", IsRequired = false, Description = "Turn a reservation into a booking"), DataMember]
        public bool? ConfirmReservation { get; set; }

        [ApiMember(Name = "IsRetrial", DataType = "bool", IsRequired = false, Description = "Set when the payment is retried from the job queue"), DataMember]
        public bool? IsRetrial { get; set; }
    }

    [Api("Accept (e)payment for existing order"), DataContract]
    [MqRequest(RoutingKey = "order", SingleUse = true)]
    public class AcceptPayment : AcceptPaymentBase
    {
    }
}
