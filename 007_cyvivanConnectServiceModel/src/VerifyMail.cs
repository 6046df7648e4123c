/*
 * Request at /VerifyMail carrying a login name, a verification key and the login type as a
 * UserAccountRole; the reply adds nothing to ResponseBase. Without DataContract, all public
 * properties are serialized.
 */
using ServiceStack;
using MessageQueue;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request verify mail: Verifys the email of a user account.")]
    [Route("/VerifyMail")]
    [MqRequest("auth")]
    public class VerifyMail : RequestBase<VerifyMailResponse>
    {
        [NotNull]
        [ApiMember(Name = "UserName", DataType = "string", Description = "User login name(mail)", IsRequired = true)]
        public string UserName { get; set; }

        [NotNull]
        [ApiMember(Name = "VerificationKey", DataType = "string", Description = "VerificationKey", IsRequired = true)]
        public string VerificationKey { get; set; }
        
        /// <summary>
        /// An enum, so an omitted value arrives as its default.
        /// </summary>
        [ApiMember(Name = "Type", DataType = "UserAccountRole", Description = "Login type", IsRequired = true)]
        public UserAccountRole Type { get; set; }
    }

    public class VerifyMailResponse : ResponseBase { }
}
