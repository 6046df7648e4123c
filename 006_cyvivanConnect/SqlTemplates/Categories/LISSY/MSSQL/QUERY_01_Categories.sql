select concat('', KAT.KAT_ID) as Id, concat('', KAT.MAIN_ID) as ParentId, KAT.TITEL as Name, KAT.beschreibung as Description,
    KAT.meta as Meta, KAT.[ORDER] as [Order], case when KAT.freigabe = 'J' then 1 else 0 end as Visible
from KAT
where isnull(KAT.AKTIV, 'J') = 'J'
