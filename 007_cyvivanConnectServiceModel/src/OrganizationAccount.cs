using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ServiceStack;
using ServiceStack.Model;

using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Full data of an organization account: identity, credentials containers, persons, bank
    /// accounts, billing recipients, linked persons and agreements. It is used in both directions
    /// by SetOrganizationAccount and returned by GetOrganizationAccount. It implements IHasId with
    /// a GlobalId key and IAccount over Person records.
    /// </summary>
    [DataContract]
    public class OrganizationAccount : IHasId<GlobalId>, IAccount<Person>
    {
        [DataMember]
        [ApiMember (Name = "Id", DataType = "string", Description = "UserAccount id", IsRequired = true)]
        public GlobalId                         Id { get; set; }

        [DataMember]
        [ApiMember (Name = "UserName", DataType = "string", Description = "Username", IsRequired = true)]
        public String                           UserName { get; set; }

        /// <summary>
        /// The property is named Type and holds a single UserAccountRole, although its ApiMember
        /// entry is named Roles.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "Roles", DataType = "List of UserAccountRole", Description = "List of additional roles, e.g. lecturer. (All login can register to courses).", IsRequired = true)]
        public UserAccountRole Type { get; set; }

        [DataMember]
        [ApiMember (Name = "ChangeUserNameContainer", DataType = "ChangeUserNameContainer", Description = "Container to change username", IsRequired = true)]
        public ChangeUserNameContainer          ChangeUserNameContainer { get; set; }

        /// <summary>
        /// On SetOrganizationAccount its NewValue is encrypted before sending and decrypted on
        /// receipt.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "PasswordContainer", DataType = "PasswordContainer", Description = "Container to change password", IsRequired = true)]
        public PasswordContainer                PasswordContainer { get; set; }

        [DataMember]
        [ApiMember (Name = "PersonList", DataType = "List of Persons", Description = "List of person records. Must contains all person that are referenced in UserAccount record. Ids of new entries must beginn with NEW, eg. NEW1, NEW2", IsRequired = true)]
        public List<Person>                     PersonList { get; set; }

        [DataMember]
        [ApiMember (Name = "BankAccounts", DataType = "List of BankAccount", Description = "List of BankAccount", IsRequired = true)]
        public List<BankAccount>                BankAccounts { get; set; }

        [DataMember]
        [ApiMember (Name = "BillingRecipients", DataType = "List of BillingRecipient", Description = "List of billing recipient ids", IsRequired = true)]
        public List<BillingRecipient>           BillingRecipients { get; set; }

        [DataMember]
        [ApiMember (Name = "LinkedPersonIds", DataType = "List of LinkedPerson", Description = "List of linked person ids", IsRequired = true)]
        public List<LinkedPerson>               LinkedPersons { get; set; }

        /// <summary>
        /// A string, not a GlobalId or list, used as the base for the email validation link.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "BaseLink", DataType = "string", Description = "Baselink for the email validation", IsRequired = true)]
        public string BaseLink { get; set; }

        [DataMember]
        [ApiMember (Name = "Agreements", DataType = "PolicyContainer", Description = "Container for policies", IsRequired = true)]
        public AgreementsContainer Agreements { get; set; }

        /// <summary>
        /// Produces "Id-UserName-Person". The person part is only looked up when Id is not empty.
        /// Otherwise the conditional yields null, which interpolation renders as nothing, so an
        /// empty Id with user "bob" ends in "bob-".
        /// </summary>
        public override string ToString()
        {
            return $"{Id}-{UserName}-{ (! Id.IsEmpty() ? this.GetUserAccountPerson<Person>() : null )}";
        }

    }
}
