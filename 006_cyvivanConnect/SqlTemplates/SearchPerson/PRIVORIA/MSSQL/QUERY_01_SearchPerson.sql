-- Participants (TEILNEHM) of the last name, with the first name and postal code where given; the column list and
-- the login condition (variable ExcludeLoginsFromSearch, empty when logins are searched too) are filled in
SELECT @SEARCH_COLUMN FROM TEILNEHM t
WHERE UPPER(t.NAME) = UPPER(:LASTNAME)
  AND (:FIRSTNAME IS NULL OR UPPER(t.VORNAME) = UPPER(:FIRSTNAME))
  AND (:POSTALCODE IS NULL OR t.ORT LIKE CONCAT(:POSTALCODE, '%'))
  @ExcludeLoginsFromSearch
