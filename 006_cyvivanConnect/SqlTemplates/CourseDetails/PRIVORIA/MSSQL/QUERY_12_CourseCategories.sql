-- The categories of the courses (KURSE_KATEGORIEN)
SELECT kk.knr AS CourseId, kk.kategorie_id AS Id
FROM kurse_kategorien kk
WHERE kk.knr IN (@IDs)
