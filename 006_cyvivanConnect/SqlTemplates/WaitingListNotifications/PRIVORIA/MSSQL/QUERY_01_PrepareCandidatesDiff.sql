delete from ITEM_WEB_CHANGES where TABLENAME = 'WaitingListNotification' and EXPORTTARGET = @ExportTarget
    and SID not in (select b.ID from BELEGUNG b inner join KURSE k on k.NR = b.KNR
                    where b.STATUS_1 = 'W' and angemeldet_anz(k.NR) < k.TEIL_MAX)
