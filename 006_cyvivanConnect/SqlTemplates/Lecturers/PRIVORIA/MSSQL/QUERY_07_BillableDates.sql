-- The past dates (KURSTAGE: the day DATUM with the time of ZEIT_BEG and ZEIT_ENDE) of the lecturer's course assignments
-- (DOZ_KURS), billable; @courseId null: all courses
SELECT t.ID AS Id, t.KNR AS CourseId, TO_CHAR(t.DATUM, 'YYYY-MM-DD') || ' ' || TO_CHAR(t.ZEIT_BEG, 'HH24:MI:SS') AS StartDate,
       TO_CHAR(t.DATUM, 'YYYY-MM-DD') || ' ' || TO_CHAR(t.ZEIT_ENDE, 'HH24:MI:SS') AS EndDate, COALESCE(t.PAUSE, 0) AS BreakTime,
       'TookPlace' AS ExecutionState, 'Billable' AS BillingState, d.ID AS LecturerAssignmentId
FROM DOZ_KURS d
JOIN KURSTAGE t ON t.KNR = d.KURS
WHERE d.DOZENT = @lecturerId AND (@courseId IS NULL OR d.KURS = @courseId) AND t.DATUM < CURRENT_TIMESTAMP
ORDER BY t.DATUM
