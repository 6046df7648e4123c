/*
 * Serializable session description: a session id with its owner account, optional user name,
 * vendor and client ids, expiry time, roles and scope values. All fields are plain settable
 * properties with no checks of their own, so any consumer must handle missing values.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using ServiceStack.DataAnnotations;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class SessionData
    {
        [ApiMember(Name = "SessionId", DataType = "string", Description = "Id of current session/ raw token", IsRequired = true)]
        [DataMember]
        public string SessionId { get; set; }

        /// <summary>
        /// Typed as GlobalId although the API docs give its DataType as string.
        /// </summary>
        [ApiMember(Name = "UserAccountId", DataType = "string", Description = "Owner of session (=userAccountId in most cases)", IsRequired = true)]
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        [ApiMember(Name = "UserName", IsRequired = false, Description = "UserName", DataType = "string")]
        public string UserName { get; set; }

        [DataMember]
        [ApiMember(Name = "VendorId", IsRequired = false, Description = "Vendor Id", DataType = "string")]
        public string VendorId { get; set; }

        [DataMember]
        [ApiMember(Name = "ClientId", IsRequired = false, Description = "Client id", DataType = "string")]
        public string ClientId { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ExpiresAt", IsRequired = false, Description = "Session expires at", DataType = "DateTime")]
        public DateTime ExpiresAt { get; set; }

        /// <summary>
        /// The list is null until assigned; IsRequired only documents the API and fills nothing.
        /// </summary>
        [ApiMember(Name = "Roles", DataType = "List of UserAccountRole", Description = "List of additional roles, e.g. lecturer. (All login can register to courses).", IsRequired = true)]
        [DataMember]
        public List<UserAccountRole> Roles { get; set; }

        /// <summary>
        /// Like Roles, null until a caller assigns a list.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Scope", IsRequired = true, Description = "List of scope values", DataType = "List<string>")]
        public List<string> Scope { get; set; }
    }
}
