using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Additional DTO for credit card information
    /// Distinct model class to avoid weak references in other protocols
    /// </summary>
    [DataContract]
    public class CreditCardInfo
        {
        /// <summary>
        /// Credit card type: amex, diners, mastercard, jcb, visa
        /// </summary>
        [DataMember]
        public string Type { get; set; }

        /// <summary>
        /// Credit card number, not used in maileon
        /// </summary>
        [DataMember]
        public string Number { get; set; }
        /// <summary>
        /// Credit card expiry month (digits), not used in maileon
        /// </summary>
        [DataMember]
        public int ExpireMonth { get; set; }
        /// <summary>
        /// Credit card expiry year (digits), not used in maileon
        /// </summary>
        [DataMember]
        public int ExpireYear { get; set; }
        /// <summary>
        /// Credit card holders name, not used in maileon
        /// </summary>
        [DataMember]
        public string FirstName { get; set; }
        /// <summary>
        /// Credit card holders name, not used in maileon
        /// </summary>
        [DataMember]
        public string LastName { get; set; }
        }
}
