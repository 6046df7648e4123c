-- The change of the diff export's courses: new (2, no recorded export in ITEM_WEB_CHANGES), changed (4) or no longer
-- in the web selection (6)
SELECT k.NR AS CourseId,
       CASE WHEN w.SID IS NULL THEN 2 WHEN @CourseIdWhere THEN 4 ELSE 6 END AS DbChangeAction
FROM KURSE k
LEFT JOIN ITEM_WEB_CHANGES w ON w.SID = k.NR AND w.TABLENAME = 'CourseDetails' AND w.EXPORTTARGET = @ExportTarget
WHERE k.NR IN (@CourseId)
