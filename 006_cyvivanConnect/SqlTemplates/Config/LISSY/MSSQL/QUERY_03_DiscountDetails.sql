select ERMGRUPPEN_ID as Id, 'relative' as Type, SATZ as Rate, BEZ as Justification
from ERMGRUPPEN
