KURS.KURS_ID in (@CourseId)
