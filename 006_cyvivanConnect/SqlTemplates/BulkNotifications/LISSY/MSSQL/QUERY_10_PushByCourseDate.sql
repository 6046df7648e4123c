-- The push subscriptions of the participants of the course dates within the next day (TERMINE)
select * from (
    select ADRESSEN.ADRESSEN_ID as DataContextId, ITEM_PUSH_SUBSCRIPTIONS.ID as PushSubscriptionId, ITEM_PUSH_SUBSCRIPTIONS.ENDPOINT as PushEndpointUrl,
        ITEM_PUSH_SUBSCRIPTIONS.P256DH as PushPublicKey, ITEM_PUSH_SUBSCRIPTIONS.AUTH as PushAuth,
        concat('', KURS.KURS_ID) as CourseId, KURS.KNR as CourseNumber, isnull(WEB.titel, KURS.TITEL1) as CourseTitle,
        concat(day(TERMINE.[START]), '.', month(TERMINE.[START]), '.', year(TERMINE.[START])) as DateText
    from TERMINE
    inner join KURS on KURS.KURS_ID = TERMINE.SID
    inner join ANMELDUNG on ANMELDUNG.KURS_ID = KURS.KURS_ID and ANMELDUNG.STATUS = 'Angemeldet'
    inner join ADRESSEN on ADRESSEN.TEILN_ID = ANMELDUNG.TEILN_ID
    inner join ITEM_PUSH_SUBSCRIPTIONS on ITEM_PUSH_SUBSCRIPTIONS.USER_TYPE = 'P' and ITEM_PUSH_SUBSCRIPTIONS.USER_ID = ADRESSEN.ADRESSEN_ID
    left outer join WEB on WEB.sid = KURS.KURS_ID
    where isnull(TERMINE.INTERNAL, 0) = 0 and TERMINE.[START] > getdate() and TERMINE.[START] <= dateadd(day, 1, getdate())
) r
@WHERE
