-- The lecturers of the courses (DOZ_KURS, DOZENTEN)
SELECT d.NR AS Id, dk.KURS AS CourseId, d.VORNAME AS FirstName, d.NAME AS LastName, d.GESCHLECHT AS Gender, d.NAME_TITEL AS Title
FROM DOZ_KURS dk JOIN DOZENTEN d ON d.NR = dk.DOZENT
WHERE dk.KURS IN (@IDs)
ORDER BY dk.KURS, dk.LFDNR
