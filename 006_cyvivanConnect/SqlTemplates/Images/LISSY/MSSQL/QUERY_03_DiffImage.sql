delete from ITEM_WEB_CHANGES where TABLENAME = '@TableName' and EXPORTTARGET = @ExportTarget
    and not exists (select 1 from OBJECT where OBJECT.ID = ITEM_WEB_CHANGES.SID and OBJECT.[TYPE] = 'PIC');
update ITEM_WEB_CHANGES set DATUM = getdate() where TABLENAME = '@TableName' and EXPORTTARGET = @ExportTarget;
insert into ITEM_WEB_CHANGES (SID, TABLENAME, WEB_ACTION, DATUM, DELETED, EXPORTTARGET, HASHCODE)
select OBJECT.ID, '@TableName', 0, getdate(), 0, @ExportTarget, 0 from OBJECT
where OBJECT.[TYPE] = 'PIC' and not exists (select 1 from ITEM_WEB_CHANGES
    where ITEM_WEB_CHANGES.SID = OBJECT.ID and ITEM_WEB_CHANGES.TABLENAME = '@TableName' and ITEM_WEB_CHANGES.EXPORTTARGET = @ExportTarget)
