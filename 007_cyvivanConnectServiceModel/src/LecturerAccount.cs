using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// Container für Daten der Lehrkräfte
	/// </summary>
	[DataContract]
	public class LecturerAccount : IHasId<GlobalId>, IAccount<Lecturer>
	{
		/// <summary>
		/// User account id
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Id", DataType = "string", Description = "UserAccount id", IsRequired = true)]
		public GlobalId Id { get; set; }


		/// <summary>
		/// Username
		/// </summary>
		[DataMember]
		[ApiMember(Name = "UserName", DataType = "string", Description = "Username", IsRequired = true)]
		public string UserName { get; set; }
		
		/// <summary>
		/// Entry "Lehrkraft"
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Roles", DataType = "List of UserAccountRole", Description = "List of additional roles, e.g. lecturer. (All login can register to courses).", IsRequired = true)]
		public UserAccountRole Type { get; set; }

		/// <summary>
		/// Container to change Username
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ChangeUserNameContainer", DataType = "ChangeUserNameContainer", Description = "Container to change username", IsRequired = true)]
		public ChangeUserNameContainer ChangeUserNameContainer { get; set; }

		/// <summary>
		/// Container to change Password
		/// </summary>
		[DataMember]
		[ApiMember(Name = "PasswordContainer", DataType = "PasswordContainer", Description = "Container to change password", IsRequired = true)]
		public PasswordContainer PasswordContainer { get; set; }

		/// <summary>
		/// List of person records. Must contains all person that are referenced in UserAccount record
		/// </summary>
		/// <remarks>
		/// Ids of new entries must beginn with "NEW", eg.NEW1, NEW2,...
		/// </remarks>
		[DataMember]
		[ApiMember(Name = "PersonList", DataType = "List of Persons", Description = "List of person records. Must contains all person that are referenced in UserAccount record. Ids of new entries must beginn with NEW, eg. NEW1, NEW2", IsRequired = true)]
		public List<Lecturer> PersonList { get; set; }

		/// <summary>
		/// List of BankAccount IDs
		/// </summary>
		[DataMember]
		[ApiMember(Name = "BankAccounts", DataType = "List of BankAccount", Description = "List of BankAccount", IsRequired = true)]
		public List<BankAccount> BankAccounts { get; set; }

		/// <summary>
		/// List of billing recipient ids
		/// </summary>
		[DataMember]
		[ApiMember(Name = "BillingRecipients", DataType = "List of BillingRecipient", Description = "List of billing recipient ids", IsRequired = true)]
		public List<BillingRecipient> BillingRecipients { get; set; }

		/// <summary>
		/// List of linked person ids, eg. Email, Fax
		/// </summary>
		[DataMember]
		[ApiMember(Name = "LinkedPersonIds", DataType = "List of LinkedPerson", Description = "List of linked person ids", IsRequired = true)]
		public List<LinkedPerson> LinkedPersons { get; set; }

		/// <summary>
		/// Baselink for the email validation
		/// </summary>
		/// <example>
		/// baselink/qr
		/// baselink/pb
		/// baselink/[...]
		/// </example>
		[DataMember]
		[ApiMember(Name = "BaseLink", DataType = "string", Description = "Baselink for the email validation", IsRequired = true)]
		public string BaseLink { get; set; }

		/// <summary>
		/// Agreements given by Lecturer
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Agreements", DataType = "PolicyContainer", Description = "Container for policies", IsRequired = true)]
		public AgreementsContainer Agreements { get; set; }

		/// <summary>
		/// Changes to "Person" must be approved by a tenant admin before being applied.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "HasPendingProfileChanges", DataType = "bool", Description = "HasPendingProfileChanges", IsRequired = true)]
		public bool HasPendingProfileChanges { get; set; }

		/// <summary>
		/// When Id is empty, GetUserAccountPerson is not called and the string ends with a dash.
		/// This avoids looking up a person for an account that has no id.
		/// </summary>
		public override string ToString()
			=> $"{Id}-{UserName}-{(Id.IsEmpty() ? null : this.GetUserAccountPerson())}";
	}
}
