/*
 * Data contracts for chat channels exchanged through a ServiceStack API. ChannelSummary carries
 * id, topic and name, and Channel extends it with timestamps, message counters and one user's
 * membership data. DataMember marks what gets serialized, while the ApiMember attributes only feed
 * API metadata and check nothing.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Lightweight channel view, used on its own or as the base of Channel, so both share the four
    /// identifying members.
    /// </summary>
    [DataContract]
    public class ChannelSummary
    {
        [DataMember]
        [ApiMember(Name = "Id", IsRequired = true, Description = "Channel id (guid)",
            DataType = "string")]
        public string Id { get; set; }


        [DataMember]
        [ApiMember(Name = "Topic", IsRequired = true, Description = "Topic (Planning,...)",
            DataType = "string")]
        public string Topic { get; set; }

        /// <summary>
        /// Typed as GlobalId in code but announced to API consumers as a string.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TopicId", IsRequired = true, Description = "TopicId",
            DataType = "string")]
        public GlobalId TopicId { get; set; }

        [DataMember]
        [ApiMember(Name = "Name", IsRequired = true, Description = "Name",
            DataType = "string")]
        public string Name { get; set; }

        /// <summary>
        /// Parameterless constructor that serializers call to create an instance before they fill
        /// its members.
        /// </summary>
        public ChannelSummary()
        {
        }

    }

    /// <summary>
    /// Full channel record that mixes channel-wide values with per-user ones (UserId,
    /// UnreadMsgCount, LastViewedAt, Roles, ChannelMemberId), so one instance describes the channel
    /// as one member sees it.
    /// </summary>
    [DataContract]
    public class Channel : ChannelSummary
    {
        [DataMember]
        [ApiMember(Name = "CreatedAt", IsRequired = true, Description = "Date channel was created",
            DataType = nameof(DateTime))]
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
        /// Single-letter code per the API description: O for open, D for direct and G for group,
        /// with group as the default; the property itself does not enforce these values.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Type", IsRequired = true, Description = "Channeltype O=Open D=Direct G=Group default=Group",
            DataType = "string")]
        public string Type { get; set; }

        [DataMember]
        [ApiMember(Name = "LastPostAt", IsRequired = true, Description = "LastPostAt",
            DataType = nameof(DateTime))]
        public DateTime? LastPostAt { get; set; }

        [DataMember]
        [ApiMember(Name = "TotalMsgCount", IsRequired = true, Description = "TotalMsgCount",
            DataType = "int")]
        public int? TotalMsgCount { get; set; }

        [DataMember]
        [ApiMember(Name = "UserId", IsRequired = true, Description = "UserId",
            DataType = nameof(GlobalId))]
        public GlobalId UserId { get; set; }

        [DataMember]
        [ApiMember(Name = "UnreadMsgCount", IsRequired = true, Description = "UnreadMsgCount",
            DataType = "int")]
        public int? UnreadMsgCount { get; set; }

        [DataMember]
        [ApiMember(Name = "LastViewedAt", IsRequired = true, Description = "Date channel was last viewed",
        DataType = nameof(DateTime))]
        public DateTime? LastViewedAt { get; set; }

        /// <summary>
        /// Roles are held as one string rather than a collection.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Roles", IsRequired = true, Description = "Roles of the user",
        DataType = nameof(Roles))]
        public string Roles { get; set; }

        [DataMember]
        [ApiMember(Name = "ChannelMemberId", IsRequired = true, Description = "ChannelMemberId",
            DataType = "int")]
        public int? ChannelMemberId { get; set; }
    }
}
