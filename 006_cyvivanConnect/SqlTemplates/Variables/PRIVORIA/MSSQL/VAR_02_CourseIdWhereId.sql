k.NR IN (@CourseId)
