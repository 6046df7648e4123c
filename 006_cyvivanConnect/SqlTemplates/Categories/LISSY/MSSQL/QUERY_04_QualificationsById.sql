select concat('', KAT.KAT_ID) as Id, concat('', KAT.MAIN_ID) as ParentId, KAT.TITEL as Name
from KAT
where KAT.KAT_ID in (@IDs)
