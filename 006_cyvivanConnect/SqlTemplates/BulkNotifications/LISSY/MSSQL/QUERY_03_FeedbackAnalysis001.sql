-- The lecturers of the courses that ended a week before (KURS.ENDE_D) with the number of feedback responses to the course
select * from (
    select ADRESSEN.ADRESSEN_ID as DataContextId, ADRESSEN.EMAIL as MailTo, ADRESSEN.VORNAME as FirstName, ADRESSEN.NAME as LastName,
        concat('', KURS.KURS_ID) as CourseId, KURS.KNR as CourseNumber, isnull(WEB.titel, KURS.TITEL1) as CourseTitle,
        (select count(*) from ITEM_FEEDBACK_RESPS where ITEM_FEEDBACK_RESPS.TARGET_ID = concat('', KURS.KURS_ID)) as Responses
    from DOZENT2KURS
    inner join ADRESSEN on ADRESSEN.DOZENT_ID = DOZENT2KURS.DOZENT_ID
    inner join KURS on KURS.KURS_ID = DOZENT2KURS.KURS_ID
    left outer join WEB on WEB.sid = KURS.KURS_ID
    where DOZENT2KURS.STATUS = 'Zugeordnet' and KURS.ENDE_D >= dateadd(day, -8, getdate()) and KURS.ENDE_D < dateadd(day, -7, getdate())
) r
@WHERE and r.MailTo is not null and r.Responses > 0
