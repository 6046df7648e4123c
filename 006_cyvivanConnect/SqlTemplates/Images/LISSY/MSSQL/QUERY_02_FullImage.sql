delete from ITEM_WEB_CHANGES where TABLENAME = '@TableName' and EXPORTTARGET = @ExportTarget;
insert into ITEM_WEB_CHANGES (SID, TABLENAME, WEB_ACTION, DATUM, DELETED, EXPORTTARGET, HASHCODE)
select OBJECT.ID, '@TableName', 0, getdate(), 0, @ExportTarget, 0 from OBJECT where OBJECT.[TYPE] = 'PIC'
