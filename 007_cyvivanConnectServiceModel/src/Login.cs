/*
 * Login contract: the request carries the user name, account role, password and optional client id
 * and scopes, and the response returns the session id, user account id, user name, roles and extra
 * data. The request derives from EncryptableRequestBase, and its two overrides change only
 * Password; the other fields keep their values. Sid on both types is computed and marked
 * [IgnoreDataMember], so it is never part of the serialized message.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Login request
    /// </summary>
    [Api("Login request")]
    [Route("/login")]
    [DataContract]
    [MqRequest("auth")]
    public class Login : EncryptableRequestBase<LoginResponse>, IHasContextId, IClientInfos
    {
        /// <summary>
        /// User's login name (email)
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserName", DataType = "string", Description = "User login name (email)", IsRequired = true)]
        public string UserName { get; set; }

        /// <summary>
        /// Type of login account
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Type", IsRequired = true, Description = "Type of required login (internal vs. user)", DataType = "UserAccountRole")]
        public UserAccountRole Type { get; set; }

        /// <summary>
        ///     Login password
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Password", DataType = "string", Description = "User login password", IsRequired = true)]
        public string Password { get; set; }

        /// <summary>
        /// Sid mirrors UserName and has no setter; because it is not serialized, a receiver
        /// recovers it from UserName.
        /// </summary>
        [IgnoreDataMember]
        public string Sid
        {
            get { return UserName; }
        }

        /// <summary>
        /// Optional: client id
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ClientId", DataType = "string", Description = "Optional: client id", IsRequired = true)]
        public string ClientId { get; set; }

        /// <summary>
        /// Optional: List of client scopes
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Scope", IsRequired = false, Description = "Optional: List of client scopes", DataType = "List<string>")]
        public List<string> Scope { get; set; }


        /// <summary>
        /// Overwrites Password in place with EncryptionHelper.EncryptString(Password), so the plain
        /// text is not kept anywhere else on the object.
        /// </summary>
        protected override void encryptContent()
        {
            Password = EncryptionHelper.EncryptString(Password);
        }

        /// <summary>
        /// Counterpart of encryptContent: overwrites Password with
        /// EncryptionHelper.DecryptString(Password).
        /// </summary>
        protected override void decryptContent()
        {
            Password = EncryptionHelper.DecryptString(Password);
        }
    }

    /// <summary>
    ///     Returns basic informations about the logged in user
    /// </summary>
    [DataContract]
    public class LoginResponse : ResponseBase, IHasContextId
    {
        /// <summary>
        /// Id of the current session
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SessionId", DataType = "string", Description = "Id of current session", IsRequired = true)]
        public string SessionId { get; set; }

        /// <summary>
        /// Id of the authenticated user
        /// </summary>
        [IgnoreDataMember]
        public string Sid { get { return UserAccountId.LocalId; } }

        /// <summary>
        /// Sid reads UserAccountId.LocalId, so this must be set before Sid is read, or a
        /// NullReferenceException follows.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserAccountId", DataType = "string", Description = "Id of UserAccount", IsRequired = true)]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        [ApiMember(Name = "UserName", DataType = "string", Description = "UserName", IsRequired = true)]
        public string UserName { get; set; }

        [DataMember]
        [ApiMember(Name = "Roles", DataType = "List of strings", Description = "List of additional roles. (All login can register to courses).", IsRequired = true)]
        public List<UserAccountRole> Roles { get; set; }

        /// <summary>
        /// ExtraData values are typed object, so callers must check or convert each value before
        /// using it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ExtraData", DataType = "Dictionary<string,string>", Description = "Dictionary with additional data.", IsRequired = true)]
        public Dictionary<string, object> ExtraData { get; set; }
    }
}
