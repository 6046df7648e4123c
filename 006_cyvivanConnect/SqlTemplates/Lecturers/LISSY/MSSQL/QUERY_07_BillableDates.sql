select TERMINE.ID as Id, concat('', TERMINE.SID) as CourseId, TERMINE.[START] as StartDate, TERMINE.[END] as EndDate,
    TERMINE.[START] as StartTime, TERMINE.[END] as EndTime, isnull(TERMINE.PAUSE, 0) as BreakTime,
    'TookPlace' as ExecutionState, 'Billable' as BillingState, DOZENT2KURS.DOZENT2KURS_ID as LecturerAssignmentId
from DOZENT2KURS
inner join ADRESSEN on ADRESSEN.DOZENT_ID = DOZENT2KURS.DOZENT_ID
inner join TERMINE on TERMINE.SID = DOZENT2KURS.KURS_ID
where ADRESSEN.ADRESSEN_ID = @lecturerAccountId and DOZENT2KURS.KURS_ID = @courseId and DOZENT2KURS.STATUS = 'Zugeordnet'
    and isnull(TERMINE.INTERNAL, 0) = 0 and TERMINE.[START] < getdate()
order by TERMINE.[START]
