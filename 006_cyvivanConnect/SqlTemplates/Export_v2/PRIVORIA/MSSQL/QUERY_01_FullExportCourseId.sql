select k.NR from KURSE k where @CourseIdWhere
