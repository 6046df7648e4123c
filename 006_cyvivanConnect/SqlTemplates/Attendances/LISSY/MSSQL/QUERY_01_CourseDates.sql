select TERMINE.ID as Id, concat('', TERMINE.SID) as CourseId, TERMINE.[START] as StartDate, TERMINE.[END] as EndDate,
    TERMINE.[START] as StartTime, TERMINE.[END] as EndTime, isnull(TERMINE.PAUSE, 0) as BreakTime, TERMINE.INFO as Note
from TERMINE
where TERMINE.SID = @LocalId and isnull(TERMINE.INTERNAL, 0) = 0
order by TERMINE.[START]
