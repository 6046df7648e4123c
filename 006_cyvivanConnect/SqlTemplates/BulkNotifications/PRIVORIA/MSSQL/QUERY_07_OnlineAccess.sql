-- The access data of the registrations (BELEGUNG A) to online courses (ONLINEMEETINGS); the last-minute job of a booking filters by RegistrationId
SELECT * FROM (
    SELECT t.NR AS DataContextId, (SELECT MIN(km.Wert) FROM KOMMUNIKATION km WHERE km.Typ = 'T' AND km.Art = 'E' AND km.NR = CONCAT(t.NR, '')) AS MailTo,
           t.VORNAME AS FirstName, t.NAME AS LastName, b.ID AS RegistrationId, k.NR AS CourseId, k.NR AS CourseNumber, k.TITEL AS CourseTitle,
           TO_CHAR(k.BEGINN_DAT, 'DD.MM.YYYY') AS StartDate,
           o.Link AS AccessUrl, o.Meetingid AS MeetingId, o.Passwort AS Password, o.Tncode AS AccessCode, o.Rufnummer AS Phone
    FROM BELEGUNG b
    JOIN KURSE k ON k.NR = b.KNR
    JOIN ONLINEMEETINGS o ON o.Kursnr = k.NR
    JOIN TEILNEHM t ON t.NR = b.TNR
    WHERE b.STATUS_1 = 'A'
) r
@WHERE AND r.MailTo IS NOT NULL
