((w.SID IS NULL AND c.Allowed = 'J') OR c.LastModifiedAt > w.DATUM)
