-- The participants of the courses that ended the day before (KURS.ENDE_D), asked for their feedback
select * from (
    select ADRESSEN.ADRESSEN_ID as DataContextId, ADRESSEN.EMAIL as MailTo, ADRESSEN.VORNAME as FirstName, ADRESSEN.NAME as LastName,
        concat('', KURS.KURS_ID) as CourseId, KURS.KNR as CourseNumber, isnull(WEB.titel, KURS.TITEL1) as CourseTitle
    from ANMELDUNG
    inner join ADRESSEN on ADRESSEN.TEILN_ID = ANMELDUNG.TEILN_ID
    inner join KURS on KURS.KURS_ID = ANMELDUNG.KURS_ID
    left outer join WEB on WEB.sid = KURS.KURS_ID
    where ANMELDUNG.STATUS = 'Angemeldet' and KURS.ENDE_D >= dateadd(day, -2, getdate()) and KURS.ENDE_D < dateadd(day, -1, getdate())
) r
@WHERE and r.MailTo is not null
