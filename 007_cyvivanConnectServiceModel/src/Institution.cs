/*
 * Institution is an addressed organization record with contact fields and a list of bank accounts,
 * plus a shortcut to the first account. Phone, Fax, Mail and Homepage carry no [DataMember], so
 * data-contract serialization leaves them out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class Institution : IHasAdress
    {
        [DataMember]
        public string Kind { get; set; }
        [DataMember]
        public string KindShort { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Name2 { get; set; }
        [DataMember]
        public string Street { get; set; }
        [DataMember]
        public string StreetNumber { get; set; }
        [DataMember]
        public string PostalCode { get; set; }
        [DataMember]
        public string City { get; set; }
        [DataMember]
        public string State { get; set; }
        [DataMember]
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Mail { get; set; }
        public string Homepage { get; set; }

        [DataMember]
        ///<summary>
        ///List of BankAccount
        ///</summary>
        [ApiMember(DataType = "List of BankAccount", IsRequired = true, Name = "BankAccounts", Description = "List of BankAccount")]
        public List<BankAccount> BankAccounts { get; set; }

        /// <summary>
        /// The first bank account.
        /// </summary>
        [IgnoreDataMember]
        public BankAccount MainBank => BankAccounts != null ? BankAccounts.FirstOrDefault() : default(BankAccount);
    }
}
