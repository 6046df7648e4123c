delete from ITEM_WEB_CHANGES where TABLENAME = 'WaitingListNotification' and EXPORTTARGET = @ExportTarget
    and SID not in (select ANMELDUNG.ANMELD_ID from ANMELDUNG inner join KURS on KURS.KURS_ID = ANMELDUNG.KURS_ID
                    where ANMELDUNG.STATUS = 'Warteliste' and isnull(KURS.TN_IST, 0) < KURS.TN_MAX)
