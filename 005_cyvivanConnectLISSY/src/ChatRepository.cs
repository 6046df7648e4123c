/*
 * Stores an internal chat message as a new chat channel with one post, and makes the recipient the
 * channel's member. SendInternalMessage checks the request, fills in a missing sender or recipient
 * id by looking the name up through ResolveUser, then writes the channel, the post and the member
 * row. It changes the request, so the caller sees the resolved ids afterwards.
 */
using System;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public class ChatRepository : ChatRepositoryBase
    {
        public override void SendInternalMessage(IOrmLiteDbContext dbContext, SendInternalChatMessage req)
        {
            if (string.IsNullOrWhiteSpace(req.Message))
            {
                throw new ArgumentException("Message must not be null.", "Message");
            }

            if (string.IsNullOrWhiteSpace(req.Subject))
            {
                throw new ArgumentException("Subject must not be null.", "Subject");
            }

            // Either an id or a name is enough for the sender; the same rule holds for the
            // recipient below.
            if (req.SenderId.IsEmpty() && string.IsNullOrWhiteSpace(req.SenderName))
            {
                throw new ArgumentException("Sender not specipied (either by id or log name)");
            }
                

            if (req.RecipientId.IsEmpty() && string.IsNullOrWhiteSpace(req.RecipientName))
            {
                throw new ArgumentException("Recipient not specipied (either by id or log name)");
            }
                
            // A given id wins, and the name is only looked up when the id is empty. A name that
            // matches nobody throws a cyvivanConnectException before anything is written.
            if(req.RecipientId.IsEmpty() && string.IsNullOrWhiteSpace(req.RecipientName) == false)
            {
                req.RecipientId = ResolveUser(dbContext, req.RecipientName) ?? throw new cyvivanConnectException("ws.error.chat.internal", $"Could not resolve recipient {req.RecipientName}");
            }
            
            if(req.SenderId.IsEmpty() && string.IsNullOrWhiteSpace(req.SenderName) == false)
            {
                req.SenderId = ResolveUser(dbContext, req.SenderName) ?? throw new cyvivanConnectException("ws.error.chat.internal", $"Could not resolve sender {req.SenderName}");
            }

            // One timestamp is shared by the channel, the post and the member row, so their times
            // match.
            var time = DateTime.Now;
            // Topic id and type are stored only when TopicId is complete; otherwise both columns
            // stay null.
            var channel = new ITEM_CHAT_CHANNELS
            {
                Id = Guid.NewGuid().ToString(),
                CREATED_AT = time,
                NAME = req.Subject,
                TOPIC = req.Topic,
                LAST_POST_AT = time,
                TOPIC_ID = req.TopicId.IsComplete() ? req.TopicId.LocalId : null,
                TOPIC_TYPE = req.TopicId.IsComplete() ? req.TopicId.TypeCode : null,
                TOTAL_MSG_COUNT = 0,
                UPDATE_AT = time
            };

            dbContext.Connection.Save(channel);

            var post = new ITEM_CHAT_POSTS{
                Id = Guid.NewGuid().ToString(),
                CHANNEL_ID = channel.Id,
                CREATED_AT = time,
                MESSAGE = req.Message,
                UPDATE_AT = time,
                PARENT_ID = null,
                ROOT_ID = null,
                USER_ID = req.SenderId.LocalId,
                USER_TYPE = req.SenderId.TypeCode,
                TYPE = null,
                NOTIFY_BY_MAIL = null
            };

            dbContext.Connection.Save(post);

            // The channel is new, so this count is normally 1 after its single post; the value
            // goes into the channel's TOTAL_MSG_COUNT and the member's MSG_COUNT.
            var num = dbContext.Connection.Count<ITEM_CHAT_POSTS>(p => p.CHANNEL_ID == channel.Id);

            // update channel
            dbContext.Connection.UpdateOnly(() => new ITEM_CHAT_CHANNELS { TOTAL_MSG_COUNT = (int)num, LAST_POST_AT = DateTime.Now}, p=>p.Id == channel.Id);

            // Only the recipient becomes a channel member; the sender appears only as the post's
            // author.
            var member = new ITEM_CHAT_CHANNEL_MEMBERS
            {
                CHANNEL_ID = channel.Id,
                LAST_VIEWED_AT = time,
                LAST_UPDATE_AT = time,
                MSG_COUNT = (int)num,
                USER_ID = req.RecipientId.LocalId,
                USER_TYPE = req.RecipientId.TypeCode,
                ROLES = "[\"user\"]"
            };

            dbContext.Connection.Save(member);
        }

        /// <summary>
        /// Looks for a LOG entry by LOG_NAME first, then a BGRP by BGRP_BEZ, so a person shadows a
        /// group with the same name. Returns null when neither matches.
        /// </summary>
        private GlobalId? ResolveUser(IOrmLiteDbContext db, string name)
        {
            var person = db.Connection.Single<LOG>(x => x.LOG_NAME == name);

            if (person != null)
            {
                return State.GlobalizeId(GlobalId.StafferType, person.Id.ToString());
            }

            var group = db.Connection.Single<BGRP>(x => x.BGRP_BEZ == name);

            if (group != null)
            {
                return State.GlobalizeId(GlobalId.StafferGroupType, group.Id.ToString());
            }

            return null;
        }
    }
}
