(w.SID IS NULL OR i.ModifiedAt > w.DATUM)
