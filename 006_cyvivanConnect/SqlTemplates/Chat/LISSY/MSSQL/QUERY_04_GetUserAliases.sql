select concat(isnull(@VENDOR_ID, ''), '-P-', ADRESSEN.ADRESSEN_ID) as UserId, concat(ADRESSEN.VORNAME, ' ', ADRESSEN.NAME) as Alias
from ADRESSEN where ADRESSEN.ADRESSEN_ID in (@PERSON_IDS)
union all
select concat(isnull(@VENDOR_ID, ''), '-L-', ADRESSEN.ADRESSEN_ID), concat(ADRESSEN.VORNAME, ' ', ADRESSEN.NAME)
from ADRESSEN where ADRESSEN.ADRESSEN_ID in (@LECTURER_IDS)
union all
select concat(isnull(@VENDOR_ID, ''), '-S-', LOG.LOG_ID), LOG.LOG_NAME
from LOG where LOG.LOG_ID in (@STAFFER_IDS)
