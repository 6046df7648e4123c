/*
 * Reads and writes chat channels, channel memberships and posts through OrmLite for the current
 * vendor in State, and is the shared base for concrete chat repositories. Per-user channel lookups
 * run named SQL templates from ConfigurationManager, picked by the user's type code, with extra
 * conditions appended. Posts and channel rows are written directly through the typed tables. Each
 * write that adds a post recounts the channel's posts and stores the total on the channel, and
 * membership rows keep a per-user message count that marks how far that user has read. State and
 * ConfigurationManager must both be set before any method is called, since nearly every path reads
 * the vendor id or a template.
 */
using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public abstract class ChatRepositoryBase : IChatRepository
    {
        /// <summary>
        /// Supplies VendorId, which is passed to every template query and to every DTO mapping, so
        /// it must be assigned before use.
        /// </summary>
        public cyvivanConnectState State { get; set; }
        /// <summary>
        /// Source of the SQL templates read by ExecuteQuery and GetAliasesByUserIds; a missing
        /// template surfaces as NotFoundException or a null result.
        /// </summary>
        public IConfigurationManager ConfigurationManager { get; set; }

        private static readonly ILog s_log = LogManager.GetLogger(typeof(ChatRepositoryBase));

        /// <summary>
        /// Lists the channels visible to a user, optionally narrowed to one topic, by running the
        /// user-type template with VIEW = 0.
        /// </summary>
        public List<Channel> GetChannelsByUserId(IOrmLiteDbContext dbContext, GlobalId userId, string topic = null)
        {
            var templateName = GetSqlTemplateName(userId.TypeCode);

            // The template can yield rows whose channel id is null; this condition keeps only
            // channels that actually exist.
            var appendSql = "and channels.Id is not null";
            object sqlParams = new { USER_ID = userId.LocalId.ToInt(), VENDOR_ID = State.VendorId, VIEW = 0 };
            if (!string.IsNullOrWhiteSpace(topic))
            {
                // The topic goes in as a bound parameter named with the dialect's prefix, so the
                // parameter object must be rebuilt to carry TOPIC as well.
                appendSql += " and channels.Topic=" + dbContext.Connection.GetDialectProvider().ParamString + "TOPIC";
                sqlParams = new { USER_ID = userId.LocalId.ToInt(), VENDOR_ID = State.VendorId, VIEW = 0, TOPIC = topic };
            }
            return ExecuteQuery<Channel>(dbContext, "Chat", templateName, sqlParams, appendSql);
        }

        /// <summary>
        /// Records that a user has viewed a channel, found by id or else by topic, and returns that
        /// channel. Both lookups throw AccessDeniedException when nothing is visible.
        /// </summary>
        public Channel UpdateChannelView(IOrmLiteDbContext dbContext, GlobalId userId, string channelId, string topic, GlobalId topicId)
        {
            Channel channel;
            if (string.IsNullOrEmpty(channelId))
            {
                channel = GetChannelByTopic(dbContext, userId, topic, topicId);
            }
            else
            {
                channel = GetChannelById(dbContext, userId, channelId);
            }

            // Channels with no messages are returned untouched, so no membership row is written
            // for an empty channel.
            if (channel.TotalMsgCount.WithDefault() > 0)
            {
                var now = DateTime.Now;
                if (channel.ChannelMemberId.WithDefault() > 0)
                {
                    // The row is only rewritten when the template reports unread messages, so
                    // viewing a channel already read costs no update.
                    if (channel.UnreadMsgCount.WithDefault() > 0)
                    {
                        dbContext.Connection.UpdateOnly(new ITEM_CHAT_CHANNEL_MEMBERS
                        {
                            MSG_COUNT = channel.TotalMsgCount,
                            LAST_VIEWED_AT = now
                        }, p => new { p.MSG_COUNT, p.LAST_VIEWED_AT }, p => p.Id == channel.ChannelMemberId);
                    }
                }
                else
                {
                    // A viewer without a membership row gets one whose count equals the channel
                    // total, so every current message counts as seen.
                    var member = new ITEM_CHAT_CHANNEL_MEMBERS
                    {
                        CHANNEL_ID = channel.Id,
                        LAST_VIEWED_AT = now,
                        MSG_COUNT = channel.TotalMsgCount,
                        USER_ID = userId.LocalId,
                        USER_TYPE = userId.TypeCode,
                        ROLES = channel.Roles
                    };
                    dbContext.Connection.Save(member);
                }
            }
            return channel;
        }
        
        /// <summary>
        /// Returns every post of a channel, newest first; the ordering runs in memory after the
        /// select.
        /// </summary>
        public List<Post> GetChannelPosts(IOrmLiteDbContext dbContext, string channelId)
        {
            return dbContext.Connection.Select<ITEM_CHAT_POSTS>(p => p.CHANNEL_ID == channelId)
                .OrderByDescending(p => p.CREATED_AT)
                .Select(p => p.MapToDto(State.VendorId))
                .ToList();
        }
                
        /// <summary>
        /// Makes the user a member of the channel for the requested topic, creating the channel
        /// first when the topic query returns a row without a channel id.
        /// </summary>
        public Channel JoinChannel(IOrmLiteDbContext dbContext, JoinChannel request)
        {
            var now = DateTime.Now;
            var channel = GetChannelByTopic(dbContext, request.UserId, request.Topic, request.TopicId);
            if (channel.Id.IsNullOrEmpty())
            {

                // The new channel takes its name, topic and topic id from the row the template
                // returned. Name and topic are cut to 100 characters, and topic id and type stay
                // null unless that id is complete.
                var newChannel = new ITEM_CHAT_CHANNELS
                {
                    Id = Guid.NewGuid().ToString(),
                    CREATED_AT = now,
                    NAME = channel.Name.Truncate(100, true),
                    TOPIC = channel.Topic.Truncate(100),
                    LAST_POST_AT = channel.LastPostAt,
                    TOPIC_ID = channel.TopicId.IsComplete() ? channel.TopicId.LocalId : null,
                    TOPIC_TYPE = channel.TopicId.IsComplete() ? channel.TopicId.TypeCode : null,
                    TOTAL_MSG_COUNT = 0,
                    UPDATE_AT = now
                };
                dbContext.Connection.Save(newChannel);
                // Re-reads the new channel so the returned object carries the user's roles and
                // membership id from the template.
                channel = GetChannelById(dbContext, request.UserId, newChannel.Id);
            }

            // The current post count becomes the new member's count, so posts written before
            // joining start out counted as seen. Example: joining a channel with 7 posts stores
            // MSG_COUNT 7.
            var msgCount = dbContext.Connection.Count<ITEM_CHAT_POSTS>(p => p.CHANNEL_ID == channel.Id);
            {
                // An existing membership is kept as it is; joining twice adds no second row.
                if (channel.ChannelMemberId.WithDefault() == 0)
                {
                    var member = new ITEM_CHAT_CHANNEL_MEMBERS
                    {
                        CHANNEL_ID = channel.Id,
                        LAST_VIEWED_AT = now,
                        LAST_UPDATE_AT = now, 
                        MSG_COUNT = (int)msgCount,
                        USER_ID = request.UserId.LocalId,
                        USER_TYPE = request.UserId.TypeCode,
                        ROLES = channel.Roles
                    };
                    dbContext.Connection.Save(member);
                }    
            }
            return channel;
        }
        
        /// <summary>
        /// Removes a membership either by its row id or by channel id, always restricted to rows of
        /// the requesting user's id and type.
        /// </summary>
        public void LeaveChannel(IOrmLiteDbContext dbContext, LeaveChannel request)
        {
            if (request.ChannelMemberId.HasValue)
            {
                // A positive member id takes precedence and ends the method. A null, zero or
                // negative id falls through to the channel-id path.
                if (request.ChannelMemberId.Value > 0)
                {
                    var memberId = request.ChannelMemberId.Value;
                    dbContext.Connection.Delete<ITEM_CHAT_CHANNEL_MEMBERS>(cm => cm.Id == memberId && cm.USER_ID == request.UserId.LocalId && cm.USER_TYPE == request.UserId.TypeCode);
                    return;
                }
            }
            // Without a complete user id and a channel id nothing is deleted and no error is
            // raised.
            if (request.UserId.IsComplete() && !string.IsNullOrEmpty(request.ChannelId))
            {
                dbContext.Connection.Delete<ITEM_CHAT_CHANNEL_MEMBERS>(cm => cm.CHANNEL_ID == request.ChannelId && cm.USER_ID == request.UserId.LocalId && cm.USER_TYPE == request.UserId.TypeCode);
            }
        }

        /// <summary>
        /// Builds the name for channels created by CreateSystemMessage; only two topics get a
        /// title, and the first embeds topicId. Any other topic yields an empty name.
        /// </summary>
        private string GetTopicTitle(string topic, string topicId = null)
        {
            switch (topic)
            {
                case "InternalStaffDiscussion":
                    return $"Mitarbeiter interner Dialog zu Kurs {topicId}";
                case "InternalTownSquare":
                    return $"Mitarbeiterdialog";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Posts a system message to the channel for the topic, creating that channel if needed.
        /// The channel table is read directly, so no user access check applies.
        /// </summary>
        public void CreateSystemMessage(IOrmLiteDbContext dbContext, GlobalId? userId, string message, string messageType, bool notifyByMail, string topic, GlobalId topicId)
        {
            try
            {
                var now = DateTime.Now;

                string channelId;
                // With a complete topic id the channel must match topic, topic id and topic type;
                // otherwise the topic alone selects it.
                var channel = topicId.IsComplete() ? dbContext.Connection.Single<ITEM_CHAT_CHANNELS>(c => c.TOPIC == topic && c.TOPIC_ID == topicId.LocalId && c.TOPIC_TYPE == topicId.TypeCode)
                    : dbContext.Connection.Single<ITEM_CHAT_CHANNELS>(c => c.TOPIC == topic);

                if (channel == null)
                {
                    var newChannel = new ITEM_CHAT_CHANNELS
                    {
                        Id = Guid.NewGuid().ToString(),
                        CREATED_AT = now,
                        NAME = GetTopicTitle(topic, topicId.LocalId),
                        TOPIC = topic,
                        LAST_POST_AT = null,
                        TOPIC_ID = topicId.IsComplete() ? topicId.LocalId : null,
                        TOPIC_TYPE = topicId.IsComplete() ? topicId.TypeCode : null,
                        TOTAL_MSG_COUNT = 0,
                        UPDATE_AT = now
                    };
                    dbContext.Connection.Save(newChannel);
                    channelId = newChannel.Id;
                }
                else
                {
                    channelId = channel.Id;
                }
                var post = new ITEM_CHAT_POSTS
                {
                    Id = Guid.NewGuid().ToString(),
                    CHANNEL_ID = channelId,
                    CREATED_AT = now,
                    MESSAGE = message,
                    UPDATE_AT = now,
                    PARENT_ID = null,
                    ROOT_ID = null,
                    USER_ID = userId?.LocalId,
                    USER_TYPE = userId.HasValue && userId.Value.IsComplete() ? userId.Value.TypeCode : "S",
                    TYPE = messageType,
                    NOTIFY_BY_MAIL = notifyByMail
                };
                dbContext.Connection.Save(post);

                // The total is recounted from the table, not incremented, so it includes the post
                // just saved. The count filters only on channel id, so posts carrying a delete
                // date are counted too.
                var msgCount = dbContext.Connection.Count<ITEM_CHAT_POSTS>(p => p.CHANNEL_ID == channelId);
                dbContext.Connection.UpdateOnly(
                    new ITEM_CHAT_CHANNELS
                    {
                        TOTAL_MSG_COUNT = (int)msgCount,
                        LAST_POST_AT = DateTime.Now
                    }, p => new { p.TOTAL_MSG_COUNT, p.LAST_POST_AT }, p => p.Id == channelId);
            }
            catch (Exception ex)
            {
                s_log.Error("Error during audit", ex);
            }
        }
        
        /// <summary>
        /// Adds a post for the requesting user, resolving the channel by id or else by topic, and
        /// returns the post as a DTO.
        /// </summary>
        public Post CreatePost(IOrmLiteDbContext dbContext, CreatePost request)
        {
            Channel channel;
            var now = DateTime.Now;
            if (string.IsNullOrWhiteSpace(request.ChannelId))
            {
                channel = GetChannelByTopic(dbContext, request.UserId, request.Topic, request.TopicId);
                // As in JoinChannel, a topic row without a channel id means the channel is created
                // from that row's values, here without truncating name or topic.
                if (channel.Id.IsNullOrEmpty())
                {
                    var newChannel = new ITEM_CHAT_CHANNELS
                    {
                        Id = Guid.NewGuid().ToString(),
                        CREATED_AT = now,
                        NAME = channel.Name,
                        TOPIC = channel.Topic,
                        LAST_POST_AT = channel.LastPostAt,
                        TOPIC_ID = channel.TopicId.IsComplete() ? channel.TopicId.LocalId : null,
                        TOPIC_TYPE = channel.TopicId.IsComplete() ? channel.TopicId.TypeCode : null,
                        TOTAL_MSG_COUNT = 0,
                        UPDATE_AT = now
                    };
                    dbContext.Connection.Save(newChannel);
                    channel = GetChannelById(dbContext, request.UserId, newChannel.Id);
                }
            }
            else
            {
                channel = GetChannelById(dbContext, request.UserId, request.ChannelId);
            }

            var post = new ITEM_CHAT_POSTS
            {
                Id = Guid.NewGuid().ToString(),
                CHANNEL_ID = channel.Id,
                CREATED_AT = now,
                MESSAGE = request.Message,
                UPDATE_AT = now,
                PARENT_ID = request.ParentId,
                ROOT_ID = request.RootId,
                USER_ID = request.UserId.LocalId,
                USER_TYPE = request.UserId.TypeCode,
                TYPE = request.Type,
                NOTIFY_BY_MAIL = request.NotifyByMail
            };
            dbContext.Connection.Save(post);
                        
            // Example: a channel that held 4 posts now counts 5, and 5 becomes the channel total
            // and the author's seen count, so the author's own post never shows as unread.
            var msgCount = dbContext.Connection.Count<ITEM_CHAT_POSTS>(p => p.CHANNEL_ID == channel.Id);
            dbContext.Connection.UpdateOnly(
                new ITEM_CHAT_CHANNELS
                {
                    TOTAL_MSG_COUNT = (int)msgCount,
                    LAST_POST_AT = DateTime.Now
                }, p => new { p.TOTAL_MSG_COUNT, p.LAST_POST_AT }, p => p.Id == channel.Id);

            // Authors who are not members yet are made members. Existing members have their row
            // matched by channel and author rather than by membership id.
            if (channel.ChannelMemberId.WithDefault() == 0)
            {
                var member = new ITEM_CHAT_CHANNEL_MEMBERS
                {
                    CHANNEL_ID = channel.Id,
                    LAST_VIEWED_AT = now,
                    LAST_UPDATE_AT = now,
                    MSG_COUNT = (int)msgCount,
                    USER_ID = request.UserId.LocalId,
                    USER_TYPE = request.UserId.TypeCode,
                    ROLES = channel.Roles
                };
                dbContext.Connection.Save(member);
            }
            else
            {
                dbContext.Connection.UpdateOnly(new ITEM_CHAT_CHANNEL_MEMBERS
                {
                    LAST_UPDATE_AT = now,
                    LAST_VIEWED_AT = now,
                    MSG_COUNT = (int)msgCount,
                }, 
                p => new { p.LAST_UPDATE_AT, p.LAST_VIEWED_AT, p.MSG_COUNT }, p => p.CHANNEL_ID == channel.Id && p.USER_ID == post.USER_ID && p.USER_TYPE == post.USER_TYPE);
            }
            return post.MapToDto(State.VendorId);
        }

        /// <summary>
        /// Replaces a post's text after an access check. Missing posts throw NotFoundException, and
        /// GetChannelById throws AccessDeniedException when the user cannot see the channel.
        /// </summary>
        public Post UpdatePost(IOrmLiteDbContext dbContext, GlobalId userId, string postId, string message)
        {
            var post = dbContext.Connection.SingleById<ITEM_CHAT_POSTS>(postId);
            if (post == null)
            {
                throw new NotFoundException("Post could not be found.");
            }
            var channel = GetChannelById(dbContext, userId, post.CHANNEL_ID);
            // Editing needs the "user" or "moderator" role on the channel.
            if (channel == null || channel.Roles == null || (!channel.Roles.Contains("user") && !channel.Roles.Contains("moderator")))
            {
                throw new AccessDeniedException("Channel does not exist or insufficient rights to edit post");
            }
            // Only moderators may edit posts by others; everyone else must match both the author's
            // id and type.
            if (!channel.Roles.Contains("moderator") && (post.USER_ID != userId.LocalId || post.USER_TYPE != userId.TypeCode))
            {
                throw new AccessDeniedException("Channel does not exist or insufficient rights to edit post");
            }

            post.MESSAGE = message;
            post.UPDATE_AT = DateTime.Now;
            dbContext.Connection.Save(post);
                
            return post.MapToDto(State.VendorId);
        }
                
        /// <summary>
        /// Deletes a post softly by stamping DELETE_AT and saving; the row stays and is still
        /// returned by the post queries and counted by the recounts. The access rules match
        /// UpdatePost.
        /// </summary>
        public Post DeletePost(IOrmLiteDbContext dbContext, GlobalId userId, string postId)
        {
            var post = dbContext.Connection.SingleById<ITEM_CHAT_POSTS>(postId);
            if (post == null)
            {
                throw new NotFoundException("Post could not be found.");
            }
            var channel = GetChannelById(dbContext, userId, post.CHANNEL_ID);
            if (channel == null || channel.Roles == null || (!channel.Roles.Contains("user") && !channel.Roles.Contains("moderator")))
            {
                throw new AccessDeniedException("Channel does not exist or insufficient rights to delete post");
            }
            if (!channel.Roles.Contains("moderator") && (post.USER_ID != userId.LocalId || post.USER_TYPE != userId.TypeCode))
            {
                throw new AccessDeniedException("Channel does not exist or insufficient rights to delete post");
            }

            post.DELETE_AT = DateTime.Now;
            dbContext.Connection.Save(post);

            return post.MapToDto(State.VendorId);
        }

        /// <summary>
        /// Loads the aliases of users of several types in one templated query; returns null when no
        /// ids are given or the template is missing or empty.
        /// </summary>
        public List<UserAlias> GetAliasesByUserIds(IOrmLiteDbContext dbContext, List<GlobalId> userIds)
        {
            var sql = ConfigurationManager.SqlTemplates.GetQuery("Chat", "GetUserAliases", SqlCommandType.Query);
            if (userIds.IsNullOrEmpty())
            {
                return null;
            }
            if (sql != null && !sql.Statement.IsNullOrEmpty())
            {
                string stmt = sql.Statement;
                var tokenReplacementDic = new Dictionary<string, object>();
                var paramsDic = new Dictionary<string, object>();

                // Each user type fills its own token with the fragment from GetIdsParameterDic,
                // and the matching parameters are added under the prefix given. Example: two
                // persons and one staffer fill PERSON_IDS and STAFFER_IDS with P_ID and S_ID
                // parameters, while LECTURER_IDS becomes "-1".
                if (userIds.Any(u => u.TypeCode == GlobalId.PersonType))
                {
                    var personIds = dbContext.GetIdsParameterDic(userIds.Where(u => u.TypeCode == GlobalId.PersonType).Select(i => i.LocalId), "P_ID");
                    tokenReplacementDic["PERSON_IDS"] = personIds.SqlFragment;
                    // The three prefixes differ so the parameter names of the groups never meet in
                    // paramsDic, whose Add throws on a duplicate key.
                    personIds.ToList().ForEach(x => paramsDic.Add(x.Key, x.Value));   
                }
                else
                {
                    tokenReplacementDic.Add("PERSON_IDS", "-1");
                }

                if (userIds.Any(u => u.TypeCode == GlobalId.LecturerType))
                {
                    var lecturerIds = dbContext.GetIdsParameterDic(userIds.Where(u => u.TypeCode == GlobalId.LecturerType).Select(i => i.LocalId), "L_ID");
                    tokenReplacementDic["LECTURER_IDS"] = lecturerIds.SqlFragment;
                    lecturerIds.ToList().ForEach(x => paramsDic.Add(x.Key, x.Value));
                }
                else
                {
                    tokenReplacementDic.Add("LECTURER_IDS", "-1");
                }

                if (userIds.Any(u => u.TypeCode == GlobalId.StafferType))
                {
                    var stafferIds = dbContext.GetIdsParameterDic(userIds.Where(u => u.TypeCode == GlobalId.StafferType).Select(i => i.LocalId), "S_ID");
                    tokenReplacementDic["STAFFER_IDS"] = stafferIds.SqlFragment;
                    stafferIds.ToList().ForEach(x => paramsDic.Add(x.Key, x.Value));
                }
                else
                {
                    tokenReplacementDic.Add("STAFFER_IDS", "-1");
                }

                // The token dictionary is evaluated against the template text to yield the final
                // SQL, before VENDOR_ID is bound as a parameter.
                var query = tokenReplacementDic.Eval(stmt);

                paramsDic.Add("VENDOR_ID", State.VendorId);
                return dbContext.Connection.Select<UserAlias>(query, paramsDic);
            }

            return null;
        }

        /// <summary>
        /// Returns a channel's summary with no user access check, throwing NotFoundException when
        /// the id is unknown.
        /// </summary>
        public ChannelSummary GetChannelSummaryById(IOrmLiteDbContext dbContext, string channelId)
        {
            var channel = dbContext.Connection.Single<ITEM_CHAT_CHANNELS>(c => c.Id == channelId);
            if (channel == null)
            {
                throw new NotFoundException("Channel '" + channelId + "' not found!");
            }
            return MapToChannelSummary(channel);
        }

        /// <summary>
        /// Loads one channel as the given user sees it (VIEW = 1). An empty result throws
        /// AccessDeniedException, so callers get either a channel or an exception.
        /// </summary>
        private Channel GetChannelById(IOrmLiteDbContext dbContext, GlobalId userId, string channelId)
        {
            var templateName = GetSqlTemplateName(userId.TypeCode);

            var appendSql = "and channels.Id=" + dbContext.Connection.GetDialectProvider().ParamString + "CHANNEL_ID";
            var channels = ExecuteQuery<Channel>(dbContext, "Chat", templateName, new { USER_ID = userId.LocalId.ToInt(), VENDOR_ID = State.VendorId, VIEW = 1, CHANNEL_ID = channelId }, appendSql);
            if (channels.IsNullOrEmpty())
            {
                throw new AccessDeniedException("Channel does not exist or insufficient rights to view channel");
            }
            return channels.FirstOrDefault();
        }

        /// <summary>
        /// Loads the channel row for a topic as the given user sees it; the row may lack a channel
        /// id when the channel does not exist yet, which JoinChannel and CreatePost check for.
        /// </summary>
        private Channel GetChannelByTopic(IOrmLiteDbContext dbContext, GlobalId userId, string topic, GlobalId topicId)
        {
            var templateName = GetSqlTemplateName(userId.TypeCode);

            var paramString = dbContext.Connection.GetDialectProvider().ParamString;
            var appendSql = "and channels.Topic=" + paramString + "TOPIC";
            object sqlParams = new { USER_ID = userId.LocalId.ToInt(), VENDOR_ID = State.VendorId, VIEW = 1, TOPIC = topic };
            // A complete topic id adds a second condition, bound as the topic id's string form.
            if (topicId.IsComplete())
            {
                appendSql += " and channels.TopicId=" + paramString + "TOPIC_ID";
                sqlParams = new { USER_ID = userId.LocalId.ToInt(), VENDOR_ID = State.VendorId, VIEW = 1, TOPIC = topic, TOPIC_ID = topicId.ToString() };
            }
            var channels = ExecuteQuery<Channel>(dbContext, "Chat", templateName, sqlParams, appendSql);
            if (channels.IsNullOrEmpty())
            {
                throw new AccessDeniedException("Channel does not exist or insufficient rights to view channel by topic");
            }
            return channels.FirstOrDefault();
        }

        /// <summary>
        /// Summarises the channels with the given ids, without any user access check; a null list
        /// is treated as an empty one.
        /// </summary>
        public List<ChannelSummary> GetChannelSummaries(IOrmLiteDbContext dbContext, List<string> channelIds)
        {
            IEnumerable<string> ids = channelIds ?? new List<string>();
            return dbContext.Connection.Select<ITEM_CHAT_CHANNELS>(c => ids.Contains(c.Id))
                .Select(MapToChannelSummary)
                .ToList();
        }

        /// <summary>The user's memberships of the channels count all their posts as seen.</summary>
        public void MarkChannelsAsRead(IOrmLiteDbContext dbContext, GlobalId userId, List<string> channelIds)
        {
            IEnumerable<string> ids = channelIds ?? new List<string>();
            var now = DateTime.Now;
            // Only channels that exist are visited, and only existing membership rows of this user
            // are updated; no row is created where the user is not a member.
            foreach (var channel in dbContext.Connection.Select<ITEM_CHAT_CHANNELS>(c => ids.Contains(c.Id)))
            {
                dbContext.Connection.UpdateOnly(new ITEM_CHAT_CHANNEL_MEMBERS
                {
                    MSG_COUNT = channel.TOTAL_MSG_COUNT,
                    LAST_VIEWED_AT = now
                }, p => new { p.MSG_COUNT, p.LAST_VIEWED_AT }, p => p.CHANNEL_ID == channel.Id && p.USER_ID == userId.LocalId && p.USER_TYPE == userId.TypeCode);
            }
        }

        /// <summary>The posts of the channels (of all channels when none are given), since limitDate if given.</summary>
        public List<Post> GetRecentPosts(IOrmLiteDbContext dbContext, List<string> channelIds, DateTime? limitDate)
        {
            // A null list becomes empty so the captured ids never throw; an empty or null list
            // means no channel filter at all.
            IEnumerable<string> ids = channelIds ?? new List<string>();
            var query = dbContext.Connection.From<ITEM_CHAT_POSTS>();
            if (!channelIds.IsNullOrEmpty())
                query = query.Where(p => ids.Contains(p.CHANNEL_ID));
            if (limitDate.HasValue)
                query = query.Where(p => p.CREATED_AT >= limitDate.Value);
            return dbContext.Connection.Select(query)
                .OrderByDescending(p => p.CREATED_AT)
                .Select(p => p.MapToDto(State.VendorId))
                .ToList();
        }

        /// <summary>
        /// Does nothing here; being virtual, it can be overridden by subclasses.
        /// </summary>
        public virtual void SendInternalMessage(IOrmLiteDbContext dbContext, SendInternalChatMessage req)
        {
        }

        /// <summary>
        /// Maps a user's type code to the template listing that type's channels; any other code
        /// throws ArgumentException, so every per-user query accepts only persons, lecturers and
        /// staffers.
        /// </summary>
        private static string GetSqlTemplateName(string typeCode)
        {
            string templateName;
            if (typeCode == GlobalId.PersonType)
            {
                templateName = "GetPersonChannels";
            }
            else if (typeCode == GlobalId.LecturerType)
            {
                templateName = "GetLecturerChannels";
            }
            else if (typeCode == GlobalId.StafferType)
            {
                templateName = "GetStafferChannels";
            }
            else throw new ArgumentException("Unknown typecode for user (" + typeCode + ")");

            return templateName;
        }
        
        /// <summary>
        /// Runs a template from the given folder with the parameters bound by name, throwing
        /// NotFoundException when it is missing or empty.
        /// </summary>
        private List<T> ExecuteQuery<T>(IOrmLiteDbContext dbContext, string sqlTemplateFolder, string sqlTemplateName, object sqlParams, string appendSql = null)
        {
            var sql = ConfigurationManager.SqlTemplates.GetQuery(sqlTemplateFolder, sqlTemplateName, SqlCommandType.Query);
            if (sql != null && !sql.Statement.IsNullOrEmpty())
            {
                var qry = sql.Statement;
                if (!string.IsNullOrWhiteSpace(appendSql))
                {
                    // Appended text goes on a new line after the template and opens with "and", so
                    // each channel template must end in a where clause that these conditions can
                    // extend.
                    qry += Environment.NewLine + appendSql;
                }
                return dbContext.Connection.Select<T>(qry, sqlParams);
            }
            throw new NotFoundException("The sql template " + sqlTemplateName + " couldn't be found or is empty.");
        }

        /// <summary>
        /// Turns a channel row into a summary, building TopicId from the vendor id and the stored
        /// topic type and id, which are null for channels created without a complete topic id.
        /// </summary>
        private ChannelSummary MapToChannelSummary(ITEM_CHAT_CHANNELS c)
        {
            return new ChannelSummary
            {
                Id = c.Id,
                Name = c.NAME,
                Topic = c.TOPIC,
                TopicId =  new GlobalId(State.VendorId, c.TOPIC_TYPE, c.TOPIC_ID)
            };
        }
    }
}
