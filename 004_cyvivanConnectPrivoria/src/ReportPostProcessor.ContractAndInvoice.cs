/*
 * Post-processes printed reports for lecturer contracts and registration invoices.
 * PostProcessLecturerContract reads assignment ids out of the report's DataSet and marks each
 * DOZ_KURS row as printed. CreateInvoice writes one RECHNUNG row for a registration. It totals the
 * registration's debit payments, stamps them with the new invoice number and records that number
 * on the registration, so a repeated call finds the invoice and stops.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class ReportPostProcessor
    {
        /// <summary>
        /// Marks the lecturer assignments (DOZ_KURS) of a printed contract as printed: flag, date and user. Their ids
        /// are read from the report data, from the first id column found (s_idNameCandidates).
        /// </summary>
        public void PostProcessLecturerContract(IOrmLiteDbContext dbContext, InternalReport report, ReportData data, GlobalId courseId, GlobalId userAccountId)
        {
            var ids = new HashSet<int>();
            // Report data without a DataSet yields no ids and no update.
            if (data?.DataSource is DataSet dataSet)
            {
                foreach (DataTable table in dataSet.Tables)
                {
                    // The candidates are tried in their order and only the first present column of
                    // a table is read; tables without any are skipped.
                    var column = s_idNameCandidates.FirstOrDefault(name => table.Columns.Contains(name));
                    if (column == null)
                        continue;

                    foreach (DataRow row in table.Rows)
                    {
                        // Empty or non-positive values are ignored, and the set keeps an id found
                        // in several rows or tables once.
                        var id = row[column]?.ToString().ToInt() ?? 0;
                        if (id > 0)
                            ids.Add(id);
                    }
                }
            }

            var userId = _configurationManager.Settings.TargetSystemOptions.UserId;
            foreach (var id in ids)
            {
                // Each id is updated on its own; an id with no matching assignment changes
                // nothing.
                dbContext.Connection.UpdateOnly(() => new DOZ_KURS { VERTRDRUCK = Constants.WAHR, DRUCKDAT = DateTime.Today, druckvon = userId }, d => d.ID == id);
                s_log.Debug($"Contract '{report?.Name}' printed for lecturer assignment {id} (course {courseId}).");
            }
        }

        /// <summary>
        /// Writes the invoice (RECHNUNG) of a registration over its debit entries, numbered like the invoices of
        /// e-payments. False when the registration is unknown or no number can be had; a registration with an invoice
        /// keeps it.
        /// </summary>
        public bool CreateInvoice(IOrmLiteDbContext dbContext, int registrationId)
        {
            var belegung = dbContext.Connection.SingleById<BELEGUNG>(registrationId);
            if (belegung == null)
                return false;
            // An existing invoice number means the registration is already invoiced, so it counts
            // as success without new numbers.
            if (belegung.RCHGNR > 0)
                return true;

            // Both numbers are drawn before the check, so a zero from either stops the invoice
            // before anything is written.
            var nextRechnungsNr = dbContext.GetNextRechNr();
            var nextBelegNr = dbContext.GetNextBelegNrRechnung(_globalInfos);
            if (nextRechnungsNr == 0 || nextBelegNr == 0)
                return false;

            // Only debit entries ("S") make up the invoice; debits of 80 and 20 give an amount of
            // 100.
            var sollZahlungen = dbContext.Connection.Select<ZAHLUNG>(z => z.BELEGID == registrationId && z.SOLL_IST == "S");
            var total = sollZahlungen.Sum(z => z.BETRAG.GetValueOrDefault());
            var teiln = dbContext.Connection.SingleById<TEILNEHM>(belegung.TNR);

            // The document number is the configured prefix, the drawn number and the suffix; the
            // salutation follows the participant's gender "W" or "M" and is empty otherwise.
            dbContext.Connection.Insert(new Rechnung
            {
                Id = dbContext.GetNextId<Rechnung>(),
                Zahlnummer = nextRechnungsNr,
                Belegid = belegung.Id,
                Typ = "R",
                Betrag = (double?)total,
                Datum = DateTime.Today,
                Gebucht = "W",
                Mwstbetrag = 0.00,
                Refrchg = 0,
                Belegnummer = $"{_globalInfos.GrundSys.BelegNrRchgPrae}{nextBelegNr}{_globalInfos.GrundSys.BelegNrRchgSuff}",
                Fibu_Betrag = (double?)total,
                Fibu = "W",
                Abw_Nr = 0,
                Zpf = belegung.TNR,
                Anrede = teiln?.GESCHLECHT?.ToUpper() == "W" ? "Frau" : teiln?.GESCHLECHT?.ToUpper() == "M" ? "Herrn" : "",
                Name1 = $"{teiln?.VORNAME} {teiln?.NAME}".Trim(),
                Name2 = "",
                Name3 = "",
                Strasse = teiln?.STRASSE,
                Ort = teiln?.ORT,
                Nation = "",
                Pers_Nr = "",
                Kassenz = $"{belegung.KASSENZ}"
            });

            // The debits are tied to the invoice by its number so they are recognised as invoiced.
            foreach (var z in sollZahlungen)
            {
                z.Zahlnummer = nextRechnungsNr;
                dbContext.Connection.Update(z);
            }

            belegung.RCHG_DATUM = DateTime.Today;
            // Setting the number here makes a later call for this registration return true before
            // drawing new numbers.
            belegung.RCHGNR = nextRechnungsNr;
            dbContext.Connection.Update(belegung);
            s_log.Info($"Rechnung erstellt, Beleg {nextBelegNr} (TN: {belegung.TNR}, KNR: {belegung.KNR})");
            return true;
        }
    }
}
