-- The participants of the courses that begin within the next day (KURS.BEGINN_D)
select * from (
    select ADRESSEN.ADRESSEN_ID as DataContextId, ADRESSEN.EMAIL as MailTo, ADRESSEN.VORNAME as FirstName, ADRESSEN.NAME as LastName,
        concat('', KURS.KURS_ID) as CourseId, KURS.KNR as CourseNumber, isnull(WEB.titel, KURS.TITEL1) as CourseTitle,
        concat(day(KURS.BEGINN_D), '.', month(KURS.BEGINN_D), '.', year(KURS.BEGINN_D)) as StartDate
    from ANMELDUNG
    inner join ADRESSEN on ADRESSEN.TEILN_ID = ANMELDUNG.TEILN_ID
    inner join KURS on KURS.KURS_ID = ANMELDUNG.KURS_ID
    left outer join WEB on WEB.sid = KURS.KURS_ID
    where ANMELDUNG.STATUS = 'Angemeldet' and KURS.BEGINN_D > getdate() and KURS.BEGINN_D <= dateadd(day, 1, getdate())
) r
@WHERE and r.MailTo is not null
