-- The push subscriptions of the lecturers (DOZ_KURS) of the course dates within the next day (KURSTAGE)
SELECT * FROM (
    SELECT d.DOZENT AS DataContextId, s.ID AS PushSubscriptionId, s.ENDPOINT AS PushEndpointUrl, s.P256DH AS PushPublicKey, s.AUTH AS PushAuth,
           k.NR AS CourseId, k.NR AS CourseNumber, k.TITEL AS CourseTitle, TO_CHAR(kt.DATUM, 'DD.MM.YYYY') || ' ' || TO_CHAR(kt.ZEIT_BEG, 'HH24:MI') AS DateText
    FROM KURSTAGE kt
    JOIN KURSE k ON k.NR = kt.KNR
    JOIN DOZ_KURS d ON d.KURS = k.NR
    JOIN ITEM_PUSH_SUBSCRIPTIONS s ON s.USER_TYPE = 'L' AND s.USER_ID = d.DOZENT
    WHERE kt.DATUM > SYSDATE AND kt.DATUM <= SYSDATE + INTERVAL '1' DAY
) r
@WHERE
