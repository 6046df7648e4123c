-- The course if the person is registered (BELEGUNG A) to its predecessor (KURSE.VORG_KURS)
SELECT k.NR FROM KURSE k
JOIN BELEGUNG b ON b.KNR = k.VORG_KURS AND b.STATUS_1 = 'A'
WHERE k.NR = :courseId AND b.TNR = :personId
