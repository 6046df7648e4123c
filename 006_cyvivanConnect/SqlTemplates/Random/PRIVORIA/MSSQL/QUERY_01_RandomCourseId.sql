-- A course of the web selection (CourseIdWhere) by chance; the first row is taken
SELECT k.NR FROM KURSE k WHERE @CourseIdWhere ORDER BY dbms_random.value
