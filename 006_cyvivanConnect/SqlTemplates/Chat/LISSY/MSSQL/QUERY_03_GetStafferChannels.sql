select * from (
    select ITEM_CHAT_CHANNELS.ID as Id, 'Course' as Topic, concat(isnull(@VENDOR_ID, ''), '-C-', KURS.KURS_ID) as TopicId,
        isnull(WEB.titel, KURS.TITEL1) as Name, ITEM_CHAT_CHANNELS.CREATED_AT as CreatedAt, ITEM_CHAT_CHANNELS.UPDATE_AT as UpdateAt,
        ITEM_CHAT_CHANNELS.DELETE_AT as DeleteAt, ITEM_CHAT_CHANNELS.TYPE as Type, ITEM_CHAT_CHANNELS.LAST_POST_AT as LastPostAt,
        ITEM_CHAT_CHANNELS.TOTAL_MSG_COUNT as TotalMsgCount, concat(isnull(@VENDOR_ID, ''), '-S-', @USER_ID) as UserId,
        ITEM_CHAT_CHANNELS.TOTAL_MSG_COUNT - isnull(ITEM_CHAT_CHANNEL_MEMBERS.MSG_COUNT, 0) as UnreadMsgCount,
        ITEM_CHAT_CHANNEL_MEMBERS.LAST_VIEWED_AT as LastViewedAt, '["moderator"]' as Roles, ITEM_CHAT_CHANNEL_MEMBERS.ID as ChannelMemberId
    from KURS
    left outer join WEB on WEB.sid = KURS.KURS_ID
    left outer join ITEM_CHAT_CHANNELS on ITEM_CHAT_CHANNELS.TOPIC = 'Course' and ITEM_CHAT_CHANNELS.TOPIC_TYPE = 'C' and ITEM_CHAT_CHANNELS.TOPIC_ID = KURS.KURS_ID
    left outer join ITEM_CHAT_CHANNEL_MEMBERS on ITEM_CHAT_CHANNEL_MEMBERS.CHANNEL_ID = ITEM_CHAT_CHANNELS.ID
        and ITEM_CHAT_CHANNEL_MEMBERS.USER_TYPE = 'S' and ITEM_CHAT_CHANNEL_MEMBERS.USER_ID = @USER_ID
) channels
where 1 = 1
