-- The dates of the course (KURSTAGE)
SELECT t.ID AS Id, t.KNR AS CourseId, t.DATUM AS StartDate, t.ZEIT_BEG AS StartTime, t.ZEIT_ENDE AS EndTime, COALESCE(t.PAUSE, 0) AS BreakTime
FROM KURSTAGE t
WHERE t.KNR = @LocalId
ORDER BY t.DATUM, t.ZEIT_BEG
