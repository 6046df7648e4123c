-- The lecturers (DOZ_KURS) of the courses that ended a week before (KURSE.ENDE_DAT) with the number of feedback responses to the course
SELECT * FROM (
    SELECT dz.NR AS DataContextId, (SELECT MIN(km.Wert) FROM KOMMUNIKATION km WHERE km.Typ = 'D' AND km.Art = 'E' AND km.NR = CONCAT(dz.NR, '')) AS MailTo,
           dz.VORNAME AS FirstName, dz.NAME AS LastName, k.NR AS CourseId, k.NR AS CourseNumber, k.TITEL AS CourseTitle,
           (SELECT COUNT(*) FROM ITEM_FEEDBACK_RESPS f WHERE f.TARGET_ID = k.NR) AS Responses
    FROM DOZ_KURS d
    JOIN KURSE k ON k.NR = d.KURS
    JOIN DOZENTEN dz ON dz.NR = d.DOZENT
    WHERE k.ENDE_DAT >= SYSDATE - INTERVAL '8' DAY AND k.ENDE_DAT < SYSDATE - INTERVAL '7' DAY
) r
@WHERE AND r.MailTo IS NOT NULL AND r.Responses > 0
