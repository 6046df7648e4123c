-- The push subscriptions of the participants (BELEGUNG A) of the course dates within the next day (KURSTAGE)
SELECT * FROM (
    SELECT b.TNR AS DataContextId, s.ID AS PushSubscriptionId, s.ENDPOINT AS PushEndpointUrl, s.P256DH AS PushPublicKey, s.AUTH AS PushAuth,
           k.NR AS CourseId, k.NR AS CourseNumber, k.TITEL AS CourseTitle, TO_CHAR(kt.DATUM, 'DD.MM.YYYY') || ' ' || TO_CHAR(kt.ZEIT_BEG, 'HH24:MI') AS DateText
    FROM KURSTAGE kt
    JOIN KURSE k ON k.NR = kt.KNR
    JOIN BELEGUNG b ON b.KNR = k.NR AND b.STATUS_1 = 'A'
    JOIN ITEM_PUSH_SUBSCRIPTIONS s ON s.USER_TYPE = 'P' AND s.USER_ID = b.TNR
    WHERE kt.DATUM > SYSDATE AND kt.DATUM <= SYSDATE + INTERVAL '1' DAY
) r
@WHERE
