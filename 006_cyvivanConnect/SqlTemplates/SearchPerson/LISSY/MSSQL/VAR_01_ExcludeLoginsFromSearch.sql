and not exists (select 1 from WEB_LOGINS w where w.SID = ADRESSEN.ADRESSEN_ID)
