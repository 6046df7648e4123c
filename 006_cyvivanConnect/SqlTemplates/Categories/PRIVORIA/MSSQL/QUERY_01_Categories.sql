-- The categories (KATEGORIEN) with their parent (vaterid); sperreweb J: not shown on the web
SELECT CONCAT(c.id, '') AS Id, CONCAT(c.vaterid, '') AS ParentId, c.KategorieTyp AS Type, c.bezeichnung AS Name,
       c.Beschreibung AS Description, c.Position AS "Order", CASE WHEN c.sperreweb = 'J' THEN 0 ELSE 1 END AS Visible
FROM KATEGORIEN c
