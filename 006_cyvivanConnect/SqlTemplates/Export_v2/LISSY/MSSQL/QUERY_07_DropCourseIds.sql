drop table #t1
