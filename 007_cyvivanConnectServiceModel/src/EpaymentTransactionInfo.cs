using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Epayment transaction information (response)
    /// </summary>
    [DataContract, Api(Description = "All information regarding single epayment transaction")]
    public class EpaymentTransactionInfo
    {
        /// <summary>
        /// Name of payment provider
        /// </summary>
        [DataMember, ApiMember(Name = "ProviderName", DataType = "string", Description = "Name of payment provider: Paypal, AKDB, Sparkasse", IsRequired = true)]
        public string ProviderName { get; set; }

        /// <summary>
        /// Payment method that is used by the customer (creditcard, paypal, ...)
        /// </summary>
        [DataMember, ApiMember(Name = "PaymentMethod", DataType = "string", Description = "Payment method: creditcard, paypal, ...", IsRequired = true)]
        public string PaymentMethod { get; set; }

        /// <summary>
        /// Transaction Id of payment provider
        /// </summary>
        [DataMember, ApiMember(Name = "TransactionId", DataType = "string", Description = "Transaction id of payment provider", IsRequired = true)]
        public string TransactionId { get; set; }

        /// <summary>
        /// Payers id (required for paypal express checkout)
        /// </summary>
        [DataMember, ApiMember(Name = "PayerId", IsRequired = true, Description = "PayerId", DataType = "string")]
        public string PayerId { get; set; }

        /// <summary>
        /// Optional link to transaction/cart.
        /// </summary>
        [DataMember, ApiMember(Name = "Link", DataType = "string", Description = "Link to transaction/cart", IsRequired = false)]
        public string Link { get; set; }

        /// <summary>
        /// Link to payment provider
        /// </summary>
        [DataMember, ApiMember(Name = "PaymentLink", DataType = "string", Description = "Link to payment provider", IsRequired = false)]
        public string PaymentLink { get; set; }

        /// <summary>
        /// Transaction date (when the payer approval date was given)
        /// </summary>
        [DataMember, ApiMember(Name = "Date", DataType = "DateTime", Description = "Date of epayment transaction.", IsRequired = false)]
        public DateTime? Date { get; set; }

        /// <summary>
        /// Transaction state
        /// </summary>
        [DataMember, ApiMember(Name = "State", DataType = "EpaymentTransactionState", Description = "State of transaction, e.g. Approved, Rejected, Unknown", IsRequired = true)]
        public EpaymentTransactionState State { get; set; }

        /// <summary>
        /// Amount (in €)
        /// </summary>
        [DataMember, ApiMember(Name = "Amount", DataType = "string", Description = "Amount in EUR", IsRequired = true)]
        public decimal? Amount { get; set; }

        /// <summary>
        /// Fee of payment provider for this transaction
        /// </summary>
        [DataMember, ApiMember(Name = "Fee", DataType = "string", Description = "Fee for payment provider in EUR", IsRequired = true)]
        public decimal? Fee { get; set; }

        /// <summary>
        /// Credit card information, describing masked credit card id, name, expiry, of card holder.
        /// </summary>
        [DataMember,
         ApiMember(Name = "CreditCardInfo", DataType = "CreditCardInfo", Description = "Additional credit card information, e.g. masked credit card number", IsRequired = true)]
        public CreditCardInfo CreditCardInfo { get; set; }
    }
}
