-- The participants (BELEGUNG A) of the courses that begin within the next day (KURSE.BEGINN_DAT)
SELECT * FROM (
    SELECT t.NR AS DataContextId, (SELECT MIN(km.Wert) FROM KOMMUNIKATION km WHERE km.Typ = 'T' AND km.Art = 'E' AND km.NR = CONCAT(t.NR, '')) AS MailTo,
           t.VORNAME AS FirstName, t.NAME AS LastName, k.NR AS CourseId, k.NR AS CourseNumber, k.TITEL AS CourseTitle,
           TO_CHAR(k.BEGINN_DAT, 'DD.MM.YYYY') AS StartDate
    FROM BELEGUNG b
    JOIN KURSE k ON k.NR = b.KNR
    JOIN TEILNEHM t ON t.NR = b.TNR
    WHERE b.STATUS_1 = 'A' AND k.BEGINN_DAT > SYSDATE AND k.BEGINN_DAT <= SYSDATE + INTERVAL '1' DAY
) r
@WHERE AND r.MailTo IS NOT NULL
