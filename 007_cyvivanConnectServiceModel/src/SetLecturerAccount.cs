/*
 * Request and response for saving a lecturer account, both wrapping a LecturerAccount. Each
 * exposes the account id as its Sid for IHasContextId. Each overrides encryptContent and
 * decryptContent to transform only PasswordContainer.NewValue in place through EncryptionHelper,
 * and leaves every other field as plain data. The request uses the /useraccounts/set route and the
 * "lecturer" queue.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel {
    [Api("Save changed UserAccount data. Default Billing Recipient can be changed here as well. Warning: Linked persons have to be managed with LinkedUserAccountX-interface.")]
    [Route("/useraccounts/set")]
    [DataContract]
    [MqRequest("lecturer")]
    public class SetLecturerAccount : AuthenticatedEncryptedRequest<SetLecturerAccountResponse>, IHasContextId {
        [ApiMember(Name = "LecturerAccount", DataType = "LecturerAccount", Description = "Data of LecturerAccount", IsRequired = true)]
        [DataMember]
        public LecturerAccount LecturerAccount { get; set; }

        #region IHasContextId

        /// <summary>
        /// Computed from the account rather than stored, and IgnoreDataMember keeps it out of the
        /// payload. It is null when LecturerAccount is null.
        /// </summary>
        [IgnoreDataMember]
        public string Sid
        {
            get
            {
                return this.LecturerAccount?.Id.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Skips a missing account, a missing container, and a null or empty NewValue, so a request
        /// without a new password passes through unchanged. The value is overwritten in place, so
        /// each call transforms whatever is there now: encrypting twice without a decrypt in
        /// between wraps the value twice.
        /// </summary>
        protected override void encryptContent()
        {
            if (LecturerAccount?.PasswordContainer != null && !LecturerAccount.PasswordContainer.NewValue.IsNullOrEmpty())
            {
                LecturerAccount.PasswordContainer.NewValue = EncryptionHelper.EncryptString(LecturerAccount.PasswordContainer.NewValue);
            }
        }


        /// <summary>
        /// Mirror of encryptContent with the same guards. It expects NewValue to hold what
        /// EncryptString produced.
        /// </summary>
        protected override void decryptContent()
        {
            if (LecturerAccount?.PasswordContainer != null && !LecturerAccount.PasswordContainer.NewValue.IsNullOrEmpty())
            {
                LecturerAccount.PasswordContainer.NewValue = EncryptionHelper.DecryptString(LecturerAccount.PasswordContainer.NewValue);
            }
        }
    }

    /// <summary>
    /// Repeats the request's Sid and password handling member for member, with the same guards and
    /// in-place overwrite.
    /// </summary>
    [DataContract]
    public class SetLecturerAccountResponse : EncryptedReponseBase, IHasContextId
    {
        [ApiMember(Name = "LecturerAccount", DataType = "UserAccount", Description = "Data of UserAccount", IsRequired = true)]
        [DataMember]
        public LecturerAccount LecturerAccount { get; set; }

        #region IHasContextId

        [IgnoreDataMember]
        public string Sid
        {
            get
            {
                return this.LecturerAccount?.Id.ToString();
            }
        }

        #endregion

        protected override void encryptContent()
        {
            if (LecturerAccount?.PasswordContainer != null && !LecturerAccount.PasswordContainer.NewValue.IsNullOrEmpty())
            {
                LecturerAccount.PasswordContainer.NewValue = EncryptionHelper.EncryptString(LecturerAccount.PasswordContainer.NewValue);
            }
        }


        protected override void decryptContent()
        {
            if (LecturerAccount?.PasswordContainer != null && !LecturerAccount.PasswordContainer.NewValue.IsNullOrEmpty())
            {
                LecturerAccount.PasswordContainer.NewValue = EncryptionHelper.DecryptString(LecturerAccount.PasswordContainer.NewValue);
            }
        }
    }
}
