-- The participants (BELEGUNG A) of the courses that ended the day before, invited to the follow-up course (KURSE.VORG_KURS) they are not registered to
SELECT * FROM (
    SELECT t.NR AS DataContextId, (SELECT MIN(km.Wert) FROM KOMMUNIKATION km WHERE km.Typ = 'T' AND km.Art = 'E' AND km.NR = CONCAT(t.NR, '')) AS MailTo,
           t.VORNAME AS FirstName, t.NAME AS LastName, f.NR AS CourseId, f.NR AS CourseNumber, f.TITEL AS CourseTitle,
           TO_CHAR(f.BEGINN_DAT, 'DD.MM.YYYY') AS StartDate, k.TITEL AS PreviousCourseTitle
    FROM BELEGUNG b
    JOIN KURSE k ON k.NR = b.KNR
    JOIN KURSE f ON f.VORG_KURS = k.NR
    JOIN TEILNEHM t ON t.NR = b.TNR
    WHERE b.STATUS_1 = 'A' AND k.ENDE_DAT >= SYSDATE - INTERVAL '2' DAY AND k.ENDE_DAT < SYSDATE - INTERVAL '1' DAY
      AND NOT EXISTS (SELECT 1 FROM BELEGUNG fb WHERE fb.KNR = f.NR AND fb.TNR = b.TNR)
) r
@WHERE AND r.MailTo IS NOT NULL
