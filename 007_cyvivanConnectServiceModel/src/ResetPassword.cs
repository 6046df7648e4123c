/*
 * Password-reset request for /resetpassword: it carries the user name and base link, plus the
 * Internal and Role fields for the kind of account. The response adds nothing to ResponseBase.
 */
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// This class has no [DataContract], so every public property is serialized.
    /// </summary>
    [Api("Request password reset: Creates token to reset user account's password.")]
    [Route("/resetpassword")]
    [MqRequest("auth")]
    public class ResetPassword : RequestBase<ResetPasswordResponse>
    {
        [ApiMember(Name = "UserName", DataType = "string", Description = "User login name", IsRequired = true)]
        [NotNull]
        public string UserName { get; set; }

        [ApiMember(Name = "BaseLink", DataType = "string", Description = "Base Link for resetting the user password", IsRequired = true)]
        [NotNull]
        public string BaseLink { get; set; }

        /// <summary>
        /// Internal is a plain bool, so omitting it means false, the user case.
        /// </summary>
        [ApiMember(Name = "Internal", Description = "Is internal login (=lecturer) ? Should be false in case of user.", DataType = "bool")]
        public bool Internal { get; set; }

        [ApiMember(Name = "Role", Description = "Role for (user,lecturer,branch) password change", DataType = "UserAccountRole")]
        public UserAccountRole Role { get; set; }

    }

    public class ResetPasswordResponse : ResponseBase
    {
    }
}
