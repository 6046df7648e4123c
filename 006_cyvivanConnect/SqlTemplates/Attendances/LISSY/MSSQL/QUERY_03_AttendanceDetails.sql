select concat('', TERMINE.SID) as CourseId, OBJ2TERMIN.TID as CourseDateId, OBJ2TERMIN.SID as InternalRegistrationId,
    case OBJ2TERMIN.ANW_STATUS when 'A' then 'Present' when 'E' then 'AbsentExcused' else 'Absent' end as AttendanceType
from OBJ2TERMIN
inner join TERMINE on TERMINE.ID = OBJ2TERMIN.TID
inner join ANMELDUNG on ANMELDUNG.ANMELD_ID = OBJ2TERMIN.SID and ANMELDUNG.KURS_ID = TERMINE.SID
where TERMINE.SID = @LocalId and OBJ2TERMIN.ANW_STATUS is not null
