-- The venues (KURSE.ORT) of the web courses with dates in the period, with their number of courses
SELECT k.ORT AS VenueId, COUNT(DISTINCT k.NR) AS VenueCount
FROM KURSTAGE t
JOIN KURSE k ON k.NR = t.KNR
WHERE @CourseIdWhere AND k.ORT IS NOT NULL AND t.DATUM BETWEEN @StartDate AND @EndDate
  AND ('-1' IN (@Tags) OR k.NR IN (SELECT s.KNR FROM STICHWOR s WHERE s.STICHWORT IN (@Tags)))
GROUP BY k.ORT
