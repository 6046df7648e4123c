-- The requested courses (CourseIdWhere) that are in the export selection (CourseIdWhereRaw)
SELECT k.NR
FROM KURSE k
WHERE @CourseIdWhere AND @CourseIdWhereRaw
