-- The contact entries of the candidates (their numbers as parameters)
SELECT * FROM KOMMUNIKATION WHERE Typ = 'T' AND @SEARCH_COLUMN IN (@StaffSearchPersonSubselect)
