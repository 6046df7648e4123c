/*
 * One-way request at /useraccounts/set that saves a UserAccount. Only the new password value
 * inside UserAccount.PasswordContainer is encrypted or decrypted, and only when UserAccount, its
 * container and that value are all present.
 */
using System.Runtime.Serialization;
using MessageQueue;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Save changed UserAccount via oneway call. Can be used to save user data while web service is not available.")]
    [Route("/useraccounts/set")]
    [DataContract]
    [MqRequest("order_oneway", true, 0, 1)]
    public class SetUserAccountOneWay : AuthenticatedEncryptedRequest<SetUserAccountResponse>, IHasContextId, IHasOneWay
    {
        [ApiMember(Name = "UserAccount", DataType = "UserAccount", Description = "Data of UserAccount", IsRequired = true)]
        [DataMember]
        public UserAccount UserAccount { get; set; }

        [DataMember]
        [ApiMember(Name = "OneWay", DataType = "boolean", IsRequired = true, Description = "OneWay")]
        public bool OneWay { get; set; }

        #region IHasBaseRequestContext Members

        [IgnoreDataMember]
        public string Sid
        {
            // Returns null when UserAccount is null, because of the null-conditional access.
            get 
            {
                return UserAccount?.Id.ToString();
            }
        }

        #endregion

        /// <summary>
        /// A null or empty NewValue is left untouched, yet EncryptedBase.Encrypt still sets
        /// IsEncrypted afterwards, so Decrypt later skips that value the same way.
        /// </summary>
        protected override void encryptContent()
        {
            if (UserAccount != null && UserAccount.PasswordContainer != null && !UserAccount.PasswordContainer.NewValue.IsNullOrEmpty())
            {
                UserAccount.PasswordContainer.NewValue = EncryptionHelper.EncryptString(UserAccount.PasswordContainer.NewValue);
            }
        }
        protected override void decryptContent()
        {
            if (UserAccount != null && UserAccount.PasswordContainer != null && !UserAccount.PasswordContainer.NewValue.IsNullOrEmpty())
            {
                UserAccount.PasswordContainer.NewValue = EncryptionHelper.DecryptString(UserAccount.PasswordContainer.NewValue);
            }
        }
    }
}
