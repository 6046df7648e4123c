select distinct d.OrderId as OrderId, b.KNR as CourseId
from BELEGUNG b
inner join KURSE k on k.NR = b.KNR
inner join ITEM_ATT2REG r on r.InternalId = b.ID
inner join ITEM_ATTS a on a.Id = r.AttendantId
inner join ITEM_ORDERDETAILS d on d.Id = a.OrderDetailsId
where b.STATUS_1 = 'W' and angemeldet_anz(k.NR) < k.TEIL_MAX
    and not exists (select 1 from ITEM_WEB_CHANGES w where w.SID = b.ID and w.TABLENAME = 'WaitingListNotification' and w.EXPORTTARGET = @ExportTarget)
