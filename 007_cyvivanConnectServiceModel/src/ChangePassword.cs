/*
 * Request DTO at /changepassword carrying a user name, the new password and the reset key.
 * encryptContent and decryptContent transform only Password, calling EncryptionHelper directly,
 * which is what the EncryptedBase helpers forward to. Without a DataContract attribute, all public
 * properties are serialized.
 */
using ServiceStack;
using MessageQueue;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request password reset: Creates token to reset user account's password.")]
    [Route("/changepassword")]
    [MqRequest("auth")]
    public class ChangePassword : EncryptableRequestBase<ChangePasswordResponse>
    {
        [NotNull]
        [ApiMember(Name = "UserName", DataType = "string", Description = "User login name", IsRequired = true)]
        public string UserName { get; set; }

        [NotNull]
        [ApiMember(Name = "Password", DataType = "string", IsRequired = true, Description = "new Password")]
        public string Password { get; set; }

        [NotNull]
        [ApiMember(Name = "ResetKey", DataType = "string", IsRequired = true, Description = "Reset Key to verify password change")]
        public string ResetKey { get; set; }

        /// <summary>
        /// Plain bool, so an omitted value arrives as false.
        /// </summary>
        [ApiMember(Name = "Internal", DataType = "bool", Description = "If ture lectuerer false user")]
        public bool Internal { get; set; }
        
        [ApiMember(Name = "Role", DataType = "UserAccountRole", Description = "UserAccountRole")]
        public UserAccountRole Role { get; set; }

        protected override void encryptContent()
        {
            this.Password = EncryptionHelper.EncryptString(this.Password);
        }

        protected override void decryptContent()
        {
            this.Password = EncryptionHelper.DecryptString(this.Password);
        }
    }

    /// <summary>
    /// Empty reply; all content comes from ResponseBase.
    /// </summary>
    public class ChangePasswordResponse : ResponseBase { }
}
