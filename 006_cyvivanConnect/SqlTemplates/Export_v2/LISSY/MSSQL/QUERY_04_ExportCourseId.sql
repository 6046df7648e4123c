select kurs_id from #t1
