-- The dates (KURSTAGE: the day DATUM with the time of ZEIT_BEG and ZEIT_ENDE) of the web courses (CourseIdWhere) in
-- the period, with the course's venue (KURSE.ORT); filtered by keywords (STICHWOR) and venues unless the list holds -1
SELECT t.ID AS DateId, k.NR AS CourseId, k.ORT AS VenueId, k.NR AS CourseNumber, k.TITEL AS Title,
       TO_CHAR(t.DATUM, 'YYYY-MM-DD') || ' ' || TO_CHAR(t.ZEIT_BEG, 'HH24:MI:SS') AS StartDate,
       TO_CHAR(t.DATUM, 'YYYY-MM-DD') || ' ' || TO_CHAR(t.ZEIT_ENDE, 'HH24:MI:SS') AS EndDate, t.TEXT AS Note
FROM KURSTAGE t
JOIN KURSE k ON k.NR = t.KNR
WHERE @CourseIdWhere AND t.DATUM BETWEEN @StartDate AND @EndDate
  AND ('-1' IN (@Tags) OR k.NR IN (SELECT s.KNR FROM STICHWOR s WHERE s.STICHWORT IN (@Tags)))
  AND (-1 IN (@VenueIds) OR k.ORT IN (@VenueIds))
ORDER BY t.DATUM, t.ZEIT_BEG
