create table #t1 (kurs_id int not null);
insert into #t1 (kurs_id) @CourseId
