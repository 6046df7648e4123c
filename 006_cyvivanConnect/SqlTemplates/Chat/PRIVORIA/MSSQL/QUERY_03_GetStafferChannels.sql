-- The channels of all courses, as moderator for the staff
SELECT * FROM (
    SELECT c.ID AS Id, 'Course' AS Topic, CONCAT(CONCAT(:VENDOR_ID, '-C-'), k.NR) AS TopicId, k.TITEL AS Name,
        c.CREATED_AT AS CreatedAt, c.UPDATE_AT AS UpdateAt, c.DELETE_AT AS DeleteAt, c.TYPE AS Type, c.LAST_POST_AT AS LastPostAt,
        c.TOTAL_MSG_COUNT AS TotalMsgCount, CONCAT(CONCAT(:VENDOR_ID, '-S-'), :USER_ID) AS UserId,
        c.TOTAL_MSG_COUNT - COALESCE(m.MSG_COUNT, 0) AS UnreadMsgCount, m.LAST_VIEWED_AT AS LastViewedAt, '["moderator"]' AS Roles,
        m.ID AS ChannelMemberId
    FROM KURSE k
    LEFT JOIN ITEM_CHAT_CHANNELS c ON c.TOPIC = 'Course' AND c.TOPIC_TYPE = 'C' AND c.TOPIC_ID = k.NR
    LEFT JOIN ITEM_CHAT_CHANNEL_MEMBERS m ON m.CHANNEL_ID = c.ID AND m.USER_TYPE = 'S' AND m.USER_ID = CONCAT(:USER_ID, '')
) channels
WHERE 1 = 1
