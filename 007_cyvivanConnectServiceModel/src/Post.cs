/*
 * Data contract for one chat message in a channel, with creation, update and delete timestamps,
 * the author, the text and a system type. RootId and ParentId place a reply within a thread, and
 * NotifyByMail says whether other members should receive an email. The ApiMember attributes only
 * feed ServiceStack's API metadata and do not validate values.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class Post
    {
        [DataMember]
        [ApiMember(Name = "Id", IsRequired = true, Description = "Channel id (guid)",
            DataType = "string")]
        public string Id { get; set; }

        [DataMember]
        [ApiMember(Name = "CreatedAt", IsRequired = true, Description = "Date channel was created", DataType = nameof(DateTime))]
        public DateTime? CreatedAt { get; set; }

        [DataMember]
        [ApiMember(Name = "UpdateAt", IsRequired = true, Description = "Date channel was updated last",
        DataType = nameof(DateTime))]
        public DateTime? UpdateAt { get; set; }

        [DataMember]
        [ApiMember(Name = "DeleteAt", IsRequired = true, Description = "Date channel was deleted",
        DataType = nameof(DateTime))]
        public DateTime? DeleteAt { get; set; }

        /// <summary>
        /// A GlobalId in code, described to API consumers as a string.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserId", IsRequired = true, Description = "User id",
            DataType = "string")]
        public GlobalId UserId { get; set; }

        [DataMember]
        [ApiMember(Name = "ChannelId", IsRequired = true, Description = "Channel id",
            DataType = "string")]
        public string ChannelId { get; set; }

        /// <summary>
        /// Both stay empty for top-level posts. A reply sets ParentId to its direct parent and
        /// RootId to the thread's first post, so a reply to a reply keeps the same RootId but gets
        /// a different ParentId.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RootId", IsRequired = false, Description = "root post id (if this is a child post)",
            DataType = "string")]
        public string RootId { get; set; }

        [DataMember]
        [ApiMember(Name = "ParentId", IsRequired = false, Description = "Parent post id (if this is a child post)",
            DataType = "string")]
        public string ParentId { get; set; }

        [DataMember]
        [ApiMember(Name = "Message", IsRequired = true, Description = "Message",
            DataType = "string")]
        public string Message { get; set; }

        /// <summary>
        /// A string rather than an enum, so system event types such as channel_join are not checked
        /// here.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Type", IsRequired = true, Description = "System Types like channel_join, channel_leave, ...",
            DataType = "string")]
        public string Type { get; set; }
       
        /// <summary>
        /// Nullable, so null leaves the choice unstated, unlike an explicit false.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "NotifyByMail", IsRequired = false, Description = "Should other channel members be notified by mail?",
            DataType = "boolean")]
        public bool? NotifyByMail { get; set; }

        public Post()
        {
        }
    }
}
