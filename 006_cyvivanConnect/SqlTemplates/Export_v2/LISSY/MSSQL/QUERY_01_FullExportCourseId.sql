select KURS.KURS_ID from KURS where @CourseIdWhere
