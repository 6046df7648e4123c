select VERRAUM.VERRAUM_ID as VenueId, VERRAUM.RAUM as Name, VERRAUM.RNR as RoomNumber, VERRAUM.STOCKWERK as Floor,
    FIRMA.STRASSE as Street, FIRMA.PLZ as PostalCode, FIRMA.ORT as City
from VERRAUM
left outer join FIRMA on FIRMA.FIRMA_ID = VERRAUM.FIRMA_ID
where VERRAUM.VERRAUM_ID in (@VenueIds)
