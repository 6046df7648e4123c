-- The dates of the courses (KURSTAGE): the day (DATUM) with the time of ZEIT_BEG and ZEIT_ENDE (kept on a base day)
SELECT t.KNR AS CourseId, t.ID AS Id, TO_CHAR(t.DATUM, 'YYYY-MM-DD') || ' ' || TO_CHAR(t.ZEIT_BEG, 'HH24:MI:SS') AS StartDate,
       TO_CHAR(t.DATUM, 'YYYY-MM-DD') || ' ' || TO_CHAR(t.ZEIT_ENDE, 'HH24:MI:SS') AS EndDate, COALESCE(t.PAUSE, 0) AS BreakTime
FROM KURSTAGE t
WHERE t.KNR IN (@IDs)
ORDER BY t.KNR, t.DATUM, t.ZEIT_BEG
