/*
 * Session-bound, encryptable request that saves a changed UserAccount. When the content is
 * encrypted or decrypted, only the new password value is transformed; every other member of the
 * account travels as is.
 */
using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Save changed UserAccount data. Default Billing Recipient can be changed here as well. Warning: Linked persons have to be managed with LinkedUserAccountX-interface.")]
    [Route("/useraccounts/set")]
    [DataContract]
    [MqRequest("user", false, 15000, 5)]
    public class SetUserAccount : AuthenticatedEncryptedRequest<SetUserAccountResponse>, IHasContextId
    {
        [ApiMember(Name = "UserAccount",
            DataType = "UserAccount",
            Description = "Data of UserAccount",
            IsRequired = true)]
        [DataMember]
        public UserAccount UserAccount { get; set; }

        /// <summary>
        /// Exposes the account id as text, or null when no UserAccount is set, so reading it
        /// without an account does not throw.
        /// </summary>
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

        /// <summary>
        /// Replaces PasswordContainer.NewValue with its encrypted form. It does nothing when the
        /// account or the container is missing, or when the value is null or empty. Nothing marks
        /// the value as already encrypted, so each call encrypts the current text again.
        /// </summary>
        protected override void encryptContent()
        {
            if(UserAccount != null
               && UserAccount.PasswordContainer != null
               && UserAccount.PasswordContainer.NewValue.IsNullOrEmpty() == false)
            {
                UserAccount.PasswordContainer.NewValue = EncryptionHelper.EncryptString(UserAccount.PasswordContainer.NewValue);
            }
        }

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
