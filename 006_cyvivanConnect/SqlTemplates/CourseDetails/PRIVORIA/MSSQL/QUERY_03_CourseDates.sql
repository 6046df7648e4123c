-- The dates of the courses (KURSTAGE)
SELECT t.KNR AS CourseId, t.ID AS Id, t.DATUM AS StartDate, t.DATUM AS EndDate, t.ZEIT_BEG AS StartTime, t.ZEIT_ENDE AS EndTime,
       COALESCE(t.PAUSE, 0) AS BreakTime
FROM KURSTAGE t
WHERE t.KNR IN (@IDs)
ORDER BY t.KNR, t.DATUM, t.ZEIT_BEG
