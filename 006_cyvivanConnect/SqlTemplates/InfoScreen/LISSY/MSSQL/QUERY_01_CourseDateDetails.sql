select @TOP TERMINE.ID as DateId, KURS.KURS_ID as CourseId, RAUM2KURS.VERRAUM_ID as VenueId, KURS.KNR as CourseNumber,
    isnull(WEB.titel, KURS.TITEL1) as Title, TERMINE.[START] as StartDate, TERMINE.[END] as EndDate, TERMINE.INFO as Note
from TERMINE
inner join KURS on KURS.KURS_ID = TERMINE.SID
left outer join WEB on WEB.sid = KURS.KURS_ID
left outer join RAUM2KURS on RAUM2KURS.KURS_ID = KURS.KURS_ID and RAUM2KURS.HAUPT = 'J'
where @CourseIdWhere and isnull(TERMINE.INTERNAL, 0) = 0 and TERMINE.[START] between @StartDate and @EndDate
    and ('-1' in (@Tags) or KURS.KURS_ID in (select OBJ2TAG.SID from OBJ2TAG where OBJ2TAG.TAG in (@Tags)))
    and (-1 in (@VenueIds) or RAUM2KURS.VERRAUM_ID in (@VenueIds))
order by TERMINE.[START]
