-- The courses (KURSE) by id (CourseId: the requested ids or those of the export); InternetAktiv J: shown on the web,
-- KeineWebAnmeld J: no registration on the web
SELECT k.NR AS CourseId, k.NR AS CourseNumber, k.SEMESTER AS Period, k.TITEL AS Title, k.INFO AS Content,
       k.BEGINN_DAT AS StartDate, k.ENDE_DAT AS EndDate, k.GEBUEHR AS RegularFee,
       COALESCE(k.TEIL_MIN, 0) AS MinAttend, COALESCE(k.TEIL_MAX, 0) AS MaxAttend,
       angemeldet_anz(k.NR) AS CurAttend, angemeldet_wart(k.NR) AS WaitingList,
       CASE WHEN k.InternetAktiv = 'J' THEN 1 ELSE 0 END AS Visible, k.InternetVon AS VisibleFrom, k.InternetBis AS VisibleTo, k.ANM_ENDE AS BookableTo,
       CASE WHEN k.KeineWebAnmeld = 'J' THEN 'NotBookable' ELSE 'Bookable' END AS Bookable
FROM KURSE k
WHERE k.NR IN (@CourseId)
