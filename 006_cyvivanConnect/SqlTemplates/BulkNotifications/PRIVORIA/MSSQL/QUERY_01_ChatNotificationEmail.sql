-- The members of the channel of the post but its author, with their e-mail: participants (KOMMUNIKATION T), lecturers (D), staff users (BENUTZER)
SELECT * FROM (
    SELECT m.USER_ID AS DataContextId,
           CASE WHEN m.USER_TYPE = 'S' THEN (SELECT MIN(u.EMAIL) FROM BENUTZER u WHERE CONCAT(u.ID, '') = m.USER_ID)
                ELSE (SELECT MIN(km.Wert) FROM KOMMUNIKATION km WHERE km.Typ = CASE WHEN m.USER_TYPE = 'L' THEN 'D' ELSE 'T' END AND km.Art = 'E' AND km.NR = m.USER_ID) END AS MailTo,
           CASE WHEN c.TOPIC_TYPE = 'C' THEN c.TOPIC_ID END AS CourseId, c.NAME AS ChannelName, p.MESSAGE AS Message
    FROM ITEM_CHAT_POSTS p
    JOIN ITEM_CHAT_CHANNELS c ON c.ID = p.CHANNEL_ID
    JOIN ITEM_CHAT_CHANNEL_MEMBERS m ON m.CHANNEL_ID = p.CHANNEL_ID AND NOT (m.USER_TYPE = p.USER_TYPE AND m.USER_ID = p.USER_ID)
    WHERE p.ID = @PostId
) r
WHERE r.MailTo IS NOT NULL
