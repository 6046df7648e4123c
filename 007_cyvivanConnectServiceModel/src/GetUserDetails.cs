/*
 * Request and reply for looking up a user account by login name and role at /userdetails. The
 * reply returns the account id twice, once under the current name and once under the property
 * marked Obsolete, together with the user name, the account's roles and a free-form ExtraData
 * dictionary.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MessageQueue;
using cyvivan.Connect.ServiceModel;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request user details (for request token)")]
    [Route("/userdetails")]
    [DataContract]
    [MqRequest("auth")]
    public class GetUserDetails : RequestBase<GetUserDetailsResponse>
    {
        [DataMember]
        [ApiMember(Name = "UserName", DataType = "string", Description = "User login name (email)", IsRequired = true)]
        public string UserName { get; set; }

        /// <summary>
        /// A single UserAccountRole value, whereas the reply returns a list of roles.
        /// </summary>
        [ApiMember(Name = "Role", DataType = "UserAccountRole", Description = "List of additional roles. (All login can register to courses).", IsRequired = true)]
        [DataMember]
        public UserAccountRole Role { get; set; }
    }

    [DataContract]
    public class GetUserDetailsResponse : ResponseBase
    {
        [DataMember]
        [ApiMember(Name = "UserAccountId", DataType = "string", Description = "Id of UserAccount", IsRequired = true)]
        public GlobalId UserAccountId { get; set; }

        /// <summary>
        /// Marked Obsolete, so code that reads or writes it compiles with a warning; it is still a
        /// DataMember and still serialized.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserAcccountId", DataType = "string", Description = "OBSOLETE/DEPRECATED: Id of UserAccount", IsRequired = true)]
        [System.Obsolete]
        public GlobalId UserAcccountId { get; set; }

        [DataMember]
        [ApiMember(Name = "UserName", DataType = "string", Description = "User login name (email)", IsRequired = true)]
        public string UserName { get; set; }

        [ApiMember(Name = "Roles", DataType = "List of strings", Description = "List of additional roles. (All login can register to courses).", IsRequired = true)]
        [DataMember]
        public List<UserAccountRole> Roles { get; set; }

        /// <summary>
        /// Values are typed object, so each key can hold a value of any type.
        /// </summary>
        [ApiMember(Name = "ExtraData", DataType = "Dictionary<string,string>", Description = "Dictionary with additional data.", IsRequired = true)]
        [DataMember]
        public Dictionary<string, object> ExtraData { get; set; }

        /// <summary>
        /// Not serialized; recomputed from UserAccountId.LocalId on each read.
        /// </summary>
        [IgnoreDataMember]
        public string Sid
        {
            get { return UserAccountId.LocalId; }
        }
    }
}
