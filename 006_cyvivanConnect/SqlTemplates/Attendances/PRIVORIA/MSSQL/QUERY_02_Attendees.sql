-- The registered participants of the course (BELEGUNG A: registered, W: waiting list)
SELECT b.ID AS InternalRegistrationId, b.TNR AS Id, t.VORNAME AS FirstName, t.NAME AS LastName,
       CASE b.STATUS_1 WHEN 'W' THEN 'WaitingList' ELSE 'Normal' END AS RegistrationLevel
FROM BELEGUNG b
JOIN TEILNEHM t ON t.NR = b.TNR
WHERE b.KNR = @LocalId AND b.STATUS_1 IN ('A', 'W')
