/*
 * Carries the external identity of a user (account id, company id, user name) together with a
 * person record. It also defines a small result holding whether an external session is valid and
 * its session id.
 */
using JetBrains.Annotations;
using ServiceStack;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceModel
{
    public class ExternalLoginDetails
    {
        [ApiMember(
            Name = nameof(ExternalUserAcccountId),
            DataType = DataTypes.String,
            Description = "Id of UserAccount in external system",
            IsRequired = true)]
        public GlobalId ExternalUserAccountId { get; set; }

        /// <summary>
        /// Obsolete duplicate with its own storage, so setting ExternalUserAccountId leaves this
        /// property unchanged and vice versa. UsedImplicitly keeps code analysis from flagging it
        /// as unused.
        /// </summary>
        [System.Obsolete]
        [ApiMember(
            Name = nameof(ExternalUserAcccountId),
            DataType = DataTypes.String,
            Description = "Id of UserAccount in external system",
            IsRequired = true)]
        [UsedImplicitly(ImplicitUseTargetFlags.Default)]
        public GlobalId ExternalUserAcccountId { get; set; }

        [ApiMember(
            Name = nameof(ExternalCompanyId),
            DataType = DataTypes.String,
            Description = "Id of user's company in external system",
            IsRequired = true)]
        public GlobalId ExternalCompanyId { get; set; }

        [ApiMember(
            Name = nameof(UserName),
            DataType = DataTypes.String,
            Description = "UserName",
            IsRequired = true)]
        public string UserName { get; set; }

        /// <summary>
        /// Without ApiMember it is missing from the generated API metadata. As a public property of
        /// a class without DataContract, it is still serialized.
        /// </summary>
        public Person Person { get; set; } // Intentionally no [ApiMember] attribute.
    }

    /// <summary>
    /// SessionId and IsValid are set independently, and nothing here ties one to the other.
    /// </summary>
    public class ExternalSessionInfo
    {
        public bool IsValid { get; set; }
        public string SessionId { get; set; }
    }
}
