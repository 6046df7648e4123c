-- The lecturers whose contract (VERTRAG of the assignment) was printed within the last day and is not cancelled
select * from (
    select ADRESSEN.ADRESSEN_ID as DataContextId, ADRESSEN.EMAIL as MailTo, ADRESSEN.VORNAME as FirstName, ADRESSEN.NAME as LastName,
        concat('', KURS.KURS_ID) as CourseId, KURS.KNR as CourseNumber, isnull(WEB.titel, KURS.TITEL1) as CourseTitle
    from VERTRAG
    inner join DOZENT2KURS on DOZENT2KURS.VERTRAG_ID = VERTRAG.ID
    inner join ADRESSEN on ADRESSEN.DOZENT_ID = DOZENT2KURS.DOZENT_ID
    inner join KURS on KURS.KURS_ID = DOZENT2KURS.KURS_ID
    left outer join WEB on WEB.sid = KURS.KURS_ID
    where VERTRAG.STORNO_DATUM is null and VERTRAG.DRUCK_DATUM > dateadd(day, -1, getdate())
) r
@WHERE and r.MailTo is not null
