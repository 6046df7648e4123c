-- The courses to export by diff: new in the web selection (CourseIdWhere), changed (BEARBDATUM) after their recorded
-- export (ITEM_WEB_CHANGES) or no longer in the selection
SELECT k.NR FROM KURSE k
LEFT JOIN ITEM_WEB_CHANGES w ON w.SID = k.NR AND w.TABLENAME = 'CourseDetails' AND w.EXPORTTARGET = @ExportTarget
WHERE (w.SID IS NULL AND @CourseIdWhere)
   OR (w.SID IS NOT NULL AND (k.BEARBDATUM > w.DATUM OR NOT (@CourseIdWhere)))
