/*
 * Defines the add-login request and its reply as ServiceStack DTOs at /addLogin. The request
 * derives from EncryptableRequestBase, so only Password passes through the EncryptedBase
 * Encrypt/Decrypt pair, while UserAccountId, UserName and BaseLink travel as given. The response
 * echoes the account id and user name back.
 */
using System;
using System.Runtime.Serialization;
using cyvivan.Connect.ServiceModel;
using MessageQueue;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [Route("/addLogin")]
    [DataContract]
    [MqRequest("auth")]
    public class AddLogin : EncryptableRequestBase<AddLoginResponse>
    {
        [ApiMember(Name = "UserAccountId", DataType = "string", Description = "Id of UserAccount", IsRequired = true)]
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        [ApiMember(Name = "UserName", DataType = "string", Description = "UserName. Should normally be email of user.", IsRequired = true)]
        public string UserName { get; set; }

        [DataMember]
        [ApiMember(Name = "Password", DataType = "string", Description = "Password of user account", IsRequired = true)]
        public string Password { get; set; }

        [DataMember]
        [ApiMember(Name = "BaseLink", DataType = "string", Description = "Base url for double-opt-in login", IsRequired = false)]
        public string BaseLink { get; set; }

        /// <summary>
        /// EncryptedBase.Encrypt calls this only while IsEncrypted is false and sets the flag
        /// afterwards, so calling Encrypt twice does not encrypt Password twice; the value is
        /// replaced in place.
        /// </summary>
        protected override void encryptContent()
        {
            Password = encryptString(Password);
        }

        protected override void decryptContent()
        {
            Password = decryptString(Password);
        }

        /// <summary>
        /// Not serialized; it returns UserName on every read, so it is null whenever UserName is
        /// null.
        /// </summary>
        [IgnoreDataMember]
        public string Sid
        {
            get { return UserName; }
        }
    }

    [DataContract]
    public class AddLoginResponse : ResponseBase, IHasContextId
    {
        [DataMember]
        [ApiMember(Name = "UserAccountId", DataType = "string", Description = "Id of UserAccount", IsRequired = true)]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        [ApiMember(Name = "UserAcccountId", DataType = "string", Description = "OBSOLETE/DEPRECATED: Id of UserAccount", IsRequired = true)]
        [Obsolete]
        public GlobalId UserAcccountId { get; set; }

        [DataMember]
        [ApiMember(Name = "UserName", DataType = "string", Description = "UserName", IsRequired = true)]
        public string UserName { get; set; }

        /// <summary>
        /// Computed from UserAccountId.LocalId on each read rather than stored.
        /// </summary>
        [DataMember]
        [IgnoreDataMember]
        public string Sid
        {
            get { return UserAccountId.LocalId; }
        }
    }
}
