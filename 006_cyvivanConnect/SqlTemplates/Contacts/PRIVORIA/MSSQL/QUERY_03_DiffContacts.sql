-- The subscribed contacts as the recorded export (ITEM_WEB_CHANGES) of the target
BEGIN
DELETE FROM ITEM_WEB_CHANGES WHERE TABLENAME = '@TableName' AND EXPORTTARGET = @ExportTarget;
INSERT INTO ITEM_WEB_CHANGES (SID, TABLENAME, WEB_ACTION, DATUM, DELETED, EXPORTTARGET, HASHCODE)
SELECT c.ExternalId, '@TableName', 0, SYSDATE, 0, @ExportTarget, 0 FROM (@GetContacts) c WHERE c.Allowed = 'J' AND c.EMail IS NOT NULL;
END;
