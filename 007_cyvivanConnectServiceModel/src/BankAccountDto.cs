using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Data container, holding BankAccount entry and reference to bank account holder
    /// </summary>
    [DataContract]
    public class BankAccountDto
    {
        /// <summary>
        /// BankAccount model, specifying bank account data.
        /// </summary>
        [DataMember]
        public BankAccount BankAccount { get; set; }
        /// <summary>
        /// Holder person for the account, serialized as its own member beside BankAccount so the
        /// holder's person data travels with the account data.
        /// </summary>
        [DataMember]
        /// <summary>
        /// BankAccountHolder person model, referencing persons bank holder.
        /// </summary>
        public Person BankAccountHolder { get; set; }
    }
}
