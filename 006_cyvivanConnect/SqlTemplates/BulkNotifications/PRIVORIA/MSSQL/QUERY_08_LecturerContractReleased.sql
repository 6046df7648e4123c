-- The lecturers whose contract of the assignment (DOZ_KURS.Vertrag_Freigabe_Am) was released within the last day
SELECT * FROM (
    SELECT dz.NR AS DataContextId, (SELECT MIN(km.Wert) FROM KOMMUNIKATION km WHERE km.Typ = 'D' AND km.Art = 'E' AND km.NR = CONCAT(dz.NR, '')) AS MailTo,
           dz.VORNAME AS FirstName, dz.NAME AS LastName, k.NR AS CourseId, k.NR AS CourseNumber, k.TITEL AS CourseTitle
    FROM DOZ_KURS d
    JOIN KURSE k ON k.NR = d.KURS
    JOIN DOZENTEN dz ON dz.NR = d.DOZENT
    WHERE d.Vertrag_Freigabe_Am > SYSDATE - INTERVAL '1' DAY
) r
@WHERE AND r.MailTo IS NOT NULL
