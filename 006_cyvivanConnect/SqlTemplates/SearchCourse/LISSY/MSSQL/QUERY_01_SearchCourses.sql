select KURS.KURS_ID as CourseId from KURS
left outer join WEB on WEB.sid = KURS.KURS_ID
@WHERE and (lower(KURS.KNR) like lower(concat('%', @SearchString, '%'))
    or lower(isnull(WEB.titel, KURS.TITEL1)) like lower(concat('%', @SearchString, '%')))
