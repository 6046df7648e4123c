select TERMINE.ID as dateId, TERMINE.INFO as note
from TERMINE
where TERMINE.SID = @id and isnull(TERMINE.INTERNAL, 0) = 0
order by TERMINE.[START]
