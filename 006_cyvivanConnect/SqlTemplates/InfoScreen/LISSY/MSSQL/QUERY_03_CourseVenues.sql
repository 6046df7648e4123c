select RAUM2KURS.VERRAUM_ID as VenueId, count(distinct KURS.KURS_ID) as VenueCount
from TERMINE
inner join KURS on KURS.KURS_ID = TERMINE.SID
inner join RAUM2KURS on RAUM2KURS.KURS_ID = KURS.KURS_ID and RAUM2KURS.HAUPT = 'J'
where @CourseIdWhere and isnull(TERMINE.INTERNAL, 0) = 0 and TERMINE.[START] between @StartDate and @EndDate
    and ('-1' in (@Tags) or KURS.KURS_ID in (select OBJ2TAG.SID from OBJ2TAG where OBJ2TAG.TAG in (@Tags)))
group by RAUM2KURS.VERRAUM_ID
