select case when EINWILLIGUNG.SID_TYP = 'Adresse' then concat(EINWILLIGUNG.SID, '.A') else concat('E', EINWILLIGUNG.ID) end as ExternalId,
    ADRESSEN.VORNAME as FirstName, isnull(ADRESSEN.NAME, EINWILLIGUNG.NOTIZ) as LastName, ADRESSEN.PLZ as ZipCode, ADRESSEN.ORT as City,
    isnull(ADRESSEN.EMAIL, EINWILLIGUNG.SID_DATA) as EMail, EINWILLIGUNG.BEARBEITET_AM as LastModifiedAt,
    case when EINWILLIGUNG.STATUS = 0 then 6 when ITEM_WEB_CHANGES.ID is null then 2 else 4 end as DbChangeAction
from EINWILLIGUNG
left outer join ADRESSEN on EINWILLIGUNG.SID_TYP = 'Adresse' and ADRESSEN.ADRESSEN_ID = EINWILLIGUNG.SID
left outer join ITEM_WEB_CHANGES on ITEM_WEB_CHANGES.SID = EINWILLIGUNG.ID and ITEM_WEB_CHANGES.TABLENAME = '@TableName' and ITEM_WEB_CHANGES.EXPORTTARGET = @ExportTarget
where EINWILLIGUNG.TYP = 'Newsletter' and @ContactExportFilter
