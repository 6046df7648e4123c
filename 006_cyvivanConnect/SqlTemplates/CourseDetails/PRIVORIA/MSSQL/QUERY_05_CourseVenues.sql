-- The venue of the courses (KURSORTE of KURSE.ORT); the street and the postal code are split off in CourseRepository
SELECT k.NR AS CourseId, k.ORT AS VenueId, o.BEZ AS Name, o.SCHULE AS Name2, o.STRASSE AS Street, o.ORT AS City, o.STOCK AS Floor, o.RAUM_NR AS RoomNumber
FROM KURSE k JOIN KURSORTE o ON o.NR = k.ORT
WHERE k.NR IN (@IDs)
