select concat('', KURS.KURS_ID) from KURS where KURS.KURS_ID in (@CourseId) and @CourseIdWhereRaw
