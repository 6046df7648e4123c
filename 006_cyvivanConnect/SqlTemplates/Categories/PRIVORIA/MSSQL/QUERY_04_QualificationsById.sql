-- The categories (KATEGORIEN) by id
SELECT CONCAT(c.id, '') AS Id, CONCAT(c.vaterid, '') AS ParentId, c.bezeichnung AS Name
FROM KATEGORIEN c
WHERE c.id IN (@IDs)
