-- The courses (KURSE) whose number or title holds the search string, the newest first
SELECT k.NR AS CourseId FROM KURSE k
WHERE UPPER(k.NR) LIKE UPPER('%' || @SearchString || '%') OR UPPER(k.TITEL) LIKE UPPER('%' || @SearchString || '%')
ORDER BY k.BEGINN_DAT DESC
