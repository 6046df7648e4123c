-- The attendance of the course's dates (ANW): A present, E excused, any other code absent
SELECT t.KNR AS CourseId, a.AKTID AS CourseDateId, a.ABELEGID AS InternalRegistrationId,
       CASE a.ASTATUS WHEN 'A' THEN 'Present' WHEN 'E' THEN 'AbsentExcused' ELSE 'Absent' END AS AttendanceType
FROM ANW a
JOIN KURSTAGE t ON t.ID = a.AKTID
WHERE t.KNR = @LocalId
