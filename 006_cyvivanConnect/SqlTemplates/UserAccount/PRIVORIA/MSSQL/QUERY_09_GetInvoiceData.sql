-- The newest invoice (DAT_DOC of the participant D_T, DokumentTyp Rechnung) for the course of the registration (BELEGUNG)
SELECT d.PfadDok AS DocPath, d.DatNamDok AS DocFileName
FROM BELEGUNG b
JOIN DAT_DOC d ON d.Typ = 'D_T' AND d.Nr = CONCAT(b.TNR, '') AND d.Knr = b.KNR AND d.DokumentTyp = 'Rechnung'
WHERE b.ID = @InternalRegristrationId
ORDER BY d.Datum DESC
