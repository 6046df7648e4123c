delete from ITEM_WEB_CHANGES where TABLENAME = 'CourseDetails' and EXPORTTARGET = @ExportTarget;
insert into ITEM_WEB_CHANGES (SID, TABLENAME, WEB_ACTION, DATUM, DELETED, EXPORTTARGET, HASHCODE)
select kurs_id, 'CourseDetails', 0, getdate(), 0, @ExportTarget, 0 from #t1
