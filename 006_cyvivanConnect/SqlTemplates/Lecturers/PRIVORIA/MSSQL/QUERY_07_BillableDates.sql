-- The past dates (KURSTAGE) of the lecturer's course assignments (DOZ_KURS), billable; @courseId null: all courses
SELECT t.ID AS Id, t.KNR AS CourseId, t.ZEIT_BEG AS StartDate, t.ZEIT_ENDE AS EndDate, COALESCE(t.PAUSE, 0) AS BreakTime,
       'TookPlace' AS ExecutionState, 'Billable' AS BillingState, d.ID AS LecturerAssignmentId
FROM DOZ_KURS d
JOIN KURSTAGE t ON t.KNR = d.KURS
WHERE d.DOZENT = @lecturerId AND (@courseId IS NULL OR d.KURS = @courseId) AND t.DATUM < CURRENT_TIMESTAMP
ORDER BY t.DATUM
