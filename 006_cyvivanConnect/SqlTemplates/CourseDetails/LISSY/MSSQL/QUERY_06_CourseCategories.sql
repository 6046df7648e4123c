select KAT2OBJ.KAT_ID as Id, KAT2OBJ.SID as CourseId
from KAT2OBJ
where KAT2OBJ.SID in (@CourseId)
