-- The newsletter contacts (GetContacts: participants .T, lecturers .D and contact persons .A with Newsl_Erlaubt J or N)
-- with an e-mail address: new (2), recorded by an export (4, ITEM_WEB_CHANGES) or unsubscribed (6); ContactExportFilter
SELECT c.ExternalId, c.Title, c.FirstName, c.LastName, c.Gender, c.DateOfBirth, c.City, c.EMail, c.LastModifiedAt,
       CASE WHEN c.Allowed = 'N' THEN 6 WHEN w.SID IS NULL THEN 2 ELSE 4 END AS DbChangeAction
FROM (@GetContacts) c
LEFT JOIN ITEM_WEB_CHANGES w ON w.SID = c.ExternalId AND w.TABLENAME = '@TableName' AND w.EXPORTTARGET = @ExportTarget
WHERE c.EMail IS NOT NULL AND @ContactExportFilter
