/*
 * Defines the chat message contracts, each request class tied to its response class through the
 * generic argument of AuthenticatedRequest; for example, sending LeaveChannel yields a
 * LeaveChannelResponse. Every request here names the acting user in a GlobalId UserId, carries
 * MqRequest("chat", false, 15000, 5) with the same arguments, and declares no REST route. Channels
 * are addressed by a ChannelId or by a Topic/TopicId pair, and posts by a string PostId.
 * GetRecentPosts and ViewChannel also implement IPageableRequest and return a page of Post items
 * through PagedResponse<Post>, with extra channel data alongside.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    [ApiAttribute("LeaveChannel")]
    [MqRequest("chat", false, 15000, 5)]
    public class LeaveChannel : AuthenticatedRequest<LeaveChannelResponse>
    {
        [DataMember]
        public GlobalId UserId { get; set; }

        [DataMember]
        public string ChannelId { get; set; }

        /// <summary>
        /// Nullable int, unlike the string ChannelId, so a request can leave it null and send only
        /// the channel id.
        /// </summary>
        [DataMember]
        public int? ChannelMemberId { get; set; }
    }

    [DataContract]
    public class LeaveChannelResponse : ResponseBase
    {
    }

    [DataContract]
    [ApiAttribute("JoinChannel")]
    [MqRequest("chat", false, 15000, 5)]
    public class JoinChannel : AuthenticatedRequest<JoinChannelResponse>
    {
        [DataMember]
        public GlobalId UserId { get; set; }

        /// <summary>
        /// Topic is free text and TopicId is a GlobalId, so a channel to join is described by its
        /// topic rather than by a ChannelId.
        /// </summary>
        [DataMember]
        public string Topic { get; set; }

        [DataMember]
        public GlobalId TopicId { get; set; }

    }

    [DataContract]
    public class JoinChannelResponse : ResponseBase
    {
        /// <summary>
        /// The channel involved in the join, returned with the response.
        /// </summary>
        [DataMember]
        public Channel Channel { get; set; }
    }

    [DataContract]
    [ApiAttribute("DeletePost")]
    [MqRequest("chat", false, 15000, 5)]
    public class DeletePost : AuthenticatedRequest<DeletePostResponse>
    {
        [DataMember]
        public GlobalId UserId { get; set; }

        /// <summary>
        /// Posts are keyed by string ids here, while users are keyed by GlobalId.
        /// </summary>
        [DataMember]
        public string PostId { get; set; }
    }

    [DataContract]
    public class DeletePostResponse : ResponseBase
    {
        /// <summary>
        /// Returns the affected Post even though the request is a delete.
        /// </summary>
        [DataMember]
        public Post Post { get; set; }
    }

    [DataContract]
    [ApiAttribute("UpdatePost")]
    [MqRequest("chat", false, 15000, 5)]
    public class UpdatePost : AuthenticatedRequest<UpdatePostResponse>
    {
        [DataMember]
        public GlobalId UserId { get; set; }

        [DataMember]
        public string PostId { get; set; }

        /// <summary>
        /// Replacement text for the post named by PostId.
        /// </summary>
        [DataMember]
        public string Message { get; set; }
    }

    [DataContract]
    public class UpdatePostResponse : ResponseBase
    {
        [DataMember]
        public Post Post { get; set; }
    }

    [DataContract]
    [ApiAttribute("CreatePost")]
    [MqRequest("chat", false, 15000, 5)]
    public class CreatePost : AuthenticatedRequest<CreatePostResponse>
    {
        [DataMember]
        public GlobalId UserId { get; set; }

        /// <summary>
        /// By id
        /// </summary>
        [DataMember]
        public string ChannelId { get; set; }

        // to answer another post
        [DataMember]
        public string RootId { get; set; }

        // to answer a specific comment
        [DataMember]
        public string ParentId { get; set; }

        // Creates the channel if not already exists
        // ignored if Channel id is set
        [DataMember]
        public string Topic { get; set; }

        /// <summary>
        /// GlobalId counterpart of the Topic string above.
        /// </summary>
        [DataMember]
        public GlobalId TopicId { get; set; }

        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Send post in email form. Member could disallow this.
        /// If true all members will get it by email.
        /// </summary>
        [DataMember]
        public bool? NotifyByMail { get; set; }

        /// <summary>
        /// types admin, system, join, post
        /// </summary>
        [DataMember]
        public string Type { get; set; }
    }

    [DataContract]
    public class CreatePostResponse : ResponseBase
    {
        [DataMember]
        public Post Post { get; set;  }
    }

    [DataContract]
    [ApiAttribute("MarkChannelsAsRead")]
    [MqRequest("chat", false, 15000, 5)]
    public class MarkChannelsAsRead : AuthenticatedRequest<MarkChannelsAsReadResponse>
    {
        [DataMember]
        public GlobalId UserId { get; set; }

        /// <summary>
        /// String ids, so several channels can be marked in one request; compare GetChannels, which
        /// takes List&lt;GlobalId&gt;, so ids passed between the two need converting.
        /// </summary>
        [DataMember]
        public List<string> ChannelIds { get; set; }
    }

    [DataContract]
    public class MarkChannelsAsReadResponse : ResponseBase
    {

    }

    /// <summary>
    /// Uses [Api] where the other chat requests use [ApiAttribute]; in C# both name the same
    /// ServiceStack attribute.
    /// </summary>
    [DataContract]
    [Api("GetPosts")]
    [MqRequest("chat", false, 15000, 5)]
    public class GetRecentPosts : AuthenticatedRequest<GetRecentPostsResponse>, IPageableRequest
    {
        [DataMember]
        public GlobalId UserId { get; set; }

        /// <summary>
        /// Nullable: null means the caller sent no limit date.
        /// </summary>
        [DataMember]
        public DateTime? LimitDate { get; set; }

        /// <summary>
        /// Non-nullable bool, so a request that omits it deserializes as false.
        /// </summary>
        [DataMember]
        public bool Global { get; set; }

        [DataMember]
        public string Topic { get; set; }

        /// <summary>
        /// PageSize and PageNumber are nullable, so a caller may omit either; together they satisfy
        /// IPageableRequest.
        /// </summary>
        [DataMember]
        public int? PageSize { get; set; }

        [DataMember]
        public int? PageNumber { get; set; }
    }

    /// <summary>
    /// Adds channel summaries and member aliases alongside the page of Post items inherited from
    /// PagedResponse&lt;Post&gt;.
    /// </summary>
    [DataContract]
    public class GetRecentPostsResponse : PagedResponse<Post>
    {
        [DataMember]
        public List<ChannelSummary> ChannelSummaries { get; set; }

        [DataMember]
        public List<UserAlias> ChannelMembers { get; set; }

    }


    /// <summary>
    /// Pageable like GetRecentPosts; the channel can be named by ChannelId or by TopicId/Topic.
    /// </summary>
    [DataContract]
    [ApiAttribute("ViewChannels")]
    [MqRequest("chat", false, 15000, 5)]
    public class ViewChannel : AuthenticatedRequest<ViewChannelResponse>, IPageableRequest
    {
        [DataMember]
        public GlobalId UserId { get; set; }

        [DataMember]
        public string ChannelId { get; set; }

        [DataMember]
        public int? PageSize { get; set; }

        [DataMember]
        public int? PageNumber { get; set; }

        [DataMember]
        public GlobalId TopicId { get; set; }

        [DataMember]
        public string Topic { get; set; }
    }

    /// <summary>
    /// The posts arrive as the inherited page, while Channel and ChannelMembers describe the viewed
    /// channel.
    /// </summary>
    [DataContract]
    public class ViewChannelResponse : PagedResponse<Post>
    {
        [DataMember]
        public Channel Channel { get; set; }

        [DataMember]
        public List<UserAlias> ChannelMembers { get; set; }
    }

    [DataContract]
    [ApiAttribute("GetChannels")]
    [MqRequest("chat", false, 15000, 5)]
    public class GetChannels : AuthenticatedRequest<GetChannelsResponse>
    {
        [DataMember]
        public GlobalId UserId { get; set; }

        /// <summary>
        /// Non-nullable, so omitting it deserializes as false.
        /// </summary>
        [DataMember]
        public bool OnlyUnread { get; set; }

        [DataMember]
        public string Topic { get; set; }

        [DataMember]
        public List<GlobalId> ChannelIds { get; set; }
    }

    [DataContract]
    public class GetChannelsResponse : ResponseBase
    {
        /// <summary>
        /// Plain ints returned next to the Channels list, so they are never null.
        /// </summary>
        [DataMember]
        public int TotalUnreadChannels { get; set; }

        [DataMember]
        public int TotalUnreadPosts { get; set; }

        [DataMember]
        public List<Channel> Channels { get; set; }
    }
}
