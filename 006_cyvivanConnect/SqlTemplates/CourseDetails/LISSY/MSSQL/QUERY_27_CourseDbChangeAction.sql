select KURS.KURS_ID as CourseId,
    case when ITEM_WEB_CHANGES.ID is null then 2 when @CourseIdWhere then 4 else 6 end as DbChangeAction
from KURS
left outer join ITEM_WEB_CHANGES on ITEM_WEB_CHANGES.SID = KURS.KURS_ID and ITEM_WEB_CHANGES.TABLENAME = 'CourseDetails' and ITEM_WEB_CHANGES.EXPORTTARGET = @ExportTarget
where KURS.KURS_ID in (@CourseId)
