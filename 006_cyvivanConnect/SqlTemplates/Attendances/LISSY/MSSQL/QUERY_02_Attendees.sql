select ANMELDUNG.ANMELD_ID as InternalRegistrationId, concat('', ADRESSEN.ADRESSEN_ID) as Id, ADRESSEN.VORNAME as FirstName, ADRESSEN.NAME as LastName,
    case ANMELDUNG.STATUS when 'Warteliste' then 'WaitingList' else 'Normal' end as RegistrationLevel
from ANMELDUNG
inner join ADRESSEN on ADRESSEN.TEILN_ID = ANMELDUNG.TEILN_ID
where ANMELDUNG.KURS_ID = @LocalId and ANMELDUNG.STATUS in ('Angemeldet', 'Warteliste')
