-- The recorded export (ITEM_WEB_CHANGES) of the target after a diff export: pictures no longer shown removed, the others
-- stamped, the new ones added
BEGIN
DELETE FROM ITEM_WEB_CHANGES WHERE TABLENAME = '@TableName' AND EXPORTTARGET = @ExportTarget
  AND SID NOT IN (SELECT CONCAT(CONCAT(i.ID, '|'), i.n) FROM (@GetImages) i WHERE i.TYP IN ('D', 'K'));
UPDATE ITEM_WEB_CHANGES SET DATUM = SYSDATE WHERE TABLENAME = '@TableName' AND EXPORTTARGET = @ExportTarget;
INSERT INTO ITEM_WEB_CHANGES (SID, TABLENAME, WEB_ACTION, DATUM, DELETED, EXPORTTARGET, HASHCODE)
SELECT CONCAT(CONCAT(i.ID, '|'), i.n), '@TableName', 0, SYSDATE, 0, @ExportTarget, 0 FROM (@GetImages) i
WHERE i.TYP IN ('D', 'K') AND CONCAT(CONCAT(i.ID, '|'), i.n) NOT IN
  (SELECT SID FROM ITEM_WEB_CHANGES WHERE TABLENAME = '@TableName' AND EXPORTTARGET = @ExportTarget);
END;
