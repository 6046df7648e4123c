select top 1 concat('', KURS.KURS_ID) from KURS where @CourseIdWhere order by newid()
