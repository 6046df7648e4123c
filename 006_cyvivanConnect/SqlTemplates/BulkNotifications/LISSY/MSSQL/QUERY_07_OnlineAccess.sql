-- The access data of the registrations to online courses (WEB.webinar_link); the last-minute job of a booking filters by RegistrationId
select * from (
    select ADRESSEN.ADRESSEN_ID as DataContextId, ADRESSEN.EMAIL as MailTo, ADRESSEN.VORNAME as FirstName, ADRESSEN.NAME as LastName,
        ANMELDUNG.ANMELD_ID as RegistrationId, concat('', KURS.KURS_ID) as CourseId, KURS.KNR as CourseNumber, isnull(WEB.titel, KURS.TITEL1) as CourseTitle,
        concat(day(KURS.BEGINN_D), '.', month(KURS.BEGINN_D), '.', year(KURS.BEGINN_D)) as StartDate,
        WEB.webinar_link as AccessUrl, WEB.webinar_meetingid as MeetingId, WEB.webinar_passwort as Password,
        WEB.webinar_tncode as AccessCode, WEB.webinar_rufnummer as Phone
    from ANMELDUNG
    inner join ADRESSEN on ADRESSEN.TEILN_ID = ANMELDUNG.TEILN_ID
    inner join KURS on KURS.KURS_ID = ANMELDUNG.KURS_ID
    inner join WEB on WEB.sid = KURS.KURS_ID and WEB.webinar_link is not null
    where ANMELDUNG.STATUS = 'Angemeldet'
) r
@WHERE and r.MailTo is not null
