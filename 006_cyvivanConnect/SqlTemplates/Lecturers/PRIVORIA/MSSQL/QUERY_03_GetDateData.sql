-- The lecturer's note (TEXT) on each date (KURSTAGE) of the course (:id)
SELECT t.ID AS dateId, t.TEXT AS note
FROM KURSTAGE t
WHERE t.KNR = :id
ORDER BY t.DATUM, t.ZEIT_BEG
