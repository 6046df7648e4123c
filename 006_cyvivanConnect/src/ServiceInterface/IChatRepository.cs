/*
 * Declares chat storage: channels per user and topic, channel summaries and read state, and
 * joining and leaving channels. It also covers user aliases, posts, and system or internal
 * messages. Each method takes the caller's IOrmLiteDbContext, channel and post ids are plain
 * strings, and users are identified by GlobalId values.
 */
using System;
using cyvivan.Connect.ServiceModel;
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IChatRepository
    {
        /// <summary>
        /// topic defaults to null, so callers may omit it.
        /// </summary>
        List<Channel> GetChannelsByUserId(IOrmLiteDbContext dbContext, GlobalId userId, string topic = null);
        List<ChannelSummary> GetChannelSummaries(IOrmLiteDbContext dbContext, List<string> channelIds);
        ChannelSummary GetChannelSummaryById(IOrmLiteDbContext dbContext, string channelId);
        Channel UpdateChannelView(IOrmLiteDbContext dbContext, GlobalId userId, string channelId, string topic, GlobalId topicId);
        void MarkChannelsAsRead(IOrmLiteDbContext dbContext, GlobalId userId, List<string> channelIds);
        Channel JoinChannel(IOrmLiteDbContext dbContext, JoinChannel request);
        void LeaveChannel(IOrmLiteDbContext dbContext, LeaveChannel request);
        List<UserAlias> GetAliasesByUserIds(IOrmLiteDbContext dbContext, List<GlobalId> userIds);
        List<Post> GetChannelPosts(IOrmLiteDbContext dbContext, string channelId);
        /// <summary>
        /// limitDate is nullable, so the caller may pass null.
        /// </summary>
        List<Post> GetRecentPosts(IOrmLiteDbContext dbContext, List<string> channelIds, DateTime? limitDate);
        Post CreatePost(IOrmLiteDbContext dbContext, CreatePost request);
        /// <summary>
        /// UpdatePost and DeletePost both take the acting userId alongside the post id, and both
        /// return a Post.
        /// </summary>
        Post UpdatePost(IOrmLiteDbContext dbContext, GlobalId userId, string postId, string message);
        Post DeletePost(IOrmLiteDbContext dbContext, GlobalId userId, string postId);
        void SendInternalMessage(IOrmLiteDbContext dbContext, SendInternalChatMessage req);
        /// <summary>
        /// userId is a nullable GlobalId here, unlike in the other methods, so a caller may pass
        /// null for it.
        /// </summary>
        void CreateSystemMessage(IOrmLiteDbContext dbContext, GlobalId? userId, string message, string messageType, bool notifyByMail, string topic, GlobalId topicId);
    }
}
