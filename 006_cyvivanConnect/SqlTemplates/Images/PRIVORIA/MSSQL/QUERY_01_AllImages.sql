-- The pictures of the lecturers (FOTO TYP D, NR) and courses (TYP K, KNR) shown on the web, one per slot n (GetImages)
-- as "ID|n": new (2) or recorded by an export (4, ITEM_WEB_CHANGES), filtered by ImageExportFilter; then the recorded
-- ones that are no longer shown (6)
SELECT CONCAT(CONCAT(i.ID, '|'), i.n) AS ImageId, CASE i.TYP WHEN 'D' THEN CONCAT(i.NR, '') ELSE i.KNR END AS SID,
       CASE i.TYP WHEN 'D' THEN 'Lecturer' ELSE 'Course' END AS OwnerType, i.ImageData, i.Title, i.Description, i.Copyright,
       CASE WHEN w.SID IS NULL THEN 2 ELSE 4 END AS DbChangeAction
FROM (@GetImages) i
LEFT JOIN ITEM_WEB_CHANGES w ON w.SID = CONCAT(CONCAT(i.ID, '|'), i.n) AND w.TABLENAME = '@TableName' AND w.EXPORTTARGET = @ExportTarget
WHERE i.TYP IN ('D', 'K') AND @ImageExportFilter
UNION ALL
SELECT w.SID, NULL, 'Unknown', NULL, NULL, NULL, NULL, 6
FROM ITEM_WEB_CHANGES w
WHERE w.TABLENAME = '@TableName' AND w.EXPORTTARGET = @ExportTarget
  AND w.SID NOT IN (SELECT CONCAT(CONCAT(i.ID, '|'), i.n) FROM (@GetImages) i WHERE i.TYP IN ('D', 'K'))
