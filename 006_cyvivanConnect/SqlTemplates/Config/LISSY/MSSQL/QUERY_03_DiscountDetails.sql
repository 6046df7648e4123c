-- The discount groups (ERMGRUPPEN): SATZ percent off the fees
SELECT e.ERMGRUPPEN_ID AS Id, 'relative' AS Type, e.SATZ AS Rate, e.BEZ AS Justification
FROM ERMGRUPPEN e
