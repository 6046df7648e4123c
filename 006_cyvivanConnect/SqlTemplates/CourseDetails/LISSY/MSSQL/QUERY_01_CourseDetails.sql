select KURS.KURS_ID as CourseId, KURS.KNR as CourseNumber, KURS.KNR as CourseNumberDisplay, KURS.PERIODE as Period,
    isnull(WEB.titel, KURS.TITEL1) as Title, isnull(WEB.titel2, KURS.TITEL2) as SubTitle, KURS.ZUSATZ as SubTitle2,
    KURS.KURSTYP as CourseType, KURS.BEGINN_D as StartDate, KURS.ENDE_D as EndDate,
    case when lower(KURS.STATUS) like 'a%' then 1 else 0 end as Cancelled,
    isnull(KURS.TN_IST, 0) as CurAttend, isnull(KURS.TN_MIN, 0) as MinAttend, isnull(KURS.TN_MAX, 0) as MaxAttend,
    isnull(KURS.TN_WL, 0) as WaitingList,
    case when WEB.freigabe = 'J' then 1 else 0 end as Visible, WEB.anzeige_von as VisibleFrom, WEB.anzeige_bis as VisibleTo,
    case when WEB.anmeldung = 'J' then 2 else 1 end as Bookable,
    WEB.anmeldung_ab as BookableFrom, isnull(WEB.anmeldung_bis, KURS.ANMELDESCHLUSS) as BookableTo,
    WEB.termintext as CustomDatesText, WEB.hinweis as BookingNote, WEB.gebuehrtext as SupplementaryFeeText,
    WEB.beschreibung as ExtraNote, KURS.ALTER_VON as MinAge, KURS.ALTER_BIS as MaxAge,
    case when KURS.ORGANISATOR_ADRESSEN_ID > 0 then concat('', KURS.ORGANISATOR_ADRESSEN_ID) end as OrganizerId,
    case when KURS.ORGANISATOR_ADRESSEN_ID > 0 then 'ORG' end as OrganizerTypeCode
from KURS
left outer join WEB on WEB.sid = KURS.KURS_ID
where KURS.KURS_ID in (@CourseId)
