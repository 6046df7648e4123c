-- The fees of the courses (KURS_GEB); ERMAESSIGBAR J: a discount applies
SELECT g.KNR AS CourseId, g.ID AS Id, g.BEZEICHNUNG AS Description, g.GEBUEHR AS RegularFee, g.GEBUEHR AS TotalFee,
       COALESCE(g.GEBUEHR - g.ERM_GEB, 0) AS Reduction, CASE WHEN g.ERMAESSIGBAR = 'J' THEN 1 ELSE 0 END AS DiscountApplicable,
       g.KONTO AS CostAccount, g.FAELLIGKEIT AS Maturity
FROM KURS_GEB g
WHERE g.KNR IN (@IDs)
ORDER BY g.KNR, g.SCHLUESSEL, g.ID
