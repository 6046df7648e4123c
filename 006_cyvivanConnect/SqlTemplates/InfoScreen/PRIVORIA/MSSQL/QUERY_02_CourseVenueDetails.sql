-- The venues (KURSORTE); the postal code stands in front of the city in ORT
SELECT o.NR AS VenueId, o.BEZ AS Name, o.SCHULE AS Name2, o.RAUM_NR AS RoomNumber, o.STOCK AS Floor,
       o.STRASSE AS Street, o.ORT AS City
FROM KURSORTE o
WHERE o.NR IN (@VenueIds)
