/*
 * Payment choice for an order: the method, an optional bank-account id, and e-payment transaction
 * info; ToString shows only the method.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class PaymentDetails
    {
        [DataMember]
        public PaymentMethod PaymentMethod { get; set; }

        [DataMember]
        public string BankAccountId { get; set; }

        [DataMember]
        public EpaymentTransactionInfo EpaymentTransaction { get; set; }

        public override string ToString()
        {
            return $"PaymentType: {PaymentMethod}";
        }
    }
}
