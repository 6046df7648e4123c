/*
 * Holds a user account as exchanged with the service: its id and user name, its role, containers
 * for changing the user name and password, and lists of persons, bank accounts, billing recipients
 * and linked persons. It also carries a base link for email validation, policy agreements and an
 * optional available balance. According to its metadata, PersonList must include every person the
 * account refers to, and new entries use ids beginning with NEW, such as NEW1. ToString appends
 * the account's person only while Id is empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Implements IHasId through the GlobalId Id and IAccount over Person records.
    /// </summary>
    [DataContract]
    public class UserAccount : IHasId<GlobalId>, IAccount<Person>
    {
        /// <summary>Weight of a history entry written for the account: Minor = 0, Major = 1.</summary>
        public enum LogType
        {
            Minor = 0,
            Major = 1,
        }

        [ApiMember(Name = "Id", DataType = "string", Description = "UserAccount id", IsRequired = true)]
        [DataMember]
        public GlobalId Id { get; set; }

        [ApiMember(Name = "UserName", DataType = "string", Description = "Username", IsRequired = true)]
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// DataMember sets no Name, so this is serialized as Type and holds one UserAccountRole.
        /// Roles is only the label shown in API metadata.
        /// </summary>
        [ApiMember(Name = "Roles", DataType = "List of UserAccountRole", Description = "List of additional roles, e.g. lecturer. (All login can register to courses).", IsRequired = true)]
        [DataMember]
        public UserAccountRole Type { get; set; }

        [ApiMember(Name = "ChangeUserNameContainer", DataType = "ChangeUserNameContainer", Description = "Container to change username", IsRequired = true)]
        [DataMember]
        public ChangeUserNameContainer ChangeUserNameContainer { get; set; }

        /// <summary>
        /// Per its metadata, the password is changed only when the container's DbChangeAction is
        /// set to update, with NewValue as the new password.
        /// </summary>
        [ApiMember(Name = "PasswordContainer", DataType = "PasswordContainer", Description = "Container to change password", IsRequired = true)]
        [DataMember]
        public PasswordContainer PasswordContainer { get; set; }

        [ApiMember(Name = "PersonList", DataType = "List of Persons", Description = "List of person records. Must contains all person that are referenced in UserAccount record. Ids of new entries must beginn with NEW, eg. NEW1, NEW2", IsRequired = true)]
        [DataMember]
        public List<Person> PersonList { get; set; }

        [ApiMember(Name = "BankAccounts", DataType = "List of BankAccount", Description = "List of BankAccount", IsRequired = true)]
        [DataMember]
        public List<BankAccount> BankAccounts { get; set; }

        [ApiMember(Name = "BillingRecipients", DataType = "List of BillingRecipient", Description = "List of billing recipient ids", IsRequired = true)]
        [DataMember]
        public List<BillingRecipient> BillingRecipients { get; set; }

        /// <summary>
        /// Serialized as LinkedPersons, while LinkedPersonIds is only the metadata label. Each
        /// entry carries its own DbChangeAction to mark whether it is created, updated or deleted.
        /// </summary>
        [ApiMember(Name = "LinkedPersonIds", DataType = "List of LinkedPerson", Description = "List of linked person ids", IsRequired = true)]
        [DataMember]
        public List<LinkedPerson> LinkedPersons { get; set; }

        [ApiMember(Name = "BaseLink", DataType = "string", Description = "Baselink for the email validation", IsRequired = true)]
        [DataMember]
        public string BaseLink { get; set; }

        [ApiMember(Name = "Agreements", DataType = "PolicyContainer", Description = "Container for policies", IsRequired = true)]
        [DataMember]
        public AgreementsContainer Agreements { get; set; }

        /// <summary>
        /// Null means no balance was supplied, which is distinct from a balance of 0.
        /// </summary>
        [ApiMember(Name = "AvailableBalance", DataType = "double?", Description = "AvailableBalance", IsRequired = true)]
        [DataMember]
        public double? AvailableBalance { get; set; }

        /// <summary>
        /// When Id.IsEmpty() is false, the third part interpolates null, which prints as nothing.
        /// For example, user "alice" gives "&lt;id&gt;-alice-". Only an empty Id triggers the
        /// GetUserAccountPerson lookup.
        /// </summary>
        public override string ToString() => $"{Id}-{UserName}-{(Id.IsEmpty() ? this.GetUserAccountPerson() : null)}";
    }
}
