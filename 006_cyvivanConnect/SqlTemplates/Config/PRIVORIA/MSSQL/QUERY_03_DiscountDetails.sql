select ID as Id, 'relative' as Type, PROZENTE as Rate, TEXT as Justification, gueltigbis as ExpiresAt, case when sperreweb = 'J' then 1 else 0 end as Internal
from ERMAESS
where ungueltig is null or ungueltig <> 'J'
