-- Participants (TEILNEHM) for the staff: by last name (first name and postal code where given) or by a search string
-- in the last name, first name or their contact entries (KOMMUNIKATION)
SELECT @SEARCH_COLUMN FROM TEILNEHM t
WHERE (UPPER(t.NAME) = UPPER(:LASTNAME)
       AND (:FIRSTNAME IS NULL OR UPPER(t.VORNAME) = UPPER(:FIRSTNAME))
       AND (:POSTALCODE IS NULL OR t.ORT LIKE CONCAT(:POSTALCODE, '%')))
   OR (:SEARCHSTRING IS NOT NULL
       AND (UPPER(t.NAME) LIKE UPPER('%' || :SEARCHSTRING || '%')
            OR UPPER(t.VORNAME) LIKE UPPER('%' || :SEARCHSTRING || '%')
            OR t.NR IN (SELECT k.NR FROM KOMMUNIKATION k WHERE k.Typ = 'T' AND UPPER(k.Wert) LIKE UPPER('%' || :SEARCHSTRING || '%'))))
