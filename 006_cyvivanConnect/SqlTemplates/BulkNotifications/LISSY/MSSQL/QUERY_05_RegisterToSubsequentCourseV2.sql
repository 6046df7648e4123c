-- The participants of the courses that ended the day before, invited to the follow-up course (KURS.FOLGE_ID) they are not registered to
select * from (
    select ADRESSEN.ADRESSEN_ID as DataContextId, ADRESSEN.EMAIL as MailTo, ADRESSEN.VORNAME as FirstName, ADRESSEN.NAME as LastName,
        concat('', FOLGEKURS.KURS_ID) as CourseId, FOLGEKURS.KNR as CourseNumber, isnull(FOLGEWEB.titel, FOLGEKURS.TITEL1) as CourseTitle,
        concat(day(FOLGEKURS.BEGINN_D), '.', month(FOLGEKURS.BEGINN_D), '.', year(FOLGEKURS.BEGINN_D)) as StartDate,
        isnull(WEB.titel, KURS.TITEL1) as PreviousCourseTitle
    from ANMELDUNG
    inner join ADRESSEN on ADRESSEN.TEILN_ID = ANMELDUNG.TEILN_ID
    inner join KURS on KURS.KURS_ID = ANMELDUNG.KURS_ID
    inner join KURS FOLGEKURS on FOLGEKURS.KURS_ID = KURS.FOLGE_ID
    left outer join WEB on WEB.sid = KURS.KURS_ID
    left outer join WEB FOLGEWEB on FOLGEWEB.sid = FOLGEKURS.KURS_ID
    where ANMELDUNG.STATUS = 'Angemeldet' and KURS.ENDE_D >= dateadd(day, -2, getdate()) and KURS.ENDE_D < dateadd(day, -1, getdate())
        and not exists (select 1 from ANMELDUNG FOLGEANMELDUNG where FOLGEANMELDUNG.KURS_ID = FOLGEKURS.KURS_ID and FOLGEANMELDUNG.TEILN_ID = ANMELDUNG.TEILN_ID)
) r
@WHERE and r.MailTo is not null
