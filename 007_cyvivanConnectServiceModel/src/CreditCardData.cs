/*
 * Serializable card details, with the expiry stored as separate integer month and year.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class CreditCardData
    {
        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public string IssuingNetwork { get; set; }

        [DataMember]
        public int ExpMonth { get; set; }
        [DataMember]
        public int ExpYear { get; set; }
    }
}
