/*
 * Defines the encrypted request and response for saving an organization account. Both carry a full
 * OrganizationAccount and derive their context id from its Id. Both override the encrypted base
 * hooks so that only PasswordContainer.NewValue is transformed; every other field travels
 * unchanged.
 */
using System.Runtime.Serialization;

using ServiceStack;

using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Request change a orgnaization data.
    /// </summary>
    [Api (Description = "Save changed Organization account.")]
    [DataContract]
    [MqRequest ( "etc", false, 15000, 5 )]
    public class SetOrganizationAccount : AuthenticatedEncryptedRequest<SetOrganizationAccountResponse>, IHasContextId
    {
        [DataMember]
        [ApiMember (Name = "OrganizationAccount", DataType = "OrganizationAccount", Description = "Data of OrganizationAccount", IsRequired = true)]
        public OrganizationAccount    OrganizationAccount { get; set; }

        #region IHasSessionId

        /// <summary>
        /// The account Id as a string, or null without an account.
        /// </summary>
        [IgnoreDataMember]
        public string Sid
        {
            get
            {
                return OrganizationAccount != null ? OrganizationAccount.Id.ToString() : null;
            }
        }

        #endregion IHasSessionId

        /// <summary>
        /// Replaces a non-empty new password with its encrypted form. A null account, a null
        /// container, or a null or empty value leaves everything as it is. No flag records the
        /// state, so each call encrypts again; encrypt and decrypt calls must alternate.
        /// </summary>
        protected override void encryptContent()
        {
            if ( OrganizationAccount != null && OrganizationAccount.PasswordContainer != null && ! OrganizationAccount.PasswordContainer.NewValue.IsNullOrEmpty() )
            {
                OrganizationAccount.PasswordContainer.NewValue = EncryptionHelper.EncryptString( OrganizationAccount.PasswordContainer.NewValue );
            }
        }

        /// <summary>
        /// Reverses encryptContent under the same three conditions. It only restores the value if
        /// that value was encrypted exactly once.
        /// </summary>
        protected override void decryptContent()
        {
            if ( OrganizationAccount != null && OrganizationAccount.PasswordContainer != null && ! OrganizationAccount.PasswordContainer.NewValue.IsNullOrEmpty() )
            {
                OrganizationAccount.PasswordContainer.NewValue = EncryptionHelper.DecryptString( OrganizationAccount.PasswordContainer.NewValue );
            }
        }
    }

    [DataContract]
    public class SetOrganizationAccountResponse : EncryptedReponseBase, IHasContextId
    {
        [DataMember]
        [ApiMember (Name = "OrganizationAccount", DataType = "OrganizationAccount", Description = "Data of OrganizationAccount", IsRequired = true)]
        public OrganizationAccount      OrganizationAccount { get; set; }

        #region IHasSessionId

        /// <summary>
        /// Same rule as the request: the account Id as a string, or null.
        /// </summary>
        [IgnoreDataMember]
        public string Sid
        {
            get
            {
                return OrganizationAccount != null ? OrganizationAccount.Id.ToString() : null;
            }
        }

        #endregion IHasSessionId

        /// <summary>
        /// Mirrors the request: only PasswordContainer.NewValue is encrypted, and only when present
        /// and non-empty.
        /// </summary>
        protected override void encryptContent()
        {
            if ( OrganizationAccount != null && OrganizationAccount.PasswordContainer != null && ! OrganizationAccount.PasswordContainer.NewValue.IsNullOrEmpty() )
            {
                OrganizationAccount.PasswordContainer.NewValue = EncryptionHelper.EncryptString( OrganizationAccount.PasswordContainer.NewValue );
            }
        }

        /// <summary>
        /// Decrypts the same field under the same conditions, undoing one encryptContent.
        /// </summary>
        protected override void decryptContent()
        {
            if ( OrganizationAccount != null && OrganizationAccount.PasswordContainer != null && ! OrganizationAccount.PasswordContainer.NewValue.IsNullOrEmpty() )
            {
                OrganizationAccount.PasswordContainer.NewValue = EncryptionHelper.DecryptString( OrganizationAccount.PasswordContainer.NewValue );
            }
        }
    }

}
