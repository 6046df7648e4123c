delete from ITEM_WEB_CHANGES where TABLENAME = '@TableName' and EXPORTTARGET = @ExportTarget;
insert into ITEM_WEB_CHANGES (SID, TABLENAME, WEB_ACTION, DATUM, DELETED, EXPORTTARGET, HASHCODE)
select EINWILLIGUNG.ID, '@TableName', 0, getdate(), 0, @ExportTarget, 0 from EINWILLIGUNG where EINWILLIGUNG.TYP = 'Newsletter' and EINWILLIGUNG.STATUS = 1
