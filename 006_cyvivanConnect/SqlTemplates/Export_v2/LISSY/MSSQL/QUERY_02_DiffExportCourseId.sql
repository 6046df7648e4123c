select KURS.KURS_ID from KURS
left outer join ITEM_WEB_CHANGES on ITEM_WEB_CHANGES.SID = KURS.KURS_ID and ITEM_WEB_CHANGES.TABLENAME = 'CourseDetails' and ITEM_WEB_CHANGES.EXPORTTARGET = @ExportTarget
where (ITEM_WEB_CHANGES.ID is null and @CourseIdWhere)
    or (ITEM_WEB_CHANGES.ID is not null and (KURS.ModifiedDate > ITEM_WEB_CHANGES.DATUM or not (@CourseIdWhere)))
