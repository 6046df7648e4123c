select concat('', OBJECT.ID) as ImageId, concat('', isnull(DOZENTEN.ADR_ADRESSEN_ID, FIRMA.ADR_ADRESSEN_ID)) as SID,
    case when DOZENTEN.DOZENT_ID is null then 'Organization' else 'Lecturer' end as OwnerType,
    OBJECT.[VALUE] as ImageData64, case when ITEM_WEB_CHANGES.ID is null then 2 else 4 end as DbChangeAction
from OBJECT
left outer join DOZENTEN on DOZENTEN.DOZENT_ID = OBJECT.SID
left outer join FIRMA on DOZENTEN.DOZENT_ID is null and FIRMA.FIRMA_ID = OBJECT.SID
left outer join ITEM_WEB_CHANGES on ITEM_WEB_CHANGES.SID = OBJECT.ID and ITEM_WEB_CHANGES.TABLENAME = '@TableName' and ITEM_WEB_CHANGES.EXPORTTARGET = @ExportTarget
where OBJECT.[TYPE] = 'PIC' and @ImageExportFilter
union all
select ITEM_WEB_CHANGES.SID, null, 'Unknown', null, 6
from ITEM_WEB_CHANGES
where ITEM_WEB_CHANGES.TABLENAME = '@TableName' and ITEM_WEB_CHANGES.EXPORTTARGET = @ExportTarget
    and not exists (select 1 from OBJECT where OBJECT.ID = ITEM_WEB_CHANGES.SID and OBJECT.[TYPE] = 'PIC')
