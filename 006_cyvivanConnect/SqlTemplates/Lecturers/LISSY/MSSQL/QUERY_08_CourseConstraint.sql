KURS.STATUS = '@PlanningConfirmationCourseStatus'
