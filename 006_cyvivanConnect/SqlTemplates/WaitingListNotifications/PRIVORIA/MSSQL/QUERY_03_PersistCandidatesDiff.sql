insert into ITEM_WEB_CHANGES (SID, TABLENAME, WEB_ACTION, DATUM, DELETED, EXPORTTARGET, HASHCODE)
select b.ID, 'WaitingListNotification', 0, CURRENT_TIMESTAMP, 0, @ExportTarget, 0
from BELEGUNG b
inner join ITEM_ATT2REG r on r.InternalId = b.ID
inner join ITEM_ATTS a on a.Id = r.AttendantId
inner join ITEM_ORDERDETAILS d on d.Id = a.OrderDetailsId
where d.OrderId = @OrderId and b.KNR = @CourseId and b.STATUS_1 = 'W'
