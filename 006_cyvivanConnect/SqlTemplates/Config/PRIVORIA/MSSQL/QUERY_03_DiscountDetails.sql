-- The discounts (ERMAESS): a percentage off the fees; ungueltig J: no longer offered
SELECT e.ID AS Id, 'relative' AS Type, e.PROZENTE AS Rate, e.TEXT AS Justification, e.gueltigbis AS ExpiresAt
FROM ERMAESS e
WHERE e.ungueltig IS NULL OR e.ungueltig <> 'J'
