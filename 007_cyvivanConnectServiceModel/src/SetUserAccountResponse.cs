/*
 * Encryptable reply returning the saved UserAccount. It follows the same rule as SetUserAccount:
 * only a non-empty PasswordContainer.NewValue is transformed, and Sid gives the account id, or
 * null without an account.
 */
using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	[DataContract]
	public class SetUserAccountResponse : EncryptedReponseBase , IHasContextId
	{
		[ApiMember(Name = "UserAccount",
			DataType = "UserAccount",
			Description = "Data of UserAccount",
			IsRequired =true)]
		[DataMember]
		public UserAccount UserAccount { get; set; }

		[IgnoreDataMember]
		public string Sid
		{
			get
			{
				if (UserAccount != null)
				{
					return UserAccount.Id.ToString();
				}
				return null;
			}
		}

		protected override void encryptContent()
		{
			if (UserAccount != null
			    && UserAccount.PasswordContainer != null
			    && UserAccount.PasswordContainer.NewValue.IsNullOrEmpty() == false)
			{
				UserAccount.PasswordContainer.NewValue = EncryptionHelper.EncryptString(UserAccount.PasswordContainer.NewValue);
			}
		}

		/// <summary>
		/// Applies the inverse step to the same single value as encryptContent, under the same null
		/// and empty checks.
		/// </summary>
		protected override void decryptContent()
		{
			if (UserAccount != null
			    && UserAccount.PasswordContainer != null
			    && UserAccount.PasswordContainer.NewValue.IsNullOrEmpty() == false)
			{
				UserAccount.PasswordContainer.NewValue = EncryptionHelper.DecryptString(UserAccount.PasswordContainer.NewValue);
			}
		}
	}
}
