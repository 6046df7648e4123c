/*
 * Handles the chat API over ServiceStack: listing a user's channels, viewing one channel's posts,
 * joining, leaving, marking channels as read, and creating, editing, deleting and listing recent
 * posts. Each handler checks its request, passes the request's DbContext to IChatRepository for
 * all data work, and then builds the response with counts, paging and author aliases. Creating a
 * post can also start an email notification through the shared BulkNotificationService, which uses
 * this request's DbContext only during that call. Staffer accounts get wider access: they may view
 * a channel by topic without a ChannelId, and they may list recent posts from all channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Carries an internal chat message: subject and body, the topic it belongs to, the sender and
    /// recipient by name and GlobalId, and an optional due date.
    /// </summary>
    public class SendInternalChatMessage
    {
        public string Subject { get; set; }
        public string Message { get; set; }
        public GlobalId TopicId { get; set; }
        public string Topic { get; set; }

        public string SenderName { get; set; }
        public GlobalId SenderId { get; set; }
        public string RecipientName { get; set; }
        public GlobalId RecipientId { get; set; }
        public int? MskId { get; set; }
        public DateTime? DueDate { get; set; }
    }


    public class ChatService : ServiceBase
    {
        private readonly IChatRepository _chatRepository;
        /// <summary>
        /// A single instance for the whole service, so CreatePost sets its DbContext before each
        /// use and clears it afterwards.
        /// </summary>
        private readonly BulkNotificationService bulkNotificationService;

        private class BulkMailOptions
        {
            public string SqlTemplateName { get; set; }
            public string MailTemplateName { get; set; }
            public string ValidationScriptName { get; set; }
        }

        public ChatService(IChatRepository chatRepository, BulkNotificationService bulkNotificationService)
        {
            _chatRepository = chatRepository;
            this.bulkNotificationService = bulkNotificationService;
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false,
            UserAccountRole.Lecturer, UserAccountRole.User, UserAccountRole.Branch)]
        public GetChannelsResponse Any(GetChannels request)
        {
            request.ThrowIfNull();
            request.UserId.ThrowIfNull($"{nameof(request.UserId)}");

            // The totals below are computed after the unread filter, so they describe only the
            // channels returned. For example, unread counts of 3, null, 0 and 2 give 2 unread
            // channels and 5 unread posts. An empty or null result leaves Channels and both totals
            // at their defaults.
            var channels = _chatRepository.GetChannelsByUserId(DbContext, request.UserId, request.Topic);

            var response = new GetChannelsResponse();
            if (!channels.IsNullOrEmpty())
            {
                if (request.OnlyUnread)
                {
                    // GetValueOrDefault counts a null unread count as 0, so channels with no count
                    // are dropped as well.
                    channels.RemoveAll(c => c.UnreadMsgCount.GetValueOrDefault() == 0);
                }
                response.TotalUnreadChannels = channels.Count(c => c.UnreadMsgCount.GetValueOrDefault() > 0);
                response.TotalUnreadPosts = channels.Sum(c => c.UnreadMsgCount.GetValueOrDefault());
                response.Channels = channels;
            }
            return response;
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false,
            UserAccountRole.Lecturer, UserAccountRole.User, UserAccountRole.Branch)]
        public ViewChannelResponse Any(ViewChannel request)
        {
            request.ThrowIfNull();
            request.UserId.ThrowIfNull($"{nameof(request.UserId)}");
            // Without a ChannelId, the channel is found by topic, and only a staffer session that
            // sends both Topic and a non-empty TopicId may do this. Any other caller gets an
            // ArgumentException.
            if (String.IsNullOrEmpty(request.ChannelId))
            {
                // Mitarbeiter müssen nicht an einem Channel teilnehmen um diese ansehen zu können. 
                var accountType = Session.UserAccountId.TypeCode;
                if (accountType != GlobalId.StafferType || request.Topic.IsNullOrEmpty() || request.TopicId.IsEmpty())
                {
                    throw new ArgumentException("ChannelId or Topic missing.");
                }
            }

            request.TopicId = request.TopicId.RemoveTmpType();
            // The repository records that the user viewed the channel and returns it, so
            // channel.Id is known even when the request had only a topic.
            var channel = _chatRepository.UpdateChannelView(DbContext, request.UserId, request.ChannelId, request.Topic,
                request.TopicId);

            var posts = _chatRepository.GetChannelPosts(DbContext, channel.Id);

            // Deleted message content should only be shown to channel moderators
            if (!posts.IsNullOrEmpty() && channel.Roles != null && !channel.Roles.Contains("moderator"))
            {
                // The text is cleared only when Roles is present and lacks "moderator". A null
                // Roles list leaves every message visible. A caller always keeps the text of their
                // own deleted posts.
                foreach (var post in posts.Where(p => p.DeleteAt.HasValue && !p.UserId.Equals(request.UserId)))
                {
                    post.Message = null;
                }
            }

            var response = new ViewChannelResponse {Channel = channel}; 
            response.TotalElements = posts.Count;
            response.PageNumber = request.PageNumber.GetValueOrDefault(0);
            response.PageSize = request.PageSize.GetValueOrDefault(150);

            // Paging example: PageNumber 2 with the default PageSize 150 gives skip 300. With 320
            // posts, Content gets the last 20. If skip is at or past the total, Content and
            // Elements stay unset.
            var skip = response.PageSize * response.PageNumber;
            if (skip < response.TotalElements)
            {
                // Skip and Take follow the order the repository returned, and the sort by
                // CreatedAt reorders only the posts inside the current page.
                response.Content = posts.Skip(skip).Take(response.PageSize).OrderBy(c => c.CreatedAt).ToList();
                response.Elements = response.Content.Count;
            }

            if (!response.Content.IsNullOrEmpty())
            {
                // Aliases are loaded only for authors on the current page, and each author only
                // once.
                var userIds = response.Content.Select(p => p.UserId).Distinct().ToList();
                var aliases = _chatRepository.GetAliasesByUserIds(DbContext, userIds);
                response.ChannelMembers = aliases;
            }

            return response;
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false,
            UserAccountRole.Lecturer, UserAccountRole.User, UserAccountRole.Branch)]
        public MarkChannelsAsReadResponse Any(MarkChannelsAsRead request)
        {
            request.ThrowIfNull();
            request.UserId.ThrowIfNull($"{nameof(request.UserId)}");
            // An empty list of ChannelIds is rejected here, before the repository is called.
            request.ChannelIds.ThrowIfNullOrEmpty($"{nameof(request.ChannelIds)}");

            _chatRepository.MarkChannelsAsRead(DbContext, request.UserId, request.ChannelIds);

            return new MarkChannelsAsReadResponse();
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false,
            UserAccountRole.Lecturer, UserAccountRole.User, UserAccountRole.Branch)]
        public JoinChannelResponse Any(JoinChannel request)
        {
            request.ThrowIfNull();
            request.UserId.ThrowIfNull($"{nameof(request.UserId)}");
            // Joining needs a Topic. TopicId goes through RemoveTmpType, just as in the view and
            // create handlers.
            request.Topic.ThrowIfNullOrEmpty(nameof(request.Topic));

            request.TopicId = request.TopicId.RemoveTmpType();

            var channel = _chatRepository.JoinChannel(DbContext, request);

            return new JoinChannelResponse() {Channel = channel};
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false,
            UserAccountRole.Lecturer, UserAccountRole.User, UserAccountRole.Branch)]
        public LeaveChannelResponse Any(LeaveChannel request)
        {
            request.ThrowIfNull();
            request.UserId.ThrowIfNull($"{nameof(request.UserId)}");
            if (String.IsNullOrEmpty(request.ChannelId))
            {
                // Without a ChannelId, a ChannelMemberId above zero is required. A missing, zero
                // or negative id makes the request fail with an argument-missing exception.
                if (!request.ChannelMemberId.HasValue || request.ChannelMemberId.Value <= 0)
                {
                    throw new cyvivanConnectArgumentMissingException("channelId", "Channel oder ChannelMember Id fehlt.");
                }
            }

            _chatRepository.LeaveChannel(DbContext, request);

            return new LeaveChannelResponse();
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false,
            UserAccountRole.Lecturer, UserAccountRole.User, UserAccountRole.Branch)]
        public CreatePostResponse Any(CreatePost request)
        {
            request.ThrowIfNull();
            request.UserId.ThrowIfNull($"{nameof(request.UserId)}");
            request.Message.ThrowIfNullOrEmpty($"{nameof(request.Message)}");

            // A post must name either a channel or a topic. The repository gets the whole request
            // to work out which channel it belongs to.
            if (String.IsNullOrEmpty(request.ChannelId) && String.IsNullOrEmpty(request.Topic))
            {
                throw new System.ArgumentException("Nachricht konnte nicht gesendet werden. (ChannelId and Topic missing)");
            }

            request.TopicId = request.TopicId.RemoveTmpType();
            var post = _chatRepository.CreatePost(DbContext, request);
            // The summary is loaded by the post's own ChannelId, so it also works when the request
            // gave only a topic.
            var channel = _chatRepository.GetChannelSummaryById(DbContext, post.ChannelId);
            // Send notification via email to the channel members
            if (request.NotifyByMail.GetValueOrDefault(false)
                && !String.IsNullOrWhiteSpace(request.Message)
                && channel != null)
            {
                log.Debug("Sending notification for new post via bulk mail job.");
                // Starts a bulk mail job. The SQL template gets the new post's Id as a parameter,
                // and NoBulkLog is set.
                var instructionRequest = new SendBulkMails
                {
                    Culture = request.Culture,
                    Name = channel.Name,
                    Description = "Send chat message via email",
                    SqlTemplate = "ChatNotificationEmail",
                    NoBulkLog = true,
                    MailTemplate = "bulk_chat_notification.tmpl",
                    SqlParams = new Dictionary<string, object> { { "PostId", post.Id } },
                    ValidationScript = ""
                };
                // The finally block always clears the borrowed DbContext. If sending throws, the
                // exception still goes to the caller, but the post has already been created.
                try
                {
                    bulkNotificationService.DbContext = DbContext; // Give running ServiceStack request database context
                    bulkNotificationService.Any(instructionRequest);
                    log.Info($"Notification of new message (Id:{post.Id}) was sent to channel members ('{channel.Id}: {channel.Name}).");
                }
                finally
                {
                    bulkNotificationService.DbContext = null;
                }
            }

            return new CreatePostResponse {Post = post};
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false,
            UserAccountRole.Lecturer, UserAccountRole.User, UserAccountRole.Branch)]
        public UpdatePostResponse Any(UpdatePost request)
        {
            request.ThrowIfNull();
            request.UserId.ThrowIfNull($"{nameof(request.UserId)}");
            request.PostId.ThrowIfNullOrEmpty($"{nameof(request.PostId)}");

            // Message is not checked here; the repository gets it as sent, null or empty included.
            var post = _chatRepository.UpdatePost(DbContext, request.UserId, request.PostId, request.Message);

            return new UpdatePostResponse {Post = post};
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false,
            UserAccountRole.Lecturer, UserAccountRole.User, UserAccountRole.Branch)]
        public DeletePostResponse Any(DeletePost request)
        {
            request.ThrowIfNull();
            request.UserId.ThrowIfNull($"{nameof(request.UserId)}");
            request.PostId.ThrowIfNullOrEmpty($"{nameof(request.PostId)}");

            var post = _chatRepository.DeletePost(DbContext, request.UserId, request.PostId);

            return new DeletePostResponse { Post = post };
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false,
            UserAccountRole.Lecturer, UserAccountRole.User, UserAccountRole.Branch)]
        public GetRecentPostsResponse Any(GetRecentPosts request)
        {
            request.ThrowIfNull();
            request.UserId.ThrowIfNull($"{nameof(request.UserId)}");

            var response = new GetRecentPostsResponse();

            // This list stays empty for a global request from a staffer, so GetRecentPosts then
            // gets an empty list of channel ids.
            var channels = new List<Channel>();
            // Only staffers may retrieve all chat messages
            if (!request.Global || Session.UserAccountId.TypeCode != GlobalId.StafferType)
            {
                channels = _chatRepository.GetChannelsByUserId(DbContext, request.UserId,
                   request.Topic);
                if (channels.IsNullOrEmpty()) return response;
            }
            var posts = _chatRepository.GetRecentPosts(DbContext, channels.Select(c => c.Id).ToList(), request.LimitDate);
            if (posts.IsNullOrEmpty()) return response;

            response.PageNumber = request.PageNumber.GetValueOrDefault(0);
            response.PageSize = request.PageSize.GetValueOrDefault(150);
            response.TotalElements = posts.Count;

            var skip = response.PageSize * response.PageNumber;
            if (skip < response.TotalElements)
            {
                // Unlike ViewChannel, the posts are sorted newest first before paging, so each
                // page holds the next newest posts across the whole result.
                response.Content = posts.OrderByDescending(p => p.CreatedAt).Skip(skip).Take(response.PageSize).ToList();
                response.Elements = response.Content.Count;
            }

            if (!response.Content.IsNullOrEmpty())
            {
                var userIds = response.Content.Select(p => p.UserId).Distinct().ToList();
                var aliases = _chatRepository.GetAliasesByUserIds(DbContext, userIds);
                response.ChannelMembers = aliases;

                // Each channel on the page is listed once, to match it with its summary.
                var channelIds = response.Content.Select(p => p.ChannelId).Distinct().ToList();
                // Only staffers may retrieve all chat messages
                if (!request.Global || Session.UserAccountId.TypeCode != GlobalId.StafferType)
                {
                    // The channels loaded earlier are cast to ChannelSummary and kept only if a
                    // post on this page belongs to them.
                    response.ChannelSummaries = channels.Where(c => channelIds.Contains(c.Id)).Select(c => (ChannelSummary)c).ToList();
                }
                else
                {
                    // In the global staffer case no channels were loaded, so the summaries come
                    // from the repository by id.
                    response.ChannelSummaries = _chatRepository.GetChannelSummaries(DbContext, channelIds);
                }
            }

            return response;
        }
    }
}
