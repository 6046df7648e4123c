KURSE.NR IN (SELECT kp.Knr FROM KURS_PLANUNG kp JOIN HLKURS_PLANUNG h ON h.Id = kp.Hlid
             WHERE h.Typ = 'K' AND h.Kuerzel = '@PlanningEnabledStateCode' AND kp.Eintragam > DATE '1900-01-01')
