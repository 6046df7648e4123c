/*
 * Data contract linking one user to one chat channel, carrying the member's user type, roles,
 * read-message count, notification settings and view or update timestamps, both for serialization
 * and for ServiceStack API metadata.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;


namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class ChannelMember
    {
        /// <summary>
        /// Numeric key, although the ApiMember DataType advertises it as a string.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Id", IsRequired = true, Description = "ChannelMember id",
            DataType = "string")]
        public long Id { get; set; }

        [DataMember]
        [ApiMember(Name = "ChannelId", IsRequired = true, Description = "Channel ID (guid)",
            DataType = "string")]
        public string ChannelId { get; set; }

        [DataMember]
        [ApiMember(Name = "UserId", IsRequired = true, Description = "User id",
            DataType = "string")]
        public string UserId { get; set; }

        /// <summary>
        /// One-letter code per the description: L for lecturer, P for person and S for staff;
        /// nothing here validates it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserType", IsRequired = true, Description = "UserType (Lecturer L, Person P, Staff S)",
            DataType = "string")]
        public string UserType { get; set; }

        /// <summary>
        /// Role names are kept together in one string, not in a collection.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Roles", IsRequired = true, Description = "List of roles (Admin,Moderator,User,Guest,...)",
            DataType = "string")]
        public string Roles { get; set; }


        /// <summary>
        /// Per its API description this counts read messages only, and null means no count is
        /// present.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "MsgCount", IsRequired = true, Description = "Number of read messages",
            DataType = "int")]
        public int? MsgCount { get; set; }

        /// <summary>
        /// Notification settings are kept as one opaque string that this class does not parse.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "NotifyProps", IsRequired = true, Description = "Notification properties for this channel",
             DataType = "string")]
        public string NotifyProps { get; set; }


        [DataMember]
        [ApiMember(Name = "LastViewedAt", IsRequired = true, Description = "time the channel was last viewed",
         DataType = "DateTime?")]
        public DateTime? LastViewedAt { get; set; }

        [DataMember]
        [ApiMember(Name = "LastUpdateAt", IsRequired = true, Description = "last action (post,edit,mark as unread)",
         DataType = "DateTime?")]
        public DateTime? LastUpdateAt { get; set; }


        public ChannelMember()
        {
        }
    }
}
