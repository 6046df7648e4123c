KURS.KURS_ID in (select WEB.sid from WEB where WEB.freigabe = 'J')
