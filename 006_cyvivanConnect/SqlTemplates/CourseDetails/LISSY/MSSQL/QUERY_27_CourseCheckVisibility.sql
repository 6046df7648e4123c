-- The requested courses (CourseIdWhere) that are in the export selection (CourseIdWhereRaw)
select KURS.KURS_ID
from KURS
where @CourseIdWhere and @CourseIdWhereRaw
